using System;
using System.Collections.Generic;
using System.Linq;

using norlania.lib.Internal;
using norlania.lib.math;

using melvania.lib.Gen;
using norlania.lib.math.geom;
using melvania.processing.markers.search;

namespace melvania.processing.markers.align {
	/// <remarks>
	/// Find and sort Rectangular markers
	/// </remarks>
	public class AlignRectMarkers {

		/// <summary>
		/// Find Stripe Maintenance Markers by the given picture
		/// </summary>
		/// <param name="_base">Base set of markers</param>
		/// <param name="_rsp">Interface to picture</param>
		/// <param name="_bref">Base markers names</param>
		/// <returns>found markers to the base sequence</returns>
		public static int[,] Find2DMarkersByBase(MarkerAA[] _base, RSPadCS _rsp, out string[] _bref) {
			CrossMarkerSearch _srch = new CrossMarkerSearch(_rsp);
			// Asks for half again as many candidates as there are base markers, so that missed or
			// spurious detections still leave enough for matching.
			MarkerInPic[] _mrks = _srch.FindMarkers(7, _base.Length*3/2);
			int[,] _xy = ConvertPoints(_mrks, _rsp.CS);	// Positions in HPos-VPos
			// Each base marker gives two rows, direct and reflected, so a pair index from the
			// matcher is halved to recover the marker.
			int[,] _sph = ExtractDoubleSphAngles(_base);		// [f,sp], sp<0 <=> sph < 0
			Constellations2DResult _rpt = Constellations2D.FindCorrespondence(_sph, _xy);
			LogWin.Default.LogMaint.WriteLine("Corr2D Result: DX={0:F0}, DY={1:F0}, NPairs={2}, Qual={3:F0}", 
				_rpt.DX/3314.017975308642, _rpt.DY/3314.017975308642, _rpt.NPairs, _rpt.Qual);
			int _pt = _rpt.NPairs;
			_bref = new string[_pt];
			int[,] _hv = new int[_pt, 2];
			for (int i=0; i<_pt; ++i) {
				// Pairs[i,0] indexes the doubled angle table; halving maps rows 2*k and 2*k+1
				// back to base marker k.
				_bref[i] = _base[_rpt.Pairs[i,0]/2].Name;
				int j = _rpt.Pairs[i,1];
				_hv[i, 0] = _xy[j, 0];
				_hv[i, 1] = _xy[j, 1];
				}
				
			return _hv;
		}

		/// <summary>
		/// Simple search for best shift
		/// </summary>
		/// <param name="_rsp"></param>
		/// <param name="_nmarkers"></param>
		/// <returns></returns>
		public static FindBestAXResult FindBestAX(RSPadCS _rsp, int _nmarkers) {
			CrossMarkerSearch _srch = new CrossMarkerSearch(_rsp);
			MarkerInPic[] _mrks = _srch.FindMarkers(7, _nmarkers);
			int[,] _xy = ConvertPoints(_mrks, _rsp.CS);	// Positions in HPos-VPos
			
			int _n = _mrks.Length;
			// Prepare pairs
			double[] _pt = new double[_n * (_n-1)];
			int np = 0;
			int _wb = 4000000;
			int _wh = Int32.MinValue;		// mid-stripe width
			for (int i = 1; i<_n; ++i) {
				for (int j = 0; j<i; ++j) {
					// d is the horizontal gap minus the stripe offset _wh; only pairs whose gap
					// lies within _wb of that offset are counted.
					int d = _xy[i, 0] - _xy[j, 0] - _wh;
					if (MyMath.IAbs(d) < _wb) {
						d = (_xy[i, 1] + _xy[j, 1])/2;
						// Each accepted pair adds two candidate shifts, its mid height and the
						// same value moved by _wh, so np grows by two per pair and stays within
						// n*(n-1).
						_pt[np++] = d;
						_pt[np++] = d + _wh;
						}
					}
				}
			// Find best value
			int _ks = Math.Min(_n/2, (int) Math.Sqrt(np));
			double _bst, _wd;
			AlignMarkersForMaint.GetDShift(_pt, np, _ks, out _bst, out _wd);
			// _bm is the alternative shift one stripe offset away; both candidates are scored
			// below and the lower profile error wins.
			double _bm = _bst + _wh;
			// Check if another is better
			double _w0 = 4.175662648888889e+08;
			double _w1, _e1;
			double[] _s1 = GetHorAvgAmp(_rsp, _bst-_w0, _bst+_w0, out _w1, out _e1);
			double _w2, _e2;
			double[] _s2 = GetHorAvgAmp(_rsp, _bm-_w0, _bm+_w0, out _w2, out _e2);
			// The lower RMS error across stripes is taken as the better alignment, and its step
			// and profile are kept with it.
			if (_e2 < _e1) {
				_bst = _bm;
				_w1 = _w2;
				_e1 = _e2;
				_s1 = _s2;
				}
			// Output
			FindBestAXResult _rs = new FindBestAXResult();
			_rs.Qual = _e1;
			// Returned with the opposite sign of the found shift.
			_rs.dAX = -MyMath.IRound(_bst);
			int i1, i2;
			GetMarkerBounds(_s1, out i1, out i2);
			// Stripe indices are turned back into coordinates relative to the window start
			// _bst-_w0, using the stripe step _w1.
			_rs.RMarker1 = (int) (long) (_w1*i1 - _w0);
			_rs.RMarker2 = (int) (long) (_w1*i2 - _w0);
			
			// Norm Relative to AX
			double _ax = 0.00030174851417541504;
			LogWin.Default.LogMaint.WriteLine("Width={0:F0} arcsec, Qual={1} un, dAX={2:F0}, Mrk1={3:F0}, Mrk2={4:F0}",
				_wd*_ax, _rs.Qual, _rs.dAX*_ax, _rs.RMarker1*_ax, _rs.RMarker2*_ax);
			return _rs;
		}
		
