/*
 * Fits a small rotation and shift that brings a point cloud onto the surface held in the D grid.
 * CheckCloud reads each point from a PTB file, applies Matr, projects the point through the
 * deflector, and compares it with the bilinearly interpolated grid along the surface normal.
 * Per-cell residuals go to the Result grid, and each accepted point adds a weighted row to a
 * least-squares system with six unknowns. The solution is logged and folded into Matr as a
 * linearized rotation plus shift, so each call refines the previous result.
 */
using System;
using norlania.lib.math.geom;
using melvania.lib.Gen;
using norlania.lib.math;
using melvania.lib.Interfaces;
namespace melvania.processing.mflib.work
{
public class MFCheckWithCloud
{
	public RSPadM RSP;
	string FileName;
    public double[,] Matr;
    public double CShift;
    IRayDeflector Defl;
	public MFCheckWithCloud(RSPadM rsp,string pts,IRayDeflector _defl)
	{
		RSP=rsp;
		FileName=pts;
		Defl=_defl;
        // Matr starts as the 4x4 identity; points are multiplied as row vectors, so the
        // translation sits in row 3.
        Matr = new double[4, 4];
        for (int i = 0; i < 4; i++)
            for (int j = 0; j < 4; j++)
                Matr[i, j] = (i == j) ? 1 : 0;
        CShift = 0;
	}
	public void CheckCloud(double dlim)
	{
		PTBFileRead rd=new PTBFileRead(FileName);
		VD3 P0=new VD3();
		MemI D=(MemI)RSP.GetBedArray("D");
		if (!RSP.HasBed("Result"))
			RSP.AddBedI("Result");
		MemI res=(MemI)RSP.GetBedArray("Result");
		int nx=res.NX,ny=res.NY;
		int i,j;
		for (i=0;i<nx;i++)
			for (j=0;j<ny;j++)
				res[i,j]=0;
		VD3 T=new VD3();
		GridRect grid=RSP.Grid;
		SQMatr Q=new SQMatr(6);
		double[] S=new double[7];
		while (rd.GetPoint(ref P0))
		{
			if (Matr == null)
				T = P0; 
			else
			{
				T.X = P0.X * Matr[0, 0] + P0.Y * Matr[1, 0] + P0.Z * Matr[2, 0] + Matr[3, 0];
				T.Y = P0.X * Matr[0, 1] + P0.Y * Matr[1, 1] + P0.Z * Matr[2, 1] + Matr[3, 1];
				T.Z = P0.X * Matr[0, 2] + P0.Y * Matr[1, 2] + P0.Z * Matr[2, 2] + Matr[3, 2];	
			}
			VD3 V;
			Defl.ToProj(ref T,out V);
			double X=MyMath.RFraction(V.X*6.835652755764316E+08,4294967296.0);
			double Y=V.Y*6.835652755764316E+08+1073741824.0;
			double xx=(X-grid.X0)/grid.DX;
			double yy=(Y-grid.Y0)/grid.DY;
			// Points outside the interpolable interior, or with any of the four corner cells at 0,
			// are skipped.
			if (xx<0 || xx>=nx-1 || yy<0 || yy>=ny-1)
				continue;
			i=(int)xx;
			j=(int)yy;
			int d0=D[i,j],d1=D[i,j+1],d2=D[i+1,j],d3=D[i+1,j+1];
			if (d0==0 || d1==0 || d2==0 || d3==0)
				continue;
			xx-=i;yy-=j;
			// Z0 is the bilinear height and DZx, DZy its slopes per cell; dz is the height
			// difference measured along the normal, whose length is nm.
			double Z0=(1-xx)*((1-yy)*d0+yy*d1)+xx*((1-yy)*d2+yy*d3);
			double DZx=(1-yy)*(d2-d0)+yy*(d3-d1);
			double DZy=(1-xx)*(d1-d0)+xx*(d3-d2);
			double rr0=Z0*Math.Cos(V.Y)*(grid.DX/6.835652755764316E+08);
			double rr1=Z0*(grid.DY/6.835652755764316E+08);
			double nm=MyMath.pyth(1,DZx/rr0,DZy/rr1);
			double dz=(V.Z-Z0)/nm;
			double dp=Math.Abs(dz);
			if (dp>dlim)
				continue;
			// Points whose residual is larger than the one already stored for the cell add
			// nothing.
			int prdz=MyMath.IAbs(res[i,j]);
			if (prdz!=0 && dp>prdz)
				continue;
			res[i,j]=MyMath.Round(dz);
			double rt=MyMath.pyth(T.Y,T.X);
			VD3 ev=new VD3(-T.Y/rt,T.X/rt,0);
			VD3 ew=new VD3(-T.X*T.Z/Z0/rt,-T.Y*T.Z/Z0/rt,rt/Z0);
			double a0=(T.X/Z0-ev.X*DZx/rr0-ew.X*DZy/rr1)/nm;
			double a1=(T.Y/Z0-ev.Y*DZx/rr0-ew.Y*DZy/rr1)/nm;
			double a2=(T.Z/Z0-ev.Z*DZx/rr0-ew.Z*DZy/rr1)/nm;
			// Row for three small rotation angles and three shifts: the rotation part is a×T, the
			// shift part is the normal a, and the target is -dz. The weight falls linearly from 1
			// at dp=0 to 0 at dlim.
			S[0]=a1*T.Z-a2*T.Y;
			S[1]=a2*T.X-a0*T.Z;
			S[2]=a0*T.Y-a1*T.X;
			S[3]=a0;
			S[4]=a1;
			S[5]=a2;
			S[6]=-dz;
			Q.AddLine(S,1-dp/dlim);
		}
		Q.GetBest(S);
		LogWin.Default.Log.WriteLine("rotate: {0:F3} {1:F3} {2:F3}",S[0]*1000,S[1]*1000,S[2]*1000);
		LogWin.Default.Log.WriteLine("shift: {0:F0} {1:F0} {2:F0}",S[3],S[4],S[5]);
        // Adds the rotation angles as a skew-symmetric update to the 3x3 block and the shifts to
        // row 3.
        Matr[1,0]+=S[2];
        Matr[2,0]-=S[1];
        Matr[3,0]+=S[3];
        Matr[0,1]-=S[2];
        Matr[2,1]+=S[0];
        Matr[3,1]+=S[4];
        Matr[0,2]+=S[1];
        Matr[1,2]-=S[0];
        Matr[3,2]+=S[5];
		rd.Close();
        LogWin.Default.Log.WriteLine("m_21={0:F3},m_31={1:F3},m_32={2:F3},m_41={3:F0},m_42={4:F0},m_43={5:F0}", Matr[1,0] * 1000, Matr[2,0] * 1000, Matr[2,1] * 1000, Matr[3,0], Matr[3,1], Matr[3,2]);
	}
}
}
