/*
 * Resamples lines of resolved points onto a regular grid in two stages. Along each line,
 * consecutive points in the same row are averaged. Whenever the row changes, values are
 * interpolated at each integer row crossed and fed into per-row accumulators. Each row then
 * averages samples that share a column, and when the column changes it emits interpolated points
 * for the columns crossed through Proc.PutADPoint. DoClose flushes every row and ends Proc.
 */
using System;
using melvania.lib.Gen;
using melvania.processing.mflib.common;
using norlania.lib.math;
using M = norlania.lib.math.MyMath;

namespace melvania.processing.mflib.work
{
    public class MFInterp2D : MFProcessResolvedPoints
    {
        double DX;
        double DY;
        double X0;
        double Y0;
        int NY;
        /// <summary>
        /// Half a cell when odd rows are offset. It is subtracted before choosing a column and
        /// added back in the output position.
        /// </summary>
        double DOdd;
        bool qSharp;
        /// <summary>
        /// Grid centre. Input angles are brought near it with M.RFraction before scaling.
        /// </summary>
        double xc, yc;

        MFCollectInterpolatedPoints Proc;

        /// <summary>
        /// Per-row state: the Last arrays hold the previous averaged column sample, and the Cur
        /// arrays accumulate the current one. The scalar last/cur fields do the same along the
        /// input line.
        /// </summary>
        double[] ALast, DLast, XLast;
        int[] FLast, NLast, IXLast;
        double[] ACur, DCur, XCur;
        int[] FCur, NCur, IXCur;
        double alast, dlast, xlast, ylast;
        int flast, nlast, iylast;
        double acur, dcur, xcur, ycur;
        int fcur, ncur, iycur;

        int maxjx, maxjy;
        int njmpx, njmpy;

        public MFInterp2D(double _x0, double _y0, double _dx, double _dy, int _NX, int _NY, bool _qodd, double _qmaxhjmp, double _qmaxvjmp,
            bool _qSharp, MFCollectInterpolatedPoints _proc)
        {
            X0 = _x0;
            Y0 = _y0;
            DX = _dx;
            DY = _dy;
            NY = _NY;
            DOdd = _qodd ? 0.5 : 0.0;
            Proc = _proc;

            double HJump = 8000000.0;
            double VJump = 8000000.0;

            // The gap limits in cells are the larger of the given jump and 8000000, divided by the
            // step, plus 2. For example, DX = 1e6 with _qmaxhjmp = 0 gives 10. Gaps this wide or
            // wider are not filled.
            maxjx = (int)(Math.Max(_qmaxhjmp, HJump) / DX) + 2;
            maxjy = (int)(Math.Max(_qmaxvjmp, VJump) / DY) + 2;
            qSharp = _qSharp;

            xc = X0 + DX * _NX / 2.0;
            yc = Y0 + DY * _NY / 2.0;

            ALast = new double[NY];
            DLast = new double[NY];
            XLast = new double[NY];
            ACur = new double[NY];
            DCur = new double[NY];
            XCur = new double[NY];

            NLast = new int[NY];
            FLast = new int[NY];
            IXLast = new int[NY];
            NCur = new int[NY];
            FCur = new int[NY];
            IXCur = new int[NY];

            for (int n = 0; n < NY; n++)
                NLast[n] = NCur[n] = 0;
            nlast = ncur = 0;
        }

        public override void Process(MFResolvedPtsLine pts)
        {
            if (IsComplete) return;
            MFResolvedPoint[] pq = pts.Points;
            int islast = pts.LPts;
            // Resetting here keeps the first point of a line from being joined to the last point
            // of the previous line.
            nlast = ncur = 0;
            for (int i = 0; i < islast; i++)
            {
                int fl = pq[i].Flag;
                // A point without flag bit 2 ends the current run. The next valid point starts
                // fresh, with no interpolation across the break.
                if ((fl & 2) == 0)
                {
                    FlushLast();
                    nlast = 0;
                    continue;
                }

                // AY feeds the grid's x axis and AX its y axis.
                double px = pq[i].AY, py = pq[i].AX;

                px = M.RFraction(px, xc, 4294967296.0);
                py = M.RFraction(py, yc, 4294967296.0);

                double x = (px - X0) / DX;
                double y = (py - Y0) / DY;

                int iy = (int)Math.Floor(y);
                if (ncur != 0)
                {
                    // With qSharp, every point is flushed on its own instead of being averaged
                    // with others in the same row.
                    if (qSharp || iy != iycur)
                        FlushLast();
                }
                if (ncur == 0)
                {
                    acur = pq[i].Amp;
                    dcur = pq[i].Dist;
                    xcur = x;
                    ycur = y;
                    iycur = iy;
                    fcur = fl;
                    ncur = 1;
                }
                else
                {
                    acur += pq[i].Amp;
                    dcur += pq[i].Dist;
                    xcur += x;
                    ycur += y;
                    fcur |= fl;
                    ncur++;
                }
            }
            FlushLast();
            // Ends this stage as soon as the downstream collector reports it is complete.
            if (Proc.IsComplete) EndProcess();
        }

