using System;

namespace melvania.sc.ScanStreaming
{
	public class MemI : Mem
	{
		unsafe private int* m_imem;
		unsafe private int** m_pmem;

		protected override bool CanBeSplited() { return true; }
		protected override int GetElementSize() { return 4; }

		/// <summary>
		/// raw element write operator sets element idx to ob
		/// If ob is not int, result is unpredictible.
		/// </summary>
		protected override void Set(object ob, int idx) 
		{
			this[idx] = (int)ob;
		}
		/// <summary>
		/// Returns value of ij-element.
		/// </summary>
		public override object GetValue(int i, int j)
		{
			return this[i, j];
		}
		public override double GetDouble(int i, int j)
		{
			return this[i, j];
		}
		/// <summary>
		/// Sets ij-element to ob. If ob is not int, result is unpredictible.
		/// </summary>
		public override void SetValue(object ob, int i, int j)
		{
			this[i, j] = (int)ob;
		}

		// MemB Repertoire:

		public override Type Tp { get { return typeof(int); } }
		public override int Length { get { return m_sz / sizeof(int); } }
		/// <summary>
		/// Init with 1D length
		/// </summary>
		/// <param name="sz">Length in ints</param>
		unsafe public MemI(int sz) : base(sz * sizeof(int))
		{
			m_imem = (int*)m_mem;
			m_pmem = null;
			m_nx = sz;
			m_ny = 0;
		}
		/// <summary>
		/// Init with 2D length
		/// </summary>
		/// <param name="x">x-size</param>
		/// <param name="y">y-size</param>
		unsafe public MemI(int x, int y)
			: base(x * y * sizeof(int), false, y * sizeof(int))
		{
			m_nx = x;
			m_ny = y;
			m_imem = (int*)m_mem;
			// Row table of x native pointers, each pointing at the start of a row of y ints.
			m_pmem = (int**)Alloc(x * IntPtr.Size);
			for (int i = 0; i < x; ++i)
				m_pmem[i] = (int*)_GetPtr(i * m_ny);
		}
		~MemI()
		{
			unsafe
			{ 
				// Only the 2D form allocates a row table; the block itself is left to Mem.
				if((IntPtr)m_pmem != IntPtr.Zero) Free(m_pmem);
			}
		}
		unsafe public int** _GetMBuf() { return m_pmem; }
		unsafe public int this[int i, int j]
		{
			// Valid only for instances made with the 2D constructor; for 1D m_pmem is null.
			get { return m_pmem[i][j]; }
			set { m_pmem[i][j] = value; }
		}
		unsafe public int this[int i]
		{
			get { return *(int*)_GetPtr(i); }
			set { *(int*)_GetPtr(i) = value; }
		}
	}
}
