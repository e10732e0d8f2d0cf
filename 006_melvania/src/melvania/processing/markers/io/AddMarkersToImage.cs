/*
 * Draws a red circle and the marker's name onto a bitmap for each marker, so placements can be
 * checked by eye. Pixel positions come either from a scan coordinate system or, when none is
 * given, from the px and py already stored on each marker. Either way, the position used is
 * written back to the marker.
 */
using System;
using System.Collections.Generic;
using norlania.lib.math;
using norlania.lib.math.geom;
using System.Drawing;

namespace melvania.processing.markers.io
{
/// <summary>
/// Description of AddMarkersToImage -- adds colored marks around given markers in bitmap -- for visual acceptance check
/// </summary>
public class AddMarkersToImage
{
    public static void AddMarkersToBitmapByXY ( List<MarkerAA> _mrks, Bitmap _bmp )
    { AddMarkersToBitmapByCS( _mrks, null, _bmp ); }
    public static void AddMarkersToBitmapByCS ( List<MarkerAA> _mrks, IScanPicCS _cs, Bitmap _bmp )
    {
        const int _s = 10;
        Graphics _gr = Graphics.FromImage( _bmp );
        Pen _pn = new Pen( Color.Red, 1 );
        Brush _bsh = new SolidBrush( Color.Red  );
        Font xFont = new Font( FontFamily.GenericSansSerif, 2 * _s );
        int _ys = _bmp.Height - 1;
        foreach( MarkerAA markerAA in _mrks )
        {
            string _nm = markerAA.Name;
            int i = _nm.IndexOf( '$' );
            // Keeps the text after the first '$' when something follows it, then strips every
            // trailing "^^": "$$A1^^" becomes "$A1".
            if( i >= 0 && i < _nm.Length-1 ) _nm = _nm.Substring( i+1 );
            while( _nm.EndsWith( "^^" ) ) _nm = _nm.Substring(0,_nm.Length-2 );
            VD3 _pt = markerAA.PointSph;
            int px, py;
            // Markers the coordinate system cannot map, and markers with a negative stored pixel,
            // are skipped.
            if( _cs != null ) { if( !_cs.GetXY( MyMath.IRound(_pt.X), MyMath.IRound(_pt.Y), out px, out py ) ) continue; }
            else {  // image is in ScanPic system
                px = markerAA.px;
                py = markerAA.py;
                if( px < 0 || py < 0 ) continue;
            }
            markerAA.px = px;
            markerAA.py = py;
            // py counts up from the bottom row, so it is flipped to bitmap rows. Example: py=50 in
            // a 1000-row image gives a box top at 939, and the 21-pixel box is centred on the
            // marker.
            _gr.DrawEllipse( _pn, px-_s, _ys-py-_s, 2*_s+1, 2*_s+1 );
            _gr.DrawString( _nm, xFont, _bsh, px+_s+1, _ys-py-_s );
        }
        _gr.Dispose();
    }
}
}
