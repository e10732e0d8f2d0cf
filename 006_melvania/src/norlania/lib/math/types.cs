using System;

namespace norlania.lib.math
{
	public struct SphericalResolution
	{
		private double m_res;

		public SphericalResolution (double v) { m_res = v; }
		/// <summary>
		/// PPD is points per degree. Example: 100 points/deg gives 2^32 / 360 / 100, about 119304.6
		/// units per point.
		/// </summary>
		public static SphericalResolution FromPPD (double _ppd) { return new SphericalResolution (Const.UNITS_PER_DEGREE / _ppd); }
		/// <summary>
		/// Multiplies resolution arg by cf
		/// </summary>
		public static SphericalResolution operator *(SphericalResolution arg, double cf) { return new SphericalResolution (arg.m_res * cf); }
		/// <summary>
		/// Setting PPD to 0 stores a resolution of 0, and reading it then gives infinity.
		/// </summary>
		public double PPD { set { m_res = value == 0 ? 0 : Const.UNITS_PER_DEGREE / value; } get { return Const.UNITS_PER_DEGREE / m_res; } } //pointsPerDeg

		public double UnitsPerPoint { set { m_res = value; } get { return m_res; } }

		public double RadiansPerPoint { set { m_res = value * Const.UNITS_PER_RADIAN; } get { return m_res / Const.UNITS_PER_RADIAN; } }
	}

	/// <summary>
	/// A non-standard 32 bit angular type.
	/// </summary>
	public struct SphericalAngle
	{
		private double m_val;

		/// <summary>
		/// Declare variable of type of Spherical angle with double precision
		/// </summary>
		/// <param name="v">Angle value in units</param>
		public SphericalAngle (double v) { m_val = v; }
		public static SphericalAngle FromDeg (double v) { return new SphericalAngle (v * Const.UNITS_PER_DEGREE); }
		public static SphericalAngle FromRadians (double v) { return new SphericalAngle (v * Const.UNITS_PER_RADIAN); }

		public double Deg { set { m_val = value * (Const.UNITS_PER_DEGREE); } get { return m_val / (Const.UNITS_PER_DEGREE); } }

		/// <summary>
		/// Angle in units,
		/// get or set angle in units as integer, rounded
		/// </summary>
		public int IUnits
		{
			set { m_val = value; }
			// Rounding of large values depends on MyMath.IRound; any value outside the int range
			// cannot be held.
			get { return MyMath.IRound (m_val); }
		}

		/// <summary>
		/// Angle in units
		/// get or set angle in units as double
		/// </summary>
		public double Units { set { m_val = value; } get { return m_val; } }

		/// <summary>
		/// As radians.
		/// </summary>
		public double Radians { set { m_val = value * (Const.UNITS_PER_RADIAN); } get { return m_val / Const.UNITS_PER_RADIAN; } }

		/// <summary>
		/// As fraction of a full circle
		/// </summary>
		public double FOV { set { m_val = value * (Const.UNITS_PER_CIRCLE); } get { return m_val / (Const.UNITS_PER_CIRCLE); } }

		/// <summary><para>
		/// Addition operator for SphericalAngle objects. Since this is a struct, '+=' works on it, too.
		/// Adds 2 angles.
		/// </para></summary>
		public static SphericalAngle operator +(SphericalAngle arg1, SphericalAngle arg2) { return new SphericalAngle() { m_val = arg1.m_val + arg2.m_val }; }

		/// <summary><para>
		/// Subtraction operator for SphericalAngle objects. Since this is a struct, '-=' works on it, too.
		/// Subtract arg2 from arg1.
		/// </para></summary>
		public static SphericalAngle operator -(SphericalAngle arg1, SphericalAngle arg2) { return new SphericalAngle() { m_val = arg1.m_val - arg2.m_val }; }

		/// <summary>
		/// Converts degrees to radians.
		/// </summary>
		/// <param name="p">Angle in degrees</param>
		/// <returns>Angle in radians</returns>
		public static double DegToRadians (double p)
		{
			return p * System.Math.PI / 180.0;
		}

		public static double RadiansToDeg (double p)
		{
			return p * 180.0 / System.Math.PI;
		}

		public static int DegToUnits (double p)
		{
			return MyMath.IRound (p * (Const.UNITS_PER_DEGREE));
		}

		public static double UnitsToDeg ( int p)
		{
			return p / (Const.UNITS_PER_DEGREE);
		}

		public static double UnitsToDouble01 (int _ang)
		{
			// The cast to uint treats negative angles as their wrapped equivalent in [0, 1). For
			// example, -2^30 gives 0.75.
			return (uint)(_ang & Const.ANGULAR_MASK) / Const.UNITS_PER_CIRCLE;
		}
	}
}
