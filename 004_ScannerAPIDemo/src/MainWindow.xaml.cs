/*
 * Drives a scanner and a local scan-data store from one WPF window that binds to itself. StartUI
 * loads saved settings into fields and text boxes, sets DataContext to the window, starts a
 * one-second timer and then blocks in ShowDialog. Each button handler checks its matching Can...
 * property, sets State, and queues the device call as a Background-priority dispatcher action;
 * that action sets State back to Ready when it finishes. The timer calls UpdateView, which polls
 * the scanner while connected and raises PropertyChanged for the Can... names so bound controls
 * re-evaluate them. Exports derive a response key from PrivateKey and a challenge, write the
 * selected tree item to ExportPath, and can then raise SendCloudCallback or SendTargetsCallback.
 */
using Leica.Scanning.ScannerAPI.Control;
using Leica.Scanning.ScannerAPI.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.IO;


namespace ScannerAPIDemo
{  
    /// <summary>
    /// Window is used to display MainWindow
    /// </summary>
    public partial class MainWindow : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged
    {

        /// <summary>
        /// Raised from the queued scan export when ExportScanToSA started it; listeners can then
        /// read the written path through GetPathCollectionAndCloud.
        /// </summary>
        public delegate void SendCloudHandler();
        public event SendCloudHandler SendCloudCallback;
        /// <summary>
        /// Raised from the queued target export when ExportTargetsToSA started it, after the export
        /// attempt.
        /// </summary>
        public delegate void SendTargetsHandler();
        public event SendTargetsHandler SendTargetsCallback;

        /// <summary>
        /// Scanner connection; its ScannerData member supplies the projects, previews and
        /// challenges for the scanner tree.
        /// </summary>
        IScannerControl _scannerControl;
        /// <summary>
        /// Store opened from BasePath; it fills the local tree and is preferred for challenges
        /// while connected.
        /// </summary>
        IScannerData _localData;

        State _state;
        bool _synchState;
        bool _scannerConnected;
        string _serialNumber;
        bool _projectInitialized;
        string _projectName;
        long _projectSize;
        long _diskFreeSize;
        string _scanName;
        ScanResolution _scanResolution;
        ScanQuality _scanQuality;
        AreaFilterValue _areaFilter;
        bool _removeIntensityOverloadedPixels;
        bool _removeMixedPixels;
        bool _removeLowQualityPixels;
        bool _scanStarted;
        /// <summary>
        /// Latest result polled by UpdateView; a non-null value is required before any preview is
        /// fetched.
        /// </summary>
        IScanResult _lastScanResult;
        System.Windows.Media.Imaging.BitmapImage _preview;
        string _basePath;
        bool _LocalDataConnected;
        string _exportPath;
        /// <summary>
        /// Set only after a scan export succeeds; GetPathCollectionAndCloud returns false while it
        /// is still null.
        /// </summary>
        public string exportFullPath;
        /// <summary>
        /// Set by ExportScanToSA and ExportTargetsToSA just before the export is queued, then read
        /// and cleared inside the queued action, so only exports started through those two raise
        /// the callbacks.
        /// </summary>
        bool sendToSA;
        /// <summary>
        /// Starts as Unknown, so every Can... check that needs Ready, Busy or Paused is false until
        /// the first poll after connecting.
        /// </summary>
        ScannerState _scannerState = ScannerState.Unknown;
        /// <summary>
        /// Id of the scan result that the current preview was made from; while it is Guid.Empty, a
        /// first result with a real id differs and triggers a fetch.
        /// </summary>
        Guid _previewId = Guid.Empty;
        /// <summary>
        /// Combined with each fetched challenge in GenerateResponseKey; editable through
        /// PrivateKey.
        /// </summary>
        string _privateKey = "YOUR-PRIVATE-KEY";
        /// <summary>
        /// Holds the last key from GenerateResponseKey; the CanExport... properties require it to
        /// be non-null.
        /// </summary>
        string _responseKey = "";

