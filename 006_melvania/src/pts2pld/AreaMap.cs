using System;
using System.Linq;

namespace pts2pld
{
	/// <summary>
	/// list of (area, counter) pairs
	/// </summary>
	class AreaMap
	{	ushort[] Arr;
		int lastArea;
		int ptr;
		int pptr;				// for Find: n*2 pointer
		int pcnt;				// for Find: point counter
		int pind;				// for Find: global counter
		public int NSegments() { return ptr/2; }
		public AreaMap(int inisize)
		{	Arr = new ushort[inisize];
			lastArea = -1;			// no such area
			ptr = 0;
		}
		/// <summary>
		/// add 1 point with given area
		/// </summary>
		/// <param name="area">
		/// A <see cref="System.Int32"/>
		/// </param>		
		public void AddPoint(int area)
		{	if(area == lastArea && Arr[ptr-1] != 0xffff)
			{	Arr[ptr-1]++;
				return;
			}
			// Length stays even (10000 and doubling), so when ptr < Length both entries of a pair
			// fit.
			if(ptr == Arr.Length)	// need to grow array
			{	int LNew = 2*ptr;
				ushort[] ArrNew = new ushort[LNew];
				for(int i = 0; i < ptr; i++)
					ArrNew[i] = Arr[i];
				Arr = ArrNew;
			}
			// Only the low 16 bits of the area are kept.
			Arr[ptr] = (ushort)area;
			Arr[ptr+1] = 1;
			lastArea = area;
			ptr += 2;
		}
		/// <summary>
		/// rewind to the beginning (of the list or area)
		/// </summary>
		public void Rewind()
		{	pptr = 0;
			pcnt = 0;
			pind = 0;
		}
		/// <summary>
		/// finds the next point with the area in [a..b)
		/// </summary>
		/// <param name="a">
		/// A <see cref="System.Int32"/>
		/// </param>
		/// <param name="b">
		/// A <see cref="System.Int32"/>
		/// </param>
		/// <returns>
		/// A <see cref="System.Int32"/>
		/// </returns>
		public int FindArea(int a, int b)
		{	int u = pind;
			while(pptr < ptr)
			{	int t = Arr[pptr];
				if(t >= a && t < b)
				{	Console.WriteLine("FindArea for pind={0}, a={1},b={2} => {3}",u,a,b,pind);
					return pind;
				}
				pind += Arr[pptr+1] - pcnt;
				pcnt = 0;
				pptr += 2;
			}
			return -1;
		}
		/// <summary>
		/// finds the maximal length of the current subsequence (including islands)
		/// with the following restrictions
		/// 1) the length does not exceed lMax
		/// 2) the length between two points of the seq. with areas in [a..b) does not exceed lhMax
		/// </summary>
		/// <param name="a">
		/// A <see cref="System.Int32"/>
		/// </param>
		/// <param name="b">
		/// A <see cref="System.Int32"/>
		/// </param>
		/// <param name="lMax">
		/// A <see cref="System.Int32"/>
		/// </param>
		/// <param name="lhMax">
		/// A <see cref="System.Int32"/>
		/// </param>
		/// <returns>
		/// A <see cref="System.Int32"/>
		/// </returns>
		public int FindLength(int a, int b, int lMax, int lhMax)
		{	int kc = 0;
			int kp = 0;
			int p = pptr;
			int pc = pcnt;
			while(p < ptr)
			{	int t = Arr[p];
				kc += Arr[p+1] - pc;
				pc = 0;
				p += 2;
				if(t >= a && t < b)
					kp = kc;
				if(kc >= lMax || kc-kp > lhMax)
				{	Console.WriteLine("FindArea for pind={0}, a={1},b={2} => k={3},klast={4}",pind,a,b,kc,kp);
					return Math.Min(kp,lMax);
				}
			}
			return kp;
		}
		/// <summary>
		/// finds the next area
		/// </summary>
		/// <returns>
		/// A <see cref="System.Int32"/>
		/// </returns>
		public int NextArea()
		{	if(pptr == ptr)
				return -1;
			int t = Arr[pptr];
			++pcnt;
			pind ++;
			if(pcnt == Arr[pptr+1])
			{	pptr += 2;
				pcnt = 0;
			}
			return t;
		}
		/// <summary>
		/// res[i] : # of points with areas i
		/// </summary>
		/// <param name="res">
		/// A <see cref="System.Int32"/>
		/// </param>
		public void CountPoints(int[] res)
		{	for(int i=0; i < ptr; i+=2)
				res[Arr[i]] += Arr[i+1];
		}
	}
}
