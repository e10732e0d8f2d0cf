/*
 * Holds one frequency configuration. It keeps the main frequency, a convolution window length and
 * a reference divider, together with up to four convolution channels, two heterodyne synthesizers
 * and a packed low-frequency bit sequence. SetCommonData must run first, because it allocates the
 * channel and synthesizer arrays and sets the main frequency that SetBitGenParams reads. Readers
 * then get tone frequencies, the indices of active tones, channel frequency steps and a
 * consistency check. That check ties each tone to its channel and synthesizer.
 */
using System;
using melvania.lib.Interfaces;
using melvania.lib.RelPRV;
using melvania.sc.ScanStreaming;

namespace melvania.sc.ScanLib
{
    public class FreqStateBR18 : IFStateBR18, IFreqStateSetterBR18, IFreqStateSetter
    {
        double m_MainFrequency;
        int m_WindowLength;
        int m_RDA;

        SyntParameters[] m_Synt;
        ConvParameters[] m_Conv;

        /// <summary>
        /// m_bitCf and m_bitLen scale tone period counts into frequencies: a tone is main · m_bitCf
        /// / m_bitLen · periods.
        /// </summary>
        int m_bitCf;
        int m_bitLen;
        byte[] m_bitTbl;

        /// <summary>
        /// Only the first m_NFreq entries of m_freqs are used, and a zero entry marks an unused
        /// tone.
        /// </summary>
        int m_NFreq;
        double m_LFreq;
        int[] m_freqs;

        public void SetCommonData(
            double MainFreq,
            int RDA,
            int WindowLength)
        {
            m_MainFrequency = MainFreq;
            m_RDA = RDA;
            m_WindowLength = WindowLength;

            m_Conv = new ConvParameters[4];
            m_Synt = new SyntParameters[2];
        }

        public void SetBitGenParams(int RateCoeff, int LSeq, int NFreq, string GenType, int[] NPeriods, double[] Coeffs, string BitSeq)
        {
            m_bitCf = RateCoeff;
            m_bitLen = LSeq;
            // Bits are packed lowest bit first, eight per byte, with the byte count rounded up.
            // LSeq = 20 gives 3 bytes, and bit n lives in byte n >> 3 at position n & 7.
            int bitsize = (m_bitLen + 7) / 8;
            m_bitTbl = new byte[bitsize];
            m_NFreq = NFreq;
            // This is the base low frequency that every tone multiplies. MainFrequency 1000,
            // RateCoeff 2 and LSeq 100 give 20, so a tone of 3 periods is 60.
            m_LFreq = MainFrequency * RateCoeff / LSeq;
            m_freqs = (int[])NPeriods.Clone();
            int n, nibble;
            char digit;
            string hexseq;
            int i, bit;
            // Sequence mode copies a hex string, each digit adding four bits lowest first, while
            // non-hex characters are skipped. Filling stops once LSeq bits are placed. The last
            // digit may set up to three bits past LSeq, which still fall inside the last byte.
            if (GenType == "Sequence")
            {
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
                    if (n >= LSeq) break;
                }
                return;
            }
            double interval = 0.5318309886183791;
            double[] bits = new double[LSeq];

            // Otherwise each of the LSeq samples sums Coeffs[i3] · sin(w · NPeriods[i3]) over the
            // first NFreq tones, with w stepping by 2π / LSeq.
            double per = 2.0 * Math.PI * 1.0 / LSeq;

            for (int i2 = 0; i2 < LSeq; i2++)
            {
                // centers of spacings between spectrum componen slots
                double w = (i2 + interval) * per;
                double x = 0.0;
                for (int i3 = 0; i3 < NFreq; i3++)
                {
                    x += Coeffs[i3] * Math.Sin(w * NPeriods[i3]);
                }
                bits[i2] = x;
            }

            // Median mode sets one bit per positive run. At each rise from <= 0 to > 0 it walks
            // the run, weighting offset j by its sample, and the loop ends because the run can
            // wrap back at most to bits[k], which is <= 0. The bit goes at the truncated
            // weighted-mean offset. After k, samples 1, 2, 1 give sum 8 and v 4, so offset 2.
            if (GenType == "Median")
            {
                for (int k = 0; k < LSeq; k++)
                {
                    if ((bits[k] <= 0) && (bits[(k + 1) % LSeq] > 0))
                    {
                        int j = 1;
                        double v = 0;
                        double sum = 0;
                        double x = 0;
                        while (true)
                        {
                            x = bits[(k + j) % LSeq];
                            if (x <= 0) break;
                            v += x; sum += x * j;
                            j++;
                        }
                        int ind = (int)((sum / v));
                        int ii = (k + ind) % LSeq;
                        m_bitTbl[ii >> 3] |= (byte)(1 << ((ii) & 7)); // update bit table; 
                        // j - 1 is the run length; a run of even length gets a second bit just
                        // after the centre.
                        if (((j - 1) & 1) == 0) // width is even, expand with one more bit
                        {
                            ii = (ii + 1) % LSeq;
                            m_bitTbl[ii >> 3] |= (byte)(1 << ((ii) & 7));
                        }
                    }
                }
            }
            else
            {
                // Any other GenType sets each bit whose sample is positive.
                for (int i2 = 0; i2 < LSeq; i2++)
                {
                    if (bits[i2] > 0.0)
                    {
                        m_bitTbl[i2 >> 3] |= (byte)(1 << ((i2) & 7));
                    }
                }
            }
        }

