/*
 * Drives a spherical scan in which the mirror spins while the pan axis sweeps a list of azimuth
 * segments built from the scan areas. Run generates the segments, starts the motors, then for each
 * pass moves to the start angle and lets RunLoop call ScanSection for every segment, with optional
 * calibration between them. ScanSection moves the pan to the segment start and estimates data
 * length and time. It installs OnStartIso so the pan sweep starts when streaming begins, then
 * streams and checks the final pan position in OnAfterScanSection. m_idx and m_iarea must be set
 * before streaming starts, because OnStartIso and InitPanCallback read them. EndScan, always run
 * from Run's finally block, closes the shutter, optionally stops the mirror and returns the pan.
 */
using System;

using System.Threading;
using melvania.sc.ScanLib;
using melvania.sc.ScanStreaming;
using melvania.sc.Deflection;
using norlania.lib.math;
using melvania.sc.MelraVex;
using System.IO;
using Gen = melvania.lib.Gen;

namespace melvania.sc.ScanDeflection
{
    public class ScanSphericalStarter : MelraVex.ScanStarterBase
    {
        /// <summary>
        /// Number of pan readings at or past the segment end that CheckPanAngle accepts before it
        /// stops streaming.
        /// </summary>
        protected const int CNTR_LIMIT = 5;
        private const string cstrLogFmt = "Step {0}, MirrorSpeed(RPS)={1:f3}, PanSpeed(RPM)={2:f3}, Sector={3:f0} degrees";
        public const double RequiredPrepositionAccuracy = 1.0;

        public bool PanInverted;

        public bool NeedCorrection = true;
        public bool StopMirrorAfterScan = true;

        public bool ReturnToOrig = true;

        protected bool m_anglesChecked;

        protected double m_from;
        protected double m_to;
        protected double m_middle;
        protected int m_cntr;
        protected bool m_bc;
        protected double m_prv = -1;

        private double[][] m_PanAngles;
        private double m_start_pos;

        public ScanSphericalStarter(ScanLib.ModuleManager _modules, ScanLib.IOperationModeManager _opManager)
            : base(_modules, _opManager)
        {
            ((OperationModeManager)OpManager).ResetFreqIdx();
        }
        /// <summary>
        /// Only these two segment types are remembered, for the statistics printed by AbortScan;
        /// any other type keeps the previous value.
        /// </summary>
        public override void OnBeforeScanSection(ChainSegment _ch)
        {
            if (!(_ch is BY71_ECSSegment) && !(_ch is FastScanChainSegment))
                return;

            m_ch = _ch;
        }

        /// <summary>
        /// Narrows the current segment by 0.5 degree at each end and moves it into controller
        /// coordinates. Example: segment [10, 100], user zero 0 gives m_from 10.5 and m_to 99.5.
        /// m_middle is half a turn from the segment's midpoint: (10.5 + 99.5 - 360) / 2 = -125.
        /// Readings are then reduced against that base in CheckPanAngle.
        /// </summary>
        public override CheckPanAngleCallback InitPanCallback()
        {
            double v1 = m_PanAngles[m_iarea][0];
            double v2 = m_PanAngles[m_iarea][1];
            m_from = v1 + UserBase() + 0.5;
            m_to = v2 + UserBase() - 0.5;

            m_to = MyMath.Fraction(m_to, 360, m_from);
            m_middle = (m_from + m_to - 360) / 2;

            ResetCheckPanAngle();

            return new CheckPanAngleCallback(CheckPanAngle);
        }

