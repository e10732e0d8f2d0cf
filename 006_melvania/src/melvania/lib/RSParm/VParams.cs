using System;
using System.Collections;
using System.Xml;

namespace melvania.lib.RSParm
{
	#region [class VParams : Params, ISVParams]

	/// <summary>
	/// A parameter section that holds named values, indexed subsections and references to other
	/// sections, all under one root. The root also keeps identity, version, description and
	/// history. Paths name sections as "a/b#2/c"; a leading '/' starts at the root.
	/// </summary>
public class VParams : Params, ISVParams, ICloneable
{
	#region [types]

	/// <summary>
	/// Role of a section in the base
	/// </summary>
	public enum SectionRole
	{
		Optional = 0,
		Required = 1,
	}

	#endregion

	#region [fields]

	public const string CXmlSectName = "SECTION";
	public const string CXmlRefName = "REF";
	public const string CXmlHistoryName = "HISTORY";
	public const string CXmlDescrName = "DESCRIPTION";
	public const string strIndex = "INDEX";
	public const string strRole = "ROLE";
	public const string strID = "ID";
	public const string strGuid = "GUID";
	public const string strFormat = SectionedParams.cstrVersion;
	protected const string strLastUpdate = "LASTUPDATE";

	protected VParams m_root;
	protected SubSections m_sub;
	protected Hashtable m_refs = new Hashtable();
	protected ArrayList m_history = new ArrayList();
	protected string m_index;
	protected string m_id;
	protected Guid m_guid;
	protected string m_format;
	protected string m_description;
	public SectionRole Role = SectionRole.Optional;

	#endregion

	#region ctor
	public VParams()
	{
		m_root = this;
		m_sub = new SubSections( this );
	}

	public VParams( string name, Guid guid, string _id ) : this()
	{
		m_name = name;
		m_guid = guid;
		m_id = _id;
	}

	/// <summary>
	/// A copy of pars (values and subsections) under a new id.
	/// </summary>
	public VParams( VParams pars, string _id ) : this()
	{
		VParams cp = (VParams)pars.Clone();
		m_name = cp.m_name;
		m_index = cp.m_index;
		m_values = cp.m_values;
		m_refs = cp.m_refs;
		m_guid = cp.m_guid;
		m_format = cp.m_format;
		m_description = cp.m_description;
		m_history = cp.m_history;
		m_sub = cp.m_sub;
		m_id = _id;
		SetRoot( this );
	}

	public virtual VParams NewInstance()
	{
		VParams vp = new VParams();
		vp.SetRoot( m_root );
		return vp;
	}

	public virtual VParams NewInstance( string name )
	{
		VParams vp = NewInstance();
		vp.m_name = name;
		return vp;
	}
	#endregion

	#region [public: structure]

	internal void SetRoot( VParams root )
	{
		m_root = root;
		m_sub.SetRoot( root );
		foreach ( VParams vp in m_sub )
		{
			vp.SetRoot( root );
		}
	}

	public IVParams Root
	{
		get { return m_root; }
	}

	public string Index
	{
		get { return m_index; }
		set { m_index = value; }
	}

	public string Key
	{
		get { return melvania.lib.RSParm.SubSections.GetKey( m_name, m_index ); }
	}

	public bool HasSubsections
	{
		get { return m_sub.Count > 0; }
	}

	public ISubSections SubSections
	{
		get { return m_sub; }
	}

	public IVParams GetSection( string path )
	{
		return GetSection( path, false );
	}

	/// <summary>
	/// With noerr a missing section gives null instead of an ApplicationException.
	/// </summary>
	public IVParams GetSection( string path, bool noerr )
	{
		return Walk( path, false, noerr );
	}

	public IVParams GetOrAddSection( string path )
	{
		return Walk( path, true, false );
	}

	IVParams Walk( string path, bool add, bool noerr )
	{
		VParams cur = this;
		if ( path.StartsWith( "/" ) )
		{
			cur = m_root;
		}
		foreach ( string part in path.Split( new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries ) )
		{
			VParams next = (VParams)cur.m_sub.GetKey( part );
			if ( next == null && part.IndexOf( '#' ) < 0 && cur.m_sub.CountIndexes( part ) == 1 )
			{
				next = (VParams)cur.m_sub[ part ];
			}
			if ( next == null && add )
			{
				string[] ni = part.Split( '#' );
				cur.m_sub.NAdd( ni[ 0 ], ni.Length > 1 ? ni[ 1 ] : null );
				next = (VParams)cur.m_sub.GetKey( part );
			}
			if ( next == null )
			{
				if ( noerr )
					return null;
				throw new ApplicationException( "No section " + path );
			}
			cur = next;
		}
		return cur;
	}

