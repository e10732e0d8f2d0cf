/*
 * Collects integer points with an amplitude and an area id, sorts them by area and then z, y, x,
 * and packs each area into levels of detail through SmartPackOctree. The expected order is Add for
 * every point, then Sort, which reorders pts in place and builds the Areas start table, then
 * PackBits once per area id. PackBits marks each point it takes with area -1, so a point lands in
 * at most one level and packing an area twice yields nothing new. Init only resets the count for
 * reuse.
 */
using System;
using melvania.lib.math;

namespace pts2pld
{
    public class OctSeq
    {
        struct ShuffledPoint {
            public int p0, p1, p2;
            public short am,ar;

            public void Set(int x, int y, int z, short _am,short _ar)
            {
                p0 = x; p1 = y; p2 = z;
                ar = _ar; am = _am;
            }

            public double Diff(ref ShuffledPoint xp)
            {
                double dx, dy, dz;
                dx = p0 - xp.p0;
                dy = p1 - xp.p1;
                dz = p2 - xp.p2;
                return Math.Sqrt(dx * dx + dy * dy + dz * dz);
            }

            public void Get(out int x, out int y, out int z) { x = p0; y = p1; z = p2; }
        };

        private ShuffledPoint[] pts;
        /// <summary>
        /// L is the number of points held and L0 the capacity of pts.
        /// </summary>
        private int L, L0;
        private int ar0;
        /// <summary>
        /// Areas[r - ar0] is the index of the first sorted point of area r, with Areas[nr] = L
        /// closing the last range.
        /// </summary>
        private int[] Areas;
        private int Scale;
        private int Ampbit;

        public OctSeq(int _L0, int scale, int ampbit)
        {
            pts = new ShuffledPoint[_L0];
            L0 = _L0;
            L = 0;
            Scale = scale;
            Ampbit = ampbit;
        }

        public void Init()
        {
            L = 0;
        }

        public void Add(int x, int y, int z, short am, short ar)
        {
            if (L == L0)
            {
                // Capacity grows by half when full, e.g. from 1000 to 1500, copying the points
                // held so far.
                L0 = (int)(L0 * 1.5);
                ShuffledPoint[] np = new ShuffledPoint[L0];
                for(int i=0;i<L;i++) np[i] = pts[i];
                pts = np;
            }
            pts[L].Set(x, y, z, am, ar);
            L++;
        }

        public void Sort()
        {
            // Sort needs at least one point. ind first holds linked-list links (next index, -1 at
            // the end) built by Resort, whose returned head is the smallest point.
            int[] ind = new int[L];
            int i;

            for (i = 0; i < L; i++) ind[i] = -1;
            int k = Resort(ind,0, L);
            //==transform index
            int g = 0, s;
            // Walking the sorted list turns ind into a target map: ind[old position] = new
            // position.
            while (k >= 0)
            {
                i = ind[k];
                ind[k] = g++;
                k = i;
            }
            //==move points
            ShuffledPoint smp;
            int j;
            ShuffledPoint np;
            // Applies that permutation in place by following each cycle with two temporaries;
            // every slot filled is marked ind[x] = x, so indices already in place are skipped
            // later.
            for (i = 0; i < L; i++)
            {
                if (ind[i] != i)
                {
                    smp = new ShuffledPoint();
                    j = 0;
                    s = ind[i];
                    np = pts[s];
                    pts[s] = pts[i];
                    k = ind[s];
                    ind[s] = s;
                    while (true)
                    {
                        if (k == i)
                        {
                            pts[k] = np;
                            ind[k] = k;
                            break;
                        }
                        smp = pts[k];
                        pts[k] = np;
                        j = ind[k];
                        ind[k] = k;
                        if (j == i)
                        {
                            pts[j] = smp;
                            ind[j] = j;
                            break;

                        }
                        np = pts[j];
                        pts[j] = smp;
                        k = ind[j];
                        ind[j] = j;
                    }
                }
            }
            ind = null;
            ar0 = pts[0].ar;
            // Area ids with no points between the first and last get an empty range: sorted ids 2,
            // 2, 4 give ar0 = 2 and Areas = {0, 2, 2, 3}, so area 3 covers [2, 2).
            int nr = pts[L - 1].ar + 1 - ar0;
            Areas = new int[nr + 1];
            j = ar0 - 1;
            for (i = 0; i < L; i++)
            {
                if (pts[i].ar != j)
                {
                    k = pts[i].ar;
                    while ((j = j + 1) <= k)
                        Areas[j - ar0] = i;
                    j--;
                }
            }
            Areas[nr] = L;
        }

