/*
 * Copies packets of variable-length records from the input pin to the output pin during a timed
 * fast scan. It can drop records outside configured angular areas and can feed measurement records
 * into an amplitude picture. FastScanChainSegment creates the FastScanFilter, registers it as the
 * updater's progress handler, and creates an UnformattedSaveFilter. For each input packet,
 * ProcessSample gets an output buffer, ProcBuf writes the section header and the kept records, and
 * the buffer is delivered. A record split across packets is held in m_LastRecord until the next
 * call. The stop event is set once the requested time has passed or a stop is requested.
 */
using System;
using melvania.lib.Streaming;
using System.Threading;
using melvania.lib.HWEnv;
using System.Collections;
using System.IO;

namespace melvania.sc.ScanStreaming
{
    #region FastScanChainSegment class
    /// <summary>
    /// Chain segment for fast scan file 
    /// </summary>
    public class FastScanChainSegment : ChainSegment
    {
        #region Ñonstructors to build chain segment
        /// <summary>
        /// define ChainSegment implementing Fast scan saving to BRF file
        /// </summary>
        /// <param name="_h">Owner Chain</param>
        /// <param name="sparm">Parameters of scan- all parameters of original scan</param>
        public FastScanChainSegment(IFilterChain _h, ScanRecordParams sparm, IUpdater iupd):
            base(_h)
        {
            m_sparm = sparm;
            m_iupd = iupd;
        }
        #endregion Ñonstructors to build chain segment
        #region public items
        public override void BuildChainComponents()
        {
            base.BuildChainComponents();
            m_Filter = new FastScanFilter(this, StopEvent, m_sparm);
            // The filter must exist before it can be handed to the updater as progress handler.
            m_iupd.SetProgressHandler(m_Filter);
            UnformattedSaveFilter fs = new UnformattedSaveFilter(this, m_sparm.rFile, m_sparm.rType, StopEvent);

        }

        #endregion public items
        #region private data
        ScanRecordParams m_sparm;
        IUpdater m_iupd;
        FastScanFilter m_Filter;

        public FastScanFilter FastScanFilter
        {
            get { return m_Filter; }
        }

        #endregion private data
    }
    #endregion PacketFilter class
    #region FastScanFilter class
    [DeclareInPin("IN", typeof(PacketInputPin), 50)]
    [DeclareBaseOutPin("OUT")]
    public class FastScanFilter : BasePacketFilter, IProgressUpdateFilter
    {
        /// <summary>
        /// 1024 angle steps per turn. WantRec maps encoder values onto 0..1023 with the same 1024
        /// scale.
        /// </summary>
        private const int LBITS = 2 * 256 * 2;
        /// <summary>
        /// ProcBuf skips this word like any non-negative word that cannot start a record.
        /// </summary>
        private const int SpecialWord = unchecked((int)0x81FF0000);
        protected BaseOutputPin m_OutPin;
        ManualResetEvent m_StopEvent;
        ScanRecordParams m_sparm;
        ulong m_Done;
        int m_NInpBuffers;
        bool m_ScanStarted = false, m_ScanStopped = false;
        long m_ScanTime, m_ScanEndTime, m_ScanStopTime;
        private IncrementEventHandler m_Progress;
        double m_startPrSeg;
        private int m_prev = -1;
        double m_endPrSeg = 100;

        protected bool m_StopRequest = false, m_StopOnRequest = false;

        int[] m_SectHeader;
        /// <summary>
        /// A record length is 7 bits, at most 127 words, so one split record always fits.
        /// </summary>
        int[] m_LastRecord = new int[256];
        /// <summary>
        /// m_recRest is how many words of a split record are still to come; m_recPtr is how many
        /// are already held.
        /// </summary>
        int m_recRest, m_recPtr;
        int m_NInpRec;
        int m_NOutBuf, m_NOutRec;
        int m_NMissHead;
        /// <summary>
        /// -1 means no encoder record has been seen; WantRec checks m_xPan &gt;= 0 before using the
        /// mask.
        /// </summary>
        int m_lastPan = -1, m_xPan = -1, m_xMirror=-1;
        int[] m_PanRec = new int[3];
        int m_EncPan, m_EncMirr;
        int m_wlen,m_tag,m_mtype;
        bool m_HaveAngMask;
        BitArray[] m_AngMask;
        /// <summary>
        /// State carried between WantRec calls. m_RunWrite is whether the current angle is inside
        /// the mask; the other two flags keep the next measurement or pan record after the angle
        /// leaves it.
        /// </summary>
        bool m_RunWrite, m_SaveConv, m_SavePan;

