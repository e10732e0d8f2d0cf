using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Xml;

namespace melvania.lib.RSParm
{
	#region [class Params : IParams]

	/// <summary>
	/// A named set of named values. Values read from a file stay text unless PDescr describes the
	/// parameter; the typed getters convert either form.
	/// </summary>
public class Params : IParams
{
	#region [fields]

	protected Hashtable m_values = new Hashtable();
	protected Hashtable m_handlers = new Hashtable();
	protected string m_name;
	protected bool m_changed;

	#endregion

	#region ctor
	public Params()
	{
	}

	public Params( string name )
	{
		m_name = name;
	}

	public Params( Params pars )
	{
		m_name = pars.m_name;
		foreach ( DictionaryEntry de in pars.m_values )
		{
			m_values[ de.Key ] = de.Value;
		}
	}
	#endregion

	#region [public: values]

	public string Name
	{
		get { return m_name; }
		set { m_name = value; }
	}

	public int Count
	{
		get { return m_values.Count; }
	}

	public bool Changed
	{
		get { return m_changed; }
	}

	public string[] AllNames
	{
		get
		{
			string[] data = new string[ m_values.Count ];
			m_values.Keys.CopyTo( data, 0 );
			return data;
		}
	}

	public object this[string name]
	{
		get { return Get( name ); }
		set { Set( name, value ); }
	}

	public object Get( string name )
	{
		return m_values[ name ];
	}

	public bool Has( string name )
	{
		return m_values.ContainsKey( name );
	}

	/// <summary>
	/// Stores the value, marks the set changed and tells the parameter's subscribers.
	/// </summary>
	public virtual void Set( string name, object value )
	{
		m_values[ name ] = value;
		m_changed = true;
		RSParmEventHandler h = (RSParmEventHandler)m_handlers[ name ];
		if ( h != null )
		{
			h( name, value );
		}
	}

	public void Add( string name, object val )
	{
		Set( name, val );
	}

	public virtual void Add( IParams pars )
	{
		foreach ( string n in pars.AllNames )
		{
			Set( n, pars.Get( n ) );
		}
	}

	public void Sub( IParams pars )
	{
		foreach ( string n in pars.AllNames )
		{
			Remove( n );
		}
	}

	public void Remove( string name )
	{
		if ( m_values.ContainsKey( name ) )
		{
			m_values.Remove( name );
			m_changed = true;
		}
	}

	/// <summary>
	/// Takes the values of pParams for the names this set has; with fAll every one of them must
	/// be there.
	/// </summary>
	public virtual void Update( IParams pParams, bool fAll )
	{
		foreach ( string n in AllNames )
		{
			if ( pParams.Has( n ) )
			{
				Set( n, pParams.Get( n ) );
			}
			else if ( fAll )
			{
				throw new Exception( "No parameter " + n );
			}
		}
	}

	public void Subscribe( string name, RSParmEventHandler h )
	{
		m_handlers[ name ] = Delegate.Combine( (Delegate)m_handlers[ name ], h );
	}

	public void UnSubscribe( string name, RSParmEventHandler h )
	{
		m_handlers[ name ] = Delegate.Remove( (Delegate)m_handlers[ name ], h );
	}

	#endregion

	#region [public: typed getters]

	public bool GetBool( string name )
	{
		object o = Get( name );
		if ( o is string )
			return Boolean.Parse( ((string)o).Trim() );
		return Convert.ToBoolean( o, CultureInfo.InvariantCulture );
	}

	public int GetInt( string name )
	{
		return Convert.ToInt32( Get( name ), CultureInfo.InvariantCulture );
	}

	public double GetDouble( string name )
	{
		return Convert.ToDouble( Get( name ), CultureInfo.InvariantCulture );
	}

	public string GetString( string name )
	{
		object o = Get( name );
		return o == null ? null : GetStringValue( name );
	}

	public string GetString( string name, string val )
	{
		return Has( name ) ? GetString( name ) : val;
	}

	public bool GetBool( string name, bool v )
	{
		return Has( name ) ? GetBool( name ) : v;
	}

	public int GetInt( string name, int v )
	{
		return Has( name ) ? GetInt( name ) : v;
	}

	public double GetDouble( string name, double v )
	{
		return Has( name ) ? GetDouble( name ) : v;
	}

	public string GetStringValue( string name )
	{
		return ValuetoStr( name, Get( name ) );
	}

	/// <summary>
	/// Arrays are kept as they are; text is split on the parameter's separator (',' if none is
	/// described).
	/// </summary>
	public Array GetVector( string name )
	{
		object o = Get( name );
		if ( o == null || o is Array )
			return (Array)o;
		PDescr pd = PDescr.Get( name );
		if ( pd != null && pd.Type is XTypeVectorT )
			return (Array)pd.FromString( o.ToString() );
		return o.ToString().Split( new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries );
	}

	#endregion

	#region [public: text and XML]

	/// <summary>
	/// The text a value is stored under: invariant numbers, "true"/"false", and arrays joined with
	/// the parameter's separator.
	/// </summary>
	public static string ValuetoStr( string name, object val )
	{
		if ( val == null )
			return "";
		if ( val is string )
			return (string)val;
		if ( val is bool )
			return ((bool)val) ? "true" : "false";
		if ( val is Array )
		{
			PDescr pd = PDescr.Get( name );
			string sep = pd == null ? "," : pd.Separator;
			ArrayList parts = new ArrayList();
			foreach ( object o in (Array)val )
				parts.Add( ValuetoStr( null, o ) );
			return String.Join( sep, (string[])parts.ToArray( typeof( string ) ) );
		}
		if ( val is double )
			return ((double)val).ToString( "R", CultureInfo.InvariantCulture );
		IFormattable f = val as IFormattable;
		return f != null ? f.ToString( null, CultureInfo.InvariantCulture ) : val.ToString();
	}

	/// <summary>
	/// Text to the described type of the parameter; undescribed parameters stay text.
	/// </summary>
	public static object StrToValue( string name, string str )
	{
		PDescr pd = PDescr.Get( name );
		return pd == null ? str : pd.FromString( str );
	}

	/// <summary>
	/// A SECTION element with PRMELEMENT children; the section's NAME attribute is the name
	/// (null when absent).
	/// </summary>
	public static Params SectionFromXml( XmlElement xe )
	{
		Params pars = new Params();
		string name = xe.GetAttribute( SectionedParams.strSectionName );
		pars.Name = name == "" ? null : name;
		pars.ReadValues( xe, true );
		return pars;
	}

	/// <summary>
	/// Reads the PRMELEMENT children; unless readUnknown, only described parameters are taken.
	/// </summary>
	protected void ReadValues( XmlElement xe, bool readUnknown )
	{
		foreach ( XmlNode xn in xe.ChildNodes )
		{
			XmlElement xp = xn as XmlElement;
			if ( xp != null && xp.Name == SectionedParams.strPrmTag )
			{
				string n = xp.GetAttribute( SectionedParams.strPrmName );
				if ( readUnknown || PDescr.Get( n ) != null )
				{
					m_values[ n ] = StrToValue( n, xp.InnerText );
				}
			}
		}
	}

	public void ToString( TextWriter tw )
	{
		string[] strl = AllNames;
		Array.Sort( strl );
		foreach ( string s in strl )
		{
			tw.WriteLine( "  {0} = {1}", s, GetStringValue( s ) );
		}
	}

	#endregion

	#region [interface: IEnumerable]

	public IEnumerator GetEnumerator()
	{
		return m_values.GetEnumerator();
	}

	#endregion
}
	#endregion
}
