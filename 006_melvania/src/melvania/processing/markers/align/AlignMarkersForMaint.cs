/*
 * Aligns detected markers with known 3D reference markers while also solving for one shift of the
 * measured values, which wrap with period _WL when _WL is nonzero. AlignToMarkers reads a value
 * near each detected marker and passes it to AlignSorted, which takes the reference order as
 * given, or to AlignUnsorted, which tries each candidate name set. FindDShift collects candidate
 * shifts per marker pair, and GetDShift picks the tightest cluster among them. The rounded shift
 * is returned, and the transform and its error come back through the out parameters.
 */
using System;
using System.Collections.Generic;
using norlania.lib.math; using norlania.lib.math.geom;
using melvania.lib.Interfaces;
using melvania.lib.Gen;

namespace melvania.processing.markers.align {
  public class AlignMarkersForMaint {

    public static int AlignToMarkers( RSPadCS _rsp, int[,] _mrks, string[] _bref, int _WL, IRayDeflector _defl,
      MarkerAA[] _mbase, string[][] _msets, out Matr _mtrans, out double _cerr
    ) {
      int M = _mrks.GetLength(0);

      // Each marker's x,y is converted by _rsp.CS before AveDist reads the arrays, so dist[i]
      // lines up row for row with _mrks.
      MemS arr = (MemS)_rsp.RSP.GetBedArray( "A" );
      MemI ptr = (MemI)_rsp.RSP.GetBedArray( "D" );
      int[] dist = new int[M];
      for( int i=0; i<M; i++ ) {
        int x = _mrks[i,0], y = _mrks[i,1];
        int xp,yp;
        _rsp.CS.GetXY( x, y, out xp, out yp );
        dist[i] = AlignRectMarkers.AveDist( arr, ptr, xp, yp, _WL/2 );
      }
      if( _bref == null ) return AlignUnsorted( _defl, _mrks, dist, _WL, _mbase, _msets, out _mtrans, out _cerr );
      else return AlignSorted( _defl, _mrks, dist, _bref, _WL, _mbase, out _mtrans, out _cerr );
    
    }


    private static int AlignSorted( IRayDeflector _defl, int[,] _mrks, int[] _dist, string[] _bref, int _WL, MarkerAA[] _base,
      out Matr _mtrans, out double _cerr 
    ) {
      // Reference names must be unique, because Add throws on a duplicate, and every name in _bref
      // must be present here or the lookup throws.
      var md = new Dictionary<string,MarkerAA>();
      foreach( var m in _base ) md.Add( m.Name, m );
      double dshift = 0;
      int M = _mrks.GetLength( 0 );
      if( _WL != 0 ) {
        // Each of the M(M-1)/2 pairs adds at most two candidates through FindDShift, so M(M-1)
        // slots are enough.
        int K = M*(M-1);
        double[] res = new double[K];
        int kptr = 0;

        double sdist;
        for( int i=1; i<M; i++ ) {
          MarkerAA m1 = md[_bref[i]];
          for( int j=0; j<i; j++ ) {
            MarkerAA m2 = md[_bref[j]];
            if( m1.Name == m2.Name ) continue;
            sdist = m1.Point3D.Dist( ref m2.Point3D );
            FindDShift( _mrks[i,0], _mrks[i,1], _dist[i], _mrks[j,0], _mrks[j,1], _dist[j], sdist, _defl, _WL, res, ref kptr );
          }
        }
        double width;
        GetDShift( res, kptr, M, out dshift, out width );
        LogWin.Default.LogMaint.WriteLine( "AlignSorted: ddptr={0}, width={1:F0}", kptr, width );
      }
      var points3 = new List<VD3>();
      var points = new List<VD3>();
      for( int i=0; i<M; i++ ) {
        // Shifted values are wrapped once into the period. With _WL=1000, dshift=300 and dist 800,
        // ds becomes 100.
        double ds = dshift+_dist[i];
        if( _WL != 0 && ds > _WL ) ds -= _WL;
        else if( _WL != 0 && ds < 0 ) ds += _WL;
        points.Add( _defl.GetPointByFS( _mrks[i,1], _mrks[i,0], ds ) );
        points3.Add( md[_bref[i]].Point3D );
      }
      _mtrans = MarkersAlign.DoAlign( points3.ToArray(), points.ToArray(), true, out _cerr );

      return norlania.lib.math.MyMath.IRound( dshift );
    }

