using System;

using melvania.sc.ScanLib;
using melvania.lib.Streaming;
using melvania.lib.StreamFormats;
using melvania.lib.Gen;

namespace melvania.sc.ScanStreaming
{
    /// <summary>
    /// Writes one record per section into a caller-owned byte buffer: a header of int words, then
    /// per packet a time word, the convolution points and the encoder samples, either raw or
    /// bit-packed through BitWStream.
    /// </summary>
    public unsafe class BY71Compressor : IBY71Processor
    {
        /// <summary>
        /// Compressor arrays are sized once in the constructor, so StartSection must not be given
        /// more than 4 convolution points or 4 encoders.
        /// </summary>
        private const int MaxNConv = 4;
        private const int MaxNEnc = 4;
        /// <summary>
        /// Marks an encoder slot that has not yet received an angle in the current section.
        /// </summary>
        private const int NOANGLE = int.MinValue;

        #region SampleBuffer

        unsafe private byte* m_outptr;	// Pointer to output buffer
        private int m_outpos;		// Current output position in bytes
        private int m_outlen;		// Output buffer length in bytes
        #endregion

        private int m_CounterPlace;		// position of counter in data

        private int m_Counter;			// Counter
        private int m_NConv;			// Number of convolution points
        private int m_NEnc;				// Number of encoders

        private SavePoint[] m_SPoint = null;	/* Convolution points */
        private SaveAngle[] m_SAngle = null;	/* Convolution points */
        private SaveD2 m_STime;		/* Invertinterval */
        private BitWStream m_Outstr;

        private int m_AnglesPlace;		// position of first encoder angles in array
        private int lasttime = 0;

        private bool m_isCompressed = false;
        int maxEncTime = 0;
        int emptyEncTime = 0;
        /// <summary>
        /// Kept in ushort range by the cast in AddTime; it is written but not read anywhere in this
        /// class.
        /// </summary>
        int dtime = 400; // Imitation

        public BY71Compressor(bool _isCompressed)
        {
            m_isCompressed = _isCompressed;
            if (m_isCompressed)
            {
                CreateCompressors();
            }
        }

        #region Buffers Management

        /// <summary>
        /// Must be called before StartSection, which writes the header straight through this
        /// pointer.
        /// </summary>
        unsafe public void InitBuffer(byte* buf, int buflen)
        {
            m_outptr = buf;
            m_outlen = buflen;
            m_outpos = 0;
        }

        /// <summary>
        /// Return occupied buffer size in bytes taking compression into account
        /// </summary>
        int GetBytesCount()
        {
            if (!m_isCompressed)
                return m_outpos;
            return m_Outstr.Count;
        }