        public ulong Received { get { return m_Done; } }
        public IncrementEventHandler Progress
        {
            get { return m_Progress; }
            set { m_Progress = value; }
        }

        public void SetProgressSegment(double _start, double _end)
        {
            m_startPrSeg = _start;
            m_endPrSeg = _end;
        }

        public FastScanFilter(IFilterChain _chain, ManualResetEvent _stop, ScanRecordParams _sparm)
            : base("FastScan", _chain)
        {
            m_StopEvent = _stop;
            m_OutPin = OutPins["OUT"] as BaseOutputPin;
            m_Done = 0;
            m_sparm = _sparm;
            // In DateTime ticks, the same units ProcessSample adds to the current time.
            m_ScanTime = _sparm.time;
            m_startPrSeg = _sparm.prStart;
            m_endPrSeg = _sparm.prEnd;
            m_ScanStarted = m_ScanStopped = false;
            m_tag = (int)(_sparm.rType);
            // The mask is built only when the device does not filter areas itself; with null areas
            // every record is kept.
            SetEncoderDataAndMask(_sparm._encData, _sparm.OnboardFilterAreas? null:_sparm.areas);
            m_NOutBuf=m_NOutRec=0;
        }

        public void SetStopRequest()
        {
            m_StopRequest = true;
        }
        public override void OnEmptyQueue()
        {
            // The message gives the timeout, but this method only sets the stop event.
            WriteToLog("StopFilter: Stop stream as 10 sec. timeout");
            m_StopEvent.Set();
        }

        public override void OnInPinAfterReceiveConnection(IPin _in)
        {
            m_OutPin.Format = _in.Format;
            // ProcBuf writes the section header ahead of the copied records, so output packets get
            // LBITS more than the input size.
            m_OutPin.m_PacketSize = _in.PacketSize + LBITS;
            // Needs m_EncMirr, m_EncPan and m_tag, which the constructor sets first.
            SetSectHeader(_in.Format);
            if (m_sparm.SaveAmplitudePicture != null)
                InitPicBuilder();
        }

        protected override bool ProcessSample(PacketSample smp)
        {
            uint payload = smp.PayLoadCountQuads;
            // PayLoadCountQuads counts 4-byte words, so m_Done is in bytes.
            m_Done += payload << 2;
            DateTime dtt = DateTime.UtcNow;
            long time = dtt.Ticks;
            m_ScanStopTime = time;

            if (!m_ScanStarted)
            {
                WriteToLog(
                    String.Format("FastScanFilter: Scan Started, UTC time={0:HH:mm.ss.fff}", dtt));
                // The first sample starts the clock, and the end time is counted from it.
                m_ScanEndTime = time + m_ScanTime;
                m_ScanStarted = true;
            }
            if (m_ScanStopped || m_StopOnRequest)
                return true;
            
            SetProgress();

            // now process data to check if data conform to range requirements
            m_NInpBuffers++;
            PacketSample smpo=null;
            try 
            {
                smpo = (PacketSample)m_OutPin.GetDeliveryBuffer();
            }
            catch ( System.Exception e)
            {
                HWEnv.WriteErrorLine("FastScanFilter: Exception during GetDeliveryBuffer {0}- Aborting Scan", e);
                m_StopOnRequest = true;
                m_StopEvent.Set();
                m_ScanStopped = true;
                // Returns false only here, after setting the stop state, when no output buffer
                // could be obtained.
                return false;
            }
            uint outlen=ProcBuf(smp.GetIntPtrBuf(),payload,smpo.GetIntPtrBuf());
            smpo.PayLoadCountQuads = outlen;
            m_OutPin.Deliver(smpo);

            // The stop is checked after delivery, so the sample that crosses the end time is still
            // forwarded.
            if (time >= m_ScanEndTime)
            {
                WriteToLog(
                    String.Format("FastScanFilter: Stopping Scan - Required time passed, UTC time={0:HH:mm.ss.fff}", dtt));
                m_StopEvent.Set();
                m_ScanStopped = true;
            }
            else if (m_StopRequest)
            {
                m_StopOnRequest = true;
                WriteToLog("FastScanFilter: Some StopRequest");
                m_StopEvent.Set();
            }
            return true;
        }

