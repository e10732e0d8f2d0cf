/*
 * Estimates a surface normal for each filled cell of a distance grid and saves a histogram of the
 * normal directions as a grayscale bitmap. Slopes come from neighbouring distances. The azimuth
 * and elevation of each normal are counted in a 2NA by NA+1 table. The table is Gaussian-smoothed
 * along both axes and mapped to brightness, and the result is saved as OutPts plus ".bmp".
 */
using System;
using norlania.lib.math;
using norlania.lib.math.io;
using norlania.lib.math.geom;
using Imm=System.Drawing.Imaging;

namespace melvania.processing.mflib.work
{
	/// <summary>
	/// Summary description for MFNormalCloud.
	/// </summary>
	public class MFNormalCloud
	{
		public static void MakeCloud(RSPadM RSP, melvania.lib.Interfaces.IRayDeflector _defl, string	OutPts)
		{
			new PTBFileSave(OutPts, 100);
			MemI D=(MemI)RSP.GetBedArray("D");
			MemS A=(MemS)RSP.GetBedArray("A");
			norlania.lib.math.geom.GridRect GR=RSP.Grid;
			int NA=1000;
			int[,] stat=new int[2*NA, NA+1];
			for (int ix=1; ix<D.NX-1; ix++)
			{
				for (int iy=1; iy<D.NY-1; iy++)
				{
					int d0=D[ix,iy];
					if (d0==0)
						continue;
					int dr=D[ix+1,iy];
					int dl=D[ix-1,iy];
					int du=D[ix,iy+1];
					int dd=D[ix,iy-1];
					// These are central differences over two cells. A zero neighbour is replaced
					// by d0 and shortens the step to one cell; a cell with no neighbours along an
					// axis is skipped.
					int nx=2, ny=2;
					if (dr==0)
					{
						dr=d0;
						nx--;
					}
					if (dl==0)
					{
						dl=d0;
						nx--;
					}
					if (du==0)
					{
						du=d0;
						ny--;
					}
					if (dd==0)
					{
						dd=d0;
						ny--;
					}
					if (nx==0 || ny==0)
						continue;
					double	cxs=GR.XGrid.IToD(ix);
					// The quarter turn is subtracted here, the inverse of the half pi added to
					// rows in MFCatchSphPic.
					double	cys=GR.YGrid.IToD(iy)-MyMath.M_2PI/4;

					VD3		pr=new VD3(cxs,cys,d0);
					VD3		to;
					_defl.FromProj(ref pr, out to);
					
					double	dzdx=(double)(dr-dl)/nx;
					double	dzdy=(double)(du-dd)/ny;

					// Dividing by the arc length of one cell at distance d0 turns the differences
					// into slopes.
					double	cs_cy=d0*Math.Cos(cys)*GR.DX;
					double	cs_dy=d0*GR.DY;
					
					dzdx/=cs_cy;
					dzdy/=cs_dy;

					// Nx is the length of (1, slope x, slope y), and 1/Nx is the cosine of the
					// tilt from the ray. Above 3, a tilt of over about 70.5 degrees, the cell is
					// dropped.
					double	Nx=MyMath.pyth(1, dzdx, dzdy);
					if (Nx>3)
						continue;

					VD3 pt0=new VD3(to.X/d0, to.Y/d0, to.Z/d0);

					double sxy=MyMath.pyth(to.Y,to.X);
					VD3 dzd_x=new VD3(-to.Y/sxy, to.X/sxy, 0);
					VD3 dzd_y=new VD3(-to.X*to.Z/d0/sxy, -to.Y*to.Z/d0/sxy, sxy/d0);

					double ptn_x=(pt0.X-dzd_x.X*dzdx-dzd_y.X*dzdy)/Nx;
					double	ptn_y=(pt0.Y-dzd_x.Y*dzdx-dzd_y.Y*dzdy)/Nx;
					double	ptn_z=(pt0.Z-dzd_x.Z*dzdx-dzd_y.Z*dzdy)/Nx;

					double nax=Math.Atan2(ptn_y,ptn_x)/(MyMath.M_2PI);
					// Azimuth maps to [0,1) and elevation to [0,1]; a normal along +Z gives naz=1,
					// which lands in the last column, index NA.
					double naz=Math.Atan2(ptn_z,MyMath.pyth(ptn_y,ptn_x))/Math.PI+0.5;
					if (nax<0)
						nax++;
					stat[(int)(nax*2*NA), (int)(naz*NA)]++;

					double	sclr=ptn_x*to.X+ptn_y*to.Y+ptn_z*to.Z;
					if (!(Math.Abs(sclr)<10000))
						sclr=1e12/sclr;
				}
			}
			const int win=6;
			const double s2=8;
			// The kernel is exp(-i*i/8) for i up to 6, normalised so that the full 13-tap window
			// sums to 1.
			double[] izr=new double[win+1];
			double	isum=0;
			for (int i=0; i<=win; i++)
			{
				izr[i]=Math.Exp(-(i*i)/s2);
				isum+=i==0?izr[i]:2*izr[i];
			}
			for (int i=0; i<=win; i++)
				izr[i]/=isum;
			double[,] gtt=new double[2*NA, NA+1];
			for (int ia=0; ia<=NA; ia++)
				for (int it=0; it<2*NA; it++)
				{
					double sum=0;
					for (int dit=-win; dit<=win; dit++)
						sum+=stat[(it+dit+2*NA)%(2*NA),ia]*izr[Math.Abs(dit)];
					gtt[it,ia]=sum;
				}
			double[]	temps=new double[NA+1];
			for (int it=0; it<2*NA; it++)
			{
				for (int ia=0; ia<=NA; ia++)
					temps[ia]=gtt[it,ia];
				for (int ia=0; ia<=NA; ia++)
				{
					double	sum=0;
					for (int dia=-win; dia<=win; dia++)
					{
						// The elevation pass mirrors at both ends, so ia=998 with dia=5 reads
						// index 997.
						int iat=Math.Abs(ia+dia);
						if (iat>NA)
							iat=2*NA-iat;
						sum+=temps[iat]*izr[Math.Abs(dia)];
					}
					gtt[it,ia]=sum;
				}
			}
			using(System.Drawing.Bitmap img=new System.Drawing.Bitmap(2*NA, NA+1, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
			{
				for (int it=0; it<2*NA; it++)
					for (int ia=0; ia<=NA; ia++)
					{
						double clrd=gtt[it,ia];
						// Brightness c/(c+16) saturates toward 255; a smoothed count of 16 gives
						// 127.
						clrd=255*clrd/(clrd+16);
						int	clr=Math.Min((int)clrd,255);
						img.SetPixel(it, ia, System.Drawing.Color.FromArgb(clr, clr, clr));
					}
				img.Save(OutPts+".bmp", Imm.ImageFormat.Bmp);
			}
		}

		/// <summary>
		/// Returns the index of the highest set bit, for example 3 for both 8 and 10, and 0 for any
		/// n up to 1.
		/// </summary>
		static int NBit(int n)
		{
			int bits=0;
			while(n>1)
			{
				n>>=1;
				bits++;
			}
			return bits;
		}
	}
}
