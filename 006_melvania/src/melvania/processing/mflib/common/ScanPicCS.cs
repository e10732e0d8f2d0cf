/*
 * Maps between a scan picture's pixel indices and raw scanner angles, where a full circle is 2^32
 * units. A picture has a main part of NX0 columns starting at angle x0. It may also have a second
 * part of NX1 columns starting at angle x1, placed from column XH1 onward and addressed by
 * negative vertical angles. The factory methods fill in this layout, SetRays attaches the
 * deflector and sets dir, and GetPoint works only after SetRays. Row ids are 0 upward for the main
 * part and -1, -2 and so on for the second part.
 */
using System;
using System.Collections.Generic;

using melvania.processing.mflib.common;
using melvania.lib.Interfaces;

using norlania.lib.math.geom;
using norlania.lib.math;
using System.Windows.Forms;

namespace melvania.processing.mflib.common
{
	///
	public class ScanPicCS : IScanPicCS
	{
		public int x0;			// offset of point(0,0)
		public int y0;			// int
		public int NX;			// overall x az
		public int NY;			// image size
		public int x1;			// h offset
		public int NX0;			// part size
		public int NX1;

		public double dx;		// step in dx dy
		public double dy;
		public int XH1;
		private IRayDeflector ray;

		private int dir;

		/// <summary>
		/// A circle is 2^32 units, so 90 degrees is 2^30 = 1073741824 units. RegionsToDegrees
		/// divides by this value.
		/// </summary>
		private const double UNITS_PER_DEGREE = 4294967296.0 / 360.0;

		/// constructor
		public ScanPicCS()
		{
		}

		/// convert grid rect whit real angles to pixel system
		/// so that resulting scan coordinates are spherical,
		/// and represent units scaled to have
		/// one unit for each n-th of an sircle.
		/// e.g. 2^32 for for circle and 2^30 for 1/4
		public static ScanPicCS FromSpherical(GridRect gr)
		{
			// SphericalAngle turns the GridRect radians into raw units, which are then rounded
			// into x0 and y0.
			SphericalAngle a = new SphericalAngle();
			SphericalAngle b = new SphericalAngle();

			a.Radians = gr.X0;
			b.Radians = gr.Y0;

			ScanPicCS res = new ScanPicCS();
			res.x0 = MyMath.IRound(a.Units);
			res.y0 = MyMath.IRound(b.Units);

			// A single-part layout: all NX columns belong to the main part, and the second part is
			// empty.
			res.NX = res.NX0 = gr.NX;;
			res.NX1 = res.XH1 = 0;
			res.NY = gr.NY;

			SphericalResolution r = new SphericalResolution();
			r.RadiansPerPoint = gr.DX;
			res.dx = r.UnitsPerPoint;
			r.RadiansPerPoint = gr.DY;
			res.dy = r.UnitsPerPoint;

			res.dir = 1;
			return res;
		}
		public static ScanPicCS FromGridRect(GridRect gr)
		{
			ScanPicCS res = new ScanPicCS();

			// Unlike FromSpherical, this takes the GridRect values as raw units and only rounds
			// them.
			res.x0 = MyMath.IRound(gr.X0);
			res.y0 = MyMath.IRound(gr.Y0);

			res.NX = res.NX0 = gr.NX;;
			res.NX1 = res.XH1 = 0;
			res.NY = gr.NY;

			res.dx = gr.DX;
			res.dy = gr.DY;

			res.dir = 1;
			return res;
		}
		public static ScanPicCS FromGridRect(GridRect gr, int nx0, int xh1)
		{
			// Builds a two-part layout sharing x0 as both start angles: the main part gets nx0
			// columns, and the second part runs from column xh1 to NX. For example, NX 100, nx0 50
			// and xh1 50 give NX1 50. dir becomes -1 until SetRays sets it.
			ScanPicCS res = FromGridRect(gr);
			res.x1 = res.x0;
			res.NX0 = nx0;
			res.XH1 = xh1;
			res.NX1 = res.NX - xh1;
			res.dir = -1;

			return res;
		}

		// ============================================================
		public void SetRays(IRayDeflector _ray)
		{
			ray = _ray;
			// Replaces whatever dir a factory method set, including the -1 of the two-part
			// FromGridRect.
			dir = ray.IsPanInverted() ? -1 : 1;		// HM/H1 case
		}

		public bool PanInverted
		{
			get { return ray.IsPanInverted(); }
		}

		public GridRect GridRect
		{
			get
			{
				return new GridRect(x0, dx, NX, y0, dy, NY);
			}
		}

