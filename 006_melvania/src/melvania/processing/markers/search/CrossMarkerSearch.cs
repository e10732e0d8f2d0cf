/*
 * Searches the amplitude layer "A" of a raster pad for cross-shaped markers by testing point
 * symmetry around each pixel at four scales. For each candidate it finds two arm directions and
 * keeps the best candidate within each radius-sized neighbourhood. GenMrkLayers sets m_R to a new
 * float layer before FindMarkers runs, so the search also writes a per-pixel score, and it resets
 * m_R to null afterwards. It then draws circles and arms into a target mask and writes a
 * grey-scale preview image.
 */
using System;
using System.Collections.Generic;

using System.Drawing;
using System.Drawing.Imaging;

using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.lib.Gen;

namespace melvania.processing.markers.search
{
	public class CrossMarkerSearch
	{
		/// <summary>
		/// Number of direction bins covering a half turn, so opposite directions fall into the same
		/// bin.
		/// </summary>
		const int LMDIR = 128;

		private RSPadCS m_RSP;
		private MemS m_Amp;
		private int m_NX, m_NY;

		private MemF m_R;
		private int m_ir;

		public CrossMarkerSearch( RSPadCS _rsp )
		{
			m_RSP = _rsp;
			m_NX = _rsp.RSP.Grid.NX;
			m_NY = _rsp.RSP.Grid.NY;
			m_Amp = (MemS)_rsp.RSP.GetBedArray( "A" );
		}

