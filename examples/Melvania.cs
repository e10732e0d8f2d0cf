using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using norlania.lib.log;
using norlania.lib.system;
using zendenix.verify;

namespace Examples
{
    /// <summary>
    /// <c>Examples melvania &lt;job&gt; [file]</c>, the foundation jobs of 006_melvania:
    /// <c>verify &lt;file.zendenix&gt;</c>, <c>licence &lt;file&gt;</c>, <c>log &lt;file&gt;</c> and <c>usb</c>;
    /// the file-format jobs <c>export|btx2ptx|mesh|pld &lt;input&gt; &lt;output&gt;</c> are in MelvaniaFileFormats.cs.
    /// </summary>
    public static partial class MelvaniaExample
    {
        public static int Run(string[] args)
        {
            string job = args.Length > 0 ? args[0].ToLowerInvariant() : "";
            if (job == "usb")
                return Usb();
            if (MelvaniaScannerExample.Jobs.Contains(job))
                return MelvaniaScannerExample.Run(job, args.Skip(1).ToArray());
            if (new[] { "export", "btx2ptx", "mesh", "pld" }.Contains(job))
                return RunFileFormats(job, args);
            if (args.Length != 2 || !new[] { "verify", "licence", "log" }.Contains(job))
            {
                Console.Error.WriteLine("usage: Examples melvania verify|licence|log <file>  or  Examples melvania usb  or  Examples melvania export|btx2ptx|mesh|pld <input> <output>");
                return 2;
            }
            switch (job)
            {
                case "verify": return Verify(args[1]);
                case "licence": return Licence(args[1]);
                default: return Log(args[1]);
            }
        }

        /// <summary>
        /// The parameter file through rprverifyBase.VerifyZENDENIX; each finding is printed.
        /// A value changed after the file's CheckSum was made shows as "CheckSum Error".
        /// </summary>
        public static int Verify(string file)
        {
            XmlDocument xd = new XmlDocument();
            xd.Load(file);
            int findings = 0;
            rprverifyBase.VerifyZENDENIX(xd, (sender, e) =>
            {
                findings++;
                XmlNode at = sender as XmlNode;
                Console.WriteLine("  {0}: {1}{2}", e.severity, e.message, at == null ? "" : " (at " + at.Name + ")");
            });
            Console.WriteLine(findings == 0 ? "  verified: no findings" : "  " + findings + " finding(s)");
            return findings == 0 ? 0 : 1;
        }

        /// <summary>
        /// new SLicense(file) and what it says; its reasons for refusing come on LogWin.Default.LogEx.
        /// </summary>
        public static int Licence(string file)
        {
            TextWriter logEx = LogWin.Default.LogEx;
            LogWin.Default.LogEx = new IndentWriter(Console.Out);
            try
            {
                if (!File.Exists(file))
                    Console.WriteLine("  no licence file " + file);
                SLicense lic = new SLicense(file);
                Console.WriteLine("  IsLicensed = {0}, IsUnlimited = {1}, DaysToEnd = {2}", lic.IsLicensed, lic.IsUnlimited, lic.DaysToEnd);
                return lic.IsLicensed ? 0 : 1;
            }
            finally
            {
                LogWin.Default.LogEx = logEx;
            }
        }

        /// <summary>
        /// Each line of the file ("LEVEL message") goes to a logger of NORLANIALog, which writes
        /// melvania.log, and to an EncryptedStream, melvania.enc (both in the temp folder's
        /// melvania-log folder). The plain log is read back; the encrypted one is reopened, which
        /// reads its seed and continues its key stream, and one more line is appended.
        /// </summary>
        public static int Log(string file)
        {
            string dir = Path.Combine(Path.GetTempPath(), "melvania-log");
            Directory.CreateDirectory(dir);
            string plain = Path.Combine(dir, "melvania.log"), enc = Path.Combine(dir, "melvania.enc");
            File.Delete(plain);
            File.Delete(enc);

            NORLANIALog.Configure();
            NORLANIALog.LogAllToFile(plain, false);
            IBSILog log = NORLANIALog.GetLogger(typeof(MelvaniaExample));
            int lines = 0;
            using (StreamWriter ew = new StreamWriter(new EncryptedStream(enc, true)))
                foreach (string line in File.ReadAllLines(file).Where(l => l.Trim().Length > 0 && !l.StartsWith("#")))
                {
                    string[] w = line.Split(new[] { ' ' }, 2);
                    string msg = w.Length > 1 ? w[1] : "";
                    switch (w[0].ToUpperInvariant())
                    {
                        case "FATAL": log.Fatal(msg); break;
                        case "ERROR": log.Error(msg); break;
                        case "WARN": log.Warn(msg); break;
                        case "TRACE": log.Trace(msg); break;
                        case "DEBUG": log.Debug(msg); break;
                        default: log.Info(msg); break;
                    }
                    ew.WriteLine(line);
                    lines++;
                }

            Console.WriteLine("  {0} line(s) logged; read back from {1}:", lines, plain);
            foreach (string l in File.ReadAllLines(plain))
                Console.WriteLine("    " + l);
            long before = new FileInfo(enc).Length;
            using (StreamWriter ew = new StreamWriter(new EncryptedStream(enc, false)))
                ew.WriteLine("INFO appended after reopening");
            byte[] data = File.ReadAllBytes(enc);
            Console.WriteLine("  {0}: {1} bytes, then {2} after appending a line; seed {3:X16}; plain text in it: {4}",
                enc, before, data.Length, BitConverter.ToUInt64(data, 0),
                Encoding.ASCII.GetString(data).Contains("Scanner") ? "yes" : "no");
            return 0;
        }

        /// <summary>
        /// Usb.IsScannerPresent, DriverInfo and Memory, through the stand-in for setupapi and
        /// kernel32 (stubs/Win32).
        /// </summary>
        public static int Usb()
        {
            HWEnv.SetStream(new IndentWriter(Console.Out));
            Console.WriteLine("  IsScannerPresent = " + new Usb().IsScannerPresent());
            DriverInfo.WriteDriverInfo(new IndentWriter(Console.Out));
            Memory.GetStatus();
            Memory.MEMORYSTATUSEX st = Memory.status;
            Console.WriteLine("  memory: load {0}%, physical {1} MB of {2} MB free, virtual {3} MB",
                st.dwMemoryLoad, st.ullAvailPhys >> 20, st.ullTotalPhys >> 20, st.ullTotalVirtual >> 20);
            Memory.Init();
            Console.WriteLine("  Require(1 MB) = {0}: opened {1}, locked {2}, word 0 = {3}",
                Memory.Require(1 << 20), Memory.Opened, Memory.locked, Memory.GetWord(0));
            Memory.Close();
            Console.WriteLine("  closed: opened {0}", Memory.Opened);
            HWEnv.SetStream(TextWriter.Null);
            return 0;
        }

        /// <summary>Indents what the library writes, under the example's own lines.</summary>
        class IndentWriter : TextWriter
        {
            readonly TextWriter m_out;
            public IndentWriter(TextWriter o) { m_out = o; }
            public override Encoding Encoding { get { return m_out.Encoding; } }
            public override void WriteLine(string s) { m_out.WriteLine("    " + s); }
            public override void Write(char c) { m_out.Write(c); }
        }
    }
}