    private static int AlignUnsorted( IRayDeflector _defl, int[,] _mrks, int[] _dist, int _WL, MarkerAA[] _mbase, string[][] _msets,
      out Matr _mtrans, out double _cerr
    ) {
      var md = new Dictionary<string,MarkerAA>();
      foreach( var m in _mbase ) md.Add ( m.Name, m );

      int M = _mrks.GetLength( 0 );
      // K counts the marker pairs. Every reference pair is tried against every detected pair, and
      // each try adds up to two values, so the buffer needs 2K² slots.
      int K = M*( M-1 )/2;
      double[] res = new double[2*K*K];
      int kptr = 0;
      string[] bref = null;
      double dev = double.MaxValue;
      double dshift = 0;
      foreach( var bs in _msets ) {
        if( bs.Length != M ) continue;
        kptr = 0;
        for( int i=1; i<M; i++ ) {
          MarkerAA m1 = md[bs[i]];
          for( int j=0; j<i; j++ ) {
            MarkerAA m2 = md[bs[j]];
            if( m1.Name == m2.Name ) continue;
            double sdist = m1.Point3D.Dist( ref m2.Point3D );
            for( int ii=1; ii<M; ii++ ) {
              for( int jj=0; jj<ii; jj++) {
                // With _WL zero no shift is solved. The stored value is the detected distance
                // minus the reference distance, and only its spread ranks the set.
                if( _WL==0 )
                  res[kptr++] = GetDDist( _mrks[ii,0], _mrks[ii,1], _dist[ii], _mrks[jj,0], _mrks[jj,1], _dist[jj], _defl ) - sdist;
                else FindDShift( _mrks[ii,0], _mrks[ii,1], _dist[ii], _mrks[jj,0], _mrks[jj,1], _dist[jj], sdist, _defl, _WL, res, ref kptr );
              }
            }
          }
        }
        double shift, width;
        // The set whose tightest group of K/2 values has the smallest spread wins. A later set
        // must be strictly tighter to replace an earlier one.
        GetDShift( res, kptr, K/2, out shift, out width );
        if( width < dev ) {
          dev = width;
          dshift = shift;
          bref = bs;
        }
      }
      // No set was chosen, as when none has one name per detected marker: nothing to align, so
      // no transform, as FindBestTrans gives when it finds no correspondence.
      if( bref == null ) { _mtrans = null; _cerr = double.MaxValue; return 0; }
      if( _WL == 0 ) dshift = 0;
      var pdest = new MarkerAA[M];
      for( int i=0; i<M; i++ ) {
        double ds = dshift + _dist[i];
        if( _WL != 0 && ds > _WL ) ds -= _WL;
        else if( _WL != 0 && ds < 0 ) ds += _WL;
        var v = _defl.GetPointByFS( _mrks[i,1], _mrks[i,0], ds );
        // Detected points get placeholder names. FindBestTrans pairs them with the reference
        // markers through FindCorr, not by index.
        pdest[i] = new MarkerAA( "$" + i, v.X, v.Y, v.Z, MarkerType.Rectangular );
      }
      var morg = new MarkerAA[M];
      for( int i=0; i<M; i++ )
        morg[i] = md[bref[i]];
      const double NKMAX = 100000;
      Constell3DReport r3r;
      MarkerAA[,] cres;
      _mtrans = Constellations3D.FindBestTrans( morg, pdest, NKMAX, true, out r3r, out cres );
      // With no correspondence the transform and the report are null.
      _cerr = r3r != null ? r3r.SDErr3D : double.MaxValue;
      return norlania.lib.math.MyMath.IRound( dshift );
    }
    
