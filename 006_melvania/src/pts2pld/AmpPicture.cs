/*
 * Bins 3D points by the two angles MyMath.ToSphere returns into a grid that spans a full turn
 * across and a half turn down. Each cell keeps a running mean amplitude and a point count. Close
 * then fills short gaps along each row by linear interpolation, wrapping across the seam, drops
 * empty rows at the bottom, and writes the grid as a grayscale JPEG. All AddPoint calls must come
 * before Close.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using norlania.lib.math;

namespace pts2pld
{
	public class AmpPicture
	{	int NX, NY;
		double dx;
		double x0,y0;
		ushort[,] m_Amp;
		ushort[,] m_Cnt;
		public AmpPicture(double _dx)
		{	NX = ((int)(2*Math.PI/_dx)) & -4;
			NY = NX/2;
			dx = Math.PI/NY;
			x0 = -Math.PI;
			y0 = x0/2;
			m_Amp = new ushort[NX,NY];
			m_Cnt = new ushort[NX,NY];
		}
		public void AddPoint(double x, double y, double z, int am)
		{	double a,b,c;
			MyMath.ToSphere(x,y,z,out a, out b, out c);
			int u = MyMath.Round((b-x0)/dx);
			int v = MyMath.Round((c-y0)/dx);
			// Angle π lands on the same column as -π, so column NX wraps to 0, while the last row
			// edge is clamped instead.
			if(u == NX) u = 0;
			if(v == NY) --v;
			if(u < 0 || v < 0 || u >= NX || v >= NY)
				Console.WriteLine("x={0},y={1},z={2},u={3},v={4},dx={5},NX={6},iu={7},iv={8}",x,y,z,b,c,dx,NX,u,v);
			int cnt = m_Cnt[u,v];
			if(cnt == 0xffff) return;
			if(cnt != 0)
			{	int amp = m_Amp[u,v];
				// This is an integer running mean: an old mean of 100 over 3 points plus a new 200
				// gives 100 + 100/4 = 125.
				am = amp + (am-amp)/(cnt+1);
			}
			m_Cnt[u,v] = (ushort)(cnt+1);
			m_Amp[u,v] = (ushort)am;
		}
		public void Close(double maxgap, string fn)
		{	double gap = maxgap/dx;

			int i0 = -1;
			for(int j = 0; j < NY; j++)
			{	double cp = Math.Max(0.0001, Math.Cos(y0+j*dx));
				// The allowed gap widens by 1/cos of the row's latitude, so rows near the poles
				// bridge more cells.
				int u = MyMath.Round(gap/cp) + 1;
				int na2 = -1;
				int na1 = -1;
				for(int i = 0; i < NX; i++)
				{	if(m_Cnt[i,j]!=0)
					{	if(na1 < 0)
							na1 = i;
						if(na2 >= 0 && na2 != i-1 && i-na2 <= u)
						{	double d1 = m_Amp[na2,j];
							double d2 = (double)(m_Amp[i,j]-d1)/(i-na2);
							while(++na2 < i)
							{	d1 += d2;
								m_Amp[na2,j] = (ushort)d1;
							}
						}
						na2 = i;
					}
				}
				if(na2 >= 0 && i0 < 0)
					i0 = j;
				if(na2 >= 0 && na1 > 0 && na1+NX-na2 <= u)
				{	double d1 = m_Amp[na2,j];
					double d2 = (double)(m_Amp[na1,j]-d1)/(na1+NX-na2);
					for(;;)
					{	if(++na2 == NX)
							na2 = 0;
						if(na2 == na1)
							break;
						d1 += d2;
						m_Amp[na2,j] = (ushort)d1;
					}
				}
			}
			m_Cnt = null;
			int NY1 = NY-Math.Max(i0,0);
			using(Bitmap B = new Bitmap(NX, NY1, PixelFormat.Format24bppRgb))
			{
				for(int j=0; j < NY1; j++)
				{	int k = NY-1-j;
					for(int i=0; i < NX; i++)
					{	int u = m_Amp[i,k]*255/20000;
						u = Math.Min(u, 255);
						B.SetPixel(i,j,Color.FromArgb(u,u,u));
					}
				}
				B.Save(fn,ImageFormat.Jpeg);
				m_Amp = null;
			}
		}
	}

}
