/*
 * Finds one marker in a scanned grid of resolved points and returns its 3D centre. FindBestMarkers
 * drives the work. SetApic runs first and builds the amplitude picture and threshold that every
 * later step reads. Each window position is scored for symmetry, and the best window is widened
 * while its score holds. FindCtr fits a plane to the bright cells, and FindCtr1 intersects two
 * dominant edge lines near the centre, then meets that direction with the plane. When the
 * constructor asks for a debug pad, intermediate amplitudes, scores, residuals and outlines go
 * into it through GetPicInd; other helpers rasterise the scan into an arcsecond image and save it
 * as JPEG.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

using melvania.processing.mflib.common;
using melvania.lib.Interfaces;
using melvania.lib.Gen;

using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.processing.mflib.work
{
	public class CheckMarkers3
	{
		#region Private data

		/// <summary>
		/// Point angles are integers where 2^32 units make one turn, so ANG is one degree in those
		/// units and dividing by it gives degrees.
		/// </summary>
		const double FULL_TURN = 4294967296.0;		// full circle in angle units
		const double ANG = FULL_TURN / 360.0;		// one degree in angle units
		/// <summary>
		/// Bits of MFResolvedPoint.Flag: a cell is used only when VALID is set and DEAD is clear;
		/// BORDER cells stay in the picture but are left out of plane and edge fitting.
		/// </summary>
		const int FLAG_VALID = 2;
		const int FLAG_BORDER = 4;
		const int FLAG_DEAD = 32;

		/// <summary>
		/// Makes (dx, dy) a unit normal whose dy is not negative, because P takes the sign of b;
		/// dir is the normal's angle divided by pi, in [0, 1]. Example: a=0, b=-2, c=4 gives P=-2,
		/// so dy=1, c=-2, dir=0.5.
		/// </summary>
		struct CLine
		{
			internal double dx, dy, c, dir;		// normalized coefficients of a straight line: (dx*x+dy*y+c=0), and its direction.

			internal CLine (double _a, double _b, double _c)
			{
				double P = MyMath.pyth (_a, _b);
				if (_b < 0) {
					P = -P;
				}

				dx = _a / P;
				dy = _b / P;
				c = _c / P;
				dir = Math.Atan2 (dy, dx) / Math.PI;

				if (dir < 0) {
					dir += 1.0;
				}
			}

			internal CLine (double x1, double y1, double x2, double y2)
				: this (-y1 + y2, x1 - x2, x1 * y2 - x2 * y1)
			{
			}
		};

		/// <summary>
		/// Maps scanner angles and distance to 3D points (GetPointByFS) and 3D spherical values
		/// back to scanner values (BackCalc).
		/// </summary>
		IRayDeflector corr;
		/// <summary>
		/// arr[i][j]: i selects one of NX scan lines, j one of NY points on it.
		/// </summary>
		MFResolvedPoint[][] arr;
		int NX, NY;

		/// <summary>
		/// hres and vres are grid steps in angle units along i and along j. aspect = hres/vres is
		/// how many j steps cover one i step, so an angularly round window is an ellipse with
		/// semi-axes R and R*aspect.
		/// </summary>
		double hres, vres, aspect;

		/// <summary>
		/// Threshold between bright and dark amplitudes; SetApic sets it from the whole grid and
		/// FindCtr replaces it from the chosen window.
		/// </summary>
		int alim;
		/// <summary>
		/// Amplitude of each usable cell and zero for every other cell, so a zero test means "no
		/// data" throughout.
		/// </summary>
		int [,] apic;
		/// <summary>
		/// The pad and its beds exist only when the constructor was asked for them, and each write
		/// to them is guarded by rspm != null. mdraw holds 18 segments as (x1, y1, x2, y2).
		/// </summary>
		RSPadM rspm;
		int [,] mdraw;
		BitMask m_bTarget;
		MemS m_lAmp;
		MemI m_lDist, m_lPlane;
		MemF m_lQual;
		/// <summary>
		/// Set when the pad axes run opposite to i or j; GetPicInd then mirrors the index.
		/// </summary>
		bool pinv, minv;

		#endregion

		/// <summary>
		/// Each of the first _nline entries of a must be an MFResolvedPoint[] with at least _npts
		/// points, or the cast or later indexing fails.
		/// </summary>
		internal CheckMarkers3 (System.Collections.ArrayList a, int _nline, int _npts, IRayDeflector _corr, double _hres, double _vres, bool _genRSP, MFMarkerInfo _info)
		{
			NX = _nline;
			NY = _npts;
			arr = new MFResolvedPoint [NX][];
			for (int i = 0; i < NX; i++) {
				arr [i] = (MFResolvedPoint[])a [i];
			}

			corr = _corr;
			hres = _hres;
			vres = _vres;
			aspect = hres/vres;

			if (_genRSP) {
				// The pad's x axis follows AY along i and its y axis follows AX along j, starting
				// half a grid before the centre cell. Example: NX=101, centre AY=1000, hres=10
				// gives xmin=500.
				double xmin = arr [NX / 2] [NY / 2].AY - hres * (NX / 2);
				double ymin = arr [NX / 2] [NY / 2].AX - vres * (NY / 2);
				double dx = hres;
				double dy = vres;

				// When pan is inverted, the origin becomes the negated far edge (in the example,
				// -(500+1000) = -1500), and pinv flips i so cells still land in place.
				if (_corr.IsPanInverted ()) {
					xmin = -(xmin + hres * (NX - 1));
					pinv = true;
				}
				// Same mirroring for the j axis, chosen here by the sign of ymin instead of a corr
				// query.
				if (ymin < 0) {
					ymin = -(ymin + vres * (NY - 1));
					minv = true;
				}

				GridRect gr = new GridRect (xmin, dx, NX, ymin, dy, NY);
				rspm = new RSPadM (gr);
				rspm.AddBedB ("bUserMask");
				rspm.AddBedB ("bTarget");
				m_bTarget = rspm.GetBedBitMask ("bTarget");
				m_lAmp = rspm.AddBedS ("A");
				m_lDist = rspm.AddBedI ("D");
				m_lPlane = rspm.AddBedI ("Disp");
				m_lQual = rspm.AddBedF ("Qual");
			}
		}

		#region Saving and Debugging

		public RSPadM GetRSP ()
		{
			return rspm;
		}

		/// <summary>
		/// mdraw stays null until FindBestMarkers reaches DrawCircle, so Draw may be null here.
		/// </summary>
		public MarkerDrawing GetInfo ()
		{
			if (rspm == null) {
				return null;
			}

			RSPadCS cs = new RSPadCS (rspm, ScanPicCS.FromGridRect (rspm.Grid));

			MarkerDrawing md = new MarkerDrawing () {
				Draw = mdraw,
				RSP = cs
			};

			return md;
		}

		#endregion

		#region Finding Markers

		private double _getAX (int i, int j)
		{
			return arr [i] [j].AX / ANG;
		}

		private double _getAY (int i, int j)
		{
			return arr [i] [j].AY / ANG;
		}

		/// <summary>
		/// Returns an empty array when the grid is too small for a window, null when no window
		/// scored or no centre was found, otherwise a single marker.
		/// </summary>
		internal MarkerAA[] FindBestMarkers ()
		{
			// 1. Set standard rectangle size.
			//******************************************************************

			SetApic ();

			// ANG/hres is grid steps per degree, so /12 gives steps in five arcminutes, clamped to
			// 4..7. Example: 60 steps per degree gives R1=5.
			int R1 = Math.Max (4, Math.Min (7, (int)(ANG / hres / 12)));
			int R2 = MyMath.IRound (R1 * aspect);
			if (NX < R1 * 2 + 2 || NY < R2 * 2 + 2) {
				return new MarkerAA[0];
			}

			// 2. Find filled in rectangle.
			//******************************************************************

			double dmin = double.MaxValue; int i00 = -1; int j00 = -1;

			// Проверяем все возможные расположения этого блока и находим наиболее заполненный...
			for (int i0 = R1; i0 < NX - R1; i0++) {
				for (int j0 = R2; j0 < NY - R2; j0++) {
					double d = GetCorr (i0, j0, R1);
					// Strict < keeps the first location on ties; MaxValue and NaN scores never
					// replace dmin.
					if (d < dmin) {
						dmin = d; i00 = i0; j00 = j0;
					}
					if (rspm != null) {
						// Показываем все возможные расположения блока при отладке...
						int i, j;
						GetPicInd (i0, j0, out i, out j);
						// A MaxValue score becomes infinity when cast to float.
						m_lQual [i, j] = (float)d;
					}
				}
			}

			// 3. Find Biggest Circle.
			//******************************************************************

			int RL = Math.Min (Math.Min (i00, NX - 1 - i00), (int)(Math.Min (j00, NY - 1 - j00) / aspect));

			int RR = R1;
			int RX = R1;

			// Integer growth by 5/4 adds at least one step because RX starts at 4 or more: 4, 5,
			// 6, 7, 8, 10, 12, capped at RL. RR keeps the last radius whose score stayed within
			// 1.5 times the best.
			while (RX < RL) {
				RX = Math.Min (RL, (RX * 5) / 4);
				double d = GetCorr (i00, j00, RX);
				if (d > dmin * 1.5) {
					break;		// 50% выигрыш на удвоение площади - может, хватит уже?!
				}
				RR = RX;
				if (d < dmin) {
					dmin = d;
				}
			}

			if (rspm != null && i00 >= 0) {
				DrawCircle (i00, j00, RR);
			}

			// i00 stays -1 when no score was usable; RL is then negative and the growth loop never
			// ran.
			if (i00 < 0) {
				return null;
			}

			// 4. Find Precise Center.
			//***********************************************************
			VD3 Norm;
			double avgamp;
			// FindCtr1 overwrites dmin through the ref with its edge-fit error, so qual reports
			// that error rather than the window score.
			var Ctr = FindCtr (i00, j00, RR, ref dmin, out Norm, out avgamp);
			// An all-zero vector is the failure signal from FindCtr and FindCtr1.
			if (Ctr.X == 0 && Ctr.Y == 0 && Ctr.Z == 0) {
				return null;
			}

			//***********************************************************
			MarkerAA ma = new MarkerAA ("", Ctr.X, Ctr.Y, Ctr.Z, MarkerType.Rectangular);
			// The centre cell's AY and AX serve as the reference for choosing between
			// back-calculated candidates.
			ma.PointSph = RestoreCenter (Ctr, arr [i00] [j00].AY, arr [i00] [j00].AX);
			ma.Norm = Norm;
			ma.AvgAmp = avgamp;
			ma.qual = dmin;

			LogWin.Default.LogMaint.WriteLine ("({0:F0}, {1:F0}, {2:F0}), qual={3:F6}", Ctr.X, Ctr.Y, Ctr.Z, dmin);

			if (mdraw != null) {
				// mdraw exists only after DrawCircle, so this runs only with a debug pad.
				DrawRadii (ma.PointSph, i00, j00, RR);
			}

			return new MarkerAA[] { ma };
		}

		private VD3 RestoreCenter (VD3 Ctr, int ap0, int am0)
		{
			double R, A, P;
			MyMath.ToSphere (Ctr.X, Ctr.Y, Ctr.Z, out R, out A, out P);

			VD3 bctr = new VD3 ();
			double b1x, b1y, b1f;
			// Both BackCalc modes are tried, and each reports whether it succeeded.
			bool b1 = corr.BackCalc (true, A, P, R, out b1x, out b1y, out b1f);

			double b2x, b2y, b2f;
			bool b2 = corr.BackCalc (false, A, P, R, out b2x, out b2y, out b2f);

			// The x result goes through RFraction with ap0 and the full-turn period before it is
			// compared with ap0 below.
			if (b1) {
				b1x = MyMath.RFraction (b1x, ap0, FULL_TURN);
			}
			if (b2) {
				b2x = MyMath.RFraction (b2x, ap0, FULL_TURN);
			}

			// The candidate nearer (ap0, am0) in squared angle units wins. A failed mode scores
			// MaxValue, ties go to the second mode, and with neither mode succeeding the default
			// VD3 is returned.
			if (b1 || b2) {
				double d1 = b1 ? MyMath.sqr (ap0 - MyMath.IRound (b1x)) + MyMath.sqr (am0 - MyMath.IRound (b1y)) : double.MaxValue;
				double d2 = b2 ? MyMath.sqr (ap0 - MyMath.IRound (b2x)) + MyMath.sqr (am0 - MyMath.IRound (b2y)) : double.MaxValue;

				if (d1 < d2) {
					bctr = new VD3 (b1x, b1y, b1f);
				} else {
					bctr = new VD3 (b2x, b2y, b2f);
				}
			}

			return bctr;
		}

		// Measures how far the filled area around (i0, j0) deviates from central symmetry
		// and from radial uniformity; the lower the value, the better the location.

		private double GetCorr (int i0, int j0, int R1)
		{
			// The window is the ellipse i^2 + j^2/aspect^2 <= R1*(R1+1), slightly beyond R1^2 so
			// rim cells count; R1=4 allows 20 instead of 16.
			int R3 = MyMath.IRound(R1 * aspect);
			double asp2 = aspect * aspect;

			double sD2 = 0, D2 = 0, sk = 0, D30 = 0, sDL = 0, DL = 0, skl = 0, rk = 0;

			for (int i = -R1; i <= R1; i++) {
				for (int j = -R3; j <= R3; j++) {
					if (i * i + j * j / asp2 <= R1 * (R1 + 1) && apic [i0 + i, j0 + j] != 0) {
						if (apic [i0 - i, j0 - j] != 0) {
							// central symmetry
							sD2 += MyMath.sqr (apic [i0 + i, j0 + j]);
							D2 += MyMath.sqr (apic [i0 + i, j0 + j] - apic [i0 - i, j0 - j]);
							skl += apic [i0 + i, j0 + j];
							rk++;
						}
						// i/2 and j/2 truncate toward zero, so offset -3 compares with -1, the
						// cell halfway to the centre.
						if (apic [i0 + i / 2, j0 + j / 2] != 0) {
							// radial uniformity
							sDL += MyMath.sqr (apic [i0 + i, j0 + j]);
							DL += MyMath.sqr (apic [i0 + i, j0 + j] - apic [i0 + i / 2, j0 + j / 2]);
							D30 += apic [i0 + i, j0 + j];
							sk++;
						}
					}
				}
			}

			// Removes the mean so sD2 and sDL become variances; an area of constant amplitude,
			// or a lone filled cell, gives zero here and shows no symmetry to score, so the method
			// returns the worst score and such a location never wins.
			sD2 -= (skl * skl / rk);
			// If no pair qualified, rk or sk is zero and 0/0 gives NaN; NaN fails every comparison
			// in the scan loop, so such a location is never chosen there.
			sDL -= (D30 * D30 / sk);

			if (sD2 == 0 || sDL == 0) {
				return double.MaxValue;
			}

			// The worse of the two normalised errors decides. Example: D2=10, sD2=100, DL=30,
			// sDL=100 returns 0.3.
			return Math.Max (D2 / sD2, DL / sDL);
		}

		#endregion

		#region Finding Center: Main Function

		/// <summary>
		/// Example: NX=100 with pinv set maps x=3 to 96.
		/// </summary>
		private void GetPicInd (int x, int y, out int xp, out int yp)
		{
			xp = pinv ? NX - 1 - x : x;
			yp = minv ? NY - 1 - y : y;
		}

		private void SetApic()
		{
			apic = new int[NX, NY];
			int mn = int.MaxValue;
			int mx = int.MinValue;

			for (int i = 0; i < NX; i++)
				for (int j = 0; j < NY; j++)
				{
					int flagword = arr[i][j].Flag;
					// Only valid, not dead cells enter apic and the min/max; all others stay zero.
					if ((flagword & FLAG_VALID) != 0 && (flagword & FLAG_DEAD) == 0)
					{
						int c = arr[i][j].Amp;
						mx = Math.Max(c, mx);
						mn = Math.Min(c, mn);
						apic[i, j] = c;

						if (rspm != null)
						{
							int xp, yp;
							GetPicInd (i, j, out xp, out yp);
							// The pad keeps only the upper 16 bits of the amplitude.
							m_lAmp[xp, yp] = (short)(c >> 16);
							m_lDist[xp, yp] = arr[i][j].Dist;
						}
					}
				}

			// With no usable cell, int.MaxValue + int.MinValue is -1 and alim becomes 0.
			alim = (mn + mx) / 2;
		}


		/// <summary>
		/// Also returns the fitted plane normal and the mean bright amplitude. A zero vector means
		/// fewer than ten bright cells or a failed edge fit.
		/// </summary>
		private VD3 FindCtr (int i0, int j0, int R1, ref double dbest, out VD3 Norm, out double avgamp)
		{
			// Find Correct Directions
			//***********************************************************
			VD3 p0 = corr.GetPointByFS (arr [i0] [j0].AX, arr [i0] [j0].AY, arr [i0] [j0].Dist);
			// q0 = (Y, -X, 0) and r0 = (-XZ, -YZ, X^2+Y^2) both have zero dot product with p0 and
			// with each other, giving a frame with p0 along the line of sight.
			VD3 q0 = new VD3 (p0.Y, -p0.X, 0);
			VD3 r0 = new VD3 (-p0.X * p0.Z, -p0.Y * p0.Z, p0.X * p0.X + p0.Y * p0.Y);
			p0.Norm ();
			q0.Norm ();
			r0.Norm ();

			// Determine Criterial Level
			//***********************************************************
			int R3 = MyMath.IRound (R1 * aspect);
			double asp2 = aspect * aspect;

			// Only nonzero cells inside the inner ellipse R1*(R1-1) are counted, 20 for R1=5.
			HistMed hstpic = new HistMed ();
			for (int i = -R1; i <= R1; i++) {
				for (int j = -R3; j <= R3; j++) {
					if (i * i + j * j / asp2 <= R1 * (R1 - 1)) {
						int amp = (apic [i0 + i, j0 + j]);
						if (amp != 0) {
							hstpic.Add (amp);
						}
					}
				}
			}

			int ini = (int)hstpic.Get (0.10);
			int mea = (int)hstpic.Get (0.90);
			// Example: 10th percentile 2000 and 90th 10000 give alim 6000.
			alim = (ini + mea) / 2;	// Half between "black" and "white" percentiles...

			double [] plline = new double[4];
			double [] abc = new double [7];
			double avgqerr = 0;
			double meqerr = 0;
			double cntdif = 0;
			// Pass 0 fits the plane x = a*y + b*z + c to every bright cell. Pass 1 measures the
			// mean squared residual and sums amplitudes. Pass 2 refits without outliers. Pass 3
			// only writes residuals into the pad.
			for (int pass = 0; pass < 4; pass++) {

				// Pass 3 leaves cntdif alone and never increments it, so after the loop it holds
				// the pass-2 count of bright cells.
				if (pass != 3) {
					cntdif = 0;
				}

				SQMatr sq = new SQMatr (3);

				// Used this pass to determine better point selection...
				//***********************************************************
				for (int i = -R1; i <= R1; i++) {
					for (int j = -R3; j <= R3; j++) {
						// D is the normalised squared radius, and D <= 1 is the inner ellipse; RR
						// is at least 4, so R1*(R1-1) is never zero.
						double D = (double)(i * i + j * j / asp2) / (R1 * (R1 - 1));
						if (D <= 1 && apic [i0 + i, j0 + j] != 0 && (arr [i0 + i] [j0 + j].Flag & FLAG_BORDER) == 0) {
							VD3 p = corr.GetPointByFS (arr [i0 + i] [j0 + j].AX, arr [i0 + i] [j0 + j].AY, arr [i0 + i] [j0 + j].Dist);
							double x = p0.X * p.X + p0.Y * p.Y + p0.Z * p.Z;	// x-passby
							double y = q0.X * p.X + q0.Y * p.Y + q0.Z * p.Z;	// y-passby
							double z = r0.X * p.X + r0.Y * p.Y + r0.Z * p.Z;	// distance
							// Residual against the current plane; in pass 0 plline is still zero
							// and the value is not used.
							double qerr = x - plline [0] * y - plline [1] * z - plline [2];	// q-error

							if (pass == 3) {
								// Final pass: just draw.
								//****************************************
								if (rspm != null) {
									int xp, yp;
									GetPicInd (i0 + i, j0 + j, out xp, out yp);
									m_lPlane [xp, yp] = (int)qerr;
								}
								continue;
							}

							if (apic [i0 + i, j0 + j] > alim) {
								if (pass == 1) {
									meqerr += qerr * qerr;
									avgqerr += apic [i0 + i, j0 + j];
								} else if (pass == 0 || qerr * qerr < 4 * meqerr) {
									abc [0] = y;
									abc [1] = z;
									abc [2] = 1;
									abc [3] = x;
									// Row [y, z, 1 | x] with weight 1 adds one equation for a, b,
									// c.
									sq.AddLine (abc, 1.0);
								}
								cntdif++;
							}
						}
					}
				}

				if (pass == 3) {
					break;
				}
				if (pass != 1) {
					sq.GetBest (plline);
				} else {
					// With no bright cell in pass 1 this is 0/0.
					meqerr /= cntdif;		// Derived expected error.
				}
			}

			// Normal of the plane x - a*y - b*z = c expressed in world axes; its length is removed
			// next.
			Norm = q0 * plline [0] + r0 * plline [1] - p0;
			Norm.Norm ();
			// avgqerr summed the bright amplitudes in pass 1, and cntdif counts the same cells in
			// pass 2, so this is their mean.
			avgamp = (cntdif == 0) ? 0 : avgqerr / cntdif;

			if (cntdif < 10) {
				return new VD3 (0, 0, 0);
			}
			return FindCtr1 (i0, j0, R1, plline, p0, q0, r0, ref dbest);
		}

		#endregion

		#region Finding Center: Tries to Find Direction of the Marker

		private VD3 FindCtr1 (int i0, int j0, int R1, double [] plline, VD3 p0, VD3 q0, VD3 r0, ref double dbest)
		{
			dbest = 1e100;

			LogWin.Default.LogMaint.WriteLine ("R1={0}, i0={1}, j0={2}", R1, i0, j0);

			// Edge crossings as 2D points in the plane at unit distance along p0 (tangent ratios
			// across q0 and r0).
			List<LNPoint> ptx = GetBndPoints (i0, j0, R1, plline, p0, q0, r0);
			if (ptx.Count < 10) {
				return new VD3 (0, 0, 0);
			}

			// Define dpx and dpy
			//***********************************************************
			double dpx = 0, dpy = 0;

			Complex dir0, dir1;
			// Each step finds two edge directions, fits how both lines are offset from the current
			// origin, and moves the origin to their intersection.
			for (int steps = 0; steps < 3; steps++) {
				// Выбирает направления так, чтобы эти сумма и произведение были максимальными модулями,
				// ограниченным единичным квадратом...
				GetBestDirs (ptx, out dir0, out dir1);

				// Let's determine the error of the image.
				//*************************************************************
				List<double[]> lres0 = new List<double[]> ();
				List<double[]> lres1 = new List<double[]> ();

				// Сместиться в направлении дирекции 0 (в точке, скорректированной по направлению дирекции 1,
				// что является тем же самым переопределением перпендикуляра дирекции 1), и посмотреть ошибку в ту сторону...
				foreach (LNPoint pt in ptx) {
					// The cross product of the point with the unit direction is its signed
					// distance from the line through the origin along that direction.
					double resdir0 = pt.ay * dir0.Real - pt.ax * dir0.Imaginary;
					double resdir1 = pt.ay * dir1.Real - pt.ax * dir1.Imaginary;

					// A point joins a line only when it lies less than half as far from it as from
					// the other; points near both lines are dropped.
					if (Math.Abs (resdir0) < Math.Abs (resdir1) * 0.5) {
						// Row: position along the line, -1, and right side -distance, so the fit
						// gives a tilt res[0] and an offset res[1] for that line.
						lres0.Add (new double[] { pt.ax * dir0.Real + pt.ay * dir0.Imaginary, -1.0, -resdir0 });
					} else if (Math.Abs (resdir1) < Math.Abs (resdir0) * 0.5) {
						lres1.Add (new double[] { pt.ax * dir1.Real + pt.ay * dir1.Imaginary, -1.0, -resdir1 });
					}
				}

				// Each line needs at least four points for its two-parameter fit.
				if (lres0.Count < 4 || lres1.Count < 4) {
					dbest = 1e+100;
					return new VD3 (0, 0, 0);
				}

				double err0;
				double[] res0 = SQMatr.SmartLSQ (2, lres0, 3, 4, true, null, out err0);

				double err1;
				double[] res1 = SQMatr.SmartLSQ (2, lres1, 3, 4, true, null, out err1);

				// Уравнения сдвигов имеют вид:
				// res0 [0] * (x * dir0.Re - dir0.Im) + res0 [1] = x * dirR
				// res1 [0] * (x * dir1.Re - dir1.Im) + res1 [1] = x * dirM
				// (2-ая строка только для определённости, нам не нужна).

				// i.e. преступим к решению этой системы...
				//***********************************************************
				double r0d0R = res0 [0] * dir0.Real - dir0.Imaginary;
				double r0d0I = res0 [0] * dir0.Imaginary + dir0.Real;
				double r1d1R = res1 [0] * dir1.Real - dir1.Imaginary;
				double r1d1I = res1 [0] * dir1.Imaginary + dir1.Real;
				double DenDet = r0d0R * r1d1I - r1d1R * r0d0I;
				double dx = (res0 [1] * r1d1I - res1 [1] * r0d0I) / DenDet;
				double dy = (r0d0R * res1 [1] - r1d1R * res0 [1]) / DenDet;

				// Достаточная оценка - общая сумма ошибок в обеих поправках...
				dbest = Math.Sqrt ((err0 * err0 + err1 * err1) / 2) * 10800.0 / Math.PI;

				// Dividing by 1 - |cos| of the angle between the lines penalises near-parallel
				// lines: perpendicular lines leave the score as it is, 60 degrees doubles it, and
				// the cap keeps the divisor at least 1e-6.
				double cosa = Math.Abs (r0d0R * r1d1R + r0d0I * r1d1I) / Math.Sqrt ((r0d0R * r0d0R + r0d0I * r0d0I) * (r1d1R * r1d1R + r1d1I * r1d1I));
				if (cosa >= 1.0) {
					cosa = 0.999999;
				}

				// Это чтобы не было смещения на ровном месте...
				dbest = dbest / (1.0 - cosa);

				// The shift in radians times 2^32/(2*pi) is angle units, and dividing by the step
				// gives grid cells; moving more than R1 cells counts as failure. dbest keeps only
				// the last step's value.
				if (Math.Max (Math.Abs (dx) / hres, Math.Abs (dy) / vres) * (FULL_TURN / (2 * Math.PI)) > R1) {
					return new VD3 (0, 0, 0);
				}

				// Points are moved so the next step measures from the new origin, while dpx and
				// dpy accumulate the total shift.
				foreach (LNPoint p in ptx) {
					p.ax -= dx;
					p.ay -= dy;
				}

				dpx += dx;
				dpy += dy;
			}

			// The ray d*(p0 + dpx*q0 + dpy*r0) has frame coordinates (d, d*dpx, d*dpy); putting
			// them into x = a*y + b*z + c gives d = c/(1 - a*dpx - b*dpy).
			double d0 = plline [2] / (1.0 - plline [0] * dpx - plline [1] * dpy);
			double X0 = d0 * (p0.X + q0.X * dpx + r0.X * dpy);
			double X1 = d0 * (p0.Y + q0.Y * dpx + r0.Y * dpy);
			double X2 = d0 * (p0.Z + q0.Z * dpx + r0.Z * dpy);

			LogWin.Default.LogMaint.WriteLine ("Marker Coordinates: ({0:F0},{1:F0},{2:F0})", X0, X1, X2);

			return new VD3 (X0, X1, X2);
		}

		private List<LNPoint> GetBndPoints (int i0, int j0, int R1, double[] plline, VD3 p0, VD3 q0, VD3 r0)
		{
			int R3 = MyMath.IRound(R1 * aspect);
			double asp2 = aspect * aspect;

			// Get a series of 2D points (in angular coords) of points on the border of the filled area (amp > alim)
			//***********************************************************
			List<LNPoint> ptx = new List<LNPoint> ();

			for (int i = -R1; i <= R1; i++) {
				for (int j = -R3; j <= R3; j++) {
					// Bright here means at least alim, while FindCtr used strictly above; border
					// cells are skipped.
					if (i * i + j * j / asp2 <= R1 * (R1 - 1) && apic [i0 + i, j0 + j] >= alim && (arr [i0 + i] [j0 + j].Flag & FLAG_BORDER) == 0) {
						// Check all the neigbors... Find zero-value neighbor to interpolate...
						for (int q = 0; q < 4; q++) {
							int ii = i, jj = j;
							switch (q) {
							case 0:
								ii++;
								break;
							case 1:
								ii--;
								break;
							case 2:
								jj++;
								break;
							case 3:
								jj--;
								break;
							}

							// The neighbour must also lie inside the inner ellipse.
							if (ii * ii + jj * jj / asp2 > R1 * (R1 - 1)) {
								continue;
							}
							ii += i0;
							jj += j0;

							// The neighbour must be inside the grid, usable, and dark; each bright
							// cell can add up to four crossings.
							if (ii < 0 || ii >= NX || jj < 0 || jj >= NY || apic [ii, jj] == 0 || apic [ii, jj] >= alim) {
								continue;
							}

							VD3 p = corr.GetPointByFS (arr [i0 + i] [j0 + j].AX, arr [i0 + i] [j0 + j].AY, arr [i0 + i] [j0 + j].Dist);
							double x1 = p0.X * p.X + p0.Y * p.Y + p0.Z * p.Z;	// x-passby
							double y1 = q0.X * p.X + q0.Y * p.Y + q0.Z * p.Z;	// y-passby
							double z1 = r0.X * p.X + r0.Y * p.Y + r0.Z * p.Z;	// distance
							// Dividing by the along-sight coordinate projects the point onto the
							// plane at unit distance.
							y1 /= x1;
							z1 /= x1;		// Passby points onto plane

							VD3 pi = corr.GetPointByFS (arr [ii] [jj].AX, arr [ii] [jj].AY, arr [ii] [jj].Dist);
							double x2 = p0.X * pi.X + p0.Y * pi.Y + p0.Z * pi.Z;	// x-passby
							double y2 = q0.X * pi.X + q0.Y * pi.Y + q0.Z * pi.Z;	// y-passby
							double z2 = r0.X * pi.X + r0.Y * pi.Y + r0.Z * pi.Z;	// distance
							y2 /= x2;
							z2 /= x2;		// Passby points onto plane

							double da = apic [i0 + i, j0 + j] - apic [ii, jj];
							// Because the bright value is at least alim and the dark one is below
							// it, frac lies in [0, 1). Example: 9000 and 3000 with alim 6000 give
							// 0.5, the midpoint.
							double frac = (apic [i0 + i, j0 + j] - alim) / da;

							double xp = y1 + (y2 - y1) * frac;
							double yp = z1 + (z2 - z1) * frac;

							LNPoint lp = new LNPoint ();
							lp.ax = xp;
							lp.ay = yp;

							// Get the correct gradient direction
							//*****************************************************************

							double mod = (y2 - y1) * (y2 - y1) + (z2 - z1) * (z2 - z1);
							lp.grx = (y2 - y1) * da / mod;
							lp.gry = (z2 - z1) * da / mod;

							ptx.Add (lp);
						}
					}
				}
			}
			
			return ptx;
		}

		/// <summary>
		/// The least-squares fit gives s and m such that each point's doubled direction d satisfies
		/// d^2 - 2*s*d + m = 0. The roots s +/- sqrt(s^2 - m) are the two doubled line directions,
		/// and square roots bring them back to unit directions.
		/// </summary>
		private void GetBestDirs (List<LNPoint> ptx, out Complex pt1, out Complex pt2)
		{
			double twrp;
			double[] sq = SQMatr.SmartLSQ (4, GetTwoDirs (ptx), 2, 5, out twrp);

			Complex sum = new Complex (sq [0], sq [1]);
			Complex mul = new Complex (sq [2], sq [3]);
			Complex rt = Complex.Sqrt (sum * sum - mul);

			pt1 = Complex.Sqrt (sum + rt);
			pt1 = pt1 / (Complex)pt1.Magnitude;
			pt2 = Complex.Sqrt (sum - rt);
			pt2 = pt2 / (Complex)pt2.Magnitude;
		}

		private IEnumerable<double[]> GetTwoDirs (List<LNPoint> ptx)
		{
			// The same array is rewritten and yielded again, so the consumer must use each row
			// before taking the next.
			double [] le = new double [5];
			foreach (LNPoint pt in ptx) {
				double cx = pt.ax;
				double cy = pt.ay;
				double lpd = MyMath.pyth (cx, cy);
				if (lpd == 0) {
					continue;
				}

				// Each point gives two equations in its doubled and quadrupled direction.
				cx /= lpd;
				cy /= lpd;
				double dblR = cx * cx - cy * cy;
				double dblI = 2 * cx * cy;

				double bmp = dblR * dblR - dblI * dblI;
				double bmm = 2 * dblR * dblI;

				le [0] = -2 * dblR;
				le [1] = 2 * dblI;
				le [2] = 1;
				le [3] = 0;
				le [4] = -bmp;

				yield return le;

				le [0] = -2 * dblI;
				le [1] = -2 * dblR;
				le [2] = 0;
				le [3] = 1;
				le [4] = -bmm;

				yield return le;
			}
		}

		#endregion

		#region Pictures and Pictures Saving

		/// <summary>
		/// svfolder is static, so every instance in the process uses one millisecond-stamped
		/// folder; files with equal rounded coordinates overwrite each other.
		/// </summary>
		private void SaveNextMrk (Bitmap mrkimg, double x, double y, double z)
		{
			if (svfolder == null) {
				string mrk = "mrk_" + DateTime.Now.Ticks / 10000;
				svfolder = Path.Combine (Directory.GetCurrentDirectory (), mrk);
				Directory.CreateDirectory (svfolder);
			}

			string fileshort = String.Format ("m_{0:F0}_{1:F0}_{2:F0}.jpg", x, y, z);
			mrkimg.Save (Path.Combine (svfolder, fileshort), ImageFormat.Jpeg);
		}

		private Bitmap GetMrkImage (double[] plline, double y0, double z0, VD3 p0, VD3 q0, VD3 r0, double dis, Complex dir0, Complex dir1, short alim)
		{
			const int N1 = 720 + 360;
			short[,] yy = GetMrkImageArr (plline, y0, z0, p0, q0, r0, dis);
			int SA = yy.GetLength (0);
			// The 1080-pixel crop is taken from the middle of the 1800-pixel canvas, leaving a
			// 360-pixel margin, which also keeps the neighbour reads below in range.
			int SA2 = (SA - N1) / 2;

			Bitmap bmp = new Bitmap (N1, N1, PixelFormat.Format24bppRgb);
			for (int i = 0; i < N1; i++) {
				for (int j = 0; j < N1; j++) {
					short v = yy [i + SA2, j + SA2];
					Color clr = Color.Black;

					if (v >= 0) {
						// Brightness is sqrt(v*65536/20000) capped at 255: v=5000 gives 128 and
						// v=20000 gives 255; unfilled cells (-1) stay black.
						int w = (int)Math.Min (255.0, Math.Sqrt (v * (256.0 * 256.0 / 20000.0)));
						clr = Color.FromArgb (w, w, w);
					}

					// A cell at or below alim with a 4-neighbour above alim is painted red as the
					// outline.
					if (v <= alim) {
						// Проверить, есть ли рядом точки со значением выше уровня...
						if (yy [i + SA2, j + SA2 - 1] > alim || yy [i + SA2, j + SA2 + 1] > alim
							|| yy [i + SA2 - 1, j + SA2] > alim || yy [i + SA2 + 1, j + SA2] > alim) {
							clr = Color.Red;
						}
					}

					// Rows are flipped so larger j appears higher in the bitmap.
					bmp.SetPixel (i, N1 - 1 - j, clr);
				}
			}

			DrawLine (bmp, N1, dir0.Real, dir0.Imaginary);
			DrawLine (bmp, N1, dir1.Real, dir1.Imaginary);

			return bmp;
		}

		/// <summary>
		/// Steps along the dominant component so each step sets exactly one pixel and the line
		/// through the centre has no gaps.
		/// </summary>
		private void DrawLine (Bitmap bmp, int N1, double dirx, double diry)
		{
			if (Math.Abs (dirx) > Math.Abs (diry)) {
				double dd = diry / dirx;
				for (int i = 0; i < N1; i++) {
					int t = (int)(N1 / 2 + (i - N1 / 2) * dd + 0.5);
					if (t >= 0 && t < N1) {
						bmp.SetPixel (t, N1 - 1 - i, Color.Green);
					}
				}
			} else {
				double dd = dirx / diry;
				for (int i = 0; i < N1; i++) {
					int t = (int)(N1 / 2 + (i - N1 / 2) * dd + 0.5);
					if (t >= 0 && t < N1) {
						bmp.SetPixel (i, N1 - 1 - t, Color.Green);
					}
				}
			}
		}

		private short[,] GetMrkImageArr (double[] plline, double y0, double z0, VD3 p0, VD3 q0, VD3 r0, double dis)
		{
			int N1 = 1800;
			int RR = N1 / 2;
			// 648000/pi is arcseconds per radian, so each canvas cell is one arcsecond, with (y0,
			// z0) placed at the middle cell 900.
			double scl = 648000.0 / Math.PI;

			short[,] yy = new short [N1, N1];
			for (int i = 0; i < N1; i++) {
				for (int j = 0; j < N1; j++) {
					yy [i, j] = -1;
				}
			}

			double y00 = 0, z00 = 0, v00 = 0;

			for (int i = 0; i < NX; i++) {
				bool yes = false;
				for (int j = 0; j < NY; j++) {
					int flagword = arr [i] [j].Flag;
					int c = arr [i] [j].Amp >> 16;
					// An unusable or zero cell breaks the chain, so no segment is drawn across it.
					if ((flagword & FLAG_VALID) == 0 || (flagword & FLAG_DEAD) != 0 || c == 0) {
						yes = false;
						continue;
					}

					VD3 p = corr.GetPointByFS (arr [i] [j].AX, arr [i] [j].AY, dis);
					double x = p0.X * p.X + p0.Y * p.Y + p0.Z * p.Z;	// x-passby
					double y = q0.X * p.X + q0.Y * p.Y + q0.Z * p.Z;	// y-passby
					double z = r0.X * p.X + r0.Y * p.Y + r0.Z * p.Z;	// distance

					y = (y / x - y0) * scl + RR;
					z = (z / x - z0) * scl + RR;

					// Fill in the layers, if needed...
					if (yes && Math.Max (y, y00) >= 0 && Math.Max (z, z00) >= 0
						&& Math.Min (y, y00) < N1 && Math.Min (z, z00) < N1) {
						int iiup = z < z00 ? -1 : 1;
						// Going up starts at ceil(z00), going down at floor(z00), and both stop
						// before reaching z.
						for (int ii = (int)(Math.Ceiling (z00 * iiup) * iiup); (ii - z) * iiup < 0; ii += iiup) {
							if (ii >= 0 && ii < N1) {
								double k = (ii - z00) / (z - z00);
								int jj = (int)(Math.Round (k * (y - y00) + y00));
								if (jj >= 0 && jj < N1) {
									double zz = (c - v00) * k + v00;
									yy [ii, jj] = (short)zz;
								}
							}
						}
					}

					y00 = y;
					z00 = z;
					v00 = c;
					yes = true;
				}
			}

			// Gaps along the second index between filled cells are filled with linearly stepped,
			// rounded values; cells before the first and after the last filled cell stay -1.
			for (int j = 0; j < N1; j++) {
				double v = 0;
				int f1 = -1;
				for (int i = 0; i < N1; i++) {
					if (yy [j, i] >= 0) {
						if (f1 >= 0 && f1 < i - 1) {
							double step = (yy [j, i] - v) / (i - f1);
							for (int k = f1 + 1; k < i; k++) {
								yy [j, k] = (short)((v = v + step) + 0.5);
							}
						}

						f1 = i;
						v = yy [j, i];
					}
				}
			}

			return yy;
		}

		#endregion

		#region Debug Drawings

		private void DrawCircle (int i0, int j0, int R)
		{
			double asp2 = aspect * aspect;
			int ji = 0;

			// ji carries over between rows, so each row marks only the cells from the previous
			// boundary to its own, tracing the outline instead of filling it.
			for (int i = R; i >= 0; i--) {
				_setpixel (i0, j0, i, ji);
				while (i * i + ji * ji / asp2 < R * (R + 1)) {
					_setpixel (i0, j0, i, ji);
					ji++;
				}
			}

			// Rows 2..17 hold the 16 chords of a polygon of radius hres*R around (AY, AX) of the
			// centre, closing back at angle 2*pi.
			int np = 16;
			mdraw = new int[np + 2,4];

			int x0 = arr [i0] [j0].AY, y0 = arr [i0] [j0].AX;
			double sz = hres * R;
			int x = x0 + (int)sz, y = y0;
			for (int i = 1; i <= np; i++) {
				double ang = i * Math.PI * 2 / np;
				int x1 = x0 + (int)(sz * Math.Cos (ang));
				int y1 = y0 + (int)(sz * Math.Sin (ang));
				mdraw [i + 1, 0] = x;
				mdraw [i + 1, 1] = y;
				mdraw [i + 1, 2] = x1;
				mdraw [i + 1, 3] = y1;
				x = x1;
				y = y1;
			}

			// Rows 0 and 1 are zero-length placeholders at the centre that DrawRadii replaces.
			mdraw [0, 0] = mdraw [0, 2] = mdraw [1, 0] = mdraw [1, 2] = x0;
			mdraw [0, 1] = mdraw [0, 3] = mdraw [1, 1] = mdraw [1, 3] = y0;
		}

		/// <summary>
		/// Casting to uint rejects negative and too-large indices in one comparison; each offset is
		/// mirrored into all four quadrants.
		/// </summary>
		private void _setpixel (int i0, int j0, int di, int dj)
		{
			int ii, jj;
			GetPicInd (i0 + di, j0 + dj, out ii, out jj);
			if ((uint)ii < (uint)NX && (uint)jj < (uint)NY) {
				m_bTarget.SetBit (ii, jj);
			}
			GetPicInd (i0 + di, j0 - dj, out ii, out jj);
			if ((uint)ii < (uint)NX && (uint)jj < (uint)NY) {
				m_bTarget.SetBit (ii, jj);
			}
			GetPicInd (i0 - di, j0 + dj, out ii, out jj);
			if ((uint)ii < (uint)NX && (uint)jj < (uint)NY) {
				m_bTarget.SetBit (ii, jj);
			}
			GetPicInd (i0 - di, j0 - dj, out ii, out jj);
			if ((uint)ii < (uint)NX && (uint)jj < (uint)NY) {
				m_bTarget.SetBit (ii, jj);
			}
		}

		/// <summary>
		/// Finds the angular sector around the marker centre with the most weighted bright cells
		/// and records its two bounding directions in mdraw rows 0 and 1.
		/// </summary>
		private void DrawRadii (VD3 pt, int i0, int j0, int R1)
		{
			// Convert pt into ints
			//************************************************
			int ix = MyMath.IRound (pt.X);
			int iy = MyMath.IRound (pt.Y);

			// Accumulate the weighted amplitudes over the direction
			// from the center within the R1 radius...
			//************************************************
			int R3 = MyMath.IRound (R1 * aspect);
			double asp2 = aspect * aspect;

			// N1 must stay a power of two for the & mask; each bin covers pi/1024 radians.
			int N1 = 1024;
			double[] cnt = new double [N1];

			for (int i = -R1; i <= R1; i++) {
				for (int j = -R3; j <= R3; j++) {
					double D = (double)(i * i + j * j / asp2) / (R1 * (R1 - 1));
					if (D <= 1) {
						double a = apic [i0 + i, j0 + j];
						if (a != 0) {
							int x = arr [i0 + i] [j0 + j].AY - ix, y = arr [i0 + i] [j0 + j].AX - iy;
							// The angle is scaled to bins over a half turn, and the mask folds
							// opposite directions into the same bin.
							double t1 = Math.Atan2 ((double)y, (double)x) * N1 / Math.PI;
							int t2 = MyMath.Round (t1) & (N1 - 1);
							// The weight grows with the squared normalised radius; bright cells
							// add and dark cells subtract.
							cnt [t2] += D * (a - alim);
						}
					}
				}
			}

			// Search through the array to find weight centers of things...
			//************************************************
			double dbest = 0;
			double s = 0, ds;
			int arg1 = 0, arg2 = 0;
			int minpos = 0;

			int minarg = 0;
			double weight = 0;
			double maxs = 0;
			int domarg1 = 0, domarg2 = 0;
			double sf4 = 0;

			// One pass over the prefix sums keeps the contiguous bin range with the largest sum
			// (arg1..arg2) and the one with the smallest sum (domarg1..domarg2).
			for (int i = 0; i < N1; i++) {
				sf4 += cnt [i];
				ds = sf4 - s;
				if (ds > dbest) {
					arg1 = minpos;
					arg2 = i + 1;
					dbest = ds;
				}
				if (sf4 < s) {
					s = sf4;
					minpos = i + 1;
				}
				ds = sf4 - maxs;
				if (ds < weight) {
					domarg1 = minarg;
					domarg2 = i + 1;
					weight = ds;
				}
				if (sf4 > maxs) {
					maxs = sf4;
					minarg = i + 1;
				}
			}

			// Total minus the smallest range is the best range wrapping past the end; if it wins,
			// the complement arc domarg2..domarg1 is used.
			ds = sf4 - weight;
			if (ds > dbest) {
				arg1 = domarg2;
				arg2 = domarg1;
			}

			// Draw lines, visualizing this...
			//************************************************
			double dda = R1 * hres;
			mdraw [0, 0] = ix - (int)(dda * Math.Cos (arg1 * Math.PI / N1));
			mdraw [0, 1] = iy - (int)(dda * Math.Sin (arg1 * Math.PI / N1));
			mdraw [0, 2] = ix + (int)(dda * Math.Cos (arg1 * Math.PI / N1));
			mdraw [0, 3] = iy + (int)(dda * Math.Sin (arg1 * Math.PI / N1));
			mdraw [1, 0] = ix - (int)(dda * Math.Cos (arg2 * Math.PI / N1));
			mdraw [1, 1] = iy - (int)(dda * Math.Sin (arg2 * Math.PI / N1));
			mdraw [1, 2] = ix + (int)(dda * Math.Cos (arg2 * Math.PI / N1));
			mdraw [1, 3] = iy + (int)(dda * Math.Sin (arg2 * Math.PI / N1));
		}

		#endregion

		static string svfolder;
	}
}