        private void SetProgress()
        {
            // Fraction of scan time still left, clamped to 0..1. With a 10 s scan, start 0 and end
            // 100, 2.5 s in gives 0.75 and p = 25.
            double fration = (double)(m_ScanEndTime - m_ScanStopTime) / (double)m_ScanTime;
            fration = Math.Max(0, Math.Min(1, fration));
            int p = (int)(m_startPrSeg * fration + m_endPrSeg * (1 - fration) + 0.5);
            // The handler fires only when the whole percentage changes.
            if (m_prev != p)
            {
                m_prev = p;
                if (m_Progress != null)
                    m_Progress(p);
            }
        }

        public override void PrintStatistics(TextWriter _log)
        {
            base.PrintStatistics(_log);
            _log.WriteLine(
                String.Format(" Stream stopped after {0} data received, requested time={1:F3} s, total time={2:F3} s",
                m_Done, (double)m_ScanTime / 10000000, (double)(m_ScanTime + m_ScanStopTime - m_ScanEndTime) / 10000000));
            _log.WriteLine("Input Buffers: " + m_NInpBuffers);
            _log.WriteLine("Output Buffers: " + m_NOutBuf);
            _log.WriteLine("Input Records: " + m_NInpRec);
            _log.WriteLine("Output Records: " + m_NOutRec);
            _log.WriteLine("Errors (missing headers): " + m_NMissHead);
        }

        protected override bool OnInnerError(Exception e)
        {
            if (e != null)
                HWEnv.WriteLine(e.ToString());
            else
                HWEnv.WriteLine("Unknown error!!!");
            return base.OnInnerError(e);
        }

        //======================================================================

        public void SetEncoderDataAndMask(EncoderData _enc, double [][] _areas)
        {
            m_EncPan = _enc.EncPan;
            m_EncMirr = _enc.EncMirror;
            if (_areas != null)
            {
                m_AngMask = EncoderData.GetAngularMaskBits(_enc, _areas, LBITS, 64, 192);
                m_HaveAngMask = true;
                // With a mask, all flags start false, so only status records pass until a mirror
                // record falls inside the mask.
                m_RunWrite = m_SaveConv = m_SavePan = false;
            }
        }

        private void SetSectHeader(melvania.lib.StreamFormats.StreamFormatDescriptor _FormatDescriptor)
        {
            melvania.lib.StreamFormats.RecordStreamDescriptorV2 d = _FormatDescriptor as melvania.lib.StreamFormats.RecordStreamDescriptorV2;
            if (d == null)
                throw new ApplicationException(
                    String.Format("Incompatible StreamFormat Descriptor  {0}", _FormatDescriptor.GetType()));
            melvania.lib.StreamFormats.C5RecordV2Descriptor c5d=null;
            // If several C5 record descriptors exist, the last one wins.
            foreach (object ss in d.Records.Values)
            {
                melvania.lib.StreamFormats.RecordFormatDescriptor rec = ss as melvania.lib.StreamFormats.RecordFormatDescriptor;
                if (rec is melvania.lib.StreamFormats.C5RecordV2Descriptor)
                    c5d = (melvania.lib.StreamFormats.C5RecordV2Descriptor)rec;
            }
            // m_wlen feeds m_timePerPixel in InitPicBuilder.
            m_wlen = (int)c5d.getTimeMarkerFactor;
            m_mtype = c5d.RecordType;
            // Built once per connection; ProcBuf copies it to the start of every output buffer.
            m_SectHeader = GetC5Header.CreateHeader(c5d, m_EncMirr, m_EncPan, m_tag);
        }

