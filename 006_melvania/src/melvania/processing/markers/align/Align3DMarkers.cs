/*
 * Matches two constellations of 3D markers, checks how well their mutual distances agree and can
 * fit a transform between the matched points. FindCorr can first push every point out to a fixed
 * radius so that only its direction is matched, gets index pairs from Corr3D, and compares each
 * pair-to-pair distance across the two sets. The FindCorrespondence overloads only wrap FindCorr.
 * FindBestTrans passes the matched positions to MarkersAlign.DoAlign and writes the fit error into
 * the report that FindCorr built.
 */
using System;
using System.Collections.Generic;
using norlania.lib.math; using norlania.lib.math.geom;

namespace melvania.processing.markers.align {
  public class Constellations3D {

    private MarkerAA[,] FindCorr( List<MarkerAA> _M1, List<MarkerAA> _M2, double _lim,
      bool _useAngles, bool _usePos, out Constell3DReport _report
    ) {
      // With _useAngles each point is scaled to length csz, so only its direction counts, and _lim
      // is scaled by the same factor so the tolerance stays in those units.
      double csz = 1e7;
      var v3 = _M1.ConvertAll( a => _useAngles ? a.Point3D * ( csz / a.Point3D.Dist() ) : a.Point3D );
      var v4 = _M2.ConvertAll( a => _useAngles ? a.Point3D * ( csz / a.Point3D.Dist() ) : a.Point3D );
      if( _useAngles ) _lim *= csz;

      int[,] res = _usePos ? Corr3D.Get3DByPos( v3, v4, _lim ) : Corr3D.GetCorr( v3, v4, _lim );
      if( res==null ) { _report=null; return null; };
      int nc = res.GetLength(0);
      double dmin = double.MaxValue;
      double dmax = Double.MinValue;
      double ds = 0, d1 = 0, d2 = 0;
      MarkerAA[,] markers = new MarkerAA[nc,2];
      for( int i=0; i<nc; i++ ) {
        int i1 = res[i,0], i2 = res[i,1];
        markers[i,0] = _M1[i1];
        markers[i,1] = _M2[i2];
        // Each earlier pair j gives r1, the distance between two matched base points, and r2, the
        // distance between their partners. These use v3/v4, so with _useAngles they are in scaled
        // units.
        for( int j=0; j<i; j++ ) {
          VD3 a3= v3[res[j,0]];
          VD3 b3= v4[res[j,1]];
          VD3 p3 = v3[i1];
          double r1 = p3.Dist( ref a3 );

          VD3 p4= v4[i2];
          double r2 = p4.Dist( ref b3 );

          double rr = r2-r1;
          dmin = Math.Min( dmin, rr );
          dmax = Math.Max( dmax, rr );
          ds += rr*rr;
          d1 += r1;
          d2 += r2;
        }
      }
      // np counts the pair combinations summed above. Example: two matched pairs 100 apart in the
      // base and 101 apart in the data give DMin=DMax=DAvg=DSqr=1 and Scale=1.01.
      int np = nc*(nc-1)/2;
      _report = new Constell3DReport {
        NPairs = nc,
        DMin = dmin,
        DMax = dmax,
        DAvg = ( d2-d1 )/np,
        DSqr = Math.Sqrt( ds/np ),
        Scale = d2/d1
      };
      return markers;
    }

    public static MarkerAA[,] FindCorrespondence( MarkerAA[] _base, MarkerAA[] _dat, double _lim,
      bool _useAngles, bool _usePos, out Constell3DReport _report
    ) {
      Constellations3D i3d = new Constellations3D();
      return i3d.FindCorr( new List<MarkerAA>(_base), new List<MarkerAA>(_dat), _lim, _useAngles, _usePos, out _report );
    }

    public static MarkerAA[,] FindCorrespondence( List<MarkerAA> _base, List<MarkerAA> _dat, double _lim,
      bool _useAngles, bool _usePos, out Constell3DReport _report
    ) {
      Constellations3D i3d = new Constellations3D();
      return i3d.FindCorr( _base, _dat, _lim, _useAngles, _usePos, out _report );
    }

    public static Matr FindBestTrans( MarkerAA[] _base, MarkerAA[] _dat, double _lim,
      bool _useDist, out Constell3DReport _report, out MarkerAA[,] _corr
    ) {
      return FindBestTrans( new List<MarkerAA>( _base ), new List<MarkerAA>( _dat ), _lim, _useDist, out _report, out _corr );
    }
  
    public static Matr FindBestTrans( List<MarkerAA> _base, List<MarkerAA> _dat, double _lim,
      bool _useDist, out Constell3DReport _report, out MarkerAA[,] _corr
    ) {
      Constellations3D i3d = new Constellations3D();
      // Matching here uses raw positions, not directions; with no correspondence there is nothing to align.
      _corr = i3d.FindCorr( _base, _dat, _lim, false, false, out _report );
      if( _corr==null ) return null;
      var p1 = new List<VD3>();
      var p2 = new List<VD3>();
      for( int i=0; i<_corr.GetLength( 0 ); i++ ) {
        p1.Add( _corr[i,0].Point3D );
        p2.Add( _corr[i,1].Point3D );
      }
      // The report is non-null here because FindCorr returned matches, so the fit error can be
      // written into it.
      Matr res = MarkersAlign.DoAlign( p1.ToArray(), p2.ToArray(), _useDist, out _report.SDErr3D );
      return res;
    }

  }



  public class Constell3DReport {
    public int NPairs;
    public double DMin;
    public double DMax;
    public double DAvg;
    public double DSqr;
    public double SDErr3D;
    public double Scale;
    public void Print( System.IO.TextWriter _tw ) {
      _tw.WriteLine( "{0} pairs found", NPairs );
      // Scale is printed as its deviation from 1 so that small differences stay visible.
      _tw.WriteLine( "Dist diff: min={0:F0}, max={1:F0}, avg={2:F0}, sderr={3:F0}, scale=1+({4:G6})",
        DMin, DMax, DAvg, DSqr, Scale-1 );
    }
  }

}
