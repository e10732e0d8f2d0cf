/*
 * Fits a plane, a sphere, or a plane with per-amplitude-bin corrections to resolved 3D points,
 * accumulating least-squares rows in an SQMatr. Process converts each usable point through the
 * deflector and adds one row according to the mode, while apt keeps a running coordinate sum and
 * count. DoClose adds regularising rows in calibration mode, solves into line, and turns the sums
 * into a mean. BestFitResult then normalises the solved coefficients into plane or sphere
 * parameters, measures signed distances of further points, and gathers residual statistics for
 * Print.
 */
using System;
using Gen = melvania.lib.Gen;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.CorrLib;
using melvania.lib.Interfaces;
using melvania.processing.mflib.common;

namespace melvania.processing.mflib.work
{
    public class MFBestFit : MFCollectResolvedPoints
    {
        private MFBestFitMode m_pmode;
        private SQMatr M;
        private double[] line, line2; private int deg;
        private RayInfoEx m_corr;
        private double[] apt;
        /// <summary>
        /// Calibration splits amplitude into NADPoints bins, each ADStep wide in the amplitude's
        /// upper 16 bits.
        /// </summary>
        private int NADPoints = 40, ADStep = 500;

        public MFBestFit(MFBestFitMode pmode, RayInfoEx _corr)
        {
            m_pmode = pmode;
            switch (pmode) {
                case MFBestFitMode.PLANE: deg = 3; break;
                case MFBestFitMode.SPHERE: deg = 4; break;
                case MFBestFitMode.SURPH2D: deg = 9; break;
                case MFBestFitMode.AMP_CALIBR:
                    // Unknowns are three plane coefficients plus one inverse-range term per bin
                    // (NADPoints+1 of them). line2 counts how many points fell into each bin.
                    deg = 3 + NADPoints + 1; line2 = new double[deg + 1]; break;
            }
            M = new SQMatr(deg); line = new double[deg + 1]; m_corr = _corr;
            apt = new double[4];
        }

        public override void Process(MFResolvedPtsLine pts)
        {
            if (IsComplete)
                return;
            MFResolvedPoint[] p = pts.Points;
            int n = pts.LPts;
            IRayDeflector Defl = m_corr.Deflector;
            for (int i = 0; i < n; i++)
            {
                int flg = p[i].Flag;
                // Skips points with zero amplitude, with |Dist| under 10000, or with flag bit 4 or
                // 32 set (mask 36).
                if (p[i].Amp == 0 || MyMath.IAbs(p[i].Dist) < 10000 || ((flg & 36) != 0))
                    continue;
                double dist = p[i].Dist;
                VD3 pt = Defl.GetPointByFS(p[i].AX, p[i].AY, dist);
                apt[0] += pt.X; apt[1] += pt.Y; apt[2] += pt.Z; apt[3]++;
                switch (m_pmode)
                {
                    case MFBestFitMode.PLANE:
                        // The plane row models x*a + y*b + z*c = 1.
                        line[0] = pt.X; line[1] = pt.Y; line[2] = pt.Z; line[3] = 1;
                        M.AddLine(line, 1); break;
                    case MFBestFitMode.SPHERE:
                        // The sphere row is 2x*a + 2y*b + 2z*c - d = x²+y²+z², which is linear in
                        // the centre (a,b,c) and in d; BestFitResult recovers the radius as
                        // sqrt(a²+b²+c²-d).
                        line[0] = 2 * pt.X; line[1] = 2 * pt.Y; line[2] = 2 * pt.Z; line[3] = -1;
                        line[4] = pt.X * pt.X + pt.Y * pt.Y + pt.Z * pt.Z;
                        M.AddLine(line, 1); break;
                    case MFBestFitMode.AMP_CALIBR:
                        int j;
                        for (j = 0; j < deg; j++) line[j] = 0.0;
                        // The bin is the amplitude divided by ADStep*65536, rounded and capped at
                        // NADPoints; for example, 2.6 units gives bin 3.
                        double amp = p[i].Amp; amp /= ADStep << 16;
                        amp = Math.Max(amp, 0.0); int A =
                            (int)Math.Round(amp);
                        A = Math.Min(A, NADPoints);
                        double r = MyMath.pyth(pt.X, pt.Y, pt.Z);
                        line[0] = pt.X; line[1] = pt.Y; line[2] = pt.Z;
                        // The row is x*a + y*b + z*c + (1/r)*k_A = 1, with one correction unknown
                        // k_A for each bin.
                        line[deg] = 1; line[A + 3] = 1.0 / r; M.AddLine(line, 1); line2[A + 3]++; break;
                }
            }
        }

        public override void DoClose()
        {
            if (m_pmode == MFBestFitMode.AMP_CALIBR) {
                double epsilon = 1E-16;
                double deps = apt[3] * epsilon;
                // Weak rows pull each bin term toward its neighbour, weighted by the accepted
                // point count times 1e-16.
                for (int i = 3; i < 3 + NADPoints; i++)
                {
                    for (int j = 0; j <= deg; j++)
                        line[j] = 0.0;
                    line[i] = 1.0; line[i + 1] = -1.0; M.AddLine(line, deps);
                }

                // The bin-count row has a last entry of 0, so it pulls the count-weighted sum of
                // bin terms toward zero.
                M.AddLine(line2, epsilon);
            }
            M.GetBest(line);
            // If no point was accepted, apt[3] is 0 and the mean comes out NaN.
            apt[0] /= apt[3]; apt[1] /= apt[3]; apt[2] /= apt[3];
            Gen.LogWin.Default.LogEx.WriteLine("BestFit: number of points={0:F0}", apt[3]);
        }