		public MarkerInPic[] FindMarkers( double _R, int _maxNMarkers )
		{
			LogWin.Default.LogMaint.WriteLine( "Search Markers NX={0}, NY={1}: Start!", m_NX, m_NY );

			// Builds a ring of 8 * jR offsets at radius _R from four rotated quarter arcs. For
			// example, _R = 10 gives jR = 7 and 56 offsets, and i = 0 gives the point (0, 10).
			int jR = (int)Math.Round( _R * Math.Sqrt( 0.5 ) );
			int[,] pp = new int[8*jR,2];
			for(int i=-jR; i<jR; i++ )
			{
				double _r1 = Math.Sqrt( _R*_R-i*i );
				int  _r = (int)Math.Round( _r1 );
				pp[i+jR,0] = i;	pp[i+jR,1] = _r;
				pp[i+jR+2*jR,0] = _r;  pp[i+jR+2*jR,1] = -i;
				pp[i+jR+4*jR,0] = -i;  pp[i+jR+4*jR,1] = -_r;
				pp[i+jR+6*jR,0] = -_r;  pp[i+jR+6*jR,1] = i;
			}
			List<MarkerInPic> _tmppks = new List<MarkerInPic>();
			int _npks = 0;

			// 1) search for cross
			m_ir = (int)(Math.Round( _R ));
			_mstat msa = new _mstat();
			double[] arr = new double[LMDIR];
			// The border of m_ir keeps the window inside the grid at scale 1; pixels with zero
			// amplitude are skipped and score 0.
			for(int i=m_ir; i<m_NX-m_ir; i++ )
			{
				for( int j=m_ir; j<m_NY-m_ir; j++ )
				{
					if( m_Amp[i,j] == 0 )
					{
						if( m_R != null )
							m_R[i,j] = 0;
						continue;
					}

					// Scales 1, 2, 4 and 8 stretch the same pattern; a scale is skipped when the
					// stretched window would leave the grid.
					for( int _is=1; _is<=8; _is*=2 )
					{
						if( i < _is*m_ir || i >= m_NX-_is*m_ir || j < _is*m_ir || j >= m_NY-_is*m_ir )
							continue;

						double _lc;
						msa.Init();
						for( int ip=0; ip<8*jR; ip++ )
						{
							int ii = pp[ip,0];
							int jj = pp[ip,1];
							int _lv = m_Amp[i+_is*ii, j+_is*jj];
							int _lm = m_Amp[i+_is*ii/2, j+_is*jj/2];
							int _l = m_Amp[i-_is*ii, j-_is*jj];
							// Each ring point is compared with the point at half its offset and
							// with its mirror through the centre; a cross gives small differences
							// for both.
							msa.Add( _lv, _lm, _l );
						}
						_lc = msa.Get();
						// The quick ring test rejects most pixels before the full window test.
						if( _lc > 2.5 )
							continue;

						for( int ii=0; ii<LMDIR; ii++ )
							arr[ii] = 0;
						double _mav = msa.GetAvg();
						msa.Init();
						double _lv2;
						for( int ii=-m_ir; ii<=m_ir; ii++ )
						{
							for( int jj=-m_ir; jj<=m_ir; jj++ )
							{
								int _lmm, _lml;
								_lv2 = m_Amp[i+_is*ii, j+_is*jj];
								if( ii != 0 || jj != 0 )
								{
									// Maps the offset angle to a bin modulo a half turn: (0,1)
									// gives 64, (1,0) and (-1,0) both give 0, and (1,-1) gives -32
									// + 128 = 96.
									_lmm = (int)Math.Round(Math.Atan2(jj, ii)/Math.PI*LMDIR)%LMDIR;
									if( _lmm < 0 )
										_lmm += LMDIR;
									arr[_lmm] += _lv2-_mav;
								}
								_lmm = m_Amp[i+_is*ii/2, j+_is*jj/2];
								_lml = m_Amp[i-_is*ii, j-_is*jj];
								msa.Add( _lv2, _lmm, _lml );
							}
						}
						_lc = msa.Get();
						if( m_R != null )
							m_R[i,j] = (float)(_lc < 0.001? 1.0E6: 1000.0/_lc);
						if( _lc > 0.8 )
							continue;
						int _da, _db;
						GetBnd( arr, out _da, out _db );

						MarkerInPic pk = new MarkerInPic();
						pk.ix = i;
						pk.iy = j;
						pk.da = _da;
						pk.db = _db;
						pk.val = _lc;

						bool _qn = true;
						for( int ipk = 0; ipk < _npks; ipk++ )
						{
							// A candidate closer than _R to a kept peak replaces that peak only if
							// its score is lower; otherwise it is dropped.
							if( _tmppks[ipk].Dist2( ref pk ) < _R*_R )
							{
								if( _tmppks[ipk].val > _lc )
									_tmppks[ipk] = pk;
								_qn = false;
								break;
							}
						}
						if( _qn )
						{
							_tmppks.Add( pk );
							_npks++;
						}
					}
				}
			}
			LogWin.Default.LogMaint.WriteLine( "Search Markers pres={0}: Ready!", _npks );
			if( _npks <= _maxNMarkers )
				return _tmppks.ToArray();
			// Lower val means better symmetry, so sorting ascending keeps the best _maxNMarkers
			// peaks.
			_tmppks.Sort( delegate( MarkerInPic a, MarkerInPic b ) { return a.val.CompareTo(b.val); } );
			return _tmppks.GetRange( 0, _maxNMarkers ).ToArray();
		}

