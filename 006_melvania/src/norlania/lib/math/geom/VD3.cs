using System;

namespace norlania.lib.math.geom
{
	/// <summary>
	/// A point or vector in 3-D. The N* methods change the vector in place.
	/// Spherical form (ToSpherical/FromSpherical): X azimuth atan2(y, x) in radians, Y elevation
	/// above the XY plane in radians, Z distance.
	/// </summary>
	public struct VD3
	{
		public double X, Y, Z;

		public VD3(double x, double y, double z) { X = x; Y = y; Z = z; }

		public static VD3 Zero { get { return new VD3(0, 0, 0); } }
		public static VD3 MinValue { get { return new VD3(double.MinValue, double.MinValue, double.MinValue); } }
		public static VD3 MaxValue { get { return new VD3(double.MaxValue, double.MaxValue, double.MaxValue); } }

		/// <summary>Length of the vector.</summary>
		public double Dist() { return Math.Sqrt(Dist2()); }
		public double Dist(ref VD3 p) { return Math.Sqrt(Dist2(p)); }
		/// <summary>Squared length of the vector.</summary>
		public double Dist2() { return X * X + Y * Y + Z * Z; }
		public double Dist2(VD3 p) { return MyMath.sqr(X - p.X) + MyMath.sqr(Y - p.Y) + MyMath.sqr(Z - p.Z); }

		public void NAdd(ref VD3 p) { X += p.X; Y += p.Y; Z += p.Z; }
		public void NMul(double k) { X *= k; Y *= k; Z *= k; }
		public void NDiv(double k) { X /= k; Y /= k; Z /= k; }
		/// <summary>Scales to unit length; a zero vector stays zero.</summary>
		public void Norm() { double d = Dist(); if (d != 0) NDiv(d); }
		public void SetMin(ref VD3 p) { X = Math.Min(X, p.X); Y = Math.Min(Y, p.Y); Z = Math.Min(Z, p.Z); }
		public void SetMax(ref VD3 p) { X = Math.Max(X, p.X); Y = Math.Max(Y, p.Y); Z = Math.Max(Z, p.Z); }

		/// <summary>Angle between the two vectors, radians.</summary>
		public double Angle(ref VD3 p)
		{
			double d = Dist() * p.Dist();
			return d == 0 ? 0 : Math.Acos(Math.Max(-1, Math.Min(1, (X * p.X + Y * p.Y + Z * p.Z) / d)));
		}

		public VD3 ToSpherical()
		{
			double r, az, el;
			MyMath.ToSphere(X, Y, Z, out r, out az, out el);
			return new VD3(az, el, r);
		}

		public VD3 FromSpherical()
		{
			double c = Math.Cos(Y);
			return new VD3(Z * c * Math.Sin(X), Z * c * Math.Cos(X), Z * Math.Sin(Y));
		}

		public static VD3 operator +(VD3 a, VD3 b) { return new VD3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
		public static VD3 operator -(VD3 a, VD3 b) { return new VD3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
		public static VD3 operator *(VD3 a, double k) { return new VD3(a.X * k, a.Y * k, a.Z * k); }

		public override string ToString() { return string.Format("({0}, {1}, {2})", X, Y, Z); }
	}
}
