/*
 * Records a scan stream of a given byte length to a file, using one of two paths chosen by the
 * RecordMode. In the Aggregate and AggregateC modes the recorder needs a RecFile, taken either
 * from a ScanWriterN it opens itself or from Attach. Start then builds a scan chain from
 * ScanRecordParams and runs it synchronously, keeping the chain in a field so Stop can reach it.
 * Other modes record by file name: the Dump modes write a dump helper's stream through a stop
 * chain, and the rest run a stop chain taken from the ADC chain builder. During those last runs a
 * RotationCounter can stand in for the mirror-angle callback, and its callback returns false once
 * a set number of angle wraps is exceeded.
 */
using System;
using System.IO;

using melvania.sc.ScanStreaming;
using melvania.sc;
using melvania.sc.HWCore;
using melvania.sc.ScanLib;

namespace melvania.sc.MelraVex.SLSupport
{
    /// <summary>
    /// Wrapper around streaming writer and builder to deal with .SCL3D stream records
    /// </summary>
    public class S3DRecorder
    {
        /// <summary>
        /// Target path for the old-style modes; it is set only when UseRecFile is false and read
        /// only by the old-style branches of Start.
        /// </summary>
        string m_fn;        // file name
        /// <summary>
        /// Areas passed to the scan chain in new-style recording; null unless assigned through
        /// Areas.
        /// </summary>
        double[][] m_areas;
        /// <summary>
        /// fn_to goes into ScanRecordParams as sToFile; fn_from is set only by Init and is the
        /// source for the ADC stop chain.
        /// </summary>
        string fn_to, fn_from;
        /// <summary>
        /// Expected byte count; new-style Start rejects zero, and old style passes it on as the
        /// stop length.
        /// </summary>
        protected UInt64 len;
        protected IncrementEventHandler inc;
        /// <summary>
        /// Chain of the run in progress; it is non-null only while the new-style RunSync is
        /// executing, which lets Stop reach it and makes a second Start return at once.
        /// </summary>
        protected ChainSegment ch;
        /// <summary>
        /// Target of new-style recording, either taken from the writer this recorder opened or
        /// attached from outside.
        /// </summary>
        protected RecFile rfile;
        protected ScanWriterN w;
        public double[][] Areas
        {
            set { m_areas = value; }
            get { return m_areas; }
        }

        /// <summary>
        /// Aggregate by default, so recorders built by the mode-less constructors or the default
        /// one take the new-style path.
        /// </summary>
        private RecordMode m_mode = RecordMode.Aggregate;
        /// <summary>
        /// Starts as RecFile.WorkType(0) and is replaced by the chosen type each time new-style
        /// Start runs.
        /// </summary>
        public RecType rtype = RecFile.WorkType(0);
        /// <summary>
        /// Any value of 0 or below turns off rotation counting in old-style non-dump runs.
        /// </summary>
        protected int maxrot = -1;
        /// <summary>
        /// Record to file, len bytes
        /// </summary>
        /// <param name="fn">File path</param>
        /// <param name="len">Length in bytes of expected result according with stream parameters</param>
        /// <param name="inc">Event for indicating progress</param>
        public S3DRecorder(string fn, string _fn_to, UInt64 len, IncrementEventHandler inc, RecordMode mode)
        {
            fn_to = _fn_to;
            this.len = len;
            this.inc = inc;
            this.m_mode = mode;

            // Old-style modes only remember the path here; nothing is opened.
            if (UseRecFile)
            {
                // new style
                Open(fn);
            }
            else
            {
                // old style
                m_fn = fn;
            }
        }
        /// <summary>
        /// Always opens the writer
        /// </summary>
        /// <param name="fn"></param>
        /// <param name="_fn_to"></param>
        /// <param name="len"></param>
        /// <param name="inc"></param>
        public S3DRecorder(string fn, string _fn_to, UInt64 len, IncrementEventHandler inc)
        {
            fn_to = _fn_to;
            this.len = len;
            this.inc = inc;

            // The mode stays Aggregate here, so having a writer open matches what Start expects.
            Open(fn);
        }

