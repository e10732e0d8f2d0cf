using System;
using System.Collections;

using melvania.processing.mflib.common;
using melvania.processing.mflib.resolve;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.processing.mflib.project
{
	/// <summary>
	/// The processed part of a project's scan: its areas (X0, X1, Y0, Y1 in angle units) and the
	/// subscene that filters them. Each area is cut out of the scan (MFArea) and resolved
	/// (MFResolve) once per chain; the processors of the area are fed by that resolver.
	/// </summary>
	public class MFScene
	{
		public MFProject		Parent;
		public MFSubscene		Subscene;
		public int				NAreas;
		public int[,]			Angles;
		/// <summary>
		///  Vertical step in angle units
		/// </summary>
		public double			VRes;

		private SphericalAngle[]	m_angles;
		private MFMakeScanParams	m_parm;
		private MFResolve[]			m_res;

		public MFScene( MFProject parent )
		{
			Parent	= parent;
		}

		public MFProject Project
		{
			get { return Parent; }
		}

		public void SetVRes( SphericalResolution vres )
		{
			VRes	= vres.UnitsPerPoint;
		}

		public void SetParams( MFMakeScanParams parm )
		{
			m_parm	= parm;
		}

		public SphericalAngle[] GetAnglesArea()
		{
			return m_angles;
		}

		/// <summary>
		/// The areas are recomputed when they change or when forceRecalc is set; null keeps the
		/// angles set before.
		/// </summary>
		public void SetAngles( SphericalAngle[] ang, bool forceRecalc )
		{
			if ( ang == null )
				ang	= m_angles;
			if ( !forceRecalc && m_angles != null && SameAngles( ang ) )
				return;
			m_angles	= ang;
			SetAreas( new ScanAreas( Project.PStart, Project.PEnd, ang ) );
			Subscene.SetAngles( Angles );
		}

		public void SetAnglesByMask( BitMask bm, ScanPicCS usc, bool forceRecalc )
		{
			ScanAreas sa	= new ScanAreas( bm, usc );
			m_angles	= new SphericalAngle[ 4 * sa.NAreas ];
			for ( int i = 0; i < 4 * sa.NAreas; i++ )
				m_angles[i]	= new SphericalAngle( sa.Angles[i / 4, i % 4] );
			SetAreas( sa );
			Subscene.SetAngles( bm, usc );
		}

		private bool SameAngles( SphericalAngle[] ang )
		{
			if ( ang.Length != m_angles.Length )
				return false;
			for ( int i = 0; i < ang.Length; i++ )
				if ( ang[i].Units != m_angles[i].Units )
					return false;
			return true;
		}

		private void SetAreas( ScanAreas sa )
		{
			ClearChain();
			Angles	= sa.Angles;
			NAreas	= Angles.Length / 4;
			if ( Subscene == null )
				Subscene	= new MFSubscene( this );
		}

		/// <summary>
		/// Feeds proc with the resolved points of area npart, cut from the scan's first pass.
		/// </summary>
		public void AddChain( int npart, MFProcessResolvedPoints proc, ArrayList heads )
		{
			if ( m_res == null )
				m_res	= new MFResolve[ NAreas ];
			if ( m_res[npart] == null )
			{
				MFResolve res	= new MFResolve( Project.Conf, Project.DCorr );
				res.SetParam( m_parm != null ? m_parm : Project.Parm.msParm );
				MFArea area	= new MFArea( Project.Conf, 0 );
				area.SetAngles( Angles[npart, 0], Angles[npart, 1], Angles[npart, 2], Angles[npart, 3], VRes );
				area.SetProcessor( res );
				Project.AddChain( 0, area, heads );
				m_res[npart]	= res;
			}
			m_res[npart].AddProcessor( proc );
		}

		public void ClearChain()
		{
			m_res	= null;
			if ( Subscene != null )
				Subscene.ClearChain();
		}

		/// <summary>
		/// Drops the chain, so the next computation reads the scan again.
		/// </summary>
		public void Invalidate()
		{
			ClearChain();
		}

		internal void SetTempDir( ReplaceFileName path )
		{
			if ( Subscene != null )
				Subscene.SetTempDir( path );
		}

		internal void PurgeResults()
		{
			if ( Subscene != null )
				Subscene.PurgeResults();
		}
	}
}
