/*
 * Finds which points of one 3D set correspond to points of another. GetCorr compares inter-point
 * distances: two segments whose lengths differ by less than a limit link two candidate point
 * matches in a symmetric weighted graph. Groups of mutually linked candidates are then grown
 * greedily, and the group with the largest internal weight is kept. GetMrkLen1 and GetCorres build
 * that graph as an edge array sorted by node. Get3DByPos instead pairs points directly by
 * position, nearest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using norlania.lib.math.geom;

namespace melvania.processing.markers.align
{
    class Corr3D
    {
        /// <summary>
        /// Node k stands for point k / M2 of _P1 matched with point k % M2 of _P2. Returns the best
        /// group as rows of (index in _P1, index in _P2), or null when no node has a link.
        /// </summary>
        public static int[,] GetCorr(List<VD3> _P1, List<VD3> _P2, double _dlim)
        {
            int M1 = _P1.Count;
            int M2 = _P2.Count;

            int[,] res = null;
            var ft1 = GetMrkLen1(_P1);
            var ft2 = GetMrkLen1(_P2);

            var aw = GetCorres(ft1, ft2, _dlim, M2);
            int m = M1*M2;
            int num = aw.Length;
            // Because aw is sorted by b, the edges of each node form one contiguous run bounded by
            // head[i] and head[i+1], and sums[i] totals their weights.
            var head = new int[m + 1];       // head[i]-aw[head[i]]
            var sums = new double[m];
            int ka = 0;
            int maxmask = 0;
            for (int i = 0; i < m; i++)
            {
                head[i] = ka;
                double s = 0;
                while ((ka < num) && (aw[ka].b == i))
                {
                    s += aw[ka++].v;
                }
                sums[i] = s;
                maxmask = Math.Max(maxmask, (ka - head[i]));
            }
            head[m] = num;
            Console.WriteLine("nnz={0}, maxmsk={1}", num, maxmask);
            bool[] gu=new bool[m];
            bool[] first=new bool[m]; // temporary use, OR state to be added
            bool[] second=new bool[m];// entire use,    AND state to be added
            for (int i = 0; i < m; i++) gu[i] = true;
            // The two passes below draw on disjoint neighbours of the seed, so msi never needs
            // more than maxmask + 1 slots.
            int[] msi = new int[maxmask + 1];
            int[] tms = new int[maxmask];
            double tsum=0;
            // Each round seeds a group with the available node that has the largest positive
            // remaining weight. Every round retires at least its seed, so the search ends.
            for (; ; )
            {
                for (int i = 0; i < m; i++) first[i] = second[i] = false;
                double gsmax = 0;   // choose max sum  to be set first
                int mamax = -1;
                for (int i = 0; i < m; i++)
                {
                    if (!gu[i]) continue;
                    double gsum = sums[i];
                    if (gsum > gsmax)
                    {
                        gsmax = gsum;
                        mamax = i;
                    }
                }
                if (mamax < 0) break;      // no more points
                int ksub = 1;
                msi[0] = mamax;
                first[mamax] = second[mamax] = true;
                // Pass 0 offers the seed's still-available neighbours. Pass 1 offers neighbours
                // retired by earlier groups, but only those linked to every member chosen so far.
                for (int w = 0; w < 2; w++)
                {
                    int nb = 0;
                    for (int j = head[mamax]; j < head[mamax + 1]; j++)
                    {
                        int k = aw[j].a;
                        bool b = gu[k];
                        if (w != 0)
                        {
                            if (!b)
                            {
                            // check
                                int nc = 0;
                                for (int i = head[k]; i < head[k + 1]; i++)
                                    if (second[aw[i].a])
                                        nc++;
                                if (nc == ksub) b = true;
                            }
                            else b = false;   // reject point
                        }
                        if (b)
                        {
                            {
                                tms[nb++] = k;
                                first[k] = true; // pass point = set
                            }
                        }
                    }
                    // iteration over pass points
                    for (;;)
                    {
                        gsmax = 0;
                        int maxp = -1;
                        for (int i = 0; i < nb; i++)
                        {
                            double s = 0;
                            int k = tms[i];
                            if(second[k])continue;
                            for (int j = head[k]; j < head[k + 1]; j++)
                            {
                                if (first[aw[j].a]) s += aw[j].v; // add possible set markers
                            }
                            if (s > gsmax)
                            {
                                gsmax = s;
                                maxp = k;
                            }
                        }
                        if (maxp < 0) break;          // no more points

                        // choose max

                        second[maxp] = true;          // to be set marker
                        msi[ksub++] = maxp;            // add marker
                        int nbb = 0;
                        for (int i = 0; i < nb; i++)
                        {
                            int k = tms[i];
                            bool f = second[k];
                            // add to be set marker that has link with set old
                            if (!f)
                                for (int j = head[k]; j < head[k + 1]; j++)
                                {
                                    if (aw[j].a == maxp)
                                    {
                                        f = true;
                                        break;
                                    }
                                }
                            // proceed
                            if (f) tms[nbb++] = k;
                            else first[k] = false;
                        }
                        nb = nbb;
                    }
                    // END iteration over pass points
                }
// check double marker instance
                double w1 = 0;
                // w1 counts each internal link from both ends. With >=, a later group of equal
                // weight replaces an earlier one, and the first group is always recorded because
                // tsum starts at 0.
                for (int i = 0; i < ksub; i++)
                {
                    int k = msi[i];
                    for (int j = head[k]; j < head[k + 1]; j++)
                    {
                        if (second[aw[j].a])
                            w1 += aw[j].v;
                    }
                }
                if (w1 >= tsum)
                {
                    Console.WriteLine("nmrk={0}, ssum={1}", ksub,w1);
                    res = new int[ksub, 2];
                    for(int i=0;i<ksub;i++){
                        int k=msi[i];
                        res[i, 0] = k / M2;
                        res[i, 1] = k % M2;
                    }
                    tsum = w1;
                }
// remove found markers and iterate
                for (int i = 0; i < ksub; i++)
                {
                    int k = msi[i];
                    gu[k] = first[k] = second[k] = false;
                    for (int j = head[k]; j < head[k + 1]; j++)
                    {
                        sums[aw[j].a] -= aw[j].v;
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Both lists are sorted by length, so j only moves forward; once it reaches the end, no
        /// longer FT1 segment can match either. A match gets weight 1 - |difference| / dlim, so
        /// lengths 10 and 10.5 with dlim 2 give 0.75. Each match links both endpoint assignments in
        /// both directions.
        /// </summary>
        static SIID[] GetCorres(SIID[] FT1, SIID[] FT2,double dlim,int N2)
        {
            List<SIID> Corrs = new List<SIID>();
            int j=0;
            int N1=FT1.Length;
            int M2=FT2.Length;
            for (int k1 = 0; k1 < N1; k1++)
            {
                double t1 = FT1[k1].v;
                double ta = t1 - dlim;
                int a1 = FT1[k1].a;
                int b1 = FT1[k1].b;

                while ((j < M2) && (FT2[j].v <= ta)) j++;
                if (j == M2) break;

                for (int k2 = j; k2 < M2; k2++)
                {
                    double t2 = FT2[k2].v - t1;
                    if (t2 >= dlim) break;
                    int a2 = FT2[k2].a;
                    int b2 = FT2[k2].b;
                    t2 = (1 - Math.Abs(t2) / dlim);
                    Corrs.Add(new SIID(a1*N2+a2, b1*N2+b2,t2));
                    Corrs.Add(new SIID(a1*N2+b2, b1*N2+a2,t2));
                    Corrs.Add(new SIID(b1*N2+a2, a1*N2+b2,t2));
                    Corrs.Add(new SIID(b1*N2+b2, a1*N2+a2,t2));
                }
            }
            Corrs.Sort((a, b) =>
            {
                return a.b.CompareTo(b.b);
            });
            return Corrs.ToArray();
        }
        /// <summary>
        /// Lists all n(n-1)/2 point pairs as (lower index, higher index, distance), sorted by
        /// distance; for n = 4 that gives 6 entries.
        /// </summary>
        static SIID[] GetMrkLen1(List<VD3> M)
        {
            int n = M.Count;
            int num = (n * (n - 1)) / 2;
            SIID[] res = new SIID[num];
            int ik = 0;
            for (int i0 = 1; i0 < n; i0++)
            {
                for (int i1 = 0; i1 < i0; i1++)
                {
                    VD3 p1 = M[i1];
                    res[ik++] = new SIID(i1, i0, M[i0].Dist(ref p1));
                }
            }
            Array.Sort(res, (a, b) =>
            {
                return a.v.CompareTo(b.v);
            });
            return res;
        }

        /// <summary>
        /// Repeatedly takes the closest pair of unused points whose squared distance is below
        /// _lim², so rows come out in non-decreasing distance. Ties go to the lowest i, then the
        /// lowest j.
        /// </summary>
        internal static int[,] Get3DByPos(List<norlania.lib.math.geom.VD3> P1, List<norlania.lib.math.geom.VD3> P2, double _lim)
        {
            var _pr = new List<int[]>();
            int n = P1.Count;
            int m = P2.Count;
            bool[] used1 = new bool[n];
            bool[] used2 = new bool[m];
            for (; ; )
            {
                int bi = -1, bj = -1;
                double md = _lim * _lim;
                for (int i = 0; i < n; i++)
                    if (!used1[i])
                    {
                        for (int j = 0; j < m; j++)
                            if (!used2[j])
                            {
                                var ps = P1[i];
                                double dt = ps.Dist2(P2[j]);
                                if (dt < md)
                                {
                                    md = dt;
                                    bi = i;
                                    bj = j;
                                }
                            }
                    }
                if (bi < 0) break;
                _pr.Add(new int[] { bi, bj });
                used1[bi] = true;
                used2[bj] = true;
            }
            int k = _pr.Count();
            int[,] res = new int[k, 2];
            for (int i = 0; i < k; i++)
            {
                res[i, 0] = _pr[i][0];
                res[i, 1] = _pr[i][1];
            }
            return res;
        }
    }

    /// <summary>
    /// Holds two indices and a value; each sort here orders by v or by b.
    /// </summary>
    struct SIID
    {
       public int a, b;
       public double v;
       public SIID(int _a, int _b, double _v)
        {
            a = _a; b = _b; v = _v;
        }
       public override string ToString()
       {
           return string.Format("a={0}, b={1}, v={2}", a, b, v);
       }
    }
}
