namespace melvania.sc.ScanStreaming
{
	public partial class MemBLite
	{
		unsafe public byte this[int i, int j]
		{
			// Valid only for instances made with the 2D constructor.
			get { return m_pmem[i][j]; }
			set { m_pmem[i][j] = value; }
		}
	}
}