	public void NAdd( IVParams prm )
	{
		m_sub.NAdd( prm );
	}

	public void NAdd( string path, IVParams prm )
	{
		GetOrAddSection( path ).NAdd( prm );
	}

	/// <summary>
	/// Paths of the subsections, relative to this one; with rec those of their subsections too.
	/// </summary>
	public string[] GetPathList( bool rec )
	{
		ArrayList al = new ArrayList();
		CollectPaths( "", rec, al );
		return (string[])al.ToArray( typeof( string ) );
	}

	void CollectPaths( string prefix, bool rec, ArrayList al )
	{
		foreach ( VParams vp in m_sub )
		{
			string p = prefix + vp.Key;
			al.Add( p );
			if ( rec )
				vp.CollectPaths( p + "/", rec, al );
		}
	}

	#endregion

	#region [public: references]

	public string[] RefNames
	{
		get
		{
			string[] data = new string[ m_refs.Count ];
			m_refs.Keys.CopyTo( data, 0 );
			return data;
		}
	}

	public IRefSection[] RefSections
	{
		get
		{
			IRefSection[] data = new IRefSection[ m_refs.Count ];
			m_refs.Values.CopyTo( data, 0 );
			return data;
		}
	}

	public IRefSection RefSection( string name )
	{
		return (IRefSection)m_refs[ name ];
	}

	public void AddReference( string name, string to )
	{
		m_refs[ name ] = new RefSection( name, to );
	}

	public void DeleteReference( string name )
	{
		m_refs.Remove( name );
	}

	#endregion

	#region [public: identity, version, history]

	public string FormatID
	{
		get { return m_root.m_format; }
	}

	public string ID
	{
		get { return m_root.m_id; }
	}

	public Guid Guid
	{
		get { return m_root.m_guid; }
	}

	public string Description
	{
		get { return m_description; }
	}

	public void SetDescription( string descr )
	{
		m_description = descr;
	}

	public bool CheckVersion()
	{
		return VersionSupport.CheckVersion( FormatID );
	}

	public bool CheckRVersion()
	{
		return CheckVersion();
	}

	public void SetIdentity( Guid guid, string hid, string comment )
	{
		m_root.m_guid = guid;
		AddHistory( hid, comment );
	}

	public void SetIdentity( string hid, string comment )
	{
		SetIdentity( Guid.NewGuid(), hid, comment );
	}

	/// <summary>
	/// The line goes into the root's history and becomes the root's last update, naming this
	/// section.
	/// </summary>
	public void AddHistory( string hid, string comment )
	{
		HistoryLine hl = new HistoryLine( DateTime.Now, hid, comment );
		m_root.m_history.Add( hl );
		RootVParams rp = m_root as RootVParams;
		if ( rp != null )
		{
			rp.lastUpdateLine = hl;
			rp.lastUpdateSection = this;
		}
	}

	public HistoryLine[] History
	{
		get { return (HistoryLine[])m_root.m_history.ToArray( typeof( HistoryLine ) ); }
	}

	/// <summary>
	/// Values and subsections of prm are added into this section (same keys are updated), then
	/// the merge is recorded in the history under sign.
	/// </summary>
	public void MergeParams( ISVParams prm, object sign, string comment )
	{
		MergeSection( (VParams)prm );
		AddHistory( sign == null ? null : sign.ToString(), comment );
	}

	void MergeSection( VParams prm )
	{
		base.Add( prm );
		foreach ( VParams vp in prm.m_sub )
		{
			VParams mine = (VParams)m_sub.GetKey( vp.Key );
			if ( mine == null )
			{
				VParams cp = (VParams)vp.Clone();
				cp.SetRoot( m_root );
				m_sub.NAdd( cp );
			}
			else
			{
				mine.MergeSection( vp );
			}
		}
	}

	/// <summary>
	/// A copy of the section at path as a root of its own, keeping this root's id.
	/// </summary>
	public ISVParams ExtractSection( string path )
	{
		return new RootVParams( (VParams)GetSection( path ), ID );
	}

	#endregion

	#region [public: values]

	/// <summary>
	/// A section merges into the subsection of its key; plain parameters merge into this one.
	/// </summary>
	public override void Add( IParams pars )
	{
		if ( pars is IVParams )
		{
			m_sub.Add( pars );
		}
		else
		{
			base.Add( pars );
		}
	}

