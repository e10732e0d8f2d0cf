using System;
using System.Linq;

namespace Examples
{
    /// <summary>
    /// <c>Examples obratec &lt;job&gt; [arguments]</c>: 009_Obratec's jobs, each named by a word.
    /// </summary>
    public static class ObratecExample
    {
        public static int Run(string[] args)
        {
            switch (args.Length == 0 ? "" : args[0])
            {
                case "presenter":
                    return ObratecPresenterExample.Run(args.Skip(1).ToArray());
                default:
                    Console.Error.WriteLine("usage: Examples obratec presenter <station-file>");
                    return 2;
            }
        }
    }
}
