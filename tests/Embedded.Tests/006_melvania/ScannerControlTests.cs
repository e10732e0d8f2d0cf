/*
 * Tests the melvania scanner library end to end, through the example program's helpers, against a
 * simulated board described by a text file. Each test copies the example's board file to its own
 * temp file, may append lines to it, and plugs it into the library. The library keeps modules, the
 * board, trace flags and the frequency driver in statics, so the tests share that state and run
 * serially in one collection. Device tests follow one order: open the parameter file, plug the
 * board, clear HWDebugging.EmulationMode, and only then touch modules. Tests that call Run
 * redirect Console.Out into a writer and restore it in finally.
 */
using System;
using System.IO;
using System.Linq;
using Examples;
using melvania.lib.HWEnv;
using melvania.sc.Deflection;
using melvania.sc.HWCore;
using melvania.sc.MelraVex;
using melvania.sc.MelraVex.SLSupport;
using melvania.sc.ScanLib;
using Xunit;

namespace Embedded.Tests
{
    /// <summary>
    /// The board streams in real time: its tests run on their own, after the other classes, so that their load does not shift the stream.
    /// </summary>
    [CollectionDefinition("melvania board", DisableParallelization = true)]
    public class MelvaniaBoardCollection
    {
    }

    /// <summary>
    /// 006 scanner control on the parameter file of the example and the simulated board of stubs/Win32.
    /// The library keeps its modules and the board in statics, so these tests run one after another.
    /// </summary>
    [Collection("melvania board")]
    public class ScannerControlTests : IDisposable
    {
        /// <summary>
        /// Resolved once, when the class is first used, by climbing from the test binaries' folder
        /// until examples/melvania appears.
        /// </summary>
        static readonly string dir = FindExamples();
        static readonly string paramFile = Path.Combine(dir, "scanner-control.zendenix");
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own temp copy of the
        /// board.
        /// </summary>
        readonly string board = Path.GetTempFileName();
        /// <summary>
        /// Collects the library's log and, in the Run tests, console output; assertions search its
        /// text.
        /// </summary>
        readonly StringWriter log = new StringWriter();

        /// <summary>
        /// Starting from a fresh copy keeps lines appended by BoardLine in one test out of the
        /// next.
        /// </summary>
        public ScannerControlTests()
        {
            File.Copy(Path.Combine(dir, "board.txt"), board, true);
        }

        public void Dispose()
        {
            // Clears MELVANIA_BOARD so a value left by a test does not reach the next one.
            Environment.SetEnvironmentVariable("MELVANIA_BOARD", null);
            File.Delete(board);
        }