		/// <summary>
		/// Remove small values before and aftee of the spectrum window
		/// </summary>
		/// <param name="stat"></param>
		/// <param name="mar0"></param>
		/// <param name="mar1"></param>
		private static void GetMarkerBounds(double[] stat, out int mar0, out int mar1) {
			int _len = stat.Length;
			double mn = Double.MaxValue;
			double mx = Double.MinValue;
			int ix = 0;
			// Find maximum and minmal values
			for (int i=0; i<_len; ++i) {
				// Zero entries are taken as empty stripes and ignored for the minimum, maximum and
				// threshold.
				if (stat[i] != 0) {
					mn = Math.Min(mn, stat[i]);
					if (stat[i]>mx) {
						mx = stat[i];
						ix = i;
						}
					}
				}
			// Middle level
			double md = (mn+mx)/2;
			mar0 = mar1 = ix;
			// Zeros do not stop the walk, so gaps inside the peak are bridged; mar0 can end at -1
			// and mar1 at _len.
			for (; mar0>=0 && (stat[mar0] == 0 || stat[mar0]>md); --mar0);
			for (; mar1<_len && (stat[mar1] == 0 || stat[mar1]>md); ++mar1);
			// Reduce window by 20%
			int _r = (mar1-mar0)/5+1;
			mar0 += _r;
			mar1 -= _r;
		}
		
		/// <summary>
		/// Extract avg value for each stripe, plus across (RMS) error
		/// </summary>
		/// <param name="_rsp">Interface to the picture</param>
		/// <param name="y0">Start coordinate in rotated vertical direction</param>
		/// <param name="y1">End coordinate in rotated vertical direction</param>
		/// <param name="stp">step in direction between points</param>
		/// <param name="sderr">Average error of the profile</param>
		/// <returns></returns>
		private static double[] GetHorAvgAmp(RSPadCS _rsp, double y0, double y1, out double stp, out double sderr) {
			IScanPicCS _iscs = _rsp.CS;
			// Range of directional stripes
			int s0 = _iscs.GetStripeId(y0);
			int s1 = _iscs.GetStripeId(y1);
			List<double> _lst = new List<double>();
			// Loop through all the stripes
			MemS Am = (MemS) _rsp.RSP.GetBedArray("A");
			double _v2 = 0;
			int _nv = 0;
			// Stripe ids wrap around, so the loop steps through NormStripeId and only ends when it
			// lands exactly on s1.
			for (int i=s0; i!=s1; i=_iscs.NormStripeId(i+1)) {
				int dx0, dx1, dy0, dy1;
				_iscs.GetStripeInfo(i, out dx0, out dx1, out dy0, out dy1);
				double v = 0;
				for (int dx = dx0; dx<dx1; ++dx) {
					v += Am[dx, dy0];
					}
				// If dx0 equals dx1 the stripe is empty and this division gives NaN.
				v /= dx1-dx0;
				double e = 0;
				for (int dx = dx0; dx<dx1; ++dx) {
					e += MyMath.sqr(Am[dx, dy0]-v);
					}
				_v2 += e / (dx1-dx0);
				// The stored value is the mean amplitude across the stripe.
				_lst.Add(v);
				++_nv;
				}
			// Step is the coordinate span per stripe; with no stripes the count is zero and the
			// result is infinite.
			stp = (y1-y0)/_lst.Count;
			sderr = Math.Sqrt(_v2/_nv);
			return _lst.ToArray();
			}
		