        /// <summary>
        /// Readings above 360 are logged but still processed. A reading below m_to returns without
        /// touching the counter, so the readings counted toward CNTR_LIMIT need not be consecutive.
        /// </summary>
        public void CheckPanAngle(double _v)
        {
            if (_v > 360)
            {
                melvania.lib.HWEnv.HWEnv.WriteErrorLine(String.Format("_v={0} in CheckPanAngle", _v));
            }

            double v = MyMath.Fraction(_v, 360, m_middle);
            if (!m_anglesChecked)
            {
                m_anglesChecked = true;
            }

            if (v < m_to)
            {
                return;
            }

            // From the fifth counted reading on, every further one calls StopPassA again; m_bc
            // only keeps the stop message to one line.
            if (++m_cntr >= CNTR_LIMIT)
            {
                if (!m_bc)
                    melvania.lib.Gen.Env.WriteLine("Stop in CheckPanAngle _v = {0}, m_to = {1}", _v, m_to);
                m_bc = true;
                StopPassA();
            }
        }

        private void ChkMirrorIndexErrors()
        {
            IDeflectionSpherical defherical = (IDeflectionSpherical)(((DeflectionModuleManager)MelraVex.Scan.Modules).DeflectionSystem());
            XilBYEncoderAxis xyea = ((FBTmlMirrorBase)defherical.MirrorAxis).ctr as XilBYEncoderAxis;
            xyea.CheckIndexError("Mirror");
        }

        /// <summary>
        /// The mirror is brought up to scan speed before the shutter opens, and laser-safety
        /// mismatches are only logged. The returned timestamp is always Zero.
        /// </summary>
        protected override melvania.lib.HWEnv.TimeStamp StartMotors()
        {
            FBSphericalDeflection deflection = (FBSphericalDeflection)((DeflectionModuleManager)modules).DeflectionSystem();
            if (deflection == null)
                throw new System.ApplicationException("Null deflection system in StartMotors");

            // When StopMirrorAfterScan is false, EndScan leaves the mirror powered, so only the
            // pan axis is powered up here.
            if(StopMirrorAfterScan)
                deflection.PowerUp(scaninfo);
            else
                deflection.PanAxis.PowerUp();

            deflection.MirrorSpeedUp(scaninfo.MirrorSpeed);
            FBLaserSafety bx62 = modules.GetLaserSafety() as FBLaserSafety;
            if (bx62 != null && bx62.FBHardwarePresent && bx62.FBlockEnabled)
            {
                if (!bx62.OnBeforeShutterOpen())
                    Gen.Env.WriteLine("BX62 Mismatch, exit application");
            }

            modules.GetLaserShutter().OpenWait();
            if (bx62 != null && bx62.FBHardwarePresent && bx62.FBlockEnabled)
            {
                if (!bx62.OnAfterShutterOpen())
                    Gen.Env.WriteLine("OnAfterShutterOpen returned false");
            }

            MelraVex.OperationModeManager.CMEAS();
            return melvania.lib.HWEnv.TimeStamp.Zero;
        }

        /// <summary>
        /// Pan user zero in controller degrees. Controller position minus this value is the
        /// user-frame angle used by m_PanAngles and MovePanTo.
        /// </summary>
        public double UserBase()
        {
            IDeflectionSpherical defherical = (IDeflectionSpherical)(((DeflectionModuleManager)modules).DeflectionSystem());
            double v = defherical.PanAxis.UserZeroPosition;
            return v;
        }
        private double Position()
        {
            IDeflectionSpherical defherical = (IDeflectionSpherical)(((DeflectionModuleManager)modules).DeflectionSystem());
            double v = defherical.PanAxis.GetControllerPosition();
            return v;
        }
        /// <summary>
        /// Per-pass move to the configured start angle, used by Run before each pass.
        /// </summary>
        protected override void Preposition()
        {
            IDeflectionSpherical defherical = (IDeflectionSpherical)(((DeflectionModuleManager)modules).DeflectionSystem());
            defherical.MovePanTo(ScanInfo.StartAngle);
            Gen.Env.WriteLine("Scan prepositioned to {0:F3} degrees", defherical.PanAxis.GetControllerPosition());
        }

