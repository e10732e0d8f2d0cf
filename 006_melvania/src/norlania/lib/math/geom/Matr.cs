using System;
using System.IO;

namespace norlania.lib.math.geom
{
	/// <summary>
	/// A 4x4 transform for row vectors: p' = [x y z 1] * M, the translation in row 3 (the
	/// layout of the transform in PTX headers and .tra files). A * B applies A first.
	/// </summary>
	public class Matr
	{
		private readonly double[,] m = new double[4, 4];

		/// <summary>The identity.</summary>
		public Matr() { for (int i = 0; i < 4; i++) m[i, i] = 1; }

		/// <summary>From a 4x4 array (a 3x4 or 3x3 one leaves the rest as in the identity; null gives the identity, as PtbExporter.Export hands it).</summary>
		public Matr(double[,] a) : this()
		{
			if (a == null) return;
			for (int i = 0; i < a.GetLength(0); i++)
				for (int j = 0; j < a.GetLength(1); j++)
					m[i, j] = a[i, j];
		}

		public Matr(Matr a) : this(a.m) { }

		public static Matr Identity { get { return new Matr(); } }

		public static Matr Translation(double x, double y, double z)
		{
			Matr r = new Matr();
			r.m[3, 0] = x; r.m[3, 1] = y; r.m[3, 2] = z;
			return r;
		}

		public double[,] ToDouble() { return (double[,])m.Clone(); }

		public static Matr operator *(Matr a, Matr b)
		{
			Matr r = new Matr();
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++)
				{
					double s = 0;
					for (int k = 0; k < 4; k++) s += a.m[i, k] * b.m[k, j];
					r.m[i, j] = s;
				}
			return r;
		}

		public VD3 Apply(ref VD3 p)
		{
			return new VD3(p.X * m[0, 0] + p.Y * m[1, 0] + p.Z * m[2, 0] + m[3, 0],
			               p.X * m[0, 1] + p.Y * m[1, 1] + p.Z * m[2, 1] + m[3, 1],
			               p.X * m[0, 2] + p.Y * m[1, 2] + p.Z * m[2, 2] + m[3, 2]);
		}

		/// <summary>Rotation and scale only, no translation: for directions and normals.</summary>
		public VD3 ApplyToVector(ref VD3 p)
		{
			return new VD3(p.X * m[0, 0] + p.Y * m[1, 0] + p.Z * m[2, 0],
			               p.X * m[0, 1] + p.Y * m[1, 1] + p.Z * m[2, 1],
			               p.X * m[0, 2] + p.Y * m[1, 2] + p.Z * m[2, 2]);
		}

		public VD3 ApplyInv(ref VD3 p) { return Inverse().Apply(ref p); }

		/// <summary>Gauss-Jordan with partial pivoting; a singular matrix throws.</summary>
		public Matr Inverse()
		{
			double[,] a = ToDouble();
			Matr r = new Matr();
			for (int c = 0; c < 4; c++)
			{
				int p = c;
				for (int i = c + 1; i < 4; i++)
					if (Math.Abs(a[i, c]) > Math.Abs(a[p, c])) p = i;
				if (a[p, c] == 0) throw new ArithmeticException("Singular matrix");
				for (int j = 0; j < 4; j++)
				{
					double t = a[c, j]; a[c, j] = a[p, j]; a[p, j] = t;
					t = r.m[c, j]; r.m[c, j] = r.m[p, j]; r.m[p, j] = t;
				}
				double d = a[c, c];
				for (int j = 0; j < 4; j++) { a[c, j] /= d; r.m[c, j] /= d; }
				for (int i = 0; i < 4; i++)
				{
					if (i == c || a[i, c] == 0) continue;
					double f = a[i, c];
					for (int j = 0; j < 4; j++) { a[i, j] -= f * a[c, j]; r.m[i, j] -= f * r.m[c, j]; }
				}
			}
			return r;
		}

		public bool IsIdentity() { return Equals(Identity); }

		public override bool Equals(object o)
		{
			Matr b = o as Matr;
			if (b == null) return false;
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++)
					if (m[i, j] != b.m[i, j]) return false;
			return true;
		}

		public override int GetHashCode() { return m[3, 0].GetHashCode() ^ m[3, 1].GetHashCode() ^ m[3, 2].GetHashCode(); }

		/// <summary>
		/// Writes the four rows, one a line, values separated by blanks. mode 1 is this text
		/// form, the only one there is.
		/// </summary>
		public void Save(TextWriter tw, int mode)
		{
			for (int i = 0; i < 4; i++)
				tw.WriteLine("{0} {1} {2} {3}", InvDouble.toString(m[i, 0], "R"), InvDouble.toString(m[i, 1], "R"),
				             InvDouble.toString(m[i, 2], "R"), InvDouble.toString(m[i, 3], "R"));
		}

		/// <summary>Reads what Save wrote.</summary>
		public static Matr LoadMatr(string fname)
		{
			double[,] a = new double[4, 4];
			string[] lines = File.ReadAllLines(fname);
			for (int i = 0; i < 4; i++)
			{
				string[] ss = lines[i].Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				for (int j = 0; j < 4; j++) a[i, j] = InvDouble.Parse(ss[j]);
			}
			return new Matr(a);
		}
	}
}
