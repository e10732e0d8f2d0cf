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
            string[] rest = args.Skip(1).ToArray();
            switch (args.Length > 0 ? args[0].ToLowerInvariant() : "")
            {
                case "licence":
                    return ObratecLibraryExample.Licence();
                case "repository" when args.Length == 2:
                    return ObratecLibraryExample.Repository(args[1]);
                case "propertygrid":
                    return ObratecLibraryExample.PropertyGrid();
                case "graphics3d":
                    return ObratecGraphics3DExample.Run(rest);
                default:
                    Console.Error.WriteLine("usage: Examples obratec licence | repository <file> | propertygrid | graphics3d <scene-file>");
                    return 2;
            }
        }
    }
}
