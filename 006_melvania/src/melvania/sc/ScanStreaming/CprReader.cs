/*
 * BY71C5StatProcess decodes packed convolution records into per-point calls on an IBY71Processor
 * instead of copying them into a buffer, and TiltCollector is a processor that fits tilt readings
 * against pan angle. The stat process routes each decoded channel value into a slot of a
 * frequency-ordered array, then calls AddTime and one AddConvolution per frequency for every
 * point; encoder records become AddEncoder calls and tilt records AddTilt calls. TiltCollector
 * sums normal equations between StartSection and CloseSection, which solves them into six
 * coefficients read with GetResult.
 */
using System;
using System.IO;
using System.Collections.Generic;

using melvania.lib.Streaming;
using melvania.lib.StreamFormats;
using System.Threading;

namespace melvania.sc.ScanStreaming
{
    internal class BY71C5StatProcess : IBY71C5Process
    {
        /// <summary>
        /// Receives every decoded value; SetStatProcessor must set it before any section or record
        /// call.
        /// </summary>
        IBY71Processor m_proc;
        int m_NConv;
        int m_FMask;
        int m_WindowLength;
        int m_NCh = 8;

        int[] m_ChFormat;
        int[] m_ChMap;
        /// <summary>
        /// Running value per channel, kept across records, so a delta-coded first point builds on
        /// the previous record's last one.
        /// </summary>
        int[] m_LastPoint;
        int m_NFr;

        /// <summary>
        /// Four ints per frequency, filled through m_ChMap and passed to AddConvolution.
        /// </summary>
        int[] m_OutPoint;


        public void Init(C5RecordV2Descriptor mtype, EncoderData _EncoderData, int tag)
        {
            m_NConv = mtype.MaxNFreq;
            m_FMask = (int)mtype.m_FreqMask;
            m_WindowLength = (int)mtype.getTimeMarkerFactor;
            m_NCh = mtype.m_NCh;
            m_NFr = mtype.NFreq;

            m_ChFormat = new int[m_NCh];
            for (int i = 0; i < m_NCh; i++)
                m_ChFormat[i] = mtype.CprInfo[mtype.ChType[i]];

            m_LastPoint = new int[m_NCh];
            m_OutPoint = new int[m_NFr * 4];
            // Even slots start at a fixed non-zero value and odd slots at 0; slots no channel maps
            // to keep them.
            for (int i = 0; i < m_NFr * 4; i += 2)
            {
                m_OutPoint[i] = 0x13880000;
                m_OutPoint[i + 1] = 0;
            }

            // Each frequency bit set in m_FMask takes the next block of four slots, in order bit
            // 0, bit 2, then bit 1 for type 5 or bits 3 and 1 otherwise; an unset bit leaves a
            // base of -4, so its channels map to negative slots and are discarded.
            int nn = -4;
            int r0 = (m_FMask & 1) == 0 ? -4 : (nn += 4);
            int r1 = (m_FMask & 4) == 0 ? -4 : (nn += 4);

            if (mtype.RecordType == 5)
            {
                int r2 = (m_FMask & 2) == 0 ? -4 : (nn += 4);

                // Example, m_FMask = 5: r0 = 0, r1 = 4, r2 = -4 gives {-3, 1, 5, -1, -4, 0, 4,
                // -2}, so only channels 1, 2, 5 and 6 reach the output.
                m_ChMap = new int[] { r2 + 1, r0 + 1, r1 + 1, r2 + 3, r2, r0, r1, r2 + 2 };
            }
            else
            {
                int r3 = (m_FMask & 8) == 0 ? -4 : (nn += 4);
                int r2 = (m_FMask & 2) == 0 ? -4 : (nn += 4);

                m_ChMap = new int[] { r2 + 1, r0 + 1, r1 + 1, r3 + 1, r2 + 3, r2, r0, r1, r3, r2 + 2 };
            }
        }

        public unsafe void InitBuffer(byte* buf, int buflen)
        {
        }
        public bool CheckBuffer()
        {
            return true;
        }
        public bool IsFull()
        {
            return false;
        }

