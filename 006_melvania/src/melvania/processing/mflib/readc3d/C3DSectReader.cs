using System;

using melvania.processing.mflib.common;
using melvania.processing.mflib;

namespace melvania.processing.mflib.readc3d
{
	/// ============================================
	/// <summary>
	/// Reader of C3D format files.
	/// </summary>
	public class C3DSectReader : IC3DSectReader
	{
		#region runtime variables..
		/// Runtime variables
		/// 
		/// <summary>number of point per section
		/// </summary>

		private const int POINTS_PER_SECT = 14;					// number of point pair (phase, direction) per section

		#region file data
		/// file data

		private MFC3DFile m_src;								// source
		private int m_sectlen;									// section length in bytes
		private DynamicIntArray m_buf;							// buffers
		private int[] m_pts;									// points data
		#endregion

		private int m_ptlen;									// length of Ug, Ph pair in words
		private int m_ActPt;									// actual number of points 
		#endregion

		/// the next hyperblock constants
		/// 
		private int lSect, NS, iS;
		private bool qnewform;

		private int m_NConv = 1;
		private int m_NEnc = 2;

		/// Read stream
		/// 
		private melvania.lib.Gen.BinRead
			An,					// read param for angle encoder
			Ph0,				// read param for amplitude
			BasePh,				// base phase shift
			Motors;				// end engine diff counter
		private melvania.lib.Gen.BitStream Inp;
		private int PhaseBits, dpb, AngleBits;
		private int dab;
		private bool fbrk;
		private int ax, ay, dax, day, phx, phy;
		private int ph0x, ph0y;

		private const int MAX_ANG_STEP = 0x3E80000;

		/// =====================================================
		private static int NCEXTRAWORDS = 8;
		private ImprovedSectionHeader Header;

		public const int NCFIRSTWORDS = 16;
		public const int NCFORMATWORD = 7;		// number of format variations
		public const int NCFORMATCODE1 = 0x12345678;

		private const double
			AMP_CF = 1.6,
			PH0_CF = .025;

		/// Constructor & more
		/// ===================
		public C3DSectReader(MFC3DFile src, int sectlen, DynamicIntArray buf)
		{
			m_src = src;
			m_sectlen = sectlen;
			m_buf = buf;
			m_pts = null;
		}

		/// do nothing
		public void SetDelay(double _abs, double _cf)
		{
		}


		/// =================================================================
		/// <summary>
		/// Read section header
		/// </summary>
		public unsafe C3DSectHeader ReadInfo()
		{
			C3DSectHeader res = new C3DSectHeader();
			res.NEnc = 2;
			res.NFreq = 1;
			// Section length in 32-bit words, rounded up, minus the 8-word header, plus one word
			// for the end mark. E.g. a 400-byte section gives 100 - 8 + 1 = 93 words.
			lSect = (m_sectlen + 3) / 4 - 8 + 1;			// in words - header - section end mark

			// read section	
			byte[] bb = m_src.ReadSect(m_sectlen);
			Header = new ImprovedSectionHeader();
			Header.Read(bb);

			// basic for new format
			int skip = NCEXTRAWORDS;
			fixed (byte* pb = bb)
			{
				/// new fields
				int* pi = (int*)pb;
				// Word 15 holds the format code; only NCFORMATCODE1 there selects the new layout
				// with base phase and motor fields.
				int NF = pi[15];

				NS = Header.NS;		// number of route points in section
				// every route point occupies at least one word of the section body
				NS = Math.Max(0, Math.Min(NS, lSect));
				// new format
				qnewform = (NF == NCFORMATCODE1);
				if (!qnewform)
				{
					// Old-format sections carry only 2 extra words before the body instead of
					// NCEXTRAWORDS.
					skip = 2;
				}

				An = new melvania.lib.Gen.BinRead(pi[8]);				// read patameters for encoder and PHmeter
				Ph0 = new melvania.lib.Gen.BinRead(pi[9]);
				// optional new params
				BasePh = new melvania.lib.Gen.BinRead(qnewform ? pi[10] : 0);
				Motors = new melvania.lib.Gen.BinRead(qnewform ? pi[11] : 0);
			}

			///
			skip += 8;						// skip header

			// The body starts after the extra words plus the 8 header words, so skip is counted in
			// words and turned into bytes here.
			Inp = new melvania.lib.Gen.BitStream(bb, skip * 4, m_sectlen + 4);
			// bit stream decoder initialzation
			PhaseBits = Ph0.NB;
			AngleBits = An.NB;
			// Shift that scales a PhaseBits-wide phase up to 16 bits; zero means the phase is
			// already 16 bits and is used as is.
			dpb = NCFIRSTWORDS - PhaseBits;
			// Shift that places an AngleBits-wide encoder value in the top bits of an int, so
			// angles use the full 32-bit circle.
			dab = 32 - AngleBits;		// shift for distributor convert to 32 bits

			// Forces the first accuracy point to read absolute angles instead of adding deltas.
			fbrk = true;				// compare break by first accuracy point;
			iS = -1;

			/// now read all points information
			ReadAllPoints(false);
				
			/// determine antenna limits from points.
			///
			res.PanStart = GetPanAngles(out res.PanEnd);

			return res;
		}

