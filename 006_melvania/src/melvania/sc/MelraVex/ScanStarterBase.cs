/*
 * Drives a multi-pass scan on the calling thread: Run reads the pass count from the current
 * configuration, starts the motors with a temperature check, then for each pass prepares the
 * operation mode, records optional calibration sections before and after, and records the work
 * section through ScanPass. Each section goes through StreamingReceive, which builds a chain
 * segment, sets an angular mask on the helper and runs the chain synchronously. m_Cancel and
 * m_tread are shared between the scanning thread and callers of AbortScan and StopStreaming, and
 * m_ch holds the current segment so a stop can reach it. Subclasses supply hardware actions
 * through the empty virtual hooks. ScanWriter and ScanInfo must be set before Run, since the
 * start, section and post-scan steps use them.
 */
using System;
using System.Text;
using norlania.lib.math;
using norlania.lib.math.geom;
using System.Collections;
using melvania.sc.HWCore;
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using System.Management;
using System.Threading;
using System.IO;
using melvania.sc.ScanStreaming;
using melvania.sc.ScanLib;

namespace melvania.sc.MelraVex
{
    public class ScanStarterBase : IScanRun, IUpdater
    {
        /// <summary>
        /// Raised through RaiseEventScanSectionCompleted for the start, calibration, work, end and
        /// abort phases.
        /// </summary>
        public event ScanListener ScanSectionCompleted;
        /// <summary>
        /// Handed to progress filters by SetProgressHandler.
        /// </summary>
        public IncrementEventHandler ScanProgress;

        public ScanWriterN ScanWriter;

        /// <summary>
        /// Length of each calibration section, copied into sparm.len by ScanCalibration.
        /// </summary>
        protected long calibLen = 512000;
        protected int cRawSectionSize = 10245760;  
        protected double m_ratio = 1;

        public int RawSectionSize
        {
            get { return cRawSectionSize; }
        }    

        protected bool m_compressed = true;
        protected IOperationModeManager OpManager;
        protected ModuleManager modules;
        protected ISphericalInfoProvider scaninfo;
        /// <summary>
        /// Passed as sparm.time for calibration sections.
        /// </summary>
        protected long calibTime = 15 * 1000 * 1000;
        protected bool m_Cancel;
        protected ChainSegment m_ch= null;
        /// <summary>
        /// Only reported through CrititalTemperature; overheat decisions go through
        /// OverheatInfo.CheckAndNotify.
        /// </summary>
        protected double critical = 70;
        protected long dataLen;
        ScanListener hh;
        protected string m_LogFileName;
        protected ArrayList errList;
        public bool UseHWAreas;
        public bool UseFastScan;
        public ScanPreviewImage m_scanImg = null;
        protected OverheatInfo overheat;
        protected SphericalScanData m_scanData;
        protected double[][] m_areas;

        /// <summary>
        /// Pass index stored by ScanPass so OnStartIsoBase, which takes no arguments, knows which
        /// pass to start.
        /// </summary>
        protected int m_idx;
        protected int m_iarea;
        protected bool overh = false;

        /// <summary>
        /// Set at the start of Run and cleared in its finally; InRun, MyThread and AbortScan's wait
        /// loop depend on it.
        /// </summary>
        protected Thread m_tread;
        public SphericalScanData ScanData
        {
            set
            {
                this.m_scanData = value;
                // Setting ScanData also caches the area rectangles, which are saved before the
                // motors start and passed as sparm.areas for each work section.
                m_areas = value.Areas.GetRectangles();
            }
            get
            {
                return m_scanData;
            }
        }


        public ScanStarterBase(ModuleManager _modules, IOperationModeManager _opManager)
        {
            OpManager = _opManager;
            modules = _modules;
            errList = new ArrayList();
        }


        public double CrititalTemperature
        {
            get
            {
                return this.critical;
            }
        }

        public bool OverheatDetected
        {
            get
            {
                return overh;
            }
        }

        public bool InRun
        {
            get
            {
                return m_tread != null;
            }
        }
        public Thread MyThread
        {
            get
            {
                return m_tread;
            }
        }

        public bool Aborted
        {
            get
            {
                return m_Cancel;
            }
        }

