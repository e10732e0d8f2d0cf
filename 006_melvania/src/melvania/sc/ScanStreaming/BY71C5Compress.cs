/*
 * Builds a section in a caller-supplied native byte buffer out of packed 32-bit records.
 * StartSection writes a header at the start of the buffer: tag, length, point counter, converter
 * and encoder settings, two angle slots per encoder and the pack-format table. AddEncoder and
 * AddConvolutions check incoming records, update the header slots and the statistics, and hand
 * each accepted record to SaveRecord, which appends it with a 16-bit checksum. CloseSection then
 * patches the total length and point count and returns the byte size. Init must run before
 * StartSection, InitBuffer must supply a non-null buffer before records arrive, and SaveStatistics
 * reports counts kept across all sections since Init.
 */
using System;
using System.IO;

using melvania.sc.ScanStreaming;
using melvania.lib.StreamFormats;


namespace melvania.sc.ScanStreaming
{
    public class BY71C5Compress : IBY71C5Process
    {
        /// <summary>
        /// Marks an angle slot that has not received an encoder value yet; equals int.MinValue.
        /// </summary>
        const int NOANGLE = -0x7fffffff-1;
        unsafe byte* m_outptr;
        int m_outpos;
        int m_outlen;
        int m_NCh = 8;
        int m_NConv;
        int m_NEnc;
        int m_FMask;
        int m_WindowLength;
        int[] m_nPulse;
        int[] m_PackFormat;
        /// <summary>
        /// Per channel, the four bytes of its pack-format word, most significant at index 0:
        /// indices 0 and 1 are field widths minus one, chosen by a point's flag bit; indices 1 and
        /// 2 also feed Cvt; index 3 is the final left shift.
        /// </summary>
        int[,] m_lLen;
        int m_mtype;
        int m_tag;
        /// <summary>
        /// Byte offsets inside the buffer of the points counter and of the first encoder angle
        /// pair, set by StartSection.
        /// </summary>
        int m_CounterPlace;
        int m_AnglesPlace;
        int m_NPts;

        /// <summary>
        /// Per channel count of points whose flag bit was 0, kept across sections.
        /// </summary>
        int[] NShort;
        int NTotal;
        /// <summary>
        /// Total bits consumed by convolution records, used for the bits-per-point figure.
        /// </summary>
        long NLBit;

        public BY71C5Compress()
        {
        }
        public void Init(C5RecordV2Descriptor mtype, EncoderData _EncoderData, int tag)
        {
            m_mtype = mtype.RecordType;
            m_NConv = mtype.NFreq;
            m_NEnc = 2;
            m_FMask = (int)mtype.m_FreqMask;
            m_WindowLength = (int)mtype.getTimeMarkerFactor;
            m_nPulse = new int[]
            {
                _EncoderData.EncMirror,
                _EncoderData.EncPan
            };
            m_tag = tag;

            m_NCh = mtype.m_NCh;
            m_PackFormat = mtype.CprInfo;
            m_lLen = new int[m_NCh, 4];
            for (int i = 0; i < m_NCh; i++)
            {
                // Example: q = 0x0A0C0302 gives 10 at index 0, 12 at index 1, 3 at index 2 and a
                // shift of 2 at index 3.
                int q = m_PackFormat[mtype.ChType[i]];
                m_lLen[i, 3] = q & 0xFF;
                m_lLen[i, 2] = (q >> 8) & 0xFF;
                m_lLen[i, 1] = (q >> 16) & 0xFF;
                m_lLen[i, 0] = (q >> 24) & 0xFF;
            }

            NTotal = 0;
            NShort = new int[m_NCh];
        }
        public unsafe void InitBuffer(byte* buf, int buflen)
        {
            m_outptr = buf;
            if (m_outptr == null)
                throw new ApplicationException("Null Buffer Pointer in InitBuffer");
            m_outlen = buflen;
            m_outpos = 0;
        }
        public bool IsFull()
        {
            // Reports full while fewer than 65536 bytes remain, not only when the buffer is
            // exhausted.
            return m_outpos + 65536 >= m_outlen;
        }
        public unsafe bool CheckBuffer()
        {
            return m_outptr != null;
        }

