/*
 * Rasterizes resolved scan points onto a spherical angle grid, filling its amplitude bed "A" and
 * distance bed "D". The constructor creates those beds when they are missing and marks every row
 * of the crossing cache as empty. Each Process call takes one scan line and projects its points
 * through the deflector. For each grid row crossed between two successive points, it records where
 * the line crossed. Cells between that crossing and the previous line's crossing in the same row
 * are filled by linear interpolation. DoClose releases the arrays and hands the grid to the result
 * container.
 */
using System;
using melvania.lib.Gen;
using melvania.CorrLib;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.processing.mflib.common;

namespace melvania.processing.mflib.work
{
	public class MFCatchSphPic:MFProcessResolvedPoints
	{
		#region private data

		RSPadM	res;
		IResultContainer	m_ressv;
		/// <summary>
		/// Where the previous scan line crossed a grid row: fractional column adx, floored column
		/// idx (-2 when none), and the amplitude and distance there.
		/// </summary>
		struct LPt{public int idx; public double adx, Amp, Dist;}
		LPt[]	lastline;
		bool	IsBack;
		int		m_mirrmask;
		int		NX, NY;
		MemS	Amp;
		MemI	Dist;

		SphericalRayDeflector	defl;
		IAmpCorrector			iadj;
		int						npts;

		#endregion

		public MFCatchSphPic(RSPadM _res, int _mirrmask, bool _IsBack, SphericalRayDeflector _defl, IAmpCorrector _adj, IResultContainer _rsv)
		{
			NX=_res.Grid.NX;
			NY=_res.Grid.NY;
			res=_res;
			m_ressv=_rsv;
			IsBack=_IsBack;
			m_mirrmask=_mirrmask;
			defl=_defl;
			iadj=_adj;

			lastline=new LPt[NY];
			for (int i=0; i<NY; i++)
				lastline[i].idx=-2;

			if (!res.HasBed("A"))
				res.AddBedS("A");
			if (!res.HasBed("D"))
				res.AddBedI("D");
			Amp=(MemS)res.GetBedArray("A");
			Dist=(MemI)res.GetBedArray("D");
		}

		public override void Process(MFResolvedPtsLine pts)
		{
			int			iox=-2;
			double		dox=0, doy=0, dz=0, da=0;

			double		ox, oy;

			for (int i=0; i<pts.LPts; i++)
			{
				int flag=pts.Points[i].Flag;
				if ((flag&2)==0)
				{
					iox=-2;
					continue;
				}
				int	az=pts.Points[i].AX;
				int	el=pts.Points[i].AY;
				int	d=pts.Points[i].Dist;
				// A non-negative az passes only when mask bit 1 is set, and a negative az only
				// with bit 2.
				if (((az>=0 ? 1 : 2) & m_mirrmask)==0)
					continue;

				VD3		to;
				VD3		pin=defl.GetPointByFS(az, el, d);
				defl.ToProj(ref pin, out to);
				ox=to.X-res.Grid.X0;
				// The back side shifts longitude by half a turn before it is wrapped into one
				// turn.
				if (IsBack)
					ox+=MyMath.M_2PI/2;
				ox=MyMath.Fraction(ox,MyMath.M_2PI);
				oy=to.Y+Math.PI/2-res.Grid.Y0;
				double	xx=ox/res.Grid.DX;
				double	yy=oy/res.Grid.DY;
				double	zz=to.Z;
				double	aa=pts.Points[i].Amp;
				if (iadj!=null)
					aa=iadj.GetAdjustedAmplitude((int)zz, (int)aa);
				if (yy>NY || yy<-1 || xx>NX || xx<-1)
				{
					iox=-2;
					continue;
				}
				npts++;
				int iy=(int)Math.Floor(yy);
				// Successive points join only when their floored rows differ by less than 4. For
				// example, iox=3 and iy=5 cross rows 4 and 5; at row 4, with yy=5.5 and doy=3.2,
				// r=0.652 of the way back toward the previous point.
				if (iox!=-2 && MyMath.IAbs(iy-iox)<4)
				{
					int	i0=Math.Max(iox,iy), i1=Math.Min(iox,iy)+1;
					for(int ig=i1; ig<=i0; ig++)
					{
						double	r=(ig-yy)/(doy-yy);
						double	aax=zz+r*(dz-zz);
						double	ia=aa+r*(da-aa);
						double	ixd=xx+r*(dox-xx);
						int		iix=(int)Math.Floor(ixd);
						if (iix<-1 || iix>=NX)
							continue;
						int	oldx=lastline[ig].idx;
						// A row is filled only when its previous crossing lies within 8 columns;
						// columns min+1 through max are interpolated between the two crossings.
						if (oldx!=-2 && MyMath.IAbs(oldx-iix)<8)
						{
							int	j0=Math.Max(oldx,iix), j1=Math.Min(oldx,iix)+1;
							for (int jx=j1; jx<=j0; jx++)
							{
								double	rr=(jx-ixd)/(lastline[ig].adx-ixd);
								double	caa=ia+rr*(lastline[ig].Amp-ia);
								double	cd=aax+rr*(lastline[ig].Dist-aax);
								// Amplitude is scaled down by 65536 before it is stored as a
								// short.
								Amp[jx,ig]=(short)MyMath.Round(caa/65536);
								Dist[jx,ig]=MyMath.IRound(cd);
							}
						}
						lastline[ig].idx=iix;
						lastline[ig].adx=ixd;
						lastline[ig].Amp=ia;
						lastline[ig].Dist=aax;
					}
				}
				dox=xx;
				doy=yy;
				dz=zz;
				da=aa;
				iox=iy;
			}
		}

		public override void Abort()
		{
			DoClose();
			// After Abort, GetResult returns null.
			res=null;
		}
		public override void DoClose()
		{
			LogWin.Default.LogMaint.WriteLine("SphPicture: npts={0}, IsBack={1}",npts,IsBack);
			Amp=null;
			Dist=null;
			lastline=null;
			if (m_ressv!=null)
				m_ressv.EndProcess(res);
		}
		public RSPadM	GetResult()
		{
			return res;
		}
	}
}
