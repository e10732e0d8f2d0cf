using System;

namespace norlania.lib.math
{
	/// <summary>
	/// A 2-D array (NX by NY, x fastest) on managed memory, or a 1-D one (NY = 1). MemI, MemS,
	/// MemF hold int, short, float; MemX&lt;T&gt; holds structures.
	/// </summary>
	public abstract class Mem
	{
		protected int m_nx, m_ny;

		protected Mem(int nx, int ny) { m_nx = nx; m_ny = ny; }

		public int NX { get { return m_nx; } }
		public int NY { get { return m_ny; } }
		public int Length { get { return m_nx * m_ny; } }

		/// <summary>Value of cell (x, y) as a double; only the numeric arrays have one.</summary>
		public virtual double GetDouble(int x, int y) { throw new NotSupportedException(GetType().Name + " holds no numbers"); }
		/// <summary>Value of cell (x, y) as an int (MEDTParams reads layers so).</summary>
		public int GetInt(int x, int y) { return (int)GetDouble(x, y); }
	}

	public class MemI : Mem
	{
		private readonly int[] m_a;
		public MemI(int n) : this(n, 1) { }
		public MemI(int nx, int ny) : base(nx, ny) { m_a = new int[nx * ny]; }
		public int this[int i] { get { return m_a[i]; } set { m_a[i] = value; } }
		public int this[int x, int y] { get { return m_a[x + y * m_nx]; } set { m_a[x + y * m_nx] = value; } }
		public override double GetDouble(int x, int y) { return this[x, y]; }
	}

	public class MemS : Mem
	{
		private readonly short[] m_a;
		public MemS(int nx, int ny) : base(nx, ny) { m_a = new short[nx * ny]; }
		public short this[int x, int y] { get { return m_a[x + y * m_nx]; } set { m_a[x + y * m_nx] = value; } }
		public override double GetDouble(int x, int y) { return this[x, y]; }
	}

	public class MemF : Mem
	{
		private readonly float[] m_a;
		public MemF(int nx, int ny) : base(nx, ny) { m_a = new float[nx * ny]; }
		public float this[int x, int y] { get { return m_a[x + y * m_nx]; } set { m_a[x + y * m_nx] = value; } }
		public override double GetDouble(int x, int y) { return this[x, y]; }
	}

	/// <summary>
	/// A 1-D array of structures; a subclass names the element size and allocates the array.
	/// </summary>
	public abstract class MemX<T> : Mem
	{
		protected T[] m_arr;

		protected MemX(int n) : base(n, 1) { m_arr = (T[])Alloc(n); }

		protected abstract int ElSize();
		protected abstract object Alloc(int n);

		public T this[int i] { get { return m_arr[i]; } set { m_arr[i] = value; } }
	}

	/// <summary>
	/// A triangle of a mesh: the indices of its three vertices.
	/// </summary>
	public struct IntFace
	{
		public int v1, v2, v3;

		public IntFace(int _v1, int _v2, int _v3) { v1 = _v1; v2 = _v2; v3 = _v3; }
	}

	public class MemIF : MemX<IntFace>
	{
		public MemIF(int n) : base(n) { }
		protected override unsafe int ElSize() { return sizeof(IntFace); }
		protected override object Alloc(int n) { return new IntFace[n]; }
	}
}
