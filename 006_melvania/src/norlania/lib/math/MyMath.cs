using System;

namespace norlania.lib.math
{
	/// <summary>
	/// Small numeric helpers. Angles in "units" (the 32-bit form) take 2^32 per circle
	/// (Const.UNITS_PER_CIRCLE).
	/// </summary>
	public sealed class MyMath
	{
		public const double M_2PI = 2.0 * Math.PI;
		/// <summary>Arc seconds per radian.</summary>
		public const double RAD2ARC = 180.0 * 3600.0 / Math.PI;

		private MyMath() { }

		public static double sqr(double x) { return x * x; }
		public static double pyth(double a, double b) { return Math.Sqrt(a * a + b * b); }
		public static double pyth(double a, double b, double c) { return Math.Sqrt(a * a + b * b + c * c); }
		public static int IAbs(int x) { return x < 0 ? -x : x; }

		/// <summary>Nearest integer, halves up.</summary>
		public static int Round(double x) { return (int)Math.Floor(x + 0.5); }

		/// <summary>
		/// Nearest integer, halves up, taken modulo 2^32: an angle in units past the int range
		/// wraps to its 32-bit form, e.g. 3e9 gives 3e9 - 2^32.
		/// </summary>
		public static int IRound(double x) { return unchecked((int)(long)Math.Floor(x + 0.5)); }

		/// <summary>v brought into [0, period).</summary>
		public static double Fraction(double v, double period) { return v - Math.Floor(v / period) * period; }
		/// <summary>v brought into [from, from + period).</summary>
		public static double Fraction(double v, double period, double from) { return from + Fraction(v - from, period); }
		/// <summary>v brought into [-period/2, period/2).</summary>
		public static double RFraction(double v, double period) { return Fraction(v + period / 2, period) - period / 2; }
		/// <summary>v brought into [center - period/2, center + period/2).</summary>
		public static double RFraction(double v, double center, double period) { return center + RFraction(v - center, period); }

		public static double Sin32(double units) { return Math.Sin(units * (M_2PI / Const.UNITS_PER_CIRCLE)); }
		public static double Cos32(double units) { return Math.Cos(units * (M_2PI / Const.UNITS_PER_CIRCLE)); }

		/// <summary>Phase of (x, y) as a fraction of a circle, in [-0.5, 0.5].</summary>
		public static double GetPhase(double y, double x) { return Math.Atan2(y, x) / M_2PI; }

		/// <summary>
		/// Cartesian to spherical: r the distance, az the azimuth atan2(x, y) in (-pi, pi], from
		/// the Y axis towards X as the spherical deflector turns its pan (SphericalRayDeflector.BackCalc
		/// takes it as the pan), el the elevation above the XY plane in [-pi/2, pi/2].
		/// </summary>
		public static void ToSphere(double x, double y, double z, out double r, out double az, out double el)
		{
			r = pyth(x, y, z);
			az = Math.Atan2(x, y);
			el = Math.Atan2(z, pyth(x, y));
		}

		/// <summary>Mean of count values from start; sigma their standard deviation.</summary>
		public static double GetAverageAndSigma(double[] arr, int start, int count, out double sigma)
		{
			double s = 0, s2 = 0;
			for (int i = start; i < start + count; i++) { s += arr[i]; s2 += arr[i] * arr[i]; }
			double avg = s / count;
			sigma = Math.Sqrt(Math.Max(0, s2 / count - avg * avg));
			return avg;
		}

		/// <summary>
		/// The 15-bit logarithmic amplitude: log2(v) with 10 fraction bits, read from the exponent
		/// and the top mantissa bits of the double (1.0 gives 0, 2.0 gives 1024, 0.25 gives -2048).
		/// </summary>
		public static unsafe int FPack15bitX(double v)
		{
			long b = *(long*)&v;
			return (int)(b >> 42) - (1023 << 10);
		}

		/// <summary>
		/// The inverse of FPack15bitX: 2^(p/1024), linear between powers of two. PTB version 4 holds
		/// FPack15bitX of the intensity in its upper 16 bits, which pts2pld.PointsFrag turns into the
		/// code PointsFragI writes (+ 0x400).
		/// </summary>
		public static double FUnpack15bit(int p)
		{
			return (1024 + (p & 0x3FF)) * Math.Pow(2, (p >> 10) - 10);
		}
	}

	/// <summary>
	/// Doubles written and read with the invariant culture, so files are the same on any machine.
	/// </summary>
	public sealed class InvDouble
	{
		private InvDouble() { }

		public static string toString(double v) { return v.ToString(System.Globalization.CultureInfo.InvariantCulture); }
		public static string toString(double v, string fmt) { return v.ToString(fmt, System.Globalization.CultureInfo.InvariantCulture); }
		public static double Parse(string s) { return double.Parse(s, System.Globalization.CultureInfo.InvariantCulture); }
	}

	/// <summary>
	/// Arcs of 32-bit angles: [from, to] runs upward from from and may wrap through 2^32.
	/// </summary>
	public sealed class AngleMath
	{
		private AngleMath() { }

		public static bool AngleInside(int a, int from, int to) { return unchecked((uint)(a - from) <= (uint)(to - from)); }

		public static bool Intersects(int a0, int a1, int b0, int b1) { return AngleInside(a0, b0, b1) || AngleInside(b0, a0, a1); }

		/// <summary>Clips [x0, x1] to [p0, p1]; false when they do not overlap.</summary>
		public static bool Intersection(ref int x0, ref int x1, int p0, int p1)
		{
			if (!Intersects(x0, x1, p0, p1)) return false;
			if (!AngleInside(x0, p0, p1)) x0 = p0;
			if (!AngleInside(x1, p0, p1)) x1 = p1;
			return true;
		}

		/// <summary>Widens [a0, a1] to the shorter arc that also holds [b0, b1].</summary>
		public static void Union(ref int a0, ref int a1, int b0, int b1)
		{
			uint la = unchecked(Math.Max((uint)(a1 - a0), (uint)(b1 - a0)));
			uint lb = unchecked(Math.Max((uint)(a1 - b0), (uint)(b1 - b0)));
			bool va = unchecked((uint)(b0 - a0) <= (uint)(b1 - a0));
			bool vb = unchecked((uint)(a0 - b0) <= (uint)(a1 - b0));
			if (va && (!vb || la <= lb)) a1 = unchecked(a0 + (int)la);
			else { a0 = b0; a1 = unchecked(b0 + (int)lb); }
		}
	}

	/// <summary>
	/// An area in degrees: Left..Right horizontally (pan), VStart..VEnd vertically (mirror;
	/// back-side areas hold them negated, so Bottom and Top are the start and the end).
	/// </summary>
	public class DegRectangle
	{
		public double Left, Right, VStart, VEnd;

		public DegRectangle(double left, double right, double vstart, double vend)
		{ Left = left; Right = right; VStart = vstart; VEnd = vend; }

		public double Bottom { get { return VStart; } }
		public double Top { get { return VEnd; } }
	}
}