		/// <summary>
		/// For each marker produce coned and azimuth angle twice: direct and reflected
		/// </summary>
		/// <param name="_base"></param>
		/// <returns></returns>
		private static int[,] ExtractDoubleSphAngles(MarkerAA[] _base) {
			int np = _base.Length;
			int[,] _coords = new int[2*np, 2];
			for (int i=0; i<np; ++i) {
				VD3 _pt = _base[i].Point3D;
				double r, phi, az;
				MyMath.ToSphere(_pt.X, _pt.Y, _pt.Z, out r, out phi, out az);
				// Cone angle scaled to the same integer units the 2D matcher uses for picture
				// positions.
				int _phi = (int) (long) (phi*6.835652755764316e+08);
				// Azimuth becomes a fraction of a full turn, shifted by a quarter turn, then
				// scaled by 2^32 so that casting to int wraps it across the full 32-bit range.
				int _az = (int) (long) ((az/(Math.PI*2) + 1/4.0) * 4294967296.0);
				_coords[2*i+0,0] = _phi;
				_coords[2*i+0,1] = _az;
				// Reflected copy: adding Int32.MinValue moves the cone angle by half the integer
				// range and the azimuth is negated.
				_coords[2*i+1,0] = _phi + Int32.MinValue;
				_coords[2*i+1,1] = -_az;
				}
			return _coords;
			}
		
		/// <summary>
		/// Convert array of representative points of the given found markers to the screen coordinates
		/// </summary>
		/// <param name="_mrks">Found markers</param>
		/// <param name="_CS">Screen interface</param>
		/// <returns>Array of the representative points in Hor-Ver coordintes</returns>
		private static int[,] ConvertPoints(MarkerInPic[] _mrks, IScanPicCS _CS) {
			int n = _mrks.Length;
			int[,] _coords = new int[n, 2];
			for (int i=0; i<n; ++i) {
				double x, y;
				_CS.GetUV(_mrks[i].ix, _mrks[i].iy, out x, out y);
				// Truncated toward zero through long, unlike Find3DMarkersByBase, which rounds.
				_coords[i, 0] = (int) (long) x;
				_coords[i, 1] = (int) (long) y;
				}
			return _coords;
			}
		
		/// <summary>
		/// Convert found markers to the screen coordinates
		/// </summary>
		/// <param name="_mrks">Found markers</param>
		/// <returns>[Hor, Ver] coordinnates of the representative points</returns>
		private static int[,] ExtractXY(MarkerInPic[] _mrks) {
			int n = _mrks.Length;
			int[,] _coords = new int[n, 2];
			for (int i=0; i<n; ++i) {
				_coords[i, 0] = _mrks[i].ix;
				_coords[i, 1] = _mrks[i].iy;
				}
			return _coords;
			}
		
		/// <summary>
		/// Fix positions of markers on the picture and return 3D points for them
		/// </summary>
		/// <param name="_mrks">Found markers on the screen</param>
		/// <param name="_rsp">Interface to the picture</param>
		/// <param name="_dcorr">Constant distance shift</param>
		/// <param name="_WL">Scan wave length</param>
		/// <param name="_useAngle">True => distance is not measured near the marker</param>
		/// <returns>Markers with 3D points defined</returns>
		
