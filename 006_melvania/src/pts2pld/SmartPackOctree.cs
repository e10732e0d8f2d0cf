using System;

namespace melvania.lib.math
{
	/// <summary>
	/// Packs points into a bit stream of ints (from bit 0 of each int up) as paths in an octree of
	/// scale+1 levels. Each point is the number of levels its path shares with the point before it,
	/// the octants of the levels below that (x in bit 0, y in bit 1, z in bit 2, top level first) and
	/// ampbit bits of amplitude. Coordinates are 0..2^scale.
	/// </summary>
	public class SmartPackOctree
	{
		private int[] m_buf;
		private long m_bit;
		private int m_levels;
		private int m_lbits;
		private int m_ampbit;
		private int[] m_prev;
		private bool m_first = true;

		public int[] Buffer { get { return m_buf; } }

		public SmartPackOctree(int[] b, int off, int b1, int scale, int ampbit)
		{	m_buf = b;
			if(m_buf.Length < b1)
				Array.Resize(ref m_buf, b1);
			m_bit = (long)off * 32;
			m_levels = scale + 1;
			m_ampbit = ampbit;
			m_lbits = LevelBits(m_levels);
			m_prev = new int[m_levels];
		}

		private static int LevelBits(int levels)
		{	int lb = 1;
			while((1 << lb) <= levels)
				lb++;
			return lb;
		}

		private static int Octant(int x, int y, int z, int bit)
		{	return ((x >> bit) & 1) | (((y >> bit) & 1) << 1) | (((z >> bit) & 1) << 2);
		}

		private void Put(int v, int nb)
		{	for(int i = 0; i < nb; i++, m_bit++)
			{	if((m_bit >> 5) >= m_buf.Length)
					Array.Resize(ref m_buf, m_buf.Length * 2 + 1);
				if(((v >> i) & 1) != 0)
					m_buf[m_bit >> 5] |= 1 << (int)(m_bit & 31);
			}
		}

		public void AddPoint(int x, int y, int z, int amp)
		{	int d = 0;
			if(!m_first)
				while(d < m_levels && Octant(x, y, z, m_levels - 1 - d) == m_prev[d])
					d++;
			m_first = false;
			Put(d, m_lbits);
			for(int l = d; l < m_levels; l++)
			{	m_prev[l] = Octant(x, y, z, m_levels - 1 - l);
				Put(m_prev[l], 3);
			}
			Put(amp, m_ampbit);
		}

		/// <summary>
		/// Ends the stream; off is the index of the first int after it.
		/// </summary>
		public void Close(out int off)
		{	off = (int)((m_bit + 31) >> 5);
		}

		/// <summary>
		/// Reads back n points packed from int off on: rows of x, y, z, amplitude.
		/// </summary>
		public static int[,] Unpack(int[] b, int off, int n, int scale, int ampbit)
		{	int levels = scale + 1;
			int lbits = LevelBits(levels);
			int[] oct = new int[levels];
			int[,] res = new int[n, 4];
			long bit = (long)off * 32;
			Func<int, int> get = nb =>
			{	int v = 0;
				for(int i = 0; i < nb; i++, bit++)
					v |= ((b[bit >> 5] >> (int)(bit & 31)) & 1) << i;
				return v;
			};
			for(int p = 0; p < n; p++)
			{	for(int l = get(lbits); l < levels; l++)
					oct[l] = get(3);
				for(int l = 0; l < levels; l++)
				{	int bt = levels - 1 - l;
					res[p, 0] |= (oct[l] & 1) << bt;
					res[p, 1] |= ((oct[l] >> 1) & 1) << bt;
					res[p, 2] |= ((oct[l] >> 2) & 1) << bt;
				}
				res[p, 3] = get(ampbit);
			}
			return res;
		}
	}
}
