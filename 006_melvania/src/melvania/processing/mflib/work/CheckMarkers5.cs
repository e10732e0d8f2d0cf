/*
 * Detects spherical markers in a grid of scanned points and returns their fitted centres, along
 * with diagnostic raster layers. Each point's range is first adjusted by a gradient-based
 * correction, then the point is converted to 3D through the deflector. Candidate points are chosen
 * in one of two ways: by distance from the valid point nearest the grid centre, or by local
 * surface curvature followed by splitting into connected patches. Each candidate set is fitted
 * with a free sphere and then refined for five cycles, with a fixed-radius solver when a target
 * radius is known. Accepted spheres get their scanner angles recovered by RestoreCenter.
 */
using System;
using System.Linq;

using norlania.lib.math;
using norlania.lib.math.geom;

using melvania.lib.Interfaces;

using melvania.processing.mflib.common;
using melvania.processing.mflib.project;

namespace melvania.processing.mflib.work {
  public class CheckMarkers5 {
    IRayDeflector corr;
    MFResolvedPoint[][] arr;
    int NX, NY;
    double CapSize, RaySize;

    /// <summary>
    /// These defaults are always overwritten by the constructor.
    /// </summary>
    double RT = 19050;
    double RMin = 15e+03, RMax = 25e+04;

    double RayFocus=1e7;
    bool UseCenter = true;

    /// <summary>
    /// `a` must hold at least `_nline` arrays of MFResolvedPoint, each at least `_npts` long.
    /// </summary>
    internal CheckMarkers5(System.Collections.ArrayList a, int _nline, int _npts, IRayDeflector _corr, MFMarkerInfo _info) {
      NX = _nline;
      NY = _npts;
      arr = new MFResolvedPoint[NX][];
      for(int la = 0; la < NX; la++) {
        arr[la] = (MFResolvedPoint[])a[la];
      }
      corr = _corr;

      RT = _info.R;
      // A zero marker radius falls back to the option radius. If that is zero too, the radius
      // stays free and the bounds come from the options.
      if(RT == 0)
        RT = _info.Opt.SPRad;

      if(RT != 0) {
        // With a known radius, accepted spheres must lie strictly between half and twice it. For
        // example, RT 19050 gives bounds 9525 to 38100.
        RMin = RT / 2.0;
        RMax = 2.0 * RT;
      } else {
        RMin = _info.Opt.SPRMin;
        RMax = _info.Opt.SPRMax;
      }

      CapSize = _info.Opt.SPCapAngle;
      RaySize = _info.Opt.RaySize;
      RayFocus = _info.Opt.RayFocus;
      UseCenter = _info.Opt.SPUseCenter;
    }