        public void StartSection()
        {
            m_proc.StartSection(0, m_NFr, 0, 0, 0, m_WindowLength);
        }
        public int CloseSection()
        {
            return m_proc.CloseSection();
        }
        public bool AddEncoder(uint[] rec)
        {
            uint cnt = rec[0];
            int ch = (int)((cnt >> 16) & 15);
            int tp = (int)((cnt >> 24) & 127);
            // Accepts encoder channels 0–3 and forwards the value with time 0.
            if (tp != 3 || ch >= 4)
                return false;

            int v = ((int)rec[1] << 8) >> 8;
            if (v == 0)
                return false;

            m_proc.AddEncoder(ch, 0, v);
            return true;
        }
        public void SaveRecord(uint[] rec)
        {
            uint tag = rec[0] >> 16;
            // Forwards only tilt records: header bits 16–23 equal to 0x55 and rec[1]'s top byte 1.
            // Words 4 and 6 are read as 24-bit offset binary: adding 2^23 and sign-extending maps
            // 0x800000 to 0 and 0 to -8388608.
            if ((tag & 0xFF) == 0x55 && (rec[1] >> 24) == 1)
                m_proc.AddTilt((int)((rec[4] + 8388608) << 8) >> 8, (int)((rec[6] + 8388608) << 8) >> 8);
        }

        public void SaveStatistics(TextWriter tw)
        {

        }

        public bool AddConvolutions(uint[] rec, out int _np, int[] _firstPt)
        {
            // Each call blocks the calling thread for 5 ms before decoding.
            Thread.Sleep(5);

            _np = 0;
            int cnt = (int)((rec[0] >> 24) & 127);
            // The record's last word is the time of its first point; each later point is
            // m_WindowLength later.
            int time0 = (int)rec[cnt - 1];
            int ip = 1;
            int off = 0;
            int u = (int)rec[ip++];

            while (ip < cnt - 1)
            {
                for (int i = 0; i < m_NCh; i++)
                {
                    int fmt = m_ChFormat[i];
                    int v = u & 1;
                    // The flag bit picks the field width: the format's top byte plus one for 0,
                    // its second byte plus one for 1.
                    int nsign = ((v == 0 ? (fmt >> 24) : (fmt >> 16)) & 255) + 1;
                    int value = u;

                    if (off + nsign <= 31)
                    {
                        u >>= nsign;
                        off += nsign;
                        if (off == 31)
                        {
                            off = 0;
                            u = (int)rec[ip++];
                        }
                    }
                    else
                    {
                        u = (int)rec[ip++];
                        value |= (u << (31 - off));
                        off += nsign - 31;
                        u >>= off;
                    }
                    nsign = 32 - nsign;
                    value = (value << nsign) >> (nsign + 1);
                    // Flag-0 fields are deltas on the running value; flag-1 fields replace it.
                    if (v == 0) m_LastPoint[i] += value; else m_LastPoint[i] = value;
                    // Cvt expands using the second and third bytes, and the low byte is the final
                    // left shift; half the result is output.
                    int q = Cvt(m_LastPoint[i], (fmt >> 16) & 255, (fmt >> 8) & 255) << (fmt & 255);
                    if (m_ChMap[i] >= 0)
                        m_OutPoint[m_ChMap[i]] = q / 2;
                    // Only the record's first point is copied to _firstPt.
                    if (_np == 0 && _firstPt != null)
                        _firstPt[i] = q / 2;
                }

                m_proc.AddTime(time0);
                for (int i = 0; i < m_NFr; i++)
                    m_proc.AddConvolution(i, m_OutPoint[4 * i + 0], m_OutPoint[4 * i + 1], m_OutPoint[4 * i + 2], m_OutPoint[4 * i + 3]);

                time0 += m_WindowLength;
                _np++;
            }
            return true;
        }

        /// <summary>
        /// Sign-extends a from nb bits; with m &gt; 0, magnitudes from 2^(m+1) up are treated as
        /// exponent and mantissa and expanded. For m = 2 and a = 13: 13 &gt;&gt; 2 = 3, j1 = 2,
        /// mantissa 4 | 1 = 5, result 11 &lt;&lt; 1 = 22. Magnitudes below 8 pass unchanged.
        /// </summary>
        public static int Cvt(int a, int nb, int m)
        {
            nb = 32 - nb;
            a = (a << nb) >> nb;

            if (m == 0)
                return a;

            int sgn = a < 0 ? -1 : 0;
            // XOR with -1 is the one's complement, so -1 becomes 0 and the same XOR restores it.
            a ^= sgn; // abs

            int j1 = (a >> m) - 1;
            if (j1 <= 0)
                return a ^ sgn;

            m = 1 << m;
            a = m | (a & (m - 1));
            return (((2 * a + 1) << (j1 - 1)) ^ sgn);
        }

