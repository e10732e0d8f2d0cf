using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Drawing;
using System.ComponentModel;

namespace norlania.lib.math.geom
{
	public class GlobalScannerData
	{
		public const double TEncoderMin = 50.0; // РЃРЅС–С„С–РєР°С†С–СЏ РїСЂРµС„С–РєСЃС–РІ Р·Р°РїС–СЃС– СѓСЃС‚СЂРѕР№СЃС‚РІ
		public const double TEncoderMax = 500.0;
		public string ScannerId = "0";
	
		public double
				MinVSpeed = 6.7, //[deg/s]
				MaxVSpeed = (double)10*3, //[deg/s]
				MinHSpeed = (double)10/(double)1000000,//[deg/s]
				MaxHSpeed = 0.07,//[deg/s]
				FCrystal = 250;//[MHz]
	}
	
	public class ConfigRelatedData
	{
		/// <summary>
		/// _wl divides FCrystal, so it must not be zero. Compression modes 2 and 4 return early
		/// with a fixed size and keep the default CompressCf.
		/// </summary>
		public void SetData (GlobalScannerData _scdat, string _cfg, int _cm, int _npass, int _wl, int _wl2)
		{
			ConfigName = _cfg;
			NPass = _npass;
			// Example: FCrystal 250 with _wl 1000 gives 0.25.
			PointsRate = (_scdat.FCrystal)/_wl;
			CompressCf = 0.2631578947368421;
			double ar_bytes_per_point = 48;
			
			switch (_cm)
			{
				case 2:
					BytesPerPoint = 32; 			
					return;
				case 4:
					BytesPerPoint = 40; 			
					return;
				case 5:
					ar_bytes_per_point = 16;
					CompressCf = 0.6875;
					break;
				case 7:
					ar_bytes_per_point = 21;
					CompressCf = 0.6666666666666666;
					break;
			}
			// Adds the encoder share per point. With _wl 1000 and FCrystal 250, that is 24000 /
			// (50 * 250) = 1.92 bytes.
			ar_bytes_per_point+=(24 * _wl) / (GlobalScannerData.TEncoderMin * _scdat.FCrystal);
			BytesPerPoint = ar_bytes_per_point;
		}
		
		public string ConfigName = "StandardConfig_1pass_HQ";

		public int NPass = 1;
		public double 
			PointsRate = 0.208, //[Mpts/s]
			BytesPerPoint = 21, // bytes/point
			CompressCf = 1.4; // Integral compress coefficient;
	}
	
	public class ScanExtraParameters
	{
		public double 
			MarkerHalfAngle = 20, // deg
			DPanMargin = 1, // deg Pan scan segment margin (from both sides)
			DPanMinGap = 10, // deg limit to connect segments
			DMirrMargin = 3, // deg Mirror scan margin

			// Additional time to change segment:
			TimePerSegment = 14.0, // sec
			TimePerPass = 10.0; // sec
	}
	
	public class ScanDensity
	{
		public double 
			HDens = 30, // [Points/deg]
			VDens = 30, // [Points/deg]
			ImgDens = 30;
	}
	
	public class SphericalScanData
	{
		private const int SECTOR_FS = 0;
		private const int SECTOR_SECT = 1;
		private const int SECTOR_PREV = 2;

		GlobalScannerData m_gsd;
		ConfigRelatedData m_crd;
		ScanExtraParameters m_sep;
		ScanDensity m_dens;
		SphericalAreas m_areas;
		
		public SphericalAreas Areas // Р·РѕРЅС‹.
		{
			set { m_areas = value; }
			get { return m_areas; }
		}
		
		public GlobalScannerData ScannerData
		{
			set { m_gsd = value; }
			get { return m_gsd; }
		}

		public ConfigRelatedData ConfigData
		{
			set { m_crd = value; }
			get { return m_crd; }
		}
		public ScanExtraParameters Extra
		{
			get { return m_sep; }
		}
		