        #region Scan
        /// <summary>
        /// The return value mirrors m_Cancel. An exception from OnAfterScanSection, such as a bad
        /// final pan position, leaves through the outer finally and ends the whole scan in Run's
        /// catch.
        /// </summary>
        public bool ScanSection(int idx, int iarea, melvania.sc.ScanStreaming.StreamScanHelper _Helper)
        {
            TextWriter log = melvania.lib.Gen.LogWin.Default.Log;

            DateTime t0 = DateTime.Now;

            Preposition(iarea);

            log.WriteLine("Preposition Area {0} {1:F3} sec", iarea, melvania.sc.MelraVex.ScanStarterBase.ElapsedSeconds(t0));

            TextWriter LogEx = melvania.lib.Gen.LogWin.Default.LogEx;
            try
            {
                OpenShutters();
                double v1, v2;
                GetAreaPart(iarea, out v1, out v2);

                double pfrom = m_PanAngles[iarea][0];
                double pto = m_PanAngles[iarea][1];
                // Wrapped segment length, so [350, 10] gives 20 degrees.
                double lseg = MyMath.Fraction(pto - pfrom, 360);

                double _time;
                long _len;
                GetDataVolume(lseg, out _time, out _len);
                Gen.Env.WriteLine("Start pass {0}, area {1} expected time {2:F3} s, expected length {3}", idx, iarea, _time, _len);
                Gen.Env.WriteLine("Segment: [{0:F3},{1:F3}], part:[{2:F4},{3:F4}]", pfrom, pto, v1, v2);

                IDeflectionSpherical defherical = (IDeflectionSpherical)(((DeflectionModuleManager)modules).DeflectionSystem());

                double orig = defherical.PanAxis.UserZeroPosition;
                double[][] areas = m_areas;
                // When the user zero is not near zero, the areas are cloned and their horizontal
                // bounds shifted by it, so m_areas itself stays in user coordinates.
                if (Math.Abs(MyMath.RFraction(orig, 360)) > 0.1)
                {
                    int nr = areas.GetLength(0);
                    areas = new double[nr][];
                    for (int i = 0; i < nr; i++)
                    {
                        areas[i] = (double[])m_areas[i].Clone();
                        areas[i][0] += orig;
                        areas[i][1] += orig;
                    }
                }
                else
                {
                    orig = 0;
                }

                melvania.sc.HWCore.IMCBspModule mf = MelraVex.Scan.Modules.GetCommunicationModule().m_digital;
                melvania.sc.ScanStreaming.RecType rType = RecFile.WorkTypeMFC(idx);

                try
                {
                    if (m_Cancel) return false;

                    // m_idx and m_iarea are stored next to the callback because OnStartIso reads
                    // them when the communication module starts the stream.
                    melvania.sc.HWCore.CommunicationModuleHelper.OnIsoStartCall = OnStartIso;
                    m_idx = idx;
                    m_iarea = iarea;
                    // time is seconds times 1e7. prStart and prEnd are this segment's share of the
                    // total pan length in percent.
                    ScanRecordParams p = new ScanRecordParams
                    {
                        len = (ulong)_len,
                        time = (long)(_time * 1e7),
                        rFile = ScanWriter.recfile,
                        rType = rType,

                        CreateFastChain = UseFastScan,
                        OnboardFilterAreas = UseHWAreas,

                        prStart = v1 * 100,
                        prEnd = v2 * 100,
                        VRes = ScanInfo.VRes,
                        SaveAmplitudePicture = m_scanImg,
                        areas = areas
                    };

                    StreamingReceive(p, _Helper, true);
                    if (m_Cancel)
                        return false;
                }
                finally
                {
                    // The callback is removed even when streaming throws, so a later stream cannot
                    // start a stale sector.
                    melvania.sc.HWCore.CommunicationModuleHelper.OnIsoStartCall = null;
                    PrintLVDS(mf);
                }
            }
            finally
            {
                // Runs on every exit, including cancel and errors, so the position check and
                // completion wait always happen.
                OnAfterScanSection(idx, iarea);
            }

            RaiseEventScanSectionCompleted(new ScanPhaseEventArgs(ScanPhaseEvent.Work, "Work section completed: " + idx));

            Gen.Env.WriteLine("End pass {0} area {1}", idx, iarea);

            return (!m_Cancel);
        }

