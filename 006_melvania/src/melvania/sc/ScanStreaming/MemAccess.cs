using System;

namespace melvania.sc.ScanStreaming
{
	public abstract partial class Mem
	{
		// Byte offset to address: one block, or the block table with m_FragSize bytes per block.
		unsafe private byte* _GetBytePtr(int off)
		{
			if(m_bPerm)
				return (byte*)m_mem + off;
			return (byte*)((IntPtr*)m_mem)[off/m_FragSize] + off%m_FragSize;
		}

		// Address of element i
		unsafe public void* _GetPtr(int i)
		{
			return _GetBytePtr(i*m_szEl);
		}

		unsafe public byte GetByte(int idx)
		{
			return *_GetBytePtr(idx);
		}

		unsafe public void SetByte(byte val, int idx)
		{
			*_GetBytePtr(idx) = val;
		}
	}
}
