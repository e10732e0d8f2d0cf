/*
 * Wraps a scanner from BsScanApi together with ProcessC3D post-processing and reports their
 * progress through five events. StartScanner creates the scanner, subscribes to its events,
 * connects, picks a configuration and starts hardware initialisation, whose outcome arrives later
 * in m_scan_OnHWInited. Scan and ScanRegion take a new .c3d name from FileManager and launch a
 * scan; the scanner's callbacks update m_state and the test form and raise the scan events.
 * StartImageProcess then converts the last .c3d into a .ptx file, using an angle window from
 * SyncDown. StartScanner must run before any scan, because m_scan is null until then, and a scan
 * must run before processing.
 */
using System;
using BsScanApi;
using IBsScanApi;
using BsEvScanApi;
using BsStructScanApi;
using DorviZa;
using System.IO;
using System.Drawing.Imaging;
using System.Windows.Forms;
using BsScanGui;

namespace TestSDK
{
    public class sdkInterface
    {
        public IScanner m_scan;
        /// <summary>
        /// Flags that can be combined, because a device can be Connected, Zendenix-loaded and
        /// Scanning at once. Flags are cleared with XOR only after checking that they are set,
        /// because XOR on a clear bit would set it.
        /// </summary>
        public State m_state;
        public TestForm scanForm;
        public string zendenixPath;
        public string logPath;
        public string defaultConfig;
        public double hScanDensityLPD;
        public double vScanDensityPPD;
        public double hStartAngle;
        public double hFinishAngle;
        public double vStartAngle;
        public double vFinishAngle;
        /// <summary>
        /// The lastH/lastV angles are written by ScanRegion and read by SyncDown; Scan leaves them
        /// untouched.
        /// </summary>
        public double lastHStartAngle;
        public double lastHFinishAngle;
        public double lastVStartAngle;
        public double lastVFinishAngle;
        /// <summary>
        /// Path of the most recently launched scan file; StartImageProcess and DeleteScanFiles work
        /// on it.
        /// </summary>
        public string m_lastC3D;
        /// <summary>
        /// Output .ptx path, set by StartImageProcess and read by GetPathToLastPointsFile and
        /// DeleteScanFiles.
        /// </summary>
        string pointsFilePath;
        /// <summary>
        /// Supplies the scan file names; only the two-argument StartScanner gives it a folder.
        /// </summary>
        FileManager m_fm = new FileManager();

        #region delegates

        /// <summary>
        /// CCK matches the scanner callbacks' signature, so they can pass themselves to
        /// Control.Invoke.
        /// </summary>
        public delegate void CCK(object ob, System.EventArgs e);
        public delegate void STD(Control ob, string s);

        #endregion

        #region events

        public event InitDoneHandler InitDoneCallback;
        public event ScanProgressHandler ScanProgressCallback;
        public event ScanDoneHandler ScanDoneCallback;
        public event ProcessProgressHandler ProcessProgressCallback;
        public event ProcessDoneHandler ProcessDoneCallback;

        #endregion

        public sdkInterface()
        {
            // ProcessC3D is used through static members, so these handlers are attached to static
            // events. Every new sdkInterface adds another set and none are removed, so the
            // handlers run once per instance ever created.
            ProcessC3D.OnStart += new EVProcStart(ProcessC3D_OnStart);
            ProcessC3D.OnEnd += new EVProcEnd(ProcessC3D_OnEnd);
            ProcessC3D.OnProgress += new EVProcProgress(ProcessC3D_OnProgress);
        }

        public void DisconnectScanner()
        {
            if (m_scan != null)
                m_scan.Disconnect();
        }
        
        void FireInitDoneEvent(bool success)
        {
            if (InitDoneCallback != null)
                InitDoneCallback(success);
        }

        void FireScanProgressEvent(int pctDone)
        {
            if (ScanProgressCallback != null)
                ScanProgressCallback(pctDone);
        }

        void FireScanDoneEvent(bool success)
        {
            if (ScanDoneCallback != null)
                ScanDoneCallback(success);
        }

        void FireProcessProgressEvent(int pctDone)
        {
            if (ProcessProgressCallback != null)
                ProcessProgressCallback(pctDone);
        }

        void FireProcessDoneEvent(bool success)
        {
            if (ProcessDoneCallback != null)
                ProcessDoneCallback(success);
        }