        internal void SetStatProcessor(IBY71Processor _proc)
        {
            m_proc = _proc;
        }
    }

    public class TiltCollector : IBY71Processor
    {
        int NPanEnc;
        /// <summary>
        /// Augmented 3x5 normal-equation matrix: columns 0–2 for the terms 1, cosine and sine of
        /// the pan angle, columns 3 and 4 for the two tilt readings.
        /// </summary>
        double[,] M;
        double[] line;
        double[] result;
        int nt;
        bool qHavePan;
        double plast;


        public TiltCollector(EncoderData _data)
        {
            NPanEnc = _data.EncPan;
            line = new double[5];
            M = new double[3, 5];
            nt = 0;
            qHavePan = false;
        }

        public unsafe void InitBuffer(byte* buf, int buflen)
        {
            M = new double[3, 5];
            nt = 0;
            qHavePan = false;
        }

        public bool IsFull()
        {
            return false;
        }
        public virtual void StartSection(int rType, int nc, int ne, int npMirror, int npPan, int lPoint)
        {
            M = new double[3, 5];
            nt = 0;
            qHavePan = false;
        }

        /// <summary>
        /// Gauss-Jordan elimination with partial pivoting leaves in columns 3 and 4 the constant,
        /// cosine and sine coefficients for tilt0 (result 0–2) and tilt1 (result 3–5). Without
        /// samples the result is null; the return value is always 0.
        /// </summary>
        public int CloseSection()
        {
            if (nt == 0)
            {
                result = null;
                return 0;
            }
            for (int i = 0; i < 3; i++)
            {
                double x = Math.Abs(M[i, i]);
                int q = i;
                for (int j = i + 1; j < 3; j++)
                {
                    double y = Math.Abs(M[j, i]);
                    if (y > x)
                    {
                        q = j;
                        x = y;
                    }
                }
                for (int j = 0; j < 5; j++)
                {
                    x = M[i, j];
                    M[i, j] = M[q, j];
                    M[q, j] = x;
                }
                x = M[i, i];
                for (int j = 0; j < 5; j++)
                    M[i, j] /= x;

                for (int k = 0; k < 3; k++)
                {
                    if (k == i)
                        continue;
                    x = M[k, i];
                    for (int j = 0; j < 5; j++)
                        M[k, j] -= x * M[i, j];
                }
            }
            result = new double[6];
            result[0] = M[0, 3];
            result[1] = M[1, 3];
            result[2] = M[2, 3];
            result[3] = M[0, 4];
            result[4] = M[1, 4];
            result[5] = M[2, 4];

            return 0;
        }

        public void AddTime(int time)
        {
        }
        public void AddConvolution(int ch, int sx, int sy, int bx, int by)
        {
        }
        public void AddEmptyConvolution(int ch)
        {
        }

        public void AddEncoder(int ch, int tim, int val)
        {
            // Only channel 1 is used, as the fraction of a turn val / EncPan; each AddTilt uses
            // the latest reading.
            if (ch == 1)
            {
                qHavePan = true;
                plast = (double)val / NPanEnc;
            }
        }

        public void AddEmptyEncoder(int ch)
        {
        }

        public void AddTilt(int tilt0, int tilt1)
        {
            // Tilt samples before the section's first pan reading are dropped.
            if (!qHavePan)
                return;
            double a = plast * 3.1415926535897932384626433832795 * 2;
            line[0] = 1;
            line[1] = Math.Cos(a);
            line[2] = Math.Sin(a);
            line[3] = tilt0;
            line[4] = tilt1;
            // Adds the row's outer product to the first three rows: sums of products of the basis
            // terms with each other and with both tilts.
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 5; j++)
                    M[i, j] += line[i] * line[j];
            nt++;
        }
        public void SetSectionType(int tp)
        {
        }

        public double[] GetResult()
        {
            return result;
        }


        public void InitFormat(List<C5RecordV2Descriptor> mtype)
        {
            throw new NotSupportedException();
        }

        public unsafe void ProcessBuffer(uint* buf, int count)
        {
            throw new NotSupportedException();
        }
    }
}