        private unsafe uint ProcBuf(IntPtr _buf, uint _len, IntPtr _outbuf)
        {
            int* buf = (int*)_buf;
            int* outbuf = (int*)_outbuf;
            int outpos = 0;
            int bpos = 0;
            int len=(int)_len;


            foreach (int h in m_SectHeader)
                outbuf[outpos++] = h;
            // Completes the record split off at the end of the previous buffer, then filters it
            // like any other.
            if (m_recRest > 0) // rest in prev. buffer
            {
                do
                    m_LastRecord[m_recPtr++] = buf[bpos++];
                while (--m_recRest > 0);
                fixed (int* conv = m_LastRecord)
                {
                    if (m_ipic != null)
                        AddRec(conv);
                    if (!m_HaveAngMask || WantRec(conv))
                    {
                        m_NOutRec++;
                        for (int r = 0; r < m_recPtr; r++)
                            outbuf[outpos++] = conv[r];
                    }
                }
                m_recPtr = m_recRest = 0;
            }
            while (bpos < len)
            {
                int lb = buf[bpos];
                // Record heads are negative; non-negative words and SpecialWord are skipped. They
                // count as missing heads only after the first record has been seen.
                if (lb>=0 || lb==SpecialWord)
                {
                    bpos++;
                    if (m_NInpRec != 0)
                        m_NMissHead++;
                    continue;
                }
                m_NInpRec++;
                // Bits 24-30 of the head give the record length in words, head included.
                int len1 = ((lb >> 24) & 0x7f);
                if (len1 + bpos > len)
                {
                    m_recPtr = 0;
                    // Example: with len 100, a 10-word record at bpos 95 keeps 5 words here and
                    // leaves m_recRest = 5 for the next buffer.
                    m_recRest = len1 + bpos - len;
                    while (bpos < len)
                        m_LastRecord[m_recPtr++] = buf[bpos++];
                    break;
                }
                if (m_ipic != null)
                    AddRec(buf + bpos);
                if (!m_HaveAngMask || WantRec(buf + bpos))
                {
                    while (--len1 >= 0)
                        outbuf[outpos++] = buf[bpos++];
                    m_NOutRec++;
                }
                else
                    bpos += len1; // skip
            }

            // Byte count after the header's first two ints.
            outbuf[1] = (outpos-2) << 2;
            if (outpos == m_SectHeader.Length)
                return 0; // no records
            m_NOutBuf++;
            return (uint)outpos;
        }