		public RSPadCS GenMrkLayers( double _R, int _nmarkers )
		{
			RSPadM _rsp = new RSPadM( m_RSP.RSP.Grid );
			_rsp.AddBedB( "bUserMask", m_RSP.RSP.GetBedBitMask( "bUserMask" ) );
			_rsp.AddBedA( "A", m_RSP.RSP.GetBedArray( "A" ) );
			BitMask _msk = _rsp.AddBedB( "bTarget" );
			m_R = _rsp.AddBedF( "R" );
			MarkerInPic[] pxx = FindMarkers( _R, _nmarkers );
			for(int i=0; i<pxx.Length; i++)
			{
				MarkerInPic mp = pxx[i];
				int cx = mp.ix, cy = mp.iy;
				// Bin indices turn back into angles by multiplying with π / LMDIR.
				double _ua = mp.da*Math.PI/LMDIR;
				double _ub = mp.db*Math.PI/LMDIR;
				int _iR = 32;
				// Draws a circle of radius 32 pixels in 0.03 rad steps, then two arm lines through
				// the centre; negative _i reaches the opposite side.
				for( double _u=0; _u<Math.PI*2; _u += 3e-2 )
					VSet( _msk, cx, cy, _iR, _u );
				for( int _i=-_iR; _i<=_iR; _i++ )
				{
					VSet( _msk, cx, cy, _i, _ua );
					VSet( _msk, cx, cy, _i, _ub );
				}
			}

			using( Bitmap _bmp = new Bitmap( m_NX, m_NY, PixelFormat.Format24bppRgb ) )
			{
				for( int i=0; i<m_NX; i++ )
					for( int j=0; j<m_NY; j++ )
					{
						int vv = m_Amp[i,j];
						bool _ismk = _msk[i,j];
						// Amplitude is square-root compressed and clipped to 255; for example,
						// 10000 gives sqrt(32768) ≈ 181.
						vv = Math.Min( (int)Math.Sqrt( Math.Max(vv,0)*3.2768 ), 255 );
						Color _clr = _ismk? Color.Red: Color.FromArgb( vv, vv, vv );
						// Rows are flipped so j = 0 is drawn at the bottom.
						_bmp.SetPixel( i, m_NY-1-j, _clr );
					}
				// The relative path is resolved against the process's current directory.
				_bmp.Save( "markers.png", ImageFormat.Png );
			}
			m_R = null;
			return new RSPadCS( _rsp, m_RSP.CS );
		}

		private void VSet( BitMask mmask, int ix, int iy, int R, double v )
		{
			// Sets one mask bit at polar offset (R, v) from the centre; points outside the grid
			// are dropped.
			int _ddx = (int)Math.Round( R*Math.Cos(v) );
			int _ddy = (int)Math.Round( R*Math.Sin(v) );
			if( InPic( ix+_ddx, iy+_ddy ) )
				mmask.SetBit( ix+_ddx, iy+_ddy );
		}

		bool InPic( int x, int y )
		{
			return x >= 0 && x < m_NX && y >= 0 && y < m_NY;
		}

		// helper functions
		// find the borders
		static void GetBnd( double[] arr, out int a, out int b )
		{
			// Averages the non-empty bins, then runs a cumulative sum of their deviations. a is
			// the bin where the sum is lowest and b the bin where it is highest; each stays 0 if
			// the sum never goes below or above zero.
			int ll = arr.Length;
			int _np = 0;
			double _av = 0;
			foreach( double _vv in arr )
			{
				if( _vv != 0 )
				{
					_np ++;
					_av += _vv;
				}
			}
			if( _np != 0 )
				_av /= _np;
			a = b = 0;
			double v1 = 0;
			double v2 = 0;
			double vs = 0;
			for(int i=0; i<ll; i++)
			{
				double _v = arr[i];
				if( _v != 0 )
				{
					vs += _v-_av;
					if( vs < v1) { v1 = vs; a=i;}
					if( vs > v2) { v2 = vs; b=i;}
				}
			}
		}

		// Helper Structures
		/// <summary> mstat is a structure to compute the statistics of “symmetry”</summary>
		private class _mstat
		{
			/// <summary>a statistical type to compute the moments</summary>
			private double m_s1, m_s2, m_ssym, m_sscl;
			private int m_np;
			internal void Init()
			{
				m_s1 = m_s2 = m_ssym = m_sscl = 0;
				m_np = 0;
			}
			internal void Add( double _m, double _ms, double _mc )
			{
				m_s1 += _m;
				m_s2 += _m*_m;
				m_ssym += (_m - _ms)*(_m - _ms);
				m_sscl += (_m - _mc)*(_m - _mc);
				m_np ++;
			}
			/// <summary> The “symmetry” is estimated as a quotient of the deviation sums over the variance </summary>
			internal double Get()
			{
				// The denominator is the sum of squared deviations from the mean, floored at 1e-6
				// to avoid division by zero on a flat patch.
				double _msq = Math.Max( m_s2 - m_s1*m_s1/m_np, 0.000001 );
				return (m_ssym + m_sscl) /_msq;

			}
			internal double GetAvg()
			{
				// An empty accumulator returns the fixed value 10000 instead of dividing by zero.
				if( m_np > 0 )
					return m_s1/m_np;
				return 10000;
			}
		}

	}
}