		public SphericalScanData ()
		{
			m_gsd = new GlobalScannerData ();
			m_crd = new ConfigRelatedData ();
			m_dens = new ScanDensity ();
			m_sep = new ScanExtraParameters ();
			m_areas = new SphericalAreas();
		}

		
		/// <summary>
		/// In points/deg
		/// </summary>
		public void GetVDensLimits (out double VDmin, out double VDmax)
		{
			// Points per degree of mirror turn each second. PointsRate is in Mpts/s, so 0.208
			// gives about 577.8.
			double maxpsec = m_crd.PointsRate * 1000000 / 360;
			// The slowest mirror speed gives the densest sampling: 577.8 / 6.7 is about 86.2
			// points/deg, and 577.8 / 30 is about 19.3.
			VDmax = maxpsec / m_gsd.MinVSpeed;
			VDmin = maxpsec / m_gsd.MaxVSpeed;
		}

		/// <summary>
		/// In points/deg
		/// </summary>
		public void GetHDensLimits (double _vdens, out double HDmin, out double HDmax)
		{
			// Horizontal density depends on the chosen vertical density, so the vertical one has
			// to be settled first.
			double maxpsec = m_crd.PointsRate * 1000000 / 360 / _vdens / 360;
			HDmax = maxpsec / m_gsd.MinHSpeed;
			HDmin = maxpsec / m_gsd.MaxHSpeed;
		}
		
		/// <param name="DMin">Equal densities limits, lower part</param>
		/// <param name="DMax">Equal densities limits, upper part</param>
		public bool GetEqDensLimits (out double DMin, out double DMax)
		{
			double maxpsec = m_crd.PointsRate * 1000000 / 360;
			double eqmaxpsec = maxpsec / 360;
			// Equal densities need d between the vertical bounds, and d^2 between the horizontal
			// bounds at vdens = d, hence the square roots.
			DMin = Math.Max( maxpsec / m_gsd.MaxVSpeed, Math.Sqrt(eqmaxpsec / m_gsd.MaxHSpeed) );
			DMax = Math.Min( maxpsec / m_gsd.MinVSpeed, Math.Sqrt(eqmaxpsec / m_gsd.MinHSpeed) );
			return DMin <= DMax;
		}

		public void CorrectDens ()
		{
			double dmin, dmax;
			GetVDensLimits (out dmin, out dmax);
			// The vertical density is clamped first because the horizontal limits are computed
			// from it.
			m_dens.VDens = Math.Max (dmin, Math.Min (dmax, m_dens.VDens));
			GetHDensLimits (m_dens.VDens, out dmin, out dmax);
			m_dens.HDens = Math.Max (dmin, Math.Min (dmax, m_dens.HDens));
		}
		
		public bool CheckDens ()
		{
			double dmin, dmax;
			
			GetVDensLimits (out dmin, out dmax);
			if (m_dens.VDens < dmin || m_dens.VDens > dmax)
				return false;
			GetHDensLimits (m_dens.VDens, out dmin, out dmax);
			return m_dens.HDens >= dmin && m_dens.HDens <= dmax;
		}

		
		public void CorrectDensEq ()
		{
			double dmin, dmax;
			// When no equal density is possible, this falls back to clamping each density on its
			// own.
			if (!GetEqDensLimits (out dmin, out dmax)) {
				CorrectDens ();
				return;
			}
			// Both densities take the clamped HDens; the previous VDens is discarded.
			m_dens.HDens = m_dens.VDens = Math.Max (dmin, Math.Min (dmax, m_dens.HDens));
		}

		public void CorrectDens (bool qeq) { if (qeq) CorrectDensEq (); else CorrectDens (); }
		/// <summary>
		/// Setting either density re-clamps both, so the value read back may differ from the value
		/// written.
		/// </summary>
		public double HDens { set { m_dens.HDens = value; CorrectDens (); } get { return m_dens.HDens; } }
		public double VDens { set { m_dens.VDens = value; CorrectDens (); } get { return m_dens.VDens; } }
		public double ImgDens { set { m_dens.ImgDens = value; } get { return m_dens.ImgDens; } }
		// РњРµРґР»РµРЅРЅРѕРµ РІСЂР°С‰РµРЅРёРµ: С‡РµРј Р±РѕР»СЊС€Рµ С‚РѕС‡РµРє РЅР° РѕРґРёРЅ РѕР±РѕСЂРѕС‚, С‚РµРј РјРµРЅСЊС€Рµ РЅСѓР¶РЅРѕ С‚РѕС‡РµРє РІ СЃРµРєСѓРЅРґСѓ.
		public double HSpeed { get { return VSpeed / 360 / m_dens.HDens; } }
		// Р‘С‹СЃС‚СЂРѕРµ РІС‹С…РѕРґРѕР»РµРЅРёРµ: С‡РµРј Р±РѕР»СЊС€Рµ С‚РѕС‡РµРє РЅР° РѕРґРёРЅ РѕР±РѕСЂРѕС‚, С‚РµРј Р±РѕР»СЊС€Рµ РЅСѓР¶РЅРѕ С‚РѕС‡РµРє РІ СЃРµРєСѓРЅРґСѓ.
		public double VSpeed { get { return m_crd.PointsRate * 1000000 / 360 / m_dens.VDens; } }