        public S3DRecorder(string fn, string _fn_to, UInt64 len)
            : this(fn, _fn_to, len, null)
        {
        }
        /// <summary>
        /// Generic
        /// </summary>
        public S3DRecorder()
        {
            // Leaves the recorder with no target; Init or Attach must supply one, and Length must
            // be set, before new-style Start, which otherwise throws.
            len = 0;
            inc = null;
            w = null;
            rfile = null;
        }

        /// <summary>
        /// Returns true if initialization is new style, based on rec files system
        /// </summary>
        public bool UseRecFile
        {
            get
            {
                return (m_mode == RecordMode.Aggregate || m_mode == RecordMode.AggregateC);
            }
        }
        /// <summary>
        /// Create and open the writer and take its rec file
        /// </summary>
        public void Open(string fn)
        {
            // Any writer this recorder already owns is closed first, so it is not left open when
            // replaced.
            Close();
            w = new ScanWriterN(fn);
            // This rec file is what Start hands to the chain.
            rfile = w.recfile;
                
        }

        public void Init(string fn, string _fn_to, string _fn_from, RecordMode mode)
        {
            fn_to = _fn_to;
            this.fn_from = _fn_from;
            m_mode = mode;
            if (UseRecFile)
            {
                // new style
                Open(fn);
            }
            else
            {
                // old style
                Close();
                // Close comes first in this branch too, because old-style recording writes by path
                // and needs no writer.
                m_fn = fn;
            }
            
        }

        /// <summary>
        /// Attach to existing writer
        /// </summary>
        /// <param name="wr"></param>
        public void Attach(ScanWriterN wr)
        {
            // The attached writer is never stored in w, so a later Close leaves it to whoever
            // created it.
            Close();
            rfile = wr.recfile;
        }
        /// <summary>
        /// Attach to rec file
        /// </summary>
        public void Attach(RecFile rf)
        {
            Close();
            rfile = rf;
        }

        public ScanWriterN Writer
        {
            get { return w; }
        }

        public RecFile RFile
        {
            get { return rfile; }
        }
        public UInt64 Length
        {
            get { return len; }
            set { len = value; }
        }
        /// <summary>
        /// Callback for verbose progress indicator
        /// </summary>
        public IncrementEventHandler Progress
        {
            get { return inc; }
            set { inc = value; }
        }
        
        public RecordMode Mode
        {
            get { return m_mode; }
            set { m_mode = value; }
        }
        public int MaxRotations
        {
            get { return maxrot; }
            set { maxrot = value; }
        }

        /// <summary>
        /// Close writer if present
        /// </summary>
        public void Close()
        {
            // Clearing w means a second call does nothing.
            if (w != null)
            {
                w.Close();
                w = null;
            }
        }

