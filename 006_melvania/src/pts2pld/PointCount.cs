/*
 * Counts points in an octree held in Pts, with eight slots per node. Above the finest level a slot
 * links to a child node, at the finest level it counts points, and 0 means empty. Close sums
 * counts bottom-up and collapses each subtree whose children all stay at or below the volume limit
 * into one marked slot. SetAreas then numbers those slots as areas, lumping those under MinArea
 * points into area 0. GetArea maps a point to its area by descending until it meets a numbered
 * slot.
 */
namespace pts2pld
{
	public class PointCount
	{	const int MAX_LP = 1 << 29;
		int LP;
		int[,] Pts;
		int Sc0, Sc1;
		public int NItems;
		public int NAreas;
		public int[] ASize;
		int vol, MinArea;
		public PointCount(int sc0, int sc1)
		{	Sc0 = 1 << sc0;
			// With (10, 23) the descent tests bits 22 down to 10 of each coordinate, which is 13
			// levels. The x, y and z bits add 1, 2 and 4, so x and z set selects child 5.
			Sc1 = 1 << (sc1-1);
			LP = 50000;
			Pts = new int[LP,8];
			NItems = 1;
		}

		public void AddPoint(int x, int y, int z)
		{	int p = 0;
			int Sc = Sc1;
			int n;
			for(;;)
			{	n = 0;
				if((x & Sc) != 0) n=1;
				if((y & Sc) != 0) n += 2;
				if((z & Sc) != 0) n += 4;
				if(Sc == Sc0)
				{	Pts[p,n]++;							// add new point
					return;
				}
				if(Pts[p,n] == 0)				// enlarge dimension
				{	if(NItems == LP)
					{	int LPnew = 2*LP;
						int[,] PtsNew = new int[LPnew,8];
						for(int i=0; i < LP; i++)
							for(int j=0; j < 8; j++)
								PtsNew[i,j] = Pts[i,j];
						Pts = PtsNew;
						LP = LPnew;
					}
					// NItems starts at 1 because node 0 is the root, so a link value of 0 can mean
					// empty.
					Pts[p,n] = NItems++;		// new link
				}
				p = Pts[p,n];
				Sc = Sc>>1;
			}

		}
		public void Close(int _vol)
		{	vol = _vol;
			MinArea = 1000;
			bool cm;
			Close(0,Sc1,out cm);
			NAreas = 0;
			ASize = new int[65536];
			SetAreas(0);
		}

		int Close(int pt, int Size, out bool CloseMe)
		{	int z = 0;
			CloseMe = true;
			if(Size == Sc0)
			{	for(int i=0; i < 8; i++)
				{	if(Pts[pt,i] != 0)
					{	int x = Pts[pt,i];
						z += x;
						Pts[pt,i] = x + 0x40000000;
						if(x > vol)
							CloseMe = false;
					}
				}
			}
			else
			{	for(int i=0; i < 8; i++)
				{	if(Pts[pt,i] != 0)
					{	bool cm;
						int y = Close(Pts[pt,i],Size >> 1, out cm);
						if(cm)
							Pts[pt,i] = y + 0x40000000;
						z += y;
						if(y > vol)
							CloseMe = false;
					}
				}
			}
			return z;
		}

		void SetAreas(int pt)
		{	for(int i=0; i < 8; i++)
			{	if(Pts[pt,i] >= 0x40000000)
				{	int z = Pts[pt,i] - 0x40000000;
					ASize[NAreas] = z;
					int na;
					if(z >= MinArea)
						na = NAreas++;
					else
						na = 0;
					Pts[pt,i] = na+MAX_LP;
				}
				else if(Pts[pt,i] != 0 && Pts[pt,i] < 0x40000000)
					SetAreas(Pts[pt,i]);
			}
		}
		public int GetArea(int X, int Y, int Z)
		{	int p = 0;
			int Sc = Sc1;
			int n;
			for(;;)
			{	n = 0;
				if((X & Sc) != 0) n=1;
				if((Y & Sc) != 0) n += 2;
				if((Z & Sc) != 0) n += 4;
				if(Pts[p,n] == 0)
					return 0;
				if(Pts[p,n] >= MAX_LP)
					return Pts[p,n] - MAX_LP;
				p = Pts[p,n];
				Sc = Sc>>1;
			}
		}
	}
}
