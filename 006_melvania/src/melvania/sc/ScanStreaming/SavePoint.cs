/*
 * Bit-level compression coders used by BY71Compressor: values are rounded, delta-coded and written
 * as variable-length codes into 32-bit words over a raw byte buffer. SaveD2 sends second
 * differences and SaveD1 first differences through a VarCprWrite, which picks a short code for
 * small values and otherwise a 2-bit zero tag plus a full-width value; BitWStream packs those
 * codes most-significant bit first. SavePoint groups four SaveD2 coders per convolution channel
 * and SaveAngle a pulse and a time coder per encoder. Init resets each coder's history to zero,
 * and BY71Compressor.StartSection calls it for the channels of every new section.
 */
using System;

using melvania.sc.ScanLib;

namespace melvania.sc.ScanStreaming
{
    class SavePoint
    {
        internal SaveD2 CSX, CSY, CBX, CBY;

        internal SavePoint(Int32 snb, Int32 snl, Int32 snc, Int32 bnb, Int32 bnl, Int32 bnc)
        {
            CSX = new SaveD2(snb, snl, snc);
            CSY = new SaveD2(snb, snl, snc);
            CBX = new SaveD2(bnb, bnl, bnc);
            CBY = new SaveD2(bnb, bnl, bnc);
        }

        internal void Init(Int32 snb, Int32 snl, Int32 snc, Int32 bnb, Int32 bnl, Int32 bnc)
        {
            CSX.Init(snb, snl, snc);
            CSY.Init(snb, snl, snc);
            CBX.Init(bnb, bnl, bnc);
            CBY.Init(bnb, bnl, bnc);
        }
    }
    class SaveAngle
    {
        internal SaveD2 CPulse;
        internal VarCprWrite CTime;

        internal SaveAngle(Int32 nhtime, Int32 nltime, Int32 nctime, Int32 nbpulse, Int32 ncpulse)
        {
            // Pulses are second-differenced with no extra shift, while times are written directly,
            // not differenced, rounded by their own nltime shift.
            CPulse = new SaveD2(nbpulse, 0, ncpulse);
            CTime = new VarCprWrite(nhtime, nltime, nctime);
        }

        internal void Init(Int32 nhtime, Int32 nltime, Int32 nctime, Int32 nbpulse, Int32 ncpulse)
        {
            CPulse.Init(nbpulse, 0, ncpulse);
            CTime.Init(nhtime, nltime, nctime);
        }
    }
    class SaveD1
    {
        private VarCprWrite m_sw;
        private Int32 last, nb, nl, nss;

        internal SaveD1(Int32 _nb, Int32 _nl, Int32 _nc)
        {
            m_sw = new VarCprWrite(_nb, 0, _nc);
            nb = _nb;
            nl = _nl;
            // nss is half of 2^nl, so (s + nss) >> nl rounds to nearest with halves going up; with
            // nl 2, 5 becomes 1 and 6 becomes 2.
            nss = (1 << nl) >> 1;

        }

        internal void Write(BitWStream bw, Int32 s)
        {
            s = (s + nss) >> nl;
            m_sw.Write(bw, s - last);
            last = s;
        }

        internal void Init(Int32 _nb, Int32 _nl, Int32 _nc)
        {
            m_sw.Init(_nb, 0, _nc);
            nb = _nb;
            nl = _nl;
            nss = (1 << nl) >> 1;
            last = 0;
        }
    }
    class SaveD2
    {
        private VarCprWrite m_sw;
        private Int32 last1, last2, nb, nl, nss;
        public Int32 CBits { get { return m_sw.NCpr; } }

        internal SaveD2(Int32 _nb, Int32 _nl, Int32 _nc)
        {
            m_sw = new VarCprWrite(_nb, 0, _nc);
            nb = _nb;
            nl = _nl;
            nss = (1 << nl) >> 1;
        }

        internal void Init(Int32 _nb, Int32 _nl, Int32 _nc)
        {
            m_sw.Init(_nb, 0, _nc);
            nb = _nb;
            nl = _nl;
            nss = (1 << nl) >> 1;
            last1 = last2 = 0;
        }

        internal void Write(BitWStream bw, Int32 s)
        {
            s = (s + nss) >> nl;
            // Sends s - 2*last1 + last2; with nl 0, inputs 10, 13, 17 write 10, -7, 1, and a
            // steady slope writes zeros.
            m_sw.Write(bw, s - (2 * last1) + last2);
            last2 = last1;
            last1 = s;
        }
    }

