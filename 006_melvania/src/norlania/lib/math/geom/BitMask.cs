using System;
using System.Collections.Generic;
using System.IO;

namespace norlania.lib.math.geom
{
	/// <summary>
	/// A bit per cell of an NX by NY grid (a mask over an RSPadM). Morphology takes a kernel of
	/// offsets (K38: the cell and its 8 neighbours); cells outside the grid are left out of it,
	/// so closing never clears and opening never sets a bit. Areas are 8-connected.
	/// </summary>
	public class BitMask
	{
		private readonly int m_nx, m_ny;
		private readonly bool[] m_b;

		public BitMask(int nx, int ny) { m_nx = nx; m_ny = ny; m_b = new bool[nx * ny]; }
		public BitMask(BitMask src) { m_nx = src.m_nx; m_ny = src.m_ny; m_b = (bool[])src.m_b.Clone(); }

		public int NX { get { return m_nx; } }
		public int NY { get { return m_ny; } }

		/// <summary>The 3x3 kernel: the cell and its 8 neighbours.</summary>
		public static IDX[] K38
		{
			get
			{
				IDX[] k = new IDX[9];
				for (int i = 0; i < 9; i++) k[i] = new IDX(i % 3 - 1, i / 3 - 1);
				return k;
			}
		}

		private static readonly IDX[] Dir8 = { new IDX(1, 0), new IDX(1, 1), new IDX(0, 1), new IDX(-1, 1),
		                                       new IDX(-1, 0), new IDX(-1, -1), new IDX(0, -1), new IDX(1, -1) };

		public bool Inside(int x, int y) { return x >= 0 && y >= 0 && x < m_nx && y < m_ny; }

		public bool this[int x, int y] { get { return m_b[x + y * m_nx]; } set { m_b[x + y * m_nx] = value; } }
		public bool this[IDX i] { get { return this[i.X, i.Y]; } set { this[i.X, i.Y] = value; } }

		public IDX aIdx(int x, int y) { return new IDX(x, y); }
		public bool GetBit(int x, int y) { return this[x, y]; }
		public void SetBit(int x, int y) { this[x, y] = true; }
		public void SetBit(IDX i) { this[i] = true; }
		public void ClearBit(int x, int y) { this[x, y] = false; }
		public void ClearBit(IDX i) { this[i] = false; }

		public bool IsEmpty { get { return Array.IndexOf(m_b, true) < 0; } }

		public void AllNot() { for (int i = 0; i < m_b.Length; i++) m_b[i] = !m_b[i]; }
		public void AllSame(BitMask b) { Array.Copy(b.m_b, m_b, m_b.Length); }
		public void AllOr(BitMask b) { for (int i = 0; i < m_b.Length; i++) m_b[i] |= b.m_b[i]; }
		public void AllSubtract(BitMask b) { for (int i = 0; i < m_b.Length; i++) m_b[i] &= !b.m_b[i]; }

		/// <summary>The first cell (row by row from y = 0) holding val, or IDX.Null.</summary>
		public IDX FindBit(bool val)
		{
			int i = Array.IndexOf(m_b, val);
			return i < 0 ? IDX.Null : new IDX(i % m_nx, i / m_nx);
		}

		/// <summary>kern hit by any set bit (dilate) or all kern cells set (erode).</summary>
		private BitMask Morph(IDX[] kern, bool dilate)
		{
			BitMask r = new BitMask(m_nx, m_ny);
			for (int y = 0; y < m_ny; y++)
				for (int x = 0; x < m_nx; x++)
				{
					bool v = !dilate;
					foreach (IDX k in kern)
					{
						int xx = x + k.X, yy = y + k.Y;
						if (Inside(xx, yy) && this[xx, yy] == dilate) { v = dilate; break; }
					}
					r[x, y] = v;
				}
			return r;
		}

		private int Changes(BitMask b)
		{
			int n = 0;
			for (int i = 0; i < m_b.Length; i++) if (m_b[i] != b.m_b[i]) n++;
			return n;
		}

		/// <summary>Dilation then erosion: fills gaps narrower than the kernel.</summary>
		public BitMask Closing(IDX[] kern, out int changes)
		{
			BitMask r = Morph(kern, true).Morph(kern, false);
			changes = Changes(r);
			return r;
		}