        public void StopStreaming()
        {
            // Without a segment there is nothing to stop yet; a pending m_Cancel is acted on later
            // by OnBeforeScanSection once a segment exists.
            if (m_ch == null)
                return;

            // Stop and fast chains are stopped through their head filter; any other head is
            // stopped through the segment's StopEvent.
            if (m_ch.HeadChain is ScanStopChain)
            {
                ScanStopChain stopper = (m_ch.HeadChain as ScanStopChain);
                stopper.StopFilter.SetStopRequest();
            }
            else if (m_ch.HeadChain is FastScanChainSegment)
            {
                FastScanChainSegment chC = (m_ch.HeadChain as FastScanChainSegment);
                chC.FastScanFilter.SetStopRequest();
            }
            else
                m_ch.StopEvent.Set();

        }

        public long DataLength
        {
            get
            {
                return dataLen;
            }
            set
            {
                dataLen = value;
            }
        }

        public long CalibLength
        {
            get
            {
                return calibLen;
            }
            set
            {
                calibLen = value;
            }
        }

        public ISphericalInfoProvider ScanInfo
        {
            get
            {
                return scaninfo;
            }
            set
            {
                scaninfo = value;
            }
        }

        public OverheatInfo Overheat
        {
            get
            {
                return overheat;
            }
            set
            {
                overheat = value;
            }
        }

        public double Ratio
        {
            get
            {
                return m_ratio;
            }
            set
            {
                m_ratio = value;
            }
        }


        public bool Compressed
        {
            get
            {
                return m_compressed;
            }
            set
            {
                m_compressed = value;
            }
        }


        public string LogFileName
        {
            get
            {
                return m_LogFileName;
            }
            set
            {
                m_LogFileName = value;
            }
        }

