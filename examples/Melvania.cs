/*
 * Dispatches console jobs that exercise the melvania libraries. Run picks a job from the
 * lowercased first argument and hands it to the file-format, processing or scanner handlers, to
 * the library-layer jobs, or to verify, licence, log and usb here. The jobs here print their
 * results and return an exit code: 0 for success, 1 for a failed check and 2 for bad usage. The
 * record jobs share ConvStream, ReadWords and Chart, which build the stream descriptor, the word
 * array and the output buffers the extractors fill. The chain job links WordFileSource and
 * RecordSink in a FilterChain, which moves WordSample packets from the file to an aggregate
 * processor.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;
using melvania.lib.Layers;
using melvania.lib.RelPRV;
using melvania.lib.RSParm;
using melvania.lib.StreamFormats;
using melvania.lib.Streaming;
using norlania.lib.math;
using norlania.lib.math.geom;
using norlania.lib.log;
using norlania.lib.system;
using zendenix.verify;

namespace Examples
{
    /// <summary>
    /// <c>Examples melvania &lt;job&gt; [file]</c>, the foundation jobs of 006_melvania:
    /// <c>verify &lt;file.zendenix&gt;</c>, <c>licence &lt;file&gt;</c>, <c>log &lt;file&gt;</c> and <c>usb</c>;
    /// those of its library layer: <c>prv</c>, <c>rsparm</c>, <c>records</c>, <c>chain</c> and <c>layers</c>;
    /// the file-format jobs <c>export|btx2ptx|mesh|pld &lt;input&gt; &lt;output&gt;</c> are in MelvaniaFileFormats.cs.
    /// </summary>
    public static partial class MelvaniaExample
    {
        /// <summary>
        /// The tests run in a fixed order: usb, file formats, processing, scanner jobs, library
        /// layer, then the three single-file jobs. A name taken by an earlier test never reaches
        /// the usage message.
        /// </summary>
        public static int Run(string[] args)
        {
            // With no arguments the job is empty, fails every test and ends at the usage message
            // with exit code 2.
            string job = args.Length > 0 ? args[0].ToLowerInvariant() : "";
            if (job == "usb")
                return Usb();
            if (new[] { "export", "btx2ptx", "mesh", "pld" }.Contains(job))
                return RunFileFormats(job, args);
            // Markers, process, charts, expressview and calibrate need at least 4 arguments;
            // correct, header and xtalk need 2. With fewer, for example "markers a b", the job is
            // not dispatched here and goes on to the later checks.
            if (new[] { "correct", "markers", "header", "process", "charts", "expressview", "calibrate", "xtalk" }.Contains(job) && args.Length >= (job == "markers" || job == "process" || job == "charts" || job == "expressview" || job == "calibrate" ? 4 : 2))
                return RunProcessing(job, args);
            // Scanner jobs get the arguments after the job name, without the name itself.
            if (MelvaniaScannerExample.Jobs.Contains(job))
                return MelvaniaScannerExample.Run(job, args.Skip(1).ToArray());
            string[] rest = args.Skip(1).ToArray();
            // A library-layer job is chosen only when at least one argument follows its name. A
            // bare "prv" matches no case and ends at the usage message.
            switch (rest.Length > 0 ? job : "")
            {
                case "prv": return Prv(rest);
                case "rsparm": return ParamSets(rest);
                case "records": return Records(rest);
                case "chain": return Chain(rest);
                case "layers": return LayerJob(rest);
            }
            // Verify, licence and log take exactly one file. Any other job, or a wrong argument
            // count, prints the usage and returns 2.
            if (args.Length != 2 || !new[] { "verify", "licence", "log" }.Contains(job))
            {
                Console.Error.WriteLine("usage: Examples melvania verify|licence|log <file>  or  Examples melvania usb  or  Examples melvania export|btx2ptx|mesh|pld <input> <output>");
                Console.Error.WriteLine("       Examples melvania prv <file.zendenix> [<scanner.zendenix> <merged.zendenix>] | rsparm <file> <section> <name> <value> <out>");
                Console.Error.WriteLine("       Examples melvania records|chain <records.bin> | layers <grid.txt> [seconds]");
                Console.Error.WriteLine("       Examples melvania correct <file.zendenix> [config] | markers <base.mrk> <scan.mrk> <out.mrk> | header <in.c3d> | process|charts|expressview <in.c3d> <out> <file.zendenix>");
                Console.Error.WriteLine("       Examples melvania calibrate <in.c3d> <targets.mrk> <out.mrk> | xtalk <in.c3d>");
                return 2;
            }
            switch (job)
            {
                case "verify": return Verify(args[1]);
                case "licence": return Licence(args[1]);
                // Only "log" can reach default, because the check above lets through just the
                // three names.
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
            // The handler counts each finding and prints it. When the sender is an XmlNode, that
            // node's name follows the message.
            rprverifyBase.VerifyZENDENIX(xd, (sender, e) =>
            {
                findings++;
                XmlNode at = sender as XmlNode;
                Console.WriteLine("  {0}: {1}{2}", e.severity, e.message, at == null ? "" : " (at " + at.Name + ")");
            });
            Console.WriteLine(findings == 0 ? "  verified: no findings" : "  " + findings + " finding(s)");
            // Any finding, whatever its severity, makes the exit code 1.
            return findings == 0 ? 0 : 1;
        }

        /// <summary>
        /// new SLicense(file) and what it says; its reasons for refusing come on LogWin.Default.LogEx.
        /// </summary>
        public static int Licence(string file)
        {
            // LogEx is saved and replaced by an indenting console writer, so the licence's
            // messages print under this job's lines. The finally block puts it back even if
            // SLicense throws.
            TextWriter logEx = LogWin.Default.LogEx;
            LogWin.Default.LogEx = new IndentWriter(Console.Out);
            try
            {
                // A missing file is only reported. SLicense is still constructed, and its result
                // is printed.
                if (!File.Exists(file))
                    Console.WriteLine("  no licence file " + file);
                SLicense lic = new SLicense(file);
                Console.WriteLine("  IsLicensed = {0}, IsUnlimited = {1}, DaysToEnd = {2}", lic.IsLicensed, lic.IsUnlimited, lic.DaysToEnd);
                // The exit code is 1 when the licence reports that it is not licensed.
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
            // Both outputs are deleted first, so the counts and sizes printed come from this run
            // only.
            File.Delete(plain);
            File.Delete(enc);

            NORLANIALog.Configure();
            NORLANIALog.LogAllToFile(plain, false);
            IBSILog log = NORLANIALog.GetLogger(typeof(MelvaniaExample));
            int lines = 0;
            // Blank lines, and lines whose first character is '#', are skipped. A '#' after
            // leading spaces does not mark a comment. Every other line goes to the logger and,
            // whole, to the encrypted file.
            using (StreamWriter ew = new StreamWriter(new EncryptedStream(enc, true)))
                foreach (string line in File.ReadAllLines(file).Where(l => l.Trim().Length > 0 && !l.StartsWith("#")))
                {
                    // The line is split at its first space only: "WARN disk full" gives level WARN
                    // and message "disk full". A line without a space gives an empty message.
                    string[] w = line.Split(new[] { ' ' }, 2);
                    string msg = w.Length > 1 ? w[1] : "";
                    // Level words match in any case. INFO and any unknown word log at Info level,
                    // and the word is dropped from the logged message, though the encrypted copy
                    // keeps the whole line.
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
            // The length before reopening is kept, so the growth caused by the one appended line
            // can be shown.
            long before = new FileInfo(enc).Length;
            // Here the stream is opened with false, on the file just written, rather than with
            // true as when it was first created.
            using (StreamWriter ew = new StreamWriter(new EncryptedStream(enc, false)))
                ew.WriteLine("INFO appended after reopening");
            // The first 8 bytes are printed as a 64-bit hex value labelled seed. The search for
            // "Scanner" in the raw bytes shows whether that word appears there as readable text.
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
            // Library output goes through an indenting console writer for this job and is set back
            // to TextWriter.Null at the end.
            HWEnv.SetStream(new IndentWriter(Console.Out));
            Console.WriteLine("  IsScannerPresent = " + new Usb().IsScannerPresent());
            DriverInfo.WriteDriverInfo(new IndentWriter(Console.Out));
            Memory.GetStatus();
            Memory.MEMORYSTATUSEX st = Memory.status;
            // Shifting right by 20 turns bytes into whole megabytes and drops the remainder:
            // 3,221,225,472 bytes prints as 3072 MB.
            Console.WriteLine("  memory: load {0}%, physical {1} MB of {2} MB free, virtual {3} MB",
                st.dwMemoryLoad, st.ullAvailPhys >> 20, st.ullTotalPhys >> 20, st.ullTotalVirtual >> 20);
            // Init, Require, the word read and Close run in that order. Opened is printed again
            // after Close to show the state Close leaves.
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
            /// <summary>
            /// Only whole lines passed to WriteLine(string) get the four-space prefix. TextWriter
            /// routes Write(string) down to Write(char), so text built from several Write calls is
            /// not indented.
            /// </summary>
            public override void WriteLine(string s) { m_out.WriteLine("    " + s); }
            public override void Write(char c) { m_out.Write(c); }
        }

        // ---- library layer: parameter files, parameter sets, record streams, filter chain, layers ----

        /// <summary>
        /// prv &lt;file.zendenix&gt; [&lt;scanner.zendenix&gt; &lt;merged.zendenix&gt;]: schema check and load of a
        /// parameter file, its configurations and modules; with two more files, the scanner part of the
        /// second is merged into the first (Ru2ScannerEx) and saved.
        /// </summary>
        static int Prv(string[] a)
        {
            RelPrvContentS prv;
            try
            {
                // Any exception while loading ends the job: its message is printed and the exit
                // code is 1.
                prv = new RelPrvContentS(a[0]);
            }
            catch (Exception e)
            {
                Console.WriteLine("rejected: " + e.Message);
                return 1;
            }
            // The scanner identity, deflection system, default configuration and checksum result
            // are printed before the configurations are listed.
            ScannerIdentification id = prv.ScannerIdentification();
            Console.WriteLine("scanner " + id.ScannerId + " (" + id.ScannerLabel + "), deflection " + prv.ScannerDeflectionSystem());
            Console.WriteLine("default configuration " + prv.Config + " (" + prv.ConfigName + "), check sum " + (prv.CheckControlSum() ? "ok" : "wrong"));
            foreach (string c in prv.Configs)
            {
                IPrvConfiguration cfg = prv.GetConfiguration(c);
                Console.WriteLine("configuration {0}: passes {1}, frequencies {2}: {3}", c, cfg.NPass(), cfg.NFreq(),
                    string.Join(" ", Array.ConvertAll(cfg.Freqs(), f => f.ToString(CultureInfo.InvariantCulture))));
                foreach (string p in cfg.GetFreqPaths())
                    Console.WriteLine("  {0} gain {1}", p, cfg.GetGainValue(int.Parse(p.Split('.')[0]), p.Split('.')[1]).ToString(CultureInfo.InvariantCulture));
            }
            // Each module table is a dictionary of DictionaryEntry items whose values are cast to
            // the module description interfaces.
            foreach (DictionaryEntry m in prv.ModuleDescriptions())
                Console.WriteLine("module " + m.Key + " serial " + ((IModuleDescription)m.Value).SerialNumber);
            foreach (DictionaryEntry m in prv.CBUSModuleDescriptions())
                Console.WriteLine("CBUS module " + m.Key + ": stations " + string.Join(" ", ((ICBUSModuleDescription)m.Value).ProcessorDescr.StationsDescriptions.Keys.Cast<string>().OrderBy(s => s)));
            // The merge runs only when both extra files are given: a[1] supplies the scanner part,
            // and the result is saved to a[2] through a new RelPrvContent.
            if (a.Length >= 3)
            {
                RelPrvContent merged = new RelPrvContent(ZENDENIXMergeEx.Scanner2Ru(a[0], a[1], "example", "1.0", "scanner part merged"));
                merged.SavePRV(a[2]);
                Console.WriteLine("merged into " + a[2] + ", history items " + merged.Content.History.Item.Length);
            }
            return 0;
        }

        /// <summary>
        /// rsparm &lt;settings.xml&gt; &lt;section&gt; &lt;name&gt; &lt;value&gt; &lt;out.xml&gt;: the file as sectioned
        /// parameters and as a versioned parameter tree; the value is changed, saved and read back.
        /// </summary>
        static int ParamSets(string[] a)
        {
            // The input is processed twice. First as SectionedParams: set a[1].a[2] to a[3], save
            // to a[4] and reload to confirm. Then as a RootVParams tree, whose XML overwrites
            // a[4].
            SectionedParams sp = new SectionedParams();
            sp.Load(a[0]);
            sp.ToString(Console.Out);
            sp.SetParam(a[1], a[2], a[3]);
            sp.Save(a[4]);
            SectionedParams back = new SectionedParams();
            back.Load(a[4]);
            Console.WriteLine("saved and read back: {0}.{1} = {2}, version {3}", a[1], a[2], back.GetStringParam(a[1], a[2]), back.Version);

            RootVParams root = new RootVParams();
            root.Load(a[0], true);
            // old is built from root before the change, so it serves as the "before" side when it
            // is compared with the tree read back.
            RootVParams old = new RootVParams(root, "before");
            root.GetOrAddSection(a[1]).Set(a[2], a[3]);
            ((VParams)root.GetSection(a[1])).AddHistory("example", "changed " + a[2]);
            XmlDocument xd = new XmlDocument();
            xd.AppendChild(root.ToXml(xd));
            xd.Save(a[4]);
            RootVParams reread = new RootVParams();
            reread.Load(a[4], true);
            // MatchRParams fills diff, which is printed one entry a line; each entry is cast to
            // string.
            ArrayList diff = new ArrayList();
            old.MatchRParams(reread, diff, "before", "after");
            foreach (string d in diff)
                Console.WriteLine("  " + d);
            // root against reread tests the save-and-load round trip. old against reread shows
            // whether the change altered the checksum.
            Console.WriteLine("tree read back: sections {0}, last update \"{1}\", sums {2} {3}", string.Join(" ", reread.GetPathList(true)),
                reread.LastUpdateLine, root.CheckRSum() == reread.CheckRSum() ? "equal" : "differ", old.CheckRSum() == reread.CheckRSum() ? "equal to the old" : "unlike the old");
            return 0;
        }

        /// <summary>
        /// The stream descriptor the record jobs read with: convolution nodes 128 and 129 (time step 16)
        /// and encoder 64.
        /// </summary>
        public static RecordStreamDescriptorV2 ConvStream(bool encoder)
        {
            RecordStreamDescriptorV2 d = new RecordStreamDescriptorV2();
            // Two convolution descriptors, for n = 0 and n = 1, each stored in Records under its
            // own source ID.
            for (ushort n = 0; n < 2; n++)
            {
                ConvolutionRecordV2Descriptor c = new ConvolutionRecordV2Descriptor(n);
                c.m_WW = 16;
                d.Records.Add(c.getSourceID, c);
            }
            // The aggregate processor and the file source pass true. The chart extractor passes
            // false and leaves out the encoder.
            if (encoder)
            {
                EncoderRecordV2Descriptor e = new EncoderRecordV2Descriptor(0);
                d.Records.Add(e.getSourceID, e);
            }
            return d;
        }

        /// <summary>
        /// Reads the whole file and reinterprets it as 32-bit words in machine byte order. A
        /// trailing 1 to 3 bytes are dropped: a 10-byte file yields 2 words.
        /// </summary>
        public static IWordArray ReadWords(string file)
        {
            byte[] b = File.ReadAllBytes(file);
            uint[] w = new uint[b.Length / 4];
            Buffer.BlockCopy(b, 0, w, 0, w.Length * 4);
            return new IWordArray(w);
        }

        /// <summary>
        /// records &lt;file&gt;: a raw record stream (little-endian 32-bit words) through the aggregate
        /// processor, the convolution chart extractor and the BA83 dump extractor (source 192).
        /// </summary>
        static int Records(string[] a)
        {
            // The same word array is processed three times, each time independently: aggregated,
            // charted and dumped.
            IWordArray words = ReadWords(a[0]);

            AggregateRecordsProcessor agg = new AggregateRecordsProcessor();
            agg.StreamFormat = ConvStream(true);
            int layers = 0, complete = 0;
            // Each handed-over record counts as one layer; those reporting IsComplete also count
            // as complete.
            agg.ProcessRec = r => { layers++; if (r.IsComplete) complete++; };
            agg.ProcessBuffer(words, words.Count);
            Console.WriteLine("aggregate: {0} layers, {1} complete, {2} records of other sources", layers, complete, agg.ErrNonIDRecords);

            // The callback gets the filled buffers and a point count, prints channel 0's first
            // value and returns the same buffers to the extractor.
            ADCConvBufferExtractor conv = new ADCConvBufferExtractor((bufs, count) =>
            {
                Console.WriteLine("chart: {0} channels, {1} points, first amplitude {2}", bufs.Length, count, (int)bufs[0][0u]);
                return bufs;
            });
            conv.StreamFormat = ConvStream(false);
            // One output buffer per channel, sources times channels per node, each
            // m_PointsPerBuffer words long.
            conv.SetOutputBuffers(Chart(conv.NumberOfSources * conv.m_ChannelsPerNode, conv.m_PointsPerBuffer));
            conv.ProcessBuffer(words, words.Count);
            // Flush is called once the whole stream has been passed in.
            conv.Flush();

            StructuredStreamProcessor dumps = new StructuredStreamProcessor();
            DumpRecordsV2Extractor dump = new DumpRecordsV2Extractor((bufs, count) =>
            {
                Console.WriteLine("dump: {0} channels, {1} points, first samples {2} {3}", bufs.Length, count, (int)bufs[0][0u], (int)bufs[1][0u]);
                return bufs;
            });
            // The dump extractor is registered for source CDS_D, and the stream format is built
            // with the same code.
            dumps.SetProcessor(dump, (int)RecordSourceCode.CDS_D);
            dumps.StreamFormat = new DumpStreamDescriptorBA83((short)RecordSourceCode.CDS_D);
            // The dump callback reads bufs[1], so the extractor must report at least two channels.
            dump.SetOutputBuffers(Chart(dump.m_Channels, dump.m_PointsPerBuffer));
            dumps.ProcessBuffer(words, words.Count);
            dump.Flush();
            dumps.PrintStatistics(Console.Out);
            return 0;
        }

        /// <summary>
        /// Builds the given number of separate IWordArray buffers, each of the given number of
        /// words. Zero channels gives an empty array.
        /// </summary>
        static IWordMemRW[] Chart(int channels, uint points)
        {
            IWordMemRW[] b = new IWordMemRW[channels];
            for (int i = 0; i < channels; i++)
                b[i] = new IWordArray(points);
            return b;
        }

        /// <summary>
        /// chain &lt;file&gt;: a FilterChain connects a file source to a sink by itself and moves the record
        /// stream through in 256-word samples; the sink hands them to the aggregate processor.
        /// </summary>
        static int Chain(string[] a)
        {
            // The sink and the source receive the chain in their constructors. RunSync is then the
            // only call that moves data, and the counts are read after it returns.
            FilterChain chain = new FilterChain();
            AggregateRecordsProcessor agg = new AggregateRecordsProcessor();
            agg.StreamFormat = ConvStream(true);
            int layers = 0;
            agg.ProcessRec = r => layers++;
            RecordSink rec = new RecordSink("REC", chain, agg);
            // 256 is the source's packet size, the most words one sample carries.
            WordFileSource src = new WordFileSource("SRC", chain, a[0], 256);
            chain.RunSync();
            Console.WriteLine("chain done: {0} samples read, {1} words processed, {2} aggregated layers", src.Samples, rec.Words, layers);
            chain.PrintStatistics(Console.Out);
            return 0;
        }

        /// <summary>
        /// A sample carrying up to PacketSize 32-bit words; both are sample members, so clones share
        /// them.
        /// </summary>
        [DeclareSampleMember("DATA", typeof(uint[])), DeclareSampleMember("COUNT", typeof(int))]
        public class WordSample : CMediaSample
        {
            /// <summary>
            /// Only DATA is set here. The source sets COUNT before delivering, because a final
            /// sample from a file can hold fewer words than the array.
            /// </summary>
            public WordSample(int size) { this["DATA"] = new uint[size]; }
            public uint[] Words { get { return (uint[])this["DATA"]; } set { this["DATA"] = value; } }
            public int Count { get { return (int)this["COUNT"]; } set { this["COUNT"] = value; } }
        }

        public class WordInputPin : BasePacketInputPin
        {
            public WordInputPin(IFilter host, string name, int pool) : base(host, name, pool) { }
            /// <summary>
            /// The allocator's pool holds WordSample objects, m_PoolSize of them.
            /// </summary>
            public override IMemoryAllocator CreateAllocator() { return new BaseMemoryAllocator(m_PoolSize, typeof(WordSample), this); }
        }

        /// <summary>
        /// The host's data source: a file of words delivered in samples of the output's packet size.
        /// </summary>
        [DeclareBaseOutPin("OUT")]
        public class WordFileSource : BaseChainedFilter
        {
            /// <summary>
            /// The reader stays open across Run calls and is closed only at end of stream.
            /// </summary>
            readonly BinaryReader m_rd;
            public int Samples;
            public WordFileSource(string name, IFilterChain chain, string file, int size) : base(name, chain)
            {
                m_rd = new BinaryReader(File.OpenRead(file));
                // The packet size and the record format are set on the output pin in the
                // constructor, before RunSync is called.
                m_OutPins[0].PacketSize = size;
                m_OutPins[0].Format = ConvStream(true);
            }
            public override void OnInPinAfterReceiveConnection(IPin _in) { }
            public override bool Run()
            {
                WordSample s = (WordSample)m_OutPins[0].GetDeliveryBuffer();
                // Each sample gets a new array of PacketSize words. Words past Count stay zero.
                s.Words = new uint[m_OutPins[0].PacketSize];
                int n = 0;
                // Reads until the packet is full or the file ends. A 600-byte file with size 256
                // gives one sample of 150 words, and the next call reads nothing.
                while (n < s.Words.Length && m_rd.BaseStream.Position < m_rd.BaseStream.Length)
                    s.Words[n++] = m_rd.ReadUInt32();
                // When nothing was read, the sample is disposed, the file closed and end of stream
                // delivered; returning false reports that no data remains.
                if (n == 0)
                {
                    s.Dispose();
                    m_rd.Close();
                    m_OutPins[0].DeliverEndOfStream();
                    return false;
                }
                s.Count = n;
                Samples++;
                // Samples counts delivered packets. Chain prints it after RunSync.
                m_OutPins[0].Deliver(s);
                return true;
            }
        }

        /// <summary>
        /// Sink: hands each sample's words to a stream processor (if any) and counts them.
        /// </summary>
        [DeclareInPin("IN", typeof(WordInputPin), 8)]
        public class RecordSink : BaseTerminatorFilter
        {
            /// <summary>
            /// m_proc may be null, in which case words are only counted.
            /// </summary>
            readonly IStreamProcessor m_proc;
            public long Words;
            public RecordSink(string name, IFilterChain chain, IStreamProcessor proc) : base(name, chain) { m_proc = proc; }
            public override void OnInPinAfterReceiveConnection(IPin _in) { }
            protected override bool ProcessSample(string name, CMediaSample smp)
            {
                WordSample s = (WordSample)smp;
                // Count is used, not the array length, so a short final sample adds only the words
                // it actually holds.
                Words += s.Count;
                if (m_proc != null)
                    m_proc.ProcessBuffer(new IWordArray(s.Words), (uint)s.Count);
                return true;
            }
        }

        /// <summary>
        /// layers &lt;grid.txt&gt; [seconds]: a numeric layer from a grid of values (one row a line), its
        /// colour settings (MEDTParams) and colours, a mask of the upper half smoothed and outlined
        /// (Bitlib), then the layer list (LayerItemTst.Tmp: ucLayers from the built-in preferences)
        /// and the LProperty dialog on its first item, each shown for a moment and closed.
        /// </summary>
        static int LayerJob(string[] a)
        {
            // Blank lines are dropped and each remaining line is split on spaces and tabs. At
            // least one line is needed, and every row needs at least as many values as the first,
            // which sets the width.
            string[][] rows = File.ReadAllLines(a[0]).Where(l => l.Trim() != "")
                .Select(l => l.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)).ToArray();
            // The first row's length and the number of rows size the grid, and the loops below use
            // the grid's NX and NY.
            MemI mem = new MemI(rows[0].Length, rows.Length);
            for (int y = 0; y < mem.NY; y++)
                for (int x = 0; x < mem.NX; x++)
                    mem[x, y] = int.Parse(rows[y][x], CultureInfo.InvariantCulture);
            LayerA layer = new LayerA(Path.GetFileNameWithoutExtension(a[0]), mem);
            MEDTParams edt = new MEDTParams(layer);
            Console.WriteLine("layer {0}: {1} x {2}, values {3} .. {4}, step {5}", layer.Name, layer.NX, layer.NY, edt.MinValue, edt.MaxValue, edt.DistStep);
            IVal2Color v2c = edt.GetColorConvertor();
            // Colours are printed for the minimum, the midpoint and the maximum that MEDTParams
            // reports.
            foreach (double v in new[] { edt.MinValue, (edt.MinValue + edt.MaxValue) / 2, edt.MaxValue })
                Console.WriteLine("  colour of {0}: {1}", v, v2c.Val2Col(v));

            // A cell enters the mask when its value is at or above the midpoint: with values 0 to
            // 10 the cut is 5, so a 5 is included.
            BitMask mask = new BitMask(layer.NX, layer.NY);
            for (int y = 0; y < mem.NY; y++)
                for (int x = 0; x < mem.NX; x++)
                    if (mem.GetInt(x, y) >= (edt.MinValue + edt.MaxValue) / 2)
                        mask.SetBit(x, y);
            BitMask smooth = Bitlib.BitMaskSmooth(mask);
            // The outline is traced on the border of the smoothed mask. A null result prints as 0
            // cells.
            IDX[] contour = Bitlib.BitMaskContourII(smooth.MaskBorder());
            Console.WriteLine("mask of the upper half: {0} cells, smoothed {1}, outline of {2} cells", Count(mask), Count(smooth), contour == null ? 0 : contour.Length);
            // Each row prints '#' for cells in the smoothed mask, '+' for cells only in the raw
            // mask and '.' for the rest.
            for (int y = 0; y < smooth.NY; y++)
                Console.WriteLine("  " + new string(Enumerable.Range(0, smooth.NX).Select(x => smooth[x, y] ? '#' : (mask[x, y] ? '+' : '.')).ToArray()));

            // The optional seconds become the interval in milliseconds: "2.5" gives 2500. Without
            // it the interval is 1500 ms.
            int ms = a.Length > 1 ? (int)(double.Parse(a[1], CultureInfo.InvariantCulture) * 1000) : 1500;
            System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Interval = ms };
            t.Tick += (s, e) =>
            {
                // The timer is stopped first, so the handler runs only once.
                t.Stop();
                // OpenForms is copied with ToArray, because closing forms inside the loop changes
                // that collection.
                foreach (System.Windows.Forms.Form f in System.Windows.Forms.Application.OpenForms.Cast<System.Windows.Forms.Form>().ToArray())
                {
                    ucLayers ul = f.Controls.OfType<ucLayers>().FirstOrDefault();
                    if (ul == null)
                        continue;
                    // The control's first child must be a ListView with at least one item, because
                    // Items[0] is edited below.
                    System.Windows.Forms.ListView lv = (System.Windows.Forms.ListView)ul.Controls[0];
                    foreach (System.Windows.Forms.ListViewItem it in lv.Items)
                        Console.WriteLine("  {0,-10} {1}", it.GetType().Name, string.Join(" | ", it.SubItems.Cast<System.Windows.Forms.ListViewItem.ListViewSubItem>().Select(si => si.Text)));
                    using (LProperty dlg = new LProperty())
                    {
                        dlg.EdtObject = lv.Items[0];
                        dlg.Show(f);
                        // DoEvents lets the shown dialog handle its pending messages before its
                        // title and edited object are read.
                        System.Windows.Forms.Application.DoEvents();
                        Console.WriteLine("  LProperty \"{0}\" edits {1} ({2})", dlg.Text, ((LayerItem)dlg.EdtObject).Name, dlg.EdtObject.GetType().Name);
                        dlg.Close();
                    }
                    f.Close();
                }
            };
            // The timer starts before LayerItemTst.Tmp, because the tick is what closes the forms
            // Tmp shows.
            t.Start();
            Console.WriteLine("layer list (LayerItemTst.Tmp):");
            LayerItemTst.Tmp();
            return 0;
        }

        /// <summary>
        /// Visits every cell and counts the set ones; an empty mask gives 0.
        /// </summary>
        static int Count(BitMask m)
        {
            int n = 0;
            for (int y = 0; y < m.NY; y++)
                for (int x = 0; x < m.NX; x++)
                    if (m[x, y])
                        n++;
            return n;
        }
    }
}
