using System.IO;

using melvania.processing.mflib.common;
using melvania.processing.mflib.project;
using norlania.lib.math.geom;

namespace melvania.processing.mflib.calib
{
	/// <summary>
	/// The express view a project keeps between calls, with the temporary file name reserved
	/// for it; Purge deletes that file.
	/// </summary>
	public class SavedRSPadCS
	{
		private string m_fname;
		private RSPadCS m_res;

		public SavedRSPadCS( string fname )
		{
			m_fname	= fname;
		}

		public bool Ready
		{
			get { return m_res != null; }
		}

		public RSPadCS Get()
		{
			return m_res;
		}

		public void SetResult( RSPadCS res )
		{
			m_res	= res;
		}

		/// <summary>
		/// The result stays in memory; the file records that the view was made.
		/// </summary>
		public void Save()
		{
			if ( Directory.Exists( Path.GetDirectoryName( m_fname ) ) )
				File.WriteAllText( m_fname, "" );
		}

		public void Clear()
		{
			m_res	= null;
		}

		public void Purge()
		{
			if ( File.Exists( m_fname ) )
				File.Delete( m_fname );
		}

		public void SetTempDir( ReplaceFileName path )
		{
			m_fname	= path( m_fname );
		}
	}

	/// <summary>
	/// Finds, on each scan line, the strongest amplitude step near the line from (p0, m0) to
	/// (p1, m1) (within dm of it); the result holds the pan and mirror angles of each step.
	/// </summary>
	public class MFFindContrastLine : MFProcessCheckedPoint
	{
		private readonly double m_p0, m_m0, m_p1, m_m1, m_dm;
		private readonly System.Collections.Generic.List<int[]> m_res = new System.Collections.Generic.List<int[]>();

		public MFFindContrastLine( double p0, double m0, double p1, double m1, double dm )
		{
			m_p0	= p0;
			m_m0	= m0;
			m_p1	= p1;
			m_m1	= m1;
			m_dm	= dm;
		}

		public override void Process( MFPtsLine pts )
		{
			int[,] p = pts.Points;
			int best = -1, bstep = 0;
			for ( int i = 0; i + 1 < pts.LPts; i++ )
			{
				if ( ( p[i, 0] & 2 ) == 0 || ( p[i + 1, 0] & 2 ) == 0 )
					continue;
				double m = m_p1 == m_p0 ? m_m0 : m_m0 + ( m_m1 - m_m0 ) * ( p[i, 1] - m_p0 ) / ( m_p1 - m_p0 );
				if ( System.Math.Abs( p[i, 2] - m ) > m_dm )
					continue;
				int step = System.Math.Abs( p[i + 1, 3] - p[i, 3] );
				if ( step > bstep )
				{
					bstep	= step;
					best	= i;
				}
			}
			if ( best >= 0 )
				m_res.Add( new int[] { p[best, 1], ( p[best, 2] + p[best + 1, 2] ) / 2 } );
		}

		public int[,] GetResult()
		{
			int[,] r = new int[m_res.Count, 2];
			for ( int i = 0; i < m_res.Count; i++ )
			{
				r[i, 0]	= m_res[i][0];
				r[i, 1]	= m_res[i][1];
			}
			return r;
		}

		public override void DoClose() { }

		public override void Abort() { }
	}
}