        /// <summary>
        /// Sorts the range [a, e) as a linked list and returns its head. Each half is sorted
        /// recursively, then the two lists are merged by the key (ar, p2, p1, p0), and the rest of
        /// one list is appended when the other runs out.
        /// </summary>
        private int Resort(int[] ind, int a, int e)
        {
            if (e - a == 1) return a;
            int m = (a + e) / 2;
            a = Resort(ind, a, m);
            m = Resort(ind, m, e);
            int a0=0,j=-1;
            while (true)
            {
                int d = pts[m].ar - pts[a].ar;
                int d2 = pts[m].p2 - pts[a].p2;
                int d1 = pts[m].p1 - pts[a].p1;
                int d0 = pts[m].p0 - pts[a].p0;
                // a is taken when m's key is greater; on equal keys m goes first.
                if (d > 0 || d == 0 && (d2 > 0 || d2 == 0 && (d1 > 0 || d1 == 0 && d0 > 0)))
                {
                    if (j < 0) a0 = a;
                    else ind[j] = a;
                    j = a;
                    a = ind[a];
                    if (a >= 0) continue;
                    ind[j] = m;
                    return a0;
                }
                if (j < 0) a0 = m;
                else ind[j] = m;
                j = m;
                m = ind[m];
                if (m < 0) break;
            }
            ind[j] = a;
            return a0;
        }

        public int[] PackBits(int na, int MaxLev, double cf, out int LRes, out int[] NPts, out int[] Offsets, out int[] BBox)
        {
            // The area's points are pts[b0..n1), and the output starts with room for 8 ints per
            // point.
            int b0 = Areas[na - ar0];
            int n1 = Areas[na + 1 - ar0];
            int b1 = (n1-b0) * 8;
            int[] b = new int[b1];
            NPts = new int[MaxLev + 1];
            Offsets = new int[MaxLev + 1];

            int off = 0;
            Console.Write("AR[{0}]: ", na);
            BBox = new int[6];
            // BBox holds the min and max of x, y and z over all points taken; if none is taken,
            // the extremes stay at Int32.MaxValue and MinValue.
            BBox[0] = BBox[2] = BBox[4] = Int32.MaxValue;
            BBox[1] = BBox[3] = BBox[5] = Int32.MinValue;
            
            // Amplitudes keep their top Ampbit bits of 15: with Ampbit 8 the shift is 7, so 32767
            // becomes 255.
            int ca = 15 - Ampbit;
            for (int k = MaxLev; k >= 0; k--)
            {
                Offsets[k] = off;
                // The minimum spacing for level k is cf^(3k), capped at 2^30. With cf 2, level 3
                // needs 512 and level 0 needs 1, which with integer coordinates only drops a point
                // identical to the last one taken.
                int nmin = (int)Math.Min(Math.Pow(cf, (3 * k)), (1 << 30));
                var p = new SmartPackOctree(b, off, b1, Scale, Ampbit);
                int np = -1;
                int np1 = 0;
                for (int i = b0; i < n1; i++)
                {
                    if (pts[i].ar >= 0)
                    {
                        if (np >= 0)
                        {
                            // Distance is measured to the previous point taken at this level in
                            // sorted order, not to the nearest one.
                            double d = pts[i].Diff(ref pts[np]);
                            if (d < nmin) continue;
                        }
                        int x, y, z;
                        pts[i].Get(out x, out y, out z);
                        ModBBox(BBox, x, y, z);
                        p.AddPoint(x, y, z, pts[i].am >> ca);
                        pts[i].ar = -1;
                        np = i;
                        np1++;
                    }
                }

                // The next level writes after this one's end, in whatever buffer the packer ends
                // with; the final offset is returned as LRes.
                p.Close(out off);
                b = p.Buffer;
                NPts[k] = np1;
                Console.Write("{0} ", np1);
            }
            Console.WriteLine("");
            LRes = off;
            return b;
        }

        void ModBBox(int[] bb, int x, int y, int z)
        {
            bb[0] = Math.Min(x, bb[0]);
            bb[1] = Math.Max(x, bb[1]);
            bb[2] = Math.Min(y, bb[2]);
            bb[3] = Math.Max(y, bb[3]);
            bb[4] = Math.Min(z, bb[4]);
            bb[5] = Math.Max(z, bb[5]);
        }
    }
}