	/// <summary>
	/// A sum over this section's names and values in name order.
	/// </summary>
	public int CheckSum()
	{
		int cs = 0;
		string[] names = AllNames;
		Array.Sort( names, StringComparer.Ordinal );
		foreach ( string n in names )
		{
			cs = Sum( Sum( cs, n ), GetStringValue( n ) );
		}
		return cs;
	}

	/// <summary>
	/// CheckSum over this section and, by key order, all its subsections.
	/// </summary>
	public int CheckRSum()
	{
		int cs = CheckSum();
		string[] keys = m_sub.AllSections;
		Array.Sort( keys, StringComparer.Ordinal );
		foreach ( string k in keys )
		{
			cs = Sum( Sum( cs, k ), ((VParams)m_sub.GetKey( k )).CheckRSum() );
		}
		return cs;
	}

	static int Sum( int cs, string s )
	{
		foreach ( char c in s )
			cs = unchecked( cs * 31 + c );
		return cs;
	}

	static int Sum( int cs, int v )
	{
		return unchecked( cs * 31 + v );
	}

	/// <summary>
	/// Compares the values of both sets by text; every difference is added to mismatch as
	/// "p1.name=v1 p2.name=v2".
	/// </summary>
	public bool MatchParams( IParams prm, ArrayList mismatch, string p1, string p2 )
	{
		bool ok = true;
		ArrayList names = new ArrayList( AllNames );
		foreach ( string n in prm.AllNames )
			if ( !names.Contains( n ) )
				names.Add( n );
		names.Sort();
		foreach ( string n in names )
		{
			string v1 = Has( n ) ? GetStringValue( n ) : null;
			string v2 = prm.Has( n ) ? prm.GetStringValue( n ) : null;
			if ( v1 != v2 )
			{
				ok = false;
				if ( mismatch != null )
					mismatch.Add( String.Format( "{0}.{1}={2} {3}.{1}={4}", p1, n, v1, p2, v2 ) );
			}
		}
		return ok;
	}

	/// <summary>
	/// MatchParams for this section and every subsection, matched by key.
	/// </summary>
	public bool MatchRParams( IVParams prm, ArrayList mismatch, string p1, string p2 )
	{
		bool ok = MatchParams( prm, mismatch, p1, p2 );
		foreach ( VParams vp in m_sub )
		{
			IVParams other = prm.GetSection( vp.Key, true );
			if ( other == null )
			{
				ok = false;
				if ( mismatch != null )
					mismatch.Add( String.Format( "{0}/{1} missing in {2}", p1, vp.Key, p2 ) );
				continue;
			}
			ok &= vp.MatchRParams( other, mismatch, p1 + "/" + vp.Key, p2 + "/" + vp.Key );
		}
		return ok;
	}

	#endregion

	#region [public: copy]

	public virtual object Clone()
	{
		VParams vp = (VParams)MemberwiseClone();
		vp.m_values = (Hashtable)m_values.Clone();
		vp.m_handlers = new Hashtable();
		vp.m_refs = (Hashtable)m_refs.Clone();
		vp.m_history = (ArrayList)m_history.Clone();
		vp.m_sub = (SubSections)m_sub.Clone();
		return vp;
	}

	#endregion

	#region [public: XML]

	public virtual XmlElement ToXml( XmlDocument xd )
	{
		return ToXml( xd, false );
	}