        public void SetConvParams(int ID, int NPeriods)
        {
            // ID indexes the four-slot array, so it must be 0 to 3. The window length comes from
            // SetCommonData, and both ADC numbers are set to 0.
            m_Conv[ID] = new ConvParameters(ID, m_WindowLength, NPeriods, 0, 0);
        }

        public void SetHeterodyneParams(int ID, int M, int R, int K, int Osc)
        {
            // ID is 0 or 1. TestConsistency pairs synthesizer n with channels 2n and 2n + 1.
            m_Synt[ID] = new SyntParameters(ID, M, R, K, Osc);
        }

        #region IFStateBR18 members

        public double MainFrequency
        {
            get { return m_MainFrequency; }
        }
        public int WindowLength
        {
            get { return m_WindowLength; }
        }

        public int RefDividerA
        {
            get { return m_RDA; }
        }

        public SyntParameters Synt(int n)
        {
            return m_Synt[n];
        }

        public IConvParameters Conv(int n)
        {
            return m_Conv[n];
        }

        public int BitSeqCoeff
        {
            get { return m_bitCf; }
        }

        public int BitSeqLength
        {
            get { return m_bitLen; }
        }

        public byte[] BitSeqTable
        {
            get { return m_bitTbl; }
        }

        public bool TestConsistency(bool CheckDiv)
        {

            bool incs = false;

            // First requirement is that two nonzero tone period counts among the first m_NFreq
            // differ by exactly 1, for example 5 and 6. Without such a pair the state is rejected.
            for (int i = 1; i < m_NFreq; i++)
            {
                for (int j = 0; j < i; j++)
                {
                    if (m_freqs[i] != 0 && m_freqs[j] != 0
                        && Math.Abs(m_freqs[i] - m_freqs[j]) == 1) incs = true;
                }
            }
            if (!incs) return false;
            // Channel i uses synthesizer i / 2. A configured channel needs a nonzero tone of the
            // same index within m_NFreq. A nonzero tone with index below 4 needs both its channel
            // and its synthesizer.
            for (int i = 0; i < 4; i++)
            {

                ConvParameters conv = m_Conv[i];
                SyntParameters synt = m_Synt[i / 2];
                if (conv != null)
                {
                    if (i >= m_NFreq) return false;
                    if (m_freqs[i] == 0) return false;
                }
                // Channels beyond the tone array have no tone to check.
                if (i < m_freqs.Length && m_freqs[i] != 0)
                {
                    if (conv == null || synt == null) return false;
                    // The tone, in units of the main frequency, minus the channel's NPeriods /
                    // WindowLength, minus the synthesizer's M / R / K must be within 1e-8 of zero,
                    // and K below 1 counts as 1. For example, RateCoeff 1, length 100 and 25
                    // periods give 0.25. That is matched by a channel with 20 of 400 plus a
                    // synthesizer with M 1 and R 5.
                    double freq = ((double)m_bitCf / (double)m_bitLen) * m_freqs[i];
                    freq -= (double)conv.NPeriods / (double)m_WindowLength;
                    freq -= (double)(synt.M) / (double)(synt.R) / Math.Max(1, synt.K);
                    if (Math.Abs(freq) > 1.0E-8)
                    {
                        return false;
                    }
                }
            }
            return true;

        }

        public double[] GetFrequencies()
        {

            // Returns exactly m_NFreq entries, and unused tones come out as 0.
            double[] frq = new double[m_NFreq];
            for (int i = 0; i < m_NFreq; i++)
            {
                frq[i] = m_freqs[i] * m_LFreq;
            }
            return frq;
        }

        /// <summary>
        /// Returns the positions of nonzero tones rather than their values, so periods {4, 0, 7}
        /// give {0, 2}.
        /// </summary>
        public int[] FreqsId()
        {
            int count = 0;
            for (int i = 0; i < m_NFreq; i++)
            {
                if (m_freqs[i] != 0) count++;
            }
            int[] ret = new int[count];
            int j = 0;
            for (int i = 0; i < m_NFreq; i++)
            {
                if (m_freqs[i] != 0) ret[j++] = i;
            }
            return ret;
        }

        public double GetFreq(int n)
        {
            return m_freqs[n] * m_LFreq;
        }

        public double GetDF(int n)
        {
            // A missing channel reports 0. Otherwise the result is the channel's period count
            // times the window step MainFrequency / WindowLength.
            if (m_Conv[n] == null) return 0.0;
            return (m_MainFrequency / m_WindowLength) * m_Conv[n].NPeriods;
        }
        #endregion
    }
}
