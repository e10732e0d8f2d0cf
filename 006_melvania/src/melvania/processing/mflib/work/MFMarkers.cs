/*
 * Collects the resolved point lines of one marker area and, once closed, passes them to a marker
 * search chosen by the area's mode. Process copies each line into a list until IsComplete is set.
 * DoClose runs the search and derives normal angles for the markers found. In mode 5 it also wraps
 * the returned grid into a drawing.
 */
using System;
using System.Collections;
using System.Diagnostics;
using AGeom = norlania.lib.math.geom;
using Cmn = melvania.processing.mflib.common;
using melvania.processing.mflib.common;
using norlania.lib.math;
using norlania.lib.math.geom;
using norlania.lib.math.io;

namespace melvania.processing.mflib.work
{
	public class MFMarkers:Cmn.MFProcessResolvedPoints
	{
		ArrayList arr;
		int an0, npts;
		double dx;
		int nline;
		public MarkerAA[] Res;
		public	MarkerDrawing	MInfo;
		melvania.lib.Interfaces.IRayDeflector		corr;	// корректор
		MFMarkerInfo	m_info;
		double			m_hres;
		double			m_vres;

		bool			m_saveRSP;

		public MFMarkers(
			melvania.CorrLib.RayInfoEx conf,
			SphericalResolution hres,
			SphericalResolution vres,
			MFMarkerInfo info,
			bool saveRSP 
			)	// конструктор
		{
			arr=new ArrayList();
			nline=0;
			corr=conf.Deflector;
			m_info=info;
			m_hres = hres.UnitsPerPoint;
			m_vres = vres.UnitsPerPoint;
			m_saveRSP = saveRSP;
		}

		public override void Process(Cmn.MFResolvedPtsLine pts)	// обработка одной строки в цикле
		{
			if (IsComplete)	// больше не надо
				return;
			if (nline==0)
			{
				an0=pts.X0;
				dx=pts.DX;
				npts=pts.LPts;
			}
			// Every line is copied using the point count of the first line, so a longer line is
			// truncated.
			MFResolvedPoint[] st=new MFResolvedPoint[npts];
			for (int i=0; i<npts; i++)
				st[i]=pts.Points[i];
			arr.Add(st);
			nline++;
		}

		public override void DoClose()
		{
			if (nline<8)
			{
				// Area angles use 2^32 units per full turn, so a0=2^30 prints as 90.00.
				double gradunit=360d/4294967296d;
				Console.WriteLine("Empty area: Name={5}, type={4}, angles=[{0:F2},{1:F2},{2:F2},{3:F2}]",
					m_info.a0*gradunit, m_info.a1*gradunit, m_info.a2*gradunit, m_info.a3*gradunit, m_info.Mode, m_info.Name);
				Res=new MarkerAA[0];
				return;
			}
			RSPadM res=null;
			// Modes other than 2 to 5 leave Res null, and the angle loop below is then skipped.
			switch (m_info.Mode)
			{
				case 5:
				{
					CheckMarkers5	cm=new CheckMarkers5(arr,nline,npts,corr,m_info);
					Res=cm.FindBestMarkers(out res);
				}
				break;

				case 4:
				{
					CheckMarkers4	cm=new CheckMarkers4(arr,nline,npts,corr,m_info);
					Res=cm.FindBestMarkers();
				}
				break;

				case 2:
				case 3:
				{
					CheckMarkers3	cm=new CheckMarkers3(arr,nline,npts,corr,m_hres,dx,m_saveRSP, m_info);
					Res=cm.FindBestMarkers();
					if (m_saveRSP)
						MInfo = cm.GetInfo();
				}
				break;
			}
			// NormH is the signed horizontal angle from the point's XY direction to the reversed
			// normal's, taken as atan2 of cross and dot products. NormV applies the same method to
			// their elevations.
			if (m_info.Mode!=5 && Res!=null)
				foreach(MarkerAA mp in Res)
				{
					AGeom.VD3	nrm = mp.Norm;
					nrm.NMul(-1);
					AGeom.VD3	p3d = mp.Point3D;
					mp.NormH = Math.Atan2(-nrm.Y*p3d.X+nrm.X*p3d.Y, nrm.X*p3d.X+nrm.Y*p3d.Y);
					double	rxy = MyMath.pyth(nrm.X,nrm.Y);
					double	pxy = MyMath.pyth(p3d.X,p3d.Y);
					mp.NormV = Math.Atan2(nrm.Z*pxy-rxy*p3d.Z, nrm.Z*p3d.Z+rxy*pxy);
					mp.NormAngle = nrm.Angle(ref p3d);
				}
			// Only mode 5 sets res, so only that mode builds a drawing here, and only if MInfo is
			// still unset.
			if (MInfo==null && res!=null)
			{
				MInfo = new MarkerDrawing();
				MInfo.RSP = new RSPadCS(res, ScanPicCS.FromGridRect(res.Grid));
			}
		}
		public override void Abort() {}
	}
}
