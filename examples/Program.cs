/*
 * Picks the example to run from the first command-line word, matched without regard to case. It
 * passes the remaining words to that example's Run, whose return value becomes the process exit
 * code.
 */
using System;
using System.Linq;

namespace Examples
{
    /// <summary>
    /// The start: <c>Examples &lt;part&gt; [job] [arguments]</c> hands the rest of the command line to that part's example.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exit code 2 marks a usage error here, as it does in the examples' own Run methods.
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: Examples <part> [job] [arguments]");
                return 2;
            }
            // The part name is dropped, so each Run sees its own arguments from index 0; with only
            // the part name given, rest is empty.
            string[] rest = args.Skip(1).ToArray();
            switch (args[0].ToLowerInvariant())
            {
                case "trackerpilot":
                    return TrackerPilotExample.Run(rest);
                case "pelvetra":
                    return PelveTraExample.Run(rest);
                case "surveyor":
                    return Surveyor.Run(rest);
                case "talratra":
                    return TalraTraExample.Run(rest);
                case "melvania":
                    return MelvaniaExample.Run(rest);
                case "testsdk":
                    return TestSdkExample.Run(rest);
                case "obratec":
                    return ObratecExample.Run(rest);
                default:
                    Console.Error.WriteLine("unknown part: " + args[0]);
                    return 2;
            }
        }
    }
}
