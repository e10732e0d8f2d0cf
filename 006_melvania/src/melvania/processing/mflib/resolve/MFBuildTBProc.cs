/*
 * Collects scan lines into a regular grid of beds holding per-point angles, distance and flag
 * bits, plus amplitude, phase and error for each frequency. It also keeps a histogram of amplitude
 * against scaled error. Callers fill the current column with SetPointInfo and SetPoint, then call
 * CloseLine, which first uses up the nskip skipped lines and then moves the column pointer
 * forward, or backward when dir is set, until it leaves the grid. CloseRes writes a PTB file of
 * phase values followed by 28000 generated points, then diagnostic BMP images, and returns the
 * grid.
 */
using System;
using norlania.lib.math;
using norlania.lib.math.geom;
using norlania.lib.math.io;

namespace melvania.processing.mflib.resolve
{
    public class MFBuildTBProc : ITBProc
    {
        public RSPadM rsp;

        int NX, NY, nfr;
        int ptr, nskip;
        bool dir;
        MemF m_AX, m_AY;
		MemI m_D;
        MemI[] m_E;
        MemS[] m_A;
		MemS[] m_Ph;
		BitMask m_Set, m_Contr;
        int[] m_flen;
		byte[,,] m_MapE;

        public MFBuildTBProc(int[] angs, double hres, double vres, int _nfr, bool _dir, int _nskip, int[] _flen)
        {
            // The differences are taken as unsigned, so a span that crosses the signed wrap point
            // still yields a positive width.
            uint ang1 = (uint)(angs[1] - angs[0]);
            uint ang2 = (uint)(angs[3] - angs[2]);
            dir = _dir; nfr = _nfr; nskip = _nskip;
            NX = (int)(ang1 / hres); NY = (int)(ang2 / vres);
            // With dir set, the x origin is -angs[1] and filling starts at the last column (ptr =
            // NX-1).
            double x0 = (dir ? -angs[1] : angs[0]) / 131072.0, y0 = angs[2] / 131072.0;
            double dx = hres / 131072.0, dy = vres / 131072.0;
            rsp = new RSPadM(new GridRect(x0, dx, NX, y0, dy, NY)); ptr = dir ? NX - 1 : 0;
            m_A = new MemS[nfr]; m_Ph = new MemS[nfr]; m_E = new MemI[nfr];
            m_AX = rsp.AddBedF("AX"); m_AY = rsp.AddBedF("AY");
            for (int n = 0; n < nfr; n++)
            {
                m_A[n] = rsp.AddBedS("A" + n); m_Ph[n] = rsp.AddBedS("Ph" + n);
                m_E[n] = rsp.AddBedI("E" + n);
            }
            m_D = rsp.AddBedI("D");
			m_Set = rsp.AddBedB("bSet");
			// The error histogram has a fixed 1000 by 1000 cells per frequency, indexed first by
			// amplitude bucket and then by error bucket.
			m_Contr = rsp.AddBedB("bContr"); m_MapE = new byte[nfr, 1000, 1000];
            m_flen = _flen;
        }

        public void SetPointInfo(int n, int ax, int ay, int dist, int flag)
        {
            // Points are dropped while lines are still being skipped, beyond the last row, or once
            // the column pointer has left the grid.
            if (nskip > 0 || n >= NY || ptr < 0)
                return;
            m_AX[ptr, n] = (float)(ax / 131072.0);
            m_AY[ptr, n] = (float)(ay / 131072.0);
            m_D[ptr, n] = dist;
			if ((flag & 2) != 0)
				m_Set.SetBit(ptr, n);
			if ((flag & 0x4000) != 0)
				m_Contr.SetBit(ptr, n);
		}

        public void SetPoint(int n, int _nfr, int am, int ph, int err)
        {
            if (nskip > 0 || n >= NY || ptr < 0)
                return;
            // Only the upper 16 bits of amplitude and phase are stored.
            m_A[_nfr][ptr, n] = (short)(am >> 16);
            m_Ph[_nfr][ptr, n] = (short)(ph >> 16);
            m_E[_nfr][ptr, n] = err;

            // Error uses a coarser divisor for the first two frequencies and is then mirrored
            // around 500; for example, err 200000 on frequency 0 becomes 500 - 100 = 400. The
            // amplitude bucket is sqrt(am/1310.72), so am 1310720 lands in bucket 31. Each cell
            // stops counting at 255.
            if (_nfr < 2)
                err /= 2000;
            else
                err /= 10;
            err = 500 - err;
            am = (int)Math.Sqrt(am / 1310.72);
            if (err >= 0 && err < 1000 && am >= 0 && am < 1000 &&
                m_MapE[_nfr, am, err] != 255)
                m_MapE[_nfr, am, err]++;
        }

