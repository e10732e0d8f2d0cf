/*
 * Finds a rigid transform (a rotation between two translations) that carries one set of 3D points
 * onto a paired base set, and uses it to classify marker correspondences. DoAlign refines a matrix
 * over 20 passes. Each pass loads the pairs into a fresh MarkersAlign through AddPair and calls
 * GetTransform. GetTransform centres both sets on their weighted centroids, fits a rotation, and
 * wraps that rotation between the two centroid shifts. DoSmartAlign reruns DoAlign while dropping
 * pairs whose relative residual exceeds a shrinking threshold, and the MarkersCorrSet overload and
 * Select3Sigma turn such thresholds into USED/NEW marker status.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using norlania.lib.math.geom;
using norlania.lib.math;

namespace melvania.processing.markers.align {
  /// <summary>
  /// Each instance collects weighted pairs for a single GetTransform call. XM and NPoints are
  /// scratch state set inside GetTransform, so GetAvPoint, QOrt and Xch only work after
  /// GetTransform has allocated XM.
  /// </summary>
  public class MarkersAlign
    {
      /// <summary>
      /// VecPair entries, read back by index in insertion order.
      /// </summary>
      private ArrayList	Points;

      /// <summary>
      /// Same as the full overload, but the residual it reports is discarded.
      /// </summary>
      public static Matr DoAlign (VD3[] mbase, VD3[] mset, bool UseDist)
        {
            double sderr;
            
            return DoAlign(mbase,mset,UseDist,out sderr);
        }

      /// <summary>
      /// Expects mset to have at least mbase.Length entries, paired by index. sderr comes from the
      /// last pass, so it is the linearised fit's residual, not the coarse first pass's.
      /// </summary>
      public static Matr DoAlign (VD3[] mbase, VD3[] mset, bool UseDist,
          out double sderr)
        {
            sderr = 0;
            Matr M = Matr.Identity;
            int N = mbase.Length;
            
            for(int it=0; it<20; it++)
            {
              MarkersAlign MA = new MarkersAlign();
              for(int i=0; i<N; i++)
              {
                VD3 v = mset[i];
                VD3 v1 = M.Apply(ref v);
                // With UseDist, each pair is weighted by MyMath.pyth of the untransformed mset
                // point divided by 10^6, so points farther from the origin count more. Otherwise
                // every weight is 1.
                double w = UseDist ? 
                   MyMath.pyth(v.X, v.Y, v.Z) / 1000000 : 1;
                  MA.AddPair(ref mbase[i], ref v1, w);
              }
              // Only pass 0 takes the moment-frame path. Later passes take the small-rotation
              // path, which measures the remaining misfit and corrects it, so the corrections dM
              // accumulate into M.
              Matr dM = MA.GetTransform(it == 0,out sderr);
              M *= dM;
            }
            return M;
        }
      
//------------------------------------------------------------------------------

      public MarkersAlign()
        {
            Points = new ArrayList();
        }

      /// <summary>
      /// Both vectors and the weight are copied into a new VecPair. The ref parameters are only
      /// read.
      /// </summary>
      public void AddPair (ref VD3 fix, ref VD3 mov, double W)
        {
            VecPair P = new VecPair();
            P.fix = fix;  P.mov = mov;  P.W = W;
            Points.Add(P);
        }

//------------------------------------------------------------------------------

      static double Coord (ref VD3 v, int c)
        {
            // Any index other than 0, 1 or 2 yields 0.
            switch(c)
            {
              case 0:  return v.X;
              case 1:  return v.Y;
              case 2:  return v.Z;
            }
            return 0;
        }

      /// <summary>
      /// Adds w scaled by W into v in place. GetTransform passes W = -1 to subtract centroids.
      /// </summary>
      static void VAddMul (ref VD3 v, ref VD3 w, double W)
        {
            v.X += w.X * W;
            v.Y += w.Y * W;
            v.Z += w.Z * W;
        }

      static void VMul (ref VD3 v,  double w)
        {
            v.X *=  w;
            v.Y *=  w;
            v.Z *=  w;
        }

      /// <summary>
      /// Returns the pair-mapping transform as shift by -avN, then the rotation M, then shift by
      /// avF. sderr stays 0 when qfirst is true.
      /// </summary>
      public Matr GetTransform (bool qfirst, out double sderr)
        {
            sderr = 0;
            // NPoints is stored because GetAvPoint loops over it.
            int N = NPoints = Points.Count;

            VD3 avF = new VD3(0, 0, 0);
            VD3 avN = new VD3(0, 0, 0);
            double Sw = 0;
            int i;
            for(i=0; i<N; i++)
            {
                VecPair p = (VecPair)(Points[i]);
                VAddMul(ref avF, ref p.fix, p.W);
                VAddMul(ref avN, ref p.mov, p.W);
                Sw += p.W;
            }
            // With no pairs or a zero weight sum, 1/Sw is infinite and the centroids become NaN.
            VMul(ref avF, 1/Sw);
            VMul(ref avN, 1/Sw);

            // Subtracts the centroids from each pair so the rotation below is fitted about the
            // centroids.
            for(i=0; i<N; i++)
            {
                VecPair pp = (VecPair)(Points[i]);
                VAddMul(ref pp.fix, ref avF, -1);
                VAddMul(ref pp.mov, ref avN, -1);
            }

            Matr M = Matr.Identity;
	  		// Row c holds moments along axis c: columns 0..2 come from fix coordinates and columns
	  		// 3..5 from mov coordinates.
	  		XM = new double[3, 6];
	  
            if(qfirst)
            {
                double D1x = GetAvPoint(0);
                double D2x = GetAvPoint(1);
                double D3x = GetAvPoint(2);
                // Sorts the rows by descending weighted spread tD, so the Gram-Schmidt step in
                // QOrt starts from the axis with the largest spread.
                if (D1x < D2x)  Xch(0, 1, ref D1x, ref D2x);
                if (D1x < D3x)  Xch(0, 2, ref D1x, ref D3x);
                if (D2x < D3x)  Xch(1, 2, ref D2x, ref D3x);
                // Columns 0..2 and columns 3..5 each become an orthonormal right-handed frame.
                QOrt(0);
                QOrt(3);
                double[,] mm = new double[4, 4];
                // mm[i,j] sums XM[k,j]*XM[k,3+i] over the three rows, i.e. the transposed mov
                // frame times the fix frame, which rotates one frame onto the other.
                mm[0, 0] = XM[0, 0] * XM[0, 3] + XM[1, 0] * XM[1, 3] + XM[2, 0] * XM[2, 3];
                mm[1, 0] = XM[0, 0] * XM[0, 4] + XM[1, 0] * XM[1, 4] + XM[2, 0] * XM[2, 4];
                mm[2, 0] = XM[0, 0] * XM[0, 5] + XM[1, 0] * XM[1, 5] + XM[2, 0] * XM[2, 5];
                mm[0, 1] = XM[0, 1] * XM[0, 3] + XM[1, 1] * XM[1, 3] + XM[2, 1] * XM[2, 3];
                mm[1, 1] = XM[0, 1] * XM[0, 4] + XM[1, 1] * XM[1, 4] + XM[2, 1] * XM[2, 4];
                mm[2, 1] = XM[0, 1] * XM[0, 5] + XM[1, 1] * XM[1, 5] + XM[2, 1] * XM[2, 5];
                mm[0, 2] = XM[0, 2] * XM[0, 3] + XM[1, 2] * XM[1, 3] + XM[2, 2] * XM[2, 3];
                mm[1, 2] = XM[0, 2] * XM[0, 4] + XM[1, 2] * XM[1, 4] + XM[2, 2] * XM[2, 4];
                mm[2, 2] = XM[0, 2] * XM[0, 5] + XM[1, 2] * XM[1, 5] + XM[2, 2] * XM[2, 5];
                mm[3, 3] = 1;
                M = new Matr(mm);
            }
            else
            {
                double Ad=0,Aw=0;
                SQMatr A = new SQMatr(3);
                double[] lin = new double[4];
 
                // Each pair adds three weighted equations f - m = w x f with w = (lin[0], lin[1],
                // lin[2]). For example, the X row reads f.Z*lin[1] - f.Y*lin[2] = f.X - m.X.
                for (i = 0; i < N; i++)
                {
                    VecPair p = (VecPair)(Points[i]);
                    VD3  f = p.fix, m = p.mov; 
                    
                    lin[0] = 0;
                    lin[1] = f.Z;
                    lin[2] = -f.Y;
                    lin[3] = f.X - m.X;
                    A.AddLine(lin,p.W);

                    lin[0] = -f.Z;
                    lin[1] = 0;
                    lin[2] = f.X;
                    lin[3] = f.Y - m.Y;
                    A.AddLine(lin,p.W);

                    lin[0] = f.Y;
                    lin[1] = -f.X;
                    lin[2] = 0;
                    lin[3] = f.Z - m.Z;
                    A.AddLine(lin,p.W);
                    
                    // Ad accumulates the weighted Dist2 of the centred residual f - m before this
                    // pass's correction.
                    VAddMul(ref f, ref m, -1);
                    Ad += f.Dist2() * p.W;
                    Aw += p.W;
                }
                // lin[0..2] is read back below as the solved w.
                A.GetBest(lin);
                
                XM[0,0] = 1;
                XM[0,1] =  lin[2];
                XM[0,2] = -lin[1];
                XM[1,0] = -lin[2];
                XM[1,1] = 1;
                XM[1,2] =  lin[0];
                XM[2,0] =  lin[1];
                XM[2,1] = -lin[0];
                XM[2,2] = 1;
                // The linearised matrix is only approximately orthogonal, so it is
                // re-orthonormalised into a proper rotation.
                QOrt(0);
                double[,] mm = new double[4, 4];
                for (int c=0; c<3; c++)
                for (int d=0; d<3; d++)
                mm[c, d] = XM[c, d];
                mm[3, 3] = 1;
                M = new Matr(mm);

                // Weighted RMS of the residual, where Aw is the weight sum.
                sderr = Math.Sqrt(Ad/Aw);
            }

            Matr D1 = Matr.Translation(-avN.X, -avN.Y, -avN.Z);
            Matr D2 = Matr.Translation(avF.X, avF.Y, avF.Z);
            D1 *= M;
            D1 *= D2;
            return D1;
        }

//------------------------------------------------------------------------------


      double GetAvPoint (int c)
        {
            // Returns tD, the weighted sum of f_c squared, and normalises row c by it so that
            // XM[c,c] = 1. For example, fix points (1,0,0) and (-1,0,0) with weight 1 give tD = 2.
            double tD = 0;
            for (int i = 0; i < 6; i++)
                XM[c, i] = 0;
            int j;
            for (j = 0; j < NPoints; j++)
            {
                VecPair pp = (VecPair)(Points[j]);
                VD3 f = pp.fix, m = pp.mov;
                double cf = Coord(ref f, c);
                for (int i = 0; i < 3; i++)
                {
                    XM[c, i] += cf * Coord(ref f, i) * pp.W;
                    XM[c, i+3] += cf * Coord(ref m, i) * pp.W;
                }
                tD += cf * cf * pp.W;
            }
            for (j = 0; j < 6; j++)
              XM[c, j] /= tD;
            return tD;
        }

      void QOrt (int k)
        {
            // Normalises row 0, removes row 0's component from row 1, then normalises row 1. Only
            // the three columns starting at k are touched.
            for (int i = 0; i < 2; i++)
            {
                for (int j = 0; j < i; j++)
                {
                    double c = XM[i, k] * XM[j, k] + XM[i, k + 1] * XM[j, k + 1] +
                        XM[i, k + 2] * XM[j, k + 2];
                    for (int h = 0; h < 3; h++)
                        XM[i, k + h] -= c * XM[j, k + h];
                }
                double D = Math.Sqrt(XM[i, k] * XM[i, k] + XM[i, k + 1] * XM[i, k + 1]
                    + XM[i, k + 2] * XM[i, k + 2]);
                XM[i, k] /= D; XM[i, k + 1] /= D; XM[i, k + 2] /= D;
            }

            // Row 2 is the cross product of rows 0 and 1, which keeps the frame right-handed.
            XM[2, k] = XM[0, k + 1] * XM[1, k + 2] - XM[0, k + 2] * XM[1, k + 1];
            XM[2, k + 1] = XM[0, k + 2] * XM[1, k] - XM[0, k] * XM[1, k + 2];
            XM[2, k + 2] = XM[0, k] * XM[1, k + 1] - XM[0, k + 1] * XM[1, k];
        }

//------------------------------------------------------------------------------

      void Xch (int a, int b, ref double a1, ref double a2)
        {
            // Swaps rows a and b across all six columns together with their tD values, so each row
            // stays matched to its spread.
            double d=a1; a1=a2; a2=d;
            for (int i=0; i<6; i++)
                {d=XM[a,i]; XM[a,i]=XM[b,i]; XM[b,i]=d;}
        }

//------------------------------------------------------------------------------

      private double [,]  XM;
      /// <summary>
      /// Pair count captured by GetTransform.
      /// </summary>
      private int  NPoints;

//------------------------------------------------------------------------------
      
      public static Matr DoSmartAlign (VD3[] mbase, VD3[] mset,
          bool UseDist, out int nmr, out double dxmax)
        {
            // Returns null once fewer than 3 pairs remain. nmr and dxmax report the last accepted
            // pair count and the relative-squared threshold.
            int N =  mbase.Length;
            
            // The starting fit always weights by distance, whatever UseDist says.
            Matr M =   MarkersAlign.DoAlign(mbase,mset,true);
            dxmax = 1;
            nmr = N;
            while(true)
            {
              if(nmr < 3) return null;
              
              ArrayList Abase = new ArrayList();
              ArrayList Aset = new ArrayList();
              int nmr1 = 0;
              for(int i=0; i<N; i++)
              {
                VD3 v = mbase[i];
                VD3 v1 = M.ApplyInv(ref v);
                double df1 = v1.Dist2(mset[i]);
                double df0 = v1.Dist2(VD3.Zero);
                // The residual is relative: the squared gap divided by the squared distance from
                // the origin, both measured at the base point mapped through ApplyInv.
                double df = df1 / df0;
                if(df < dxmax)
                {
                    Abase.Add(mbase[i]);
                    Aset.Add(mset[i]);
                    nmr1++;
                }
              }
              VD3[] _mb = (VD3[])(Abase.ToArray(typeof(VD3)));
              VD3[] _ms = (VD3[])(Aset.ToArray(typeof(VD3)));
              // The pairs that pass the current dxmax are refitted.
              M = MarkersAlign.DoAlign(_mb,_ms,UseDist);
              
              double sum = 0;
              double maxd = 0;
              for(int i=0; i<nmr1; i++)
              {
                VD3 v = _mb[i];
                VD3 v1 = M.ApplyInv(ref v);
                double df1 = v1.Dist2(_ms[i]);
                double df0 = v1.Dist2(VD3.Zero);
                double df = df1 / df0;
                sum += df;
                if(maxd < df) maxd = df;
              }
              
              // For a mean below 1e-4 the new threshold is nine times the mean. For example, a
              // mean of 4e-5 gives 3.6e-4. Otherwise the threshold is 0.9 times the worst
              // residual, which drops at least the worst pair. The floor of 2.5e-9 keeps the
              // threshold at or above 2.25e-8.
              sum /= nmr1;
              sum = Math.Max(sum, 2.5e-9);
              sum = sum < 1e-4 ? sum*9 : maxd*0.9;
              
              // The loop continues only while the threshold strictly shrinks. The returned M is
              // the fit from the final pass.
              if(sum < dxmax)
              {
                dxmax = sum;
                nmr = nmr1;
              }
              else
                break;
            }
            return M;
        }

      public static bool DoSmartAlign (MarkersCorrSet mset,
          bool UseDist, bool LimitNorm)
        {
            // Marker status may change here before the pairs are collected.
            if(LimitNorm) mset.SetBadNormals();
        
            List<VD3> Alist1 = new List<VD3>();
            List<VD3> Alist2 = new List<VD3>();
            foreach(MarkerCorr m in mset.Markers)
            {
                if(m.status != MarkerCorr.USED) continue;
                // Markers whose base name starts with '&' are skipped.
                if(m.MBase.Name[0] == '&') continue;

                Alist1.Add(m.MFound.Point3D);
                Alist2.Add(m.MBase.Point3D);
            }
            int nmr;
            double dxmax;
            // Base points are passed as mbase and found points as mset. The result is inverted
            // below, so Trans maps base points to found positions.
            Matr M = MarkersAlign.DoSmartAlign(Alist2.ToArray(),
                Alist1.ToArray(),UseDist, out nmr,out dxmax);
            if(M == null) return false;
            M = M.Inverse();
            // The square root of the relative-squared dxmax gives a relative distance, and three
            // times it becomes the acceptance radius.
            mset.ddmax = 3 * Math.Sqrt(dxmax);
            mset.Trans = M;
            
            foreach(MarkerCorr m in mset.Markers)
            {
                if(m.status < MarkerCorr.ACCEPTED) continue;
                
                VD3 v = m.MBase.Point3D;
                m.MGiven.Point3D = M.Apply(ref v);
                m.SetDist();
                // Markers at NEW or above, by the constants' numeric order, are re-sorted by dist
                // against ddmax. Those below NEW but at least ACCEPTED only get MGiven and dist
                // updated.
                if(m.status >= MarkerCorr.NEW)
                {
                    if(m.dist > mset.ddmax)
                        m.status = MarkerCorr.NEW;
                    else
                        m.status = MarkerCorr.USED;
                }
            }
            return true;
        }
      
      public static void Select3Sigma (MarkersCorrSet mset)
        {
            // selects all markers within 3 sigma, sets ddmax
            double vdel = 1.0e100;

            // Every NEW marker is first promoted to USED. dist is the relative base-to-found gap
            // with no transform applied.
            foreach(MarkerCorr m in mset.Markers)
            {
                if(m.status == MarkerCorr.NEW)
                        m.status = MarkerCorr.USED;
                
                m.MGiven = new MarkerAA (m.MBase);
                    
                double df1 = m.MBase.Point3D.Dist2(m.MFound.Point3D);
                double df0 = m.MFound.Point3D.Dist2(VD3.Zero);
                double df = df1 / df0;
                m.dist = Math.Sqrt(df);
            }

            // Repeatedly averages dist squared over the USED markers, so vdel can only shrink. A
            // marker counts if dist squared is under nine times vdel or if its Dist2 is under
            // 10^6. The loop stops when the mean no longer drops.
            while(true)
            {
                int nmrm = 0;
                double Umean = 0;
                foreach(MarkerCorr m in mset.Markers)
                {
                    if(m.status!=MarkerCorr.USED) continue;
                    
                    double d = MyMath.sqr(m.dist);
                    double d1 = m.MBase.Point3D.Dist2(m.MFound.Point3D);
                    // For example, nine markers at 1e-6 and one outlier at 1 (with Dist2 of 10^6
                    // or more) give a first mean of about 0.1. Then 9*0.1 excludes the outlier,
                    // the mean becomes 1e-6 and stays there, and ddmax = 0.003 demotes the outlier
                    // to NEW.
                    if(d < 9 * vdel || d1 < 1000*1000)
                    {
                        Umean += d;
                        nmrm++;
                    }
                }
                // If no marker counts, vdel stays at 1e100 and no marker is demoted.
                if(nmrm == 0)
                    break;
                Umean /= nmrm;
                if(Umean >= vdel)
                    break;
                vdel = Umean;
            }
            mset.ddmax = vdel = 3*Math.Sqrt(vdel);
            foreach(MarkerCorr m in mset.Markers)
            {
                if(m.status == MarkerCorr.USED && m.dist > vdel)
                    m.status = MarkerCorr.NEW;
            }
        }
  }

 //----------------------------------------------------------------------------

}
