using System;
using System.Windows.Forms;

namespace melvania.sc.ScanStreaming
{
	/// <summary>
	/// MemB is a specialized Mem for 1 Byte arrays
	/// </summary>
	public partial class MemBLite : Mem
	{
		/// <summary>
		/// Row-pointer table; set only by the 2D constructor, null for 1D.
		/// </summary>
		unsafe private byte* m_imem;
		unsafe private byte** m_pmem;

		protected override int GetElementSize() { return 1; }
		protected override void Set(object ob, int idx) 
		{
			this[idx] = (byte)ob;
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
		/// Sets ij-element to ob. If ob is not byte, result is unpredictible.
		/// </summary>
		public override void SetValue(object ob, int i, int j)
		{
			this[i, j] = (byte)ob;
		}

		// MemB Repertoire:

		public override Type Tp { get { return typeof(byte); } }
		/// <summary>
		/// Size in bytes equals the element count, since elements are one byte.
		/// </summary>
		public override int Length { get { return m_sz / sizeof(byte); } }
		/// <summary>
		/// Init with 1D length
		/// </summary>
		/// <param name="sz">Length in bytes</param>
		unsafe public MemBLite(int sz) : base(sz)
		{
			m_imem = (byte*)m_mem;
			m_pmem = null;
			m_nx = sz;
			m_ny = 0;
		}
		/// <summary>
		/// Init with 1D length
		/// </summary>
		/// <param name="sz">lenth in moments</param>
		/// <param name="bPerm">True if buffer must be permanent</param>
		unsafe public MemBLite(int sz, bool bPerm)
			: base(sz, bPerm)
		{
			m_imem = (byte*)m_mem;
			m_pmem = null;
			m_nx = sz;
			m_ny = 0;
		}

		unsafe public MemBLite(int sz, bool bPerm, int elsz)
			: base(sz, bPerm, elsz)
		{
			m_imem = (byte*)m_mem;
			m_pmem = null;
			m_nx = sz;
			m_ny = 0;
		}
		/// <summary>
		/// Init with 2D length
		/// </summary>
		/// <param name="x">x-size</param>
		/// <param name="y">y-size</param>
		unsafe public MemBLite(int x, int y)
			: base(x * y, false, y)
		{
			m_nx = x;
			m_ny = y;
			m_imem = (byte*)m_mem;
			// One native pointer per row, so this[i, j] reads m_pmem[i][j] directly.
			m_pmem = (byte**)Alloc(x * IntPtr.Size);
			for (int i = 0; i < x; ++i)
				m_pmem[i] = (byte*)_GetPtr(i * m_ny);
		}
		~MemBLite()
		{
			unsafe
			{
				// Frees only the row table; 1D instances have none.
				if ((IntPtr)m_pmem != IntPtr.Zero) Mem.Free(m_pmem);
			}
		}
		unsafe public byte** _GetMBuf() { return m_pmem; }
		protected override bool CanBeSplited() { return true; }
		unsafe public byte this[int i]
		{
			get { return *(byte*)_GetPtr(i); }
			set { *(byte*)_GetPtr(i) = value; }
		}
	}
}