        private unsafe bool WantRec(int* _ptr)
        {
            // Bits 16-23 of the head give the record type.
            int no = (*_ptr >> 16) & 0xff;
            bool MeasNow = m_RunWrite;

            if ((no & 0xf0) == 0xa0)
            { // Measurement
                // A measurement is kept if m_RunWrite held at the previous measurement, so one
                // more is kept after the angle leaves the mask.
                MeasNow = m_SaveConv; m_SaveConv = m_RunWrite;
            }
            else
                switch (no)
                {
                    case 0x40: //.Mirror encoder - NMEAS etc
                        // Sign-extends the 24-bit value and scales one turn to 1024 steps. With
                        // m_EncMirr 100000, 25000 gives 256.
                        m_xMirror = (int)(((double)(((_ptr[1]) << 8) >> 8) / m_EncMirr) * 1024 + 0.5) & 1023;
                        m_RunWrite = false;
                        if (m_xPan >= 0)
                        {
                            BitArray a = m_AngMask[m_xPan];
                            // A null mask row means no mirror angle at that pan position is kept.
                            if (a != null)
                                m_RunWrite = a[m_xMirror];
                        }
                        if (m_RunWrite)
                            m_SaveConv = m_SavePan = true;
                        break;
                    case 0x41: // Orbital encoder
                        MeasNow = m_SavePan;
                        m_SavePan = m_RunWrite;
                        // The pan index is updated before it is used, at the next mirror record.
                        m_lastPan = _ptr[1];
                        m_xPan = (int)(((double)((m_lastPan << 8) >> 8) / m_EncPan) * 1024 + 0.5) & 1023;
                        break;
                    case 0x50: // Physical status
                    case 0x55: // Systemetric
                        MeasNow = true;  // always write these as it MAY contain test point
                        break;
                }
            return MeasNow || m_RunWrite;
        }
        #region Amplitude img
        IGetAmpPicFromScan m_ipic;
        double m_cfPtsToPic;
        double m_cfEncToPic;
        double m_cfPanToPic;
        double m_ax0;
        int m_PixPerTurn;
        int m_timePerPixel, m_lastMirTime;
        double m_lastMirPixel;
        int m_lastPanIdx, m_startCoilPanIdx;
        bool m_prevPanGood, m_curPanGood;
        int m_nch2;
        byte[] m_short;
        int m_aind,m_sh;
        int[] m_AmpLine;
        /// <summary>
        /// Sets up picture scaling: pixels per turn, encoder counts per pixel for mirror and pan, a
        /// mirror offset in pixels, and the time per pixel. The record type picks the field widths
        /// that ExpandRecord decodes.
        /// </summary>
        private void InitPicBuilder()
        {
            m_ipic = m_sparm.SaveAmplitudePicture;
            if (m_ipic == null) return; // OK, no pic
            m_PixPerTurn = m_ipic.PixelsPerTurn;
            double resPic = m_sparm.VRes;
            m_cfPtsToPic = (360.0 / m_PixPerTurn) * resPic;
            m_cfEncToPic = (double)m_EncMirr / m_PixPerTurn;
            m_cfPanToPic = (double)m_EncPan/ m_PixPerTurn;
            m_ax0 = m_sparm._encData.AXR / 32768.0 * m_PixPerTurn;
            m_timePerPixel = (int)(m_wlen*2*m_cfPtsToPic+0.5);
            m_lastMirTime = -1;
            m_lastMirPixel = -1;
            m_lastPanIdx = m_startCoilPanIdx = -1;
            m_prevPanGood = m_curPanGood = false;
            m_aind = 1;
            switch (m_mtype)
            {
                case 5: // Long convolution
                    m_nch2 = 4; m_short = new byte[] {9,9,9,8}; m_sh = 2;break;
                case 7: // Mirror quad
                    m_nch2 = 5; m_short = new byte[] {11,9,9,9,7}; m_sh = 0;break;
                case 8: case 9: // Mirror era
                    m_nch2 = 4; m_short = new byte[] {9,9,9,7}; m_sh=m_aind = 0;break;
            }
            m_AmpLine = new int[256];
        }

        private void AddMirror(int enc, int time)
        {
            m_lastMirTime = time;
            // Only the low 24 bits are used, shifted by m_ax0 and wrapped once into
            // 0..m_PixPerTurn.
            double pix = (enc & 0x00FFFFFF) / m_cfEncToPic + m_ax0;
            if (pix >= m_PixPerTurn)
                pix -= m_PixPerTurn;
            // A falling pixel marks a new turn. The ending turn was good if the pan index changed
            // during it.
            if (m_lastMirPixel > pix)
            {
                m_prevPanGood = m_curPanGood;
                m_curPanGood = m_lastPanIdx != m_startCoilPanIdx;
                m_startCoilPanIdx = m_lastPanIdx;
            }

            m_lastMirPixel = pix;
        }