        /// <summary>
        /// Run in current thread/window
        /// Does nothing if already started
        /// </summary>
        public void Start()
        {
            if (UseRecFile)
            {
                // new style
                if (len == 0 || rfile == null)
                    throw new System.ApplicationException("Invalid recorder parameters");
                
                if (ch != null)
                    return;		// allready started

                IMCBspModule dig = Scan.Modules.GetCommunicationModule().m_digital;

                bool compr = m_mode == RecordMode.AggregateC;
                compr = true;
                // compr is true at this point, so new-style runs are built as ST_3DC with bComp
                // set.
                rtype = compr ? RecType.ST_3DC : RecType.ST_3D;

                ScanRecordParams srp = new ScanRecordParams
                         {
                             len = len,
                             sToFile = fn_to,
                             rFile = rfile,
                             rType = rtype,
                             bComp = compr,
                             areas = m_areas
                         };
                // inc may be null here when no progress callback was given.
                ch = ScanUtil.BuildScanChain(srp, new Updater(inc));
                try
                {
                    ch.RunSync();
                }
                finally
                {
                    // Clearing the chain in finally lets a later Start run even after a throw, and
                    // makes Stop do nothing once the run is over.
                    ch = null;
                }
                
                return ;
            }
            
            // old style recording
            if ( (m_mode == RecordMode.Dump) || (m_mode == RecordMode.DumpWithFormat) )
            {
                StreamScanHelper helper = null;

                {
                    DumpHelperBA83 _helper;

                    IMCBspModule digital = Scan.Modules.GetCommunicationModule().m_digital;

                    // Dump modes read from the communication module's digital part, with
                    // SetRefDividerC cleared on the helper.
                    _helper = new DumpHelperBA83(digital, melvania.lib.StreamFormats.RecordSourceCode.CDS_D);
                    _helper.SetRefDividerC = false;

                    // Set default mode, otherwise overlay may be cumulative
                    OperationModeManager.Instance.SetFreqPass(0);


                    helper = _helper;
                }

                // len is passed to the stop chain as its limit, and the write segment sends the
                // chain's output to m_fn.
                ScanStopChain _stop = new ScanStopChain(helper, len);
                // StopFilter.Margin is static and shared, and it is zeroed before each old-style
                // run.
                StopFilter.Margin = 0;
                StreamWriteSegment _w = new StreamWriteSegment(_stop, m_fn);
                _w.RunSync();
            }
            else
            {
                FBADCChainBuilder builder = ModuleManager.Instance.Fblocks[FBRole.ADC] as FBADCChainBuilder;
                IFilterBuilder fb = builder as IFilterBuilder;
                StreamScanHelper helper = null;
                // PrepareForScan supplies the helper that the ADC builder needs for the stop
                // chain.
                Scan.OpModes.PrepareForScan(out helper);
                
                // Reads from fn_from, which only Init sets, and writes to m_fn.
                ScanChainBase m_stop = fb.ScanExtractStopChain(fn_from, m_fn, len, helper);

                StopFilter.Margin = 0;
                
                StreamTerminatorSegment seg = new StreamTerminatorSegment(m_stop);

                if (maxrot > 0)
                {
                    RotationCounter rc = new RotationCounter(maxrot);
                    // The current callback is saved so that finally restores it even if the run
                    // throws; otherwise the counter would stay installed for later scans.
                    AngleCallback save = AngleInformer.Instance().OnMirrorAngle;
                    try
                    {
                        AngleInformer.Instance().OnMirrorAngle = rc.GetCallback();
                        seg.RunSync();
                    }
                    finally
                    {
                        AngleInformer.Instance().OnMirrorAngle = save;
                    }
                }
                else
                {
                    seg.RunSync();
                }
            }
        }

        /// <summary>
        /// Request for stop current operation
        /// </summary>
        public void Stop()
        {
            // Only new-style runs can be stopped; in old style ch stays null and this does
            // nothing.
            if (ch != null)
                ch.Stop();
        }
    }

    /// <summary>
    /// Counts mirror rotations by treating an angle smaller than the previous one as a wrap.
    /// </summary>
    public class RotationCounter
    {
        protected int nr;
        protected int pa = -1;

        public RotationCounter(int nr)
        {
            this.nr = nr;
        }

        /// <summary>
        /// Returns true until the angle has wrapped more than nr times. With nr = 2, the third wrap
        /// brings nr to -1 and returns false, as does every wrap after it. pa starts at -1, so a
        /// first angle of 0 or more is not counted.
        /// </summary>
        public bool OnAngle(int a, int t)
        {
            bool stop = true;
            if (a < pa)
            {
                if (--nr < 0)
                    stop = false;
            }
            pa = a;
            return stop;
        }

        public AngleCallback GetCallback()
        {
            // The delegate is bound to this instance, so the count carries across calls.
            return new AngleCallback(OnAngle);
        }
    }
}