        /// <summary>
        /// Checks if buffer is full
        /// </summary>
        /// <returns>true if buffer is full</returns>
        public bool IsFull()
        {
            // Worst-case size of one more packet, doubled as a margin: time 4 bytes, 16 bytes per
            // convolution point, 6 bytes per encoder. For nc=2, ne=2 this is (4+32+12)*2 = 96
            // bytes.
            int delta = ((4 +  // time 
                m_NConv * 4 * 4 + // convolution 
                m_NEnc * 3 * 2) * 2); // Angle increment
            // In compressed mode the size comes from the bit stream, so bits still pending in the
            // stream's last partial word are not counted yet.
            return (GetBytesCount() + delta >= m_outlen);
        }
        #endregion
        /// <summary>
        /// called before new response start is recorded
        /// </summary>
        /// <param name="rType">response type</param>
        /// <param name="nc">convolution points number</param>
        /// <param name="ne">encoders number</param>
        /// <param name="npMirror">That many packets ('Time' words) to "mirror"</param>
        /// <param name="npPan">That many packets ('Time' words) to read from the bottom</param>
        /// <param name="lPoint">Length of convolution point data in words</param>
        public unsafe void StartSection(int rType, int nc, int ne, int npMirror, int npPan, int lPoint)
        {
            // These counts drive the header layout and how many slots IsFull reserves, so they
            // must match the number of Add calls per packet.
            m_NConv = nc;
            m_NEnc = ne;
            m_Counter = 0;

            int* ptr = (int*)m_outptr; // Buffer start
            m_outpos = 0;

            // Standard record header
            ptr[0] = rType; 	//Section type
            ptr[1] = 0;	// length (to be filled in on closing section)
            ptr[2] = 4; // What follows is interpreted as time
            // Byte offset past the header and the two angle words per encoder: for ne=2 this is
            // (6+6)*4 = 48.
            ptr[3] = ((6 + 3 * ne) * 4); // Convolution offset

            ptr[4] = 0; // Hour - currently unused
            ptr[5] = nc;		// nconv
            ptr[6] = ne;		// nenc
            ptr[7] = lPoint;	//l point
            ptr[8] = 0;			// zero word
            ptr[9] = npMirror;
            ptr[10] = npPan;

            // Flag used to define whether fan angle check should be
            // performed for particular encoder in this revcord
            ptr[9 + ne] = -1;

            // Scanning offset hard encoders
            m_AnglesPlace = ((10 + ne) * 4);
            // Each encoder gets two words, a start angle and a corrected angle, both reset to
            // NOANGLE so the first AddEncoder records the start.
            for (int i = 0; i < (2 * ne); i++)
            {
                ptr[10 + ne + i] = NOANGLE;
            }

            // Time values start
            m_outpos = ((10 + 3 * ne) * 4);

            // position of counter (on closing section written to word 4)
            m_CounterPlace = 16;

            // The compression parameters are written into the record right after the header so
            // that a reader can rebuild the same decoders; the order and packing here must match.
            if (m_isCompressed)
            {
                int p = m_outpos / 4;

                // Initializing time 
                int parb = 0;
                // Resets the time predictor so every section decodes on its own without the
                // previous one.
                m_STime.Init(31, 0, parb);

                ptr[p] = (int)(31 + (parb << 16)); // _sTime
                int cb = MFCprBits.BSignal;
                int cbc = 32 - cb;
                int cc = MFCprBits.CSignal;

                int bb = MFCprBits.BBase;
                int bbc = 32 - bb;
                int cbb = MFCprBits.CBase;

                // XPCP point 1 and 2 high and low
                for (int i = 0; i < nc; i++)
                    m_SPoint[i].Init(cb, cbc, cc, bb, bbc, cbb);

                // Carry on where we left off above
                // XPCP point 1 high, low and compression parameters, 2nd H,L, CP
                ptr[p + 1] = (int)((cc << 16) + (cbc << 8) + cb);
                ptr[p + 2] = (int)((cbb << 16) + (bbc << 8) + bb);

                int pulse = MFCprBits.CAngPulses;
                int bmsx = MFCprBits.BAngTime;
                int tilt = 10 - bmsx;
                int ctme = MFCprBits.CAngTime;
                for (int i = 0; i < ne; i++)
                    m_SAngle[i].Init(bmsx, tilt, ctme, MFCprBits.BAngPulses, pulse);

                ptr[p + 3] = (int)(bmsx + (tilt << 8) + (ctme << 16));
                ptr[p + 4] = (int)(MFCprBits.BAngPulses + (pulse << 16));

                // Accounts for the five parameter words written at p..p+4, and moves the data
                // offset in the header past them.
                m_outpos += 20;
                ptr[3] += 20;

                // The bit stream starts after the parameter words and from here on owns the write
                // position; m_outpos is refreshed only by CloseSection.
                m_Outstr.Init(m_outptr, m_outlen, m_outpos);

                // Largest encoder time that can be encoded; the value one step above it is kept
                // free to mark an empty encoder. With bmsx=7, tilt=3: max = 126<<3 = 1008, empty =
                // 127<<3 = 1016.
                maxEncTime = ((1 << bmsx) - 2) << tilt;
                emptyEncTime = ((1 << bmsx) - 1) << tilt;
            }
        }

        public unsafe int CloseSection()
        {
            if (m_isCompressed)
            {
                // Flushes the partially filled last word, so the returned length always covers
                // every written bit.
                m_outpos = m_Outstr.Close();
            }

            ((int*)m_outptr)[1] = m_outpos - 8; // Do not account for Size and Type
            *(int*)(m_outptr + m_CounterPlace) = m_Counter;
            return m_outpos;
        }

        public unsafe void AddTime(int time)
        {
            m_Counter++;
            if (m_isCompressed)
            {
                // Time is encoded as a second difference, so packets must be added in order and
                // without skipping.
                m_STime.Write(m_Outstr, time);
            }
            else
            {
                *(int*)(m_outptr + m_outpos) = time;
                m_outpos += 4;
            }

            if (lasttime != 0)
                dtime = (ushort)(time - lasttime);
            lasttime = time;
        }

