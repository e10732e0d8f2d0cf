using System;
using System.Linq;

namespace Examples
{
    /// <summary>
    /// <c>Examples obratec &lt;job word&gt; [arguments]</c>: the 009_Obratec parts, one job word each.
    /// </summary>
    public static class ObratecExample
    {
        public static int Run(string[] args)
        {
            string[] rest = args.Skip(1).ToArray();
            switch (args.Length > 0 ? args[0] : "")
            {
                case "presenter":
                    return ObratecPresenterExample.Run(rest);
                default:
                    Console.Error.WriteLine("usage: Examples obratec presenter station-file");
                    return 2;
            }
        }
    }
}