		public double RawStreamSizePerDeg { get { return m_dens.HDens * m_dens.VDens * 360 * m_crd.BytesPerPoint; } }

		public double CprFileSize { get { return RawStreamSizePerDeg * TotalArea / 360 * m_crd.CompressCf * m_crd.NPass; }}

		public double TotalPanSegments { get { return m_areas.GetTotalPanAngle (); } }

		public double TotalArea { get { return m_areas.GetTotalArea (m_sep.DMirrMargin, m_sep.MarkerHalfAngle); } }

		public System.Collections.Generic.List<double[]> PanSegments { get {
			double ang_spd = HSpeed * 360; // [Degrees/Second]
			// Margin and gap are given in degrees of time, scaled by the pan speed, before the
			// segments are merged.
			return m_areas.GetPanSegments (ang_spd * m_sep.DPanMargin, ang_spd * m_sep.DPanMinGap);
		}}

		public double FOVSector
		{
			get {	double a0, a1;
				m_areas.GetPanRange (out a0, out a1);
				return a1 - a0; }
			}

		public double Time
		{
			// Scan time plus a fixed overhead for each merged segment and each pass, all
			// multiplied by the number of passes.
			get { return ( TotalPanSegments / 360 / HSpeed
				+ PanSegments.Count * m_sep.TimePerSegment
				+ m_sep.TimePerPass ) * m_crd.NPass; }
		}

		/// <param name="qmarg"> try real DPanMargin (else 0) and HSpeed</param>
		/// <param name="p0">Range lower point, inclusive</param>
		/// <param name="p1">Range upper point, inclusive</param>
		/// <returns>Mirror sides mask</returns>
		public int GetPictureBounds (bool qmarg, out double p0, out double p1, out double m0, out double m1)
		{
			// The margin is capped at 1 degree.
			double m = qmarg ? Math.Min (1, HSpeed * 360 * m_sep.DPanMargin) : 0;
			m_areas.GetPanRange(out p0, out p1);
			p0 -= m;
			p1 += m;
			return m_areas.GetMirrorRange (out m0, out m1);
		}

		public long DataLength { get { return (long)(TotalPanSegments * RawStreamSizePerDeg); } }

		/// <summary>
		/// Takes into account speed and sample rate of input cards
		/// </summary>
		public double BytesPerSec { get { return m_crd.BytesPerPoint * m_crd.PointsRate; } }

		/// <summary>
		/// Points per mirror turn
		/// </summary>
		public int VPoints { get { return (int)(360 * VDens); } }
		/// <summary>
		/// Number of coils
		/// </summary>
		public int NCoil { get { return (int) (TotalPanSegments * HDens); } }
		/// <summary>
		/// Total points per scan session
		/// </summary>
		public long NPoints { get { return (long)(TotalArea * HDens * VDens); } }
		
		public int NPass { get { return m_crd.NPass; } }
	}
	
	public class MarkerAA
	{
		/// <summary>
		/// Name
		/// </summary>
		public string Name;
		/// <summary>
		/// Type of marker
		/// </summary>
		public MarkerType Type;
		/// <summary>
		/// Original mrk file cartesian coordinates
		/// </summary>
		public VD3 Point3D;
		/// <summary>
		/// Color of marker
		/// </summary>
		public int IColor;
	
