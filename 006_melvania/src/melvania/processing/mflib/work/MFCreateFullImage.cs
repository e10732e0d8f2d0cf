/*
 * Builds a full-circle range image from resolved scan points. The constructor lays a grid over the
 * whole 2π of pan and over polar rows from _btm upward, then allocates an "A" amplitude bed, a "Z"
 * range bed and a fill mask. Process projects each flagged point through the deflector model into
 * the grid cell it falls in and stores its amplitude and range there. A later point overwrites an
 * earlier point in the same cell. GetResult returns the shared RSPadM.
 */
using System;
using melvania.CorrLib;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.processing.mflib.work
{
    /// <summary>
    /// Like <see cref="MFCreatePartRSP"/> but reading only from full-pane scans.
    /// </summary>
    public class MFCreateFullImage : MFCollectResolvedPoints
    {
        private RSPadM rsp;
        private GridRect gr;
        private int NX, NY;

        private melvania.CorrLib.RayInfoEx conf;

        private IAmpCorrector m_iac;

        private MemS m_A;
        private MemI m_Z;
        private BitMask m_fill;

        /// <summary>
        /// Инициализация
        /// </summary>
        /// <param name="UseAdjusted">Использовать ли нелинейную кривую дистанции возвращаемого луча лазера.</param>
        public MFCreateFullImage(double _btm, double _res, melvania.CorrLib.RayInfoEx _conf, bool UseAdjusted)
        {
            double sw = _res;
            // Column count is rounded so that the step divides 2π exactly: _res=0.01 gives NX=628
            // and sw≈0.010005.
            NX = MyMath.IRound(2 * Math.PI / sw);
            sw = 2 * Math.PI / NX;
            // Rows cover π-_btm in steps of sw; with _btm=0.5 this gives NY=264 and sz0≈-1.0706,
            // so the rows end at π/2.
            NY = MyMath.IRound((Math.PI - _btm) / sw);
            double sz0 = Math.PI / 2 - sw * NY;
            gr = new GridRect(-Math.PI, sw, NX, sz0, sw, NY); 
            rsp = new RSPadM(gr);
            rsp.AddBedS("A"); rsp.AddBedI("Z"); 
            conf = _conf;
            m_A = (MemS)rsp.GetBedArray("A");
            m_Z = (MemI)rsp.GetBedArray("Z");
            m_fill = new BitMask(NX, NY);
            // Amplitude correction is used only when UseAdjusted is set; otherwise m_iac stays
            // null and raw amplitudes are stored.
            if (UseAdjusted) m_iac = conf.GetAmpCorrector();
        }

        /// <summary>
        /// Обрабатывается очередная строка
        /// </summary>
        public override void Process(melvania.processing.mflib.common.MFResolvedPtsLine pts)
        {
            // Once IsComplete is set, further lines are ignored.
            if (IsComplete)
                return;

            VD3 v = new VD3();

            melvania.processing.mflib.common.MFResolvedPoint[] Arr = pts.Points;
            for (int i = 0; i < pts.LPts; i++)
            {
                int fl = Arr[i].Flag;
                // Only points with flag bit value 2 are placed in the image.
                if ((fl & 2) != 0)
                {
                    v = conf.Deflector.GetPointByFS(Arr[i].AX, Arr[i].AY, Arr[i].Dist);
                    VD3 d0;
                    conf.Deflector.ToProj(ref v, out d0);
                    double x0 = gr.XGrid.DInd(d0.X);
                    double y0 = gr.YGrid.DInd(d0.Y);
                    int ix = MyMath.Round(x0);
                    int iy = MyMath.Round(y0);
                    // Columns wrap around the full turn: ix=-1 becomes NX-1 and ix=NX becomes 0;
                    // rows outside 0..NY-1 are dropped.
                    ix = ((ix + NX) % NX);
                    if (iy >= 0 && iy < NY)
                    {
                        int a0 = Arr[i].Amp;
                        int r0 = MyMath.Round(d0.Z);
                        if (m_iac != null)
                            a0 = m_iac.GetAdjustedAmplitude(r0, a0);
                        // The amplitude, corrected or not, is shifted right 16 bits to fit the
                        // short bed, and the range is rounded from d0.Z.
                        m_A[ix, iy] = (short)(a0 >> 16);
                        m_Z[ix, iy] = r0;
                        m_fill.SetBit(ix, iy);
                    }
                }
            }
        }

        public override void DoClose()
        {
        }

        public RSPadM GetResult()
        {
            return (rsp);
        }

        public override void Abort()
        {
        }
    }
}
