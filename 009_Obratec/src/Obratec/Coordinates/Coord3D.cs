/*
 * Represents a mutable 3D point or vector; the operators build new Coord3D values, but Normalize
 * rescales this one in place. Equality works as in Coord2D, comparing X, Y and Z exactly against
 * any ICoord3D.
 */
using System;

namespace Obratec.Coordinates
{
	/// <summary>
	/// A 3D point or vector; equal when its coordinates are. * of two vectors is the dot product,
	/// ^ the cross product.
	/// </summary>
	[Serializable]
	public class Coord3D : ICoord3D
	{
		private double _x;
		private double _y;
		private double _z;

		public Coord3D()
		{
		}

		public Coord3D(double x, double y, double z)
		{
			_x = x;
			_y = y;
			_z = z;
		}

		public Coord3D(ICoord3D coord) : this(coord.X, coord.Y, coord.Z)
		{
		}

		public double X
		{
			get { return _x; }
			set { _x = value; }
		}

		public double Y
		{
			get { return _y; }
			set { _y = value; }
		}

		public double Z
		{
			get { return _z; }
			set { _z = value; }
		}

		/// <summary>
		/// Scales the vector to length 1; a zero vector stays as it is.
		/// </summary>
		public void Normalize()
		{
			// (3, 0, 4) has length 5 and becomes (0.6, 0, 0.8); a length of zero or NaN fails the
			// test below, and the vector is left alone.
			double length = Math.Sqrt(_x * _x + _y * _y + _z * _z);
			if (length > 0)
			{
				_x /= length;
				_y /= length;
				_z /= length;
			}
		}

		public static Coord3D operator +(Coord3D a, ICoord3D b)
		{
			return new Coord3D(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		}

		public static Coord3D operator -(Coord3D a, ICoord3D b)
		{
			return new Coord3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		}

		public static Coord3D operator *(Coord3D a, double factor)
		{
			return new Coord3D(a.X * factor, a.Y * factor, a.Z * factor);
		}

		/// <summary>
		/// The right operand's type picks the overload: a double scales the vector, and an ICoord3D
		/// gives the dot product, so (1, 2, 3) * (4, 5, 6) = 32.
		/// </summary>
		public static double operator *(Coord3D a, ICoord3D b)
		{
			return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
		}

		/// <summary>
		/// (1, 0, 0) ^ (0, 1, 0) gives (0, 0, 1); C# binds ^ looser than + and -, so a ^ b + c
		/// means a ^ (b + c).
		/// </summary>
		public static Coord3D operator ^(Coord3D a, ICoord3D b)
		{
			return new Coord3D(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
		}

		public static bool operator ==(Coord3D a, Coord3D b)
		{
			return Object.Equals(a, b);
		}

		public static bool operator !=(Coord3D a, Coord3D b)
		{
			return !Object.Equals(a, b);
		}

		public override bool Equals(object obj)
		{
			ICoord3D other = obj as ICoord3D;
			return other != null && other.X == _x && other.Y == _y && other.Z == _z;
		}

		public override int GetHashCode()
		{
			return _x.GetHashCode() ^ (_y.GetHashCode() << 1) ^ (_z.GetHashCode() << 2);
		}

		public override string ToString()
		{
			return String.Format("({0}, {1}, {2})", _x, _y, _z);
		}
	}
}
