/*
 * Writes marker comparison tables and accuracy summaries for a marker set aligned between scan and
 * base. SaveCsvByVD3 first either realigns the set or only reapplies 3-sigma selection. It then
 * logs accepted markers (status 4), rejected ones (status 2 or 3) and not-found ones (below 2),
 * each group followed by average, square-mean, minimum and maximum rows from MarkerStat. For
 * accepted markers it also compares each marker with its conjugate, named by a trailing "^^",
 * collecting those differences in a 4x5 array through _MarkerDiff, _addstat and _procstat. GetStat
 * runs the same selection but returns only the accepted-marker statistics as an array.
 */
using System;
using System.IO;
using System.Collections;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.lib.patterns;
using melvania.lib.Interfaces;
using melvania.lib.Gen;
using melvania.processing.markers.align;

namespace melvania.processing.markers.io
{
public class MFPrintMarkers
{
    IRayDeflector Defl;
    public MFPrintMarkers ( IRayDeflector defl )
    {
        Defl = defl;
    }
    public MarkerStat SaveCsvByVD3 ( MarkersCorrSet mset, bool printAng, bool Realign, bool LimitNorm, TextWriter Log, string _head, string _line )
    {
        // The short form passes no accuracy log and a null writer, so those summaries are skipped
        // or discarded.
        return SaveCsvByVD3( mset, printAng, Realign, LimitNorm, Log, _head, _line, null, TextWriter.Null );
    }
    public MarkerStat SaveCsvByVD3 ( MarkersCorrSet mset, bool printAng, bool Realign, bool LimitNorm, TextWriter Log, string _head, string _line, TextWriter _accLog, TextWriter _tw1 )
    {
        bool _ok;
        // A failed realignment returns null before anything is written.
        if( Realign ) {
            _ok = MarkersAlign.DoSmartAlign( mset, true, LimitNorm );
            if( !_ok ) return null;
        } else MarkersAlign.Select3Sigma( mset );
        Log.WriteLine( "{0} markers, lim={1:F0} ppm", mset.NGoodMarkers(), mset.ddmax * 1e6 );
        _tw1.WriteLine( "    {0} markers used in calibration", mset.NGoodMarkers() );

        MarkerStat mst = new MarkerStat(),
            mst1 = new MarkerStat();
        ArrayList _bads = new ArrayList();
        // These angle units have a full turn of 2^32, so dividing by this value gives degrees.
        const double _ra = 4294967296.0 / 360.0;

        Log.WriteLine( "# Angles in arcsec!" );
        Log.WriteLine( "*** Accepted Markers" );
        Log.WriteLine( "{0}Name,Base X,Base Y,Base Z,Scan@B X,Scan@B Y,Scan@B Z,Base@S X,Base@S Y,Base@S Z,Scan X,Scan Y,Scan Z{1},NormAngle,AvgAmp,Err 3D,Rel 3D,Err 1D,Rel 1D,Ang Err,Hor Err,Vert Err,Qual,ConjStatus,DConj,RConj,HConj,VConj",
            _head, printAng ? ",Pan,Mirror,Dist" : "" );
        Matr _tr = mset.Trans;  // transform from scan system to reference system
        double[,] StatCj = new double[ 4, 5 ];
        // Markers below status 2 are left out here and listed at the end as not found.
        foreach( MarkerCorr _mc in mset.Markers ) if( _mc.status >= 2 )
        {
            VD3 _ptFt = _tr.ApplyInv( ref _mc.MFound.Point3D ); //  apply transform to scan system
            double _beam = _mc.MFound.PointSph.Y;
            // The beam value is passed through MyMath.RFraction against a 2^32 turn. Only its sign
            // is used, as MarkerDiff's third argument; the value is also printed as the Mirror
            // column.
            _beam = MyMath.RFraction( _beam, Math.Pow(2.0,32) );
            MarkerDiff _d = new MarkerDiff( _mc.MFound.Point3D, _mc.MGiven.Point3D, _beam >= 0 );
            // Columns follow the header: base point, transformed found point, given point and raw
            // found point, each rounded to whole units.
            string _s = _line + _mc.MBase.Name;
            _s += string.Format( ",{0:F0},{1:F0},{2:F0}",
                _mc.MBase.Point3D.X, _mc.MBase.Point3D.Y, _mc.MBase.Point3D.Z );
            _s += string.Format( ",{0:F0},{1:F0},{2:F0}",
                _ptFt.X, _ptFt.Y, _ptFt.Z );
            _s += string.Format( ",{0:F0},{1:F0},{2:F0}",
                _mc.MGiven.Point3D.X, _mc.MGiven.Point3D.Y, _mc.MGiven.Point3D.Z );
            _s += string.Format( ",{0:F0},{1:F0},{2:F0}",
                _mc.MFound.Point3D.X, _mc.MFound.Point3D.Y, _mc.MFound.Point3D.Z );
            if( printAng ) _s += string.Format( ",{0:F4},{1:F4},{2:F0}",
                _mc.MFound.PointSph.X / _ra,
                _beam / _ra, _mc.MFound.PointSph.Z );  // to degrees
            // The amplitude is scaled down by 65536, and the normal angle is converted from
            // radians to degrees.
            double _am = _mc.MFound.AvgAmp / 65536.0;
            double _anm = _mc.MFound.NormAngle;
            _anm = 180.0 * (_anm / Math.PI); // to degrees
            _s += string.Format( ",{0:F3},{1:F0},{2},{3:F4}",
                _anm, _am, _d.ToStringSep( ",", "," ), _mc.MFound.qual );
            if( _mc.status == 4 )
            {
                // The partner name toggles the "^^" suffix, so "A1" looks for "A1^^" and the
                // reverse. _qu is true only on the unsuffixed side, so each pair enters StatCj at
                // most once, and only when the partner is also accepted.
                string _nm1 = _mc.MBase.Name;  // for conjugates: confront upper and lower markers
                bool _qu = true;
                if( _nm1.EndsWith( "^^" ) ) { _qu = false; _nm1 = _nm1.Substring( 0, _nm1.Length-2 ); }
                else _nm1 += "^^";
                bool _fnd = false;
                // Only the first name match counts. A partner below status 2 ends the search and
                // leaves ",No"; a partner of status 2 or 3 writes ",Far," and the differences
                // without adding statistics.
                foreach( MarkerCorr _mc1 in mset.Markers ) if( _mc1.MBase.Name == _nm1 ) {
                    if( _mc1.status < 2 ) break;
                    _fnd = true;
                    bool qfront = _mc1.status == 4;
                    string _stC = qfront ? ",Yes," : ",Far,";
                    _s += _stC + _MarkerDiff( _mc.MFound.Point3D, _mc1.MFound.Point3D,
                        qfront && _qu ? StatCj : null, MyMath.IRound( _mc1.MFound.PointSph.Y ) >= 0 ); // statistics
                    break; }
                if( !_fnd ) _s += ",No";
                Log.WriteLine( _s );
                mst.AddMarkerDiff( ref _d );
            } else {
                // Non-accepted markers are kept as text, and their errors go to mst1 to be printed
                // under Rejected Markers.
                mst1.AddMarkerDiff( ref _d );
                _bads.Add( _s );
            }
        }
        // Turns the StatCj sums into average and root mean square before the summary rows read
        // columns 1-4.
        _procstat( StatCj );
        string _stmpt = "";
        // Builds one comma per comma in _head, so summary rows shift by as many columns as the
        // data rows. Example: a head of "S1,P2," gives ",,".
        foreach( char _ch in _head ) if( _ch == ',' ) _stmpt += ",";
        // Arcseconds per radian, about 206265.
        const double _l = 3600.0*180.0/Math.PI;
        // In the accepted summary rows, MarkerStat values go under the error columns, with
        // relative errors in ppm and angles in arcseconds. Conjugate statistics follow after two
        // empty columns.
        Log.WriteLine(
        "Average{11},,,,,,,,,,,,,,,,,,{0:F0},{1:F0},{2:F0},{3:F0},{4:F1},{5:F1},{6:F1},,,{7:F0},{8:F0},{9:F1},{10:F1}",
        mst.S_D3D.Avg, mst.S_Rel3D.Avg * 1e6, mst.S_D1D.Avg, mst.S_Rel1D.Avg * 1e6,
        mst.S_DAng.Avg * _l, mst.S_DPan.Avg * _l, mst.S_DMirror.Avg * _l,
        StatCj[ 0, 1 ], StatCj[ 1, 1 ], StatCj[ 2, 1 ], StatCj[ 3, 1 ], _stmpt );
        Log.WriteLine(
        "Square mean{11},,,,,,,,,,,,,,,,,,{0:F0},{1:F0},{2:F0},{3:F0},{4:F1},{5:F1},{6:F1},,,{7:F0},{8:F0},{9:F1},{10:F1}",
        mst.S_D3D.SQAvg, mst.S_Rel3D.SQAvg * 1e6, mst.S_D1D.SQAvg, mst.S_Rel1D.SQAvg * 1e6,
        mst.S_DAng.SQAvg * _l, mst.S_DPan.SQAvg * _l, mst.S_DMirror.SQAvg * _l,
        StatCj[ 0, 2 ], StatCj[ 1, 2 ], StatCj[ 2, 2 ], StatCj[ 3, 2 ], _stmpt );
        Log.WriteLine(
        "Minimum{11},,,,,,,,,,,,,,,,,,{0:F0},{1:F0},{2:F0},{3:F0},{4:F1},{5:F1},{6:F1},,,{7:F0},{8:F0},{9:F1},{10:F1}",
        mst.S_D3D.Min, mst.S_Rel3D.Min * 1e6, mst.S_D1D.Min, mst.S_Rel1D.Min * 1e6,
        mst.S_DAng.Min * _l, mst.S_DPan.Min * _l, mst.S_DMirror.Min * _l,
        StatCj[ 0, 3 ], StatCj[ 1, 3 ], StatCj[ 2, 3 ], StatCj[ 3, 3 ], _stmpt );
        Log.WriteLine(
        "Maximum{11},,,,,,,,,,,,,,,,,,{0:F0},{1:F0},{2:F0},{3:F0},{4:F1},{5:F1},{6:F1},,,{7:F0},{8:F0},{9:F1},{10:F1}",
        mst.S_D3D.Max, mst.S_Rel3D.Max * 1e6, mst.S_D1D.Max, mst.S_Rel1D.Max * 1e6,
        mst.S_DAng.Max * _l, mst.S_DPan.Max * _l, mst.S_DMirror.Max * _l,
        StatCj[ 0, 4 ], StatCj[ 1, 4 ], StatCj[ 2, 4 ], StatCj[ 3, 4 ], _stmpt );
        // The accuracy log gets the same statistics without the leading empty columns, with a
        // units row under each header.
        if( _accLog != null )
        {
_accLog.WriteLine( ",Err 3D,Rel 3D,Err 1D,Rel 1D,Ang Err,Hor Err,Vert Err" );
_accLog.WriteLine( ",microns,ppm,microns,ppm,Arc Sec,Arc Sec,Arc Sec" );
_accLog.WriteLine(
"Average,{0:F0},{1:F0},{2:F0},{3:F0},{4:F1},{5:F1},{6:F1}",
mst.S_D3D.Avg, mst.S_Rel3D.Avg * 1e6, mst.S_D1D.Avg, mst.S_Rel1D.Avg * 1e6, mst.S_DAng.Avg * _l, mst.S_DPan.Avg * _l, mst.S_DMirror.Avg * _l );
_accLog.WriteLine(
"Square mean,{0:F0},{1:F0},{2:F0},{3:F0},{4:F1},{5:F1},{6:F1}",
mst.S_D3D.SQAvg, mst.S_Rel3D.SQAvg * 1e6, mst.S_D1D.SQAvg, mst.S_Rel1D.SQAvg * 1e6,
mst.S_DAng.SQAvg * _l, mst.S_DPan.SQAvg * _l, mst.S_DMirror.SQAvg * _l );
_accLog.WriteLine(
"Minimum,{0:F0},{1:F0},{2:F0},{3:F0},{4:F1},{5:F1},{6:F1}",
mst.S_D3D.Min, mst.S_Rel3D.Min * 1e6, mst.S_D1D.Min, mst.S_Rel1D.Min * 1e6,
mst.S_DAng.Min * _l, mst.S_DPan.Min * _l, mst.S_DMirror.Min * _l );
_accLog.WriteLine(
"Maximum,{0:F0},{1:F0},{2:F0},{3:F0},{4:F1},{5:F1},{6:F1}",
mst.S_D3D.Max, mst.S_Rel3D.Max * 1e6, mst.S_D1D.Max, mst.S_Rel1D.Max * 1e6,
mst.S_DAng.Max * _l, mst.S_DPan.Max * _l, mst.S_DMirror.Max * _l );

_accLog.WriteLine( "\r\n\r\n,DConj,RConj,HConj,VConj\r\n,microns,microns,Arc Sec,Arc Sec" );
_accLog.WriteLine( "Average,{0:F0},{1:F0},{2:F1},{3:F1}",
    StatCj[ 0, 1 ], StatCj[ 1, 1 ], StatCj[ 2, 1 ], StatCj[ 3, 1 ] );
_accLog.WriteLine( "Square mean,{0:F0},{1:F0},{2:F1},{3:F1}",
    StatCj[ 0, 2 ], StatCj[ 1, 2 ], StatCj[ 2, 2 ], StatCj[ 3, 2 ] );
_accLog.WriteLine( "Minimum,{0:F0},{1:F0},{2:F1},{3:F1}",
    StatCj[ 0, 3 ], StatCj[ 1, 3 ], StatCj[ 2, 3 ], StatCj[ 3, 3 ] );
_accLog.WriteLine( "Maximum,{0:F0},{1:F0},{2:F1},{3:F1}",
    StatCj[ 0, 4 ], StatCj[ 1, 4 ], StatCj[ 2, 4 ], StatCj[ 3, 4 ] );
        }
        if( _bads.Count > 0 )
        {
            Log.WriteLine( "*** Rejected Markers" );
            Log.WriteLine( "{0}Name,Base X,Base Y,Base Z,Scan@B X,Scan@B Y,Scan@B Z,Base@S X,Base@S Y,Base@S Z,Scan X,Scan Y,Scan Z{1},NormAngle,AvgAmp,Err 3D,Rel 3D,Err 1D,Rel 1D,Ang Err,Hor Err,Vert Err",
                _head, !printAng ? "" : ",Pan,Mirror,Dist" );
            foreach( string _b in _bads ) Log.WriteLine( _b );
            Log.WriteLine(
            "Average{7},,,,,,,,,,,,,,,,,,{0:F0},{1:F0},{2:F0},{3:F0},{4:F1},{5:F1},{6:F1}",
            mst1.S_D3D.Avg, mst1.S_Rel3D.Avg * 1e6, mst1.S_D1D.Avg, mst1.S_Rel1D.Avg * 1e6,
            mst1.S_DAng.Avg * _l, mst1.S_DPan.Avg * _l, mst1.S_DMirror.Avg * _l,
            _stmpt );
            Log.WriteLine(
            "Square mean{7},,,,,,,,,,,,,,,,,,{0:F0},{1:F0},{2:F0},{3:F0},{4:F1},{5:F1},{6:F1}",
            mst1.S_D3D.SQAvg, mst1.S_Rel3D.SQAvg * 1e6, mst1.S_D1D.SQAvg, mst1.S_Rel1D.SQAvg * 1e6,
            mst1.S_DAng.SQAvg * _l, mst1.S_DPan.SQAvg * _l, mst1.S_DMirror.SQAvg * _l, _stmpt );
            Log.WriteLine(
            "Minimum{7},,,,,,,,,,,,,,,,,,{0:F0},{1:F0},{2:F0},{3:F0},{4:F1},{5:F1},{6:F1}",
            mst1.S_D3D.Min, mst1.S_Rel3D.Min * 1e6, mst1.S_D1D.Min, mst1.S_Rel1D.Min * 1e6,
            mst1.S_DAng.Min * _l, mst1.S_DPan.Min * _l, mst1.S_DMirror.Min * _l, _stmpt );
            Log.WriteLine(
            "Maximum{7},,,,,,,,,,,,,,,,,,{0:F0},{1:F0},{2:F0},{3:F0},{4:F1},{5:F1},{6:F1}",
            mst1.S_D3D.Max, mst1.S_Rel3D.Max * 1e6, mst1.S_D1D.Max, mst1.S_Rel1D.Max* 1e6,
            mst1.S_DAng.Max * _l, mst1.S_DPan.Max * _l, mst1.S_DMirror.Max * _l, _stmpt );
        }
        // Not-found markers are listed by base name with their found quality.
        Log.WriteLine( "*** Markers not found" );
        foreach( MarkerCorr _mc in mset.Markers )
            if( _mc.status < 2 )
                Log.WriteLine( "{0},{1:G}", _mc.MBase.Name, _mc.MFound.qual );
        // The square-mean 3D error also goes to the maintenance log and to _tw1. The returned
        // statistics cover accepted markers only.
        LogWin.Default.LogMaint.WriteLine( "SDErr={0:F2} mcm", mst.S_D3D.SQAvg );
        _tw1.WriteLine( "    SDErr={0:F2} mcm", mst.S_D3D.SQAvg );
        return mst;
    }
    /// <summary>
    /// Each StatCj row holds one quantity, with columns for count, sum, sum of squares, minimum and
    /// maximum. The first value seeds both minimum and maximum because the count is still 0.
    /// </summary>
    void _addstat ( double[,] Stat, int id, double val )
    {
        if( Stat[ id, 0 ] == 0 ) Stat[ id, 3 ] = Stat[ id, 4 ] = val;
        else {
            Stat[ id, 3 ] = Math.Min( Stat[ id, 3 ], val );
            Stat[ id, 4 ] = Math.Max( Stat[ id, 4 ], val );
        }
        Stat[ id, 0 ] ++;
        Stat[ id, 1 ] += val;
        Stat[ id, 2 ] += val*val;
    }
    void _procstat ( double[,] stat )
    {
        // Rows with a zero count stay zero, which avoids dividing by zero. Otherwise column 1
        // becomes the mean and column 2 the root mean square.
        for( int id=0; id<4; id++ ) if( stat[id,0] != 0 ) {
            stat[ id, 1 ] /= stat[ id, 0 ];
            stat[ id, 2 ] = Math.Sqrt( stat[ id, 2 ] / stat[ id, 0 ] );
        }
    }
    string _MarkerDiff ( VD3 pt, VD3 pt1, double[,] CjStat, bool qfront )
    {
        // Returns the distance, range difference, and pan and vertical-angle differences in
        // arcseconds as text, adding them to CjStat when it is not null.
        double dist = Math.Sqrt( pt.Dist2( pt1 ) );
        double rng = MyMath.pyth( pt.X, pt.Y, pt.Z );
        double rng1 = MyMath.pyth( pt1.X, pt1.Y, pt1.Z );
        // Pan is the azimuth atan2(X, -Y) of each point.
        double pan = Math.Atan2( pt.X, -pt.Y ) - Math.Atan2( pt1.X, -pt1.Y );
        // The vertical angle is the elevation asin(Z/range); its difference changes sign when
        // qfront is false.
        double ang = Math.Asin( pt.Z / rng ) - Math.Asin( pt1.Z / rng1 );
        if( !qfront ) ang = -ang;
        // Wraps pan into [-π, π]: 350° against 10° gives 340°, round(340/360) is 1, and the result
        // is -20°.
        pan -= 2 * Math.PI * Math.Round( pan / 2.0 / Math.PI );
        const double _ra = 3600.0 * 180.0 / Math.PI;
        if( CjStat != null ) {
            _addstat( CjStat, 0, dist );
            _addstat( CjStat, 1, rng - rng1 );
            _addstat( CjStat, 2, pan * _ra );
            _addstat( CjStat, 3, ang * _ra );
        }
        return string.Format( "{0:F0},{1:F0},{2:F1},{3:F1}",
            dist, rng - rng1, pan * _ra, ang * _ra );
    }
    /// <summary>
    /// Fills row ind with the average, square mean, minimum and maximum, each scaled by cf.
    /// </summary>
    void _SetStatRes ( double[,] res, int ind, XStat xStat, double cf )
    {
        res[ind,0] = xStat.Avg * cf;
        res[ind,1] = xStat.SQAvg * cf;
        res[ind,2] = xStat.Min * cf;
        res[ind,3] = xStat.Max * cf;
    }
    /// <summary>
    /// Returns null if realignment fails. Otherwise it returns 7 rows (3D error, relative 3D in
    /// ppm, 1D error, relative 1D in ppm, then angle, pan and mirror in arcseconds) by 4 columns
    /// (average, square mean, minimum, maximum), from status-4 markers only.
    /// </summary>
    public double[,] GetStat ( MarkersCorrSet mset, bool bRealign, bool LimitNorm )
    {
        bool _ok;
        if( bRealign ) {
            _ok = MarkersAlign.DoSmartAlign( mset, true, LimitNorm );
            if( !_ok ) return null;
        } else MarkersAlign.Select3Sigma( mset );

        MarkerStat mst = new MarkerStat();

        foreach( MarkerCorr _mc in mset.Markers ) if( _mc.status >= 2 )
        {
              // A MarkerDiff is built for every marker of status 2 or more, but only status-4
              // markers are accumulated.
              MarkerDiff _d = new MarkerDiff( _mc.MFound.Point3D, _mc.MGiven.Point3D, MyMath.RFraction( _mc.MFound.PointSph.Y, Math.Pow(2.0,32) ) >= 0 );
            if( _mc.status == 4 )
                mst.AddMarkerDiff( ref _d );
        }
        // Scale from radians to arcseconds, e.g. 2*pi radians gives 1,296,000
        // arcsec.
        const double _r = 3600.0 * 180.0 / Math.PI;
        double[,] res = new double[7,4];
        _SetStatRes( res, 0, mst.S_D3D, 1.0 );
        _SetStatRes( res, 1, mst.S_Rel3D, 1e6 );
        _SetStatRes( res, 2, mst.S_D1D, 1.0 );
        _SetStatRes( res, 3, mst.S_Rel1D, 1e6 );
        _SetStatRes( res, 4, mst.S_DAng, _r );
        _SetStatRes( res, 5, mst.S_DPan, _r );
        _SetStatRes( res, 6, mst.S_DMirror, _r );
        return res;
    }
}
}
