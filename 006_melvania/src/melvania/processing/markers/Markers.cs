/*
 * Keeps a registry of named markers, notifies registered viewers of every addition, removal and
 * change, and reads and writes marker sets through MarkerIO. It also compares measured 3D marker
 * positions against base positions and gathers running statistics of the differences. Markers
 * stores entries in a Hashtable keyed by marker name, so each name appears at most once and
 * AddMarker refuses duplicates. Loading replaces any existing marker of the same name by removing
 * it and then adding the new one, so viewers see a removal followed by an addition. MarkerDiff
 * produces one comparison, MarkerStat feeds its seven fields into XStat accumulators, and both
 * write text or CSV output.
 */
using System;
using System.IO;
using System.Drawing;

using System.Collections;
using System.Collections.Generic;
using System.Text;

using melvania.processing.markers.io;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.processing.markers
{
	/// <summary>container of markers and their valuew (post-processing markers)</summary>
	public class Markers
	{
		// singleton
		public static Markers Default = new Markers();

		private ArrayList m_mvs; // IMarkerViewers, list of registered viewers
		private Hashtable m_htm; // Marker, hashtableof registered markers

		#region change notification
		/// <summary> UpdateViews - It forces a refresh of all registered viewers</summary>
		public void UpdateViews()
		{
			// Every viewer is sent OnMarkerAdded again for every marker, so viewers must tolerate
			// repeated additions of the same marker.
			foreach( Marker mark in m_htm.Values )
				foreach( IMarkerViewer mv in m_mvs )
					mv.OnMarkerAdded( mark );
		}
		#endregion

		public Markers()
		{
			m_htm = new Hashtable();
			m_mvs = new ArrayList();
		}
		
		/// <summary>Count - This property gives the markers count.</summary>
		public int Count
		{
			get { return m_htm.Count; }
		}
		/// <summary>Values - This property give access (only read) to Values (IEnumerator).</summary>
		public ICollection Values
		{
			get { return m_htm.Values; }
		}
		/// <summary>Clear - This method removes all markers.</summary>
		public void Clear()
		{
			// Keys are copied first because RemoveMarker changes the Hashtable, and changing it
			// while enumerating its Keys throws. Each removal goes through RemoveMarker so viewers
			// get OnMarkerRemoved for every marker.
			List<string> _lst = new List<string>();
			foreach( string _key in m_htm.Keys )
				_lst.Add( _key );
			foreach( string _key in _lst )
				RemoveMarker( _key );
		}
		/// <summary>ContainsKey - This method indicates if contains a marker with the KEY (NAME)</summary>
		public bool ContainsKey(string n)
		{
			return m_htm.ContainsKey(n);
		}

		#region file I/O
		public void SaveXml(string fn)
		{
			// The list holds the Marker objects themselves, built by ToList, as their MarkerAA
			// base type.
			MarkerIO.SaveFileXml(fn,ToList());
		}

		/// <summary>
		///	Save - It saves the markers in a file mff format.
		/// </summary>
		public void Save(string fn, string[] head, bool qxyz)
		{
			MarkerIO.SaveFile( fn, ToList(), head, qxyz );
		}
		
		/// <summary>
		/// SaveTopo - saves the markers in topo format
		/// </summary>
		public void SaveTopo(string fn )
		{
			MarkerIO.SaveTopo( fn, ToList(), 1.0, true, "\t" );
		}

		/// <summary> Load - it loads the Markers from the list </summary>
		public void LoadFromList( List<MarkerAA> mm )
		{
			// A null list is ignored. A name already present is removed first, because AddMarker
			// would otherwise return false and keep the old marker.
			if( mm == null )
				return;
			foreach( MarkerAA m in mm )
			{
				if( m_htm.ContainsKey(m.Name) )
					RemoveMarker(m.Name);
				Marker _m = new Marker(m);
				AddMarker (_m);
			}
		}
		/// <summary>
		/// Behaves the same as LoadFromList, but takes an array.
		/// </summary>
		public void LoadFromArray( MarkerAA[] mm )
		{
			if( mm == null )
				return;
			foreach( MarkerAA m in mm )
			{
				if( m_htm.ContainsKey(m.Name) )
					RemoveMarker(m.Name);
				Marker _m = new Marker(m);
				AddMarker (_m);
			}
		}
		public List<MarkerAA> ToList()
		{
			// The order follows Hashtable enumeration, so saved files may list markers in any
			// order.
			List<MarkerAA> _lst = new List<MarkerAA>();
			foreach( Marker m in m_htm.Values )
				_lst.Add( m );
			return _lst;
		}
		
		public void LoadXml(string fn)
		{
			LoadFromList( MarkerIO.ReadFileXml(fn) );
		}

		public void Load(string fn)
		{
			LoadFromList( MarkerIO.ReadFile(fn) );
		}
		#endregion
		
		#region Viewers support
		/// <summary>Viewers - it gives access to the external viewers</summary>
		public ArrayList Viewers { get { return m_mvs; } }
		/// <summary> AddViewer - this method enables a new viewers</summary>
		public void AddViewer( IMarkerViewer iv )
		{
			// The new viewer is sent every existing marker at once, so it does not need to query
			// the registry separately.
			m_mvs.Add( iv );
			foreach( Marker m in m_htm.Values )
				iv.OnMarkerAdded( m );
		}
		/// <summary> RemoveViewer - this method removes a registered viewers</summary>
		public void RemoveViewer( IMarkerViewer iv )
		{
			m_mvs.Remove( iv );
		}
		#endregion

		#region markers modification
		/// <summary>AddMarker - It adds a new marker</summary>
		public bool AddMarker( Marker m )
		{
			// On a duplicate name nothing is stored and no viewer is notified.
			if( m_htm.ContainsKey( m.Name ) )
				return false;
			m_htm.Add( m.Name, m );
			foreach( IMarkerViewer mv in m_mvs )
				mv.OnMarkerAdded( m );
			return true;
		}
		/// <summary>RemoveMarker removes the registerd markers</summary>
		public bool RemoveMarker(string name)
		{
			if( ! m_htm.ContainsKey(name) )
				return false;
			// The marker is fetched before it is removed so viewers still get the removed object.
			Marker m = (Marker)m_htm[name];
			m_htm.Remove( name );
			foreach( IMarkerViewer mv in m_mvs )
				mv.OnMarkerRemoved( m );
			return true;
		}
		/// <summary>Indexer - gives the registered marker with the name</summary>
		public Marker this[ string name ]
		{
			get 
			{ 
				if( ! m_htm.ContainsKey(name) )
					return null;
				return (Marker)m_htm[name];
			}
		}
		/// <summary> MarkerChanged - the method forces an update of the markers viewer,</summary>
		public bool MarkerChanged( Marker m )
		{
			// Only the name is checked, not whether m is the stored instance.
			if( ! m_htm.ContainsKey( m.Name ) )
				return false;
			foreach( IMarkerViewer mv in m_mvs )
				mv.OnMarkerChanged( m );
			return true;
		}
		// Convert(scale,matr,dir) -- applies the orientation matrix and the scale conversion to all markers
		public void Convert(double scale, double[,] matr, bool dir)
		{
			// Coordinates are changed in place, and no viewer is notified; call UpdateViews or
			// MarkerChanged afterwards if views must reflect the change.
			foreach( Marker m in m_htm.Values )
				m.Convert(scale, matr, dir);
		}
		#endregion
		
		public string[] Names
		{
			get 
			{
				// The array is sized from Count, and its order is the Hashtable key order, which
				// is not sorted.
				int _nmrk = m_htm.Count;
				int _ix = 0;
				string[] _names = new string[_nmrk];
				foreach( string _name in m_htm.Keys )
					_names[_ix++] = _name;
				return _names;
			}
		}
	}

	/// <summary>the container for a marker (modelMarkers and setupMarkers + importinfo)</summary>
	public class Marker : MarkerAA
	{
		public System.Drawing.Color Color
		{
			// The colour is stored in the base as an ARGB integer, so this round-trips through
			// ToArgb and FromArgb.
			get { return System.Drawing.Color.FromArgb(IColor); }
			set { IColor = value.ToArgb(); }
		}

		public Marker( MarkerAA aa ) : base()
		{
			aa.CopyTo( this );
			// A copied marker starts unsynced; only the name-only constructor and the constructors
			// given both a 2D and a 3D point start with Sync true.
			m_Sync = false;
		}
		public Marker( string name )
			: base( name, 0, 0, 0, MarkerType.Unknown )
		{
			m_Sync = true;
		}
		public Marker( string name, Point pt )
			: base( name, 0, 0, 0, MarkerType.Unknown )
		{
			Pt2D = pt;
			m_Sync = false;
		}
		public Marker( string name, VD2 pt )
			: base( name, 0, 0, 0, MarkerType.Unknown )
		{
			FPoint = pt;
			m_Sync = false;
		}
		public Marker( string name, VD3 pt )
			: base( name, pt.X, pt.Y, pt.Z, MarkerType.Unknown )
		{
			m_Sync = false;
		}
		public Marker( string name, Point pt, VD3 pt3D )
			: base( name, pt3D.X, pt3D.Y, pt3D.Z, MarkerType.Unknown )
		{
			Pt2D = pt;
			m_Sync = true;
		}
		public Marker( string name, VD2 pt, VD3 pt3D )
			: base( name, pt3D.X, pt3D.Y, pt3D.Z, MarkerType.Unknown )
		{
			FPoint = pt;
			m_Sync = true;
		}

		public bool Sync
		{
			get { return m_Sync; }
			set { m_Sync = value; }
		}

		public VD3 Pt3D
		{
			get { return Point3D; }
			// Every setter that changes a position or drawing resets Sync to false.
			set { Point3D = value; m_Sync = false; }
		}
		public System.Drawing.Point Pt2D
		{
			get { return m_pt2D; }
			// The integer 2D point and the floating point FPoint are kept in step. Setting Pt2D
			// copies it exactly into FPoint.
			set { m_pt2D = value; fPoint = new VD2( value.X, value.Y ); m_Sync = false; }
		}
		public VD2 FPoint
		{
			get { return fPoint; }
			// The cast truncates toward zero, so FPoint (2.7, -1.5) gives Pt2D (2, -1).
			set { fPoint = value; m_pt2D = new Point( (int)value.X, (int)value.Y ); m_Sync = false; }
		}
		public double[,] MDrawUV
		{
			get { return mdrawUV; }
			// Replacing the UV drawing discards the derived 2D drawing.
			set { mdrawUV = value; mdraw2D = null; m_Sync = false; }
		}
		public void SetDrawUV( int[,] mdraw )
		{
			// A null matrix leaves the current drawing untouched; otherwise values are copied
			// element by element into a new double matrix.
			if( mdraw != null )
			{
				double[,] _xx = new double[mdraw.GetLength( 0 ), mdraw.GetLength( 1 )];
				for( int i = 0; i < mdraw.GetLength( 0 ); i++ )
					for( int j = 0; j < mdraw.GetLength( 1 ); j++ )
						_xx[i, j] = mdraw[i, j];
				MDrawUV = _xx;
			}
		}
		public double[,] MDraw2D
		{
			get { return mdraw2D; }
			set { mdraw2D = value; m_Sync = false; }
		}

		private System.Drawing.Point m_pt2D;
		private double[,] mdrawUV, mdraw2D;

		private VD2 fPoint;
		private bool m_Sync;
	}

	public struct MarkerInPic // temporary
	{
		internal int ix, iy; // pos
		internal int da, db; // min-max angles
		internal double val;
		internal double Dist2( ref MarkerInPic x )
		{
			// Returns the squared pixel distance and avoids a square root; callers compare it with
			// a squared radius.
			return (ix-x.ix)*(ix-x.ix)+(iy-x.iy)*(iy-x.iy);
		}
		public int X { get { return ix; } }
		public int Y { get { return iy; } }
	}

	public struct MarkerDiff
	{
		/// <summary>
		/// Compares a measured point with a base point, both treated as vectors from the origin.
		/// DPan is the difference of azimuths, DMirror the difference of elevations, and DAng the
		/// full angle between the two vectors.
		/// </summary>
		public double DPan, DMirror, DAng; // angular differences
		public double D3D, Rel3D; // micron/ppm
		public double D1D, Rel1D;

		public MarkerDiff( VD3 mrk, VD3 mbase, bool qfront )
		{

			double _r = Math.Sqrt( mrk.Dist2( new VD3() ) );
			double _r1 = Math.Sqrt( mbase.Dist2( new VD3() ) );
			double _dist = Math.Sqrt( mrk.Dist2( mbase ) );
			// Y is negated, so the sign of azimuth is the reverse of the usual counter-clockwise
			// convention.
			double _a = Math.Atan2( -mrk.Y, mrk.X );
			double _a1 = Math.Atan2( -mbase.Y, mbase.X );
			double _da = Math.Atan2( mrk.Z, MyMath.pyth( mrk.X, mrk.Y ) );
			double _da1 = Math.Atan2( mbase.Z, MyMath.pyth( mbase.X, mbase.Y ) );
			this.DPan = _a - _a1;
			this.DMirror = _da - _da1;
			// Angle between the two rays from the law of cosines; the cosine is kept within -1..1
			// because rounding can push it slightly out of range.
			this.DAng = Math.Acos( Math.Min( 1.0, Math.Max( -1.0, (_r * _r + _r1 * _r1 - _dist * _dist) / 2 / _r / _r1 ) ) );

			// Wraps DPan into about -π..π; for example DPan = 1.5π gives Round(0.75) = 1 and ends
			// as -0.5π.
			this.DPan -= 2 * Math.PI * Math.Round( this.DPan / 2 / Math.PI );

			this.D3D = _dist;
			// The relative errors are taken against the base radius; for example _r = 1000.5 and
			// _r1 = 1000 give D1D = 0.5 and Rel1D = 0.0005, which is 500 ppm once scaled.
			this.Rel3D = _dist / _r1;
			this.D1D = _r - _r1;
			this.Rel1D = _r / _r1 - 1;
			if( !qfront )
				this.DMirror = -this.DMirror;
		}

		public string ToStringSep( string sep1, string sep2 )
		{
			// CF turns radians into arcseconds; the four distance fields use sep1 within the
			// group, and sep2 divides them from the three angle fields.
			double CF = 180 * 3600 / Math.PI; //206264.806247096361
			return String.Format( "{2:F0}{0}{3:F0}{0}{4:F0}{0}{5:F0}{1}{6}{0}{7}{0}{8}",
				sep1, sep2, this.D3D, this.Rel3D * 1E6, this.D1D, this.Rel1D * 1E6,
				InvDouble.toString( this.DAng * CF, "F1" ), InvDouble.toString( this.DPan * CF, "F1" ), InvDouble.toString( this.DMirror * CF, "F1" ) );
		}
	}

	public struct XStat
	{
		public double Min, Max, Avg, SQAvg;
		private int NPt;

		/// <summary>
		/// Running statistics that need no stored samples; the first point sets all four values, so
		/// Min and Max need no sentinel.
		/// </summary>
		public void AddPoint( double v )
		{
			if( NPt == 0 )
			{
				Min = Max = Avg = SQAvg = v;
				NPt++;
				return;
			}
			Min = Math.Min( Min, v );
			Max = Math.Max( Max, v );
			NPt++;
			// Incremental mean and root mean square. For example, after 3 and then 4: Avg = 3 + (4
			// - 3) / 2 = 3.5, and SQAvg = sqrt(9 + (16 - 9) / 2) = sqrt(12.5) ≈ 3.54.
			Avg = Avg + (v - Avg) / NPt;
			double a2 = SQAvg * SQAvg;
			SQAvg = Math.Sqrt( a2 + (v * v - a2) / NPt );
		}

		internal string ToStringHdr( double cf, string fmt )
		{
			string _s = "Avg: {0:" + fmt + "} SQAvg: {1:" + fmt + "} Min: {2:" + fmt + "} Max: {3:" + fmt + "}";
            _s = string.Format(_s, Avg * cf, SQAvg * cf, Min * cf, Max * cf);
            // Commas are turned into dots so the decimal point is a dot whatever the current
            // culture.
            return _s.Replace(",", ".");
		}
		internal string ToStringCSV( double cf, string fmt )
		{
			string _s = "{0:" + fmt + "};{1:" + fmt + "};{2:" + fmt + "};{3:" + fmt + "}";
            _s = string.Format(_s, Avg * cf, SQAvg * cf, Min * cf, Max * cf);
            _s = _s.Replace(",", ".").Replace(";", ","); // Форматирование с точкой, разделители по группам запятая
            return _s;
		}
	}

	public class MarkerStat
	{
		public XStat S_DPan, S_DMirror, S_DAng;
		public XStat S_D3D, S_Rel3D, S_D1D, S_Rel1D;

		/// <summary>
		/// MarkerStat is a class holding XStat struct fields, so AddPoint on each field updates it
		/// in place.
		/// </summary>
		public void AddMarkerDiff( ref MarkerDiff md )
		{
			S_DPan.AddPoint( md.DPan );
			S_DMirror.AddPoint( md.DMirror );
			S_DAng.AddPoint( md.DAng );
			S_D3D.AddPoint( md.D3D );
			S_D1D.AddPoint( md.D1D );
			S_Rel3D.AddPoint( md.Rel3D );
			S_Rel1D.AddPoint( md.Rel1D );
		}
		public void Print( TextWriter tw )
		{
			// The factor 180 * 60 / π turns radians into arcminutes for the three angular lines.
			tw.WriteLine( "3D Error (um): " + S_D3D.ToStringHdr( 1, "F0" ) );
			tw.WriteLine( "Rel 3D Error (ppm): " + S_Rel3D.ToStringHdr( 1E6, "F0" ) );
			tw.WriteLine( "1D Error (um): " + S_D1D.ToStringHdr( 1, "F0" ) );
			tw.WriteLine( "Rel 1D Error (ppm): " + S_Rel1D.ToStringHdr( 1E6, "F0" ) );
			tw.WriteLine( "Angular Error (arcmin): " + S_DAng.ToStringHdr( 180 * 60 / Math.PI, "F2" ) );
			tw.WriteLine( "Horizontal Error: " + S_DPan.ToStringHdr( 180 * 60 / Math.PI, "F2" ) );
			tw.WriteLine( "Vertical Error: " + S_DMirror.ToStringHdr( 180 * 60 / Math.PI, "F2" ) );
		}
		public string ToStringCSV()
		{
			// Gives 28 comma-separated values, four per statistic, in the same order as Print.
			string _s = S_D3D.ToStringCSV( 1, "F0" );
			_s += "," + S_Rel3D.ToStringCSV( 1E6, "F0" );
			_s += "," + S_D1D.ToStringCSV( 1, "F0" );
			_s += "," + S_Rel1D.ToStringCSV( 1E6, "F0" );
			_s += "," + S_DAng.ToStringCSV( 180 * 60 / Math.PI, "F2" );
			_s += "," + S_DPan.ToStringCSV( 180 * 60 / Math.PI, "F2" );
			_s += "," + S_DMirror.ToStringCSV( 180 * 60 / Math.PI, "F2" );
			return _s;
		}
	}
}
