using melvania.CorrLib;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.processing.pslib
{
    /// <summary>
    /// Provides interpolation between the deflector angles and deflector directions
    /// </summary>
    /// <remarks>
    /// <para>
    /// The ray directions and gradients of the deflector are tabulated on a
    /// 128 x 128 grid of deflector angles as quadratic spline coefficients.
    /// </para> <para>
    /// PSDeflector also holds the distance correction of the frequency with the
    /// shortest wavelength, adjusted for the refraction of air.
    /// </para>
    /// </remarks>
    public class PSDeflector
    {
        const int NSpline = 128;
        const int NSplineShift = 7;
        const int VScaleShift = 20;

        int m_ap, m_am;
        int m_zpi;
        int m_M0, m_M1;				// Marker start, stop encoder readings
        bool m_pinv;

        /// <remarks> One needs 6 interpolated directions, and even though
        /// the directions are normalized, storing only 2, 30-bit direction
        /// degraded accuracy.  Thus each of the interpolated compononets is stored 
        /// as a 6-element array: 6 elements x 128 Rows x 128 Cols</remarks>
        int[] m_RDir0;

        /// <remarks> 6 x 8</remarks>
        short[] m_RDir1;

        int m_DDStart, m_DDStep, m_DDNPoints;
        int[] m_DDTbl;

        /// <summary>
        /// This turns three equally spaced samples a, b, c into quadratic coefficients about the
        /// middle one: value b, slope (c-a)/2, curvature (c-2b+a)/2. For 1, 4, 9 it gives 4, 4, 1.
        /// </summary>
        static void _GetSpline(double[,] pt, int k0, int k1, int k2, int m)
        {
            double a = pt[k0, m], b = pt[k1, m], c = pt[k2, m];
            pt[k0, m] = b;
            pt[k1, m] = (c - a) / 2;
            pt[k2, m] = (c - 2 * b + a) / 2;
        }


        /// <param name="_RI"><b>RayInfo structure</b> from which to obtain deflector specification</param>
        /// <param name="_cs"><b>PSCorrContext</b> that contains the local scalars.</param>
        public PSDeflector(RayInfoEx _RI, PSCorrContext _cs)
        {
            // The cast throws if the deflector is not spherical.
            SphericalRayDeflector dfl = (SphericalRayDeflector)_RI.Deflector;

            m_am = dfl.AX;
            // The pan amplitude comes from the context's unit phase, negated, and not from the
            // deflector.
            m_ap = -_cs.UPZ;
            m_zpi = _cs.ZPI;

            int[] markerAngles = dfl.MarkerAngles;
            if (markerAngles != null)
            {
                // This converts arc-seconds to encoder units, where 2^32 is a full turn.
                double cvt = 4294967296.0 / (360.0 * 3600.0);
                m_M0 = MyMath.IRound(markerAngles[0] * cvt);
                m_M1 = MyMath.IRound(markerAngles[1] * cvt);
            }

            m_RDir0 = new int[NSpline * NSpline * 6];
            m_RDir1 = new short[NSpline * NSpline * 6 * 8];

            m_pinv = dfl.IsPanInverted();

            double[,] pt = new double[9, 6];

            int ascale = (1 << 24);
            double vscale = (1 << VScaleShift);
            // Each of the 128 x 128 cells samples a 3 x 3 grid at half-cell steps of 2^24; cell a0
            // starts at 2 * 2^24 * a0.
            for (int a0 = 0; a0 < NSpline; a0++)
            {
                for (int a1 = 0; a1 < NSpline; a1++)
                {
                    int a = a1 * NSpline + a0;
                    int b0 = 2 * ascale * a0, b1 = 2 * ascale * a1;
                    for (int di0 = 0; di0 <= 2; di0++)
                        for (int di1 = 0; di1 <= 2; di1++)
                        {
                            VD3 rv, av;
                            dfl.GetRay(b0 + ascale * di0, b1 + ascale * di1, out rv, out av);
                            int k = di0 + di1 * 3;
                            pt[k, 0] = rv.X; pt[k, 1] = rv.Y; pt[k, 2] = rv.Z;
                            // The gradients are scaled by 2^20 before rounding so they keep
                            // precision as integers.
                            pt[k, 3] = av.X * vscale; pt[k, 4] = av.Y * vscale; pt[k, 5] = av.Z * vscale;
                        }
                    for (int m = 0; m < 6; m++)
                    {
                        // The splines run along di1 first, then along di0 over the results; this
                        // order leaves the constant term in pt[0] and the 8 higher-order terms in
                        // pt[1..8].
                        for (int k = 0; k < 3; k++)
                            _GetSpline(pt, k, k + 3, k + 6, m);
                        for (int k = 0; k < 9; k += 3)
                            _GetSpline(pt, k, k + 1, k + 2, m);

                        m_RDir0[a * 6 + m] = MyMath.IRound(pt[0, m]);
                        for (int l = 0; l < 8; l++)
                            m_RDir1[(a * 6 + m) * 8 + l] = (short)MyMath.IRound(pt[l + 1, m]);
                    }
                }
            }
            int j = 0;
            int pmin = int.MaxValue;
            // The distance table is taken from the frequency with the shortest wavelength.
            for (int i = 0; i < _RI.NFreqs(); i++)
            {
                int p = _RI.Corrector(i).WaveLength;
                if (p < pmin) { pmin = p; j = i; }
            }

            // crvt is 1 - 1/n; with n = 1.000292 it comes to about 2.92e-4, so 1000000 micrometres
            // gives a 292 micrometre correction.
            double crvt = 1 - 1 / _cs.AirDefl;

            DistDistCorrStruct ddc = _RI.Corrector(j).DCorr;
            if (ddc != null)
            {
                m_DDNPoints = ddc.NPoints;
                m_DDStart = ddc.CStart;
                m_DDStep = ddc.CStep;
                // The table is cloned so the air correction does not alter the corrector's own
                // data.
                m_DDTbl = (int[])ddc.Tbl.Clone();
                for (int i = 0; i < m_DDNPoints; i++)
                    m_DDTbl[i] -= MyMath.Round((m_DDStart + i * m_DDStep) * crvt);
            }
        }


        /// <summary>
        /// The measured unit amplitude (0x4000'0000) of the panning axis.
        /// </summary>
        public int APan { get { return m_ap; } }

        /// <summary>
        /// The measured unit amplitude (0x4000'0000) of the mirror axis.
        /// </summary>
        public int AMirr { get { return m_am; } }

        /// <summary>
        /// Tells whether the sense of panning rotation is 'inverted' relative
        /// to the notion of rotation about axis vector.
        /// </summary>
        public bool IsPanInverted { get { return m_pinv; } }

        /// <summary>
        /// Returns the start position of the reflective marker
        /// </summary>
        public int MarkerStart { get { return m_M0; } }
        /// <summary>
        /// Returns the end position of the reflective marker
        /// </summary>
        public int MarkerEnd { get { return m_M1; } }
        /// <summary>
        /// Returns true if the scan range corresponds to a region where the
        /// compiled probe head contained a marker.
        /// </summary>
        public bool HasMarker { get { return m_M0 != m_M1; } }
    }
}
