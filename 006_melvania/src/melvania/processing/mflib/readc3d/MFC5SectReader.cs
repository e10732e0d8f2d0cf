/*
 * Decodes one C5/C6 section of a C3D stream into a flat int table. ReadInfo must run first: it
 * parses the section header, builds the channel maps through SetChannelInfo and takes pan start
 * and end values from records near both ends of the section. ReadAllPoints then reads the
 * remaining bytes and walks chains of records, each starting with a negative header word that
 * holds the length in ints in bits 24-30 and the type in bits 16-23. It unpacks bit-packed channel
 * samples with Unpack and UCvt, and each TAngle tracker interpolates encoder angles onto the
 * sample times. Each output row is 1 + 4*NConv + 2*NEnc ints: time, converter groups of four, then
 * encoder columns.
 */
using System;
using melvania.processing.mflib.readcommon;
using melvania.processing.mflib.common;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.processing.mflib.readc3d
{
	public class MFC5SectReader: IC3DSectReader
	{
		MFC3DFile m_src;
		int m_sectlen;
		DynamicIntArray m_buf;
		int m_NConv;
		int m_NEnc;
		int m_FMask;
		int m_CType;
		int m_NCh;
		int[] m_ReadPoints;
		/// <summary>
		/// Number of angle trackers built whatever m_NEnc is; encoder record types carry a 4-bit
		/// index that is checked against it.
		/// </summary>
		const int MAXNENC = 4;
		int[] m_pts;
		/// <summary>
		/// After SetChannelInfo, holds the packed-width code of each channel as read by Unpack.
		/// </summary>
		int[] m_ChInfo;
		/// <summary>
		/// For each unpacked channel, its column inside a row's converter block, counted from the
		/// column after time; negative means the channel is dropped.
		/// </summary>
		int[] m_ChMap;
		long m_PanStart, m_PanEnd;
		int[] m_NPulses;
		int m_NBaseFr;
		double m_delayAbs ;
		double	m_delayCf = 0.5;
		int m_WindowLength = 400;
		int m_lRawPoint;
		/// <summary>
		/// Offsets of converter groups whose second pair is overwritten with (10000*65536, 0),
		/// which makes the phase rotation skip that group.
		/// </summary>
		int [] m_DummyFreq;

		public MFC5SectReader(MFC3DFile src, int sectlen, DynamicIntArray buf)
			{m_src = src;	m_sectlen = sectlen;	m_buf = buf; m_pts = null;}
		
		/// <summary>
		/// Takes effect in the next ReadAllPoints, where both parts form the time delay.
		/// </summary>
		public void SetDelay (double _abs, double _cf) {m_delayCf = _cf; m_delayAbs = _abs;}

		public unsafe C3DSectHeader ReadInfo ()
		{
			byte[] x;
			int tag, len;
			x = m_src.ReadSect(8);
			// The first two ints are a tag, which must be 1, and the header byte length, which
			// must be a multiple of 4 from 28 to 256.
			fixed (byte *b = x) {tag = ((int *)b)[0]; len = ((int *)b)[1];}
			if (tag != 1 || (len % 4) != 0 || len < 28 || len > 256) 
				throw new Exception(string.Format("Unsupported header format in C5/C6 Stream: tag={0}, len={1}",
					tag, len));
			// rd is passed by reference and bounds the pan-start scan below, which can run past
			// the header into the following records.
			int rd = 16384;
			x = m_src.ContReadSect(ref rd, len);
			// From here m_sectlen counts only the bytes after the header, and ReadAllPoints reads
			// exactly that many.
			m_sectlen -= len + 8;
			fixed (byte *b = x)
			{
				int* buf = (int*) b;
				m_NConv = buf[1];
				m_NEnc = buf[2];
				m_WindowLength = buf[3];
				m_FMask = buf[4];
				int off = 5;
				// Layout from word 1 on: NConv, NEnc, window length, flag mask, NEnc pulse counts,
				// 2*NEnc skipped words, CType, LInf, then LInf channel-info words.
				if (m_NEnc < 0 || off + 3 * m_NEnc + 2 > len / 4)
					throw new Exception(string.Format("Wrong header length in C5/C6 Stream: tag={0}, len={1}, NEnc={2}",
						tag, len, m_NEnc));
				m_NPulses = new int[m_NEnc];
				int i;
				for(i=0;i<m_NEnc;i++)
					m_NPulses[i] = buf[off++];
				off += 2 * m_NEnc;
				m_CType = buf[off++];
				int LInf = buf[off++];
				// The channel info must end exactly at len: with NEnc=2 and LInf=3, off reaches
				// 13, and 13+3 words give 64 bytes.
				if(LInf<0 || (off+LInf)*4 != len)
					throw new Exception(string.Format("Wrong header length in C5/C6 Stream: tag={0}, len={1}, NEnc={2}, LInf={3}",
						tag, len, m_NEnc, LInf));
				int [] chinf = new int[LInf];
				for(i=0;i<LInf;i++)
					chinf[i] = buf[off++];
			
				SetChannelInfo(chinf);
	
				// Stops at the first type-65 record; a non-negative word advances by one, and so
				// does a header with zero length.
				while (off < rd/4-3)
				{
					int p = buf[off];
					if (p >= 0) {off++; continue;}
					p >>= 24; p &= 127;
					if (((buf[off] >> 16) & 255) == 65)
					{
						int PP = buf[off+1] & 0xffffff;
						// Low 24 bits of the next word, divided by encoder 1's pulse count and
						// scaled by 2^32: 1000 of 4000 pulses gives 1073741824.
						m_PanStart = ((long)PP<<32) / m_NPulses[1];
						break;
					}
					off += Math.Max(p, 1);
				}
				int toread = Math.Min(m_sectlen, 16384);
				x = m_src.ReadEndSect(ref toread);
				off = 0;
				int endlen = Math.Min(toread, x.Length);
				fixed (byte *e = x)
				{
					int* ebuf = (int*) e;
					// Same walk over the section tail, but without a break, so the last type-65
					// record sets m_PanEnd.
					while (off < endlen/4-3)
					{
						int p = ebuf[off];
						if (p >= 0) {off++; continue;}
						if (((ebuf[off] >> 16) & 255) == 65)
						{
							int PP = ebuf[off+1] & 0xffffff;
							m_PanEnd = ((long)PP<<32) / m_NPulses[1];
						}
						off += Math.Max((ebuf[off] >> 24) & 127, 1);
					}
				}
				C3DSectHeader res = new C3DSectHeader();
				res.PanStart = m_PanStart;
				res.PanEnd = m_PanEnd;
				res.NEnc = m_NEnc;
				res.NFreq = m_NConv;
				return res;
			}
		}

		/// <summary>
		/// Each set flag in m_FMask claims the next four-column group, in the order of bits 1, 4,
		/// (8 for CType 7), then 2. Variables left at -4 turn every derived offset into -4..-1, so
		/// those channels are dropped. For example, CType 0 with FMask 3 gives the map
		/// {5,1,-3,7,4,0,-4,6}.
		/// </summary>
		void SetChannelInfo(int[] chinf)
		{
			int ACh = 0;
			int AEnc0 = -4,AEnc1 = -4,AFast = -4, ATimten = -4;
			switch (m_CType)
			{
				case 0: //ICORE_CHNLS_4CH:
				case 4: //	ICORE_CHNLS_6CH_4FAST_2ENC:
				case 5: //	ICORE_CHNLS_6CH_3FAST_2ENC_1AUX:
				    m_NBaseFr = 3;
					m_NCh = 4 * 2;
					if ((m_FMask & 1) != 0 /*F_ANGLE_OK*/)
					{
						AEnc0 = ACh;
						ACh += 4;
					}
					if ((m_FMask & 4) != 0 /*F_VELOCITY_OK*/)
					{
						AEnc1 = ACh;
						ACh += 4;
					}
					if ((m_FMask & 2) != 0 /*BREF_RELATIVE_TIME_OPERATY*/)
					{
						AFast = ACh;
						ACh += 4;
					}
					m_ChMap = new int[]{AFast + 1, AEnc0 + 1, AEnc1 + 1, AFast + 3,
					AFast, AEnc0, AEnc1, AFast + 2 };
					// Class index per channel into the header's channel info; the loop below
					// replaces it with the chinf entry itself.
					m_ChInfo = new int[] {0, 2, 2, 1, 0, 2, 2, 1};
					break;
				case 7: //ICORE_CHNLS_8CH_2TIMTEN:
				    m_NBaseFr = 4;
					m_NCh = 5 * 2;
					if ((m_FMask & 1) != 0 /*F_ANGLE_OK*/)
					{
						AEnc0 = ACh;
						ACh += 4;
					}
					if ((m_FMask & 4) != 0 /*F_VELOCITY_OK*/)
					{
						AEnc1 = ACh;
						ACh += 4;
					}
					if ((m_FMask & 8) != 0 /*F_TIMEN_OK*/)
					{
						ATimten = ACh;
						ACh += 4;
					}
					if ((m_FMask & 2) != 0 /*BREF_RELATIVE_TIME_OPERATY*/)
					{
						AFast = ACh;
						ACh += 4;
					}
					m_ChMap = new int[] {AFast + 1, AEnc0 + 1, AEnc1 + 1, ATimten + 1,
					AFast + 3, AFast, AEnc0, AEnc1, ATimten, AFast + 2};
					m_ChInfo = new int[] {0, 2, 2, 2, 1, 0, 2, 2, 2, 1};
					break;
				default:
					throw new Exception("Unsupported CType " + m_CType);
			}
			m_lRawPoint = m_NBaseFr * 4;
			int i;
			for (i=0;i<m_NCh;i++)
				m_ChInfo[i] = chinf[m_ChInfo[i]]; 
			// Only the number of set bits among 1, 4 and 8 matters: k bits give the first k
			// offsets of 2, 6 and 10.
			switch (m_FMask & 13)
			{
				case 0: 
					m_DummyFreq = new int[0]; break; // no frequency
				case 1: case 4: case 8: 
					m_DummyFreq = new int[]{2}; break; //One dummy
				case 5: case 9: case 12: 
					m_DummyFreq = new int[]{2,6}; break; //Two dummies
				case 13: 
					m_DummyFreq = new int[]{2,6,10}; break; //Three dummies
			}
			
		}


		/// <summary>
		/// Returns the number of rows decoded, with pts set to the shared table and wpt to its row
		/// width.
		/// </summary>
		public unsafe int ReadAllPoints (out int[] pts, out int wpt, bool chtime, AddTilt adt)
		{
			m_ReadPoints = new int[1024];

			int maxpt = m_sectlen / 8;
			int wrpt = 1 + 4 * m_NConv + 2 * m_NEnc;
			m_pts = m_buf.getArray(wrpt * maxpt);
			int i;
			for(i=0;i<wrpt * maxpt;i++)
				m_pts[i] = 0;
			byte[] x = m_src.ContReadSect(m_sectlen);

			TAngle[] ang = new TAngle[MAXNENC];
			for (i=0;i<MAXNENC;i++)
				ang[i] = new TAngle(m_pts, wrpt, m_WindowLength*2, m_NPulses[i % m_NEnc]);

			// Added to encoder record times before they are doubled; with window 400, coefficient
			// 0.5 and absolute part 0, it is 200.
			int delay = (int)(m_delayAbs + m_WindowLength*m_delayCf) ;
	
			int curpt = 0;
			fixed (byte *b = x)
			{
				int* buf = (int*) b;
				int ind = 0;
				int end = m_sectlen / 4;
				int itime0 = 0, itime0_ = -1;
				// Skips non-header words and broken records, then moves ind0 past the longest run
				// of consecutive valid records.
				while (ind <= end-3)
				{
					int p = buf[ind];
					if (p >= 0 || (((p >> 24) & 127) == 0))
					{
						ind++;
						continue;
					}
					if (!GoodSect(buf+ind, end-ind))
					{
						ind++;
						continue;
					}
					p >>= 24;
					p &= 127;
					int ind0 = ind + p;
					while (ind0 <= end-3)
					{
						if (!GoodSect(buf+ind0, end-ind0))
							break;
						int r = buf[ind0];
						p = r >> 24;
						p &= 127;
						ind0 += p;
					}
					bool chtim = true; 
					while (ind < ind0)
					{
						// Before the first record and after each packed-data record, looks ahead
						// for the next packed record (type 128 or higher); its last word, doubled,
						// is the time of its first sample.
						if (chtim)
						{
							int r0 = -1;
							int ind1 = ind;
							while (ind1 < ind0)
							{
								int rr = buf[ind1];
								p = rr >> 24;
								p &= 127;
								int r1 = (rr >> 16) & 255;
								if (r1 >= 128)
								{
									r0 = (buf[ind1 + p - 1]) << 1;
									break; 
								}
								ind1 += p;
							}
							// With no packed record left in the run, its remaining encoder records
							// are dropped.
							if (r0 == -1)
							{
								ind = ind0;
								break;
							}
							// A time that continues the running clock keeps the trackers going;
							// any other time flushes the open segments up to the old time and
							// restarts every tracker at the current row.
							if (r0 != itime0_)
							{
								for(i=0;i<MAXNENC;i++)
								{
									if (itime0_ != -1)
										ang[i].CloseSeg(itime0_);
									// Only trackers below 2*m_NEnc get a row budget; the others
									// write nothing.
									ang[i].Reset(itime0+(1 + 4*m_NConv + i), r0, i < 2 * m_NEnc ? maxpt-curpt : 0);
								}
								itime0_ = r0;
							}
							chtim = false;
						}
						int r4 = buf[ind];
						int sectlen = (r4 >> 24) & 127;
						int segtype = (r4 >> 16) & 255;
						if (segtype < 128)
						{
							int ct = segtype & 0xf0;
							int iang = segtype & 0xf;
							// Types 0x0n and 0x4n carry an angle sample for tracker n: word 1 is a
							// signed 24-bit position and word 2 is a time.
							if ((ct == 0x00 || ct == 0x40) && iang < MAXNENC)
							{
								if (ct == 0x00 &&  (buf[ind+1] & 0xffffff) == 0)
								{
									ind += sectlen;
									continue;
								}
								int time = buf[ind+2] + delay;
								ang[iang].AddTime(
									time*2,
									(buf[ind+1] << 8) >> 8);
								ind += sectlen;
								continue;
							}
							if (segtype == 0x50)
							{
								// Tilt records go to adt with tracker 1's latest angle and are
								// skipped while that angle is 0.
								int tensa = ang[1].LastAngle();
								if (adt != null && tensa != 0)
									adt(tensa, (buf[ind+2] << 8) >> 8, (buf[ind+4] << 8) >> 8, m_WindowLength, 0);
							}
							if (segtype == 0x55)
							{
								int type = buf[ind+1] >> 24;
								if (type == 1)
								{
									int tensa = ang[1].LastAngle();
									if (adt != null && tensa != 0)
									{
										int lam = ((buf[ind+3] & 32767));
										// Adding 0x800000 before sign extension turns
										// offset-binary 24-bit fields into signed ones: 0x800000
										// becomes 0.
										adt(tensa, ((buf[ind+4]+0x800000)<<8)>>8, ((buf[ind+6]+0x800000)<<8)>>8,
											m_WindowLength, lam);
									}
								}
							}
						}
						else
						{
							int need = 32 * sectlen + m_NCh;
							if (m_ReadPoints.Length < need)
								m_ReadPoints = new int[need];
							fixed (int *B = m_ReadPoints)
							{
								// The payload excludes the header word and the trailing time word.
								int NInd = Unpack(buf + ind + 1, buf + ind + sectlen - 1, B);
								int *B1 = B;
								for (int j=0;j<NInd;j++)
								{
									int k;
									// For each sample: write the running time, scatter the mapped
									// channels, set the dummy pairs, then rotate each converter
									// group.
									m_pts[itime0] = itime0_;	
									itime0_ += m_WindowLength * 2;  
									for (k=0;k<m_NCh;k++)
									{
										int off = m_ChMap[k];
										if ( off>= 0)
											m_pts[itime0 + 1+ off] = B1[k];
									}
									B1 += m_NCh;
									foreach (int cc in m_DummyFreq)
									{
										m_pts[itime0 + 1 + cc] = 10000 * 65536;
										m_pts[itime0 + 2 + cc] = 0;
									}
									for (k=0;k<4 * m_NConv;k+=4)
									{
										// Multiplies the group's first pair by the conjugate of
										// its second pair, divided by that pair's length, which
										// removes the reference phase. Pairs with my == 0 and mx
										// >= 0 are left as they are. For example, (100, 0) with
										// reference (0, 5) becomes (0, -100).
										double mx = m_pts[itime0 + k + 3];
										double my = m_pts[itime0 + k + 4];
										if(my!=0 || mx < 0)
										{
											double kk = MyMath.pyth(mx,my);
											if (kk != 0)
											{
												double mx2 = m_pts[itime0 + k + 1];
												double my2 = m_pts[itime0 + k + 2];
												m_pts[itime0 + k + 1] = MyMath.IRound((mx2*mx + my2*my)/kk);
												m_pts[itime0 + k + 2] = MyMath.IRound((my2*mx - mx2*my)/kk);
											}
										}
									}
									itime0 += wrpt;
								}
								curpt += NInd;
							}
							// Makes the next record look up the time again.
							chtim = true;
						}
						ind += sectlen;
					}
				}

				// Flushes every tracker up to the final time.
				if (itime0_ != -1)
				{
					for(i=0;i<MAXNENC;i++)
						ang[i].CloseSeg(itime0_);
				}
			}
			SortEnc(curpt);
			wpt = wrpt;
			pts = m_pts;
			return curpt;
		}

		/// <summary>
		/// In each row, keeps the first encoder column, moves the second into the third, and sets
		/// the second and fourth to zero.
		/// </summary>
		private void SortEnc(int curpt)
		{
			int wrpt = 1 + 4 * m_NConv + 2 * m_NEnc;
			int off = 1 + 4 * m_NConv;
			for (int i=0;i<curpt;i++)
			{
				int s0 = m_pts[off];
				int s1 = m_pts[off+1];
				m_pts[off] = s0;
				m_pts[off+2] = s1;
				m_pts[off+1] = m_pts[off+3] = 0;
				off += wrpt;
			}
		}

		private void CorrectDoppler(int npt)
		{
			int wrpt = 1 + 4 * m_NConv + 2 * m_NEnc;
			bool first = false, last = false;
			for (int i=0;i<npt;i++)
			{
				int ind = i*wrpt;
				if (i == npt-1)
					first = false;
				else
				{
					int d = m_pts[ind + wrpt] - m_pts[ind];
					first = d > 0 && d < 8192;
				}
				int off = ind + m_NConv*4;
				double K_old_cos = m_pts[off-3];
				double K_old_sin = m_pts[off-2];
				double K_new_cos = m_pts[off-1];
				double K_new_sin = m_pts[off];
				double corK_cos = K_old_cos * K_new_cos - K_old_sin * K_new_sin;
				double corK_sin = K_old_cos * K_new_sin + K_old_sin * K_new_cos;
				double didt = corK_sin * corK_cos / (corK_sin*corK_sin + corK_cos*corK_cos) * 2
					/ 16 / Math.PI;
				int look = 0;
				if (!first)
				{
					if (last)
						look = 1;
				}
				else
				{
					if (!last)
						look = -1;
					else
						look = didt < 0 ? -1 : 1;
				}
				double old_cos = m_pts[off-look * wrpt-3];
				double old_sin = m_pts[off-look * wrpt-2];
				m_pts[off-3] -= (int) ((K_old_cos - old_cos) * didt*look);
				m_pts[off-2] -= (int) ((K_old_sin - old_sin) * didt*look);
				last = first;
			}
		}
		/// <summary>
		/// Decodes samples between B and End into res, m_NCh ints per sample, and returns the
		/// sample count. Bits are read from the low end of 31-bit words. Each field starts with a
		/// flag: 0 means a delta of width (code&gt;&gt;24)+1, added to the previous sample's same
		/// channel; 1 means an absolute value of width ((code&gt;&gt;16)&amp;255)+1. Both widths
		/// include the flag bit.
		/// </summary>
		private unsafe int Unpack(int* B, int* End, int* res)
		{
			int *rs = res;
			int nc = 0;
			int *p0; p0 = B++;
			int c = *p0;
			int maxbit = 31;
			while (B < End)
			{
				for (int i=0;i<m_NCh;i++)
				{
					int ch = m_ChInfo[i];
					int sg = c & 1;
					int len = (sg == 0 ? ch >> 24 : (ch >> 16) & 0xff)+1;
					int u = 0;
					// If the field does not fit in the bits left in c, its high bits come from the
					// next word.
					if (len <= maxbit)
					{
						u = c & ((1 << len)-1);
						c >>= len;maxbit -= len;
					}
					else
					{
						u = c & ((1 << maxbit)-1);
						int lb = len-maxbit;
						int* p1; p1 = B++;
						c = (p1 <= End) ? *p1 : 0;
						u |= (c & ((1 << lb) - 1)) << maxbit;
						c >>= lb;
						maxbit = 31-lb;
					}
					if (maxbit == 0)
						{int* p2; p2 = B++;c = (p2 <= End) ? *p2 : 0; maxbit = 31;}
					len = 32-len;
					// Drops the flag and sign-extends: the 5-bit field 0b10111 (flag 1, value
					// 0b1011) gives -5.
					u = (u << len) >> (len+1);
					rs[i] = (sg == 0 && nc > 0 ? rs[i-m_NCh] + u : u);
				}
				rs += m_NCh;
				nc++;
			}
			int i1 = nc * m_NCh;
			// Second pass: wrap each value to the absolute width, expand it with UCvt using bits
			// 8-15 of the code, then shift it left by bits 0-7.
			for (int i=0;i<m_NCh;i++)
			{
				int ch = m_ChInfo[i];
				int off0 = 32 - ((ch >> 16) & 0xff);
				int off1 = ((ch >> 8) & 0xff);
				int off2 = (ch & 0xff);
				for (int j=i;j<i1;j+=m_NCh)
				{
					res[j] = UCvt(((res[j] << off0) >> off0), off1) << off2;
				}
			}
			return nc;
		}

		/// <summary>
		/// Expands a companded value with bm mantissa bits and keeps its sign by ones' complement;
		/// magnitudes below 2^(bm+1) pass through. With bm=2: 7 gives 7, 8 gives 9, 11 gives 15 and
		/// 12 gives 18.
		/// </summary>
		private int UCvt(int c, int bm)
		{
			if (bm == 0) return c;
			int csign = c >= 0 ? 0 : -1;
			c ^= csign;
			int b = 1 << bm;
			if (c < (b << 1)) return c ^ csign;
			int shift = c >> bm;
			return ((((c & (b-1)) | b) << 1)+1) << (shift-2) ^ csign;
		}
		/// <summary>
		/// True when the header at B has a non-zero length within end words, all its payload words
		/// are non-negative, and the record either fills the buffer or is followed by another
		/// header.
		/// </summary>
		private unsafe bool GoodSect(int *B,int end)
		{
			int* p0; p0 = B++;
			int r=*p0;
			int len = (r >> 24) & 127;
			if (len > end || len == 0)
				return false;
			
			for (--len; len>0; --len, --end)
			{
				int* p1; p1 = B++;
				int t=*p1;
				if (t < 0)
					return false;
			}
			return (end == 1) || (*B < 0);
		}
		public void Close ()
		{
			m_pts = null;
		}
	}

	/// <summary>
	/// Turns timed encoder positions into angles and writes them into one column of the point table
	/// at fixed time steps.
	/// </summary>
	class TAngle
	{
		int[] m_pts;
		int m_ind0;
		int m_time0;
		int m_istep;
		int m_tstep;
		int m_npt;
		int m_npulse;
		int m_tlast;
		int m_lastind;
		double m_alast;
		double m_vlast;
		internal TAngle(int[] pts, int istep, int tstep, int npulse)
		{
			m_pts = pts;
			m_istep = istep;
			m_tstep = tstep;
			m_npulse = npulse;
		}
		internal void Reset(int ind0, int time0, int npt)
		{
			m_ind0 = ind0;
			m_time0 = time0;
			m_npt = npt;
			m_tlast = -1;
			m_alast = m_vlast = 0;
			m_lastind = ind0;
		}
		/// <summary>
		/// The angle is pos/npulse reduced to [0,1). The change from the previous sample is wrapped
		/// to [-0.5, 0.5], and a time below the previous one is raised by 131072 before the
		/// velocity is computed.
		/// </summary>
		internal void AddTime(int time, int pos)
		{
			double a = (double)pos/(double)m_npulse;
			a -= Math.Floor(a);
			if(m_tlast != -1)
			{
				if(time - m_tlast < 0) time += 131072;
				double dang = a-m_alast;
				dang -= Math.Round(dang);
				m_vlast = dang/(time-m_tlast);
				m_tlast = time;
				m_alast = a;
				CloseSeg(time);
				return;
			}
			m_tlast = time;
			m_alast = a;
		}
		/// <summary>
		/// Fills each pending row timed before Time by linear extrapolation from the last sample,
		/// as a 2^32-scaled fraction, until the row budget runs out. For example, with npulse 4000,
		/// positions 1000 and then 1100 one hundred units later give a velocity of 0.00025, and a
		/// row 50 units before the second sample gets 0.2625.
		/// </summary>
		internal void CloseSeg(int Time)
		{
			if(m_tlast == -1) return;
			while(m_time0 - Time < 0 && m_npt > 0)
			{
				double a = m_alast + (m_time0 - m_tlast)*m_vlast;
				m_pts[m_lastind] = MyMath.IRound(a * 4294967296.0 /* (1<<32) */);
				m_time0 += m_tstep;
				m_lastind += m_istep;
				m_npt--;
			}
		}
		internal int LastAngle()
		{
			return MyMath.IRound(m_alast * 4294967296.0 /* (1<<32) */);
		}
	}
}