        /// <summary>
        /// Returns the segment's start and end as fractions of the summed lengths of all segments.
        /// Example: lengths 90, 90 and 20 (total 200) give v1 0.45 and v2 0.9 for idx 1. A total of
        /// zero gives 0 and 1.
        /// </summary>
        private void GetAreaPart(int idx, out double v1, out double v2)
        {
            int nr = m_PanAngles.Length;
            double pfrom = 0;
            v1 = 0;
            v2 = 1;
            for (int i = 0; i < nr; i++)
			{
                if (i == idx)
                    v1 = pfrom;

                double d = m_PanAngles[i][1] - m_PanAngles[i][0];
                if (d < 0)
                    d += 360;
                pfrom += d;

                if (i == idx)
                    v2 = pfrom;
			}
            if (pfrom == 0)
            {
                v2 = 1; return;
            }

            v1 /= pfrom;
            v2 /= pfrom;
            return;
        }

        /// <summary>
        /// HSpeed is pan rotations per second, so time = degrees / (HSpeed × 360). For example, 90
        /// degrees at 0.05 rps gives 5 s. Length is degrees times bytes per degree, rounded up to a
        /// multiple of 1024. The acceleration correction is skipped when NeedCorrection is false or
        /// the modules or pan axis are not the expected types.
        /// </summary>
        private void GetDataVolume(double lseg, out double _time, out  long _len)
        {
            double rateBpd = m_scanData.RawStreamSizePerDeg;
            double speedHz = m_scanData.HSpeed;
            _time = lseg / (speedHz * 360.0);
            _len = (long)(lseg * rateBpd);
            _len = RoundUp(_len);

            if (!NeedCorrection)
                return;

            DeflectionModuleManager dmm = modules as DeflectionModuleManager;
            if (dmm == null)
                return;

            IDeflectionSpherical defherical = dmm.DeflectionSystem() as IDeflectionSpherical;
            if (defherical == null)
                return;

            FBTmlPanBase panaxis = defherical.PanAxis as FBTmlPanBase;
            if (panaxis == null)
                return;

            double accelHz = panaxis.AccelerationRps;
            double corrT = panaxis.TimeCorr;

            Gen.Env.WriteLine("Pan: speed={0:g6} rps ({1:g6} degrees/s), acceleration={2:g6} rps/s2 ({3:g6} degrees/s2), rate={4:f0} bps", speedHz,
                         speedHz * 360.0, accelHz, 360.0 * accelHz, rateBpd);

            // Time to reach speed at constant acceleration plus the axis's TimeCorr; for example,
            // 0.05 rps at 0.1 rps/s gives 0.5 s plus TimeCorr. Negative totals are clamped to zero
            // before both time and length are extended.
            double corrTime = speedHz / accelHz + corrT;
            if (corrTime < 0)
                corrTime = 0;

            _time += corrTime;
            _len += RoundUp((long)(corrTime * m_scanData.BytesPerSec));
        }

        /// <summary>
        /// Rounds up to the next multiple of 1024: 1 gives 1024, 1024 stays 1024, 1025 gives 2048,
        /// and 0 stays 0.
        /// </summary>
        private long RoundUp(long x)
        { return ((x - 1) | 0x3ff) + 1; }

        /// <summary>
        /// Sums the expected length of every pan segment, including the correction, for one pass;
        /// idx is not read.
        /// </summary>
        public override long GetDataLength(int idx)
        {
            long len = 0;
            foreach (double[] pa in m_PanAngles)
            {
                double t;
                long l;
                // Uses the wrapped difference, so a segment through zero gives a positive length
                // here, like the wrapped length in ScanSection.
                GetDataVolume(MyMath.Fraction(pa[1] - pa[0], 360), out t, out l);
                len += l;
            }

            Gen.Env.WriteLine("Total length={0}", len);

            return len;
        }
        #endregion