		/// get picture pixels in real angles
		///
		public bool GetXY(int up, int um, out int xr, out int yr)
		{
			double x,y;
			bool res = GetXYF(up, um, out x, out y);
			xr = MyMath.Round(x);
			yr = MyMath.Round(y);
			return res;
		}

		public int GetStart()
		{
			// Returns the lower start angle of the parts present. With dir < 0, each start is its
			// part's negated far end; for example, x0 1000, NX0 10 and dx 5 give -1050.
			int start = x0;
			int startL = x1;

			if (dir < 0)
			{
				start = -MyMath.IRound(x0 + NX0 * dx);
				startL = -MyMath.IRound(x1 + NX1 * dx);
			}
			if (NX0 == 0) return startL;
			if (NX1 == 0) return start;

			if (startL - start <= 0) return startL;
			return start;
		}

		public int GetEnd()
		{
			// Mirrors GetStart by returning the higher end of the parts present. With dir > 0, an
			// end is the start plus columns times dx; otherwise it is the negated start.
			int end = -x0;
			int endL = -x1;

			if (dir > 0)
			{
				end = MyMath.IRound(x0 + NX0 * dx);
				endL = MyMath.IRound(x1 + NX1 * dx);
			}
			if (NX0 == 0) return endL;

			if (NX1 == 0) return end;

			if (endL - end >= 0) return endL;
			return end;
		}

		public bool GetXYF(int up, int um, out double xr, out double yr)
		{
			// Reverses GetUV for integer angles: the sign of um picks the part. The uint cast
			// makes an angle before a part's start wrap to a huge value, which the range checks
			// then reject. A pixel is accepted only if its column rounds below the part's width
			// and its row rounds below NY.
			xr = 0;
			yr = 0;
			int nx0 = NX0;

			double nx;
			double ny;

			/// main dir
			if (um >= 0)
			{
				if (NX0 == 0) return false;
				nx = (uint)(up * dir - x0) / dx;
			}
			else
			{
				if (NX1 == 0) return false;		// left beam
				nx0 = NX1;
				um = -um;
				// Second-part columns are reported offset by XH1, the same layout that GetPoint
				// and GetUV read.
				xr = XH1;
				nx = (uint)(up * dir - x1) / dx;
			}
			if (nx >= nx0 - 0.5) return false;

			ny = (uint)(um - y0) / dy;
			if (ny >= NY - 0.5) return false;

			xr += nx;
			yr = ny;

			return true;
		}

		/// get vector for given scan coordinates
		///
		public VD3 GetPoint(double ix, double iy, double d)
		{
			// When a second part exists, columns from XH1 onward belong to it, and their vertical
			// angle is negated to match how GetXYF treats negative um.
			bool qleft = NX1 != 0 && ix >= XH1;
			int upy = MyMath.IRound(y0 + dy * iy);		// it is raw angle, no points going here
			int upx;
			if (qleft)
			{
				ix -= XH1;
				upy = -upy;
				upx = MyMath.IRound(x1 + dx * ix) * dir;
			}
			else
			{
				upx = MyMath.IRound(x0 + dx * ix) * dir;
			}
			// ray is only assigned in SetRays, so SetRays must be called first.
			return ray.GetPointByFS(upy, upx, d);
		}

		/// get vector for given scan coordinates
		///
		public VD3 GetPointSph(double ix, double iy, double d)
		{
			bool qleft = NX1 != 0 && ix >= XH1;
			int upy = MyMath.IRound(y0 + dy * iy);		// it is raw angle, no points going here
			int upx;
			if (qleft)
			{
				ix -= XH1;
				upy = -upy;
				upx = MyMath.IRound(x1 + dx * ix) * dir;
			}
			else
			{
				upx = MyMath.IRound(x0 + dx * ix) * dir;
			}
			// Uses the same mapping as GetPoint but returns the raw angles and d without going
			// through the deflector.
			return new VD3(upx, upy, d);
		}

