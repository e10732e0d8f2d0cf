using System;

namespace melvania.lib.Gen
{
	/// <summary>
	/// Reads what the scanner's BitWStream writes: fields of nb bits, most significant first,
	/// packed into 32-bit little-endian words, from byte start of buf for len bytes.
	/// </summary>
	public class BitStream
	{
		private readonly byte[] m_buf;
		private readonly int m_end;
		private int m_ptr, m_left;
		private uint m_word;

		public BitStream(byte[] buf, int start, int len)
		{
			m_buf = buf;
			m_ptr = start;
			m_end = Math.Min(buf.Length, start + len);
		}

		/// <summary>The next nb bits (0..32) as an unsigned value; past the end they read 0.</summary>
		public int Read(int nb)
		{
			uint r = 0;
			while (nb > 0)
			{
				if (m_left == 0)
				{
					m_word = m_ptr + 4 <= m_end ? BitConverter.ToUInt32(m_buf, m_ptr) : 0;
					m_ptr += 4;
					m_left = 32;
				}
				int n = Math.Min(nb, m_left);
				uint part = (uint)((ulong)m_word >> (m_left - n)) & (uint)((1UL << n) - 1);
				r = (uint)(((ulong)r << n) | part);
				m_left -= n;
				nb -= n;
			}
			return (int)r;
		}
	}

	/// <summary>
	/// A signed field of NB bits of a section (NB from the section header; 0: no field, reads 0).
	/// The field's most negative value (sign bit alone) marks the end of a section and reads
	/// as Int32.MinValue.
	/// </summary>
	public class BinRead
	{
		private readonly int m_nb;

		public BinRead(int nb) { m_nb = nb; }

		public int NB { get { return m_nb; } }

		public int Cvt(BitStream bs)
		{
			if (m_nb == 0) return 0;
			int v = bs.Read(m_nb);
			if (v == 1 << (m_nb - 1)) return Int32.MinValue;
			return SLowBits(v, m_nb);
		}

		/// <summary>The low nb bits of v as a signed number (nb 0 leaves v as it is).</summary>
		public static int SLowBits(int v, int nb)
		{
			if (nb == 0) return v;
			return (v << (32 - nb)) >> (32 - nb);
		}
	}
}
