using System;

using melvania.CorrLib;
using melvania.processing.mflib.common;
using melvania.processing.mflib.work;
using norlania.lib.math;
using norlania.lib.math.geom;
using norlania.lib.math.io;

namespace melvania.processing.mflib.makeproj
{
	/// <summary>
	/// Writes the exported resolved points of every area into one point file (PTB, or the
	/// spherical PTB for "spt"): coordinates through the deflector and the pack's correction, the
	/// amplitude as the intensity; a share of Percent of the points is kept.
	/// </summary>
	public class MFSavePoints : MFCollectResolvedPoints
	{
		private readonly string m_name;
		private readonly RayInfoEx m_conf;
		private MFSavePointCloudPack m_pack;
		private double m_percent = 1.0, m_acc;
		private PTBFileSave m_file;
		private IResultContainer m_proc;

		public MFSavePoints( string name, RayInfoEx conf )
		{
			m_name	= name;
			m_conf	= conf;
		}

		public void SetParam( MFFiltersParams filt, MFSavePointCloudPack pack, double percent )
		{
			m_pack		= pack;
			m_percent	= percent;
		}

		public void SetProc( IResultContainer proc )
		{
			m_proc	= proc;
		}

		public override void Process( MFResolvedPtsLine pts )
		{
			if ( m_file == null )
				m_file	= m_pack != null && m_pack.Fmt == "spt" ? new PTBFileSave( m_name, true ) : new PTBFileSave( m_name, m_pack != null ? m_pack.PTBRes : 1 );
			for ( int i = 0; i < pts.LPts; i++ )
			{
				MFResolvedPoint p = pts.Points[i];
				if ( ( p.Flag & MFResolvedPoint.FL_ACEPTED ) == 0 || ( p.Flag & MFResolvedPoint.FL_SMALLREJ ) != 0 || p.Dist == 0 )
					continue;
				m_acc	+= m_percent;
				if ( m_acc < 1.0 )
					continue;
				m_acc	-= 1.0;
				VD3 v;
				m_conf.Deflector.GetSinglePoint( p.AX, p.AY, p.Dist, out v );
				if ( m_pack != null && m_pack.CPt != null )
					v	= m_pack.CPt( v );
				m_file.AddPoint( v.X, v.Y, v.Z, p.Amp );
			}
		}

		public override void DoClose()
		{
			if ( m_file == null )
				Process( new MFResolvedPtsLine( 0, 0, 0 ) );
			m_file.Close();
			m_file	= null;
			if ( m_proc != null )
				m_proc.EndProcess( null );
		}

		public override void Abort()
		{
			if ( m_file != null )
				m_file.Close();
			m_file	= null;
		}
	}
}