        /// <summary>
        /// Uses the non-waiting shutter Close, then stops the mirror and reports to laser safety
        /// when that block is present and enabled.
        /// </summary>
        protected override void StopMotors()
        {
            modules.GetLaserShutter().Close();

            IDeflectionSpherical defherical = (IDeflectionSpherical)(((DeflectionModuleManager)modules).DeflectionSystem());
            defherical.MirrorAxis.Stop();
            FBLaserSafety bx62 = modules.GetLaserSafety() as FBLaserSafety;
            if (bx62 != null && bx62.FBHardwarePresent && bx62.FBlockEnabled)
            {
                if (!bx62.OnAfterShutterClose())
                    Gen.Env.WriteLine("BX62 Mismatch, exit application");
            }

        }

        /// <summary>
        /// The shutter is closed with a wait before laser safety is told; that call's result is not
        /// checked here.
        /// </summary>
        protected override void EndScan()
        {
            ChkMirrorIndexErrors();

            FBLaserSafety bx62 = modules.GetLaserSafety() as FBLaserSafety;
            bool bx62Present = bx62 != null && bx62.FBHardwarePresent && bx62.FBlockEnabled;

            IDeflectionSpherical defherical = (IDeflectionSpherical)(((DeflectionModuleManager)modules).DeflectionSystem());

            modules.GetLaserShutter().CloseWait();
            if (bx62Present)
                bx62.OnAfterShutterClose();

            if (StopMirrorAfterScan)
            {
                defherical.MirrorAxis.Stop();
                defherical.MirrorAxis.PowerDown();
            }

            // m_start_pos is a controller position, so UserBase is subtracted to turn it into the
            // user frame that MovePanTo takes.
            if (ReturnToOrig)
                defherical.MovePanTo(m_start_pos - UserBase());

            defherical.PanAxis.PowerDown();
            Gen.Env.WriteLine("EndScan: Arrived to {0:F3} degrees", defherical.PanAxis.GetControllerPosition());

            if (bx62 != null && bx62.FBHardwarePresent && bx62.FBlockEnabled)
            {
                if (!bx62.OnAfterScan2())
                    Gen.Env.WriteLine("BX62 Mismatch, exit application");
            }
        }