        private void AddPan(int enc)
        {
            double pix = (enc & 0x00FFFFFF) / m_cfPanToPic;
            // Hysteresis: with index 10, pix 9.95 keeps 10, pix 9.9 drops to 9, and pix 11.0 moves
            // to 11.
            if (pix < m_lastPanIdx - 0.0625 || pix >= m_lastPanIdx + 1)
                m_lastPanIdx=(int)pix;
        }
        private unsafe void AddRec(int* rec)
        {
            int len = rec[0], lb = (len>>16) & 0xff;
            int typ = (len >> 24) & 127;
            // The record's last word is its time, doubled to match the mirror time scale.
            int time = rec[typ - 1]*2;
            
            if (lb == 0x40)
            {
                AddMirror(rec[1], time);
                return;
            }
            if (lb == 0x41)
            {
                AddPan(rec[1]);
                return;
            }
            // Only type-0xA_ records expand into pixels, except 0xA8.
            if ((lb >> 4) != 0xA || lb==0xA8)
                return;

            // now the conv itself

            double mpix = m_lastMirPixel + (double)((time-m_lastMirTime) / m_timePerPixel);
            // A negative pixel belongs to the end of the previous turn and is drawn only if that
            // turn was good.
            bool ppg = mpix < 0 && m_prevPanGood;
            bool cpg = m_curPanGood || m_lastPanIdx != m_startCoilPanIdx;
            if (!ppg && !cpg)
                return;
            int mpc = (int)Math.Floor(mpix);
            mpix -= mpc;
            int L = ExpandRecord(rec, typ, mpix);
            mpc %= m_PixPerTurn;
            int ind=0;
            if (mpc < 0)
            {
                if (ppg)
                    m_ipic.SetArray(m_AmpLine, 0, Math.Min(-mpc, L), m_lastPanIdx, mpc + m_PixPerTurn);
                ind =-mpc;
                mpc = 0;
            }
            if (cpg && ind < L)
                m_ipic.SetArray(m_AmpLine, ind, Math.Min(L - ind, m_PixPerTurn - mpc), m_lastPanIdx, mpc);
        }

        unsafe private int ExpandRecord(int*  rec, int len, double startmirr)
        { // l includes time and len itself
            int ind = 0;
            double cf=1/m_cfPtsToPic; //  mirr time duration
            // rec now points at the first data word, and len counts data words with the last three
            // excluded.
            rec++;len-=3; // get rid of len, time and m_short terminating
            int mbs=0, pb=0;
            int* convlast = rec;
            rec++;
            int val = *convlast;
            int nb = 31;
            int* broken = rec + len;
            bool first = true;
            while (rec < broken)
            {
                for (int i = 0; i < m_nch2; i++)
                {
                    int isLast = val & 1;
                    // Low bit 1 marks a full 17-bit field; otherwise the field takes m_short[i]
                    // bits plus the flag bit.
                    int len1=isLast==0 ? m_short[i]+1:17; // 1 for term bit in shorts
                    int v = val;
                    if (len1 < nb)
                    { // get rest, no loading needed
                        val >>= len1;
                        nb -= len1;
                    }
                    else
                    {
                        // The field crosses into the next word. Words carry 31 bits, so the loaded
                        // word's bits are ORed in above the nb bits still held.
                        int nb2 = len1 - nb;
                        val = *rec++;
                        v |= val << nb;
                        val >>= nb2;
                        nb = 31 - nb2;
                    }
                    len1 = 32 - len1;
                    // Sign-extends the field and drops its flag bit. With m_short 9 and flag 0,
                    // len1 is 10, and the shifts by 22 and 23 leave a signed 9-bit value.
                    v <<= len1; v >>= (len1+1);
                    if (i == m_aind)
                    {
                        if (first)
                            mbs = (isLast == 0) ? mbs + v : v;
                        else
                            pb = (isLast == 0) ? pb + v : v;
                        first = !first;
                    }
                }
                if (first)
                {
                    // Each point advances the fractional pixel by one point's width. One amplitude
                    // is emitted per whole pixel crossed.
                    startmirr += cf;
                    if (startmirr >= 1)
                    {
                        double mb = _cvt(mbs) << m_sh;
                        double pb2 = _cvt(pb) << m_sh;
                        // Amplitude is the hypotenuse of the two decoded values, capped at int
                        // range and then shifted right by 4.
                        int ampl = (int)Math.Min(2147483647.0, Math.Sqrt(mb * mb + pb2 * pb2));
                        m_AmpLine[ind++] = ampl >> 4;
                        startmirr--;
                    }
                }

            }
            return ind;
        }
        int _cvt(int a)
        {
            int sg=a>>31;
            a^=sg; 
            const int bits=12;
            int rng=(1<<(bits+1));
            if (a>=rng) // conv without 0
                a = ((a&((1 << bits) - 1)) + (1 << bits)) << ((a >> bits) - 1);
            return a^sg;
        }
        #endregion Amplitude img

    }
    #endregion FastScanFilter class
}