        //freestanding view of MainWindow(opens as a new interactive view instead of OK from SESSION)
        public void StartUI()
        {
            // Must run before the settings are copied into hCenter, collection and the other named
            // controls, because it creates them.
            InitializeComponent();

            _scannerControl = new ScannerControl();
            _localData = new ScannerData();

            // Get global stored default values
            _serialNumber = ScannerAPIDemo.Properties.Settings.Default.SerialNumber;
            _projectName = ScannerAPIDemo.Properties.Settings.Default.ProjectName;
            _basePath = ScannerAPIDemo.Properties.Settings.Default.BasePath;
            _exportPath = ScannerAPIDemo.Properties.Settings.Default.ExportPath;
            try { _areaFilter = ScannerAPIDemo.Properties.Settings.Default.AreaFilter; }
            catch (Exception e) { _areaFilter = AreaFilterValue.NoFilter; }  //bugfix
            _removeIntensityOverloadedPixels = ScannerAPIDemo.Properties.Settings.Default.RemoveIntensityOverloadedPixels;
            _removeMixedPixels = ScannerAPIDemo.Properties.Settings.Default.RemoveMixedPixels;
            _removeLowQualityPixels = ScannerAPIDemo.Properties.Settings.Default.RemoveLowQualityPixels;
            try { _scanResolution = ScannerAPIDemo.Properties.Settings.Default.ScanResolution; }
            catch { _scanResolution = ScanResolution.Normal; } //bugfix
            try { _scanQuality = ScannerAPIDemo.Properties.Settings.Default.ScanQuality; }
            catch { _scanQuality = ScanQuality.Normal; } //bugfix
            // The scan window angles are kept as text in degrees and are only parsed when a scan
            // starts.
            hCenter.Text = ScannerAPIDemo.Properties.Settings.Default.hCenter;
            hDelta.Text = ScannerAPIDemo.Properties.Settings.Default.hDelta;
            vCenter.Text = ScannerAPIDemo.Properties.Settings.Default.vCenter;
            vDelta.Text = ScannerAPIDemo.Properties.Settings.Default.vDelta;
            collection.Text = ScannerAPIDemo.Properties.Settings.Default.collection;
            cloudName.Text = ScannerAPIDemo.Properties.Settings.Default.cloudName;

            //SA - UPDATE
            DataContext = this;

            // To forse update of some values
            System.Timers.Timer t = new System.Timers.Timer(1000);  // Check the values every second
            // AutoReset keeps the timer firing every second. Because no SynchronizingObject is
            // set, the Elapsed handler runs on a thread-pool thread.
            t.AutoReset = true;
            t.Enabled = true;
            t.Elapsed += new System.Timers.ElapsedEventHandler(OnTimeBeforeRefreshElapsed);

            t.Start();
            try
            {
                // ShowDialog blocks until the window closes. Any exception it raises is reported to the user.
                ShowDialog();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "Scanner window error", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Leaves e.Cancel untouched, so closing goes ahead.
        /// </summary>
        private void IsClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            
        }


        /// <summary>
        /// Closing the window ends the ShowDialog call in StartUI, which then returns.
        /// </summary>
        public void CloseUI()
        {
            Close();
        }

        public void HideUI()
        {
            Hide();
        }

        public void ShowUI()
        {
            Show();
        }


        /// <summary>
        /// Version number of the assembly this code runs in, formatted by Version.ToString().
        /// </summary>
        string BuildInfo
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        /// <summary>
        /// Title text with the build version appended in parentheses.
        /// </summary>
        public string DefaultTitle
        {
            get
            {
                // Add some additional info about the demo application
                return string.Format("P20 Scanner API Demo ({0})", BuildInfo);
            }
        }


        #region Common for all functions

        /// <summary>
        /// Current operation shown to the user. Each handler sets it to an operation value before
        /// queuing work, and the queued action sets it back to Ready.
        /// </summary>
        public State State
        {
            get
            {
                return _state;
            }

            private set
            {
                _state = value;
                OnPropertyChanged("State");
            }
        }

        public bool SynchState
        {
            get { return _synchState; }
            private set
            {
                _synchState = value;
                OnPropertyChanged("SynchState");
            }
        }

        /// <summary>
        /// UpdateView polls this from the scanner once a second while connected; most Can... checks
        /// compare against it.
        /// </summary>
        public ScannerState ScannerState
        {
            get { return _scannerState; }
            private set
            {
                _scannerState = value;
                OnPropertyChanged("ScannerState");
            }
        }

        // Call back for "timer refresh"
        void OnTimeBeforeRefreshElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            UpdateView();
        }

        /// <summary>
        /// Polls the scanner only while ScannerConnected. The notifications below are raised either
        /// way, so bindings re-read each listed Can... property every second, even when nothing is
        /// connected.
        /// </summary>
        void UpdateView()
        {

            

            // Update the different properties in the GUI
            if (ScannerConnected)
            {
                // ScannerState and LastScanResult are refreshed first because GetPreview reads
                // both to decide whether to fetch.
                ScannerState = _scannerControl.GetScannerState();
                ProjectSize = _scannerControl.GetProjectSize(ProjectName);
                DiskFreeSize = _scannerControl.GetDiskSizeFree();
                LastScanResult = _scannerControl.GetLastScanResult();
                GetPreview(); // Update preview as needed
            }

            // Update Can... properties
            OnPropertyChanged("CanChangeSerialNumber");
            OnPropertyChanged("CanChangeProjectName");
            OnPropertyChanged("CanChangeScanResolution");
            OnPropertyChanged("CanChangeScanQuality");
            OnPropertyChanged("CanConnectScanner");
            OnPropertyChanged("CanDisconnectScanner");
            OnPropertyChanged("CanInitProject");
            OnPropertyChanged("CanStartScan");
            OnPropertyChanged("CanStop");
            OnPropertyChanged("CanPause");
            OnPropertyChanged("CanResume");
            OnPropertyChanged("CanGetPreview");
            OnPropertyChanged("CanConnectLocalData");
            OnPropertyChanged("CanDisconnectLocalData");
            OnPropertyChanged("CanChangeBasePath");
            OnPropertyChanged("CanChangeExportPath");
            OnPropertyChanged("CanChangeAreaFilter");
            OnPropertyChanged("CanChangePrivateKey");
            OnPropertyChanged("CanGenerateKey");
            OnPropertyChanged("CanExportLocalScan");
            OnPropertyChanged("CanExportLocalImage");
            OnPropertyChanged("CanExportLocalTarget");
            OnPropertyChanged("CanExportScannerScan");
            OnPropertyChanged("CanExportScannerImage");
            OnPropertyChanged("CanExportScannerTarget");

            Console.Write('.'); // progress indicator

        }

        #endregion


        #region General

        /// <summary>
        /// The guarded setter raises nothing when the value is unchanged. Dropping to false also
        /// clears ProjectInitialized and ScanStarted, so project and scan commands disable
        /// together.
        /// </summary>
        public bool ScannerConnected
        {
            get { return _scannerConnected; }
            private set
            {
                if (_scannerConnected == value)
                {
                    return;
                }
                _scannerConnected = value;
                if (!value)
                {
                    ProjectInitialized = false;
                    ScanStarted = false;
                }

                OnPropertyChanged("ScannerConnected");
            }
        }

