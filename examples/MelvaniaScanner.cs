using System;
using System.Collections;
using System.IO;
using melvania.lib.HWEnv;
using melvania.lib.RelPRV;
using melvania.sc.Deflection;
using melvania.sc.HWCore;
using melvania.sc.ScanLib;
using melvania.sc.ScanStreaming;
using melvania.sc.MelraVex;
using melvania.sc.MelraVex.SLSupport;
using melvania.sc.ScanDeflection;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace Examples
{
    /// <summary>
    /// The scanner control jobs of 006_melvania: <c>Examples melvania &lt;job&gt; &lt;param-file&gt; [board-file] …</c>.
    /// The scanner board is the stand-in of stubs/Win32; it is plugged in by naming its board file
    /// in MELVANIA_BOARD, as the device watch would report its arrival.
    /// </summary>
    public static class MelvaniaScannerExample
    {
        public static readonly string[] Jobs = { "modules", "wakeup", "opmodes", "scan", "laser", "power", "registers", "record", "motors", "stream", "qc", "compress", "preview", "cprread" };

        public static int Run(string job, string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: Examples melvania {0} <param-file> [board-file]", job);
                return 2;
            }
            switch (job)
            {
                case "qc": return QualityCheck(args[0]);
                case "modules": return Modules(args[0]);
                case "motors": return Motors(args[0], args.Length > 1 ? args[1] : null);
                case "wakeup": return WakeUp(args[0], args.Length > 1 ? args[1] : null);
                case "laser":
                case "power":
                case "registers":
                    if (args.Length != 2) break;
                    return OnBoard(job, args[0], args[1]);
                case "opmodes":
                    if (args.Length != 2) break;
                    return OpModes(args[0], args[1]);
                case "scan":
                    if (args.Length != 3) break;
                    return Scan(args[0], args[1], args[2]);
                case "record":
                    if (args.Length != 3) break;
                    return Record(args[0], args[1], args[2]);
                case "compress":
                    if (args.Length != 4) break;
                    return Compress(args[0], args[1], args[2], args[3]);
                case "cprread":
                    if (args.Length != 3) break;
                    return CprRead(args[0], args[1], args[2]);
                case "stream":
                    if (args.Length != 3) break;
                    return Stream(args[0], args[1], args[2]);
                case "preview":
                    if (args.Length != 3) break;
                    return Preview(args[0], args[1], args[2]);
            }
            Console.Error.WriteLine("usage: Examples melvania {0} <param-file> <board-file>{1}", job, job == "scan" || job == "record" || job == "stream" || job == "preview" ? " <out-file>" : job == "cprread" ? " <dump-file>" : job == "compress" ? " <dump-file> <out-file>" : "");
            return 2;
        }

        /// <summary>
        /// The scanner library on the parameter file, its modules built in the code's emulation
        /// mode with no board plugged in (a board left from before is unplugged), as InitParameters does it.
        /// </summary>
        public static ScannerLibDeflection Open(string paramFile)
        {
            return Open(paramFile, Console.Out);
        }

        /// <summary>
        /// The same, the library's, the hardware's and the log window's messages going to log.
        /// </summary>
        public static ScannerLibDeflection Open(string paramFile, TextWriter log)
        {
            Environment.SetEnvironmentVariable("MELVANIA_BOARD", null);
            if (USBDevice.Instance.OnDisconnect("board"))
                ScannerLibDeflection.ScannerOff();      // as the device watch reports the removal
            HWDebugging.EmulationMode = true;
            HWEnv.SetStream(log);
            melvania.lib.Gen.LogWin.Default.Log = log;
            ScannerLibDeflection lib = new ScannerLibDeflection(log, new RelPrvContentS(paramFile));
            if (!lib.InitParameters())
                throw new ApplicationException("module init failed");
            return lib;
        }

        /// <summary>
        /// The board arrives: what DeviceNotifier reports through USBDevice.OnConnect.
        /// </summary>
        public static bool Plug(string boardFile)
        {
            Environment.SetEnvironmentVariable("MELVANIA_BOARD", Path.GetFullPath(boardFile));
            return USBDevice.Instance.OnConnect(USBDevice.Instance.USB.ClassGUID, "board");
        }

        /// <summary>
        /// The library on the woken board, out of emulation, for the jobs that stream. The ADC
        /// board's FPGA images are absent, so that module stays in its own emulation mode.
        /// </summary>
        public static ScannerLibDeflection Woken(string paramFile, string boardFile, TextWriter log)
        {
            ScannerLibDeflection lib = Open(paramFile, log);
            Plug(boardFile);
            HWDebugging.EmulationMode = false;
            lib.DeviceInit();
            lib.GetModules().GetCommunicationModule().m_digital.LVDS.EmulationMode = true;
            return lib;
        }

        // Job 1
        static int Modules(string paramFile)
        {
            ScannerLibDeflection lib = Open(paramFile);
            ModuleManager mm = lib.GetModules();
            Console.WriteLine("1. modules:");
            foreach (ModuleBase m in mm.modules)
                Console.WriteLine("   module {0}", m);
            foreach (CBUSStation st in mm.CBUS_Stations.Values)
                Console.WriteLine("   CBUS station {0} address 0x{1:X2} id {2}", st.StationName, st.StationAddress, st.CBUS_ID);
            foreach (FunctionalBlock fb in mm.Fblocks.AllBlocks)
                Console.WriteLine("   block {0} ({1})", fb.Id, fb.Role);
            return 0;
        }

        // Job 2
        static int WakeUp(string paramFile, string boardFile)
        {
            ScannerLibDeflection lib = Open(paramFile);
            Console.WriteLine("2. board plugged in: {0}", boardFile != null && Plug(boardFile));
            Console.WriteLine("2. scanner ready: {0}", ScannerLibDeflection.ScannerReady);
            HWDebugging.EmulationMode = false;
            bool ok = lib.DeviceInit();
            Console.WriteLine("2. device init: {0}, state {1}", ok, lib.DeviceState);
            return 0;
        }

        // Job 3: operation modes, frequencies and CBUS parameters of the default configuration
        static int OpModes(string paramFile, string boardFile)
        {
            ScannerLibDeflection lib = Woken(paramFile, boardFile, Console.Out);
            melvania.sc.MelraVex.OperationModeManager om = (melvania.sc.MelraVex.OperationModeManager)lib.OperationModeManager;
            string cfg = om.GetDefaultConfig();
            Console.WriteLine("3. set configuration {0}: {1}, {2} passes", cfg, om.SetConfigurationX(cfg), om.NPasses);
            om.SetFreq(0);
            om.SetPass(0);
            Console.WriteLine("3. pass {0}: {1}", om.GetFreq(), om.GetFreqState(0));
            om.PrepareForScanStart();
            Hashtable pars = lib.GetModules().GetCBUSParameters();
            foreach (DictionaryEntry e in om.GetCBUSVals(0))
            {
                ICbusParameter p = (ICbusParameter)pars[((string)e.Key).Substring(10)];
                Console.WriteLine("3. CBUS {0} = {1}: {2}", e.Key, e.Value, p == null ? "no such parameter" : p.FullName + " holds " + p.GetValue());
            }
            om.TiltOn(true);
            melvania.sc.MelraVex.OperationModeManager.CMEAS();
            return 0;
        }

        // Job 11: the QC test chain over a saved dump (the record job's file): the dump records'
        // analyser between the file reader and a terminator, its statistics printed
        static int QualityCheck(string dumpFile)
        {
            HardwareTests.FileStreamDumpRecordsV2AnalyzerChain chain = new HardwareTests.FileStreamDumpRecordsV2AnalyzerChain(dumpFile, 0, 1);
            chain.RunSync();
            chain.Stop();
            chain.PrintStatistics(Console.Out);
            return 0;
        }

        // The board's stream, len bytes, saved raw with its format (the recorder's StreamToFile) to
        // dumpFile; the ADC block and the scan's helper that read it back
        static FBADCChainBuilder SaveRaw(string paramFile, string boardFile, string dumpFile, ulong len, out StreamScanHelper helper)
        {
            ModuleManager mm = Woken(paramFile, boardFile, Console.Out).GetModules();
            S3DRecorder rec = new S3DRecorder(dumpFile, null, len, null, RecordMode.StreamToFile);
            rec.Start();
            rec.Stop();
            rec.Close();
            Console.WriteLine("9. raw stream saved: {0} bytes", new FileInfo(dumpFile).Length);
            melvania.sc.MelraVex.Scan.OpModes.PrepareForScan(out helper);
            return (FBADCChainBuilder)mm.Fblocks[FBRole.ADC];
        }

        // Job 9: the stream saved raw with its format (the recorder's StreamToFile), then that dump
        // through the compress-and-save chain into a scan file, as the scan does on the board's stream
        static int Compress(string paramFile, string boardFile, string dumpFile, string outFile)
        {
            StreamScanHelper helper;
            IFilterBuilder fb = SaveRaw(paramFile, boardFile, dumpFile, 2 << 20, out helper);
            ScanRecordParams p = new ScanRecordParams { len = 2 << 20, rFile = new RecFile(outFile), rType = RecFile.WorkTypeMFC(0) };
            ChainSegment seg = fb.CompressAndSaveSegment(fb.ScanExtractStopChain(dumpFile, null, 0, helper), p, new Updater());
            seg.RunSync();
            p.rFile.Close();
            int sections, points = ScanPoints(outFile, out sections);
            Console.WriteLine("9. compressed: {0} bytes, {1} work sections, {2} points", new FileInfo(outFile).Length, sections, points);
            return points > 0 ? 0 : 1;
        }

        // Job 9, the C5 records' reader (CprReader.cs): 64 KB of the board's C5 stream saved raw with its
        // format, then that dump through the ADC block's CompressSegment (BY71_ECSSegmentStat,
        // BY71C5StatProcess) into a TiltCollector, with no scan file
        static int CprRead(string paramFile, string boardFile, string dumpFile)
        {
            StreamScanHelper helper;
            FBADCChainBuilder fb = SaveRaw(paramFile, boardFile, dumpFile, 64 << 10, out helper);
            Updater run = new Updater();
            TiltCollector tilt = new TiltCollector(run.OperationModeManager.GetEncoderData());
            ScanRecordParams p = new ScanRecordParams { len = 64 << 10, rType = RecFile.WorkTypeMFC(0) };
            ChainSegment seg = fb.CompressSegment(fb.ScanExtractStopChain(dumpFile, null, 0, helper), p, run, tilt);
            seg.RunSync();
            seg.PrintStatistics(Console.Out);
            double[] fit = tilt.GetResult();
            Console.WriteLine("9. tilt fit: {0}", fit == null ? "none (the pan does not turn: the fit needs a scan, see the charts job)" : string.Join(" ", Array.ConvertAll(fit, v => v.ToString("F3"))));

            RecFile raw = new RecFile(dumpFile + ".rec");
            new RawSaveSegment(fb.ScanExtractStopChain(dumpFile, null, 0, helper), raw).RunSync();
            raw.Close();
            Console.WriteLine("9. raw sections saved: {0} bytes", new FileInfo(dumpFile + ".rec").Length);
            return 0;
        }

        // The stream's RawSaveFilter as a segment's sink (nothing in the code builds one): 16 KB
        // sections of the stream type into the record file
        class RawSaveSegment : ChainSegment
        {
            readonly RecFile file;

            public RawSaveSegment(melvania.lib.Streaming.IFilterChain head, RecFile file) : base(head)
            {
                this.file = file;
            }

            public override void BuildChainComponents()
            {
                base.BuildChainComponents();
                new RawSaveFilter(this) { RecFile = file, RecType = RecType.ST_3D, SectionSize = 16 << 10 };
            }
        }

        // The scan's sector: pan 0..2 degrees at 10 x 10 points a degree.
        static void Sector(ScanSphericalStarter starter, ScannerLibDeflection lib)
        {
            SphericalScanData data = new SphericalScanData();
            data.Areas = new SphericalAreas(0, 2);
            data.HDens = 10;
            data.VDens = 10;
            starter.ScanData = data;
            starter.ScanInfo = (ISphericalInfoProvider)lib.m_scannerinfo;
        }

        // Job 4: a spherical scan of a 2-degree pan sector, its stream from the board's scene.
        static int Scan(string paramFile, string boardFile, string outFile)
        {
            ScannerLibDeflection lib = Woken(paramFile, boardFile, Console.Out);
            lib.SetScanFileName(outFile);
            ScanSphericalStarter starter = (ScanSphericalStarter)lib.CreateScanStarter(new ScanHeaderInfo("example", 10, 10, 0, 2));
            Sector(starter, lib);
            starter.ScanProgress = done => Console.WriteLine("4. progress {0}", done);
            starter.ScanSectionCompleted += e => Console.WriteLine("4. section completed");
            bool ok = starter.Run(CalibrSect.NONE);
            int sections, points = ScanPoints(outFile, out sections);
            Console.WriteLine("4. scan: {0}, file {1} bytes, {2} work sections, {3} points", ok, new FileInfo(outFile).Length, sections, points);
            return ok && points > 0 ? 0 : 1;
        }

        /// <summary>
        /// Job 5: the preview's amplitude picture (ScanPreviewBMP, 5 pixels a degree, pan 0..2, mirror
        /// 0..180 front and back) drawn by the fast scan chain from the board's C5 records while
        /// the preview starter scans pan 0..2 degrees into a scan file beside the picture.
        /// </summary>
        public static System.Drawing.Bitmap Preview(ScannerLibDeflection lib, string picFile)
        {
            ScanSphericalStarter starter = lib.CreateScanPreview();
            starter.ScanWriter = new ScanWriterN(Path.ChangeExtension(picFile, ".c3d")) { Params = new ScanHeaderInfo("preview", 10, 10, 0, 2) };
            Sector(starter, lib);
            ScanPreviewBMP pic = new ScanPreviewBMP(5, 0, 2, 0, 180, true, true);
            starter.m_scanImg = pic;
            starter.UseFastScan = true;
            starter.Run(CalibrSect.NONE);
            pic.BMP.Save(picFile, System.Drawing.Imaging.ImageFormat.Bmp);
            int side = (pic.Width - 16) / 2;        // the front and the back half, 16 pixels apart
            foreach (double[] d in pic.RegionsToDegrees(new[] { new[] { 0, side - 1, 0, pic.Height - 1 }, new[] { pic.Width - side, pic.Width - 1, 0, pic.Height - 1 } }, true))
                Console.WriteLine("5. picture region: pan {0:F1}..{1:F1}, mirror {2:F1}..{3:F1} degrees", d[0], d[1], d[2], d[3]);
            return pic.BMP;
        }

        static int Preview(string paramFile, string boardFile, string picFile)
        {
            System.Drawing.Bitmap bmp = Preview(Woken(paramFile, boardFile, Console.Out), picFile);
            Console.WriteLine("5. preview {0}: {1} x {2} pixels, {3} bytes", picFile, bmp.Width, bmp.Height, new FileInfo(picFile).Length);
            foreach (int y in new[] { 100, 225, 600 })
            {
                string row = "";
                for (int x = 0; x < bmp.Width; x++)
                    row += " " + bmp.GetPixel(x, y).R;
                Console.WriteLine("5. pixels of row {0}:{1}", y, row);
            }
            return 0;
        }

        /// <summary>
        /// The points of the first pass's work sections in a scan file: the file is a row of
        /// records (int type, int length, the data); a work section's point counter is its fifth int.
        /// </summary>
        public static int ScanPoints(string file, out int sections)
        {
            int work = (int)melvania.sc.ScanStreaming.RecFile.WorkTypeMFC(0), points = 0;
            sections = 0;
            using (BinaryReader r = new BinaryReader(File.OpenRead(file)))
                while (r.BaseStream.Length - r.BaseStream.Position >= 8)
                {
                    long at = r.BaseStream.Position;
                    int type = r.ReadInt32(), len = r.ReadInt32();
                    if (type == work && len >= 12)
                    {
                        r.ReadInt64();
                        points += r.ReadInt32();
                        sections++;
                    }
                    r.BaseStream.Position = at + 8 + len;
                }
            return points;
        }

        /// <summary>
        /// Jobs 7, 8 and 12 on the woken board, out of emulation.
        /// </summary>
        static int OnBoard(string job, string paramFile, string boardFile)
        {
            ScannerLibDeflection lib = Open(paramFile);
            Plug(boardFile);
            HWDebugging.EmulationMode = false;
            ModuleManager mm = lib.GetModules();
            if (job == "laser")
                return Laser(mm);
            if (job == "power")
            {
                lib.DeviceInit();       // wakes the stations, the thermometers among them
                return Power(mm);
            }
            return Registers(mm);
        }

        // Job 7: laser and the laser-safety interlock
        static int Laser(ModuleManager mm)
        {
            FBLaserSafetyNoDeflection safety = mm.GetLaserSafety();
            ILaser laser = mm.GetLaser();
            safety.SafetyOverride();
            Console.WriteLine("7. safety override: {0}", FBLaserSafetyNoDeflection.FormatSafetyFlags(safety.GetFlags()));
            safety.SafetyEnable();
            safety.SafetyCheck();
            Console.WriteLine("7. safety enabled: {0}", FBLaserSafetyNoDeflection.FormatSafetyFlags(safety.GetFlags()));
            Console.WriteLine("7. laser on: {0}, is on {1}", laser.On(), laser.IsOn);
            Console.WriteLine("7. emission: {0}", safety.GetLaserEmission());
            bool open = safety.OnAfterShutterOpen();
            Console.WriteLine("7. interlock with the shutter open: {0}", open ? "consistent" : "mismatch");
            Console.WriteLine("7. laser off: {0}, is off {1}", laser.Off(), laser.IsOff);
            return open ? 0 : 1;
        }

        // Job 8: power supply and overheat limits
        static int Power(ModuleManager mm)
        {
            string power = Cygnal.ChkPower();
            Console.WriteLine("8. power: {0}", power ?? "within limits");
            Cygnal.DumpAll();
            double[] temperatures = mm.m_TSManager.GetThermo();
            OverheatInfo overheat = new OverheatInfo();
            Console.WriteLine("8. overheat at {0} C (critical {1:F1} C): {2}", string.Join(", ", temperatures), OverheatInfo.CriticalTemperature, overheat.Check(temperatures));
            mm.m_TSManager.DumpAll(Console.Out);
            return power == null ? 0 : 1;
        }

        // Job 12: registers and bus
        static int Registers(ModuleManager mm)
        {
            BY7XModuleBase board = (BY7XModuleBase)mm.GetCommunicationModule().m_digital;
            HWSupport.tracesOn();
            Console.WriteLine("12. XTEST pattern test: {0}", board.Registers.XTEST.Test(0x5AA5));
            board.Registers.CBUSCTR.PRESC.SValue = 2;
            board.Registers.CBUSCTR.DELAY.SValue = 1;
            board.Registers.CBUSCTR.Sync();
            board.Registers.CBUSCTR.ReportRegister();
            Console.WriteLine("12. CBUSCTR.PRESC read back: {0}", board.Registers.CBUSCTR.PRESC.HValue);
            foreach (CBUSStation st in mm.CBUS_Stations.Values)
                Console.WriteLine("12. CBUS station {0}: id 0x{1:X2}, version {2}", st.StationName, st.GetID(), st.GetVER());
            ScanStarterBase.PrintLVDSStat(board);
            HWSupport.tracesOff();
            return 0;
        }

        // Job 10: 3-D recording, a raw dump of the board's stream
        static int Record(string paramFile, string boardFile, string outFile)
        {
            Woken(paramFile, boardFile, Console.Out);
            S3DRecorder rec = new S3DRecorder(outFile, null, 4 << 20, done => Console.WriteLine("10. progress {0}", done), RecordMode.Dump);
            rec.Start();
            rec.Stop();
            rec.Close();
            Console.WriteLine("10. recorded {0} bytes", new FileInfo(outFile).Length);
            return 0;
        }

        // Job 6: motors and deflection, on the board's drives (or in the code's own emulation mode without a board)
        static int Motors(string paramFile, string boardFile)
        {
            ModuleManager mm = (boardFile == null ? Open(paramFile) : Woken(paramFile, boardFile, Console.Out)).GetModules();
            FBSphericalDeflection deflection = (FBSphericalDeflection)mm.Fblocks[FBRole.DeflectionSystem];
            SphericalScannerInfo info = new SphericalScannerInfo(mm);
            deflection.PowerUp(info);
            Console.WriteLine("6. pan move to 30: {0}, pan at {1:F3}", deflection.MovePanTo(30), deflection.PanAxis.GetControllerPosition());
            Console.WriteLine("6. mirror zero mark at {0:F3}", deflection.MirrorAxis.LocateZeroMark());
            Console.WriteLine("6. pan zero mark at {0:F3}, pan at {1:F3}", deflection.PanAxis.LocateZeroMark(), deflection.PanAxis.GetControllerPosition());
            deflection.MoveToStartPosition(info);
            deflection.PanAxis.SetZeroPosition();
            deflection.PanAxis.Stop();
            deflection.PowerDown(info);
            Console.WriteLine("6. pan parking at {0:F3} (specified {1}), stopped, powered down", deflection.PanAxis.ParkingPosition, deflection.PanAxis.ParkingPositionSpecified);
            return 0;
        }

        /// <summary>
        /// Job 9, the stream's USB source: OverlappedIsochUSB keeps eight reads queued on the
        /// board's endpoint 0x82; the first megabyte is written to outFile with FileUtilsUSB.WriteFile.
        /// Returns the combined record headers seen (bit 31 set, length in bits 24-30).
        /// </summary>
        public static unsafe int ReadStream(ModuleManager mm, string outFile)
        {
            const int factor = 8, size = 128 * 1024;
            IntPtr[] bufs = new IntPtr[factor];
            for (int i = 0; i < factor; i++)
                bufs[i] = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
            int delivered = 0, headers = 0;
            System.Threading.ManualResetEvent cancel = new System.Threading.ManualResetEvent(false);
            using (FileStream f = new FileStream(outFile, FileMode.Create))
            {
                IntPtr h = f.SafeFileHandle.DangerousGetHandle();
                new OverlappedIsochUSB(mm.GetCommunicationModule().m_digital).DoReadStreamOverlapped(bufs, size, i =>
                {
                    uint done = 0;
                    FileUtilsUSB.WriteFile(h, bufs[i], size, ref done, IntPtr.Zero);
                    int* w = (int*)bufs[i];
                    for (int k = 0; k < size / 4; k += ((w[k] >> 24) & 0x7f) > 0 && w[k] < 0 ? (w[k] >> 24) & 0x7f : 1)
                        if (w[k] < 0) headers++;
                    if (++delivered * size >= 1 << 20)
                        cancel.Set();
                    return bufs[i];
                }, () => { }, cancel);
            }
            foreach (IntPtr b in bufs)
                System.Runtime.InteropServices.Marshal.FreeHGlobal(b);
            return headers;
        }

        static int Stream(string paramFile, string boardFile, string outFile)
        {
            ScannerLibDeflection lib = Open(paramFile);
            Plug(boardFile);
            HWDebugging.EmulationMode = false;
            int headers = ReadStream(lib.GetModules(), outFile);
            Console.WriteLine("9. stream: {0} bytes saved, {1} records", new FileInfo(outFile).Length, headers);
            return headers > 0 ? 0 : 1;
        }
    }
}