        public virtual bool Run(CalibrSect cse)
        {
            TextWriter log = LogWin.Default.Log;
            DateTime ssec = DateTime.Now;
            DateTime bscansec = DateTime.Now;
            try
            {
                // Cleared here so an instance that was aborted before can run again.
                m_Cancel = false;
                // Recording the thread lets AbortScan tell whether it is called from inside the
                // scan and otherwise wait for this thread.
                m_tread = Thread.CurrentThread;

                GenerateAngleAreas();
                RaiseEventOnStartScan();
                bscansec = DateTime.Now;

                string sn;
                // With zero passes the loop is skipped and only the start and post-scan steps run.
                int num = this.ExtractConfigurationInformation(out sn);
                this.StartMotorsWithTemperatureCheck();
                ssec = DateTime.Now;

                for (int ipass = 0; ipass < num; ipass++)
                {
                    DateTime startTime = DateTime.Now;
                    // ScanPass calls Preposition again at its own start, so each pass calls it
                    // twice.
                    this.Preposition();
                    log.WriteLine("Preposition {0:F3} sec", ElapsedSeconds(startTime));
                    OpManager.SetPassIdx(ipass);

                    startTime = DateTime.Now;
                    // st is later handed to DoCalibration, where CloseShutter combines it with the
                    // shutter close timestamp and waits on it.
                    TimeStamp st = OpManager.PrepareForScanStart();
                    log.WriteLine("PrepareForScanStart {0:F3} sec", ElapsedSeconds(startTime));

                    StreamScanHelper helper = OpManager.Helper;

                    // CalSecH decides from cse whether a calibration section is recorded before
                    // and/or after the work section; a failed calibration marks the scan
                    // cancelled.
                    if (CalSecH.Before(cse))
                    {
                        if (!DoCalibration(ipass, cse, true, st))
                        {
                            m_Cancel = true;
                            break;
                        }
                    }

                    // The returned bool is not used; the loop checks m_Cancel instead, which
                    // AbortScan may set from another thread.
                    ScanPass(ipass, helper);

                    if (m_Cancel)
                        break;

                    if (CalSecH.After(cse))
                    {
                        if (!DoCalibration(ipass, cse, false, st))
                        {
                            m_Cancel = true;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.WriteLine("Error: " + ex.Message + "\n" + ex.StackTrace);
                log.Flush();
                // The finally block still runs, so after an exception the file is still saved and
                // closed and, unless m_Cancel was set, EndScan is still raised although Run
                // returns false.
                return false;
            }
            finally
            {
                DateTime afterscansec = DateTime.Now;
                // Post-scan data is written and the writer closed before the EndScan hook runs.
                this.SavePostScanData();
                this.EndScan();
                // Arguments map to LogPostScanData's (bscansec, start, ascansec): ssec (motors
                // started), bscansec (start event raised) and afterscansec (scan finished).
                LogPostScanData(ssec, bscansec, afterscansec);
                if (!m_Cancel)
                    OnEndScan();
                // Clearing the thread makes InRun false and releases AbortScan's wait loop.
                this.m_tread = null;
            }
            return m_Cancel ? false : true;
        }

        protected virtual void GenerateAngleAreas()
        {
            // Do Nothing here
        }


        protected int ExtractConfigurationInformation(out string sn)
        {
            // Reads the configuration from the OperationModeManager singleton rather than the
            // OpManager field.
            IScanConfiguration cse = melvania.sc.MelraVex.OperationModeManager.Instance.GetCurrentCfg();
            IFState[] pst = cse.GetPasses();
            sn = cse.GetName();
            int num = pst.Length;
            return num;
        }


        /// <summary>
        /// Example with Run's arguments: start event at 0 s, motors running at 2 s, scan finished
        /// at 60 s, finish at 63 s gives Before 2, Scan 58, After 3 and All 63 seconds.
        /// </summary>
        static protected void LogPostScanData(DateTime bscansec, DateTime start, DateTime ascansec)
        {
            TextWriter writer = LogWin.Default.Log;

            DateTime finish = DateTime.Now;

            TimeSpan ts = bscansec.Subtract(start);

            writer.WriteLine("Before scan {0} sec", ts.TotalSeconds);

            ts = ascansec.Subtract(bscansec);

            writer.WriteLine("Scan {0} sec", ts.TotalSeconds);

            ts = finish.Subtract(ascansec);
            writer.WriteLine("After scan {0} sec", ts.TotalSeconds);

            ts = finish.Subtract(start);
            writer.WriteLine("All scan {0} sec", ts.TotalSeconds);
        }

        protected void SavePostScanData()
        {
            try
            {
                // If the record file is already closed, the thermometer readings, versions and log
                // text are not written.
                if (this.ScanWriter.recfile.Closed())
                {
                    HWEnv.WriteErrorLine("Cannot Save Scan Data - Scan file is closed");
                    return;
                }

                FBADCChainBuilder fb = Scan.Modules.GetADC() as FBADCChainBuilder;
                // The microcode version is logged only when the ADC block's parent is an
                // LVDSModule.
                if (fb != null && fb.parent is LVDSModule)
                {
                    LVDSModule lv = fb.parent as LVDSModule;
                    HWEnv.WriteLine(String.Format(" ADC board XILINX microcode version detected: v{0:D3}_{1:D3}\r", lv.MicroCodeVERh(), lv.MicroCodeVERl()));
                }

                double[] th = this.modules.m_TSManager.GetThermo();
                SaveEmbVer();
                // T_AFTER pairs with the T_BEFORE readings written before the passes.
                ScanWriter.NoteThermo("T_AFTER", th);

                if (m_LogFileName != null)
                    ScanWriter.SaveLogFileText(m_LogFileName);

                ScanWriter.Close();
            }
            catch
            {
                // Every failure here is swallowed with one log line, and the writer is then not
                // closed by this method.
                LogWin.Default.LogEx.WriteLine("Failed to write PostScandata");
            }
        }

        protected void StartMotorsWithTemperatureCheck()
        {
            // Motors start before the parameters, areas and starting temperatures are written to
            // the scan file.
            this.StartMotors();

            ScanWriter.SaveParameters();

            if (m_areas != null)
                ScanWriter.SaveAreas(m_areas);

            double[] th = this.modules.m_TSManager.GetThermo();
            this.ScanWriter.NoteThermo("T_BEFORE", th);
            // When the overheat check reports a problem, the motors are stopped and the overheat
            // signalled; Run itself does not read this outcome.
            if (this.overheat != null && this.overheat.CheckAndNotify(th))
            {
                this.StopMotors();
                this.overheat.Signal();
            }
        }

        public void SaveEmbVer()
        {
            FBCommunicationModule cm = this.modules.GetCommunicationModule();
            cm.SaveVersions(this.ScanWriter.recfile);
        }

        protected virtual void RaiseEventOnStartScan()
        {
            RaiseEventScanSectionCompleted(new ScanPhaseEventArgs
                (ScanPhaseEvent.StartScan, "Scan started"));
        }

        protected virtual void OnEndScan()
        {
            RaiseEventScanSectionCompleted(new ScanPhaseEventArgs
                (ScanPhaseEvent.EndScan, "Scan finished"));
        }

        protected virtual void EndScan()
        {
        }

        public virtual void AbortScan()
        {
            try
            {
                m_Cancel = true;
                // Called from the scan thread, only the flag is set: stopping and joining would
                // wait on the current thread, so Run sees m_Cancel at its next check.
                if (Thread.CurrentThread == MyThread)
                    return;

                StopStreaming();
                while (MyThread != null && MyThread.IsAlive)
                {
                    // Joining the current thread with a timeout blocks for 200 ms, so this polls
                    // until Run clears m_tread or the scan thread ends.
                    Thread.CurrentThread.Join(200);
                }

                try
                {
                    
                    // The laser safety module is preferred; without one the laser shutter is
                    // closed directly.
                    if (modules.GetLaserSafety() != null)
                        modules.GetLaserSafety().OnAbortScan(); // Monitor shut
                    else
                        modules.GetLaserShutter().Close(); // just close
                }
                catch (Exception ex)
                {
                    LogWin.TraceError(ex);
                }
                
                RaiseEventScanSectionCompleted(new ScanPhaseEventArgs
                    (ScanPhaseEvent.FailScan, "Scan aborted"));
                LogWin.Default.LogEx.WriteLine("***Scan aborted***");
            }
            catch
            {
            }
        }

        public void FileClose()
        {
            try
            {
                if (this.ScanWriter != null && this.ScanWriter.recfile != null)
                    this.ScanWriter.Close();
            }
            catch (Exception ex)
            {
                LogWin.TraceError(ex);
            }
        }

        public string ErrListString
        {
            get
            {
                // Returns null rather than an empty string when no errors were collected.
                if (errList.Count == 0)
                    return null;

                StringBuilder sb = new StringBuilder(1024 * 4);
                bool first = true;
                foreach (string s in errList)
                {
                    // Entries are joined with a newline and no trailing one, so errors "a" and "b"
                    // give "a\nb".
                    if (!first) sb.Append("\n");
                    sb.Append(s); first = false;
                }
                return sb.ToString();
            }
        }

        public IOperationModeManager OperationModeManager
        {
            get
            {
                return this.OpManager;
            }
        }

        #region IRunQx
        public void SetProgressHandler(IProgressUpdateFilter f)
        {
            f.Progress = ScanProgress;
        }
        #endregion
        protected virtual void StopPass()
        {
        }
        protected virtual void EndPass()
        {
        }
        protected virtual void Preposition()
        {
        }

        protected virtual TimeStamp StartMotors()
        {
            return TimeStamp.Zero;
        }

        protected virtual TimeStamp StartPass(int idx)
        {
            return TimeStamp.Zero;

        }
        protected virtual void StopMotors()
        {
        }

        /// <summary>
        /// Uses ScanInfo, so ScanInfo must be set before a pass starts.
        /// </summary>
        public virtual long GetDataLength(int idx)
        {
            return ScanInfo.DataLength;
        }

        public virtual void OnAfterScanSection(int idx, int iarea)
        {
        }

        public virtual void OnBeforeScanSection(ChainSegment _ch)
        {
            // Storing the segment lets StopStreaming reach it; if an abort arrived before the
            // segment existed, it is stopped at once.
            this.m_ch = _ch;
            if (m_Cancel)
                StopStreaming();
        }

        public virtual CheckPanAngleCallback InitPanCallback()
        {
            return null;
        }



        protected void RaiseEventScanSectionCompleted(ScanPhaseEventArgs sa)
        {
            {
                if (ScanSectionCompleted != null)
                    ScanSectionCompleted(sa);
            }
        }

        public static void PrintLVDSStat(IMCBspModule _cm)
        {
            if (_cm != null)
            {
                int[] stat = _cm.Get_LVDSstatistics();
                string lvm = "LVDSstatistics: errcnt={0}, msgcnt={1}";
                // stat[0] is the error count and stat[1] the message count; a nonzero error count
                // is written to the error output and also to normal output with a warning prefix.
                if (stat[0] > 0)
                {
					HWEnv.WriteErrorLine(" ---HW_WARNING--- " + lvm, (stat[0]), (stat[1]));
                    lvm = " ---HW_WARNING--- " + lvm;
                    HWEnv.WriteLine(lvm, (stat[0]), (stat[1]));
                }
                else
                    HWEnv.WriteLine(lvm, (stat[0]), (stat[1]));
            }
        }

        public virtual void PrintLVDS(IMCBspModule _cm)
        {
            PrintLVDSStat(_cm);
        }

        protected virtual void OnStartIsoBase()
        {
            // Registered by ScanPass as OnIsoStartCall, so the communication layer can start pass
            // m_idx and this waits until its start timestamp is reached.
            TimeStamp st = StartPass(m_idx);
            st.Wait();
        }


        protected virtual void ScanCalibration(bool f, int idx)
        {
            TextWriter txtout2 = LogWin.Default.LogEx;
            TextWriter log = LogWin.Default.Log;
            
            // The calibration record type depends on the pass index and whether the section comes
            // before or after the work section.
            RecType rType = RecFile.CalibTypeMFC(idx, f);
            
            IMCBspModule lvdsm = null;
            lvdsm = Scan.Modules.GetCommunicationModule().m_digital;
            // Zeroing the LVDS statistics first makes PrintLVDS report only this section.
            if (lvdsm != null)
                lvdsm.Zero_LVDSstatisticsWork();
            
            txtout2.WriteLine("Scanning calibration section for pass {0} .", idx); 
            txtout2.Flush();
            DateTime cse = DateTime.Now;
            try
            {
                StreamScanHelper helper = OpManager.Helper;

                ScanRecordParams sparm = new ScanRecordParams();
                sparm.len = (ulong) this.CalibLength;
                sparm.time = this.calibTime;
                sparm.rFile = this.ScanWriter.recfile;
                sparm.rType = rType;
                sparm.CreateFastChain = UseFastScan;
                
                // bCall false skips OnBeforeScanSection, so m_ch is not pointed at the calibration
                // segment and no pan callback is set.
                StreamingReceive(sparm, helper, false);

                RaiseEventScanSectionCompleted(new ScanPhaseEventArgs
                    (ScanPhaseEvent.ZCalibration,
                    "Calibration section completed: " + idx));
            }
            catch
            {
                // The exception is only logged; DoCalibration still reports success unless
                // m_Cancel was set.
                txtout2.WriteLine("Calibration Section Exception pass {0}.",
                    idx); 
            }
            finally
            {
                PrintLVDS(lvdsm);
            }
            log.WriteLine("Calibr sect {0} sec", ElapsedSeconds(cse));
        }


        public virtual bool ScanPass(int idx, StreamScanHelper _Helper)
        {
            TextWriter log = LogWin.Default.Log;
            DateTime start = DateTime.Now;

            this.Preposition();
            log.WriteLine("Preposition {0:F3} sec", ElapsedSeconds(start));
            long len;
            
            IMCBspModule lvdsm = null;
            double time0 = 0;
            RecType wType;

            try
            {
                len = GetDataLength(idx);
                time0 = ScanInfo.Time0;

                // Shutters are opened here because DoCalibration closes one before a calibration
                // section.
                OpenShutters();

                Env.WriteLine("Start pass {0} expected time {1:F3}", idx, time0);

                log.WriteLine("Start pass time {0:F3} sec", ElapsedSeconds(start));

                wType = RecFile.WorkTypeMFC(idx);

                lvdsm = Scan.Modules.GetCommunicationModule().m_digital;
                if (lvdsm != null)
                    lvdsm.Zero_LVDSstatisticsWork();

                start = DateTime.Now;

                try
                {
                    m_idx = idx;
                    // Returning here still runs both finally blocks: the callback is cleared, LVDS
                    // statistics printed and OnAfterScanSection called, but no Work event is
                    // raised.
                    if (m_Cancel)
                        return false;

                    // Cleared in the finally below so no later chain can call back into this pass.
                    CommunicationModuleHelper.OnIsoStartCall = new OnIsoStart(OnStartIsoBase);

                    ScanRecordParams sparm = new ScanRecordParams();
                    sparm.len = (ulong)len;
                    // 10E6 is 1e7, so a Time0 of 1.5 gives 15,000,000, the same value as
                    // calibTime.
                    sparm.time = (long)(time0 * 10E6);

                    sparm.rFile = this.ScanWriter.recfile;
                    sparm.rType = wType;

                    sparm.areas = m_areas;
                    sparm.OnboardFilterAreas = this.UseHWAreas;
                    sparm.CreateFastChain = UseFastScan;
                    
                    // The amplitude preview image is attached only for fast scans.
                    if (this.UseFastScan)
                      sparm.SaveAmplitudePicture = m_scanImg;


                    StreamingReceive(sparm, _Helper, true);

                    if (m_Cancel)
                        return false;

                }

                finally
                {
                    CommunicationModuleHelper.OnIsoStartCall = null;
                    PrintLVDS(lvdsm);
                }

                log.WriteLine("Workr sect {0:F3} sec", ElapsedSeconds(start));
            }
            finally
            {
                // Runs even after an exception or early return, always with area index 0.
                OnAfterScanSection(idx, 0);
            }
            RaiseEventScanSectionCompleted(new ScanPhaseEventArgs
                (ScanPhaseEvent.Work,
                "Work section completed: " + idx));
            Env.WriteLine("End pass {0}", idx);
            return !m_Cancel;
        }

        protected static double ElapsedSeconds(DateTime startTime)
        {
            double el = DateTime.Now.Subtract(startTime).TotalSeconds;
            return el;
        }
        protected bool DoCalibration(int idx, CalibrSect cse, bool bStart, TimeStamp st)
        {
            CloseShutter(cse, st);
            RecType rType = RecFile.CalibTypeMFC(idx, bStart);
            if (m_Cancel)
                return false;

            ScanCalibration(bStart, idx);

            if (m_Cancel)
                return false;
            return true;
        }

        protected void CloseShutter(CalibrSect cse, TimeStamp st)
        {
            bool useLaser = CalSecH.LaserShutter(cse);
            bool useRec = (modules.GetReceiverShutter() != null);
            // The laser shutter is used when CalSecH asks for it or when no receiver shutter
            // exists; with a receiver shutter and no laser request, the receiver shutter is
            // closed.
            useLaser = useLaser || !useRec;
            string s = "";
            if (useRec)
                s = "Receiver";
            else
                s = "Laser";
            Env.WriteLine("Closing {0} shutter for calibration", s);
            Env.WriteLine("Using " + (useLaser ? "Laser" : "Receiver") + " Shutter for calibration section");

            TimeStamp t = (useLaser ? modules.GetLaserShutter().tsClose() : modules.GetReceiverShutter().tsClose());
            st.Max(t);
            st.Wait();
        }
        protected void OpenShutters()
        {
            // The laser shutter is used without a null check, while the receiver shutter is
            // optional.
            IShutter sh = modules.GetLaserShutter();
            TimeStamp ts;
            if (sh.IsClosed)
            {
                ts = sh.tsOpen();
                ts.Wait();
            }
            sh = modules.GetReceiverShutter();
            if (sh != null && sh.IsClosed)
            {
                ts = sh.tsOpen();
                ts.Wait();
            }
        }

        public void StreamingReceive(ScanRecordParams sparm,
            StreamScanHelper _Helper,
            bool bCall)
        {
            // Timing and temperature dumps before and after the run bracket the section in the
            // log.
            Cygnal.DumpAll();
            ModuleManager.Instance.m_TSManager.DumpAll(Env.log);
            ScanChainBuilderBase cbb = new ScanChainBuilderBase(modules.GetCommunicationModule());
            ChainSegment ch = cbb.BuildScanChain(sparm, this, _Helper);
            EncoderData encd = this.OperationModeManager.GetEncoderData();
            // A mask is built only when onboard area filtering is on and areas exist; otherwise
            // null is passed to the helper.
            byte[] mask = (!sparm.OnboardFilterAreas || sparm.areas == null) ? null : 
                EncoderData.GetAngularMask(encd, sparm.areas, 256, 128, 192);
            // encd is read for its mirror and pan encoders even when the mask is null.
            _Helper.SetAngularMask(mask, encd.EncMirror, encd.EncPan);
            if (bCall)
            {
                // The segment is registered before RunSync so an abort during streaming can stop
                // it.
                this.OnBeforeScanSection(ch);
                // Hardware flag on scanner - Check for Pan markers
                sparm.AngleCallback = InitPanCallback();
            }
            // In emulation mode the chain is built and the mask set, but nothing is streamed.
            if(!ModuleManager.Instance.EmulationMode)
                ch.RunSync();
            Cygnal.DumpAll();
            ModuleManager.Instance.m_TSManager.DumpAll(Env.log);
        }



    }
}