    /// <summary>
    /// `rsp` stays null whenever the method returns early: empty grid, no valid centre point, or a
    /// failed first fit. Otherwise it receives the raster layers.
    /// </summary>
    internal MarkerAA[] FindBestMarkers(out RSPadM rsp) {
      rsp = null;
      if(NX == 0 || NY == 0) {
        rsp = null;
        return(new MarkerAA[0]);
      }

      bool[,] q = new bool[NX, NY];
      VD3[,] pts = new VD3[NX, NY];
      for(int ix = 0; ix < NX; ix++) {
        for(int jy = 0; jy < NY; jy++) {
          // A point counts as valid only when bit value 2 of its Flag is set; invalid cells keep a
          // default VD3 in `pts`.
          q[ix, jy] = (arr[ix][jy].Flag & 2) != 0;
        }
      }
      // The correction is added to the raw Dist before 3D conversion, so it is in the same units
      // as Dist.
      int[,] corr = CorrectGradient(arr, q, NX, NY);
      for(int ix = 0; ix < NX; ix++) {
        for(int jy = 0; jy < NY; jy++) {
          if(q[ix, jy])
            pts[ix, jy] = this.corr.GetPointByFS(arr[ix][jy].AX, arr[ix][jy].AY, arr[ix][jy].Dist + corr[ix, jy]);
        }
      }

      System.Collections.ArrayList res = new System.Collections.ArrayList();
      MemF map_R = null, map_R1 = null, map_R2 = null;
      MemS amp = new MemS(NX, NY);
      BitMask mask = new BitMask(NX, NY);
      BitMask m1 = new BitMask(NX, NY);
      if(UseCenter) {
        int m = NX / 2, n = NY / 2;
        bool found = false;
        // Searches square rings of growing half-width around the grid centre and keeps the first
        // valid cell found, which becomes the seed.
        for(int i1 = 0; !found && i1 <= m && i1 <= n; i1++) {
          for(int k1 = m - i1; !found && k1 <= m + i1 && k1 < NX; k1++) {
            for(int l1 = n - i1; l1 <= n + i1 && l1 < NY; l1++) {
              if(q[k1, l1]) {
                m = k1;
                n = l1;
                found = true;
                break;
              }
            }
          }
        }
        if(!found)
          return(new MarkerAA[0]);
        VD3 ptc = pts[m, n];
        int a0 = arr[m][n].AX, m0 = arr[m][n].AY;
        // The gathering radius is 1.4 times the target radius, or 1.4 times RMax when the radius
        // is free.
        double R0 = (RT == 0 ? RMax : RT) * 1.4;
        int sum = 0;
        _findSphere fs = new _findSphere();
        for(int i = 0; i < NX; i++) {
          for(int j = 0; j < NY; j++) {
            if(q[i, j]) {
              // Only the upper 16 bits of the amplitude are stored in the "A" layer.
              amp[i, j] = (short)(arr[i][j].Amp >> 16);
              double dist = ptc.Dist(ref pts[i, j]);
              if(dist <= R0) {
                mask.SetBit(i, j);
                fs.AddPoint(pts[i, j]);
                sum++;
              }
            }
          }
        }
        VD3 C;
        double R, disp;
        bool bl = fs.GetSphere(out C, out R, out disp);
        if(!bl) {
          return(new MarkerAA[0]);
        }
        int ncyc = 5;
        // Each cycle rebuilds the inlier set from the whole grid: points whose distance to the
        // last centre is within twice the last RMS deviation of the last radius. Only the final
        // cycle's inliers are marked in m1.
        for(int k = 1; k <= ncyc; k++) {
          sum = 0;
          I_findSphere fr;
          if(RT == 0)
            fr = new _findSphere();
          else
            fr = new _findFixedSphere(RT, C);
          for(int i = 0; i < NX; i++) {
            for(int j = 0; j < NY; j++) {
              VD3 p = pts[i, j];
              double dst = Math.Sqrt(p.Dist2(C));
              if(Math.Abs(dst - R) < 2 * disp) {
                if(k == ncyc) {
                  m1.SetBit(i, j);
                }
                fr.AddPoint(p);
                sum++;
              }
            }
          }
          bl = fr.GetSphere(out C, out R, out disp);
          if(!bl)
            break;
        }
        // A sphere is accepted only if the last fit succeeded, its radius is inside the bounds,
        // and its RMS deviation is under a third of the radius.
        if(bl && R > RMin && R < RMax && disp < R / 3) {
          MarkerAA mrk = new MarkerAA("", C.X, C.Y, C.Z, MarkerType.Spherical);
          // Lower is better. For example, disp 0.5, R 20 and 100 inliers give 0.5/20/10*10 =
          // 0.025.
          mrk.qual = disp / R / Math.Sqrt(sum) * 10.0;
          mrk.p1 = R;
          RestoreCenter(ref mrk, m0, a0);
          res.Add(mrk);
        }
      } else {
        // In this branch every valid point gets a local quadratic fit of range over angle, and its
        // two curvature values are stored in the R1, R2 and R layers.
        double[,] amx = new double[NX, NY], rmx = new double[NX, NY];
        map_R = new MemF(NX, NY);
        map_R1 = new MemF(NX, NY);
        map_R2 = new MemF(NX, NY);
        double[] br = new double[7];
        SQMatr mat = new SQMatr(6);
        for(int i = 0; i < NX; i++) {
          for(int j = 0; j < NY; j++) {
            if(q[i, j]) {
              amp[i, j] = (short)(arr[i][j].Amp >> 16);
              amx[i, j] = rmx[i, j] = 0;

              double x0 = (double)arr[i][j].AX, y0 = (double)arr[i][j].AY;
              double yscl = Math.Abs(Math.Sin(x0 / 6.835652755764316e+08));
              mat.Init();
              {
                int nn = 4;
                for(int nnx = -nn; nnx <= nn; nnx++) {
                  for(int nny = -nn; nny <= nn; nny++) {
                    // The neighbourhood is a disc with nnx²+nny² ≤ 20, limited to valid cells
                    // inside the grid.
                    if(nnx * nnx + nny * nny <= nn * (nn + 1))
                      if(i + nnx >= 0 && i + nnx < NX)
                        if(j + nny >= 0 && j + nny < NY)
                          if(q[i + nnx, j + nny]) {
                            double x = ((double)arr[i + nnx][j + nny].AX - x0) / 6.835652755764316e+08,
                              y = ((double)arr[i + nnx][j + nny].AY - y0) / 6.835652755764316e+08 * yscl,
                              z = arr[i + nnx][j + nny].Dist + corr[i + nnx, j + nny];
                            // The columns are x², 2xy, y², x, y and 1, regressed on corrected
                            // range, so br[0..5] receives the surface coefficients.
                            br[0] = x * x;
                            br[1] = 2 * x * y;
                            br[2] = y * y;
                            br[3] = x;
                            br[4] = y;
                            br[5] = 1;
                            br[6] = z;
                            mat.AddLine(br, 1.0);
                          }
                  }
                }
              }
              bool bl = mat.GetBest(br);
              if(bl) {
                for(int k = 0; k < 5; k++)
                  br[k] /= br[5];
                double a11 = br[0], a12 = br[1], a22 = br[2];
                double x0d = br[3], y0d = br[4];
                double dsq0 = x0d * x0d + y0d * y0d;
                double q0 = dsq0 * (dsq0 + 1);
                double mrr = 0, mrt = 0, mtt = 0;
                // With zero slope the quadratic form is used as is. Otherwise it is re-expressed
                // in the direction of the gradient (x0d, y0d) and the direction across it.
                if(x0d == 0 && y0d == 0) {
                  mrr = a11;
                  mrt = a12;
                  mtt = a22;
                } else {
                  mrr = (a11 * x0d * x0d + 2 * a12 * x0d * y0d + a22 * y0d * y0d) / q0;
                  mrt = (-a11 * x0d * y0d + a12 * (x0d * x0d - y0d * y0d) + a22 * x0d * y0d) / Math.Sqrt(dsq0 * q0);
                  mtt = (a11 * y0d * y0d - 2 * a12 * x0d * y0d + a22 * x0d * x0d) / dsq0;
                }
                double dt = Math.Sqrt((mrr - mtt) * (mrr - mtt) + 4 * mrt * mrt);
                // D1 and D2 equal the trace minus and plus the discriminant, which is twice the
                // eigenvalues of the form [[mrr,mrt],[mrt,mtt]].
                double D1 = mrr + mtt - dt;
                double D2 = mrr + mtt + dt;
                double bkm = br[5] * Math.Sqrt(dsq0 + 1);
                double r1 = D1 / bkm, r2 = D2 / bkm;
                map_R1[i, j] = (float)(r1 * 1e6);
                map_R2[i, j] = (float)(r2 * 1e6);
                map_R[i, j] = (float)((r1 + r2) / 2 * 1e6);

                // A cell enters the mask only when both curvature values lie between 1/RMax and
                // 1/RMin.
                if(r1 < 1.0 / RMin && r1 > 1.0 / RMax)
                  if(r2 < 1.0 / RMin && r2 > 1.0 / RMax)
                    mask.SetBit(i, j);
              }
            }
          }
        }
        int nparts;
        // Labels run from 1 to nparts; cnt is sized nparts+1 so that label 0 can be counted too,
        // and it is then ignored.
        MemI spl = mask.SplitMap(out nparts);
        int[] cnt = new int[nparts + 1];
        for(int i = 0; i < NX; i++)
          for(int j = 0; j < NY; j++)
            cnt[spl[i, j]]++;
        // Patches with fewer than 20 cells are not fitted.
        int minpts = 20;
        for(int p = 1; p <= nparts; p++)
          if(cnt[p] >= minpts) {
            int sum = 0;
            _findSphere fs = new _findSphere();
            int ax = 0, ay = 0;
            for(int i = 0; i < NX; i++) {
              for(int j = 0; j < NY; j++) {
                if(spl[i, j] == p) {
                  // `ay` takes the AX and `ax` the AY of the last cell in the patch. Together with
                  // the argument order at RestoreCenter, AY reaches `ap0` and AX reaches `am0`,
                  // the same order the centre branch uses.
                  ay = arr[i][j].AX;
                  ax = arr[i][j].AY;
                  fs.AddPoint(pts[i, j]);
                  sum++;
                }
              }
            }
            VD3 C;
            double R, disp;
            bool bl = fs.GetSphere(out C, out R, out disp);
            if(bl) {
              int ncyc = 5;
              for(int k = 1; k <= ncyc; k++) {
                sum = 0;
                I_findSphere fr;
                if(RT == 0)
                  fr = new _findSphere();
                else
                  fr = new _findFixedSphere(RT, C);
                for(int i = 0; i < NX; i++) {
                  for(int j = 0; j < NY; j++) {
                    VD3 pt = pts[i, j];
                    double dst = Math.Sqrt(pt.Dist2(C));
                    if(Math.Abs(dst - R) < 2 * disp) {
                      if(k == ncyc) {
                        m1.SetBit(i, j);
                      }
                      fr.AddPoint(pt);
                      sum++;
                    }
                  }
                }
                bl = fr.GetSphere(out C, out R, out disp);
                if(!bl)
                  break;
              }
              if(bl && R > RMin && R < RMax && disp < R / 3) {
                MarkerAA mrk = new MarkerAA("", C.X, C.Y, C.Z, MarkerType.Spherical);
                mrk.qual = disp / R / Math.Sqrt(sum) * 10.0;
                mrk.p1 = R;
                RestoreCenter(ref mrk, ax, ay);
                res.Add(mrk);
              }
            }
          }
      }
      // Correct arrays of points
      MemI smap = new MemI(NX, NY);
      for(int ix = 0; ix < NX; ix++) {
        for(int jy = 0; jy < NY; jy++) {
          smap[ix, jy] = corr[ix, jy];
        }
      }
      // Every return after this point also fills `rsp`. R, R1 and R2 are present only in the
      // curvature branch, and "bUserMask" is added without data.
      GridRect grid = new GridRect(0, 1.0 / 1000, NX, 0, 1.0 / 1000, NY);
      rsp = new RSPadM(grid);
      rsp.AddBedA("A", amp);
      if(map_R != null)
        rsp.AddBedA("R", map_R);
      if(map_R1 != null)
        rsp.AddBedA("R1", map_R1);
      if(map_R2 != null)
        rsp.AddBedA("R2", map_R2);
      rsp.AddBedA("Corr", smap);
      rsp.AddBedB("Area", mask);
      rsp.AddBedB("Area1", m1);
      rsp.AddBedB("bUserMask");

      return((MarkerAA[])res.ToArray(typeof(MarkerAA)));
    }

