/*
 * Interleaves three coordinates into three words: p0 holds bits 0-9 of x, y and z, p1 bits 10-19
 * and p2 bits 20-29, as 3-bit groups with x in the lowest bit; higher bits are dropped.
 */
namespace pts2pld {
	struct ShuffledPoint {
		public int p0, p1, p2;
		public short am, ar;
		public void Set(int x, int y, int z, short _am, short _ar) {
			am = _am;
			ar = _ar;
			p0 = p1 = p2 = 0;
			p0 = packbits(x, y, z);
			p1 = packbits(x >> 10, y >> 10, z >> 10);
			p2 = packbits(x >> 20, y >> 20, z >> 20);
		}
		/// <summary>
		/// Example: x 1, y 2, z 3 give groups 6 and then 5, so 53.
		/// </summary>
		public int packbits(int x, int y, int z) {
			int p = 0;
			for(int j = 1024, i = 0; i < 10; i++) {
				j >>= 1;
				p <<= 3;
				if((x & j) != 0)
					p |= 1;
				if((y & j) != 0)
					p |= 2;
				if((z & j) != 0)
					p |= 4;
			}
			return p;
		}
		public void Get(out int x, out int y, out int z) {
			unpackbits(p0, out x, out y, out z);
			int a, b, c;
			unpackbits(p1, out a, out b, out c);
			x |= a << 10;
			y |= b << 10;
			z |= c << 10;
			unpackbits(p2, out a, out b, out c);
			x |= a << 20;
			y |= b << 20;
			z |= c << 20;
		}
		void unpackbits(int p, out int x, out int y, out int z) {
			x = y = z = 0;
			{
				for(int i = 1, j = 0; j < 10; j++) {
					if((p & 1) != 0)
						x |= i;
					if((p & 2) != 0)
						y |= i;
					if((p & 4) != 0)
						z |= i;
					p >>= 3;
					i <<= 1;
				}
			}
		}
		/// <summary>
		/// Points whose high words differ return int.MaxValue; otherwise the result is the
		/// difference of the low words.
		/// </summary>
		public int Diff(ref ShuffledPoint pt) {
			if(p2 != pt.p2 || p1 != pt.p1)
				return int.MaxValue;
			return p0 - pt.p0;
		}
	}
}
