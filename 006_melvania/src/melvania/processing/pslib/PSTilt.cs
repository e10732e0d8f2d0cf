/*
 * Estimates scanner tilt from the two-axis inclination readings stored per section. GetTiltStat
 * fits each axis against the cosine and sine of the pan angle, optionally removing a correction
 * linear in the fourth reading value, and stores the fit and RMS residuals in PSTiltStatPrim.
 * PSTiltStat combines those harmonics with calibration coefficients and angles into a unit normal,
 * replacing it with vertical beyond TILT_LIMIT. GetCharts resamples readings, residuals and normal
 * components onto npan pan bins and smooths the normal.
 */
using System;
using System.IO;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.processing.pslib
{
	/// <summary>
	/// C is the constant term, X and Y the cosine and sine coefficients, and S the RMS residual for
	/// axes 0 and 1; CTemp is the mean of the fourth value divided by 200.
	/// </summary>
	public class PSTiltStatPrim
	{
		public double C0;
		public double X0;
		public double Y0;
		public double S0;
		public double C1;
		public double X1;
		public double Y1;
		public double S1;
		public double CTemp;

		public void Print(TextWriter _tw, double k0, double k1)
		{
			const double radian = 180/Math.PI*3600;
			// Taking k as raw units per radian, this converts raw readings to arc seconds.
			k0 = radian/k0;
			k1 = radian/k1;
			_tw.WriteLine("    Tilt0 info (arc sec): C0={0:F2}, X0={1:F2}, Y0={2:F2}, S0={3:F2}", C0*k0, X0*k0, Y0*k0, S0*k0);
			_tw.WriteLine("    Tilt1 info (arc sec): C1={0:F2}, X1={1:F2}, Y1={2:F2}, S1={3:F2}", C1*k1, X1*k1, Y1*k1, S1*k1);
			_tw.WriteLine("    CTemp={0:F2}", CTemp);
		}

		public void GetAPh(int id, out double am, out double ph)
		{
			if (id == 0)
			{
				// Amplitude and phase of the once-per-turn term, with phase as Atan2 of the cosine
				// coefficient over the sine coefficient.
				ph = Math.Atan2(X0, Y0);
				am = MyMath.pyth(X0, Y0);
			}
			else
			{
				ph = Math.Atan2(X1, Y1);
				am = MyMath.pyth(X1, Y1);
			}
		}
	};

	public class PSTiltStat
	{
		public const double TILT_LIMIT = 15; // deg
		public PSTiltStatPrim SPrim;
		public double TCf0;
		public double TCf1;
		public double TAng0;
		public double TAng1;
		public double TDel;
		/// <summary>
		/// Density used by SetVert until SetDens replaces it.
		/// </summary>
		public double HVDens = 600;
		public VD3 V0, V1, V;

		public PSTiltStat(PSTiltStatPrim _ppr, double _tcf0, double _tcf1, double _ta0, double _ta1, double tdel)
		{
			TCf0 = _tcf0; TCf1 = _tcf1;
			TAng0 = _ta0; TAng1 = _ta1;
			TDel = tdel;
			SPrim = _ppr;
			// Computes and stores V, V0 and V1 at once, so they are valid after construction.
			SetVert(true, TCf0, TCf1);
		}

		public void SetDens(double dens)
		{
			// Zero is ignored because SetVert divides by HVDens.
			if (dens != 0)
			{
				HVDens = dens;
				SetVert(true, TCf0, TCf1);
			}
		}

		public double GetTDel(double dens)
		{
			return TDel/(360*dens)*Math.PI/180; // 360/dens - angle of arc between two lines
		}

		private VD3 SetVert(bool fix, double cf0, double cf1)
		{
			// With TDel 1 and HVDens 600, this is 1/216000 of a degree, expressed in radians.
			double tdel = TDel/(360*HVDens)*Math.PI/180; // 360/VDens - angle of arc between two lines
			double am, ph;
			SPrim.GetAPh(0, out am, out ph);
			double d = am/cf0;
			// Clamping keeps 1-d*d non-negative for the square root.
			d = Math.Min(1.0, Math.Max(-1.0, d));
			double f = TAng0-ph-tdel;
			VD3 v0 = new VD3();
			VD3 v1 = new VD3();
			v0.X = -Math.Sin(f)*d;
			v0.Y = Math.Cos(f)*d;
			v0.Z = Math.Sqrt(1-d*d);
			SPrim.GetAPh(1, out am, out ph);
			d = am/cf1;
			f = TAng1-ph-tdel;
			d = Math.Min(1.0, Math.Max(-1.0, d));
			v1.X = -Math.Sin(f)*d;
			v1.Y = Math.Cos(f)*d;
			v1.Z = Math.Sqrt(1-d*d);
			// The two per-axis unit vectors are averaged and renormalised into one normal.
			VD3 v = v0;
			v.NAdd(ref v1);
			v.NDiv(2);
			v.Norm();
			// Normals more than TILT_LIMIT degrees from vertical are logged and replaced by
			// straight up.
			if (v.Z < Math.Cos(TILT_LIMIT * (Math.PI / 180)))
			{
				melvania.lib.Gen.LogWin.Default.LogEx.WriteLine("Too large inclination angle {0:F2} deg ignored", Math.Acos(v.Z)*180/Math.PI);
				v = new VD3(0,0,1);
			}
			// GetVert passes false so other coefficients can be evaluated without changing the
			// stored vectors.
			if (fix)
			{
				V = v; V0 = v0; V1 = v1;
			}
			return v;
		}

		public void Correct(ref VD3 pt)
		{
			// Coefficients become harmonic amplitude over the point's horizontal radius, and
			// angles become harmonic phase plus the point's direction; SetVert then recomputes the
			// stored normal.
			double an = Math.Atan2(-pt.X, pt.Y);
			double r = MyMath.pyth(pt.X, pt.Y);

			double am, ph;
			SPrim.GetAPh(0, out am, out ph);
			TCf0 = am/r;
			TAng0 = ph+an;
			SPrim.GetAPh(1, out am, out ph);
			TCf1 = am/r;
			TAng1 = ph+an;
			SetVert(true, TCf0, TCf1);
		}

		public VD3 GetVert(double cf0, double cf1)
		{
			return SetVert(false, cf0, cf1);
		}

		public void Print(System.IO.TextWriter _tw)
		{
			const double radian = 180/Math.PI*3600;
			SPrim.Print(_tw, TCf0, TCf1);
			_tw.WriteLine("    CoeffX=\"{0:F3}\" CoeffY=\"{1:F3}\" AngleX=\"{2:F0}\" AngleY=\"{3:F0}\""
				, TCf0/radian, TCf1/radian, radian*TAng0, radian*TAng1);
			_tw.WriteLine("    Normal by Tilt0 (arcsec): TX0={0:F2}, TY0={1:F2}", V0.X*radian, V0.Y*radian);
			_tw.WriteLine("    Normal by Tilt1 (arcsec): TX1={0:F2}, TY1={1:F2}", V1.X*radian, V1.Y*radian);
		}

		public double[] GetRawTilt()
		{
			// Order: constant, cosine and sine terms for axis 0, then the same for axis 1.
			return new double[]{SPrim.C0, SPrim.X0, SPrim.Y0, SPrim.C1, SPrim.X1, SPrim.Y1};
		}
	}

	public class PSTilt
	{
		internal static PSTiltStat GetTiltStat(PSSectItem[] Sects, PSRayInfo Rays)
		{
			SQMatr sm0 = new SQMatr(3);
			SQMatr sm1 = new SQMatr(3);
			double[] res = new double[4];
			double[] abm = null;
			if (Rays.RayInfo.TiltData != null)
			{
				// TCorr is used as abm[0], a reference subtracted from the fourth value, followed
				// by a slope and offset for axis 0 (abm[1], abm[2]) and for axis 1 (abm[3],
				// abm[4]).
				abm = Rays.RayInfo.TiltData.TCorr;
			}

			int cnt = 0;
			int nf = Sects.Length;
			for (int i=0; i < nf; i++)
			{
				PSSectItem sect = Sects[i];
				if (sect != null)
				{
					int[] tt = sect.TiltInfo;
					if (tt != null && tt.Length>0)
					{
						// TiltInfo is read in groups of four ints: pan in 2^32 units per turn,
						// axis 0, axis 1, and a value divided by 200. A trailing partial group is
						// skipped.
						const int step = 4;
						for (int k=0; k < tt.Length-step+1; k+=step)
						{
							if (tt[k] != 0)
							{
								double p = tt[k]/(65536.0*65536.0/(2*Math.PI));
								// The sign is flipped unless the deflector reports an inverted
								// pan.
								if (!Rays.Defl.IsPanInverted) p = -p;
								res[0] = 1;
								res[1] = Math.Cos(p);
								res[2] = Math.Sin(p);
								double t = tt[k+3]/200.0;
								// A zero fourth value stays zero instead of being offset by the
								// reference.
								if (abm != null && t != 0) t -= abm[0];
								res[3] = tt[k+1];
								if (abm != null) res[3] -= abm[2]+t*abm[1];
								// A reading that is zero after correction is left out of that
								// axis's fit, while cnt still counts the group.
								if (res[3] != 0) sm0.AddLine(res, 1);
								res[3] = tt[k+2];
								if (abm != null) res[3] -= abm[4]+t*abm[3];
								if (res[3] != 0) sm1.AddLine(res, 1);
								cnt++;
							}
						}
					}
				}
			}
			// Three unknowns per axis need at least three groups.
			if (cnt < 3) return null;
			sm0.GetBest(res);
			double c0 = res[0];
			double x0 = res[1];
			double y0 = res[2];
			sm1.GetBest(res);
			double c1 = res[0];
			double x1 = res[1];
			double y1 = res[2];

			double s0 = 0;
			double s1 = 0;
			cnt = 0;
			// 360 is used as the TDel divisor when no section has a nonzero WLen; otherwise it is
			// half of the last nonzero WLen.
			int lidx = 360;
			double ttemp = 0;
			for (int i=0; i < nf; i++)
			{
				PSSectItem sect = Sects[i];
				if (sect != null)
				{
					if (sect.WLen != 0) lidx = sect.WLen>>1;
					int[] tt = sect.TiltInfo;
					if (tt != null && tt.Length>0)
					{
						const int step = 4;
						for (int k=0; k < tt.Length-step+1; k+=step)
						{
							// Unlike the fit loop, this residual pass also includes groups with
							// zero pan and zero readings.
							double p = tt[k]/(65536.0*65536.0/(2*Math.PI));
							if (!Rays.Defl.IsPanInverted) p = -p;
							double cs = Math.Cos(p);
							double sn = Math.Sin(p);
							double xx = tt[k+1];
							double yy = tt[k+2];
							if (abm != null)
							{
								double t = tt[k+3]/200.0;
								if (t != 0) t -= abm[0];
								xx -= abm[2]+t*abm[1];
								yy -= abm[4]+t*abm[3];
							}
							s0 += MyMath.sqr(c0+cs*x0+sn*y0-xx);
							s1 += MyMath.sqr(c1+cs*x1+sn*y1-yy);
							ttemp += tt[k+3]/200.0;
							cnt++;
						}
					}
				}
			}
			s0 = Math.Sqrt(s0/cnt);
			s1 = Math.Sqrt(s1/cnt);
			PSTiltStatPrim _ppr = new PSTiltStatPrim(){C0=c0, X0=x0, Y0=y0, S0=s0, C1=c1, X1=x1, Y1=y1, S1=s1, CTemp = ttemp/cnt};
			// Defaults without TiltData are equal coefficients and axis 1 a quarter turn from axis
			// 0.
			double tc0 = 3.0039489649354905e+07;
			double tc1 = tc0;
			double ta0 = 0;
			double ta1 = -Math.PI/2;
			double tt2 = 0;
			if(Rays.RayInfo.TiltData != null)
			{
				melvania.CorrLib.RaysTiltData tr = Rays.RayInfo.TiltData;
				ta0 = tr.AngleX;
				ta1 = tr.AngleY;
				tc0 = tr.CoeffX;
				tc1 = tr.CoeffY;
				tt2 = tr.TDel / lidx;
			}
			return new PSTiltStat(_ppr, tc0, tc1, ta0, ta1, tt2);
		}

		internal static float[,] GetCharts(int npan, PSC3DPass mpass, PSRayInfo Rays)
		{
			PSSectItem[] Sects = mpass.Sects;
			PSTiltStat tilt = GetTiltStat(Sects, Rays);
			if(tilt==null) return null;
			PSTiltStatPrim ppr = tilt.SPrim;
			// Columns hold raw axes 0 and 1, their fit residuals, normal X and Y, smoothed normal
			// X and Y, and the fourth value over 200. Only columns 0 to 3 are scaled by k0 or k1.
			float[,] rv = new float[npan,9];
			double[] prev = new double[9];
			double[] diff = new double[9];
			double[] curr = new double[9];
			int prevp = 0;
			bool first = true;
			const double radian = 180/Math.PI*3600;
			const double pr2 = 129.6*radian; // tilt coef dimensionality (pixel/rad)
			double ta0 = 0, ta1 = Math.PI/2;
			double cf0 = pr2; 
			double cf1 = pr2;
			if(Rays.RayInfo.TiltData != null)
			{
				melvania.CorrLib.RaysTiltData tr = Rays.RayInfo.TiltData;
				ta0 = tr.AngleX;
				ta1 = tr.AngleY;
				cf0 = tr.CoeffX;
				cf1 = tr.CoeffY;
			}
			double k0 = radian/cf0;
			double k1 = radian/cf1;

			foreach (PSSectItem sect in Sects)
			{
				if (sect != null)
				{
					int[] tt = sect.TiltInfo;
					if (tt != null && tt.Length>0)
					{
						const int step = 4;
						for (int k=0; k <= tt.Length-step; k+=step)
						{
							double p = tt[k]/(65536.0*65536.0/(2*Math.PI));
							// The sign rule is the same as the one in GetTiltStat.
							if (!Rays.Defl.IsPanInverted) p = -p;
							// Maps pan to a bin; with npan 3600, a quarter turn (2^30 units) lands
							// in bin 900.
							int pp = MyMath.IRound(tt[k]*(npan/4294967296.0));
							curr[0] = tt[k+1];
							curr[1] = tt[k+2];
							curr[2] = curr[0]-ppr.C0 - Math.Cos(p)*ppr.X0 - Math.Sin(p)*ppr.Y0;
							curr[3] = curr[1]-ppr.C1 - Math.Cos(p)*ppr.X1 - Math.Sin(p)*ppr.Y1;
							curr[8] = tt[k+3]/200.0;
							double x = (curr[0]-ppr.C0)*k0;
							double y = (curr[1]-ppr.C1)*k1;
							double cosa = Math.Cos(ta1-ta0);
							double sina = -Math.Sin(ta1-ta0);
							// Combines the two axis offsets, whose directions differ by ta1-ta0,
							// into a magnitude z and a direction ang.
							double z = Math.Sqrt(x*x+y*y-2*cosa*x*y)/sina;
							double ang = p+ta0-Math.Atan2(y-cosa*x, sina*x); // Normal angle
							curr[4] = -z*Math.Sin(ang);
							curr[5] = z*Math.Cos(ang);
							// Wraps the bin into 0..npan-1, because rounding can give npan or a
							// negative value.
							pp %= npan; if (pp < 0) pp += npan;
							if (first||pp != prevp)
							{
								// Signed bin step taken the short way round; npan 3600, prevp 3599
								// and pp 1 give -3598, which becomes 2.
								int n = pp-prevp;
								if (n > npan/2) n -= npan;
								if (n < -npan/2) n += npan;
								if (n == 0) n = 1;
								if (!first)
								{
									for (int i=0; i < 9; i++) diff[i] = (curr[i]-prev[i])/Math.Abs(n);
								}
								prevp = pp;
								for (int i=0; i < 9; i++) prev[i] = curr[i];
								// Writes from the new bin back toward the previous one, stepping
								// prev down by diff so that skipped bins receive interpolated
								// values. On the first reading diff is zero, so the bins between 0
								// and the first bin, counted the short way, get that first value.
								for (;;)
								{
									for (int i=0; i < 4; i++) rv[prevp,i] = (float)(prev[i]*(i%2==0?k0:k1));
									rv[prevp,4] = (float)prev[4];
									rv[prevp,5] = (float)prev[5];
									rv[prevp,8] = (float)prev[8];
									if (n > 0)
									{
										n--; prevp--;
										if (prevp < 0) prevp = npan-1;
									}
									else
									{
										n++; prevp++; 
										prevp %= npan;
									}
									if (n == 0) break;
									for (int i=0; i < 9; i++) prev[i] -= diff[i];
								}
								prevp = pp;
								for (int i=0; i < 9; i++) prev[i] = curr[i];
								first = false;
							}
						}
					}
				}
			}
			// Moving average of normal X and Y over 61 bins centred on each bin and wrapping
			// around the circle. Bins never written stay zero and count as zero in the average.
			for (int j=4; j < 6; j++)
			{
				for (int i=0; i < npan; i++)
				{
					double s = 0;
					for (int k=0; k < 30*2+1; k++)
					{
						int n = (i+k+npan-30)%npan;
						s += rv[n,j];
					}
					rv[i,j+2] = (float)(s/(30*2+1));
				}
			}
			return rv;
		}
	}
}