    /// <summary>
    /// Back-computes the marker centre with both true and false for the first BackCalc argument. It
    /// keeps the result whose rounded angles lie nearest, in squared grid units, to the seed
    /// angles. If both fail, PointSph is left untouched.
    /// </summary>
    void RestoreCenter(ref MarkerAA mrk, int ap0, int am0) {
      MyMath.ToSphere(mrk.Point3D.X, mrk.Point3D.Y, mrk.Point3D.Z, out double r, out double th, out double ph);
      bool bl0 = corr.BackCalc(true, th, ph, r, out double pc0, out double tc0, out double rc0);
      bool bl1 = corr.BackCalc(false, th, ph, r, out double pc1, out double tc1, out double rc1);
      // The horizontal result is brought close to `ap0` with RFraction before the two results are
      // compared.
      if(bl0)
        pc0 = MyMath.RFraction(pc0, ap0, 4.294967296e+09);
      if(bl1)
        pc1 = MyMath.RFraction(pc1, ap0, 4.294967296e+09);
      if(bl0 || bl1) {
        double qual0 = bl0
          ? MyMath.sqr(ap0 - MyMath.IRound(pc0)) + MyMath.sqr(am0 - MyMath.IRound(tc0))
          : double.MaxValue;
        double qual1 = bl1
          ? MyMath.sqr(ap0 - MyMath.IRound(pc1)) + MyMath.sqr(am0 - MyMath.IRound(tc1))
          : double.MaxValue;
        // On a tie the second solution is kept.
        if(qual0 < qual1)
          mrk.PointSph = new VD3(pc0, tc0, rc0);
        else
          mrk.PointSph = new VD3(pc1, tc1, rc1);
      }
    }