    public unsafe class MFCprBits
    {
        /// <summary>
        /// B fields are the long-form widths (NH) and C fields the short-code widths (NCpr) that
        /// BY71Compressor configures; it also uses 32 minus BSignal or BBase as the rounding shift
        /// for signal and base values, and 10 minus BAngTime as the time shift.
        /// </summary>
        public static Int32 BSignal = 21;
        public static Int32 BBase = 16;
        public static Int32 BAngTime = 7;
        public static Int32 BAngPulses = 24;

        public static Int32 CSignal = 12;
        public static Int32 CBase = 5;
        public static Int32 CAngTime = 0;
        public static Int32 CAngPulses = 0;
    }

    public unsafe class BitWStream
    {
        unsafe private byte* buf;
        private Int32 LBuf, ptr, sh, last;

        public BitWStream()
        {
        }

        unsafe public void Init(byte* _buf, Int32 buflen, Int32 bstart)
        {
            buf = _buf;
            // LBuf is rounded down to a multiple of 4 so whole-word stores stay inside the buffer;
            // bits start at byte offset bstart, and sh 32 marks an empty pending word.
            LBuf = buflen & ~3;
            ptr = bstart;
            last = 0;
            sh = 32;
        }

        unsafe public void Write(Int32 val, Int32 nb)
        {
            // val must have no bits above nb. A fresh word with Write(5, 3) puts 101 in the top
            // three bits and leaves sh at 29; a code crossing a word end finishes the current word
            // with its high bits and starts the next with its low ones.
            sh -= nb;
            if (sh < 0)
            {
                last |= (Int32)((UInt32)val >> (-sh));
                *(Int32*)(buf + ptr) = last;
                ptr += 4;
				if (ptr == LBuf) 
				{
					ptr = 0;
					throw new Exception("Compressed stream overflow");
				}
                last = 0;
                sh += 32;
            }
            last |= (val << sh);
        }

        unsafe public Int32 Close()
        {
            // Flushes a partly filled word, its unused low bits zero; the result is the byte
            // offset from the buffer start, header bytes before bstart included.
            if (sh != 32)
            {
                *(Int32*)(buf + ptr) = last;
                ptr += 4;
            }
            return ptr;
        }


        /// <summary>
        /// Returns data counter value in bytes
        /// </summary>
        public Int32 Count
        {
            get
            {
                // Counts flushed words only, so while a word is pending it is 4 bytes below what
                // Close would return.
                return ptr;
            }
        }
    }

    public class VarCprWrite
    {
        public const int NPORT = 0;
        private Int32 NHBit, NLBit, dh, hmask, cmask;
        public Int32 NCpr;
        UInt32 VL, VH;

        public VarCprWrite(Int32 NH, Int32 NL, Int32 _NCpr)
        {
            Init(NH, NL, _NCpr);
        }

        public void Init(Int32 NH, Int32 NL, Int32 _NCpr)
        {
            NHBit = NH;
            NLBit = NL;
            if (NLBit > 0) dh = (1 << (NLBit - 1));
            // 32 needs its own case because a C# int shift by 32 is taken modulo 32 and would
            // yield a zero mask.
            hmask = (NHBit == 32) ? -1 : (1 << NHBit) - 1;
            // Computed from the new width passed in, before it is stored in NCpr below.
            cmask = (1 << (_NCpr + 2)) - 1;

            NCpr = _NCpr;
            InitMargins();
        }

        private void InitMargins()
        {
            Int32 vl, vh;
            if (NCpr == 0)
            {
                vl = -1;
                vh = 2;
            }
            else
            {
                vh = 3 << (NCpr - 1);
                vl = -vh;
            }

            vl += hmask + 1;
            VL = (UInt32)vl;
            VH = (UInt32)vh;

        }

        public void Write(BitWStream bw, Int32 s)
        {
            // dh adds half a step before the shift; with NL 3, as for encoder times, 12 becomes 2.
            if (NLBit != 0)
                s = (s + dh) >> NLBit;

            UInt32 v = (UInt32)(s & hmask);
            if (v >= VL || v < VH)
            {
                // s - VH maps the short range onto values whose top two bits are never 00, which
                // is left as the long-form tag. With NCpr 5 and NH 16, VH is 48 and VL is 65488: s
                // 10 writes (10 - 48) & 127 = 90 in 7 bits, while s 100 writes 00 then 100 in 16
                // bits.
                bw.Write(((int)(s - VH) & cmask), NCpr + 2);
            }
            else
            {
                bw.Write(0, 2);
                bw.Write((int)v, NHBit);
            }
        }

    }
}