        /// <summary>
        /// Compares the pan's user-frame position with the segment end, with the wrap handled by
        /// RFraction.
        /// </summary>
        public override void OnAfterScanSection(int idx, int iarea)
        {
            DeflectionModuleManager dmm = modules as DeflectionModuleManager;
            if (dmm == null)
                return;

            IDeflectionSpherical defherical = dmm.DeflectionSystem() as IDeflectionSpherical;
            if (defherical == null)
                return;

            double curr_angle = defherical.PanAxis.GetControllerPosition();
            double user_angle = curr_angle - defherical.PanAxis.UserZeroPosition;
            if (user_angle < 0)
                user_angle += 360;

            double ang = m_PanAngles[iarea][1];
            double ang_diff = Math.Abs(MyMath.RFraction(user_angle - ang, 360));
            // More than one degree off, outside emulation, is logged and thrown.
            if (ang_diff > 1 && !melvania.lib.HWEnv.HWDebugging.EmulationMode)
            {
                string s = string.Format("Bad pan position accuracy {0:F3} degrees for Pass: {1} Segment: {2},\r\n\t expected angle {3:F3} actual angle {4:F3}",
                    ang_diff, idx, iarea, ang, user_angle);
                melvania.lib.Gen.LogWin.Default.LogEx.WriteLine(s);
                throw new ApplicationException(s);
            }

            Gen.Env.WriteLine("End Segment {0} pass {1} at position {2:F3} degrees user position {3:F3} expected position {4:F3}",
                iarea, idx, curr_angle, user_angle, ang);

            FBTmlPanBase pan = defherical.PanAxis as FBTmlPanBase;

            if (melvania.lib.HWEnv.HWDebugging.EmulationMode)
                return;

            // Polls up to five times, 100 ms apart. A true result from pan.Sleep ends the wait at
            // once, and a pan still moving afterwards is only logged.
            if (pan != null && pan.CompletePass)
            {
                Gen.Env.WriteLine("Waiting for movement completion. Acceleration: {0} RPS/S", pan.Acceleration * pan.MaxSpeed);
                bool moving = false;
                for (int i = 0; i < 5; i++)
                {
                    moving = pan.InMovement();
                    Gen.Env.WriteLine("Check movement completion: [{0}] at {1:F3}, speed {2:F3}",
                        moving ? "+" : "-", pan.GetControllerPosition(), pan.GetActualSpeed());
                    if (!moving)
                        break;

                    if (pan.Sleep(100))
                        return;
                }

                if (moving)
                    Gen.Env.WriteLine("*** Movement completion timeout!");
            }
        }
        #region Scan
        /// <summary>
        /// Returns false on any exception or cancel. Shutdown in the finally block always runs;
        /// OnEndScan runs only when not cancelled.
        /// </summary>
        public override bool Run(ScanLib.CalibrSect cse)
        {
            TextWriter log = melvania.lib.Gen.LogWin.Default.Log;

            DateTime t0 = DateTime.Now;
            DateTime t_safety = t0;
            try
            {
                // Captured before anything moves, so EndScan can return the pan there.
                m_start_pos = Position();

                m_Cancel = false;
                m_tread = Thread.CurrentThread;
                GenerateAngleAreas();

                RaiseEventOnStartScan();
                ChkMirrorIndexErrors();

                t_safety = DateTime.Now;
                string fname;
                // n_par is the number of passes; each pass runs every pan segment.
                int n_par = ExtractConfigurationInformation(out fname);
                StartMotorsWithTemperatureCheck();
                t0 = DateTime.Now;

                int n_par1 = m_PanAngles.Length;


                LogScanAreas();
                for (int nscan = 0; nscan < n_par; nscan++)
                {
                    DateTime t_prep = DateTime.Now;
                    Preposition();

                    log.WriteLine("Preposition {0:F3} sec", melvania.sc.MelraVex.ScanStarterBase.ElapsedSeconds(t_prep));

                    OpManager.SetPassIdx(nscan);

                    t_prep = DateTime.Now;
                    melvania.lib.HWEnv.TimeStamp st = OpManager.PrepareForScanStart();
                    log.WriteLine("PrepareForScanStart {0:F3} sec", melvania.sc.MelraVex.ScanStarterBase.ElapsedSeconds(t_prep));
                    StreamScanHelper helper = OpManager.Helper;

                    Gen.Env.WriteLine("Start pass {0} expected time {1}", nscan + 1, ScanInfo.Time0);
                    // RunLoop returns true on cancel or failed calibration, which ends the
                    // remaining passes.
                    m_Cancel = RunLoop(cse, nscan, st, n_par1, helper);
                    if (m_Cancel) break;
                }

                FBLaserSafety bx62 = modules.GetLaserSafety() as FBLaserSafety;
                bool bx62Present = bx62 != null && bx62.FBHardwarePresent && bx62.FBlockEnabled;
                if (bx62Present && !bx62.OnAfterScan())
                {
                    Gen.Env.WriteLine("BX62 Mismatch");
                }
            }
            catch (Exception ex)
            {
                Gen.Env.WriteLine("Error: " + ex.Message + "\n" + ex.StackTrace);
                Gen.LogWin.Default.LogEx.WriteLine("Error: " + ex.Message);
                Gen.LogWin.Default.LogEx.Flush();
                return false;
            }
            finally
            {
                // An EndScan failure is only logged, so LogPostScanData and the thread reset still
                // run.
                DateTime t9 = DateTime.Now;
                SavePostScanData();
                try { EndScan(); }
                catch (Exception ex) { Gen.Env.WriteLine("Error in EndScan: {0}", ex); }

                LogPostScanData(t0, t_safety, t9);

                if (!m_Cancel)
                    OnEndScan();
                m_tread = null;
            }

            return (!m_Cancel);
        }