    /// <summary>
    /// For each valid point, returns an integer range offset that is the negated product of the
    /// local range gradient and the relative amplitude gradient, scaled by RaySize² · RayFocus /
    /// range. Points whose fits fail get 0.
    /// </summary>
    int[,] CorrectGradient(MFResolvedPoint[][] arr, bool[,] qset, int NX, int NY) {
      double[] line = new double[4];
      double[] sol = new double[3];
      SQMatr M1 = new SQMatr(3);
      SQMatr M2 = new SQMatr(3);   // Amp distribution
      int[,] corr = new int[NX, NY];
      for(int i0 = 0; i0 < NX; i0++) {
        for(int j0 = 0; j0 < NY; j0++) {
          if(qset[i0, j0]) {
            double a0 = (double)arr[i0][j0].AX, a1 = (double)arr[i0][j0].AY;
            double yscl = Math.Abs(Math.Sin(a0 / 6.835652755764316e+08));
            double R0 = arr[i0][j0].Dist;
            M1.Init();
            M2.Init();
            int nn = 3;
            // The threshold grows with the square of the centre range.
            double max2dist2 = MyMath.sqr(R0 / 1.1930464711111112e+07);
            for(int i = -nn; i <= nn; i++) {
              for(int j = -nn; j <= nn; j++) {
                if(i0 + i >= 0 && i0 + i < NX)
                  if(j0 + j >= 0 && j0 + j < NY)
                    if(qset[i0 + i, j0 + j]) {
                      double x = (double)arr[i0 + i][j0 + j].AX - a0;
                      double y = ((double)arr[i0 + i][j0 + j].AY - a1) * yscl;
                      double R = arr[i0 + i][j0 + j].Dist;
                      // Neighbours whose range differs from the centre too steeply for their
                      // angular offset are dropped from both plane fits.
                      if((R - R0) * (R - R0) > (x * x + y * y) * max2dist2)
                        continue;
                      double Amp = arr[i + i0][j + j0].Amp;
                      line[0] = x;
                      line[1] = y;
                      line[2] = 1.0;
                      line[3] = R;
                      M1.AddLine(line, 1.0);
                      line[3] = Amp;
                      M2.AddLine(line, 1.0);
                    }
              }
            }
            // After the fit, `line` holds the range plane (slope x, slope y, range at centre) and
            // `sol` holds the amplitude plane with the same layout.
            bool bl1 = M1.GetBest(line);
            if(bl1) {
              bl1 = M2.GetBest(sol);
              if(bl1) {
                double deriv = RayFocus / line[2];
                double CtoAngle = RaySize * RaySize * deriv;
                // Dividing by sol[2] makes the amplitude gradient relative. The product is
                // truncated to int, and it is stored negated.
                int r = (int)((line[0] * sol[0] + line[1] * sol[1]) / sol[2] * CtoAngle);
                corr[i0, j0] = -r;
              }
            }
          }
        }
      }
      return corr;
    }

    }