        public unsafe void AddConvolution(Int32 ch,
            Int32 _sx, Int32 _sy, Int32 _bx, Int32 _by)
        {
            double mx, my, nn;

            // The sides are crossed on purpose: mx comes from _by and my from _bx, which define
            // the rotation applied below.
            mx = 2 * _by;
            my = 2 * _bx;
            nn = 2 * _sy;

            double tmpSX, tmpSY, len;

            tmpSY = 2 * _sx;
            // Rotates (Sx, Sy) by the angle of the (Bx, By) vector. With a zero vector, len is 0
            // and the values stay unrotated.
            if (mx != 0.0 || my < 0.0)
            {
                len = Math.Sqrt(my * my + mx * mx);
                if (len != (double)0.0)
                {
                    tmpSX = (tmpSY * my + nn * mx) / len;
                    nn = (nn * my - tmpSY * mx) / len;
                    tmpSY = tmpSX;
                }
            }

            // Clamps just below int range so the cast to Int32 cannot overflow after doubling and
            // rotating.
            const double D32LimAcc = 2147418112.0;
            Int32 i_Sxp1 = (Int32)Math.Max(
                -D32LimAcc,
                Math.Min(D32LimAcc, tmpSY));

            Int32 i_Syp1 = (Int32)Math.Max(
                -D32LimAcc,
                Math.Min(D32LimAcc, nn));

            Int32 bx = 2 * _bx;
            Int32 by = 2 * _by;

            if (m_isCompressed)
            {
                SavePoint sp = m_SPoint[ch];
                sp.CSX.Write(m_Outstr, i_Sxp1);
                sp.CSY.Write(m_Outstr, i_Syp1);
                sp.CBX.Write(m_Outstr, bx);
                sp.CBY.Write(m_Outstr, by);
            }
            else
            {
                Int32* outp = (Int32*)(m_outptr + m_outpos);
                outp[0] = i_Sxp1;
                outp[1] = i_Syp1;
                outp[2] = bx;
                outp[3] = by;

                m_outpos += (4 * 4);
            }
        }

        /// <summary>
        /// A gap still goes through the predictors as zeros, so the decoder's state stays in step
        /// with the writer.
        /// </summary>
        public unsafe void AddEmptyConvolution(Int32 ch)
        {
            if (m_isCompressed)
            {
                SavePoint sp = m_SPoint[ch];
                sp.CSX.Write(m_Outstr, 0);
                sp.CSY.Write(m_Outstr, 0);
                sp.CBX.Write(m_Outstr, 0);
                sp.CBY.Write(m_Outstr, 0);
            }
            else
            {
                Int32* outp = (Int32*)(m_outptr + m_outpos);
                outp[0] = 0;
                outp[1] = 0;
                outp[2] = 0;
                outp[3] = 0;

                m_outpos += (4 * 4);
            }
        }

        public unsafe void AddEncoder(Int32 ch, Int32 tim, Int32 val)
        {
            if (m_isCompressed)
            {
                // Clamped to maxEncTime so a real sample can never be read back as the
                // empty-encoder marker.
                tim = Math.Max(0, Math.Min(maxEncTime, tim));
                m_SAngle[ch].CTime.Write(m_Outstr, tim);
                m_SAngle[ch].CPulse.Write(m_Outstr, val);
            }
            else
            {
                *(UInt16*)(m_outptr + m_outpos) = (UInt16)tim; // Angle time
                m_outpos += 2;
                *(Int32*)(m_outptr + m_outpos) = (Int32)val; // Angle value
                m_outpos += 4;
            }

            /* Check angle drift */

            /* Position of start angle POI */
            Int32* outp = (Int32*)(m_outptr + m_AnglesPlace) + 2 * ch;
            if (*outp == NOANGLE)
                *outp = *(outp + 1) = val;
            else
            {
                // Reads the encoder's pulse count per turn from the section header and uses it as
                // the period; val is moved by whole periods towards the last saved angle. Example:
                // period 1000, last 950, val 30 gives round(0.92)=1, so 1030 is saved. The raw
                // sample written above stays unchanged.
                int tilt = ((int*)m_outptr)[9 + ch];
                double dd = (double)(*(outp + 1) - val) / (double)tilt;
                val += ((int)Math.Round(dd)) * tilt;
                *(outp + 1) = val; // Save 'correction' position
            }
        }

