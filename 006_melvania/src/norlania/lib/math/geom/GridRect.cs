/*
 * Describes a rectangular 2D grid as a pair of one-dimensional GridCut axes and forwards
 * coordinate checks and index conversions to the X axis and the Y axis. Grids can be scaled,
 * written to and read from a binary stream, and compared by value through their axes. Event
 * arguments carrying a scan preview image with its converters sit alongside, as does a
 * RegionConverter that turns pixel rectangles into angle bounds through an IScanPicCS.
 */
using System;
using System.IO;

namespace norlania.lib.math.geom
{
    public class GridRect
    {
        /// <summary> Координатная сетка по X
        /// </summary>
        protected GridCut m_xbg;

        /// <summary> Координатная сетка по Y
        /// </summary>
        protected GridCut m_ybg;

        /// <summary>
        /// The derived values below read through these getters, so they need both axes to be set.
        /// </summary>
        public GridCut XGrid { get { return m_xbg; } }
        public GridCut YGrid { get { return m_ybg; } }

        public double X0 { get { return XGrid.V0; } }
        public double Y0 { get { return YGrid.V0; } }

        public double DX { get { return XGrid.DV; } }
        public double DY { get { return YGrid.DV; } }

        public double XE { get { return XGrid.VE; } }
        public double YE { get { return YGrid.VE; } }

        public int NX { get { return XGrid.NV; } }
        public int NY { get { return YGrid.NV; } }

        /// <summary> Конструктор создания
        /// </summary>
        protected GridRect()
        {
            m_xbg = m_xbg = null;
        }

        public GridRect(GridCut xbg, GridCut ybg)
        {
            m_xbg = xbg;
            m_ybg = ybg;
        }

        public GridRect(double x0, double dx, int nx,
                        double y0, double dy, int ny)
        {
            m_xbg = new GridCut(x0, dx, nx);
            m_ybg = new GridCut(y0, dy, ny);
        }
        
        /// <summary>
        /// Returns a new grid whose origins and steps are multiplied by _cf, with the cell counts
        /// kept; this grid is not changed.
        /// </summary>
        public GridRect Scale(double _cf)
        {
            return new GridRect(X0 * _cf, DX * _cf, NX, Y0 * _cf, DY * _cf, NY);
        }

        #region IOMethods
        /// <summary>
        /// Writes count, origin and step for X, then for Y. LoadIn reads them back in the same
        /// order and passes them to GridCut as origin, step, count.
        /// </summary>
        public void Save(BinaryWriter bw)
        {
            bw.Write(m_xbg.NV);
            bw.Write(m_xbg.V0);
            bw.Write(m_xbg.DV);

            bw.Write(m_ybg.NV);
            bw.Write(m_ybg.V0);
            bw.Write(m_ybg.DV);
        }

        /// <summary>
        /// Replaces both axes with new GridCut objects, so other grids that share the previous axis
        /// objects are unaffected.
        /// </summary>
        public void LoadIn(BinaryReader br)
        {
            int nv = br.ReadInt32();
            double v0 = br.ReadDouble();
            double dv = br.ReadDouble();
            m_xbg = new GridCut(v0, dv, nv);

            nv = br.ReadInt32();
            v0 = br.ReadDouble();
            dv = br.ReadDouble();
            m_ybg = new GridCut(v0, dv, nv);
        }
        #endregion

        #region Compare
        public static bool operator ==(GridRect ga, GridRect gb)
        {
            // The casts to object compare references, which avoids a recursive call of this
            // operator. Two nulls are equal, and a null left side equals nothing else.
            if ((object)ga == null)
                return null == (object)gb;

            return ga.Equals(gb);
        }

        public static bool operator !=(GridRect ga, GridRect gb)
        {
            return !(ga == gb);
        }

        public override bool Equals(object x)
        {
            // Only GridRect instances can match; other types and null give false.
            return x is GridRect && Equals((GridRect)x);
        }

        public override int GetHashCode()
        {
            // XOR of the axis hashes. Swapping the two axes gives the same hash, which equality
            // tells apart because it compares the axes by position.
            return XGrid.GetHashCode() ^ YGrid.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("<GR {0}; {1}>", XGrid._ToString(), YGrid._ToString());
        }