  /// <summary>
  /// Fits a free sphere by linear least squares. Each point gives |p|² = k + 2p·C, so the unknowns
  /// are k and the centre C, and R² = k + |C|².
  /// </summary>
  class _findSphere : I_findSphere {
    SQMatr M;
    double[] line;
    System.Collections.ArrayList pts;

    internal _findSphere() {
      M = new SQMatr(4);
      line = new double[5];
      pts = new System.Collections.ArrayList();
      }

    public void AddPoint(VD3 pt) {
      line[0] = 1;
      line[1] = 2 * pt.X;
      line[2] = 2 * pt.Y;
      line[3] = 2 * pt.Z;
      line[4] = pt.X * pt.X + pt.Y * pt.Y + pt.Z * pt.Z;
      M.AddLine(line, 1.0);
      // Points are kept so the RMS radial deviation can be computed after the fit.
      pts.Add(pt);
      }

    public bool GetSphere(out VD3 C, out double R, out double disp) {
      bool bl = M.GetBest(line);
      C = new VD3();
      R = disp = 0;
      if(!bl)
        return(false);

      C = new VD3(line[1], line[2], line[3]);
      double rq = line[0] + line[1] * line[1] + line[2] * line[2] + line[3] * line[3];
      R = Math.Sqrt(rq);
      double dsp = 0;
      int k = 0;
      foreach(VD3 pt in pts) {
        dsp += MyMath.sqr(Math.Sqrt(pt.Dist2(C)) - R);
        k++;
        }
      // `disp` is the root mean square of the distances to the sphere surface.
      disp = Math.Sqrt(dsp / k);
      return(true);
      }
    }

