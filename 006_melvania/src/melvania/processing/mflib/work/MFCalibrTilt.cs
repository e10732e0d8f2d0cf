/*
 * Collects tilt samples, each pairing a copy of a matrix with four values from a tilt vector. The
 * samples sit in parallel arrays that double in capacity when full, and SetBase keeps only the
 * first matrix it is given.
 */
using System;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.processing.mflib.work
{
	public class MFCalibrTilt
	{
		public int NTilt;
		Matr[] Trans;
		double[,] Tilt;
        bool HaveBase = false;
        Matr MBase = new Matr();

		public MFCalibrTilt()
		{
			NTilt=0;
			Trans=new Matr[10];
			Tilt=new double[10,4];
		}
		/// <summary>
		/// Stores tlt[1], tlt[2], tlt[4] and tlt[5], so tlt needs at least six entries. When full,
		/// both arrays are copied into arrays twice as large: the eleventh call grows them from 10
		/// to 20 slots.
		/// </summary>
		public void AddTilt(double[] tlt,Matr matr)
		{
			int n=Trans.Length;
			if (n==NTilt)
			{
				int nn=n*2;
				Matr[] tr=new Matr[nn];
				double[,] tt=new double[nn,4];
				for (int i=0;i<n;i++)
				{
					tr[i]=Trans[i];
					for (int j=0;j<4;j++)
						tt[i,j]=Tilt[i,j];
				}
				Trans=tr;
				Tilt=tt;
			}
			Trans[NTilt]=new Matr(matr);
			Tilt[NTilt,0]=tlt[1];
			Tilt[NTilt,1]=tlt[2];
			Tilt[NTilt,2]=tlt[4];
			Tilt[NTilt,3]=tlt[5];
			NTilt++;
		}

		/// <summary>
		/// Once a base is set, later calls change nothing.
		/// </summary>
		public void SetBase(Matr matr)
		{
			if (HaveBase)
				return;
			MBase=new Matr(matr);
			HaveBase=true;
		}

		Matr MkRot(double u,double v)
		{
			double[,] b=new double[3,3];
			b[2, 0] = u;
			b[2, 1] = v;
			b[2, 2] = b[1, 1] = b[0, 0] = 1;
			b[0, 2] = -u;
			b[1, 2] = -v;
			for (int i=0;i<3;i++)
			{
				for (int j=0;j<i;j++)
				{
					double s=b[0,i]*b[0,j]+b[1,i]*b[1,j]+b[2,i]*b[2,j];
					b[0,i]-=s*b[0,j];
					b[1,i]-=s*b[1,j];
					b[2,i]-=s*b[2,j];
				}
				double s1=Math.Sqrt(b[0,i]*b[0,i]+b[1,i]*b[1,i]+b[2,i]*b[2,i]);
				if (s1==0)
					s1=1;
				b[0,i]/=s1;
				b[1,i]/=s1;
				b[2,i]/=s1;
			}
			double[,] mx=new double[4,4];
			mx [0, 0] = b[0, 0];
			mx [0, 1] = b[0, 1];
			mx [0, 2] = b[0, 2];
			mx [1, 0] = b[1, 0];
			mx [1, 1] = b[1, 1];
			mx [1, 2] = b[1, 2];
			mx [2, 0] = b[2, 0];
			mx [2, 1] = b[2, 1];
			mx [2, 2] = b[2, 2];
			mx [3, 3] = 1;
			return new Matr(mx);	
		}
	}
}
