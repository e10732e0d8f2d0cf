/*
 * Frequency state built on one main frequency, with a low-frequency bit-sequence generator, two
 * high-frequency synthesizers numbered 0 and 1, and up to four convolution channels. Synthesizer 0
 * has S, H, R and K, while synthesizer 1 has only S, H and R, with K taken as 1. A synthesizer
 * switches on when SetSynthParams stores nonzero S or H. High frequencies are main / RDA · S / R /
 * K, differences use S − H in the same formula, and the low frequency is main · periods / RDB. The
 * Update and Set methods round a requested frequency to the nearest integer setting and return the
 * frequency actually reached, and Clone replays the stored settings through the same setters. RDA
 * must be set before high-frequency values are computed, and WindowLength needs at least one
 * channel.
 */
using System;
using melvania.sc.ScanStreaming;
using melvania.sc.HWCore;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;
using melvania.lib.RelPRV;

namespace melvania.sc.ScanLib
{
    public class FreqStateLHH_Ex : IFStateLHH_Ex, IFStateLH_Ex, IFState,
        IFreqStateSetterHH_Ex, IFreqStateSetterH_Ex, IFreqStateSetter, ICloneable
    {
        /// <summary>
        /// S sets the signal frequency and H the heterodyne frequency, as UpdateSignalFrequency and
        /// UpdateHeterodyneFrequency show. R and K divide both.
        /// </summary>
        int m_MH0, m_MS0, m_MR0, m_MK0;
        int m_MH1, m_MS1, m_MR1;
        /// <summary>
        /// RDA divides the main frequency for the synthesizers. RDB is the low-frequency sequence
        /// length.
        /// </summary>
        int m_RDA, m_RDB;
        /// <summary>
        /// Cached low frequency, recomputed by SetLowFreqParams and SetLowFreqBitSeq.
        /// </summary>
        double m_LF;

        byte [] m_bitTbl;
        bool m_LActive;
        bool m_HActive0;
        bool m_HActive1;
        ConvParameters[] m_Conv;
        double m_MainFrequency;
        /// <summary>
        /// Both generation flags start enabled. In this class they are only exposed through
        /// properties and copied by Clone.
        /// </summary>
        bool m_LGenEnabled  = true;
        bool m_HGenEnabled = true;
        public double MainFrequency
        {
            get { return m_MainFrequency;}
        }
        public int WindowLength {
            get {
                // Taken from the first configured channel in ID order, and a differing window on a
                // later channel is not seen here; TestConsistencyStrict reports that case. The
                // getter throws when no channel is set.
                foreach (ConvParameters c in m_Conv)
                {
                    if (c != null) return c.WindowLength;
                }
                throw new System.ApplicationException("No convolution object in FreqStateLHH_Ex in SeMF");
            }
        }

        /// <summary>
        /// These fields keep the last arguments given to SetLowFreqBitSeq. Clone rebuilds the
        /// sequence from them, and GetFrequenceInfo describes it.
        /// </summary>
        int m_LFBitSequenceLength;
        int m_LFNumber;
        string m_LFGenType;
        int[] m_LFPeriods;
        double[] m_LFCoefficient;
        string m_LFBitSequence;

        public FreqStateLHH_Ex(double _fm)
        {
            m_MainFrequency = _fm;
            m_Conv = new ConvParameters[4];
        }

        public Object Clone()
        {
            FreqStateLHH_Ex fs = new FreqStateLHH_Ex(MainFrequency);
            // Only active synthesizers are replayed, so an inactive one keeps zero settings in the
            // copy. Synthesizer 1 is replayed with K 1, which SetSynthParams does not store for it
            // anyway.
            if (m_HActive0)
            {
                fs.SetSynthParams(0, m_MS0, m_MH0, m_MR0, m_MK0);
            }
            if (m_HActive1)
            {
                fs.SetSynthParams(1, m_MS1, m_MH1, m_MR1, 1);
            }
            fs.SetSynthDivider(m_RDA);
            // The low-frequency table is regenerated from the stored arguments rather than copied.
            // The copy's LF is switched on whenever a length was stored, and stays off when none
            // was.
            if (m_LFBitSequenceLength != 0)
            {
                fs.SetLowFreqBitSeq(
                    m_LFBitSequenceLength,
                    m_LFNumber,
                    m_LFGenType,
                    m_LFPeriods,
                    m_LFCoefficient,
                    m_LFBitSequence);
            }
            foreach(ConvParameters c in m_Conv)
            {
                if (c != null)
                {
                    fs.SetConvParams(c.ID, c.WindowLength, c.NPeriods, c.ADC0, c.ADC1);
                }
            }

            fs.LFGenerationEnabled = m_LGenEnabled;
            fs.HFGenerationEnabled = m_HGenEnabled;

            return fs;
        }
#region Setup methods

        /// <summary>
        /// Targets synthesizer 0 and keeps its current K.
        /// </summary>
        public void SetSynthParams(int _MS, int _MH, int _MR)
        {
            SetSynthParams(0, _MS, _MH, _MR, m_MK0);
        }

        public void SetSynthParams(int _fn, int _MS, int _MH, int _MR, int _MK)
        {
            if (_fn == 0)
            {
                // S and H both zero switch the synthesizer off but keep its stored numbers; any
                // other pair stores the numbers and switches it on. Any _fn other than 0 means
                // synthesizer 1, and _MK is not stored for it.
                if (_MS == 0 && _MH == 0)
                {
                    m_HActive0 = false;
                }
                else
                {
                    m_MH0 = _MH;
                    m_MS0 = _MS;
                    m_MR0 = _MR;
                    m_MK0 = _MK;

                    m_HActive0 = true;
                }
            }
            else
            {
                if (_MS == 0 && _MH == 0)
                {
                    m_HActive1 = false;
                }
                else
                {
                    m_MH1 = _MH;
                    m_MS1 = _MS;
                    m_MR1 = _MR;

                    m_HActive1 = true;
                }
            }

        }

        public double UpdateSignalFrequency(double _hf)
        {
            // Works on synthesizer 0 when it is active and on synthesizer 1 otherwise, rounding S
            // to the nearest integer. With main 100 and RDA 10 the reference is 10; with R 4, K 1
            // and a request of 27, S = round(10.8) = 11 and the method returns 27.5. If the new S
            // and the current H are both 0, SetSynthParams switches the synthesizer off.
            double RefF = MainFrequency / RefDividerA;
            int _MS;
            double fs;
            if (m_HActive0)
            {
                _MS = (int)Math.Round(_hf / RefF * m_MR0 * m_MK0);
                SetSynthParams(0, _MS, m_MH0, m_MR0, m_MK0);
                fs = RefF * _MS / m_MR0 / m_MK0;
            }
            else
            {
                _MS = (int)Math.Round(_hf / RefF * m_MR1);
                SetSynthParams(1, _MS, m_MH1, m_MR1, 1);
                fs = RefF * _MS / m_MR1;
            }
            return fs;
        }

        public double UpdateHeterodyneFrequency(double _df)
        {
            double RefF = MainFrequency / RefDividerA;
            int _MH;
            double fs;
            if (m_HActive0)
            {
                // Same scheme for H. The return value is reference · H / R / K, the heterodyne
                // frequency itself, not the S − H difference that DF reports.
                _MH =  (int)Math.Round(_df / RefF * m_MR0 * m_MK0);
                SetSynthParams(0, m_MS0, _MH, m_MR0, m_MK0);
                fs = RefF * _MH / m_MR0 / m_MK0;
            }
            else
            {
                _MH = (int)Math.Round(_df / RefF * m_MR1);
                SetSynthParams(1, m_MS1, _MH, m_MR1,1);
                fs = RefF * _MH / m_MR1;
            }
            return fs;

        }

        public double UpdateLowFrequency(int _n, double _lf, double _Coefficient)
        {
            double fs;

            // Only the "Frequency" harmonic mode can be retuned, and _n must index an existing
            // tone. Tone _n gets round(lf / main · RDB) periods, and the whole table is
            // regenerated at the same length. With main 1000 and RDB 200, a request of 12 gives
            // 2.4, rounded to 2 periods, and returns 10.
            if (m_LFGenType == "Frequency")
            {
                m_LFPeriods[_n] = (int)Math.Round(_lf / MainFrequency * m_RDB);
                m_LFCoefficient[_n] = _Coefficient;
                SetLowFreqBitSeq(m_RDB, m_LFPeriods.Length, "Frequency", m_LFPeriods, m_LFCoefficient, "");
                fs = MainFrequency / m_RDB * m_LFPeriods[_n];
                return fs;
            }
            // Other modes change nothing, and the negative sign tells the caller the request was
            // refused.
            fs = MainFrequency / m_RDB;
            return -1 * fs; // Incorrect request, low frequency is unsettable
        
        }

        public double SetLowFrequency(double _lf)
        {
            int Bits;
            int numFreq;
            string lgt;
            int[] np;

            // Requests below one period per window are raised to main / WindowLength. The sequence
            // length becomes the window length, with a single unit-weight tone. With main 1000 and
            // window 100, a request of 23 gives 2.3, rounded to 2 periods, and returns 20.
            // WindowLength throws when no channel exists.
            if (_lf < MainFrequency / WindowLength)
            {
                _lf = MainFrequency / WindowLength;
            }
            Bits = WindowLength;
            np = new int[1];
            np[0] = (int)Math.Round(_lf / MainFrequency * Bits);
            numFreq = Bits;
            lgt = "Frequency";
            SetLowFreqBitSeq(numFreq, 1, lgt, np, new double[] { 1 }, "");
            return m_LF;
        }

        public double UpdateInputChannelFrequency(int _id, double _if)
        {
            // Channel _id must already exist, because its ADC numbers are carried over. The
            // frequency is rounded to the window grid, so with main 1000 and window 100 a request
            // of 57 gives 6 periods and returns 60.
            int _n = (int)Math.Round(_if / MainFrequency * WindowLength);
            IConvParameters _cp = GetConv(_id);
            SetConvParams(_id, WindowLength, _n, _cp.ADC0, _cp.ADC1);
            return MainFrequency / WindowLength * _n;
        }

        public void SetSynthDivider(int _RDA)
        {
            m_RDA = _RDA;
        }

        public void SetLowFreqParams(int _RDB, bool _active)
        {
            // Resets the generator to a single one-period tone of length RDB. The table becomes a
            // plain square wave with the first RDB / 2 bits set, so RDB 10 sets bits 0 to 4.
            m_LF = m_MainFrequency / _RDB;
            m_RDB = _RDB;
            m_LActive = _active;
            m_LFPeriods = new int[] { 1 };
            m_LFNumber = 1;
            m_LFCoefficient = new double[] { 1 };
            m_LFGenType = "Frequency";
            m_LFBitSequenceLength = _RDB;
            
            int LActive = (_RDB + 7) / 8;
            m_bitTbl = new byte[LActive];

            for (int i = 0; i < _RDB / 2; i++)
            {
                m_bitTbl[i >> 3] |= (byte)(1 << ((i) & 7));
            }
        }
        public int LFBitSequenceLength
        {
            get {return m_LFBitSequenceLength;}
            set {m_LFBitSequenceLength = value;}
        }
        public string LFGenType
        {
            get { return m_LFGenType; }
            set { m_LFGenType = value; }
        }
        public void SetLowFreqBitSeq(int _LSeq, int _NFreq, string _GenType, int[] _NPeriods, double[] Coeffs, string BitSeq)
        {
            // Replaces the whole low-frequency setup, and the length also becomes RDB. LF is
            // recomputed from the first period count, or from one period when no counts are given,
            // and the generator is switched on.
            m_LFBitSequenceLength = _LSeq;
            m_RDB = _LSeq;
            m_LFNumber = _NFreq;
            if (_NPeriods != null)
            {
                m_LF = m_MainFrequency * _NPeriods[0] / _LSeq;
            }
            else
            {
                m_LF = m_MainFrequency / _LSeq;
            }
            m_LActive = true;
            int bitsize = (_LSeq + 7) / 8;
            m_bitTbl = new byte[bitsize];
            int n,nibble;
            char digit;
            string hexseq;
            int i,bit;
            // Sequence mode reads hex digits four bits each, lowest bit first, skipping other
            // characters and stopping once _LSeq bits are placed. It leaves the stored period and
            // coefficient arrays as they were.
            if (_GenType == "Sequence")
            {
                m_LFBitSequence = BitSeq.ToLower();
                m_LFGenType = "Sequence";
                n = 0;
                hexseq = BitSeq.ToLower();
                for (i = 0; i < hexseq.Length; i++)
                {
                    digit = hexseq[i];
                    nibble = 0;

                    if ((digit >= '0') && (digit <= '9'))
                    {
                        nibble = (digit) - '0';
                    }
                    else
                        if ((digit >= 'a') && (digit <= 'f'))
                        {
                            nibble = (digit) - 'a' + 0xa;
                        }
                        else
                        {
                            continue;
                        }
                    for (bit = 0; bit < 4; bit++)
                    {
                        if ((nibble & 1) != 0)
                        {
                            m_bitTbl[n >> 3] |= (byte)(1 << ((n) & 7));
                        }
                        n++;
                        nibble >>= 1;
                    }
                    if (n >= _LSeq) break;
                }
                return;
            }
            m_LFGenType = _GenType;
            m_LFNumber = _NFreq;
            // The arrays are copied, so later changes to the caller's arrays do not alter the
            // tones that UpdateLowFrequency and Clone reuse.
            m_LFPeriods = (int[])_NPeriods.Clone();
            m_LFCoefficient = (double[])Coeffs.Clone();
            double[] bits = new double[_LSeq];
            // Each of the _LSeq samples sums Coeffs[i3] · sin(w · _NPeriods[i3]) over the first
            // _NFreq tones, with w stepping by 2π / _LSeq.
            double per = 2.0 * Math.PI * 1.0 / _LSeq;
            for (int i2 = 0; i2 < _LSeq; i2++)
            {
                // centers of spacings between spectrum componen slots
                double w = (i2 + 0.5318309886183791) * per;
                double x = 0.0;
                for (int i3 = 0; i3 < _NFreq; i3++)
                {
                    x += Coeffs[i3] * Math.Sin(w * _NPeriods[i3]);
                }
                bits[i2] = x;
            }

            // Median mode walks each positive run that starts after a rise at k; the loop ends
            // because the run can wrap back at most to bits[k], which is <= 0. It sets the bit at
            // the truncated weighted-mean offset, and also the next bit when that offset is before
            // the run's last position. For samples 1, 2, 1, sum 8 / v 4 gives offset 2, j ends at
            // 4, and since 2 < 3 both bits are set.
            if (_GenType == "Median")
            {
                for (int k = 0; k < _LSeq; k++)
                {
                    if ((bits[k] <= 0) && (bits[(k + 1) % _LSeq] > 0))
                    {
                        int j = 1;
                        double v = 0;
                        double sum = 0;
                        double x = 0;
                        while (true)
                        {
                            x = bits[(k + j) % _LSeq];
                            if (x <= 0) break;
                            v += x;
                            sum += x * j;
                            j++;
                        }
                        int ind = (int)((sum / v));
                        int ii =  (k + ind) % _LSeq;
                        m_bitTbl[ii >> 3] |= (byte)(1 << ((ii) & 7)); // update bit table; 
                        if (ind < j - 1) // width is even, expand with one more bit
                        {
                            ii = (ii + 1) % _LSeq;
                            m_bitTbl[ii >> 3] |= (byte)(1 << ((ii) & 7));
                        }
                    }
                }
            }
            else
            {
                // Any other mode, "Frequency" included, sets each bit whose sample is positive.
                for (int i2 = 0; i2 < _LSeq; i2++)
                {
                    if (bits[i2] > 0.0)
                    {
                        m_bitTbl[i2 >> 3] |= (byte)(1 << ((i2) & 7)); 
                    }
                }
            }
        }

        public void SetConvParams(int _ID, int _WindowLength, int _NPeriods, int _ADC0, int _ADC1)
        {
            // _ID must be 0 to 3, and setting the same ID again replaces that channel.
            m_Conv[_ID] = new ConvParameters(_ID, _WindowLength, _NPeriods, _ADC0, _ADC1);
        }
#endregion

#region IFState Members

        /// <summary>
        /// These report synthesizer 0 while it is active and synthesizer 1 otherwise, even when 1
        /// is inactive too.
        /// </summary>
        public int FSyntS
        {
            get
            {
                if (HFActive) return GetFSyntS(0);
                else return GetFSyntS(1);
            }
        }

        public int FSyntH
        {
            get
            {
                if (HFActive) return GetFSyntH(0);
                else return GetFSyntH(1);
            }
        }

        public int FSyntR
        {
            get
            {
                if (HFActive) return GetFSyntR(0);
                else return GetFSyntR(1);
            }
        }
        public int GetFSyntS(int nf) { return (nf == 0) ? m_MS0 : m_MS1; }

        public int GetFSyntH(int nf) { return (nf == 0) ? m_MH0 : m_MH1; }

        public int GetFSyntR(int nf) { return (nf == 0) ? m_MR0 : m_MR1; }

        public int FSyntK0
        {
            get { return m_MK0; }
            set { m_MK0 = value; }
        }

        public int RefDividerA
        {
            get { return m_RDA; }
        }

        public int RefDividerB
        {
            get { return m_RDB; }
        }

        public byte[] BitTbl
        {
            get { return m_bitTbl; }
        }

        public bool LFActive
        {
            get { return GetLFActive(); }
        }

        public IConvParameters GetConv(int id)
        {
            return m_Conv[id];
        }

        public bool GetLFActive()
        {
            return m_LActive;
        }

        public bool HFActive
        {
            get { return GetHFActive(0);}
        }

        public bool HF1Active
        {
            get { return GetHFActive(1); }
        }

        public bool GetHFActive(int nf) { return (nf == 0) ? m_HActive0 : m_HActive1; }

        public bool HFGenerationEnabled 
        { 
            get { return m_HGenEnabled; }
            set { m_HGenEnabled = value; }
        }
        public bool LFGenerationEnabled 
        { 
            get { return m_LGenEnabled; }
            set { m_LGenEnabled = value; }
        }

#endregion

        /// <summary>
        /// Passes when all configured channels share one window length. No channels, or a single
        /// channel, also pass.
        /// </summary>
        public bool TestConsistencyStrict()
        {
            int w0 = 0;
            foreach (ConvParameters c in m_Conv)
            {
                if (c != null)
                {
                    if (w0 == 0)
                    {
                        w0 = c.WindowLength;
                    }
                    else
                        if (w0 != c.WindowLength)
                        {
                            return false;
                        }
                }
            }
            return true;
        }
        public bool TestConsistencyForScan()
        {
            return true;
        }
        /// <summary>
        /// Collects warnings without failing the state. It flags an LF length equal to RDA, a
        /// channel whose NPeriods · RDA equals its window, and channels with equal period counts,
        /// each equal pair reported once in each order. It returns null when there is nothing to
        /// report.
        /// </summary>
        public string TestConsistencyWarnings()
        {
            string ret = "";

            if (m_LActive && m_RDB == m_RDA)
            {
                ret += "Warning: LF==Synth generation freq\r\n";
            }
            foreach (ConvParameters c1 in m_Conv)
            {
                if (c1 != null)
                {
                    if (c1.NPeriods * m_RDA == c1.WindowLength)
                    {
                        ret += "Warning: Intermediate for "+"Conv["+ c1.ID.ToString()+ "]==Synth generation freq\r\n";
                    }
                    foreach (ConvParameters c2 in m_Conv)
                    {
                        if ((c2 != c1) && (c2 != null))
                        {
                            if (c1.NPeriods == c2.NPeriods)
                            {
                                ret += "Warning: Intermediates for " + "Conv[" + c1.ID.ToString() + "] and Conv[" + c2.ID.ToString()+ "] are equal\r\n";
                            }
                        }
                    }
                }
            }
            return (ret != "") ? ret : null;
        }

        /// <summary>
        /// The scan test always returns true, so the result rests on TestConsistencyStrict alone.
        /// </summary>
        public bool TestConsistency(bool CheckDiv)
        {
            if (!TestConsistencyStrict())
            {
                return false;
            }
            if (CheckDiv)
            {
                if (!TestConsistencyForScan())
                {
                    return false;
                }
            }
            return true;
        }

        public void GetHFreq1(out double FHigh1)
        {
            double a, b;
            // Reuses the three-output form and discards the other two values.
            GetFrequencies(out a, out b, out FHigh1);
        }

        public void GetFrequencies(out double FLow, out double FHigh0)
        {
            double a;
            GetFrequencies(out FLow, out FHigh0, out a);
        }

        public void GetFrequencies(out double FLow, out double FHigh0, out double FHigh1)
        {
            // Inactive parts report 0. FLow is the base step main / RDB, which differs from LF
            // whenever the first tone has more than one period. With main 100, RDA 10, S 11, R 4
            // and K 1, FHigh0 is 27.5.
            if (m_LActive)
            {
                FLow = m_MainFrequency / m_RDB;
            }
            else
            {
                FLow = 0;
            }
            if (m_HActive0)
            {
                FHigh0 = m_MainFrequency / m_RDA * m_MS0 / m_MR0 / m_MK0;
            }
            else
            {
                FHigh0 = 0;
            }
            if (m_HActive1)
            {
                FHigh1 = m_MainFrequency / m_RDA * m_MS1 / m_MR1;
            }
            else
            {
                FHigh1 = 0;
            }
        }

        public double GetHFreq()
        {
            return HFreq;
        }

        public double HFreq
        {
            get
            {
                // Prefers synthesizer 0, falls back to synthesizer 1, and is 0 when neither is
                // active; DF below follows the same order.
                if (m_HActive0)
                    return GetHFreq(0);
                else if (m_HActive1)
                    return GetHFreq(1);
                return 0;
            }
        }

        public double DF
        {
            get
            {
                if (m_HActive0)
                    return GetDF(0);
                else if (m_HActive1)
                    return GetDF(1);
                return 0;
            }
        }

        public double LF
        {
            get
            {
                if (m_LActive)
                    return m_LF;
                return 0;            
            }
        }
        public double GetHFreqEx()
        {
            // Without channel 2 the low frequency is added to the high one; with it, it is
            // subtracted. HF 27.5 and LF 20 give 47.5 or 7.5.
            if (m_Conv[2] == null)
                return GetHFreq() + GetLFreq();
            return GetHFreq() - GetLFreq();
        }

        public double GetHFreq1()
        {
            return GetHFreq(1);
        }

        public double GetHFreq(int nf)
        {
            // Unlike HFreq, this computes from the stored numbers whatever the active flags say.
            if (nf == 0)
                return m_MainFrequency / m_RDA * m_MS0 / m_MR0 / m_MK0;
            return m_MainFrequency / m_RDA * m_MS1 / m_MR1;
        }

        public double GetLFreq()
        {
            return LF;
        }

        public double GetDF()
        {
            // The S − H gap scaled like the high frequency. S 11 and H 9 with reference 10, R 4
            // and K 1 give 5.
            return m_MainFrequency / m_RDA * (m_MS0-m_MH0) / m_MR0 / m_MK0;
        }

        public double GetDF1()
        {
            return m_MainFrequency / m_RDA * (m_MS1-m_MH1) / m_MR1;
        }
        public double GetDF(int nf)
        {
            if (nf==0)
                return GetDF();
            return GetDF1();
        }

        public void SetHFreq(double f)
        {
            SetHFreq(f, 0);
        }

        public void SetHFreq1(double f)
        {
            SetHFreq(f, 1);
        }

        public void SetHFreq(double f, int nf)
        {
            if (nf == 0)
            {
                // Keeps the S − H gap fixed while moving S to the nearest setting for f, so DF
                // does not change. With reference 10, R 4, K 1, S 11, H 9 and f 30, the result is
                // S 12 and H 10. Active flags are left as they were.
                int d0 = m_MS0 - m_MH0; 
                m_MS0 = (int)Math.Round(f/(m_MainFrequency / (m_RDA * m_MR0 * m_MK0)));
                m_MH0 =  m_MS0 - d0;
            }
            else
            {
                int d0 = m_MS1 - m_MH1;
                m_MS1 = (int)Math.Round(f / (m_MainFrequency / (m_RDA * m_MR1)));
                m_MH1 = m_MS1 - d0;
            }
        }

#region Other
        public override string ToString()
        {
            // Prints both synthesizers and both differences, including inactive ones.
            return String.Format("Frequency State {0}: LF {1:F3} {2} HF0 {3:F2} {4} HF1 {5:F2} {6} DF {7:F2} DF1 {8:F2} ", GetType(), GetLFreq(), LFActive, GetHFreq(), HFActive, GetHFreq1(), HF1Active, GetDF(), GetDF1());
        }

        public string GetFrequenceInfo()
        {    
            string str = "LHH_Ex\n";
            str += "F Main:" + m_MainFrequency + "\n";
            str += "F Reference:"+(m_MainFrequency / m_RDA).ToString("F3")+"\n";
            // Describes only synthesizer 0 when it is active, otherwise synthesizer 1. Its
            // frequency lines are skipped when R or K is 0.
            str += "OSC" + (m_HActive0 ? "0" : "1") + (m_HActive0 ? " K:"+m_MK0 : "") + "\n";
            int rd = m_HActive0 ? m_MR0 : m_MR1;
            int kd = m_HActive0 ? m_MK0 : 1;
            if ((rd != 0) && (kd != 0)) {
                str += "F Sygnal:" + (m_MainFrequency / m_RDA * (m_HActive0 ? m_MS0 : m_MS1) / rd / kd).ToString("F3") + "\r";
                str += "F Heterodyne:" + (m_MainFrequency / m_RDA * (m_HActive0 ? m_MH0 : m_MH1) / rd / kd).ToString("F3") + "\r";
            }
            if (m_LFGenType == "Sequence")
            {
                str += "F Low sequence: " + m_LFBitSequence + "\n";
            }
            else
            {
                str += "F Low (bit length:" + m_LFBitSequenceLength + ")harmonic sum: \n";
                // Each sine term shows its frequency as main · periods / length.
                for (int i = 0; i < m_LFNumber; i++)
                {
                    str += "  " + m_LFCoefficient[i].ToString("f2") + "*sin(" + (m_MainFrequency*m_LFPeriods[i]/m_LFBitSequenceLength).ToString("f3") + "*t) [Periods: " + m_LFPeriods[i] + "]\n";
                }
            }
            // WindowLength is read only after confirming that a channel exists, because the getter
            // throws otherwise.
            if (Array.Exists(m_Conv, x => x != null) && WindowLength != 0)
            {
                str += "Convolution window length:" + WindowLength + " (Frequency sample:" + (MainFrequency / WindowLength).ToString("F3") + ")\r";
                foreach (ConvParameters c in m_Conv)
                {
                    if (c != null)
                    {
                        str += "  "+c.ID+":"+(MainFrequency * c.NPeriods / c.WindowLength).ToString("F3")+ " [Periods:" + c.NPeriods + "]\n";
                    }
                }
            }

            return str;
        }
#endregion
    }
}