        void InitScanner()
        {
            // Subscriptions are made before TryConnection, so the connection and init events that
            // follow have handlers attached.
            m_scan.OnStateChanged += new EVInstrumentConnected(m_scan_OnStateChanged);
            m_scan.OnInstrumentConnected += new EVInstrumentConnected(sc_OnInstrumentConnected);
            m_scan.OnScanFinished += new EVScanFinished(m_scan_OnScanFinished);
            m_scan.OnScanInterrupted += new EVScanInterrupted(m_scan_OnScanInterrupted);
            m_scan.OnScanProgress += new EVScanProgress(m_scan_OnScanProgress);
            m_scan.OnScanStarted += new EVScanStarted(m_scan_OnScanStarted);
            m_scan.OnHWInit += new EVHWInit(m_scan_OnHWInit);
            m_scan.OnHWInited += new EVHWInited(m_scan_OnHWInited);
        }

        /// <summary>
        /// Returns false when _zendenixPath is null; State.Id is set by that point, but hardware init is
        /// not attempted. A true result only means InitHardware did not throw. Success or failure
        /// is reported later through InitDoneCallback.
        /// </summary>
        public bool StartScanner(string _zendenixPath, string _logPath)
        {
            logPath = _logPath;
            // Scan files go into the log file's folder.
            m_fm.SetDirectory(Path.GetDirectoryName(logPath));
            // The StreamWriter constructor creates or overwrites the log file.
            StreamWriter log = new StreamWriter(logPath);
        
            BsScanApi.SPHScanner.SetLog(log);
            m_scan = SPHScanner.CreateScnner();

            InitScanner();
        
            m_scan.TryConnection();
            m_scan.ScannerID();
            m_state |= State.Id;

            if (_zendenixPath == null)
            {
                return false;
            }
        
            zendenixPath = _zendenixPath;
            m_state |= State.Zendenix;
        
        
            if (m_scan != null)
            {
                var configs = m_scan.ScannerConfigs(zendenixPath);
                string config = null;
                // Keeps the first non-null configuration name, or null if the list is empty.
                foreach (string c in configs)
                {
                    if (config == null)
                        config = c;
                }
            
                defaultConfig = config;
            }
        
            try
            {
                m_scan.InitHardware(zendenixPath);
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show(String.Format("InitHardware exception caught. message: " + e.Message));
                return false;
            }
        }

        public void StartScanner()
        {
            // Interactive variant: the user picks the log and .zendenix files. Cancelling the log
            // dialog returns before the scanner is created.
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.Filter = "Log file (*.log)|*.Log";
            DialogResult dr0 = sfd.ShowDialog();
            if (dr0 != DialogResult.OK) return;
            string lp = sfd.FileName;
            StreamWriter log = new StreamWriter(lp);

            BsScanApi.SPHScanner.SetLog(log);
            m_scan = SPHScanner.CreateScnner();

            InitScanner();

            m_scan.TryConnection();
            m_scan.ScannerID();
            m_state |= State.Id;

            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Parameters file (*.zendenix)|*.zendenix";
            DialogResult dr = ofd.ShowDialog();
            // Cancelling here returns after the scanner is already connected and identified,
            // without the Zendenix flag.
            if (dr != DialogResult.OK) return;
            zendenixPath = ofd.FileName;
            if (zendenixPath == null)
            {
                MessageBox.Show("Not found");
                return;
            }
            m_state |= State.Zendenix;

            if (m_scan != null)
            {
                var configs = m_scan.ScannerConfigs(zendenixPath);
                string config = null;
                foreach (string c in configs)
                {
                    if (config == null) config = c;
                }
                
                defaultConfig = config;
            }

            try
            {
                // Any exception is caught and dropped, so the result can only come through
                // InitDoneCallback.
                m_scan.InitHardware(zendenixPath);
            }
            catch (Exception)
            {
            }
        }

        public bool GetPathToLastPointsFile(ref string path)
        {
            // path is written only on success; before any processing it keeps the caller's value.
            if (pointsFilePath == null)
                return false;
            path = pointsFilePath;
            return true;
        }