		public void GetUV(double ix, double iy, out double u, out double v)
		{
			bool qleft = NX1 != 0 && ix >= XH1;

			v = y0 + dy * iy;		// it is raw angle, no points going here
			if (qleft)
			{
				ix -= XH1;
				u = (x1 + dx * ix) * dir;
				v = -v;
			}
			else
			{
				u = (x0 + dx * ix) * dir;
			}
			// Moves a negative u into the 0 to 2^32 range, so for example -1 becomes 4294967295.
			if (u < 0) u += UInt32.MaxValue + 1.0;
		}
		///
		/// ==========================================
		/// between pictures and screen translation in seconds
		/// 
		public int GetStripeId(double _um)
		{
			// Negative um picks the second part. Rows are clamped to 0..NY-1, so an angle past the
			// picture maps to the last row. If the chosen part is absent, the result is the first
			// id of the other part: 0 or -1.
			int um = (int)(long)_um;
			if (um < 0)
			{
				if (NX1 == 0) return 0;

				int id = MyMath.IRound((-um - y0) / dy);
				id = Math.Min(NY - 1, Math.Max(id, 0));		// limit
				return -id - 1;
			}
			if (NX0 == 0) return -1; // secondary

			int end = MyMath.IRound((um - y0) / dy);
			end = Math.Min(NY - 1, Math.Max(end, 0));		// limit
			return end;
		}

		/// reverse calculaions
		/// 
		public bool GetStripeInfo(int id, out int x0, out int x1, out int y, out int um)
		{
			// The outputs x0 and x1 hide the fields and give the stripe's column range [x0, x1).
			// um is the stripe's raw vertical angle, negated for the second part.
			x0 = x1 = y = um = 0;

			if (id < 0)
			{
				if (NX1 == 0 || id < -NY) return false;

				y = -id - 1;
				um = MyMath.IRound(-(y0 + y * dy));

				x0 = XH1;
				x1 = NX;
			}
			else
			{
				if (NX0 == 0 || id >= NY) return false;

				y = id;
				um = MyMath.IRound(y0 + y * dy);

				x0 = 0;
				x1 = NX0;
			}
			return true;
		}

		public int NormStripeId(int id)
		{
			// Wraps ids outside the valid range: an id at or past NY goes to -NY, the second
			// part's last row, and an id below -NY goes to NY-1, the main part's last row. When
			// the target part is absent, the result falls back to 0 or -1.
			if (id >= NY)
			{
				if (NX1 != 0) return -NY;
				return 0;
			}

			if (id < -NY)
			{
				if (NX0 != 0) return NY - 1;
				return -1;
			}

			return id;
		}


		public int[,] ConvertPointsToCoords(int[,] _pts)
		{
			// Each row of _pts is a column and row pair, and the matching row of the result holds
			// the rounded raw u and v.
			int n = _pts.GetLength(0);
			int[,] res = new int[n,2];
			for (int i = 0; i<n;i++)
			{
				double u, v;
				GetUV(_pts[i,0], _pts[i,1], out u, out v );
				res[i, 0] = MyMath.IRound(u);
				res[i, 1] = MyMath.IRound(v);
			}
			return res;
		}

		/// return data in file order
		public double[][] RegionsToDegrees(int[][] pixels, bool qydown)
		{
			// Each region is px0, px1, py0, py1 in pixels. qydown flips the rows, so with NY 100,
			// rows 10..20 become 79..89. A region covering both parts produces one entry in
			// degrees for each part.
			List<double[]> list = new List<double[]>();
			foreach (int[] pixel in pixels)
			{
				int px0 = pixel[0];
				int px1 = pixel[1];
				int py0 = pixel[2];
				int py1 = pixel[3];

				if (qydown)
				{
					py0 = (NY - 1) - py1;
					py1 = (NY - 1) - pixel[2];
				}

				/// check overlapping left part
				if (px0 < NX0)
				{
					double x0, y0, x1, y1;
					GetUV(px0, py0, out x0, out y0);
					GetUV(Math.Min(px1, NX0 - 1), py1, out x1, out y1);
					// swap if dir < 0 for MF
					if (dir > 0)
					{
						double t = x1; x1 = x0; x0 = t;
					}
					list.Add(new double[] { x1 / UNITS_PER_DEGREE, x0 / UNITS_PER_DEGREE, y0 / UNITS_PER_DEGREE, y1 / UNITS_PER_DEGREE });
				}
				if (px1 > XH1 && NX1 != 0)						// right neg.
				{
					double x0, y0, x1, y1;
					GetUV(Math.Max(px0, XH1), py0, out x0, out y0);
					GetUV(Math.Min(px1, NX - 1), py1, out x1, out y1);
					if (dir > 0)
					{
						double t = x1; x1 = x0; x0 = t;
					}
					// This entry stores y1 before y0, the reverse of the main-part entry, because
					// GetUV negated the vertical angles of the second part.
					list.Add(new double[] { x1 / UNITS_PER_DEGREE, x0 / UNITS_PER_DEGREE, y1 / UNITS_PER_DEGREE, y0 / UNITS_PER_DEGREE });
				}
			}
			return list.ToArray();
		}
	}
}
