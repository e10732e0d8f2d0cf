/*
 * Refines a marker base by fitting laser-tracker (LT) measurements onto it. Process reads both
 * marker sets and gets an initial rigid transform and matched pairs from Constellations3D. It then
 * runs 20 linearized least-squares rounds that together solve for a small rigid update to MTrans
 * and for angular and range corrections kept in Corr, which ApplyCorr applies to base points. The
 * methods share the static fields, so Process must run first: SaveCSV, UpdateMrk, FindCorrPt and
 * ApplyCorr read MCorr, MTrans, Corr and OldBase as it leaves them. The results are a CSV
 * comparison and two rewritten marker files.
 */
using System;
using System.IO;
using System.Collections.Generic;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.processing.markers.io;

namespace melvania.processing.markers.align
{
/// <summary>
/// Improve sphere base with using LTracker measured coordinates of markers
/// Open Sphere and LTracker marker files
/// Find best matching between them
/// Do rigid transform on LT set to match sphere set
/// Do discrepant unmatched markers in sphere set using LT set
/// Save new marker files
/// Output LT precision statistics
/// </summary>
public class ImproveBaseByLTracker
{
    /// <summary>
    /// Main method -- do all stuff
    /// </summary>
    /// <param name="_fOldBase">Old base file</param>
    /// <param name="_fLTData">LT data file</param>
    /// <param name="_foutname">Name of new files computed</param>
    /// <param name="_err">RMS and maximum errors of LT and old base against new base</param>
    static public void Process ( string _fOldBase, string _fLTData, string _foutname, out double[] _err )
    {
        // Both lists are kept in static fields because the output helpers called at the end of
        // Process read them again.
        OldBase = MarkerIO.ReadMarkerFile( _fOldBase, "mrk", 0, 0 );  // Old base and LT to coordinate , no limits
        LTBase = MarkerIO.ReadMarkerFile( _fLTData, "txt", 0, 60e6 );  // cm to coordinate, limit size to 600 m
        Constell3DReport _rep;
        // MTrans takes LT coordinates into the old-base frame, since every later comparison
        // applies it to column 1 before comparing with a column 0 point. Each row of MCorr pairs
        // an old-base marker in column 0 with its LT marker in column 1.
        MTrans = Constellations3D.FindBestTrans( OldBase.ToArray(), LTBase.ToArray(), 50000, false, out _rep, out MCorr );
        int _cnt = MCorr.GetLength( 0 );
        Console.WriteLine( "{0} markers in free matching detected", _cnt );
        // Corr starts at zero, so in the first round ApplyCorr only converts a point to spherical
        // form and back, returning it unchanged up to rounding. The array has length LMatr+1, but
        // only the first NSeg+3 entries are ever accumulated.
        Corr = new double[ LMatr+1 ];
        // There are twenty fixed rounds with no convergence test; each round relinearizes around
        // the MTrans and Corr left by the previous one.
        for( int _iter=0; _iter<20; _iter++ )
        {
            // Each marker adds three weighted rows of length LMatr+1 whose last entry is the
            // right-hand side, and GetBest later writes the least-squares solution into the array
            // it is given. Unknowns 0-2 are angular terms, 3 to NSeg+2 range nodes, NSeg+3 to
            // NSeg+5 translation and NSeg+6 to NSeg+8 small rotations.
            SQMatr _M = new SQMatr( LMatr );  // coefficient matrix
            // The three row buffers are reused for every marker. Each marker overwrites the same
            // indices, so entries a row never sets, such as _lnCz[2], stay zero.
            double[] _lnCx = new double[ LMatr+1 ];
            double[] _lnCy = new double[ LMatr+1 ];
            double[] _lnCz = new double[ LMatr+1 ];
            for( int _j=0; _j<_cnt; _j++ )
            {
                VD3 _ptF = MTrans.Apply( ref MCorr[ _j, 1 ].Point3D );
                VD3 _ptB = ApplyCorr( ref MCorr[ _j, 0 ].Point3D );
                double rng0 = MyMath.pyth( _ptF.X, _ptF.Y );
                double rng = MyMath.pyth( _ptF.Z, rng0 );
                // The polar angle is measured from the -Z axis, the same convention ApplyCorr
                // uses, so the partial derivatives below match its model.
                double thet = Math.Atan2( rng0, -_ptF.Z );
                // These are the partials of the X, Y and Z gaps with respect to translation (-1 on
                // the diagonal) and to the three small rotation angles, which CorrectTrans later
                // places in a skew-symmetric block.
                _lnCx[ 3+NSeg ] = -1;
                _lnCx[ 7+NSeg ] = _ptF.Z;
                _lnCx[ 8+NSeg ] = -_ptF.Y;
                _lnCy[ 4+NSeg] = -1;
                _lnCy[ 6+NSeg] = -_ptF.Z;
                _lnCy[ 8+NSeg] = _ptF.X;
                _lnCz[ 5+NSeg] = -1;
                _lnCz[ 6+NSeg] = _ptF.Y;
                _lnCz[ 7+NSeg] = -_ptF.X;
                // The range correction is interpolated linearly between node 3 at range 0 and node
                // 4 at range dstep. Each weight is multiplied by the unit direction because a
                // range change moves the point along its ray. Example: rng = 5e6 gives pos 0.5, so
                // each node contributes half. Indices 3 and 4 are written directly here and in
                // ApplyCorr, so both assume NSeg is 2.
                double pos = rng / dstep;
                _lnCx[ 3] = (1-pos)* _ptF.X / rng;
                _lnCx[ 4] = pos* _ptF.X / rng;
                _lnCy[ 3] = (1-pos)* _ptF.Y / rng;
                _lnCy[ 4] = pos* _ptF.Y / rng;
                _lnCz[ 3] = (1-pos)* _ptF.Z / rng;
                _lnCz[ 4] = pos* _ptF.Z / rng;
                // These are the partials of ApplyCorr's angular model: dX/dθ = d·cosθ·cosφ,
                // computed as X·cot θ (sxz), dZ/dθ = d·sinθ (sr), dX/dφ = -Y and dY/dφ = X. Each
                // is scaled by the basis sinθ for unknown 0 or sin 2θ for unknowns 1 and 2. At θ =
                // π/2, a horizontal ray, sin 2θ is 0, so only unknown 0 acts there.
                double sthet = Math.Sin( thet );
                double s2thet = Math.Sin( 2 * thet );
                double sxz = _ptF.X * Math.Tan( Math.PI/2 - thet );
                double syz = _ptF.Y * Math.Tan( Math.PI/2 - thet );
                double sr = rng * sthet;
                _lnCx[ 0 ] = sxz * sthet;
                _lnCy[ 0 ] = syz * sthet;
                _lnCz[ 0 ] = sr * sthet;
                _lnCx[ 1 ] = sxz * s2thet;
                _lnCy[ 1 ] = syz * s2thet;
                _lnCz[ 1 ] = sr * s2thet;
                _lnCx[ 2 ] = -_ptF.Y * s2thet;
                _lnCy[ 2 ] = _ptF.X * s2thet;
                // The right-hand side is the gap between the transformed LT point and the
                // corrected base point.
                _lnCx[ LMatr ] = _ptF.X - _ptB.X;
                _lnCy[ LMatr ] = _ptF.Y - _ptB.Y;
                _lnCz[ LMatr ] = _ptF.Z - _ptB.Z;
                _M.AddLine( _lnCx, 1 );
                _M.AddLine( _lnCy, 1 );
                _M.AddLine( _lnCz, 1 );
            }
            // One extra row per range node, with weight 0.01 against 1 for marker rows and a zero
            // right-hand side, pulls each round's range updates toward zero.
            for( int _k=0; _k<NSeg; _k++ ) { double[] _row = new double[ LMatr+1 ]; _row[ _k+3 ] = 1; _M.AddLine( _row, 0.01 ); }
            // The solution overwrites _lnCx, which from here on holds the update rather than a
            // row.
            _M.GetBest( _lnCx );
            // Angular unknowns (below 3) and rotations (NSeg+6 and up) are printed in arcseconds;
            // range and translation are printed in raw coordinate units.
            for( int _i=0; _i<LMatr; _i++ ) Console.Write( "{0:F3} ", _i < 3 || _i >= NSeg+6 ? _lnCx[ _i ] * MyMath.RAD2ARC : _lnCx[ _i ] );
            Console.WriteLine();
            // The rigid part of the update, from index NSeg+3 up, is folded into MTrans, while the
            // angular and range part is added to Corr; the next round sees both.
            CorrectTrans( _lnCx );
            for( int _i=0; _i<NSeg+3; _i++ ) Corr[ _i ] += _lnCx[ _i ];
        }
        Console.Write( "Result corr:" );
        for( int _i=0; _i<LMatr; _i++ ) Console.Write( " {0:F3}", _i < 3 || _i >= NSeg+6 ? Corr[ _i ] * MyMath.RAD2ARC : Corr[ _i ] );
        Console.WriteLine();
        // All three outputs use the final MTrans and Corr.
        SaveCSV( _foutname + ".csv", out _err );
        UpdateMrk( _fOldBase, _foutname + "_strict.mrk", true );
        UpdateMrk( _fOldBase, _foutname + "_weak.mrk", false );
    }
    /// <summary>
    /// Copies the old marker file line by line, replacing the coordinates on marker lines, then
    /// appends every LT marker that has no match. In strict mode a matched marker takes its
    /// transformed LT coordinates; otherwise, and for every marker in weak mode, the corrected
    /// old-base coordinates are used.
    /// </summary>
    static void UpdateMrk( string _old, string _new, bool _qstrict )
    {
        StreamReader _sr = new StreamReader( _old );
        StreamWriter _sw = new StreamWriter( _new );
        _sw.NewLine = "\r\n";
        string _str;
        while( (_str = _sr.ReadLine()) != null ) {
            string[] _w = _str.Split( new char[] {' ', '\t' } );
            // Lines with fewer than six space- or tab-separated fields, lines starting with '#'
            // and lines starting with a space are copied unchanged. The field count is tested
            // first, so an empty line (one field) never reaches _str[0].
            if( _w.Length < 6 || _str[0] == '#' || _str[0] == ' ' ) { _sw.WriteLine( _str ); continue; }
            VD3 _pt = new VD3();
            bool _qfound = false;
            if( _qstrict ) {
                 int i = FindCorrPt( _w[0], 0 );
                 if( i >= 0 ) {
                     _pt = MTrans.Apply( ref MCorr[ i, 1 ].Point3D);
                     _qfound = true;
                 }
            }
            // A marker found neither among the matches (strict mode) nor in OldBase keeps the
            // default-constructed VD3 as its coordinates.
            if( !_qfound ) foreach( MarkerAA _ma in OldBase ) // get markers before LTracker -- to check changes
            {
                if( _ma.Name == _w[0] ) {
                    _pt = ApplyCorr( ref _ma.Point3D );
                    break;
                }
            }
            // Fields 0-2 are kept, fields 3-5 are replaced by the rounded coordinates, and
            // anything from field 6 on is appended tab-separated.
            string _res = string.Format( "{0}\t{1}\t{2}\t{3:F0}\t{4:F0}\t{5:F0}", _w[0], _w[1], _w[2], _pt.X, _pt.Y, _pt.Z );
            for( int _i=6; _i<_w.Length; _i++ ) _res += "\t" + _w[ _i ];
            _sw.WriteLine( _res );
        }
        // LT markers that FindCorrPt cannot find in column 1 are appended after the copied file in
        // the transformed frame, with their names prefixed by "$$".
        foreach( MarkerAA _mr in LTBase )
        {
            if( FindCorrPt( _mr.Name, 1 ) >= 0 ) continue;
            VD3 _pt = MTrans.Apply( ref _mr.Point3D);
            string _s = string.Format( "$${0}\tRectangular\t-65536\t{1:F0}\t{2:F0}\t{3:F0}\t0\t0\t0\t0\t0\t0\t0",
                _mr.Name, _pt.X, _pt.Y, _pt.Z );
            _sw.WriteLine( _s );
        }
        _sr.Close();
        _sw.Close();
    }
    /// <summary>
    /// Performs a linear search for the first pair whose name in column ind (0 for the old base, 1
    /// for LT) equals name, returning its row or -1.
    /// </summary>
    static int FindCorrPt( string name, int ind )
    {
        int cnt = MCorr.GetLength( 0 );
        for( int i=0; i<cnt; i++ ) if( name == MCorr[i,ind].Name ) return i;
        return -1;
    }
    /// <summary>
    /// Writes one row per matched pair with the old, corrected and transformed LT coordinates plus
    /// the old→new and LT→new distances, then a row for each unmatched old-base marker with blank
    /// LT columns. _err holds the RMS and maximum of LT→new in slots 0-1 and of old→new in slots
    /// 2-3.
    /// </summary>
    static void SaveCSV( string _fn, out double[] _err )
    {
        _err = new double[4];
        int cnt = 0;
        StreamWriter _sw = new StreamWriter( _fn );
        _sw.NewLine = "\r\n";
        _sw.WriteLine( "Name,Old_X,Old_Y,Old_Z,New_X,New_Y,New_Z,LT_X,LT_Y,LT_Z,dist(OLd..New),dist(LT..New)" );
        for( int _j=0; _j<MCorr.GetLength( 0 ); _j++ ) {
            string _s = MCorr[ _j, 0 ].Name;
            VD3 _ptB = MCorr[ _j, 0 ].Point3D;
            VD3 _ptN = ApplyCorr( ref _ptB );
            VD3 _ptF = MTrans.Apply( ref MCorr[ _j, 1 ].Point3D );
            double _dN = _ptB.Dist( ref _ptN );
            double _dF = _ptF.Dist( ref _ptN );
            _sw.WriteLine( "{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11}", _s, _ptB.X, _ptB.Y, _ptB.Z, _ptN.X, _ptN.Y, _ptN.Z, _ptF.X, _ptF.Y, _ptF.Z, _dN, _dF );
            _err[ 0 ] += _dF * _dF;
            _err[ 1 ] = Math.Max( _err[ 1 ] , _dF );
            _err[ 2 ] += _dN * _dN;
            _err[ 3 ] = Math.Max( _err[ 3 ] , _dN );
            cnt ++;
        }
        // Example: distances 3 and 4 give sqrt((9+16)/2) ≈ 3.54. With no pairs cnt is 0, so both
        // RMS values become NaN.
        _err[ 0 ] = Math.Sqrt( _err[ 0 ] / cnt );
        _err[ 2 ] = Math.Sqrt( _err[ 2 ] / cnt );
        foreach( MarkerAA _mr in OldBase )
        {
            bool _qWrite = true;
            // Unmatched old-base markers are found by comparing names against column 0.
            for( int _j=0; _j<MCorr.GetLength( 0 ); _j++ ) {
                if( _mr.Name == MCorr[ _j, 0 ].Name ) {
                    _qWrite = false;
                    break;
                }
            }
            if( _qWrite ) {
                VD3 _ptB = _mr.Point3D;
                VD3 _ptN = ApplyCorr( ref _ptB );
                double _dN = _ptB.Dist( ref _ptN );
                _sw.WriteLine( "{0},{1},{2},{3},{4},{5},{6},,,,{7},", _mr.Name, _ptB.X, _ptB.Y, _ptB.Z, _ptN.X, _ptN.Y, _ptN.Z, _dN );
            }
        }
        _sw.Close();
    }
    /// <summary> Converts lnCx to transformation matrix MTrans </summary>
    static void CorrectTrans( double[] lnx )
    {
        double[,] _T = new double[ 4, 4 ] { { 1, 0, 0, 0 }, { 0, 1, 0, 0 }, { 0, 0, 1, 0 }, { 0, 0, 0, 1 } };
        _T[ 3, 0 ] = lnx[ NSeg+3 ];
        _T[ 3, 1 ] = lnx[ NSeg+4 ];
        _T[ 3, 2 ] = lnx[ NSeg+5 ];
        _T[ 2, 1 ] = lnx[ NSeg+6 ];
        _T[ 0, 2 ] = lnx[ NSeg+7 ];
        _T[ 1, 0 ] = lnx[ NSeg+8 ];
        _T[ 1, 2 ] = -_T[ 2, 1 ];
        _T[ 2, 0 ] = -_T[ 0, 2 ];
        _T[ 0, 1 ] = -_T[ 1, 0 ];

        // orthogonalize
        for( int i=0; i<3; i++ ) {
            // Gram-Schmidt on the three rotation rows: each row is normalized, then its projection
            // is removed from the rows after it, so the block becomes orthonormal. Example: a row
            // (1, a, 0) is divided by sqrt(1+a²). The translation row is left as it is.
            double _s = MyMath.pyth( _T[ i, 0 ], _T[ i, 1 ], _T[ i, 2 ] );
            _T[ i, 0 ] /= _s;
            _T[ i, 1 ] /= _s;
            _T[ i, 2 ] /= _s;
            for( int j=i+1; j<3; j++ ) {
                _s = _T[ i, 0 ] * _T[ j, 0 ] + _T[ i, 1 ] * _T[ j, 1 ] + _T[ i, 2 ] *_T[ j, 2 ];
                _T[ j, 0 ] -= _s * _T[ i, 0 ];
                _T[ j, 1 ] -= _s * _T[ i, 1 ];
                _T[ j, 2 ] -= _s * _T[ i, 2 ];
            }
        }
        // The update is composed onto the current MTrans rather than replacing it.
        MTrans *= new Matr( _T );
    }
    static VD3 ApplyCorr( ref VD3 pt1 )
    {
        // Converts the point to range d1, polar angle from -Z and azimuth, adds the Corr model,
        // and rebuilds Cartesian coordinates with the same convention. Example: with Corr[3]=10,
        // Corr[4]=20 and d1=5e6, pos is 0.5 and d1 grows by 15.
        double _r = MyMath.pyth( pt1.X, pt1.Y );
        double d1 = MyMath.pyth( pt1.Z, _r );
        double tht = Math.Atan2( _r, -pt1.Z );
        double fi = Math.Atan2( pt1.Y, pt1.X );
        double pos = d1 / dstep;
        d1 += Corr[ 3 ] * (1 - pos) + Corr[ 4 ] * pos;
        double sth = Math.Sin( tht );
        double s2th = Math.Sin( 2 * tht );
        tht += Corr[ 0 ] * sth + Corr[ 1 ] * s2th;
        fi += Corr[ 2 ] * s2th;
        return new VD3( Math.Sin(tht) * Math.Cos( fi ) * d1, Math.Sin(tht) * Math.Sin( fi ) * d1, -Math.Cos( tht ) * d1 );
    }
    /// <summary>
    /// Total unknowns are 3 angular + NSeg range + 3 translation + 3 rotation, so this must change
    /// together with NSeg.
    /// </summary>
    static int LMatr = 11;
    static int NSeg = 2;
    /// <summary>
    /// At this range the second range node applies fully; at range 0 the first node does.
    /// </summary>
    static double dstep = 10.0e6;
    /// <summary>
    /// Accumulated angular and range corrections that ApplyCorr reads.
    /// </summary>
    static double[] Corr;
    static MarkerAA[,] MCorr;
    static Matr MTrans;
    static List<MarkerAA> OldBase, LTBase;
}
}