        public unsafe void StartSection()
        {
            m_NPts = 0;
            // The header is always rewritten at the start of the buffer, so the previous section's
            // bytes must have been consumed before this call.
            int* iptr = (int*)m_outptr;
            m_outpos = 0;

            // Продвигаемся на S0-S1 (tag, length) + 8 (Rtype, Length)
            iptr[0] = m_tag;
            iptr[1] = 0; // length
            iptr[2] = 1;
            iptr[3] = 64;
            iptr[4] = 0; // points counter
            iptr[5] = m_NConv;
            iptr[6] = m_NEnc;
            iptr[7] = m_WindowLength;
            iptr[8] = m_FMask;
            for (int i = 0; i < m_NEnc; i++)
            {
                iptr[9 + i] = m_nPulse[i];
                // Both the first and the latest angle of each encoder start as NOANGLE until
                // AddEncoder fills them.
                iptr[9 + m_NEnc + 2 * i] = NOANGLE;
                iptr[9 + m_NEnc + 2 * i + 1] = NOANGLE;
            }

            int j = 9 + 3 * m_NEnc;
            iptr[j] = m_mtype;
            int len_pattern = m_PackFormat.Length;
            iptr[j + 1] = len_pattern;
            for (int i = 0; i < len_pattern; i++)
                iptr[j + i + 2] = m_PackFormat[i];

            // With two encoders and a 4-entry pack format: j = 15, kend = 21, records start at
            // byte 84, the angle pairs at byte 44, and word 3 becomes 68.
            int kend = (j + len_pattern + 2);
            m_AnglesPlace = (9 + m_NEnc) * 4;
            m_outpos = kend * 4;
            m_CounterPlace = 16;

            // длина для S1
            iptr[3] = (kend - 4) * 4;
        }
        /// <summary>
        /// Returns 0 and leaves the header unpatched when no convolution points were added, even if
        /// encoder records were written; otherwise word 1 gets the byte length after the tag and
        /// length words.
        /// </summary>
        public unsafe int CloseSection()
        {
            if (m_outptr == null ||
                m_NPts == 0)
                return 0;


            ((int*)m_outptr)[1] = m_outpos - 8;
            *((int*)(m_outptr + m_CounterPlace)) = m_NPts;

            return m_outpos;
        }
        public unsafe bool AddEncoder(uint[] rec)
        {
            if (m_outptr == null)
                throw new ApplicationException("Null Buffer Pointer in AddConvolutions");

            uint cnt = rec[0];
            // Bits 16–19 select the encoder; bits 24–30, the field SaveRecord uses as the word
            // count, must equal 3, and the encoder must be configured.
            int ch = (int)((cnt >> 16) & 15);
            int tp = (int)((cnt >> 24) & 127);
            if (tp != 3 || ch >= m_NEnc)
                return false;

            // Sign-extends the low 24 bits of the reading; a zero reading is rejected.
            int v = ((int)rec[1] << 8) >> 8;
            if (v == 0)
                return false;
            // Each encoder owns two ints: its first angle, then its latest unwrapped angle.
            int* p = (int*)(m_outptr + m_AnglesPlace + 8 * ch);
            if (*p == NOANGLE)
                *p = *(p + 1) = v;
            else
            {
                int mult = m_nPulse[ch];
                // Shifts the reading by the whole number of pulse periods closest to the previous
                // angle: with 1000 pulses, previous 1995 and reading 5, w = round(1.99) = 2 and
                // 2005 is stored.
                int w = (int)System.Math.Round((*(p + 1) - v) / (double)mult);
                *(p + 1) = v + w * mult;
            }

            SaveRecord(rec);
            return true;
        }
        /// <summary>
        /// Decodes only the first point of each channel into _firstPt; later points are walked just
        /// to count them and their flag-0 fields. On success the point count goes into the record
        /// header before it is saved.
        /// </summary>
        public unsafe bool AddConvolutions(uint[] rec, out int _np, int[] _firstPt)
        {
            _np = 0;
            int cnt = (int)((rec[0] >> 24) & 127);
            int ip = 1;
            int off = 0;
            uint pts = 1;
            // Fields are packed 31 bits per word starting at rec[1]; this is the bit position the
            // walk may not pass.
            int maxbit = 31 * (cnt - 1);

            int u = (int)rec[ip++];
            int v;
            int value;
            int nsign;

            for (int i = 0; i < m_NCh; i++)
            {
                nsign = m_lLen[i, 1] + 1;
                value = u;

                // A field that fits in the current word is shifted out, and reaching exactly 31
                // bits loads the next word; otherwise the next word's bits are ORed in above those
                // left over.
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
                // Keeps the low nsign bits, sign-extends them and drops the lowest, which is the
                // flag bit.
                value = (value << nsign) >> (nsign + 1);
                int q = BY71C5StatProcess.Cvt(value, m_lLen[i, 1], m_lLen[i, 2]) << m_lLen[i, 3];
                _firstPt[i] = q / 2;
            }

            // ip steps back to the word that holds bit offset off, and pts already counts the
            // first point. Each later point has a flag bit per channel: 0 selects width
            // m_lLen[i,0]+1 and 1 selects m_lLen[i,1]+1.
            for (ip--; ip < cnt - 2; )
            {
                for (int i = 0; i < m_NCh; i++)
                {
                    v = (int)((rec[ip] >> off) & 1);
                    if (v == 0)
                        NShort[i]++;

                    off += m_lLen[i, v] + 1;
                    if (off >= 31)
                    {
                        off -= 31;
                        ip++;
                    }
                }
                pts++;
                // Returning here leaves the point and bit totals unchanged for this record.
                if ((ip - 1) * 31 + off > maxbit)
                    return false;
            }
            m_NPts += (int)pts;
            NTotal += (int)pts;
            NLBit += ((ip - 1) * 31) + off;

            // Bits 16–22 of the caller's header word are replaced by the point count.
            rec[0] = (rec[0] & ~(127u << 16)) | (pts << 16);
            _np = (int)pts;
            if (_np == 0)
                return false;

            if (m_outptr == null)
                throw new ApplicationException("Null Buffer Pointer in AddConvolutions");
            SaveRecord(rec);

            return true;
        }

