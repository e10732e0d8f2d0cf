/*
 * Wraps a uint array, shared rather than copied, as word memory. The uint indexer reads and
 * writes, the IWordMem int indexer only reads, and SizeBytes counts four bytes per word.
 */
namespace melvania.lib.StreamFormats
{
  public class IWordArray: IWordMemRW, IWordMem
  {
    private uint[] m_Array;

    public IWordArray(uint[] _arr) { m_Array = _arr; }
    
    public IWordArray(uint _len){ m_Array = new uint[_len]; }

    public uint[] GetUintBuffer() { return m_Array; }

    public uint Count { get { return (uint)m_Array.Length; } }
    public uint this[uint n] { get { return m_Array[n]; } set { m_Array[n] = value; } }

    public int SizeBytes { get { return m_Array.Length * 4; } }

    uint IWordMem.this[int i]
    {
      get { return m_Array[i]; }
    }
  }
}
