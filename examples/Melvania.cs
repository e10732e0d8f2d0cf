using System;

namespace Examples
{
    /// <summary>
    /// <c>Examples melvania &lt;job&gt; [arguments]</c>: 006_melvania's jobs, each named by a word.
    /// </summary>
    public static partial class MelvaniaExample
    {
        public static int Run(string[] args)
        {
            string job = args.Length > 0 ? args[0].ToLowerInvariant() : "";
            switch (job)
            {
                case "export": case "btx2ptx": case "mesh": case "pld":
                    return RunFileFormats(job, args);
                default:
                    Console.Error.WriteLine("usage: Examples melvania export|btx2ptx|mesh|pld <input> <output>");
                    return 2;
            }
        }
    }
}