        /// <summary>
        /// Returns the examples/melvania folder from the nearest ancestor of the base directory
        /// that contains it.
        /// </summary>
        internal static string FindExamples()
        {
            string d = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(d, "examples", "melvania")))
                d = Path.GetDirectoryName(d.TrimEnd(Path.DirectorySeparatorChar));
            return Path.Combine(d, "examples", "melvania");
        }

        /// <summary>
        /// Appended lines only take effect once the board is plugged again, which is why the tests
        /// call Plug after each BoardLine.
        /// </summary>
        void BoardLine(string line)
        {
            File.AppendAllText(board, line + "\n");
        }

        /// <summary>
        /// Needed order: Open loads the parameter file, Plug attaches the board file, and
        /// EmulationMode is cleared before GetModules so the modules work against the plugged
        /// board.
        /// </summary>
        ModuleManager OnBoard(out ScannerLibDeflection lib)
        {
            lib = MelvaniaScannerExample.Open(paramFile, log);
            Assert.True(MelvaniaScannerExample.Plug(board));
            HWDebugging.EmulationMode = false;
            return lib.GetModules();
        }

        [Fact]
        public void ModuleInit_BuildsTheBoardsModulesStationsAndBlocks()
        {
            // No board is plugged here, so this checks only what the parameter file builds.
            ModuleManager mm = MelvaniaScannerExample.Open(paramFile, log).GetModules();
            Assert.IsType<BY73CModule>(mm.GetCommunicationModule().m_digital);
            Assert.IsType<BA83_C4_Module>(mm.GetCommunicationModule().m_digital.LVDS);
            Assert.Equal(new[] { "LSFTY", "PWR", "S3DC", "S3DC1", "S3DL0", "S3DL1", "S3DO0", "S3DO1", "S3DQ" }, mm.CBUS_Stations.Keys.Cast<string>().OrderBy(k => k));
            // 0xF9 is 249, the address that appears as "CBUS Station@249 LSFTY" in the wake-up
            // test.
            Assert.Equal(0xF9, ((CBUSStation)mm.CBUS_Stations["LSFTY"]).StationAddress);
            foreach (FBRole role in new[] { FBRole.Laser, FBRole.LaserSafety, FBRole.Power, FBRole.PanAxis, FBRole.MirrorAxis, FBRole.DeflectionSystem, FBRole.ADC, FBRole.MainGenerator })
                Assert.NotNull(mm.Fblocks[role]);
            // The firmware load failure is logged, yet the modules and blocks above are still
            // built.
            Assert.Contains("Failed to load firmware code resource", log.ToString());
        }

        [Fact]
        public void Preview_OfASectorAwayFromPanZero_DrawsEachPanInItsColumn()
        {
            // Pan 30..40 degrees at a pixel a degree, the front face only: pan 39 is the first
            // column, pan 31 the ninth (the pan runs right to left), mirror 90 the row 89.
            ScanPreviewBMP pic = new ScanPreviewBMP(1, 30, 40, 0, 180, true, false);
            pic.SetArray(new[] { 2500 }, 0, 1, 39, 90);
            pic.SetArray(new[] { 2500 }, 0, 1, 31, 90);
            // 40 - 30 degrees at one pixel a degree gives ten columns.
            Assert.Equal(10, pic.Width);
            // Both samples carry the same value, so equal reds in columns 0 and 8 show that only
            // the column differs.
            Assert.Equal(90, pic.BMP.GetPixel(0, 89).R);
            Assert.Equal(90, pic.BMP.GetPixel(8, 89).R);
        }

        [Fact]
        public void WakeUp_FindsTheStationsOfThePluggedBoard_AndNothingWithoutIt()
        {
            ScannerLibDeflection lib = MelvaniaScannerExample.Open(paramFile, log);
            // Before Plug there is no board, so DeviceInit fails.
            Assert.False(lib.DeviceInit());
            Assert.True(MelvaniaScannerExample.Plug(board));
            HWDebugging.EmulationMode = false;
            // The same library object succeeds once the board is plugged and emulation is off.
            Assert.True(lib.DeviceInit());
            Assert.Equal(ScannerState.Ready, lib.DeviceState);
            // The scanner id comes from the plugged board file.
            Assert.Equal("4711", lib.ScannerId);
            Assert.Contains("CBUS Station@249 LSFTY found", log.ToString());
        }

        [Fact]
        public void LaserSafetyInterlock_FollowsTheBoardsFlags_AndTheAlarmLatch()
        {
            ScannerLibDeflection lib;
            ModuleManager mm = OnBoard(out lib);
            FBLaserSafetyNoDeflection safety = mm.GetLaserSafety();
            safety.SafetyEnable();
            // With the board's starting flags, opening the shutter passes the interlock.
            Assert.True(safety.OnAfterShutterOpen());
            Assert.False(safety.OnAfterShutterClose());          // the detector still sees light

            BoardLine("signals 0xF9 2 0x1F");                      // alarm latched
            // Re-plugging makes the library read the appended signals line.
            MelvaniaScannerExample.Plug(board);
            Assert.Equal(0x1F, safety.GetFlags());
            Assert.False(safety.OnAfterShutterOpen());
            // Clearing the latch lets the open succeed again even though the flags still read
            // 0x1F.
            safety.ClearF_LALARM();
            Assert.True(safety.OnAfterShutterOpen());

            BoardLine("signals 0xF9 2 0x1A");                      // laser not enabled
            MelvaniaScannerExample.Plug(board);
            // 0x1A differs from 0x1F in bits 0 and 2, and the open fails with an F_LENB mismatch
            // in the log.
            Assert.False(safety.OnAfterShutterOpen());
            Assert.Contains("BX62 Mismatch: F_LENB", log.ToString());
        }

        [Fact]
        public void Overheat_IsTheCriticalTemperatureOnTheFirstThreeSensors_AndPowerLimitsAreChecked()
        {
            OverheatInfo overheat = new OverheatInfo();
            // 69.9 stays below the critical temperature.
            Assert.False(overheat.Check(new[] { 69.9, 20, 20 }));
            Assert.True(overheat.Check(new[] { 20, 20, OverheatInfo.CriticalTemperature }));
            // 95 on a fourth sensor does not count; only the first three are checked.
            Assert.False(overheat.Check(new[] { 20, 20, 20, 95.0 }));

            ScannerLibDeflection lib;
            OnBoard(out lib);
            // A null result means no power fault; after the adc line is added and the board
            // re-plugged, a result is returned.
            Assert.Null(Cygnal.ChkPower());
            BoardLine("adc 0xF7 13 11");                           // external supply below 12 V
            MelvaniaScannerExample.Plug(board);
            Assert.NotNull(Cygnal.ChkPower());
        }

        [Fact]
        public void Thermometers_ReadTheBoardsSensors_AndAHotLaserIsAnOverheat()
        {
            // Added before Woken, so the reading is in place when the modules come up.
            BoardLine("temperature 0xF3 0 72.5");                      // the laser's sensor
            ModuleManager mm = MelvaniaScannerExample.Woken(paramFile, board, log).GetModules();
            double[] t = mm.m_TSManager.GetThermo();
            // 72.5 is the appended line; 28.25 and -4.5 come from the board file as copied.
            Assert.Equal(new[] { 72.5, 28.25, -4.5 }, t);
            // 72.5 triggers the check while 69.9 above did not.
            Assert.True(new OverheatInfo().Check(t));
        }

        [Fact]
        public void Registers_AndBus_ReachTheBoard()
        {
            ScannerLibDeflection lib;
            ModuleManager mm = OnBoard(out lib);
            BY7XModuleBase by = (BY7XModuleBase)mm.GetCommunicationModule().m_digital;
            // XTEST checks that a pattern written to the board reads back.
            Assert.True(by.Registers.XTEST.Test(0x1234));
            by.Registers.CBUSCTR.PRESC.SValue = 3;
            by.Registers.CBUSCTR.Sync();
            // The new prescaler value is read back only after Sync.
            Assert.Equal(3u, by.Registers.CBUSCTR.PRESC.HValue);
            CBUSStation laser = (CBUSStation)mm.CBUS_Stations["S3DQ"];
            Assert.Equal(0x0D, laser.GetID());
            // The probe reads the id at the station's address; moving the address to 0x10 makes
            // the same probe fail.
            Assert.True(laser.ProbeID(0x0D));
            laser.StationAddress = 0x10;                            // no station answers there
            Assert.False(laser.ProbeID(0x0D));
        }

        [Fact]
        public void CbusParametersTwelveAndThirteen_AreWrittenWithTheirOwnCommands()
        {
            ScannerLibDeflection lib;
            CBUSStation laser = (CBUSStation)OnBoard(out lib).CBUS_Stations["S3DQ"];
            // Tracing is a static flag, so it is reset in finally to keep CBUS traces out of other
            // tests.
            HWDebugging.Trace.CBUSTrace = true;
            try
            {
                laser.SetParam("P12", 12, 5);
                laser.SetParam("P13", 13, 6);
            }
            finally
            {
                HWDebugging.Trace.CBUSTrace = false;
            }
            // The trace names the command used for each parameter, WPRM12 and WPRM13, with the
            // value sent.
            Assert.Contains(",WPRM12=41]", log.ToString());
            Assert.Contains(",WPRM13=42]", log.ToString());
        }

        [Fact]
        public void Recording_TheBoardsStream_DumpsItWithTheAdcBoardInEmulation()
        {
            MelvaniaScannerExample.Woken(paramFile, board, log);
            string dump = Path.GetTempFileName();
            try
            {
                // The length check below requires at least 1 << 20 = 1,048,576 bytes in the dump
                // after a start and stop.
                S3DRecorder rec = new S3DRecorder(dump, null, 1 << 20, null, RecordMode.Dump);
                rec.Start();
                rec.Stop();
                rec.Close();
                Assert.True(new FileInfo(dump).Length >= 1 << 20);
            }
            finally
            {
                File.Delete(dump);
            }
        }

        [Fact]
        public void Motors_OnTheBoardsDrives_MoveThePanWhereCommanded_AndPark()
        {
            ModuleManager mm = MelvaniaScannerExample.Woken(paramFile, board, log).GetModules();
            FBSphericalDeflection deflection = (FBSphericalDeflection)mm.Fblocks[FBRole.DeflectionSystem];
            SphericalScannerInfo info = new SphericalScannerInfo(mm);
            deflection.PowerUp(info);
            Assert.True(deflection.MovePanTo(30));
            // Checked to two decimal places of the controller's reported position.
            Assert.Equal(30, deflection.PanAxis.GetControllerPosition(), 2);
            Assert.True(deflection.MovePanTo(10));
            Assert.Equal(10, deflection.PanAxis.GetControllerPosition(), 2);
            // A negative int parameter reads back negative.
            TmlSupport tml = ((FBTmlMotor)deflection.PanAxis).Tml;
            // Round-trips a negative value through the drive parameter to check it keeps its sign.
            tml.REFTST = -5;
            Assert.Equal(-5, tml.REFTST);
            deflection.PowerDown(info);
            // PowerDown switches the pan axis off, which the log records.
            Assert.Contains("AxisOff for: FBPanMotor", log.ToString());
        }

        [Fact]
        public void OperationModes_SetTheConfigurationsFrequencies_AndItsCbusParameters()
        {
            // Run writes to the console; the original writer is kept and restored in finally so
            // later tests print normally.
            TextWriter console = Console.Out;
            try
            {
                Console.SetOut(log);
                Assert.Equal(0, MelvaniaScannerExample.Run("opmodes", new[] { paramFile, board }));
            }
            finally
            {
                Console.SetOut(console);
            }
            string text = log.ToString();
            Assert.Contains("3. set configuration C1: True, 1 passes", text);
            Assert.Contains("HF0 131.25 True", text);
            // ModuleManager.Instance still holds the modules Run used, so the driver's frequency
            // is checked directly.
            Assert.Equal(131.25, ModuleManager.Instance.GetFrequencyDriver().Freq, 2);
            Assert.Contains("Frequency synthesizer code download for S3DL1", text);
            Assert.Contains("3. CBUS CBUS_P_S3DL1_A = 20: CBUS_P_S3DL1_A holds 20", text);
        }

        [Fact]
        public void QualityCheck_OfARecordedDump_CountsItsRecordsWithoutFaults()
        {
            MelvaniaScannerExample.Woken(paramFile, board, log);
            string dump = Path.GetTempFileName();
            TextWriter console = Console.Out;
            try
            {
                S3DRecorder rec = new S3DRecorder(dump, null, 1 << 20, null, RecordMode.Dump);
                rec.Start();
                rec.Stop();
                rec.Close();
                StringWriter qc = new StringWriter();
                Console.SetOut(qc);
                Assert.Equal(0, MelvaniaScannerExample.Run("qc", new[] { dump }));
                string text = qc.ToString();
                // The first digit 1-9 requires at least one record to have been counted.
                Assert.Matches(@"Counter\[Records\] = [1-9]", text);
                Assert.Contains("Counter[BadHeader] = 0", text);
                Assert.Contains("Counter[GapInRecordNumbers] = 0", text);
                Assert.Contains("Test Terminator: processed", text);
            }
            finally
            {
                Console.SetOut(console);
                File.Delete(dump);
            }
        }

        [Fact]
        public void Compression_OfASavedRawStream_WritesEveryRecordAsAPoint()
        {
            string dump = Path.GetTempFileName(), scan = Path.GetTempFileName();
            TextWriter console = Console.Out;
            try
            {
                Console.SetOut(log);
                Assert.Equal(0, MelvaniaScannerExample.Run("compress", new[] { paramFile, board, dump, scan }));
                int sections, points = MelvaniaScannerExample.ScanPoints(scan, out sections);
                // 2 << 20 = 2,097,152 bytes over 40-byte records (10 words of 4 bytes) gives
                // 52,428 whole records.
                Assert.Equal((2 << 20) / 40, points);                  // whole 10-word records of 2 MB
            }
            finally
            {
                Console.SetOut(console);
                File.Delete(dump);
                File.Delete(scan);
            }
        }

        [Fact]
        public void CprRead_OfASavedC5Stream_ReadsEveryC5Record()
        {
            // Replaces the standard board with the C5 board file for this test.
            File.Copy(Path.Combine(dir, "board-c5.txt"), board, true);
            string dump = Path.GetTempFileName();
            TextWriter console = Console.Out;
            try
            {
                Console.SetOut(log);
                Assert.Equal(0, MelvaniaScannerExample.Run("cprread", new[] { Path.Combine(dir, "preview.zendenix"), board, dump }));
                string text = log.ToString();
                int records = int.Parse(System.Text.RegularExpressions.Regex.Match(text, @"For Combined Records:\s+Records: (\d+)").Groups[1].Value);
                // Each combined record is (3 + 3 + 20) words × 4 = 104 bytes; 65,536 / 104 = 630,
                // and the range allows two fewer for records cut at the edges.
                Assert.InRange(records, (64 << 10) / 104 - 2, (64 << 10) / 104);     // 64 KB of two 3-word encoder records and a 20-word C5 record
                Assert.Contains("Tilt records: 0", text);
                Assert.Contains("9. tilt fit: none", text);
                // 65,536 bytes plus 8 bytes for each of four sections gives 65,568.
                Assert.Equal(64 * 1024 + 4 * 8, new FileInfo(dump + ".rec").Length);     // the stream's 64 KB in four 16 KB sections
            }
            finally
            {
                Console.SetOut(console);
                File.Delete(dump);
                File.Delete(dump + ".rec");
            }
        }

        [Fact]
        public void SphericalScan_WritesTheBoardsScene_AsWorkSectionsWithPoints()
        {
            string scan = Path.GetTempFileName();
            TextWriter console = Console.Out;
            try
            {
                Console.SetOut(log);
                int rc = MelvaniaScannerExample.Run("scan", new[] { paramFile, board, scan });
                Assert.Equal(0, rc);
                int sections, points = MelvaniaScannerExample.ScanPoints(scan, out sections);
                // The message shows the counts when the check fails.
                Assert.True(sections > 1 && points > 10000, sections + " sections, " + points + " points");
                Assert.Contains("End Segment 0 pass 0 at position 2.500 degrees", log.ToString());
            }
            finally
            {
                Console.SetOut(console);
                File.Delete(scan);
            }
        }

        [Fact]
        public void Preview_DrawsTheAmplitudePicture_FromTheBoardsC5Records()
        {
            File.Copy(Path.Combine(dir, "board-c5.txt"), board, true);
            string pic = Path.GetTempFileName();
            try
            {
                ScannerLibDeflection lib = MelvaniaScannerExample.Woken(Path.Combine(dir, "preview.zendenix"), board, log);
                System.Drawing.Bitmap bmp = MelvaniaScannerExample.Preview(lib, pic);
                // The preview parameter file gives a 36-pixel-wide picture.
                Assert.Equal(36, bmp.Width);
                // Where the walls land, and how much of the sector the fast filter draws before its expected
                // time, follow the drives' timing: the picture holds the walls' amplitudes (900: 217, 6000: 255).
                Assert.Contains(Enumerable.Range(0, bmp.Width * bmp.Height),
                    i => bmp.GetPixel(i % bmp.Width, i / bmp.Width).R == 217 || bmp.GetPixel(i % bmp.Width, i / bmp.Width).R == 255);
                // A BMP file starts with the bytes "BM", so the first byte is checked against 'B'.
                Assert.Equal((byte)'B', File.ReadAllBytes(pic)[0]);
            }
            finally
            {
                File.Delete(pic);
                // Preview also leaves a .c3d file beside the picture, removed here too.
                File.Delete(Path.ChangeExtension(pic, ".c3d"));
            }
        }

        [Fact]
        public void Stream_OnTheBoardsEndpoint_DeliversWholeRecords()
        {
            // Added before OnBoard plugs the board, so the stream carries these records from the
            // start.
            BoardLine("record 1 1");
            ScannerLibDeflection lib;
            ModuleManager mm = OnBoard(out lib);
            string dump = Path.GetTempFileName();
            try
            {
                // 1 << 20 bytes in 32-byte records (8 words) gives 32,768 records.
                Assert.Equal((1 << 20) / 32, MelvaniaScannerExample.ReadStream(mm, dump));
                byte[] head = new byte[64];
                using (FileStream f = File.OpenRead(dump))
                    f.Read(head, 0, 64);
                Assert.Equal(0x88010000u, BitConverter.ToUInt32(head, 0));         // 8 words from source 1, order 0
                Assert.Equal(0x88010001u, BitConverter.ToUInt32(head, 32));        // the next record, order 1
            }
            finally
            {
                File.Delete(dump);
            }
        }

        [Fact]
        public void Thermometers_WhoseStationStopsAnswering_ReadUnknown_NotZeroDegrees()
        {
            ModuleManager mm = MelvaniaScannerExample.Woken(paramFile, board, log).GetModules();
            // Drops every board line for station 0xC0, leaving the library's modules as they were
            // woken.
            File.WriteAllLines(board, File.ReadAllLines(board).Where(l => !l.StartsWith("station 0xC0")));   // S3DC unplugged
            double[] t = mm.m_TSManager.GetThermo();
            // The first sensor still reads 31.5, while the other two report ThermoSensor.Unknown
            // rather than zero.
            Assert.Equal(new[] { 31.5, ThermoSensor.Unknown, ThermoSensor.Unknown }, t);
        }
    }
}