	/// <summary>
	/// A SECTION element with the values, references and subsections; as root it is the
	/// PARAMETERS element and also carries identity, description, history and the last update.
	/// </summary>
	public virtual XmlElement ToXml( XmlDocument xd, bool root )
	{
		XmlElement xe = xd.CreateElement( root ? SectionedParams.CXmlTopName : CXmlSectName );
		if ( m_name != null )
			xe.SetAttribute( SectionedParams.strSectionName, m_name );
		if ( m_index != null )
			xe.SetAttribute( strIndex, m_index );
		if ( Role != SectionRole.Optional )
			xe.SetAttribute( strRole, Role.ToString() );
		if ( root )
		{
			if ( m_id != null )
				xe.SetAttribute( strID, m_id );
			if ( m_guid != Guid.Empty )
				xe.SetAttribute( strGuid, m_guid.ToString( "D" ) );
			if ( m_format != null )
				xe.SetAttribute( strFormat, m_format );
		}
		if ( m_description != null )
		{
			XmlElement xd1 = xd.CreateElement( CXmlDescrName );
			xd1.AppendChild( xd.CreateTextNode( m_description ) );
			xe.AppendChild( xd1 );
		}
		if ( root && m_history.Count > 0 )
		{
			XmlElement xh = xd.CreateElement( CXmlHistoryName );
			foreach ( HistoryLine hl in m_history )
				xh.AppendChild( hl.ToXml( xd ) );
			xe.AppendChild( xh );
		}
		string[] names = AllNames;
		Array.Sort( names );
		foreach ( string s in names )
		{
			XmlElement xp = xd.CreateElement( SectionedParams.strPrmTag );
			xp.SetAttribute( SectionedParams.strPrmName, s );
			xp.AppendChild( xd.CreateTextNode( GetStringValue( s ) ) );
			xe.AppendChild( xp );
		}
		foreach ( RefSection rs in m_refs.Values )
			xe.AppendChild( rs.ToXml( xd ) );
		string[] keys = m_sub.AllSections;
		Array.Sort( keys );
		foreach ( string k in keys )
			xe.AppendChild( ((VParams)m_sub.GetKey( k )).ToXml( xd, false ) );
		RootVParams rp = this as RootVParams;
		if ( root && rp != null && rp.lastUpdateLine != null )
		{
			XmlElement xl = xd.CreateElement( strLastUpdate );
			if ( rp.lastUpdateSection != null && rp.lastUpdateSection != this )
				xl.SetAttribute( "PATH", rp.lastUpdateSection.PathFromRoot() );
			xl.AppendChild( rp.lastUpdateLine.ToXml( xd ) );
			xe.AppendChild( xl );
		}
		return xe;
	}

	string PathFromRoot()
	{
		foreach ( string p in m_root.GetPathList( true ) )
			if ( m_root.GetSection( p, true ) == this )
				return p;
		return "";
	}

	public static string ToXmlString( XmlDocument xd, XmlElement xe )
	{
		return xe.OuterXml;
	}

	public virtual void Load( string filename, bool readUnknown )
	{
		XmlDocument xd = new XmlDocument();
		xd.Load( filename );
		FromXml( xd.DocumentElement, readUnknown );
	}

	/// <summary>
	/// Reads what ToXml writes; unless readUnknown, values of parameters PDescr does not
	/// describe are left out.
	/// </summary>
	public virtual void FromXml( XmlElement xe, bool readUnknown )
	{
		string s = xe.GetAttribute( SectionedParams.strSectionName );
		m_name = s == "" ? null : s;
		s = xe.GetAttribute( strIndex );
		m_index = s == "" ? null : s;
		s = xe.GetAttribute( strRole );
		if ( s != "" )
			Role = (SectionRole)Enum.Parse( typeof( SectionRole ), s, true );
		if ( xe.HasAttribute( strID ) )
			m_id = xe.GetAttribute( strID );
		if ( xe.HasAttribute( strGuid ) )
			m_guid = new Guid( xe.GetAttribute( strGuid ) );
		if ( xe.HasAttribute( strFormat ) )
			m_format = xe.GetAttribute( strFormat );
		ReadValues( xe, readUnknown );
		foreach ( XmlNode xn in xe.ChildNodes )
		{
			XmlElement xc = xn as XmlElement;
			if ( xc == null )
				continue;
			switch ( xc.Name )
			{
				case CXmlSectName:
					VParams vp = NewInstance();
					vp.FromXml( xc, readUnknown );
					m_sub.NAdd( vp );
					break;
				case CXmlRefName:
					RefSection rs = new RefSection();
					rs.FromXml( xc );
					m_refs[ rs.Name ] = rs;
					break;
				case CXmlDescrName:
					m_description = xc.InnerText;
					break;
				case CXmlHistoryName:
					foreach ( XmlNode xl in xc.ChildNodes )
						if ( xl is XmlElement )
							m_history.Add( HistoryLine.FromXml( (XmlElement)xl ) );
					break;
			}
		}
		m_changed = false;
	}

	/// <summary>
	/// Reads a LASTUPDATE element: its history line and the section its PATH names (this one when
	/// there is no path).
	/// </summary>
	protected void LastUpdateFromXml( XmlElement xe, out HistoryLine line, out VParams section )
	{
		line = null;
		foreach ( XmlNode xn in xe.ChildNodes )
			if ( xn is XmlElement && xn.Name == HistoryLine.strTag )
				line = HistoryLine.FromXml( (XmlElement)xn );
		string path = xe.GetAttribute( "PATH" );
		section = path == "" ? this : (VParams)GetSection( path, true );
	}

	#endregion
}
	#endregion
}
