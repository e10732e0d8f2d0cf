/*
 * Holds scan regions as rectangles bounded by four doubles and collects them, in the order added,
 * into a polygon that can report a summed width and export its bounds as arrays.
 */
using System;
using System.Collections.Generic;

namespace BsStructScanApi
{
    public class ScanRegion
    {
        public double Left, Right, Bottom, Top;
    }

    public class ZPolygon
    {
        List<ScanRegion> m_regs = new List<ScanRegion>();
        
        public ZPolygon()
        {
        }

        public void AddRegion(ScanRegion r)
        {
            m_regs.Add(r);
        }

        public int NRegions
        {
            get { return m_regs.Count; }
        }

        public ScanRegion this[int n]
        {
            get
            {
                // Indices outside 0..NRegions-1 give null rather than throwing.
                if (n >= 0 && n < NRegions)
                    return m_regs[n];
                return null;
            }
        }

        /// <summary>
        /// Each region's |Right - Left| is truncated to int before summing, so regions 10.2..20.9
        /// and 0..0.5 give 10 + 0 = 10.
        /// </summary>
        public int Sector()
        {
            int sc = 0;
            for (int i = 0; i < NRegions; i++)
                sc += (int)Math.Abs(this[i].Right - this[i].Left);
            return sc;
        }

        public double[][] ToDoubleArray()
        {
            var rd = new double[NRegions][];
            for (int i = 0; i < NRegions; i++)
            {
                ScanRegion r=m_regs[i];
                rd[i] = new double[]{r.Left,r.Right,r.Bottom,r.Top} ;
            }
            return rd;
        }
    }
}