		/// <summary>Erosion then dilation: removes specks smaller than the kernel.</summary>
		public BitMask Opening(IDX[] kern, out int changes)
		{
			BitMask r = Morph(kern, false).Morph(kern, true);
			changes = Changes(r);
			return r;
		}

		/// <summary>The set bits with a clear 4-neighbour or on the edge of the grid.</summary>
		public BitMask MaskBorder()
		{
			BitMask r = new BitMask(m_nx, m_ny);
			for (int y = 0; y < m_ny; y++)
				for (int x = 0; x < m_nx; x++)
					r[x, y] = this[x, y] && !(Inside(x - 1, y) && this[x - 1, y] && Inside(x + 1, y) && this[x + 1, y]
					                          && Inside(x, y - 1) && this[x, y - 1] && Inside(x, y + 1) && this[x, y + 1]);
			return r;
		}

		/// <summary>
		/// Next cell of the 8-connected outline through cur: the first set neighbour turning
		/// counter-clockwise from the one towards prev (from the left one when prev is cur).
		/// IDX.Null when cur has no set neighbour.
		/// </summary>
		public IDX Contour8Next(IDX cur, IDX prev)
		{
			int d0 = 4;
			for (int d = 0; d < 8; d++)
				if (cur.X + Dir8[d].X == prev.X && cur.Y + Dir8[d].Y == prev.Y) d0 = d;
			for (int k = 1; k <= 8; k++)
			{
				IDX n = new IDX(cur.X + Dir8[(d0 + k) % 8].X, cur.Y + Dir8[(d0 + k) % 8].Y);
				if (Inside(n.X, n.Y) && this[n]) return n;
			}
			return IDX.Null;
		}

		/// <summary>Labels the 8-connected areas 1..nparts (0 where the bit is clear).</summary>
		public MemI SplitMap(out int nparts)
		{
			MemI map = new MemI(m_nx, m_ny);
			nparts = 0;
			Stack<IDX> st = new Stack<IDX>();
			for (int y = 0; y < m_ny; y++)
				for (int x = 0; x < m_nx; x++)
				{
					if (!this[x, y] || map[x, y] != 0) continue;
					map[x, y] = ++nparts;
					st.Push(new IDX(x, y));
					while (st.Count > 0)
					{
						IDX c = st.Pop();
						foreach (IDX d in Dir8)
						{
							int xx = c.X + d.X, yy = c.Y + d.Y;
							if (Inside(xx, yy) && this[xx, yy] && map[xx, yy] == 0) { map[xx, yy] = nparts; st.Push(new IDX(xx, yy)); }
						}
					}
				}
			return map;
		}

		/// <summary>One mask for each 8-connected area.</summary>
		public BitMask[] SplitArea()
		{
			int n;
			MemI map = SplitMap(out n);
			BitMask[] r = new BitMask[n];
			for (int i = 0; i < n; i++) r[i] = new BitMask(m_nx, m_ny);
			for (int y = 0; y < m_ny; y++)
				for (int x = 0; x < m_nx; x++)
					if (map[x, y] != 0) r[map[x, y] - 1][x, y] = true;
			return r;
		}

		/// <summary>Bounds of area label in a SplitMap: { x0, x1, y0, y1 }, the ends past the last cell.</summary>
		public static int[] BoundBox(MemI map, int label)
		{
			int[] bb = { int.MaxValue, int.MinValue, int.MaxValue, int.MinValue };
			for (int y = 0; y < map.NY; y++)
				for (int x = 0; x < map.NX; x++)
					if (map[x, y] == label)
					{
						bb[0] = Math.Min(bb[0], x); bb[1] = Math.Max(bb[1], x + 1);
						bb[2] = Math.Min(bb[2], y); bb[3] = Math.Max(bb[3], y + 1);
					}
			return bb;
		}

		/// <summary>NX, NY, then the bits row by row, 8 to a byte (lowest bit first).</summary>
		public void Save(BinaryWriter bw)
		{
			bw.Write(m_nx);
			bw.Write(m_ny);
			byte[] bytes = new byte[(m_b.Length + 7) / 8];
			for (int i = 0; i < m_b.Length; i++) if (m_b[i]) bytes[i >> 3] |= (byte)(1 << (i & 7));
			bw.Write(bytes);
			bw.Flush();
		}
	}
}
