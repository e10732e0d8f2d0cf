using System;
using System.Collections.Generic;

namespace melvania.processing.mflib.resolve
{
	/// <summary>
	/// Collects points of the unit torus [0,1)^n and finds the one with most neighbours within
	/// RADIUS in every coordinate (distances wrap around).
	/// </summary>
	public class FindDensePoint
	{
		const int MAXPOINTS = 2000;
		const double RADIUS = 0.05;

		private readonly int m_n;
		private readonly List<double[]> m_pts = new List<double[]>();

		public FindDensePoint( int n )
		{
			m_n	= n;
		}

		public bool IsFull()
		{
			return m_pts.Count >= MAXPOINTS;
		}

		public void AddPoint( double[] v )
		{
			if ( !IsFull() )
				m_pts.Add( (double[])v.Clone() );
		}

		/// <summary>
		/// The densest point (all 0.5 when none was added); best is the share of the points near it.
		/// </summary>
		public double[] GetBestArea( out double best )
		{
			double[] res = new double[m_n];
			for ( int k = 0; k < m_n; k++ ) res[k] = 0.5;
			int bcnt = -1;
			foreach ( double[] a in m_pts )
			{
				int cnt = 0;
				foreach ( double[] b in m_pts )
				{
					bool near = true;
					for ( int k = 0; k < m_n && near; k++ )
					{
						double d = Math.Abs( a[k] - b[k] );
						near = Math.Min( d, 1 - d ) <= RADIUS;
					}
					if ( near ) cnt++;
				}
				if ( cnt > bcnt )
				{
					bcnt	= cnt;
					res		= a;
				}
			}
			best	= m_pts.Count == 0 ? 0 : (double)bcnt / m_pts.Count;
			return (double[])res.Clone();
		}
	}
}