        #endregion

        #region Equals
        public bool Equals(GridRect gr)
        {
            if ((object)gr == null)
                return false;

            // Equal when each axis compares equal to its counterpart under GridCut's == operator.
            return XGrid == gr.XGrid && YGrid == gr.YGrid;
        }
        #endregion

        #region ContainMethods
        public bool ContainsX(double xv) { return m_xbg.Contains(xv); }
        public bool ContainsY(double yv) { return m_ybg.Contains(yv); }
        public bool Contains(double xv, double yv)
        { 
            // Short-circuits, so Y is not checked when X lies outside.
            return m_xbg.Contains(xv) && m_ybg.Contains(yv); 
        }
        #endregion

        // ******************** Converts *****************************
        #region Converts
        public int XDToI(double xval) { return m_xbg.DToI(xval); }
        public int YDToI(double yval) { return m_ybg.DToI(yval); }

        public bool XSubCell(double v, out int idx, out double cdx)
        {
            return m_xbg.BSubCell(v, out idx, out cdx);
        }

        public bool YSubCell(double v, out int idx, out double cdx)
        {
            return m_ybg.BSubCell(v, out idx, out cdx);
        }

        public bool DToI(double xv, double yv, out int ix, out int iy)
        {
            // Both conversions run before their results are combined, so ix and iy are always
            // assigned, even when X fails.
            bool okx = m_xbg.DToI(xv, out ix);
            bool oky = m_ybg.DToI(yv, out iy);
            return okx&&oky;
        }

        public bool IToD(double ix, double iy, out double xv, out double yv)
        {
            xv = m_xbg.IToD(ix);
            yv = m_ybg.IToD(iy);
            // The conversion is done regardless of range. The flag is true only when both
            // fractional indices lie in [0, NV): with NV of 10, an index of 9.5 passes and 10 does
            // not.
            return (m_xbg.NV > ix) && (ix >= 0.0) && (m_ybg.NV > iy) && (iy >= 0.0);
        }

        public void GetDInd(double xv, double yv,
                            out double ix, out double iy)
        {
            ix = m_xbg.DInd(xv); iy = m_ybg.DInd(yv);
        }
        #endregion
    }

    public class EVProcPreviewEndArgs : EventArgs
    {
        //Header of the image with scanning results
        public System.Drawing.Bitmap Image;
        //object to convert the pixels of the result to degrees
        public IRegionConverter Converter;
        //object to test scan result image
        public IImageConverter ImageConverter;

        /// <summary>
        /// Event data for the end of a scan preview: the preview bitmap together with its
        /// pixel-to-angle converter and its image converter.
        /// </summary>
        public EVProcPreviewEndArgs(System.Drawing.Bitmap _bmp, IRegionConverter _conv, IImageConverter _ImageConverter)
        {
            Image = _bmp; Converter = _conv;
            ImageConverter = _ImageConverter;
        }
    }

    public class RegionConverter : IRegionConverter
    {
        private const double UNITS_PER_DEGREE = 11930464.711111112;
        private IScanPicCS m_spc;

        public RegionConverter(IScanPicCS spc)
        {
            m_spc = spc;
        }

        //returns for each rectangle array of double[4]
        //{leftAngle, rightAngle, topAngle, bottomAngle} in degrees
        public double[][] ToAngle(System.Drawing.Rectangle[] pixel)
        {
            //convert the bounding rectangles to the array of pixel bounding
            //for each point bounding by left, right, top, bottom
            //     0,   1,   2, 3
            int[][] bndPixel = Array.ConvertAll<System.Drawing.Rectangle, int[]>(pixel, a => new[] 
            {a.Left - 1, a.Right, a.Top - 1, a.Bottom}
            );

            // Each rectangle becomes {Left-1, Right, Top-1, Bottom}, so a rectangle at X=10, Y=20
            // of size 5x3 is passed as {9, 15, 19, 23}. The result is whatever RegionsToDegrees
            // returns for these bounds with its flag set to true.
            return m_spc.RegionsToDegrees(bndPixel, true);
        }

    }
}