		/// <summary>
		/// Norm
		/// </summary>
		public VD3 Norm;
		/// <summary>
		/// Epicenter descriptor p1
		/// </summary>
		public double p1;
		/// <summary>
		/// Epicenter descriptor p2
		/// </summary>
		public double p2;
		/// <summary>
		/// Epicenter descriptor p3
		/// </summary>
		public double p3;
		/// <summary>
		/// Epicenter descriptor p4
		/// </summary>
		public double p4;
		/// <summary>
		/// Average amplitude
		/// </summary>
		public double AvgAmp;
		/// <summary>
		/// Epicenter normal angle in degrees between normal of the _mrk file and the measured normal at the epicenter
		/// </summary>
		public double NormAngle;
		/// <summary>
		/// Azimuth angle.
		/// </summary>
		public double NormH;
		/// <summary>
		/// Zenith angle.
		/// </summary>
		public double NormV;
		public VD3 PointSph;
		public int px, py; // Center Pixel Position, when appropriate
		public double qual; // 0 - 1

		public string ShortName ()
		{
			// With no '$', LastIndexOf returns -1, so the whole name is returned. A null Name
			// throws.
			return Name.Substring (Name.LastIndexOf ('$') + 1);
		}

		public MarkerAA () {}
		
		public MarkerAA (MarkerAA _m) { _m.CopyTo (this); }
		public MarkerAA (MarkerAA _m, string _name) { _m.CopyTo (this); Name = _name; }
		public MarkerAA (string s, double x, double y, double z, MarkerType type)
		{
			Name = s; Point3D = new VD3 (x, y, z); Type = type;
			IColor = unchecked((int) 0xFFFF0000);
			PointSph = new VD3();
			Norm = new VD3();
			p1 = p2 = p3 = p4 = 0; // is not specified
			qual = 0; px = py = -1;
		}

		public MarkerAA (string s, double x, double y, double z, MarkerType type, int c)
		{
			Name = s; Point3D = new VD3 (x, y, z); Type = type;
			IColor = c;
			PointSph = new VD3();
			Norm = new VD3();
			p1 = p2 = p3 = p4 = 0; // is not specified
			qual = 0; px = py = -1;
		}
		public void CopyTo (MarkerAA _dst)
		{
			_dst.Name = Name;
			// VD3 values are copied as they are; whether this shares state depends on whether VD3
			// is a struct.
			_dst.Type = Type; _dst.Point3D = Point3D;
			_dst.IColor = IColor;
			_dst.Norm = Norm;
			_dst.p1 = p1; _dst.p2 = p2; _dst.p3 = p3; _dst.p4 = p4;
			_dst.AvgAmp = AvgAmp;
			_dst.NormAngle = NormAngle;
			_dst.NormH = NormH; _dst.NormV = NormV;
			_dst.PointSph = PointSph;
			_dst.qual = qual; _dst.px = px; _dst.py = py;
		}
		public override string ToString ()
		{
			return string.Format ("{0} {1} {5} {2:F0} {3:F0} {4:F0} {6} {7} {8} {9} {10} {11} {12}", 
					Name, Type.ToString(), Point3D.X, Point3D.Y, Point3D.Z, IColor,
					InvDouble.toString (Norm.X, "F6"), InvDouble.toString (Norm.Y, "F6"), InvDouble.toString (Norm.Z, "F6"),
					InvDouble.toString (p1, "F6"), InvDouble.toString (p2, "F6"), InvDouble.toString (p3, "F6"), InvDouble.toString (p4, "F6") );
		}

		public void TransformCoordinate (Matr m)
		{
			Point3D = m.Apply (ref Point3D);
		}

		/// <summary>
		/// conversion SMB to MMS if dir is true
		///  else MMS to smb
		/// </summary>
		public void Convert(double scale, double[,] matr, bool dir)
        {
			double m_x, m_y, m_z, dtx, dty;

			if (dir) // smb to mms
            {
				m_x = Point3D.X; m_y = Point3D.Y; m_z = Point3D.Z;
				if (matr != null)
				{
					// Row-vector convention: row 3 of matr holds the translation, applied after
					// the 3x3 part.
					dtx = m_x * matr[0, 0] + m_y * matr[1, 0] + m_z * matr[2, 0] + matr[3, 0];
					dty = m_x * matr[0, 1] + m_y * matr[1, 1] + m_z * matr[2, 1] + matr[3, 1];
					m_z = m_x * matr[0, 2] + m_y * matr[1, 2] + m_z * matr[2, 2] + matr[3, 2];
					m_x = dtx; m_y = dty;
				}
				Point3D.X = m_x / scale;	Point3D.Y = m_y / scale;	Point3D.Z = m_z / scale;
            }
			else // mms to smb
			{
				m_x = Point3D.X * scale; m_y = Point3D.Y * scale; m_z = Point3D.Z * scale;
				if(matr != null)
                {
					// The reverse direction removes the translation first, then multiplies by the
					// transposed 3x3. This inverts the forward step only when the 3x3 part is
					// orthonormal.
					m_x -= matr[3, 0]; m_y -= matr[3, 1]; m_z -= matr[3, 2];
					dtx = m_x * matr[0, 0] + m_y * matr[0, 1] + m_z * matr[0, 2];
					dty = m_x * matr[1, 0] + m_y * matr[1, 1] + m_z * matr[1, 2];
					m_z = m_x * matr[2, 0] + m_y * matr[2, 1] + m_z * matr[2, 2];
					m_x = dtx; m_y = dty;
				}
				Point3D.X = m_x; Point3D.Y = m_y; Point3D.Z = m_z;
			}
        }