		public void ReadAllPoints(bool chtime)
		{
			// first create buffer for points
			m_ptlen = 1 + 4 * m_NConv + 2 * m_NEnc;		// 9 words per each point
			// Room for NS route points, each expanded into POINTS_PER_SECT records of m_ptlen
			// words. With one converter and two encoders m_ptlen is 1 + 4 + 4 = 9.
			m_pts = new int[m_ptlen * NS * POINTS_PER_SECT];
			m_ActPt = 0;									// actual points in section
	
			int pti = 0;
			for (int i = 0; i < NS; i++)
			{
				/// read next accuracy point
				pti = m_ActPt * m_ptlen;
				iS++;

				int qt;
				for (;;)
				{
					// After a break, or on the first point, absolute angles are read; otherwise
					// the previous angle is advanced by the stored delta.
					if (fbrk)
					{
						ax = An.Cvt(Inp) << dab;
						ay = An.Cvt(Inp) << dab;
					}
					else
					{
						ax += dax;
						ay += day;
					}
					/// not compare first time!!!
					qt = An.Cvt(Inp);
					/// check for section end
					if (qt != Int32.MinValue)
					{
						break;
					}
					//sect can be only 1st encountered
					if (fbrk)
					{
						// An end mark right after absolute angles ends the section; an end mark in
						// delta mode switches to absolute mode and reads again.
						return;
					}
					fbrk = true;
				}
				fbrk = false;
				/// DAX & DAY specifies not absolute but relative to prev point value
				dax += qt << dab;
			    day += An.Cvt(Inp) << dab;

				/// perhaps conv counters must me read here. but now is ignored
				Motors.Cvt(Inp);
				Motors.Cvt(Inp);

				/// next from set PH and applay shift
				for (int j = 0; j < POINTS_PER_SECT; j++)
				{
					/// evaluate phase shift ph and incrementa it using base val for this sect
					int pp = pti + j * m_ptlen;
					phx += Ph0.Cvt(Inp);
					phy += Ph0.Cvt(Inp);
					// Phases wrap around and are kept as signed PhaseBits-wide values.
					phx = melvania.lib.Gen.BinRead.SLowBits(phx, PhaseBits);
					phy = melvania.lib.Gen.BinRead.SLowBits(phy, PhaseBits);

					int a0, a1;

					/// first convert back and than remi=ove fraction
					a0 = dpb == 0
						? (Int16)phx
						: (Int16)norlania.lib.math.MyMath.Round((phx << dpb) / AMP_CF);
					a1 = dpb == 0
						? (Int16)phy 
						: (Int16)norlania.lib.math.MyMath.Round((phy << dpb) / AMP_CF);
					// Word 0 is a running index: the record's number in the section times 40.
					m_pts[pp + 0] = (m_ActPt + j) * 40;
					m_pts[pp + 1] = a0 << NCFIRSTWORDS;
					m_pts[pp + 2] = a1 << NCFIRSTWORDS;
					/// remove fractional parts
					m_pts[pp + 5] = ax + norlania.lib.math.MyMath.IRound(dax * (double)j / POINTS_PER_SECT);
					m_pts[pp + 6] = 0;
					m_pts[pp + 7] = ay + norlania.lib.math.MyMath.IRound(day * (double)j / POINTS_PER_SECT);
					m_pts[pp + 8] = 0;
				}
				/// (4) next z = Ph0
				///
				ph0x += BasePh.Cvt(Inp);
				// The base phase is read once per route point and is shared by all of its samples.
				ph0x = melvania.lib.Gen.BinRead.SLowBits(ph0x, BasePh.NB);
				ph0y += BasePh.Cvt(Inp);
				ph0y = melvania.lib.Gen.BinRead.SLowBits(ph0y, BasePh.NB);
				int b0 = (Int16)(ph0x / PH0_CF);
				int b1 = (Int16)(ph0y / PH0_CF);
				for (int k = 0; k < POINTS_PER_SECT; k++)
				{
					int p = pti + k * m_ptlen;
					m_pts[p + 3] = b0 << NCFIRSTWORDS;
					m_pts[p + 4] = b1 << NCFIRSTWORDS;
				}
				///
				m_ActPt += POINTS_PER_SECT;
			} /// end loop over section
		}

		public int ReadAllPoints(out int[] pts, out int wpt, bool chtime, AddTilt adt /* not implemented here */)
		{
			// Points are decoded on first request only; Close clears them so the next call decodes
			// again.
			if (m_pts == null) ReadAllPoints(chtime);
			pts = m_pts;
			wpt = m_ptlen;

			return m_ActPt;
		}

		public void Close()
		{
			m_pts = null;
		}

		/// ==========================================
		/// <summary>
		/// Calc pan angles from poiints
		/// </summary>
		/// <returns></returns>
		private long GetPanAngles(out long end)
		{
			int k = 1 + 4 * m_NConv;
			// Index k + 2 is word 7, the y angle of a record. Start comes from the first record
			// and end from the last. This needs at least one decoded point.
			end = m_pts[k + 2 + (m_ActPt - 1) * m_ptlen];
			return m_pts[k + 2];
		}
	}
}