        public bool WantLine()
        {
            return nskip == 0 && ptr >= 0;
        }

        /// <summary>
        /// Returns whether another column remains; a skipped line only uses up one nskip and
        /// reports true.
        /// </summary>
        public bool CloseLine()
        {
            if (nskip > 0)
                { nskip--; return true; }
            if (ptr < 0)
                return false;
            if (dir)
                ptr--;
            else if (++ptr == NX) ptr = -1;
            return ptr >= 0;
        }

		public void Close(int mainfreq)
		{
            CloseRes(mainfreq);
        }

		public RSPadM CloseRes(int mainfreq)
		{
			PTBFileSave ptb = new PTBFileSave("$$TB_PTB.ptb", 100);
            for (int x = 0; x < NX; x++)
                for (int y = 0; y < NY; y++) {
                    double r = m_Ph[0][x, y] * 100.0;
                    double g = (nfr > 1) ? m_Ph[1][x, y] * 100.0 : 0.0;
                    double bl = (nfr > 2) ? m_Ph[2][x, y] * 100.0 : 0.0;
                    ptb.AddPoint(r, g, bl, m_A[0][x, y]);
                }
            double mult = 0x10000 * 100.0;
            // Appends 28000 points whose coordinates are the fractional parts of i*5000/m_flen[k]
            // for entries 0 to 2, scaled by 0x10000*100.
            for (int i = 0; i < 28000; i++) {
                double d; d = i * 5000.0 / m_flen[0]; d -= Math.Round(d);
                double g; g = i * 5000.0 / m_flen[1]; g -= Math.Round(g);
                double bl; bl = i * 5000.0 / m_flen[2]; bl -= Math.Round(bl);
                ptb.AddPoint(d * mult, g * mult, bl * mult, 10000);
            }
            ptb.Close();
            if (m_MapE != null)
				for (int n = 0; n < nfr; n++) {
				using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(1000, 1000, System.Drawing.Imaging.PixelFormat.Format24bppRgb)) {
					for (int x = 0; x < 1000; x++)
						for (int y = 0; y < 1000; y++) {
							// Row 500 is where the scaled error is zero, and it is drawn black as
							// a reference line.
							if (y == 500) {
								bmp.SetPixel(x, y, System.Drawing.Color.Black);
								continue;
							}
							// Counts pass through a square root so that small counts stay visible.
							// Count 1 gives r = 23 and the pixel (105,255,105). From count 29, r
							// exceeds 128, the outer channels drop to 0 and the middle one falls
							// toward 1 as the count nears 255.
							int r = (int)Math.Sqrt(m_MapE[n, x, y] * 575),
								g = 255, bl = 255;
							if (r > 128) { g = 0; bl = 383 - r; }
							else if (r > 0)
								g = 128 - r;
							bmp.SetPixel(x, y,
								System.Drawing.Color.FromArgb(g, bl, g));
						}
					bmp.Save("$$TB_Err_" + n + ".bmp",
						System.Drawing.Imaging.ImageFormat.Bmp);
				}
			}
			using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(NX, NY, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
            {
                // With fewer than three frequencies, the green and blue channels reuse the last
                // available amplitude bed.
                int gt1 = Math.Min(1, nfr - 1), gt2 = Math.Min(2, nfr - 1);
                for (int x = 0; x < NX; x++)
                    for (int y = 0; y < NY; y++)
                    {
                        // Brightness is sqrt(A/2)*2.55 clamped to 255; for example, A = 20000
                        // gives 100*2.55 = 255.
                        int r = Math.Min(255, MyMath.Round(Math.Sqrt(m_A[0][x, y] / 2.0) * 2.55));
                        int g = Math.Min(255, MyMath.Round(Math.Sqrt(m_A[gt1][x, y] / 2.0) * 2.55));
                        int bl = Math.Min(255, MyMath.Round(Math.Sqrt(m_A[gt2][x, y] / 2.0) * 2.55));
                        bmp.SetPixel(x, y, System.Drawing.Color.FromArgb(r, g, bl));
                    }
                bmp.Save("$$TB_Col.bmp", System.Drawing.Imaging.ImageFormat.Bmp);
            }
            return rsp;
        }

        public void Abort(int m_mainfr) { }
	}
}
