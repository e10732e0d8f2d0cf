/*
 * Builds a fixed-layout test window over one sdkInterface: six float bars edit the scan densities
 * and angles it holds, eight buttons start its jobs, and a progress bar and status label show what
 * its callbacks report. The constructor lays out the controls, binds each bar to its sdkInterface
 * property, then attaches three handlers to the SDK callbacks; OnClosed detaches the same three.
 * Callbacks may arrive off the UI thread, so their handlers switch to it before touching a
 * control, while button handlers already run on it and set the status directly.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TestSDK
{
    /// <summary>
    /// Test window of sdkInterface: densities and angles of the next scan, a button for each job,
    /// and the status and progress that sdkInterface's callbacks show.
    /// </summary>
    public class TestForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Passed in by the caller, not created here; its callback lists keep this form reachable
        /// until OnClosed removes the handlers.
        /// </summary>
        sdkInterface m_sdk;

        public Label m_Status;
        public ProgressBar m_ProgressBar;

        ucFloatBar m_hDensity;
        ucFloatBar m_vDensity;
        ucFloatBar m_hStart;
        ucFloatBar m_hFinish;
        ucFloatBar m_vStart;
        ucFloatBar m_vFinish;
        Button m_bStart;
        Button m_bScanRegion;
        Button m_bScanSector;
        Button m_bStopScan;
        Button m_bProcess;
        Button m_bStopProcess;
        Button m_bDelete;
        Button m_bDisconnect;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public TestForm(sdkInterface sdk)
        {
            m_sdk = sdk;
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // Each bar starts at the value sdkInterface holds (clamped to the bar's range) and
            // writes its value back to it whenever it changes.
            Bind(m_hDensity, 1, 100, m_sdk.hScanDensityLPD, delegate (double v) { m_sdk.hScanDensityLPD = v; });
            Bind(m_vDensity, 1, 100, m_sdk.vScanDensityPPD, delegate (double v) { m_sdk.vScanDensityPPD = v; });
            Bind(m_hStart, 0, 360, m_sdk.hStartAngle, delegate (double v) { m_sdk.hStartAngle = v; });
            Bind(m_hFinish, 0, 360, m_sdk.hFinishAngle, delegate (double v) { m_sdk.hFinishAngle = v; });
            Bind(m_vStart, 0, 180, m_sdk.vStartAngle, delegate (double v) { m_sdk.vStartAngle = v; });
            Bind(m_vFinish, 0, 180, m_sdk.vFinishAngle, delegate (double v) { m_sdk.vFinishAngle = v; });

            m_sdk.InitDoneCallback += new InitDoneHandler(OnInitDone);
            m_sdk.ProcessProgressCallback += new ProcessProgressHandler(OnProcessProgress);
            m_sdk.ProcessDoneCallback += new ProcessDoneHandler(OnProcessDone);
        }

        /// <summary>
        /// Writes one bar's value into the matching sdkInterface property; each Bind call gets its
        /// own.
        /// </summary>
        delegate void SetValue(double v);

        /// <summary>
        /// The range is set before the value, so the value is taken against the new range;
        /// ValueChanged is subscribed only after the first write-back, so setting the starting
        /// value cannot fire this handler.
        /// </summary>
        void Bind(ucFloatBar bar, double min, double max, double value, SetValue set)
        {
            bar.SetRange(min, max);
            bar.Value = value;
            set(bar.Value);
            bar.ValueChanged += delegate (object ob, EventArgs e) { set(bar.Value); };
        }

        /// <summary>
        /// Sets a control's text from any thread.
        /// </summary>
        void SetText(Control c, string s)
        {
            // Off the UI thread, this queues a call to itself on the control's thread and returns
            // at once; the queued call then finds InvokeRequired false and sets the text.
            if (c.InvokeRequired)
                c.BeginInvoke(new sdkInterface.STD(SetText), new object[] { c, s });
            else
                c.Text = s;
        }

        void OnInitDone(bool success)
        {
            SetText(m_Status, success ? "Hardware initialized" : "Hardware init failed");
        }

        void OnProcessProgress(int pctDone)
        {
            // Same thread switch as SetText; the bar's range is 0..100 from InitializeComponent,
            // and ProgressBar.Value throws for a value outside it.
            if (m_ProgressBar.InvokeRequired)
                m_ProgressBar.BeginInvoke(new ProcessProgressHandler(OnProcessProgress), new object[] { pctDone });
            else
                m_ProgressBar.Value = pctDone;
        }

        void OnProcessDone(bool success)
        {
            string path = null;
            // The && skips the path lookup when processing failed; a successful run whose path
            // lookup returns false is also shown as a failure.
            if (success && m_sdk.GetPathToLastPointsFile(ref path))
                SetText(m_Status, "Processed: " + path);
            else
                SetText(m_Status, "Processing failed");
        }

        protected override void OnClosed(EventArgs e)
        {
            // A new delegate over the same method and target equals the one added in the
            // constructor, so this removes it.
            m_sdk.InitDoneCallback -= new InitDoneHandler(OnInitDone);
            m_sdk.ProcessProgressCallback -= new ProcessProgressHandler(OnProcessProgress);
            m_sdk.ProcessDoneCallback -= new ProcessDoneHandler(OnProcessDone);
            base.OnClosed(e);
        }

        void Start_Click(object sender, EventArgs e)
        {
            // Temporary status; OnInitDone replaces it once the SDK reports the outcome.
            m_Status.Text = "Connecting";
            m_sdk.StartScanner();
        }

        void ScanRegion_Click(object sender, EventArgs e)
        {
            m_sdk.ScanRegion(m_sdk.hStartAngle, m_sdk.hFinishAngle, m_sdk.vStartAngle, m_sdk.vFinishAngle);
        }

        void ScanSector_Click(object sender, EventArgs e)
        {
            // The casts drop the fraction of each angle, so 12.7 degrees becomes 12.
            m_sdk.Scan((int)m_sdk.hStartAngle, (int)m_sdk.hFinishAngle);
        }

        void StopScan_Click(object sender, EventArgs e)
        {
            m_sdk.m_scan.StopCurrentScan();
        }

        void Process_Click(object sender, EventArgs e)
        {
            m_Status.Text = "Processing";
            m_sdk.StartImageProcess();
        }

        void StopProcess_Click(object sender, EventArgs e)
        {
            m_sdk.StopImageProcess();
        }

        void Delete_Click(object sender, EventArgs e)
        {
            m_Status.Text = m_sdk.DeleteScanFiles() ? "Scan files deleted" : "Nothing deleted";
        }

        void Disconnect_Click(object sender, EventArgs e)
        {
            m_sdk.DisconnectScanner();
            m_Status.Text = "Disconnected";
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only a Dispose call, not finalization, releases the component container; the base
            // class then disposes the form's controls.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Labelled bar at column col (0, 1) and row row (0..2).
        /// </summary>
        ucFloatBar NewBar(string text, int col, int row)
        {
            Label label = new System.Windows.Forms.Label();
            // Columns are 308 px apart and rows 120; column 1, row 2 puts the label at (316, 248)
            // and its bar 16 px lower at (316, 264).
            label.Location = new System.Drawing.Point(8 + col * 308, 8 + row * 120);
            label.Size = new System.Drawing.Size(300, 16);
            label.Text = text;
            ucFloatBar bar = new ucFloatBar();
            bar.Location = new System.Drawing.Point(8 + col * 308, 24 + row * 120);
            this.Controls.Add(label);
            this.Controls.Add(bar);
            return bar;
        }

        /// <summary>
        /// Button at column col (0..3) of button row row (0, 1).
        /// </summary>
        Button NewButton(string text, int col, int row, EventHandler click)
        {
            Button b = new System.Windows.Forms.Button();
            // Buttons sit 154 px apart with a 146 px width; column 3, row 1 lands at (470, 398)
            // and ends at x 616, inside the 624 px client area.
            b.Location = new System.Drawing.Point(8 + col * 154, 368 + row * 30);
            b.Size = new System.Drawing.Size(146, 24);
            b.Text = text;
            b.Click += click;
            this.Controls.Add(b);
            return b;
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.m_hDensity = NewBar("Horizontal density, lines/deg", 0, 0);
            this.m_vDensity = NewBar("Vertical density, points/deg", 1, 0);
            this.m_hStart = NewBar("Horizontal start, deg", 0, 1);
            this.m_hFinish = NewBar("Horizontal finish, deg", 1, 1);
            this.m_vStart = NewBar("Vertical start, deg", 0, 2);
            this.m_vFinish = NewBar("Vertical finish, deg", 1, 2);
            this.m_bStart = NewButton("Start scanner...", 0, 0, new EventHandler(Start_Click));
            this.m_bScanRegion = NewButton("Scan region", 1, 0, new EventHandler(ScanRegion_Click));
            this.m_bScanSector = NewButton("Scan sector", 2, 0, new EventHandler(ScanSector_Click));
            this.m_bStopScan = NewButton("Stop scan", 3, 0, new EventHandler(StopScan_Click));
            this.m_bProcess = NewButton("Process last scan", 0, 1, new EventHandler(Process_Click));
            this.m_bStopProcess = NewButton("Stop processing", 1, 1, new EventHandler(StopProcess_Click));
            this.m_bDelete = NewButton("Delete scan files", 2, 1, new EventHandler(Delete_Click));
            this.m_bDisconnect = NewButton("Disconnect", 3, 1, new EventHandler(Disconnect_Click));
            // 
            // m_ProgressBar
            // 
            this.m_ProgressBar = new System.Windows.Forms.ProgressBar();
            this.m_ProgressBar.Location = new System.Drawing.Point(8, 432);
            this.m_ProgressBar.Size = new System.Drawing.Size(608, 20);
            this.m_ProgressBar.Minimum = 0;
            this.m_ProgressBar.Maximum = 100;
            // 
            // m_Status
            // 
            this.m_Status = new System.Windows.Forms.Label();
            this.m_Status.Location = new System.Drawing.Point(8, 460);
            this.m_Status.Size = new System.Drawing.Size(608, 20);
            this.m_Status.Text = "Not connected";
            // 
            // TestForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(624, 488);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.m_ProgressBar,
            this.m_Status});
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "TestForm";
            this.Text = "Scanner SDK test";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
