using System;

namespace melvania.DxExport
{
	/// <summary>
	/// A point of a cloud or a mesh vertex: three float coordinates, laid out plainly so that
	/// MemFPT can hold it.
	/// </summary>
	public struct FPoint
	{
		public float X, Y, Z;

		public FPoint(double x, double y, double z)
		{	X = (float)x; Y = (float)y; Z = (float)z;
		}

		public void NMul(float k)
		{	X *= k; Y *= k; Z *= k;
		}
	}

	/// <summary>
	/// A point with an attribute A. Without colour A holds the intensity in its upper 16 bits; with
	/// colour the top bit is set and the lower 24 bits hold 0xRRGGBB.
	/// </summary>
	public struct FPointA
	{
		public FPoint Point;
		public int A;

		public FPointA(double x, double y, double z, int a)
		{	Point = new FPoint(x, y, z);
			A = a;
		}

		public float X { get { return Point.X; } set { Point.X = value; } }
		public float Y { get { return Point.Y; } set { Point.Y = value; } }
		public float Z { get { return Point.Z; } set { Point.Z = value; } }

		public bool HasRGB { get { return A < 0; } }
		public int RGB { get { return A & 0xFFFFFF; } }
		public byte R { get { return (byte)(A >> 16); } }
		public byte G { get { return (byte)(A >> 8); } }
		public byte B { get { return (byte)A; } }

		public void SetRGB(byte r, byte g, byte b)
		{	A = Int32.MinValue | (r << 16) | (g << 8) | b;
		}
	}
}