		public static MarkerAA[] GetAvgPoints(int[,] _mrks, RSPadCS _rsp, double _dcorr, double _WL, bool _useAngle) {
			int n = _mrks.GetLength(0);
			MemS _Am = (MemS) _rsp.RSP.GetBedArray("A");
			MemI _Dis = (MemI) _rsp.RSP.GetBedArray("D");
			LogWin.Default.Log.WriteLine("Found Markers:");
			MarkerAA[] _rs = new MarkerAA[n];
			
			for (int i = 0; i < n; i++) {
				int hpos = _mrks[i, 0];
				int vpos = _mrks[i, 1];
				double dist = _dcorr;
				if (!_useAngle) {
					// The range window is half the wavelength; readings further than that from the
					// first cluster's mean go into a second cluster.
					dist += AveDist(_Am, _Dis, hpos, vpos, (int) _WL/2);
					// Distances at or below zero are moved up by one wavelength, because the range
					// reading is ambiguous by a whole wavelength.
					if (dist <= 0) {
						dist += _WL;
						}
					}
				VD3 hv = _rsp.CS.GetPoint(hpos, vpos, dist);
				// Names are "$" plus the row index; FindMCorr and CombineMarkerArray parse that
				// index back out, so the format must stay the same.
				_rs[i] = new MarkerAA("$"+i, hv.X, hv.Y, hv.Z, MarkerType.Rectangular);
				}
			return _rs;
			}

		/// <summary>
		/// Find markers and merge close pairs
		/// </summary>
		/// <param name="_rsp">Interface to the picture</param>
		/// <param name="_nmarkers">Number of markers to search</param>
		/// <returns></returns>
		public static MarkerAA[] GetMarkerPairs(RSPadCS _rsp, int _nmarkers) {
			CrossMarkerSearch _srch = new CrossMarkerSearch(_rsp);
			MarkerInPic[] _mrks = _srch.FindMarkers(7, _nmarkers);
			int[,] _xy = ExtractXY(_mrks);
			MarkerAA[] _mp2 = GetAvgPoints(_xy, _rsp, 0, 4294967296.0, false);
			// Only markers with a partner closer than 10000 are kept; each pair becomes one marker
			// at their midpoint.
			return UnifyMarkers(_mp2, 10000, false);
			}
		
		/// <summary>
		/// Find Stripe Maintenance Markers by the given picture
		/// </summary>
		/// <param name="_rsp">Interface to picture</param>
		/// <param name="_mbase">Base set of markers</param>
		/// <param name="_dbl">True => double (up, down) search</param>
		/// <param name="_bref">Base markers names</param>
		/// <returns>found markers to the base sequence</returns>
		public static int[,] Find3DMarkersByBase(MarkerAA[] _mbase, RSPadCS _rsp, bool _dbl, out string[] _bref) {
			CrossMarkerSearch _srh = new CrossMarkerSearch(_rsp);
			var _mrk = _srh.FindMarkers(7, _mbase.Length*3/2);
			int[,] _xy = ExtractXY(_mrk);
			// Both matching modes are run and the one with more matched markers is kept; on a tie
			// position matching is used.
			MarkerAA[,] _s1 = FindMCorr(_mbase, _rsp, _xy, true, _dbl);
			MarkerAA[,] _s2 = FindMCorr(_mbase, _rsp, _xy, false, _dbl);
			MarkerAA[,] _sts;
			if (_s1.GetLength(0)>_s2.GetLength(0)) {
				LogWin.Default.LogMaint.WriteLine("Selected UseAngle, {0} markers", _s1.GetLength(0));
				_sts = _s1;
				}
			else {
				LogWin.Default.LogMaint.WriteLine("Selected UsePosition, {0} markers", _s2.GetLength(0));
				_sts = _s2;
				}
			// Convert to [g,h]
			int nr = _sts.GetLength(0);
			int[,] rs = new int[nr, 2];
			_bref = new string[nr];
			for (int i=0; i<nr; ++i) {
				_bref[i] = _sts[i, 0].Name;
				// The found marker's name is "$" plus its row in _xy, so the row is recovered by
				// parsing the name.
				int f = Int32.Parse(_sts[i, 1].Name.Substring(1));
				int hpos = _xy[f, 0];
				int vpos = _xy[f, 1];
				double x, y;
				_rsp.CS.GetUV(hpos, vpos, out x, out y);
				rs[i, 0] = MyMath.IRound(x);
				rs[i, 1] = MyMath.IRound(y);
				}
			return rs;
			}