        /// <summary>
        /// Averages the current group and, if the previous group lies in another row, fills rows
        /// iymin+1..iymax. For example, ylast = 2.3 and ycur = 4.6 fill row 3 at u ≈ 0.30 and row 4
        /// at u ≈ 0.74. The current group then becomes the previous one.
        /// </summary>
        void FlushLast()
        {
            if (ncur == 0)
            {
                nlast = 0;
                return;
            }
            if (ncur != 1)
            {
                xcur /= ncur;
                ycur /= ncur;
                acur /= ncur;
                dcur /= ncur;
            }
            if (nlast != 0 && iycur != iylast)
            {
                int iymax = Math.Max(iylast, iycur), iymin = Math.Min(iylast, iycur);
                int f = flast | fcur;
                // A jump of two or more rows is counted. Jumps of maxjy rows or more are counted
                // but not filled.
                if (iymax - iymin >= 2) njmpy++;
                if (iymax - iymin < maxjy)
                {
                    for (int iy = iymin + 1; iy <= iymax; iy++)
                    {
                        // Rows outside the grid are skipped, but the rest of the jump is still
                        // filled.
                        if (iy >= 0 && iy < NY)
                        {
                            double u = (iy - ylast) / (ycur - ylast);
                            double t = xlast + u * (xcur - xlast);
                            double a = alast + u * (acur - alast);
                            double d = dlast + u * (dcur - dlast);

                            if ((iy & 1) != 0)
                                t -= DOdd;
                            int ix = (int)Math.Floor(t);

                            // A new column, or qSharp, closes the row's current sample first, so
                            // only samples with the same column are averaged.
                            if (NCur[iy] != 0)
                            {
                                if (qSharp || ix != IXCur[iy])
                                    XFlush(iy);
                            }
                            if (NCur[iy] == 0)
                            {
                                IXCur[iy] = ix;
                                XCur[iy] = t;
                                ACur[iy] = a;
                                DCur[iy] = d;
                                FCur[iy] = f;
                                NCur[iy] = 1;
                            }
                            else
                            {
                                XCur[iy] += t;
                                ACur[iy] += a;
                                DCur[iy] += d;
                                FCur[iy] |= f;
                                NCur[iy]++;
                            }
                        }
                    }
                }
            }
            nlast = 1;
            xlast = xcur;
            ylast = ycur;
            alast = acur;
            dlast = dcur;
            flast = fcur;
            iylast = iycur;
            ncur = 0;
        }

        /// <summary>
        /// Averages row n's current sample. Points are emitted only when the column differs from
        /// the row's previous sample, for columns imin+1..imax, with values interpolated between
        /// the two samples. Emission stops once the gap reaches maxjx. The local xc hides the
        /// grid-centre field.
        /// </summary>
        void XFlush(int n)
        {
            if (NCur[n] == 0)
            {
                NLast[n] = 0;
                return;
            }
            double xc = XCur[n];
            double ac = ACur[n];
            double dc = DCur[n];
            int m;
            if (NCur[n] != 1)
            {
                m = NCur[n];
                xc /= m;
                ac /= m;
                dc /= m;
            }
            int il = IXLast[n], ic = IXCur[n];

            if (NLast[n] != 0)
            {
                if (il != ic)
                {
                    int imax = Math.Max(il, ic), imin = Math.Min(il, ic);
                    int f = FLast[n] | FCur[n];
                    if (imax - imin >= 2) njmpx++;
                    if (imax - imin < maxjx)
                        for (int ix = imin + 1; ix <= imax; ix++)
                        {
                            double u = (ix - xc) / (XLast[n] - xc);
                            double a = ac + u * (ALast[n] - ac);
                            double d = dc + u * (DLast[n] - dc);

                            // The output position rounds back to grid coordinates. Odd rows get
                            // the half-cell offset again when DOdd is set.
                            Proc.PutADPoint(M.IRound(Y0 + DY * n), M.IRound(X0 + DX * (ix + DOdd * (n & 1))), ix, n, f, a, d);
                        }
                }
            }
            NLast[n] = 1;
            XLast[n] = xc;
            ALast[n] = ac;
            DLast[n] = dc;
            FLast[n] = FCur[n];
            IXLast[n] = IXCur[n];
            NCur[n] = 0;
        }

        /// <summary>
        /// Flushing every row moves each row's pending sample into its Last slot, emitting any
        /// final points, before Proc is ended.
        /// </summary>
        public override void DoClose()
        {
            LogWin.Default.Log.WriteLine("MFInterp2D - closing");
            for (int n = 0; n < NY; n++)
                XFlush(n);

            Proc.EndProcess();
        }

        public override void Abort()
        {
            if (Proc != null)
            {
                Proc.Abort();
                Proc = null;
            }
        }
    }

}
