/*
 * Carries the scan recording parameters and encoder geometry, and builds the BY71 extract/compress
 * segment. EncoderData.GetAngularMaskBits turns degree areas and encoder offsets into a square bit
 * grid indexed by pan column and mirror row, and GetAngularMask packs that grid into bytes.
 * BY71_ECSSegment creates a progress filter, a BY71_ECFilter and a save filter from one
 * ScanRecordParams.
 */
using System;
using melvania.lib.Streaming;
using System.Collections;
using melvania.lib.HWEnv;

namespace melvania.sc.ScanStreaming
{
    public class ScanRecordParams
	{
		public bool CreateFastChain;
		public bool OnboardFilterAreas;
		public string sFromFile;
		public string sToFile;
		public ulong len;
		public long time;
		public double prStart;
		public double prEnd;
		public RecFile rFile;
		public RecType rType;
		public double[][] areas;
		public EncoderData _encData;
		public bool bComp;
		public double VRes;
        public CheckPanAngleCallback AngleCallback;
        public IGetAmpPicFromScan SaveAmplitudePicture;

	}
	public class EncoderData
	{
		/// <summary>
		/// AngUnits encoder units cover the same LBITS grid cells that 360 degrees cover for areas.
		/// </summary>
		public const double AngUnits = 0x10000 / 2.0;

		public const int ANGULAR_BITMASK_SIZE = 256;
		public const int HOR_BITMASK_PADDING = 128; // for segmentation algorithm 
		public const int VERT_BITMASK_PADDING = 192; // for segmentation algorithm

		protected int m_encMirror;
		protected int m_encPan;
		protected bool m_encHaveSupport;
		protected int m_encSupportStart;
		protected int m_encSupportEnd;
		protected double m_AXR;
        protected int[] m_MarkerAngles;

        public double AXR
        {
            get { return m_AXR; }
            set { m_AXR = value; }
        }
        public int[] MarkerAngles
        {
            get { return m_MarkerAngles; }
            set { m_MarkerAngles = value; }
        }

		public int EncMirror
		{
			get { return m_encMirror; }
			set { m_encMirror = value; }
		}
		public int EncPan
		{
			get { return m_encPan; }
			set { m_encPan = value; }
		}

		public int SupportStart
		{
			get { return m_encSupportStart; }
			set { m_encSupportStart = value; }
		}
		public int SupportEnd
		{
			get { return m_encSupportEnd; }
			set { m_encSupportEnd = value; }
		}

		public bool EncHaveSupport
		{
			get { return m_encHaveSupport; }
			set { m_encHaveSupport = value; }
		}