        bool DeleteFile(string fileToDelete)
        {
            try
            {
                // A file that does not exist counts as deleted; only an exception gives false.
                if (File.Exists(fileToDelete))
                {
                    File.Delete(fileToDelete);
                    return true;
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        //*************  DELETE TEMP FILES

        public bool DeleteScanFiles()
        {
            // The .c3d deletion result is ignored; the return value reflects only the .ptx file.
            // The path fields are kept afterwards.
            if (m_lastC3D != null)
                DeleteFile(m_lastC3D);

            if (pointsFilePath != null && DeleteFile(pointsFilePath))
                return true;

            return false;
        }

        public void ScanRegion(double left, double right, double bottom, double top)
        {
            BsStructScanApi.ScanOptions options = ScanOptions.SynchDown;

            // Set before launching, so a later StartImageProcess converts this file.
            m_lastC3D = m_fm.NewFilename();
            BsStructScanApi.ZPolygon p = new ZPolygon();
            BsStructScanApi.ScanRegion r = new ScanRegion();
            r.Left = left;
            r.Right = right;
            r.Bottom = bottom;
            r.Top = top;
            p.AddRegion(r);

            // Saved so that SyncDown can build the processing window from this region.
            lastHStartAngle = left;
            lastHFinishAngle = right;
            lastVStartAngle = bottom;
            lastVFinishAngle = top;
            
            m_scan.LaunchScanPolygon(m_lastC3D, p, hScanDensityLPD, vScanDensityPPD, defaultConfig, options);
        }

        //*************  SCANNER INTERRACE

        public void Scan(int left, int right)
        {
            BsStructScanApi.ScanOptions options = ScanOptions.SynchDown;
            
            // Unlike ScanRegion, this does not update the lastH/lastV angles, so SyncDown keeps
            // using the previous region's values.
            m_lastC3D = m_fm.NewFilename();
            
            m_scan.LaunchScan(m_lastC3D, left, right, hScanDensityLPD, vScanDensityPPD, defaultConfig, options);
        }

        public ImageOptions ImageSyncDown()
        {
            return null;
        }

        public void SyncDown(out int[] ang)
        {
            // Widens the last region by 5 degrees on each side; the int cast truncates toward
            // zero. Example: left 2.5 gives (int)(-2.5) = -2, which is then raised to 0.
            int hs = (int)(lastHStartAngle - 5);
            int hf = (int)(lastHFinishAngle + 5);
            int vs = (int)(lastVStartAngle - 5);
            int vf = (int)(lastVFinishAngle + 5);

            if (hs < 0)
                hs = 0;
            if (hf > 360)
                hf = 360;
            
            // Vertical limits are 35 and 180, horizontal 0 and 360. Example: top 178 gives 183,
            // lowered to 180.
            if (vs < 35)
                vs = 35;
            if (vf > 180)
                vf = 180;

            // Order expected by ProcessC3D.Process: horizontal start, horizontal finish, vertical
            // start, vertical finish.
            ang = new int[4];
            ang[2] = vs;
            ang[3] = vf;
            ang[0] = hs;
            ang[1] = hf;
        }

        public void StartImageProcess()
        {
            // With no scan yet, failure is reported synchronously through ProcessDoneCallback.
            if (m_lastC3D == null)
            {
                FireProcessDoneEvent(false);
                return;
            }

            int[] ang;
            SyncDown(out ang);
            // The points file goes next to the scan file with the same base name and a ".ptx"
            // extension.
            pointsFilePath = Path.Combine(Path.GetDirectoryName(m_lastC3D), Path.GetFileNameWithoutExtension(m_lastC3D) +
                             ".ptx");
            // Returns before the work finishes: progress and the end arrive through the ProcessC3D
            // handlers attached in the constructor.
            ProcessC3D.Process(zendenixPath, m_lastC3D, pointsFilePath, "", "in", false, true, false, true, ang, null);
        }

        public void StopImageProcess()
        {
            ProcessC3D.Stop();
        }

        //*************  CALLBACKS

        void m_scan_OnHWInited(object ob, EventArgs _args)
        {
            // Clears the ThreadActive flag set by m_scan_OnHWInit. This handler does not marshal
            // to the UI thread; it runs on whichever thread raises it.
            ThreadEnded();
            EVHWInitedArgs args = _args as EVHWInitedArgs;

            if (args.bOk)
            {
                m_state |= State.HardwareInitialized;

                FireInitDoneEvent(true);
            }
            else
                FireInitDoneEvent(false);

            // Pumps pending window messages so the UI can react to the init result.
            Application.DoEvents();
        }

        void m_scan_OnHWInit(object ob, EVHWInitArgs args)
        {
            m_state |= State.ThreadActive;
        }

        void m_scan_OnStateChanged(object ob, System.EventArgs _args)
        {
            EVInstrumentConnectedArgs args = (EVInstrumentConnectedArgs)_args;

            // Both connection handlers apply the same rule, so either event keeps the Connected
            // flag current.
            if (args.bConnected)
                m_state |= State.Connected;
            else if ((m_state & State.Connected) != 0)
                m_state ^= State.Connected;
        }

        void sc_OnInstrumentConnected(object ob, EVInstrumentConnectedArgs args)
        {
            if (args.bConnected)
                m_state |= State.Connected;
            else if ((m_state & State.Connected) != 0)
                m_state ^= State.Connected;
        }

        void m_scan_OnScanStarted(object ob, EventArgs args)
        {
            m_state |= State.ThreadActive;
            m_state |= State.Scanning;
            if (scanForm != null)
            {
                // Handlers re-enter themselves on the UI thread. Here the state changes run in
                // both passes; the finished, interrupted and progress handlers marshal to the UI
                // thread before doing any work, so their move home and events run once.
                if (scanForm.InvokeRequired)
                {
                    scanForm.Invoke(new CCK(m_scan_OnScanStarted), new object[] { ob, args });
                }
                else
                {
                    scanForm.m_Status.Text = "Scan Started";
                    ThreadEnded();
                }
            }
        }

        void m_scan_OnScanFinished(object ob, EventArgs args)
        {
            if (scanForm != null && scanForm.InvokeRequired)
            {
                scanForm.Invoke(new CCK(m_scan_OnScanFinished), new object[] { ob, args });
                return;
            }

            if ((m_state & State.Scanning) != 0)
                m_state ^= State.Scanning;

            // Sends the scanner to position 0, then reports success; ScanDoneCallback runs before
            // the form's progress bar and status are reset.
            m_scan.MoveToPosition(0);
            FireScanDoneEvent(true);
            if (scanForm != null)
            {
                if (scanForm.InvokeRequired)
                {
                    scanForm.Invoke(new CCK(m_scan_OnScanFinished), new object[] { ob, args });
                }
                else
                {
                    scanForm.m_ProgressBar.Value = 0;
                    scanForm.m_Status.Text = "Scan Finished";
                    ThreadEnded();
                }
            }
        }

        void m_scan_OnScanInterrupted(object ob, EventArgs args)
        {
            if (scanForm != null && scanForm.InvokeRequired)
            {
                scanForm.Invoke(new CCK(m_scan_OnScanInterrupted), new object[] { ob, args });
                return;
            }

            if ((m_state & State.Scanning) != 0)
                m_state ^= State.Scanning;

            // An interrupted scan also returns to position 0 but raises no ScanDoneCallback.
            m_scan.MoveToPosition(0);

            if (scanForm != null)
            {
                if (scanForm.InvokeRequired)
                {
                    scanForm.Invoke(new CCK(m_scan_OnScanInterrupted), new object[] { ob, args });
                }
                else
                {
                    scanForm.m_ProgressBar.Value = 0;
                    scanForm.m_Status.Text = "Scan Stopped";
                    ThreadEnded();
                }
            }
        }

        void m_scan_OnScanProgress(object ob, EventArgs args)
        {
            if (scanForm != null && scanForm.InvokeRequired)
            {
                scanForm.Invoke(new CCK(m_scan_OnScanProgress), new object[] { ob, args });
                return;
            }

            // The Done value goes to subscribers and the progress bar without being clamped,
            // unlike processing progress.
            int done = ((EVScanProgressArgs)args).Done;
            FireScanProgressEvent(done);
            if (scanForm != null)
            {
                if (scanForm.InvokeRequired)
                {
                    scanForm.Invoke(new CCK(m_scan_OnScanProgress), new object[] { ob, args });
                }
                else
                {
                    scanForm.m_ProgressBar.Value = done;
                    ThreadEnded();
                }
            }
        }

        void ProcessC3D_OnProgress(object ob, EventArgs args)
        {
            int done = ((EVProcProgressArgs)args).Done;
            // Processing progress is capped at 100 before subscribers see it.
            if (done > 100)
                done = 100;
            FireProcessProgressEvent(done);
        }

        void ProcessC3D_OnEnd(object ob, EventArgs args)
        {
            // Clears both flags set in ProcessC3D_OnStart; the outcome is taken from
            // EVProcEndArgs.Done.
            if ((m_state & State.Processing) != 0)
                m_state ^= State.Processing;
            EVProcEndArgs eArgs = (EVProcEndArgs)args;
            if (eArgs.Done)
                FireProcessDoneEvent(true);
            else
                FireProcessDoneEvent(false);
            ThreadEnded();
        }

        void ProcessC3D_OnStart(object ob, EventArgs args)
        {
            m_state |= State.ThreadActive;
            m_state |= State.Processing;
        }

        public int PopTestForm()
        {
            // scanForm is non-null only while the modal dialog is open; the scan callbacks skip UI
            // updates once it is null again.
            scanForm = new TestForm(this);
            DialogResult res = scanForm.ShowDialog();
            scanForm = null;
            // Returns the DialogResult as its integer value.
            return (int)res;
        }

        void ThreadEnded()
        {
            // Calling this when the flag is already clear leaves m_state unchanged, so it can
            // follow any handler.
            if ((m_state & State.ThreadActive) != 0)
                m_state ^= State.ThreadActive;
        }
    }
}