        public BestFitResult GetResult() { return new BestFitResult(m_pmode, line, apt, m_corr); }

        public override void Abort() { }
    }

    public class BestFitResult
    {
        private MFBestFitMode m_mode;
        private double[] pars;
        private RayInfoEx m_corr;
        private IRayDeflector defl;
        private double ssum, smax = 5000.0, dmin = 5000.0, dmax = -5000.0; private int npts;

        public BestFitResult(MFBestFitMode _mode, double[] _res, double[] _apt, RayInfoEx _rays)
        {
            m_mode = _mode;
            switch (_mode)
            {
                case MFBestFitMode.PLANE:
                    pars = new double[4];
                    double d1 = MyMath.pyth(_res[0], _res[1], _res[2]);
                    // Dividing by the normal length turns a*x + b*y + c*z = 1 into a unit normal
                    // and an offset 1/|n|, so that n·p - pars[3] is a signed distance. For
                    // example, (0,0,0.001) gives normal (0,0,1) and offset 1000.
                    pars[0] = _res[0] / d1; pars[1] = _res[1] / d1; pars[2] = _res[2] / d1; pars[3] = 1 / d1;
                    break;
                case MFBestFitMode.SPHERE:
                    pars = new double[4];
                    pars[0] = _res[0]; pars[1] = _res[1]; pars[2] = _res[2];
                    pars[3] = _res[0] * _res[0] + _res[1] * _res[1] + _res[2] * _res[2] - _res[3];
                    if (pars[3] <= 0) throw new Exception("Error in Sphere detection");
                    pars[3] = Math.Sqrt(pars[3]); break;
                case MFBestFitMode.AMP_CALIBR:
                    // For calibration, _res holds deg+1 = 45 values, so n = 40 and pars[4..44]
                    // receive _res[3..43].
                    int n = _res.Length - 5;
                    pars = new double[n + 5];
                    double d2 = MyMath.pyth(_res[0], _res[1], _res[2]);
                    pars[0] = _res[0] / d2; pars[1] = _res[1] / d2; pars[2] = _res[2] / d2; pars[3] = 1 / d2;
                    for (int i = 0; i <= n; i++)
                        pars[i + 4] = _res[i + 3];
                    break;
            }
            m_corr = _rays; defl = m_corr.Deflector;
        }

        public int GetPointDist(int ax, int ay, int dist, bool qexp)
        {
            VD3 pt = defl.GetPointByFS(ax, ay, dist);
            double sdist = 0.0;
            switch (m_mode)
            {
                case MFBestFitMode.PLANE:
                    sdist = pars[0] * pt.X + pars[1] * pt.Y + pars[2] * pt.Z - pars[3];
                    break;
                case MFBestFitMode.SPHERE:
                    sdist = MyMath.pyth(pt.X - pars[0], pt.Y - pars[1], pt.Z - pars[2]) - pars[3]; break;
            }
            if (qexp)
            {
                // Points beyond ±smax still count as smax squared toward sigma, but they do not
                // move min or max.
                if (sdist < smax && sdist > -smax)
                {
                    dmin = Math.Min(dmin, sdist); dmax = Math.Max(dmax, sdist);
                    ssum += sdist * sdist; npts++;
                }
                else
                {
                    ssum += smax * smax; npts++;
                }
            }
            // The distance is truncated toward zero.
            return (int)sdist;
        }

        public void Print()
        {
            switch (m_mode)
            {
                case MFBestFitMode.PLANE:
                    Gen.LogWin.Default.LogEx.WriteLine("{0:F6}*x+{1:F6}*y+{2:F6}*z={3:F0}", pars[0], pars[1], pars[2], pars[3]);
                    break;
                case MFBestFitMode.SPHERE:
                    Gen.LogWin.Default.LogEx.WriteLine("ctr=({0:F0},{1:F0},{2:F0}), rad={3:F0}", pars[0], pars[1], pars[2], pars[3]);
                    break;
                case MFBestFitMode.AMP_CALIBR:
                    Gen.LogWin.Default.LogEx.WriteLine("{0:F6}*x+{1:F6}*y+{2:F6}*z={3:F0}", pars[0], pars[1], pars[2], pars[3]);
                    string s = "";
                    for (int i = 4; i < pars.Length; i++)
                        s += ((int)pars[i]) + " ";
                    Gen.LogWin.Default.LogEx.WriteLine(s);
                    break;
            }
            if (npts > 0)
                Gen.LogWin.Default.LogEx.WriteLine("Statistics: {0} points inside {1:F0}, sigma={2:F2}, min={3:F0}, max={4:F0}",
                    npts, smax, Math.Sqrt(ssum / npts), dmin, dmax);
        }
    }
}