  /// <summary>
  /// Fits only the centre of a sphere with known radius RT, using one linearised least-squares step
  /// around the starting centre CT.
  /// </summary>
  class _findFixedSphere : I_findSphere {
    double RT;
    VD3 CT;
    SQMatr M;
    double[] line;
    System.Collections.ArrayList pts;

    internal _findFixedSphere(double r, VD3 c) {
      RT = r;
      CT = c;
      M = new SQMatr(3);
      line = new double[4];
      pts = new System.Collections.ArrayList();
      }

    public void AddPoint(VD3 pt) {
      // Each row encodes |p−C| ≈ RT, linearised at CT: the unit vector from p toward CT, dotted
      // with C, equals RT + p·(CT−p)/|p−CT|.
      double R = Math.Sqrt(pt.Dist2(CT));

      line[0] = (CT.X - pt.X) / R;
      line[1] = (CT.Y - pt.Y) / R;
      line[2] = (CT.Z - pt.Z) / R;
      line[3] = RT + (pt.X * (CT.X - pt.X) + pt.Y * (CT.Y - pt.Y) + pt.Z * (CT.Z - pt.Z)) / R;

      M.AddLine(line, 1.0);
      pts.Add(pt);
      }

    public bool GetSphere(out VD3 C, out double R, out double disp) {
      bool bl = M.GetBest(line);
      C = new VD3();
      R = disp = 0;
      if(!bl)
        return(false);

      // The radius is always reported as RT; only the centre comes from the solve.
      R = RT;
      C = new VD3(line[0], line[1], line[2]);
      double dsp = 0;
      int k = 0;
      foreach(VD3 pt in pts) {
        dsp += MyMath.sqr(Math.Sqrt(pt.Dist2(C)) - R);
        k++;
        }
      disp = Math.Sqrt(dsp / k);
      return(true);
      }

    }
}