		/// <summary>
		/// Calculates distance between 2 markers
		/// </summary>
		/// <param name="mrk">The second marker to calculate distance</param>
		public double Dist3D (MarkerAA mrk)
		{
			return Point3D.Dist (ref mrk.Point3D);
		}

        public static string ReadConfig(string fmrk)
        {
			string ss = null;

			StreamReader listm = new StreamReader(fmrk);

			while (true)
			{
				string s = listm.ReadLine();
				if (s == null)
					break;

				// If several lines start with "#config ", the last one wins. Returns null if there
				// are none.
				if (s.StartsWith("#config "))
				{
					ss = s.Substring(8);
				}
			}
			listm.Close();
			return ss;
		}

		/// <summary>
		/// Transforms coordinate list to markers with names
		/// </summary>
		/// <param name="_arr">List</param>
		public static List<MarkerAA> FromVD3List (List<VD3> _arr)
		{
			int n = 0;
			// Names run $0, $1, … in list order; the counter is captured and advanced once per
			// element.
			return _arr.ConvertAll( x => new MarkerAA("$" + (n++), x.X, x.Y, x.Z, MarkerType.Rectangular) );
		}
		
		public static List<VD3> ToVD3List (List<MarkerAA> _arr)
		{
			return _arr.ConvertAll( x => x.Point3D );
		}
	}
	
	public class MarkerDrawing
	{
		public RSPadCS RSP;
		public int[,] Draw;
		public int NDrawSegs { get { return Draw != null ? Draw.GetLength (0) : 0; } }
	}
	
	public class LibMarkersOptions
	{
		private double m_SSize = 1,
					m_RayFocus = 10, m_SPRMin = 15,  m_SPRMax = 250,
					m_SPCapAngle = 15;
		
		[Category("Common parameters")]
		[Description("Area size for marker search, deg")]
		public double SSize
		{
			get { return m_SSize; }
			set { m_SSize = value;	}
		}

		private double m_RaySize;
		[Browsable(false)]
		[Category("Common parameters")]
		[Description("Laser Beam Size, arc min")]
		public double RaySize
		{
			get { return m_RaySize; }
			set { m_RaySize = value; }
		}

		[Category("Common parameters")]
		[Description("Laser Focal Point, m")]
		[Browsable(false)]
		public double RayFocus
		{
			get { return m_RayFocus; }
			set { m_RayFocus = value; }
		}

		private double m_SPRad;
		[Description("Exact Sphere Radius (0 if unknown), mm")]
		[Category("Sphere parameters")]
		public double SPRad
		{
			get { return m_SPRad; }
			set { m_SPRad = value; }
		}


		[Category("Common parameters")]
		[Description("Minimal radius, mm")]
		public double RMin
		{
			get { return m_SPRMin; }
			set { m_SPRMin = value; }
		}
		[Category("Common parameters")]
		[Description("Maximal radius, mm")]
		public double RMax
		{
			get { return m_SPRMax; }
			set { m_SPRMax = value; }
		}
		[Description("\"Nose\" cap half angle, deg")]
		[Category("Sphere parameters")]
		public double SPCapAngle
		{
			get { return m_SPCapAngle; }
			set { m_SPCapAngle = value; }
		}

		private bool m_SPUseCenter;
		[Category("Sphere parameters")]
		[Description("Use Center of Area for detection")]
		public bool SPUseCenter
		{
			get { return m_SPUseCenter; }
			set { m_SPUseCenter = value; }
		}

	}
}