        public unsafe void AddEmptyEncoder(Int32 ch)
        {
            if (m_isCompressed)
            {
                // Writes only the reserved time code; no pulse value follows, so the reader has to
                // treat this code as "no pulse".
                m_SAngle[ch].CTime.Write(m_Outstr, emptyEncTime);
            }
            else
            {
                *(Int16*)(m_outptr + m_outpos) = (Int16)(-1);
                m_outpos += 2;
            }

        }

        public void AddTilt(Int32 tilt0, Int32 tilt1)
        {
        }

        public unsafe void SetSectionType(Int32 tp)
        {
            *((int*)(m_outptr + m_AnglesPlace) - 1) = tp;
        }


        #region Compression Management

        private void CreateCompressors()
        {
            int parb = 0;
            m_STime = new SaveD2(31, 0, parb);
            int cb = MFCprBits.BSignal;
            int cbc = 32 - cb;
            int cc = MFCprBits.CSignal;

            int bb = MFCprBits.BBase;
            int bbc = 32 - bb;
            int cbb = MFCprBits.CBase;

            m_SPoint = new SavePoint[MaxNConv];
            for (int i = 0; i < MaxNConv; i++)
                m_SPoint[i] = new SavePoint(cb, cbc, cc, bb, bbc, cbb);

            int pulse = MFCprBits.CAngPulses;
            int bmsx = MFCprBits.BAngTime;
            int tilt = 10 - bmsx;
            int ctme = MFCprBits.CAngTime;
            // Sized with MaxNConv while filled to MaxNEnc; both are 4 here.
            m_SAngle = new SaveAngle[MaxNConv];
            for (int i = 0; i < MaxNEnc; i++)
                m_SAngle[i] = new SaveAngle(bmsx, tilt, ctme, MFCprBits.BAngPulses, pulse);

            m_Outstr = new BitWStream();
        }

        static void Example()
        {
            //	BY71 compression initialization steps, done inside sensor controller
            bool isCompressed = true;	// true if compression is requested
            byte* m_outptr = (byte*)null;	// pointer to recorded data location
            int m_outlen = 0;	// length of recorded data location
            int nconv = 2;	// number of convolution points
            int nenc = 2;	// number of encoders
            int pType = 1104;	// response type
            int nsm = 100000;	// number of packets ('Time' words) to average
            int npp = 100000;	// number of packets ('Time' words) to output
            int time = 0;	// packet timestamp
            bool convvalid = true;	// whether convolution values are valid
            int* convData = (int*)null;	// [4] pointer to convolution 'aligned' data
            bool encvalid = true;	// whether encoder values are valid
            int EncTime = 0;	// time from device start
            int EncValue = 0;	// encoder value

            // very first actions
            BY71Compressor compressor = new BY71Compressor(isCompressed);

            // for every displacement - prepare compressor, process packets and finish it
            while (true)
            {
                // prepare buffer
                compressor.InitBuffer(m_outptr, m_outlen);
                // init processor
                compressor.StartSection(pType, nconv, nenc, nsm, npp, 400);

                // run loop - until buffer is full
                while (!compressor.IsFull())
                {
                    // insert Time
                    compressor.AddTime(time);

                    // for all convolution channels
                    for (int ch = 0; ch < nconv; ch++)
                    {
                        if (convvalid)
                            compressor.AddConvolution(ch, convData[3], convData[2], convData[1], convData[0]); /* Sx, Sy, Bx, By */
                        else
                            compressor.AddEmptyConvolution(ch); /* A gap */
                    }

                    // for all encoder channels
                    for (int ch = 0; ch < nenc; ch++)
                    {
                        if (encvalid)
                            compressor.AddEncoder(ch, EncTime, EncValue); /* Encoder angle */
                        else
                            compressor.AddEmptyEncoder(ch); /* A gap */
                    }
                }

                compressor.CloseSection();
            }
        }
        #endregion

        #region IBY71Processor Members

        public void InitFormat(System.Collections.Generic.List<melvania.lib.StreamFormats.C5RecordV2Descriptor> mtype)
        {
            throw new NotSupportedException();
        }

        public unsafe void ProcessBuffer(uint* buf, int count)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