		/// <summary>
		/// Find markers correspondence
		/// </summary>
		/// <param name="_mbase">Base markers</param>
		/// <param name="_rsp">Interface to buffer with picture</param>
		/// <param name="xy">Found markers on the screen</param>
		/// <param name="_useAngle">True => match by angles</param>
		/// <param name="_dbl">True => Upper and lower searched separately</param>
		/// <returns>Correspondence array</returns>
		private static MarkerAA[,] FindMCorr(MarkerAA[] _mbase, RSPadCS _rsp, int[,] xy, bool _useAngle, bool _dbl) {
			if (_dbl) {
				// Split for up/down
				List<int> ind1, ind2;
				SplitXY(xy, _rsp.CS, out ind1, out ind2);
				MarkerAA[,] s1 = FindMCorr(_mbase, _rsp, SubArray(xy, ind1), _useAngle, false);
				MarkerAA[,] s2 = FindMCorr(_mbase, _rsp, SubArray(xy, ind2),_useAngle, false);
				// Each half is matched with its own local indices; CombineMarkerArray renames them
				// back to indices in the full xy.
				return CombineMarkerArray(s1, ind1, s2, ind2);
				}
			LogWin.Default.Log.WriteLine("Try UseAngle={0}", _useAngle);
			double dShift  = 1e7;
			double qual = 0.010;
			if (!_useAngle) {
				// In position mode the quality tolerance is multiplied by 1e7 and no distance
				// shift is added.
				qual *= dShift;
				dShift = 0;
				}
			MarkerAA[] xAvg = GetAvgPoints(xy, _rsp, dShift, 4294967296.0, _useAngle);
			LogWin.Default.LogMaint.WriteLine("Found: {0} markers", xAvg.Length);
			Constell3DReport rpt;
			MarkerAA[,] _rs = Constellations3D.FindCorrespondence(_mbase, xAvg, qual, _useAngle, false, out rpt);
			rpt.Print(LogWin.Default.LogMaint);
			return _rs;
			}
		
		/// <summary>
		/// Merge two correspondence sets into one
		/// </summary>
		/// <param name="m1"></param>
		/// <param name="ind1"></param>
		/// <param name="m2"></param>
		/// <param name="ind2"></param>
		/// <returns></returns>
		private static MarkerAA[,] CombineMarkerArray(MarkerAA[,] m1, List<int> ind1, MarkerAA[,] m2, List<int> ind2) {
			int n = m1.GetLength(0);
			int m = m2.GetLength(0);
			MarkerAA[,] tm = new MarkerAA[n+m, 2];
			for (int i = 0; i<n; ++i) {
				int j = Int32.Parse(m1[i, 1].Name.Substring(1));
				// Rewrites the name on the shared MarkerAA object, so the subset results carry
				// full-array indices afterward.
				m1[i, 1].Name = "$" + ind1[j];
				tm[i, 0] = m1[i, 0];
				tm[i, 1] = m1[i, 1];
				}
			for (int i = 0; i<m; ++i) {
				int j = Int32.Parse(m2[i, 1].Name.Substring(1));
				m2[i, 1].Name = "$" + ind2[j];
				tm[i+n, 0] = m2[i, 0];
				tm[i+n, 1] = m2[i, 1];
				}
			return tm;
			}
		
		/// <summary>
		/// Select a subset
		/// </summary>
		/// <param name="xy"></param>
		/// <param name="ind1"></param>
		/// <returns></returns>
		private static int[,] SubArray(int[,] xy, List<int> ind1) {
			int n = ind1.Count;
			int[,] rs = new int[n, 2];
			for (int i = 0; i<n; ++i) {
				int j = ind1[i];
				rs[i, 0] = xy[j, 0];
				rs[i, 1] = xy[j, 1];
				}
			return rs;
			}
		
