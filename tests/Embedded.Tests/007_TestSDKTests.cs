/*
 * Drives sdkInterface through the jobs a host would run and checks its state flags, its files and
 * its callbacks: starting the scanner, scanning a region or both faces, stopping, processing and
 * deleting files. Each test gets a new temporary directory and a new sdkInterface. The constructor
 * routes InitDone and ProcessDone into one AutoResetEvent, with m_ok holding the reported success,
 * and the scan tests add ScanDone. Wait then blocks until the next completion and returns that
 * flag. Most scan tests first call StartWithTheBoard, which initialises in emulation mode and then
 * plugs in the board. Dispose turns emulation off, disconnects and deletes the directory, because
 * the board and the emulation flag are static and shared by the collection.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Examples;
using melvania.lib.HWEnv;
using melvania.sc.HWCore;
using TestSDK;
using Xunit;

namespace Embedded.Tests
{
    /// <summary>
    /// 007_TestSDK: the jobs through sdkInterface as a host drives it, with the scanner board's
    /// stand-in (stubs/Win32) or the code's emulation mode as the device. The scanner library, the
    /// board and ProcessC3D's events are static, hence the shared collection.
    /// </summary>
    [Collection("melvania board")]
    public class TestSdkTests : IDisposable
    {
        /// <summary>
        /// Resolved once per class; ParamFile is the configuration file handed to StartScanner in
        /// every start.
        /// </summary>
        static readonly string Examples = ScannerControlTests.FindExamples();
        static readonly string ParamFile = Path.Combine(Examples, "scanner-control.zendenix");
        /// <summary>
        /// A fresh GUID per test instance, so scans and logs from one test never show up in
        /// another's directory; the delete test relies on the log being the only file left.
        /// </summary>
        readonly string m_dir = Path.Combine(Path.GetTempPath(), "testsdk-" + Guid.NewGuid().ToString("N"));
        readonly sdkInterface m_sdk = new sdkInterface();
        /// <summary>
        /// Auto-reset, so each Set releases exactly one WaitOne and consecutive Wait calls in a
        /// test each consume the next completion.
        /// </summary>
        readonly AutoResetEvent m_done = new AutoResetEvent(false);
        /// <summary>
        /// Success flag written by whichever completion callback fired last and read by Wait after
        /// the event is signalled.
        /// </summary>
        bool m_ok;

        public TestSdkTests()
        {
            Directory.CreateDirectory(m_dir);
            // Clearing MELVANIA_BOARD and disconnecting "board" starts each test with no board
            // attached, whatever an earlier test in the collection left behind.
            Environment.SetEnvironmentVariable("MELVANIA_BOARD", null);
            USBDevice.Instance.OnDisconnect("board");
            // Init and process completions share m_done and m_ok and cannot be told apart, so a
            // test must wait for each job before starting the next.
            m_sdk.InitDoneCallback += s => { m_ok = s; m_done.Set(); };
            m_sdk.ProcessDoneCallback += s => { m_ok = s; m_done.Set(); };
        }

        public void Dispose()
        {
            // EmulationMode is static, so it is reset here or it would carry into the next test.
            HWDebugging.EmulationMode = false;
            m_sdk.DisconnectScanner();
            Directory.Delete(m_dir, true);
        }

        bool Wait()
        {
            // Fails after 60 seconds with no completion instead of hanging the run.
            Assert.True(m_done.WaitOne(60000));
            return m_ok;
        }

        string LogFile { get { return Path.Combine(m_dir, "scan.log"); } }

        [Fact]
        public void Init_ConnectsReadsTheIdAndConfigurations_AndStopsAtTheBoardsMissingFirmware()
        {
            // The board is plugged in before init; StartScanner only accepts the job, and the init
            // callback then reports false because the board lacks firmware.
            Assert.True(MelvaniaScannerExample.Plug(Path.Combine(Examples, "board.txt")));
            Assert.True(m_sdk.StartScanner(ParamFile, LogFile));
            Assert.False(Wait());
            // Connected, Id and Zendenix are set but HardwareInitialized is not; the later
            // disconnect clears only Connected.
            Assert.Equal(State.Connected | State.Id | State.Zendenix, m_sdk.m_state);
            Assert.Equal(4711, m_sdk.m_scan.ScannerID());
            Assert.Equal("C1", m_sdk.defaultConfig);
            m_sdk.DisconnectScanner();
            Assert.Equal(State.Id | State.Zendenix, m_sdk.m_state);
            Assert.Contains("ReloadMicrocode failed", File.ReadAllText(LogFile));
        }

        [Fact]
        public void Init_InTheCodesEmulationMode_InitialisesTheHardware()
        {
            // With no board plugged in, emulation mode lets init reach HardwareInitialized while
            // Connected stays unset.
            HWDebugging.EmulationMode = true;
            Assert.True(m_sdk.StartScanner(ParamFile, LogFile));
            Assert.True(Wait());
            Assert.Equal(State.Id | State.Zendenix | State.HardwareInitialized, m_sdk.m_state);
            Assert.True(m_sdk.m_scan.IsIDLE());
        }

        /// <summary>
        /// Job 1 in the code's emulation mode, then the board arrives.
        /// </summary>
        void StartWithTheBoard()
        {
            HWDebugging.EmulationMode = true;
            Assert.True(m_sdk.StartScanner(ParamFile, LogFile));
            Assert.True(Wait());
            // The board arrives after init has finished, so Connected is added to an already
            // initialised session.
            Assert.True(TestSdkExample.BoardArrives(Path.Combine(Examples, "board.txt")));
            Assert.True(m_sdk.m_state.HasFlag(State.Connected));
        }

        [Fact]
        public void ScanRegion_WritesANewNumberedScanWithPoints_AndMovesThePanHome()
        {
            StartWithTheBoard();
            // -1 means "never reported", so any callback value of 0 or more proves
            // ScanProgressCallback fired.
            int progress = -1;
            m_sdk.ScanProgressCallback += p => progress = p;
            m_sdk.ScanDoneCallback += s => { m_ok = s; m_done.Set(); };
            m_sdk.hScanDensityLPD = 2;
            m_sdk.vScanDensityPPD = 20;
            m_sdk.ScanRegion(0, 2, 40, 170);
            Assert.True(Wait());
            Assert.Equal(m_dir, Path.GetDirectoryName(m_sdk.m_lastC3D));
            // The first scan written into an empty directory ends in sequence number 001.
            Assert.Matches(@"^Scan_\d+_\d+_\d+_001\.c3d$", Path.GetFileName(m_sdk.m_lastC3D));
            int sections;
            Assert.True(MelvaniaScannerExample.ScanPoints(m_sdk.m_lastC3D, out sections) > 0);
            Assert.True(progress >= 0);
            Assert.False(m_sdk.m_state.HasFlag(State.Scanning));
            // A pan position of 0 to one decimal place shows the pan went home after the scan.
            Assert.Equal(0.0, m_sdk.m_scan.Position(), 1);
        }

        // With the test window open the scanner's events reach it from the scan's thread: the
        // scan ends with one ScanDone.
        [Fact]
        public void ScanRegion_WithTheTestFormOpen_EndsWithOneScanDone()
        {
            StartWithTheBoard();
            int scanDone = 0;
            m_sdk.ScanDoneCallback += s => { scanDone++; m_ok = s; m_done.Set(); };
            using (TestForm form = new TestForm(m_sdk))
            {
                // Reading Handle creates the window, so events marshalled to the form's thread
                // have somewhere to go.
                IntPtr handle = form.Handle;
                m_sdk.scanForm = form;
                m_sdk.hScanDensityLPD = 2;
                m_sdk.vScanDensityPPD = 20;
                m_sdk.ScanRegion(0, 2, 40, 170);
                DateTime end = DateTime.Now.AddSeconds(60);
                // Pumps the message loop in 10 ms slices so events posted to the form are handled
                // while waiting, for at most 60 seconds.
                while (!m_done.WaitOne(10) && DateTime.Now < end)
                    System.Windows.Forms.Application.DoEvents();
                // Two more seconds of pumping let any second ScanDone arrive before counting, so a
                // count of 1 really means only one.
                for (end = DateTime.Now.AddSeconds(2); DateTime.Now < end; Thread.Sleep(10))
                    System.Windows.Forms.Application.DoEvents();
                // Detached before the form is disposed so the sdk no longer sends events to it.
                m_sdk.scanForm = null;
            }
            Assert.True(m_ok);
            Assert.Equal(1, scanDone);
        }

        // Both faces of the mirror over pan 0..185 (Scan asks for both), then the calibrate job's
        // comparison (MFDoAdjustCalibr): the front at pan 0..7 sees what the back sees at 178..185
        // and the reverse; the board has no calibration error, so their ranges agree (the mean
        // also holds the cells along a range step, which each face's lines sample elsewhere).
        [Fact]
        public void Scan_OfBothFaces_GivesTheCalibrationTheSameRangesFromEachFace()
        {
            StartWithTheBoard();
            m_sdk.ScanDoneCallback += s => { m_ok = s; m_done.Set(); };
            m_sdk.hScanDensityLPD = 1;
            m_sdk.vScanDensityPPD = 20;
            m_sdk.Scan(0, 185);
            Assert.True(Wait());
            // Calibrate reports on the console, so its output is captured and the console is
            // restored in finally even if Calibrate throws.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                MelvaniaExample.Calibrate(m_sdk.m_lastC3D, Path.Combine(Examples, "targets.mrk"), Path.Combine(m_dir, "found.mrk"));
            }
            finally
            {
                Console.SetOut(console);
            }
            // Each match gives the number of cells seen from both faces (group 1) and the median
            // range difference (group 2).
            var pairs = System.Text.RegularExpressions.Regex.Matches(output.ToString(), @"seen from both (\d+), range difference -?\d+ \(median (-?\d+)\)");
            Assert.Equal(2, pairs.Count);
            foreach (System.Text.RegularExpressions.Match m in pairs)
            {
                // Each comparison must rest on more than 1000 shared cells, with its median within
                // ±1000.
                Assert.True(int.Parse(m.Groups[1].Value) > 1000, m.Value);
                Assert.InRange(int.Parse(m.Groups[2].Value), -1000, 1000);
            }
        }

        [Fact]
        public void StopCurrentScan_InterruptsTheScan_WithNoScanDone_AndMovesThePanHome()
        {
            StartWithTheBoard();
            bool scanDone = false;
            m_sdk.ScanDoneCallback += s => scanDone = true;
            // Stopping from OnScanStarted interrupts the scan at once, and completion is then
            // signalled by OnScanInterrupted rather than ScanDone.
            m_sdk.m_scan.OnScanStarted += (o, e) => m_sdk.m_scan.StopCurrentScan();
            m_sdk.m_scan.OnScanInterrupted += (o, e) => { m_ok = true; m_done.Set(); };
            m_sdk.hScanDensityLPD = 2;
            m_sdk.vScanDensityPPD = 20;
            m_sdk.Scan(0, 90);
            Assert.True(Wait());
            Assert.False(scanDone);
            Assert.False(m_sdk.m_state.HasFlag(State.Scanning));
            Assert.Equal(0.0, m_sdk.m_scan.Position(), 1);
        }

        [Fact]
        public void AScanIsRefusedBeforeHardwareInit()
        {
            // A null parameter file fails the start, leaving only Id, and a scan without
            // HardwareInitialized throws InvalidOperationException.
            Assert.False(m_sdk.StartScanner(null, LogFile));
            Assert.Equal(State.Id, m_sdk.m_state);
            Assert.Throws<InvalidOperationException>(() => m_sdk.ScanRegion(10, 30, 40, 170));
        }

        [Fact]
        public void ProcessingIsRefusedWithNoScan()
        {
            // No scan has been taken, so processing reports failure through ProcessDoneCallback
            // and no points path is given.
            m_sdk.StartImageProcess();
            Assert.False(Wait());
            string points = null;
            Assert.False(m_sdk.GetPathToLastPointsFile(ref points));
        }

        [Fact]
        public void StartImageProcess_TurnsTheLastScanIntoTheScenesPoints()
        {
            StartWithTheBoard();
            m_sdk.ScanDoneCallback += s => { m_ok = s; m_done.Set(); };
            m_sdk.hScanDensityLPD = 2;
            m_sdk.vScanDensityPPD = 20;
            m_sdk.ScanRegion(0, 2, 40, 170);
            Assert.True(Wait());
            int progress = -1;
            m_sdk.ProcessProgressCallback += p => progress = p;
            m_sdk.StartImageProcess();
            Assert.True(Wait());
            Assert.True(progress >= 0);
            string points = null;
            Assert.True(m_sdk.GetPathToLastPointsFile(ref points));
            // The points file sits beside the scan under the same name with .ptx.
            Assert.Equal(Path.ChangeExtension(m_sdk.m_lastC3D, ".ptx"), points);
            // PTX: columns, rows, the scanner's position and axes, its 4 x 4 matrix, then x y z intensity
            string[] lines = File.ReadAllLines(points);
            // The first two lines hold the column and row counts; a positive product means the
            // grid is not empty.
            Assert.True(int.Parse(lines[0].Trim()) * int.Parse(lines[1].Trim()) > 0);
            // Skip(10) passes the header: two counts, position, three axes and four matrix rows.
            // At least one point must then have a nonzero coordinate.
            Assert.Contains(lines.Skip(10), l => l.Split(' ').Take(3).Any(v => double.Parse(v, CultureInfo.InvariantCulture) != 0));
        }

        [Fact]
        public void Process_RunsProcessC3DOnTheLastScan_WithThePointsFileBesideIt()
        {
            // The file is not a real scan, so processing fails and Processing is cleared, yet the
            // points path beside it is still reported.
            m_sdk.m_lastC3D = Path.Combine(m_dir, "Scan_1_1_2026_001.c3d");
            File.WriteAllText(m_sdk.m_lastC3D, "not a scan");
            m_sdk.StartImageProcess();
            Assert.False(Wait());
            Assert.False(m_sdk.m_state.HasFlag(State.Processing));
            string points = null;
            Assert.True(m_sdk.GetPathToLastPointsFile(ref points));
            Assert.Equal(Path.Combine(m_dir, "Scan_1_1_2026_001.ptx"), points);
        }

        [Fact]
        public void DeleteScanFiles_RemovesTheScanAndItsPoints_AndDisconnectScannerEndsTheSession()
        {
            StartWithTheBoard();
            // No scan has been taken yet, so there is nothing to delete and the call returns
            // false.
            Assert.False(m_sdk.DeleteScanFiles());
            m_sdk.m_lastC3D = Path.Combine(m_dir, "Scan_1_1_2026_001.c3d");
            File.WriteAllText(m_sdk.m_lastC3D, "scan");
            // The processing result is ignored; the test only needs the points path, and it writes
            // that file itself.
            m_sdk.StartImageProcess();
            Wait();
            string points = null;
            m_sdk.GetPathToLastPointsFile(ref points);
            File.WriteAllText(points, "points");
            Assert.True(m_sdk.DeleteScanFiles());
            // Both the scan and its points are gone, leaving only the log.
            Assert.Equal(new[] { LogFile }, Directory.GetFiles(m_dir));
            m_sdk.DisconnectScanner();
            Assert.False(m_sdk.m_state.HasFlag(State.Connected));
            // After disconnecting, the scanner is no longer idle and a scan request throws.
            Assert.False(m_sdk.m_scan.IsIDLE());
            Assert.Throws<InvalidOperationException>(() => m_sdk.Scan(0, 2));
        }
    }
}