        /// <summary>
        /// The serial number is locked while connected, so the number shown stays the one used to
        /// connect.
        /// </summary>
        public bool CanChangeSerialNumber
        {
            get
            {
                return !ScannerConnected;
            }
        }

        public string SerialNumber
        {
            get { return _serialNumber; }

            set
            {
                if (!CanChangeSerialNumber)
                {
                    return;
                }
                _serialNumber = value;
                OnPropertyChanged("SerialNumber");
            }
        }

        public bool CanConnectScanner
        {
            get
            {
                return !ScannerConnected;
            }
        }

        private void ConnectScanner_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!CanConnectScanner)
            {
                return;
            }

            // State is set before queuing so the Connecting status can render. Background priority
            // runs the action only after pending input and render work.
            State = State.Connecting;
            ScannerConnected = false;
            //SA - UPDATE - disconnect from the previous scanner, if so, and if some scanner near(updated "/Scanning/SAScanner.cs" script).
            Action onScannerAction = () =>
            {
                // Connect runs on the UI thread inside this action, so the window does not respond
                // until it returns. On false, only State is reset.
                if (_scannerControl.Connect(SerialNumber))
                {
                    ScannerConnected = true;

                    //SA - UPDATE
                    if (ScannerAPIDemo.Properties.Settings.Default.SerialNumber != SerialNumber)
                    {
                        ScannerAPIDemo.Properties.Settings.Default.SerialNumber = SerialNumber;
                        ScannerAPIDemo.Properties.Settings.Default.Save();
                    }

                    // A project that already reports a size above zero is initialised right away.
                    // InitProject_Click only queues its own action, which runs after this one
                    // finishes. Example: a size of 0 leaves ProjectInitialized false until the
                    // user clicks Init.
                    ProjectSize = _scannerControl.GetProjectSize(ProjectName);
                    if (ProjectSize > 0)
                        InitProject_Click(this, null);

                    // The scanner tree is rebuilt from scratch on each successful connect, with
                    // one ProjectItem per project returned.
                    tvScannerData.Items.Clear();
                    List<IProject> _projects = _scannerControl.ScannerData.GetProjects();
                    foreach (IProject itProject in _projects)
                    {
                        tvScannerData.Items.Add(new ProjectItem(_scannerControl.ScannerData, itProject));
                    }
                }

                State = State.Ready;
            };

            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, onScannerAction);

        }


        public bool CanDisconnectScanner
        {
            get
            {
                return ScannerConnected;
            }
        }

        /// <summary>
        /// Only the local flags change here; no call reaches _scannerControl. The setter also
        /// clears ProjectInitialized and ScanStarted.
        /// </summary>
        private void DisconnectScanner_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!CanDisconnectScanner)
            {
                return;
            }

            ScannerConnected = false;
            State = State.Ready;
        }
        #endregion

        #region Init Project

        /// <summary>
        /// Set to false as soon as init is clicked and to true only once the queued InitProject
        /// call returns; scans and previews are gated on it.
        /// </summary>
        public bool ProjectInitialized
        {
            get { return _projectInitialized; }
            private set
            {
                if (_projectInitialized == value)
                {
                    return;
                }
                _projectInitialized = value;
                OnPropertyChanged("ProjectInitialized");
            }
        }

        public bool CanChangeProjectName
        {
            get { return true; }
        }

        public string ProjectName
        {
            get { return _projectName; }
            set
            {
                if (!CanChangeProjectName)
                {
                    return;
                }
                _projectName = value;
                OnPropertyChanged("ProjectName");
            }
        }

        //used on GUI end
        public long ProjectSize
        {
            get { return _projectSize; }
            set
            {
                _projectSize = value;
                OnPropertyChanged("ProjectSize");
            }
        }

        public long DiskFreeSize
        {
            get { return _diskFreeSize; }
            set
            {
                _diskFreeSize = value;
                OnPropertyChanged("DiskFreeSize");
            }
        }

        /// <summary>
        /// ScanName accepts edits only while connected and while the scanner reports Ready. Other
        /// assignments are dropped without a notification.
        /// </summary>
        public bool CanChangeScanName
        {
            get
            {
                return ScannerConnected && ScannerState == ScannerState.Ready;
            }
        }

        public string ScanName
        {
            get { return _scanName; }
            set
            {
                if (!CanChangeScanName)
                {
                    return;
                }
                _scanName = value;
                OnPropertyChanged("ScanName");
            }
        }

        public bool CanInitProject
        {
            get { return ScannerConnected; }
        }

        /// <summary>
        /// Also called with null arguments from the connect action when the project already holds
        /// data.
        /// </summary>
        private void InitProject_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!CanInitProject)
            {
                return;
            }

            // Cleared first so that CanStartScan and CanGetPreview are false while the project is
            // being opened.
            ProjectInitialized = false;
            State = State.InitProject;

            Action initProjectAction = () =>
            {
                _scannerControl.InitProject(ProjectName);
                ProjectInitialized = true;

                //SA - UPDATE
                if (ScannerAPIDemo.Properties.Settings.Default.ProjectName != ProjectName)
                {
                    ScannerAPIDemo.Properties.Settings.Default.ProjectName = ProjectName;
                    ScannerAPIDemo.Properties.Settings.Default.Save();
                }
                State = State.Ready;
            };

            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, initProjectAction);
        }
        #endregion

        #region Scan

        /// <summary>
        /// Resolution and quality are frozen unless connected and Ready, so they cannot change
        /// while a scan runs.
        /// </summary>
        public bool CanChangeScanResolution
        {
            get { return ScannerConnected && ScannerState == ScannerState.Ready; }
        }

        public ScanResolution ScanResolution
        {
            get { return _scanResolution; }
            set
            {
                if (!CanChangeScanResolution)
                {
                    return;
                }
                _scanResolution = value;
                OnPropertyChanged("ScanResolution");
            }
        }

        public bool CanChangeScanQuality
        {
            get { return ScannerConnected && ScannerState == ScannerState.Ready; }
        }

        public ScanQuality ScanQuality
        {
            get { return _scanQuality; }
            set
            {
                if (!CanChangeScanQuality)
                {
                    return;
                }
                _scanQuality = value;
                OnPropertyChanged("ScanQuality");
            }
        }

        public bool CanChangeAreaFilter
        {
            get { return true; }
        }

        public AreaFilterValue AreaFilter
        {
            get { return _areaFilter; }
            set
            {
                if (!CanChangeAreaFilter)
                {
                    return;
                }
                _areaFilter = value;
                OnPropertyChanged("AreaFilter");
            }
        }

        /// <summary>
        /// The three pixel filters and AreaFilter are read only when building AdvancedConfiguration
        /// for a scan export. They are saved to settings after a successful export.
        /// </summary>
        public bool RemoveIntensityOverloadedPixels
        {
            get { return _removeIntensityOverloadedPixels; }
            set
            {
                if (_removeIntensityOverloadedPixels == value)
                {
                    return;
                }
                _removeIntensityOverloadedPixels = value;
                OnPropertyChanged("RemoveIntensityOverloadedPixels");
            }
        }

        public bool RemoveMixedPixels
        {
            get { return _removeMixedPixels; }
            set
            {
                if (_removeMixedPixels == value)
                {
                    return;
                }
                _removeMixedPixels = value;
                OnPropertyChanged("RemoveMixedPixels");
            }
        }

        public bool RemoveLowQualityPixels
        {
            get { return _removeLowQualityPixels; }
            set
            {
                if (_removeLowQualityPixels == value)
                {
                    return;
                }
                _removeLowQualityPixels = value;
                OnPropertyChanged("RemoveLowQualityPixels");
            }
        }


        /// <summary>
        /// Set to true after StartScan returns, and to false after Stop or on disconnect; Pause and
        /// Resume leave it unchanged.
        /// </summary>
        public bool ScanStarted
        {
            get { return _scanStarted; }
            private set
            {
                _scanStarted = value;
                OnPropertyChanged("ScanStarted");
            }
        }

        /// <summary>
        /// Requires a connection, an initialised project and a Ready scanner. The scanner may
        /// answer with a different quality for the chosen resolution. The getter then writes that
        /// value back, which raises a ScanQuality change, and returns false until a later read gets
        /// a matching answer.
        /// </summary>
        public bool CanStartScan
        {
            get
            {
                if (ScannerConnected && ProjectInitialized && ScannerState == ScannerState.Ready)
                {
                    // Checks the quality level and update the can start scan if OK else update quality level
                    ScanQuality _qualityLevel = _scannerControl.CheckQualitySetting(ScanResolution, ScanQuality);
                    if (_qualityLevel == ScanQuality)
                    {
                        return true;   // No answer setting changed
                    }
                    ScanQuality = _qualityLevel;    // Update answer, will result in another call
                }
                return false;
            }
        }

        private void StartScan_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!CanStartScan)
            {
                return;
            }

            // Each successful parse overwrites these defaults. A failed parse shows a warning and
            // returns before anything is queued, so a scan starts only when all four values have
            // parsed.
            Double hcVal = 150.0;
            Double hdVal = 45.0;
            Double vcVal = 0.0;
            Double vdVal = 45.0;
            try
            {
                hcVal = Convert.ToDouble(hCenter.Text);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Enter valid value for H Center.", ex.Message, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;         //can't start scan.
            }
            try
            {
                hdVal = Convert.ToDouble(hDelta.Text);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Enter valid value for H Delta.", ex.Message, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;         //can't start scan.
            }
            try
            {
                vcVal = Convert.ToDouble(vCenter.Text);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Enter valid value for V Center.", ex.Message, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;         //can't start scan.
            }
            try
            {
                vdVal = Convert.ToDouble(vDelta.Text);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("Enter valid value for V Delta.", ex.Message, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                return;         //can't start scan.
            }

            State = State.StartScan;

            Action startScanAction = () =>
            {
                // Angles are entered in degrees and passed in radians, with the centers before the
                // deltas. Example: an H Center of 150 becomes 150·π/180 ≈ 2.618, and a delta of 45
                // becomes ≈ 0.785.
                _scannerControl.StartScan(hcVal * Math.PI / 180.0, vcVal * Math.PI / 180.0, hdVal * Math.PI / 180.0, vdVal * Math.PI / 180.0, ScanResolution, ScanQuality);

                ScanStarted = true;

                //SA - UPDATE
                if (ScannerAPIDemo.Properties.Settings.Default.ScanResolution != ScanResolution)
                {
                    ScannerAPIDemo.Properties.Settings.Default.ScanResolution = ScanResolution;
                    ScannerAPIDemo.Properties.Settings.Default.Save();
                }

                // Need to save these for next "start of scan"
                if (ScannerAPIDemo.Properties.Settings.Default.hCenter != hCenter.Text)
                {
                    ScannerAPIDemo.Properties.Settings.Default.hCenter = hCenter.Text;
                    ScannerAPIDemo.Properties.Settings.Default.Save();
                }
                if (ScannerAPIDemo.Properties.Settings.Default.hDelta != hDelta.Text)
                {
                    ScannerAPIDemo.Properties.Settings.Default.hDelta = hDelta.Text;
                    ScannerAPIDemo.Properties.Settings.Default.Save();
                }
                if (ScannerAPIDemo.Properties.Settings.Default.vCenter != vCenter.Text)
                {
                    ScannerAPIDemo.Properties.Settings.Default.vCenter = vCenter.Text;
                    ScannerAPIDemo.Properties.Settings.Default.Save();
                }
                if (ScannerAPIDemo.Properties.Settings.Default.vDelta != vDelta.Text)
                {
                    ScannerAPIDemo.Properties.Settings.Default.vDelta = vDelta.Text;
                    ScannerAPIDemo.Properties.Settings.Default.Save();
                }

                // State returns to Ready once StartScan returns; the next poll then reports
                // whether the device is Busy.
                State = State.Ready;
            };

            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, startScanAction);
        }


        /// <summary>
        /// Stop and Pause are offered only while the polled ScannerState is Busy, and Resume only
        /// while it is Paused.
        /// </summary>
        public bool CanStop
        {
            get
            {
                return ScannerConnected && ScannerState == ScannerState.Busy;
            }
        }

        void Stop_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!CanStop)
            {
                return;
            }

            State = State.Stop;

            Action stopAction = () =>
            {
                _scannerControl.Stop();
                ScanStarted = false;
                State = State.Ready;
            };

            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, stopAction);
        }


        public bool CanPause
        {
            get
            {
                return ScannerConnected && ScannerState == ScannerState.Busy;
            }
        }

        private void Pause_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!CanPause)
            {
                return;
            }

            State = State.Pause;

            Action pauseAction = () =>
            {
                _scannerControl.Pause();
                State = State.Ready;
            };

            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, pauseAction);
        }

        public bool CanResume
        {
            get
            {
                return ScannerConnected && ScannerState == ScannerState.Paused;
            }
        }

        private void Resume_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!CanResume)
            {
                return;
            }

            State = State.Resume;

            Action resumeAction = () =>
            {
                _scannerControl.Resume();
                State = State.Ready;
            };

            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, resumeAction);
        }

        #endregion

        #region Reaload / Preview

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises only when a handler is attached. A null name, the default, tells WPF that all
        /// properties changed.
        /// </summary>
        protected void OnPropertyChanged(string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }



        /// <summary>
        /// There is no equality check, so each poll replaces the value and raises a change even
        /// when the result is the same.
        /// </summary>
        public IScanResult LastScanResult
        {
            get { return _lastScanResult; }
            private set
            {
                _lastScanResult = value;
                OnPropertyChanged("LastScanResult");
            }
        }

        public System.Windows.Media.Imaging.BitmapImage Preview
        {
            get { return _preview; }
            set
            {
                _preview = value;
                OnPropertyChanged("Preview");
            }
        }

        /// <summary>
        /// Needs a polled LastScanResult as well as a connection, a project and the Ready state, so
        /// no preview is requested while the scanner is busy.
        /// </summary>
        public bool CanGetPreview
        {
            get
            {
                return ScannerConnected && ProjectInitialized && ScannerState == ScannerState.Ready && LastScanResult != null; ;
            }
        }

        private void GetPreview_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!CanGetPreview)
            {
                return;
            }

            State = State.GetPreview;

            Action getPreviewAction = () =>
            {
                // The preview is requested at the image control's current size, truncated to whole
                // pixels. Example: 640.7 by 480.2 asks for 640 by 480.
                Preview = _scannerControl.ScannerData.GetPreview(LastScanResult, (int)imgPreview.ActualWidth, (int)imgPreview.ActualHeight);
                // Remembering the id lets the timer-driven GetPreview skip fetching the same
                // result again.
                _previewId = LastScanResult.Id;
                State = State.Ready;
            };

            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, getPreviewAction);
        }

        // Used to automatically update preview
        private void GetPreview()
        {
            // Timer path: fetches at most once per new result id, reusing the click handler's
            // queued action.
            if (!CanGetPreview)
            {
                return;
            }


            // Do not refresh if it's the same image
            if (_previewId == LastScanResult.Id)
            {
                return;
            }

            GetPreview_Click(this, null);
        }
        #endregion


        #region Local Data

        /// <summary>
        /// The base path is fixed while local data is connected, so it keeps matching the path the
        /// store was opened with.
        /// </summary>
        public bool CanChangeBasePath
        {
            get
            {
                return !LocalDataConnected;
            }
        }

        public string BasePath
        {
            get { return _basePath; }
            set
            {
                if (!CanChangeBasePath)
                {
                    return;
                }
                _basePath = value;
                OnPropertyChanged("BasePath");
            }
        }

        private void BasePathBrowse_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The browser starts from the saved setting, not the current BasePath. Cancelling
            // leaves BasePath unchanged, and the setter still drops a choice while local data is
            // connected.
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.SelectedPath = ScannerAPIDemo.Properties.Settings.Default.BasePath;
                System.Windows.Forms.DialogResult result = dialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    BasePath = dialog.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Unlike ScannerConnected, dropping this flag clears no other state.
        /// </summary>
        public bool LocalDataConnected
        {
            get { return _LocalDataConnected; }
            private set
            {
                if (_LocalDataConnected == value)
                {
                    return;
                }
                _LocalDataConnected = value;

                OnPropertyChanged("LocalDataConnected");
            }
        }

        public bool CanConnectLocalData
        {
            get
            {
                return !LocalDataConnected;
            }
        }

        private void ConnectLocalData_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!CanConnectLocalData)
            {
                return;
            }

            // Shares the Connecting state with the scanner; the actual Connect call waits in a
            // Background dispatcher action.
            State = State.Connecting;
            LocalDataConnected = false;

            Action onDataAction = () =>
            {
                // On failure the flag stays false and the tree keeps its old items; only State
                // returns to Ready.
                if (_localData.Connect(BasePath))
                {
                    LocalDataConnected = true;

                    //SA - UPDATE
                    if (ScannerAPIDemo.Properties.Settings.Default.BasePath != BasePath)
                    {
                        ScannerAPIDemo.Properties.Settings.Default.BasePath = BasePath;
                        ScannerAPIDemo.Properties.Settings.Default.Save();
                    }

                    // The local tree is rebuilt with one ProjectItem per project from the store.
                    tvLocalData.Items.Clear();
                    List<IProject> projects = _localData.GetProjects();
                    foreach (IProject itProject in projects)
                    {
                        tvLocalData.Items.Add(new ProjectItem(_localData, itProject));
                    }
                }

                State = State.Ready;
            };

            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, onDataAction);
        }

        public bool CanDisconnectLocalData
        {
            get
            {
                return LocalDataConnected;
            }
        }

        private void DisconnectLocalData_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!CanDisconnectLocalData)
            {
                return;
            }
            // No call reaches _localData; only the flag changes, which re-enables base path edits
            // and connecting.
            LocalDataConnected = false;
            State = State.Ready;
        }
        #endregion


        #region Export Data

        public bool CanChangePrivateKey
        {
            get
            {
                return true;
            }
        }

        public string PrivateKey
        {
            get { return _privateKey; }
            set
            {
                if (!CanChangePrivateKey)
                {
                    return;
                }
                _privateKey = value;
                OnPropertyChanged("PrivateKey");
            }
        }


        public bool CanChangeResponseKey
        {
            get
            {
                return true;
            }
        }

        public string ResponseKey
        {
            get { return _responseKey; }
            set
            {
                if (!CanChangeResponseKey)
                {
                    return;
                }
                _responseKey = value;
                OnPropertyChanged("ResponseKey");
            }
        }



        /// <summary>
        /// Hashes the ASCII bytes of privateKey followed by challengeKey with SHA-1. Each of the 20
        /// digest bytes is written as two lowercase hex digits, giving 40 characters.
        /// </summary>
        private string GenerateResponseKey(string privateKey, string challengeKey)
        {
            SHA1CryptoServiceProvider sha = new SHA1CryptoServiceProvider();
            byte[] encryptedResult; string responseKey = null;

            // Encoding.ASCII replaces any non-ASCII character with '?' before hashing.
            encryptedResult = Encoding.ASCII.GetBytes(privateKey + challengeKey);
            foreach (byte b in sha.ComputeHash(encryptedResult))
            {
                // Convert.ToString(b, 16) drops leading zeros, so single digits are padded.
                // Example: byte 10 gives "a" and becomes "0a", while byte 255 gives "ff"
                // unchanged.
                String strPart = Convert.ToString(b, 16);
                if (strPart.Length == 1)
                {
                    strPart = "0" + strPart;
                }
                // responseKey starts as null, and string concatenation treats null as empty, so
                // the first byte's text becomes the whole string.
                responseKey += strPart;
            }

            return responseKey;
        }

        /// <summary>
        /// Needs a private key and either connection, because the challenge comes from one of them.
        /// </summary>
        public bool CanGenerateKey
        {
            get
            {
                return PrivateKey != null && (ScannerConnected || LocalDataConnected);
            }
        }

        private void GenerateKey_Click(object sender, System.Windows.RoutedEventArgs routedEventArgs)
        {
            if (!CanGenerateKey)
            {
                return;
            }

            // Generate response key based on privateKey and challange key
            string challengeKey;
            // Local data wins when both sources are connected, so the key answers the store's
            // challenge even if the scanner is also connected.
            if (LocalDataConnected)
            {
                challengeKey = _localData.GetChallengeForAuthentication();
            }
            else
            {
                challengeKey = _scannerControl.ScannerData.GetChallengeForAuthentication();
            }
            ResponseKey = GenerateResponseKey(PrivateKey, challengeKey);
        }

        public bool CanChangeExportPath
        {
            get
            {
                return true;
            }
        }

        public string ExportPath
        {
            get { return _exportPath; }
            set
            {
                if (!CanChangeExportPath)
                {
                    return;
                }
                _exportPath = value;
                OnPropertyChanged("ExportPath");
            }
        }

        /// <summary>
        /// Same pattern as the base path browser, starting from the saved export path;
        /// CanChangeExportPath is constant true, so the setter accepts the choice.
        /// </summary>
        private void ExportPathBrowse_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {

                dialog.SelectedPath = ScannerAPIDemo.Properties.Settings.Default.ExportPath;
                System.Windows.Forms.DialogResult result = dialog.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    ExportPath = dialog.SelectedPath;
                }
            }
        }



        /// <summary>
        /// Scan export menus enable when a response key exists and the selected node of that tree
        /// is a scan result.
        /// </summary>
        public bool CanExportLocalScan
        {
            get
            {
                return ResponseKey != null && tvLocalData.SelectedItem is ScanResultItem;
            }
        }

        public bool CanExportScannerScan
        {
            get
            {
                return ResponseKey != null && tvScannerData.SelectedItem is ScanResultItem;
            }
        }

        /// <summary>
        /// Get export path and stored collection name to produce file name expected by API
        /// </summary>
        /// <returns></returns>
        public bool GetPathCollectionAndCloud( ref string _path, ref string _collection, ref string _cloudName)
        {
            // Null until a scan export succeeds. Callers then get false, and their ref values stay
            // as they were passed in.
            if (exportFullPath == null)
                return false;
            _path = exportFullPath;
            // A null text falls back to collection "A" and the fixed cloud name; an empty text is
            // passed through as is.
            if (collection.Text == null)
                _collection = "A";
            else 
                _collection = collection.Text;
            if (cloudName.Text == null)
                _cloudName = "P20 Cloud";
            else 
                _cloudName = cloudName.Text;

            return true;
        }

        /// <summary>
        /// Reports success both when the file was deleted and when it did not exist; any exception
        /// from the check or the delete yields false.
        /// </summary>
        private bool DeleteFile(string fileToDelete)
        {
            try {
                if (File.Exists(fileToDelete))
                {
                    File.Delete(fileToDelete);
                    return true;
                }
                else
                    return true;  // File does not exist
            }
            catch( Exception ex)
            {
                 return false;
            }
        }

        /// <summary>
        /// Exports the selected scan and sends it to SA
        /// </summary>
        private void ExportScanToSA(object sender, System.Windows.RoutedEventArgs e)
        {
            // The flag is set before queuing so the export action raises SendCloudCallback; the
            // action reads and clears it.
            sendToSA = true;
            ExportScan(sender, e);

            //SA - UPDATE
            if (ScannerAPIDemo.Properties.Settings.Default.collection != collection.Text)
            {
                ScannerAPIDemo.Properties.Settings.Default.collection = collection.Text;
                ScannerAPIDemo.Properties.Settings.Default.Save();
            }
            if (ScannerAPIDemo.Properties.Settings.Default.cloudName != cloudName.Text)
            {
                ScannerAPIDemo.Properties.Settings.Default.cloudName = cloudName.Text;
                ScannerAPIDemo.Properties.Settings.Default.Save();
            }
        }
        private void ExportScan(object sender, System.Windows.RoutedEventArgs e)
        {
            // Generate response key based on privateKey and challange key
            string challengeKey;
            // A fresh challenge is fetched and the key recomputed on every export, so a key typed
            // or generated earlier is overwritten.
            if (LocalDataConnected)
            {
                challengeKey = _localData.GetChallengeForAuthentication();
            }
            else
            {
                challengeKey = _scannerControl.ScannerData.GetChallengeForAuthentication();
            }
            ResponseKey = GenerateResponseKey(PrivateKey, challengeKey);

            State = State.Exporting;

            Action exportAction = () =>
            {
                // e.Source must be a MenuItem whose CommandParameter names the tree. "tvLocalData"
                // picks the local tree, and any other value picks the scanner tree.
                var menuItem = e.Source as System.Windows.Controls.MenuItem; // We could also use the new CommandParameter
                ScanResultItem scanResultItem;
                if (menuItem.CommandParameter.Equals("tvLocalData"))
                {
                    // The cast expects the selected node to be a ScanResultItem, the same
                    // condition CanExportLocalScan and CanExportScannerScan test.
                    scanResultItem = (ScanResultItem)tvLocalData.SelectedItem;
                }
                else
                {
                    scanResultItem = (ScanResultItem)tvScannerData.SelectedItem;
                }

                // Define  AdvancedConfiguration
                AdvancedConfiguration advconf = new AdvancedConfiguration(RemoveIntensityOverloadedPixels, RemoveMixedPixels, RemoveLowQualityPixels, AreaFilter);

                try
                {
                    // Settings and exportFullPath are updated only if this export returns without
                    // throwing.
                    scanResultItem.ExportDataPtsFormat(ExportPath, advconf, ResponseKey);

                    // Save settings
                    ScannerAPIDemo.Properties.Settings.Default.ExportPath = ExportPath;
                    ScannerAPIDemo.Properties.Settings.Default.RemoveIntensityOverloadedPixels = RemoveIntensityOverloadedPixels;
                    ScannerAPIDemo.Properties.Settings.Default.RemoveMixedPixels = RemoveMixedPixels;
                    ScannerAPIDemo.Properties.Settings.Default.RemoveLowQualityPixels = RemoveLowQualityPixels;
                    ScannerAPIDemo.Properties.Settings.Default.AreaFilter = AreaFilter;
                    ScannerAPIDemo.Properties.Settings.Default.Save();

                    // The item's exportPath after the export becomes exportFullPath, which
                    // GetPathCollectionAndCloud later hands out.
                    exportFullPath = scanResultItem.exportPath;
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message, "Export data failed", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                }

                // Reached after success or after the error box closes, so listeners are notified
                // either way. After a failure, exportFullPath still holds the previous successful
                // path, or null.
                if (sendToSA && SendCloudCallback != null)
                {
                    SendCloudCallback();
                }
                // Cleared so that a later plain export does not raise the callback.
                sendToSA = false;
                State = State.Ready;
            };

            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, exportAction);
        }



        /// <summary>
        /// Target export menus enable when a response key exists and the selected node is a target
        /// result.
        /// </summary>
        public bool CanExportLocalTarget
    {
        get
        {
            return ResponseKey != null && tvLocalData.SelectedItem is TargetResultItem;
        }
    }

    public bool CanExportScannerTarget
    {
        get
        {
            return ResponseKey != null && tvScannerData.SelectedItem is TargetResultItem;
        }
    }

        /// <summary>
        /// Exports the selected targets and sends them to SA
        /// </summary>
        private void ExportTargetsToSA(object sender, System.Windows.RoutedEventArgs e)
        {
            // Same flow as ExportScanToSA: the flag makes the queued action raise
            // SendTargetsCallback, and the settings save below runs before that action.
            sendToSA = true;
            ExportTarget(sender, e);
            // Save settings
            if (ScannerAPIDemo.Properties.Settings.Default.collection != collection.Text)
            {
                ScannerAPIDemo.Properties.Settings.Default.collection = collection.Text;
                ScannerAPIDemo.Properties.Settings.Default.Save();
            }
            if (ScannerAPIDemo.Properties.Settings.Default.cloudName != cloudName.Text)
            {
                ScannerAPIDemo.Properties.Settings.Default.cloudName = cloudName.Text;
                ScannerAPIDemo.Properties.Settings.Default.Save();
            }
        }
        private void ExportTarget(object sender, System.Windows.RoutedEventArgs e)
        {
            // Generate response key based on privateKey and challange key
            string challengeKey;
            if (LocalDataConnected)
            {
                challengeKey = _localData.GetChallengeForAuthentication();
            }
            else
            {
                challengeKey = _scannerControl.ScannerData.GetChallengeForAuthentication();
            }
            ResponseKey = GenerateResponseKey(PrivateKey, challengeKey);

            State = State.Exporting;

            Action exportAction = () =>
            {
                var menuItem = e.Source as System.Windows.Controls.MenuItem; // We could also use the new CommandParameter
                TargetResultItem targetResultItem;
                if (menuItem.CommandParameter.Equals("tvLocalData"))
                {
                    targetResultItem = (TargetResultItem)tvLocalData.SelectedItem;
                }
                else
                {
                    targetResultItem = (TargetResultItem)tvScannerData.SelectedItem;
                }

                try
                {
                    // Target export takes no AdvancedConfiguration. Only ExportPath is saved
                    // afterwards, and exportFullPath is not touched.
                    targetResultItem.ExportDataPtsFormat(ExportPath, ResponseKey);

                    // Save settings
                    ScannerAPIDemo.Properties.Settings.Default.ExportPath = ExportPath;
                    ScannerAPIDemo.Properties.Settings.Default.Save();
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message, "Export data failed", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Exclamation);
                }

                // Send to SA
                if (sendToSA && SendTargetsCallback != null)
                {
                    SendTargetsCallback();
                }

                sendToSA = false;

                State = State.Ready;
            };

            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, exportAction);
        }

        /// <summary>
        /// Image export menus enable on an ImageResultItem selection and a non-null key, though
        /// ExportImage itself passes no key.
        /// </summary>
        public bool CanExportLocalImage
    {
        get
        {
            return ResponseKey != null && tvLocalData.SelectedItem is ImageResultItem;
        }
    }

    public bool CanExportScannerImage
    {
        get
        {
            return ResponseKey != null && tvScannerData.SelectedItem is ImageResultItem;
        }
    }

    private void ExportImage(object sender, System.Windows.RoutedEventArgs e)
    {
        // Unlike scan and target export, no challenge is fetched and ResponseKey is left as it is.
        State = State.Exporting;

        Action exportAction = () =>
        {
            var menuItem = e.Source as System.Windows.Controls.MenuItem; // We could also use the new CommandParameter
            ImageResultItem imageResultItem;
            if (menuItem.CommandParameter.Equals("tvLocalData"))
            {
                imageResultItem = (ImageResultItem)tvLocalData.SelectedItem;
            }
            else
            {
                imageResultItem = (ImageResultItem)tvScannerData.SelectedItem;
            }

            // Images are written straight to ExportPath; this path saves no settings and raises no
            // callback.
            imageResultItem.ExportImages(ExportPath);

            State = State.Ready;
        };

        Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, exportAction);
    }

        #endregion


        /// <summary>
        /// Reconnects the scanner and reloads its data
        /// </summary>
        private void buttonRefreshData_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            //force scanner disconnection first
            if (!CanDisconnectScanner)
            {
                return;
            }
            // Works only when already connected. The setter clears ProjectInitialized and
            // ScanStarted, and dropping the flag lets the connect check below pass.
            ScannerConnected = false;
            State = State.Ready;


            //state to SETUP
            if (!CanConnectScanner)
            {
                return;
            }

            // From here the steps repeat ConnectScanner_Click. No disconnect call is sent to
            // _scannerControl first; Connect is called again with the same SerialNumber, and the
            // project and scanner tree are reloaded on success.
            State = State.Connecting;
            ScannerConnected = false;
            //SA - UPDATE - disconnect from the previous scanner, if so, and if some scanner near(updated "/Scanning/SAScanner.cs" script).
            Action onScannerAction = () =>
            {
                if (_scannerControl.Connect(SerialNumber))
                {
                    ScannerConnected = true;

                    //SA - UPDATE
                    if (ScannerAPIDemo.Properties.Settings.Default.SerialNumber != SerialNumber)
                    {
                        ScannerAPIDemo.Properties.Settings.Default.SerialNumber = SerialNumber;
                        ScannerAPIDemo.Properties.Settings.Default.Save();
                    }

                    ProjectSize = _scannerControl.GetProjectSize(ProjectName);
                    if (ProjectSize > 0)
                        InitProject_Click(this, null);

                    tvScannerData.Items.Clear();
                    List<IProject> _projects = _scannerControl.ScannerData.GetProjects();
                    foreach (IProject itProject in _projects)
                    {
                        tvScannerData.Items.Add(new ProjectItem(_scannerControl.ScannerData, itProject));
                    }


                    
                }

                State = State.Ready;
            };
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, onScannerAction);
        }
    }
}