		public static byte[] GetAngularMask(EncoderData _enc,  double [][] _areas, int _LBITS, int _dw, int _dh) 
		{
			BitArray[] mask= GetAngularMaskBits(_enc, _areas, _LBITS, _dw, _dh);
			// Each row packs LBITS bits into w = LBITS / 8 bytes, least significant bit first.
			// With LBITS 256 a row is 32 bytes and the result is 8192 bytes, and bit j = 10 of row
			// i lands in bit 2 of byte i*32 + 1. Rows that are never touched stay zero.
			int w = _LBITS / 8;
			byte[] result = new byte[_LBITS * w];
			for (int i = 0; i < _LBITS; i++)
			{
				if(mask[i] != null)
				{
					int ptr = i * w;
					for (int j = 0; j < _LBITS; j++)
					{
						if (mask[i][j])
						{
							result[ptr + (j >> 3)] |= (byte)(1 << (j & 7));
						}
					}
				}
			}
			return result;
		}
		public static BitArray[] GetAngularMaskBits(EncoderData _enc,  double [][] _areas, int _LBITS, int _dw, int _dh) 
		{
            int[] m_mk = _enc.MarkerAngles;
			// Wrapping with & (LBITS - 1) requires LBITS to be a power of two. EariesPos shifts
			// every row: AXR 8192 with LBITS 256 gives 8192 / 32768 * 256 = 64.
			int EariesPos = (int)(Math.Round((_enc.AXR / AngUnits * _LBITS)));
			BitArray[] result = new BitArray[_LBITS];
			double dw = _dw / AngUnits * _LBITS;
			double dh = _dh / AngUnits * _LBITS;
			bool havemk=false;
			int mkstart = 0;
			int mkend = 0;
            // Marker angles are read as (start, end) pairs. The band runs from the smallest start
            // to the largest end, is widened by dh, is wrapped into the grid and is added to every
            // column an area touches.
            if ((m_mk != null) && m_mk.Length>0)
            {
                int mkmin = m_mk[0];
                int mkmax = m_mk[1];
                for (int i = 1; 2 * i < m_mk.Length; i++)
                {
                    mkmin = Math.Min(mkmin, m_mk[2 * i + 0]);
                    mkmax = Math.Max(mkmax, m_mk[2 * i + 1]);
                }
                mkstart = (int)(mkmin / AngUnits * _LBITS - dh) & (_LBITS - 1);
                mkend = (int)(mkmax / AngUnits * _LBITS + dh) & (_LBITS - 1);
                havemk = true;
            }
			if (mkend < mkstart)
			{
				mkend += _LBITS;
			}

			int n = _areas.GetLength(0);
			double encrng = _LBITS / 360.0; // 360 degrees in encoder values

			foreach(double[] area in _areas)
			{
				// Example with LBITS 256 and zero dw and dh: area {10, 20, 30, 40} gives encrng
				// 0.711, columns 5..14 (xmin has an extra -2) and rows 21..28. With EariesPos 64
				// these become rows 213..220.
				int xmin = (int)(area[0] * encrng - dw - 2);
				int xmax = (int)(area[1] * encrng + dw);
				// A back-side area holds its mirror angles negated (-vmin, -vmax): it runs from -vmax to -vmin.
				int ymin = (int)(Math.Min(area[2], area[3]) * encrng - dh);
				int ymax = (int)(Math.Max(area[2], area[3]) * encrng + dh);
				// An end below its start is treated as wrapping past 360 degrees, so LBITS is
				// added; the loops then mask the values back into range.
				if (xmax < xmin)
				{
					xmax += _LBITS;
				}
				if (ymax < ymin)
				{
					ymax += _LBITS;
				}
				for (int x = xmin; x <= xmax; x++)
				{
					int encx = x & (_LBITS - 1);
					if (result[encx] == null)
					{
						result[encx] = new BitArray(_LBITS, false);
					}
					for (int y = ymin; y <= ymax; y++)
					{
						int ency = (y - EariesPos) & (_LBITS - 1);
						result[encx].Set(ency, true);
					}
                    if (havemk)
                    {
                        for (int y = mkstart; y <= mkend; y++)
                        {
                            int ency = (y - EariesPos) & (_LBITS - 1);
                            result[encx].Set(ency, true);
                        }
                    }
				}
			}
			return result;
		}
	}
	public class BY71_ECSSegment : ChainSegment
	{
		ScanRecordParams m_sparm;
		IUpdater m_iupd;


		public BY71_ECSSegment(IFilterChain _h, ScanRecordParams sparm, IUpdater iupd) : base (_h)
		{
			m_sparm = sparm;
			m_iupd = iupd;
		}

		/// <summary>
		/// Unlike BY71_ECSSegmentStat, this always creates the save filter from sparm.rFile, with
		/// no terminator fallback when there is no file.
		/// </summary>
		public override void BuildChainComponents()
		{
			base.BuildChainComponents();
			ProgressUpdateFilter pfil = new ProgressUpdateFilter(this);
			pfil.FullTime = m_sparm.time;
			m_iupd.SetProgressHandler(pfil);
			BY71_ECFilter pse = new BY71_ECFilter(this, m_sparm);
			UnformattedSaveFilter sfil = new UnformattedSaveFilter(this, m_sparm.rFile, m_sparm.rType, StopEvent); // stop-event may be NULL and this OK

		}
	}
}
