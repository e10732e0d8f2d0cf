/*
 * Matches two 2D point sets, given as n×2 integer arrays, by finding the translation that maps
 * base points onto marker points. It tries this twice, once with the marker x as given and once
 * with it mirrored. For each try, a 128×128 histogram of all pairwise differences votes for a
 * shift, the weighted mean of the fullest bin refines it, and pairs are then matched greedily by
 * their residual to that shift. FindCorr's steps must run in order, since each reads the instance
 * fields the previous one set.
 */
using System;

namespace melvania.processing.markers.align
{
	public class Constellations2D
	{
        const int M=128;        // number of subdivisions
        const int SH= 25;       // number of shift bits

        int m_NX;               // number of base points
        int m_NY;               // number of obtained points
		
		private double[,,] m_stat;
		private int[,]     m_base;
        private int[,]     m_mrk;
        private int        m_sign;
        private int        m_dx,m_dy;

        public static Constellations2DResult FindCorrespondence(int[,] _base, int[,] _mrk)
        {
            var cc = new Constellations2D();
            var r0 = cc.FindCorr(_base, _mrk, false);
            var r1 = cc.FindCorr(_base, _mrk, true);
            // A lower Qual wins; on a tie the mirrored result r1 is returned.
            if (r0.Qual < r1.Qual) return r0;
            return r1;
        }

        private Constellations2DResult FindCorr(int[,] _base, int[,] _mrk, bool qinv)
        {
            m_base = _base;
            m_mrk = _mrk;
            m_NX = _base.GetLength(0);
            m_NY = _mrk.GetLength(0);
            m_sign = (qinv) ? -1 : 1;
            m_stat = new double[M, M, 3];
            AddPoints();        // calculate statistics
            GetBestShift();     // find best shift
            var h = GetPairShifts();
            return    CollectBestPairs(h);       // extract best pairs

        }
        public Constellations2D()
        {
        }

        // add information to shift statistics
        void AddPoints()
		{
			for (int j0 = 0; j0 < m_NX; j0++)
			{
				int xb = m_base[j0, 0];
				int yb = m_base[j0, 1];
				// Every vote from this base point carries a weight in [0, 1] taken from its x
				// coordinate.
				double w = Math.Abs( Math.Sin( xb / 683565275.5764316));
				for (int j1 = 0; j1 < m_NY; j1++)
				{
					int xm = m_mrk[j1, 0]*m_sign - xb;
					int ym = m_mrk[j1, 1] - yb;
					// The unsigned shift keeps the top 7 bits of the 32-bit difference, so the
					// bins cover the whole int range cyclically: xm = -5 is 0xFFFFFFFB and lands
					// in bin 127, next to bin 0.
					int ixm = (int)((uint)xm >> SH);
					int iym = (int)((uint)ym >> SH);
					// Each pair votes into its own bin and the next bin on each axis, wrapping 127
					// to 0, so a cluster split by a bin border still collects in one bin. The
					// offsets wrap in int arithmetic: for xm = -5 they are 2^25 - 5 in bin 127 and
					// -5 in bin 0, and each gives -5 back when added to its bin origin.
					for (int ix = 0; ix < 2; ix++)
						for (int iy = 0; iy < 2; iy++)
						{
							int _i = (ixm + ix) % M;
							int _j = (iym + iy) % M;
							m_stat[_i, _j, 0] = 
								m_stat[_i, _j, 0] + w;
							m_stat[_i, _j, 1] =
								m_stat[_i, _j, 1] + w*( xm - (_i << SH));
							m_stat[_i, _j, 2] =
								m_stat[_i, _j, 2] + w*( ym - (_j << SH));                    }
				}
			}
		}

        // find shift values as average over maximum bin
        void GetBestShift()
        {
            int imax=0;
            int jmax=0;
                // The scan uses a strict comparison, so among equal weights the first bin in
                // row-major order wins.
                double max = m_stat[0, 0, 0];
                for (int i = 0; i < M; i++)
                    for (int j = 0; j < M; j++)
                    {
                        if (m_stat[i, j, 0] > max)
                        {
                            max = m_stat[i, j, 0];
                            imax = i;
                            jmax = j;
                        }
                    }
                // The shift is the bin origin plus the weighted mean offset of the votes in that
                // bin.
                m_dx = (imax << SH) + (int)(m_stat[imax, jmax, 1]/max);
                m_dy = (jmax << SH) + (int)(m_stat[imax, jmax, 2] / max);
        }
        /// <summary>
        /// Lists the squared residual of every base/marker pair after the found shift is removed,
        /// sorted ascending so the closest pairs come first.
        /// </summary>
        SIID[] GetPairShifts()
        {
            SIID[] arr = new SIID[m_NX * m_NY];
            int ka = 0;
            for (int i = 0; i < m_NX; i++)
            {
                for (int j = 0; j < m_NY; j++)
                {
                    double dx = m_mrk[j, 0] * m_sign - m_base[i, 0] - m_dx;
                    double dy = m_mrk[j, 1] - m_base[i, 1] - m_dy;
                    arr[ka].a = i;
                    arr[ka].b = j;
                    arr[ka].v = dx * dx + dy * dy;
                    ka++;
                }
            }
            Array.Sort(arr, (a, b) =>
            {
                return a.v.CompareTo(b.v);
            });
            return arr;
        }
        Constellations2DResult CollectBestPairs(SIID[] arr)
        {
            var ua = new bool[m_NX];
            var ub = new bool[m_NY];
            int num = Math.Min(m_NX, m_NY);
            int kn = 0;
            int k = 0;
            // Greedy one-to-one matching: pairs are walked from the smallest residual, and a pair
            // is taken only if neither point is used yet. Taken pairs are compacted to the front
            // of arr, still in residual order.
            while (kn < num)
            {
                if ((!ua[arr[k].a]) && (!ub[arr[k].b]))
                {
                    arr[kn] = arr[k];
                    ua[arr[kn].a] = true;
                    ub[arr[kn].b] = true;
                    kn++;
                }
                k++;
            }
            // The threshold is twice the residual of the pair at one sixth of the rank; pairs are
            // kept up to that limit, which rejects outliers without a fixed distance. The limit is
            // inclusive, so at least the pair at that rank is kept even when dlim is zero.
            kn = num / 6;
            double dlim = 2 * arr[kn].v;
            while ((kn < num) && (arr[kn].v <= dlim)) kn++;

            int[,] pairs = new int[kn, 2];
            double sdx = 0, sdy = 0;
            // The mean remaining residual of the kept pairs refines the shift.
            for (int j = 0; j < kn; j++)
            {
                int _x = arr[j].a;
                int _y = arr[j].b;
                pairs[j, 0] = _x;
                pairs[j, 1] = _y;
                sdx += m_mrk[_y, 0] * m_sign - m_base[_x, 0] - m_dx;
                sdy += m_mrk[_y, 1] - m_base[_x, 1] - m_dy;
            }

            return new Constellations2DResult
            {
                NPairs = kn,
                Pairs = pairs,
                DX = m_dx + (int)(sdx / kn),
                DY = m_dy + (int)(sdy / kn),
                QInv = m_sign < 0,
                Qual = Math.Sqrt(dlim) / 3314.017975308642
            };
        }
    }
    /// <summary>
    /// Each row of Pairs is a base index followed by a marker index. DX and DY map base coordinates
    /// to marker coordinates, with the marker x negated when QInv is set.
    /// </summary>
    public class Constellations2DResult
	{
		public int DX;
		public int DY;
        public bool QInv;
		public int NPairs;	// number of found pairs
		public int[,] Pairs;
		public double Qual;
	}
}
