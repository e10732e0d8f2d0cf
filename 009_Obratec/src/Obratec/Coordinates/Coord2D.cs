/*
 * Represents a mutable 2D point whose arithmetic operators return new Coord2D values and leave
 * both operands untouched. Equality compares X and Y exactly against any ICoord2D, and == and !=
 * both go through Object.Equals.
 */
using System;

namespace Obratec.Coordinates
{
	/// <summary>
	/// A 2D point or vector; equal when its coordinates are.
	/// </summary>
	[Serializable]
	public class Coord2D : ICoord2D
	{
		private double _x;
		private double _y;

		public Coord2D()
		{
		}

		public Coord2D(double x, double y)
		{
			_x = x;
			_y = y;
		}

		public Coord2D(ICoord2D coord) : this(coord.X, coord.Y)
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

		/// <summary>
		/// Adds componentwise, so (1, 2) + (3, 4) gives (4, 6); the right operand may be any
		/// ICoord2D.
		/// </summary>
		public static Coord2D operator +(Coord2D a, ICoord2D b)
		{
			return new Coord2D(a.X + b.X, a.Y + b.Y);
		}

		public static Coord2D operator -(Coord2D a, ICoord2D b)
		{
			return new Coord2D(a.X - b.X, a.Y - b.Y);
		}

		public static Coord2D operator *(Coord2D a, double factor)
		{
			return new Coord2D(a.X * factor, a.Y * factor);
		}

		/// <summary>
		/// Object.Equals treats two nulls as equal and a null as unequal to any point before Equals
		/// is reached.
		/// </summary>
		public static bool operator ==(Coord2D a, Coord2D b)
		{
			return Object.Equals(a, b);
		}

		public static bool operator !=(Coord2D a, Coord2D b)
		{
			return !Object.Equals(a, b);
		}

		public override bool Equals(object obj)
		{
			ICoord2D other = obj as ICoord2D;
			return other != null && other.X == _x && other.Y == _y;
		}

		public override int GetHashCode()
		{
			return _x.GetHashCode() ^ (_y.GetHashCode() << 1);
		}

		public override string ToString()
		{
			return String.Format("({0}, {1})", _x, _y);
		}
	}
}