        /// <summary>
        /// Calibration runs before the segments, after each segment, or after the last, as cse
        /// selects. A failed calibration is reported as a cancel.
        /// </summary>
        private bool RunLoop(ScanLib.CalibrSect cse, int idx, melvania.lib.HWEnv.TimeStamp st, int n_par, StreamScanHelper _Helper)
        {
            if (CalSecH.Before(cse))
                if (!DoCalibration(idx, cse, true, st)) return true;

            for (int i = 0; i < n_par; i++)
            {
                ScanSection(idx, i, _Helper);
                if (m_Cancel) return true;

                if (CalSecH.All(cse) || ((i == n_par - 1) && CalSecH.After(cse)))
                    if (!DoCalibration(idx, cse, false, st)) return true;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// DPanMargin and DPanMinGap are scaled by pan degrees per second, and the margin is capped
        /// at 0.5 degree. For example, HSpeed 0.05 gives 18 deg/s, so DPanMargin 0.01 gives 0.18.
        /// </summary>
        protected override void GenerateAngleAreas()
        {
            double degs_sec = m_scanData.HSpeed * 360;
            double mrg = Math.Min(m_scanData.Extra.DPanMargin * degs_sec, 0.5);
            norlania.lib.math.SphericalAreas areas = m_scanData.Areas;
            m_PanAngles = areas.GetPanSegments(mrg, m_scanData.Extra.DPanMinGap * degs_sec).ToArray();
        }
        /// <summary>
        /// The sector must not be negative, and each area's horizontal start and end must be
        /// ordered and lie within [start, start + sector] with 0.001 tolerance. The first failure
        /// is logged and returns false.
        /// </summary>
        public bool CheckAreaAngles_Degs()
        {
            ISphericalInfoProvider si = scaninfo;
            double S = si.StartAngle;
            double E = si.Sector + S;
            if (S > E)
            {
                Gen.LogWin.Default.LogEx.WriteLine("Wrong area: ScanStart={0:F4}, ScanEnd={1:F4}",
                  S, E);
                return false;
            }
            double eps = 0.001;
            int S1 = m_areas.GetLength(0);
            for (int i = 0; i < S1; i++)
            {
                double ss = m_areas[i][0];
                double se = m_areas[i][1];
                if (ss < S - eps || ss > se || se > E + eps)
                {
                    Gen.LogWin.Default.LogEx.WriteLine("Wrong area: ScanStart={0:F4}, ScanEnd={1:F4}, ArStart={2:F4}, ArEnd={3:F4}",
                       S, E, ss, se);
                    return false;
                }
            }
            return true;
        }
        private void LogScanAreas()
        {
            // The result is not used; a failed check only adds a log line.
            CheckAreaAngles_Degs();
            
            // Each area row holds at least four values: horizontal start and end, then vertical
            // start and end.
            int nr = m_areas.GetLength(0);
            TextWriter twa = Gen.LogWin.Default.LogEx;
            twa.WriteLine("===== Scanning {0} areas ========", nr);

            for (int i = 0; i < nr; i++)
            {
                double startAngle = m_areas[i][0];
                double endAngle = m_areas[i][1];
                twa.WriteLine("Hor. Area {0}: Start={1:F3}, End={2:F3}", i, startAngle, endAngle);
                startAngle = m_areas[i][2];
                endAngle = m_areas[i][3];
                twa.WriteLine("Ver. Area {0}: Start={1:F3}, End={2:F3}", i, startAngle, endAngle);
            }

            int nr1 = m_PanAngles.Length;
            twa.WriteLine("Scanning areas in {0} azimuth segments", nr1);
            for (int i = 0; i < nr1; i++)
            {
                twa.WriteLine("Azimuth Segment {0}: Start={1:F3}, End={2:F3}", i, m_PanAngles[i][0], m_PanAngles[i][1]);
            }

        }


        protected void OnStartIso()
        {
            melvania.lib.HWEnv.TimeStamp t = StartAzimuthSector(m_idx, m_iarea);
            t.Wait();
        }

        /// <summary>
        /// Sets the pan and mirror speeds, then sweeps from where the pan actually is to the
        /// segment end. Example: segment end 100 and user angle 9.5 give a sector of 90.5, while
        /// user angle 350 and end 10 give 20. A start more than one degree from the segment start
        /// only produces a warning.
        /// </summary>
        protected melvania.lib.HWEnv.TimeStamp StartAzimuthSector(int idx, int iarea)
        {
            IDeflectionSpherical defherical = (IDeflectionSpherical)(((DeflectionModuleManager)modules).DeflectionSystem());
            ISphericalInfoProvider inf = ScanInfo;
            double start_angle = defherical.PanAxis.GetControllerPosition();

            Gen.Env.WriteLine("Start pass {1} from position {0:F3} degrees, segment {2}", start_angle, idx, iarea);

            double pan_mot_spd = inf.PanSpeed;
            defherical.PanAxis.SetRotationsPerSec(pan_mot_spd);

            double mirr_mot_spd = inf.MirrorSpeed;
            defherical.MirrorAxis.SpeedUp(mirr_mot_spd);

            TextWriter twa = Gen.LogWin.Default.LogEx;

            // Folds the controller angle into [0, 360) for the usual range: 365 gives 5, -5 gives
            // 355, and 190 stays 190.
            if (start_angle > 185)
                start_angle -= 360;
            if (start_angle < 0)
                start_angle += 360;
            double usr_angle = start_angle - defherical.PanAxis.UserZeroPosition;
            if (usr_angle < 0) usr_angle += 360;

            double sdiff = Math.Abs(usr_angle - m_PanAngles[iarea][0]);
            if (sdiff > 180)
                sdiff = Math.Abs(360 - sdiff);
            double sector = m_PanAngles[iarea][1] - usr_angle;
            if (sector < 0)
                sector += 360;

            if (sdiff > 1)
                twa.WriteLine("Warning: bad pan position accuracy before section start {0:F3} degrees", sdiff);

            twa.WriteLine("Scanning pass {0} segment {3} from {1:F3} degrees sector length {2:F3} degrees", idx, start_angle, sector, iarea);
            twa.WriteLine(cstrLogFmt, idx, mirr_mot_spd, pan_mot_spd * 60, m_PanAngles[iarea][1] - m_PanAngles[iarea][0]);
            twa.Flush();
            defherical.StartAzimuthSector(ScanInfo, sector);

            return melvania.lib.HWEnv.TimeStamp.Zero;
        }

        /// <summary>
        /// m_PanAngles holds user-frame degrees, which MovePanTo takes directly.
        /// </summary>
        protected void Preposition(int iarea)
        {
            IDeflectionSpherical defherical = (IDeflectionSpherical)(((DeflectionModuleManager)modules).DeflectionSystem());
            double dPanTo = m_PanAngles[iarea][0];
            defherical.MovePanTo(dPanTo);
            melvania.lib.Gen.Env.WriteLine("Scan prepositioned to {0} degrees", defherical.PanAxis.GetControllerPosition());
        }

        /// <summary>
        /// Statistics come from the last segment stored by OnBeforeScanSection, when there is one.
        /// </summary>
        public override void AbortScan()
        {
            base.AbortScan();
            if (m_ch != null)
                m_ch.PrintStatistics(Gen.Env.log);
            ((DeflectionModuleManager) modules).DeflectionSystem().AbortScan(scaninfo);
        }

        protected void StopPassA()
        {
            StopStreaming();
        }

        /// <summary>
        /// Called from InitPanCallback so the stop counter and message flag start fresh for each
        /// segment.
        /// </summary>
        protected void ResetCheckPanAngle()
        {
            m_bc = false;
            m_cntr = 0;
            m_prv = -1;
            m_anglesChecked = false;
        }
    }

}