        /// <summary>
        /// Appends cnt words and rewrites the low 16 bits of rec[0] in the caller's array with a
        /// checksum: the sum, over words 1 to cnt−1, of each word plus its high half. Without a
        /// buffer or enough room the record is skipped without error.
        /// </summary>
        public unsafe void SaveRecord(uint[] rec)
        {
            if (m_outptr == null)
                return;

            int cnt = (int)((rec[0] >> 24) & 127);
            if (m_outpos + 4 * cnt > m_outlen)
                return;

            uint s = 0;
            for (int i = 1; i < cnt; i++)
                s += rec[i] + (rec[i] >> 16);

            rec[0] = (rec[0] & ~65535u) | (s & 65535u);

            uint* outrec = (uint*)(m_outptr + m_outpos);
            if (outrec == null)
                throw new ApplicationException("Null Buffer Pointer in SaveRecord");

            for (int i = 0; i < cnt; i++)
                outrec[i] = rec[i];

            m_outpos += 4 * cnt;
        }
        public void SaveStatistics(TextWriter tw)
        {
            double ntotal = NTotal;
            string s = "";
            for (int i = 0; i < m_NCh / 2; i++)
            {
                // Channel i is paired with channel i + m_NCh/2, so 8 channels give four columns,
                // pairs (0,4) to (3,7), each as a share of 2·NTotal.
                double sh = (NShort[i] + NShort[i + m_NCh / 2]) / (ntotal * 2) * 100;
                s += String.Format(" {0:F2}%", sh);
            }

            tw.WriteLine("NPoints={0}, Bits per point={1:F3}, Short records:{2}", NTotal, NLBit / ntotal, s);
        }
    }
}
