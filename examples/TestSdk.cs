using System;
using System.Globalization;
using System.IO;
using System.Threading;
using BsEvScanApi;
using melvania.lib.HWEnv;
using melvania.sc.HWCore;
using melvania.sc.MelraVex;
using TestSDK;

namespace Examples
{
    /// <summary>
    /// <c>Examples testsdk [window]</c> and <c>Examples testsdk init|scan|process|delete
    /// &lt;file.zendenix&gt; &lt;file.log&gt; [left right [bottom top]]</c>: the host's part for
    /// 007_TestSDK. It creates sdkInterface, prints its five callbacks, and either opens the test
    /// window or runs the jobs up to the one named: init (connect, id, configurations, hardware),
    /// scan (a sector, or a region when bottom and top are given, to a new .c3d beside the log),
    /// process (the scan to a .ptx beside it), delete (the scan files; then disconnect). The
    /// device is the scanner board's stand-in named by MELVANIA_BOARD, or without it the code's
    /// own emulation mode.
    /// </summary>
    public static class TestSdkExample
    {
        const int Timeout = 120000;

        /// <summary>
        /// The board arrives after the hardware was initialised in the code's emulation mode:
        /// emulation is switched off and the library hears what the device notifier (which watches
        /// the bus through WMI, absent here) reports on a device change, off and then ready, so it
        /// wakes the modules on the board. The ADC board's FPGA images are absent, so that one
        /// module stays in its own emulation mode, as in the melvania scan job.
        /// </summary>
        public static bool BoardArrives(string boardFile)
        {
            if (!MelvaniaScannerExample.Plug(boardFile))
                return false;
            HWDebugging.EmulationMode = false;
            Scan.Modules.GetCommunicationModule().m_digital.LVDS.EmulationMode = true;
            ScannerLibBase.onDev(USBDevice.Instance, false);
            ScannerLibBase.onDev(USBDevice.Instance, true);
            return true;
        }

        public static int Run(string[] args)
        {
            string job = args.Length > 0 ? args[0].ToLowerInvariant() : "window";
            sdkInterface sdk = new sdkInterface();
            AutoResetEvent done = new AutoResetEvent(false);
            bool ok = false;
            sdk.InitDoneCallback += delegate (bool s) { Console.WriteLine("InitDone({0})", s); ok = s; done.Set(); };
            sdk.ScanProgressCallback += delegate (int p) { Console.WriteLine("ScanProgress({0})", p); };
            sdk.ScanDoneCallback += delegate (bool s) { Console.WriteLine("ScanDone({0})", s); ok = s; done.Set(); };
            sdk.ProcessProgressCallback += delegate (int p) { Console.WriteLine("ProcessProgress({0})", p); };
            sdk.ProcessDoneCallback += delegate (bool s) { Console.WriteLine("ProcessDone({0})", s); ok = s; done.Set(); };

            if (job == "window")
            {
                Console.WriteLine("TestForm closed: {0}", (System.Windows.Forms.DialogResult)sdk.PopTestForm());
                return 0;
            }
            int at = Array.IndexOf(new[] { "init", "scan", "process", "delete" }, job);
            if (at < 0 || args.Length < 3 || (at > 0 && args.Length != 5 && args.Length != 7))
            {
                Console.Error.WriteLine("usage: Examples testsdk [window]  or  Examples testsdk init <file.zendenix> <file.log>");
                Console.Error.WriteLine("       Examples testsdk scan|process|delete <file.zendenix> <file.log> <left> <right> [<bottom> <top>]");
                return 2;
            }

            // 1. connect, id, configurations, hardware in the code's own emulation mode; a board
            // named arrives afterwards
            string board = Environment.GetEnvironmentVariable("MELVANIA_BOARD");
            Environment.SetEnvironmentVariable("MELVANIA_BOARD", null);
            HWDebugging.EmulationMode = true;
            Console.WriteLine("device: the code's emulation mode{0}", string.IsNullOrEmpty(board) ? "" : ", then the board " + board);
            ok = false;
            bool started = sdk.StartScanner(Path.GetFullPath(args[1]), Path.GetFullPath(args[2]));
            Console.WriteLine("StartScanner: {0}, scanner id {1}, state {2}", started, sdk.m_scan.ScannerID(), sdk.m_state);
            Console.WriteLine("configurations: {0}; scans use {1}", string.Join(", ", sdk.m_scan.ScannerConfigs(sdk.zendenixPath)), sdk.defaultConfig);
            if (!started || !done.WaitOne(Timeout) || !ok)
                return 1;
            Console.WriteLine("state {0}", sdk.m_state);
            if (!string.IsNullOrEmpty(board))
            {
                BoardArrives(board);
                Console.WriteLine("board arrived: scanner id {0}, state {1}", sdk.m_scan.ScannerID(), sdk.m_state);
            }
            if (at == 0)
            {
                sdk.DisconnectScanner();
                return 0;
            }

            // 2. scan to a new .c3d; an interrupted scan gives no ScanDone, so the host hears it
            sdk.m_scan.OnScanInterrupted += delegate (object ob, EVScanInterruptedArgs e) { Console.WriteLine("scan interrupted"); ok = false; done.Set(); };
            double[] a = new double[args.Length - 3];
            for (int i = 0; i < a.Length; i++)
                a[i] = double.Parse(args[3 + i], CultureInfo.InvariantCulture);
            sdk.hScanDensityLPD = 2;
            sdk.vScanDensityPPD = 20;
            ok = false;
            try
            {
                if (a.Length == 4)
                    sdk.ScanRegion(a[0], a[1], a[2], a[3]);
                else
                    sdk.Scan((int)a[0], (int)a[1]);
            }
            catch (Exception ex)
            {
                Console.WriteLine("scan refused: {0}", ex.Message);
                return 1;
            }
            if (!done.WaitOne(Timeout) || !ok)
                return 1;
            int sections, scanned = MelvaniaScannerExample.ScanPoints(sdk.m_lastC3D, out sections);
            Console.WriteLine("scan file {0} ({1} bytes, {2} work sections, {3} points), pan at {4:F1} degrees", sdk.m_lastC3D, new FileInfo(sdk.m_lastC3D).Length, sections, scanned, sdk.m_scan.Position());

            // 3. process the last scan to points
            if (at >= 2)
            {
                int[] ang;
                sdk.SyncDown(out ang);
                Console.WriteLine("processing window {0}", string.Join(" ", ang));
                ok = false;
                sdk.StartImageProcess();
                string points = null;
                if (!done.WaitOne(Timeout) || !ok || !sdk.GetPathToLastPointsFile(ref points))
                    return 1;
                Console.WriteLine("points file {0} ({1} bytes)", points, new FileInfo(points).Length);
            }

            // 4. delete the scan files, disconnect
            if (at == 3)
                Console.WriteLine("DeleteScanFiles: {0}", sdk.DeleteScanFiles());
            sdk.DisconnectScanner();
            Console.WriteLine("disconnected: state {0}", sdk.m_state);
            return 0;
        }
    }
}