		/// <summary>
		/// Split for up and down
		/// </summary>
		/// <param name="xy"></param>
		/// <param name="CS"></param>
		/// <param name="ind1"></param>
		/// <param name="ind2"></param>
		private static void SplitXY(int[,] xy, IScanPicCS CS, out List<int> ind1, out List<int> ind2) {
			ind1 = new List<int>();
			ind2 = new List<int>();
			for (int i = 0; i<xy.GetLength(0); ++i) {
				double x, y;
				CS.GetUV(xy[i, 0], xy[i, 1], out x, out y);
				// Points with negative vertical coordinate go into the second list, all others
				// into the first.
				if (y<0) {
					ind2.Add(i);
					}
				else {
					ind1.Add(i);
					}
				}
			}
		
		/// <summary>
		/// Convert a list to an array
		/// </summary>
		/// <param name="l1"></param>
		/// <returns></returns>
		private static int[,] List2Arr(List<int[]> l1) {
			int n = l1.Count;
			int[,] rs = new int[n, 2];
			for (int i = 0; i<n; ++i) {
				rs[i, 0] = l1[i][0];
				rs[i, 1] = l1[i][1];
				}
			return rs;
			}

		/// <summary>
		/// Merge pairs of points lying close to each other
		/// </summary>
		/// <param name="found">Original set of markers</param>
		/// <param name="lim">Maximal distance between points of a pair</param>
		/// <param name="_saveSingle">True => save points to be isolatted from all others</param>
		/// <returns>Selected markers</returns>
		private static MarkerAA[] UnifyMarkers(MarkerAA[] found, int lim, bool _saveSingle) {
			List<MarkerAA> fnd1 = new List<MarkerAA>();
			for (int i = 0; i<found.Length; ++i) {
				int p = -1;
				for (int j = 0; j<found.Length; ++j) {
					if (j != i && found[i].Dist3D(found[j])<lim) {
						p = j;
						break;
						}
					}
				// Only a marker with no neighbour is kept unchanged; any with a neighbour is
				// either merged or dropped.
				if (_saveSingle && p<0) {
					fnd1.Add(found[i]);
					}
				// A pair is emitted only from its lower index, so it is not added twice; a marker
				// whose first neighbour comes earlier adds nothing itself.
				if (p>i) {
					VD3 p1 = found[i].Point3D;
					VD3 p2 = found[p].Point3D;
					fnd1.Add(new MarkerAA(found[i].Name,
						(p1.X + p2.X)/2, (p1.Y + p2.Y)/2, (p1.Z + p2.Z)/2, MarkerType.Rectangular));
					}
				}
			return fnd1.ToArray();
			}

		/// <summary>
		/// Average value near the point
		/// </summary>
		/// <param name="Am"></param>
		/// <param name="Dis"></param>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="wl"></param>
		/// <returns></returns>
		public static int AveDist(MemS Am, MemI Dis, int x, int y, int wl) {
			int nx = Am.NX;
			int ny = Am.NY;
			int r = 2;
			int min = Int32.MaxValue;
			int max = Int32.MinValue;
			for (int dx = x-r; dx<=x+r; ++dx) {
				if (dx >= 0 && dx < nx) {
					for (int dy = y-r; dy <= y+r; ++dy) {
						if (dy >= 0 && dy < ny) {
							int g = Am[dx, dy];
							min = Math.Min(min, g);
							max = Math.Max(max, g);
							}
						}
					}
				}
			AveragerDbl _av1 = new AveragerDbl();
			AveragerDbl _av2 = new AveragerDbl();
			// Only pixels at or above the midpoint between the darkest and brightest levels in the
			// 5x5 window contribute range readings.
			int av = (min+max)/2;
			for (int dx = x-2; dx<=x+2; ++dx) {
				if (dx >= 0 && dx < nx) {
					for (int dy = y-2; dy <= y+2; ++dy) {
						if (dy >= 0 && dy < ny) {
							int st = Am[dx, dy];
							if (st >= av) {
								double ps = Dis[dx, dy];
								// The first reading sets cluster 1; later readings further than wl
								// from its running mean go into cluster 2.
								if (_av1.NPts != 0 && Math.Abs(_av1.Average - ps)>wl) {
									_av2.Add(ps);
									} else {
									_av1.Add(ps);
									}
								}
							}
						}
					}
				}
			// The larger cluster wins, and ties go to cluster 1; with no readings the mean is NaN.
			return (int) (_av2.NPts>_av1.NPts ? _av2.Average : _av1.Average);
			}
		}
	}