    /// <summary>
    /// Sorts _arr in place and finds the window of _K sorted values with the smallest span; on a
    /// tie the earliest window is kept. Example: 1, 2, 2.5, 3, 10 with _K=3 gives spans 1.5, 1 and
    /// 7.5, so _val is 2.5, the average of 2, 2.5 and 3.
    /// </summary>
    internal static void GetDShift( double[] _arr, int _len, int _K, out double _val, out double _width ) {
      Array.Sort<double>( _arr, 0, _len );
      double max = double.MaxValue;
      int maxend = -1;
      _K--;
      for( int i = _K; i < _len; i++ ) {
        double curD = _arr[i]-_arr[i-_K];
        if( curD < max ) {
          max = curD;
          maxend = i;
        }
      }
      _val = MyMath.GetAverageAndSigma( _arr, maxend-_K, _K+1, out _width );
    }

    private static void FindDShift( int _p1, int _m1, int _d1, int _p2, int _m2, int _d2, double _dist,
      IRayDeflector _defl, int _WL, double[] _resbuf, ref int _resptr
    ) {
      // d12 is moved into [0,_WL). The first case accepts a shift that keeps both values below
      // _WL; the second case accepts one that wraps only marker 1. Each accepted result is reduced
      // to within half a period of zero, so with _WL=1000 a result of 700 becomes -300.
      double d12= _d1-_d2;
      if( d12 < 0 ) d12 += _WL;
      double ds = FindDShift1( _p1, _m1, d12, _p2, _m2, 0, _dist, _defl );
      if( ds > 0 && ds < _WL-d12 ) {
        double dd = ds-_d2;
        _resbuf[_resptr++] = dd - _WL*Math.Round( dd/_WL );
      }
      ds = FindDShift1( _p1, _m1, 0, _p2, _m2, _WL-d12, _dist, _defl );
      if( ds > 0 && ds < d12 ) {
        double dd = ds-_d1;
        _resbuf[_resptr++] = dd - _WL*Math.Round( dd/_WL );
      }
    }

    private static double FindDShift1( int _p1, int _m1, double _d1, int _p2, int _m2, double _d2, double _dist, IRayDeflector _defl ) {
      // Returns 0, which FindDShift rejects, when the markers are within PMIN in both coordinates
      // or when their value difference alone exceeds the target distance.
      const int PMIN = 1000000;
      if( MyMath.IAbs( _p1-_p2 ) < PMIN && MyMath.IAbs( _m1-_m2 ) < PMIN ) return 0;

      double dd = Math.Abs( _d1-_d2 );
      double ch1=0;
      if( dd > _dist ) return 0;
      double ds = 0;

      double ds1 = GetDDist( _p1, _m1, _d1, _p2, _m2, _d2, _defl );
      // Raises the common offset in steps of _dist/4 until the distance reaches _dist. It then
      // refines the offset using a slope taken from that last step and kept fixed, and stops once
      // a step moves ds by 10 or less.
      do {
        dd = ds1;
        ch1=ds;
        ds += _dist/4;
        ds1 = GetDDist( _p1, _m1, _d1+ds, _p2, _m2, _d2+ds, _defl );
      } while( ds1<_dist );
      double DER = (ds-ch1)/(ds1-dd);
      do {
        double dss = ds+(_dist-ds1)*DER;
        dd=ds1;
        ch1=ds;
        ds=dss;
        ds1 = GetDDist( _p1, _m1, _d1+ds, _p2, _m2, _d2+ds, _defl );
      } while( Math.Abs( ds-ch1 ) > 10 );

      return ds;
    }

    private static double GetDDist( int _p1, int _m1, double _d1, int _p2, int _m2, double _d2, IRayDeflector _defl ) {
      // Both calls pass the second coordinate first, the same order AlignSorted uses.
      VD3 v1 = _defl.GetPointByFS( MyMath.IRound( _m1 ), MyMath.IRound( _p1 ), _d1 );
      VD3 v2 = _defl.GetPointByFS( MyMath.IRound( _m2 ), MyMath.IRound( _p2 ), _d2 );
      return v1.Dist( ref v2 );
    }

  }
}
