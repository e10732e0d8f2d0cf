/*
 * Builds a streaming scan chain from a ScanRecordParams and, through StreamingReceive, runs it
 * synchronously with a do-nothing Updater as the IScanRun. BuildScanChain takes the ADC function
 * block from ModuleManager, has the operation modes produce a StreamScanHelper, then builds either
 * a fast-scan segment or a compress-and-save segment, chosen by CreateFastChain. Updater answers
 * every IScanRun and IUpdater member with fixed values, apart from the overheat and compression
 * fields it stores, and its only active part is handing its optional increment handler to progress
 * filters.
 */
using System;
using melvania.sc.HWCore;
using norlania.lib.math.geom;
using melvania.sc.ScanStreaming;
using melvania.sc.ScanLib;
using melvania.lib.Gen;
using melvania.lib.HWEnv;


namespace melvania.sc.MelraVex.SLSupport
{
    public class ScanUtil
    {
        public ScanUtil()
        {
        }
        public static void StreamingReceive(ScanRecordParams sparm)
        {
            // The parameterless Updater leaves inc null, so progress filters of this chain get a
            // null Progress handler.
            ChainSegment ch = BuildScanChain(sparm, new Updater());
            ch.RunSync();
        }

        public static ChainSegment BuildScanChain(ScanRecordParams sparm, IScanRun scanner)
        {
            ChainSegment ch = null;
            try
            {
                FBADCChainBuilder fb = ModuleManager.Instance.Fblocks[FBRole.ADC] as FBADCChainBuilder;

                IFilterBuilder fbd = fb;
                StreamScanHelper helper = null;              
                // Runs before either branch because both chain builders take the helper it
                // outputs.
                Scan.OpModes.PrepareForScan(out helper);
                
                if (sparm.CreateFastChain)
                {
                    // Fast path: the stop chain is built from 0 and the helper, then wrapped by
                    // FastScanSegment.
                    ScanChainBase sc = fbd.ScanExtractStopChain(0, helper);
                    ch = fbd.FastScanSegment(sc, sparm, scanner);
                }
                else
                {
                    // File path: the stop chain gets the target file flag and length from sparm,
                    // then CompressAndSaveSegment wraps it.
                    ScanChainBase sc = fbd.ScanExtractStopChain(null, sparm.sToFile, sparm.len, helper); 
                    ch = fbd.CompressAndSaveSegment(sc, sparm, scanner);
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, and the caller receives null instead of a
                // segment.
                LogWin.TraceError(ex);
            }
            return ch;
        }
    }

    public class Updater : IScanRun, IUpdater
    {
        protected IncrementEventHandler inc;
        /// <summary>
        /// inc is what SetProgressHandler later assigns to each filter's Progress.
        /// </summary>
        public Updater(IncrementEventHandler inc)
        {
            this.inc = inc;
        }
        public Updater()
        {
            this.inc = null;
        }
        #region IRunQx Members
        public string LogFileName
        {
            get
            {
                return null;
            }
            set
            {
                // Can't happen
            }
        }
        #endregion
        #region IUpdater Members

        public void SetProgressHandler(IProgressUpdateFilter f)
        {
            // Overwrites any handler the filter already had, with null when the parameterless
            // constructor was used.
            f.Progress = inc;
        }
        #endregion

        #region IScanRun Members

        public bool Run(CalibrSect cse)
        {
            return true;

        }
        public void AbortScan()
        {
        }

        public string ErrListString
        {
            get
            {
                return "Can't happen";
            }
        }

        public IOperationModeManager OperationModeManager
        {
            get
            {
                return melvania.sc.MelraVex.OperationModeManager.Instance;
            }
        }

        /// <summary>
        /// Public backing field; Compressed only reads and writes it.
        /// </summary>
        public bool comp;

        public bool Compressed
        {
            get
            {
                return comp;
            }
            set
            {
                comp = value;
            }
        }

        public int RawSectionSize
        {
            get
            {
                return 0;
            }

        }

        protected OverheatInfo overheat;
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





        public bool InRun
        {
            get
            {
                return false;
            }
        }

        public System.Threading.Thread MyThread
        {
            get
            {
                return null;
            }
        }
        public bool Aborted
        {
            get
            {
                return false;
            }
        }


        public void StopStreaming()
        {
        }

        #endregion
    }
}
