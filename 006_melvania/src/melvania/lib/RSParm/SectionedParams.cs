/*
 * Holds named sections of Params in a Hashtable keyed by section name and converts them to and
 * from XML. ToXml writes a PARAMETERS root with a version attribute. Under it go SECTION elements
 * with a NAME attribute, each holding PRMELEMENT elements whose NAME attribute and text carry a
 * parameter name and value. FromXml builds each section through Params.SectionFromXml, stores an
 * unnamed one under "default" and merges named ones by name. The typed getters look up the section
 * and delegate to Params. SectionEnumerator wraps a dictionary enumerator over sections.
 */
using System;
using System.Collections;
using System.Xml;
using System.IO;

namespace melvania.lib.RSParm
{
	#region [class SectionedParams : ISParams, IEnumerable]

	/// <summary>
	/// Summary description for SectionedParams.
	/// </summary>
public class SectionedParams : ISParams, IEnumerable
{
	#region [private fields]

	/// <summary>
	/// Section name to Params; the one unnamed section is kept under strDefaultSectName.
	/// </summary>
	protected Hashtable sparms = new Hashtable();
	public const string strPrmName = "NAME";
	public const string strSectionName = "NAME";
	public const string CXmlSectName = "SECTION";
	public const string CXmlTopName = "PARAMETERS";

	/// <summary>
	/// Default section
	/// </summary>
	public const string strDefaultSectName = "default";
	public const string strPrmTag ="PRMELEMENT";

	/// <summary>
	/// Parameters set version
	/// </summary>
	public const string cstrVersion = "version";

	/// <summary>
	/// Written only through Version, so it stays null until a value passes
	/// VersionSupport.CheckVersion.
	/// </summary>
	private string m_version;

	#endregion

	#region [public: ctor]

	public SectionedParams()
	{
	}

	/// <summary>
	/// Each section of prm is rebuilt with the Params copy constructor and keyed by its Name.
	/// </summary>
	public SectionedParams( SectionedParams prm )
	{
		foreach( Params pars in prm )
		{
			sparms.Add( pars.Name, new Params( pars ) );
		}
	}

	#endregion

	#region [public: methods]

	/// <summary>
	/// XmlDocument.Load throws on a missing file or malformed XML; nothing is caught here.
	/// </summary>
	public void Load( string filename )
	{
		XmlDocument xmld = new XmlDocument();
		xmld.Load( filename );
		FromXml( xmld.DocumentElement );
	}

	public string Version
	{
		get { return m_version; } 
		set
		{
			// A rejected value is dropped silently and the previous version stays.
			if ( VersionSupport.CheckVersion( value ) )
			{
				m_version = value;
			}
		}
	}

	/// <summary>
	/// Add .
	/// </summary>
	/// <param name="spParams"></param>
	public virtual void Add( ISParams spParams )
	{
		// Each section goes through Add(IParams), so sections with an existing name are merged,
		// not replaced.
		foreach( Params pars in spParams )
		{
			Add( pars );
		}
	}

	public virtual  void Add( IParams pars )
	{
		string strSectName = pars.Name;
		// A missing section is created empty first so the following Add always has a target.
		if ( this[strSectName] == null )
		{
			CreateSection( strSectName );
		}
		this[strSectName].Add( pars );	
	}

	/// <summary>
	/// Обновить
	/// </summary>
	/// <param name="spParams"></param>
	/// <param name="fAll"></param>
	public virtual void Update( ISParams spParams, bool fAll )
	{
		// Only this object's sections are visited; sections found only in spParams are ignored. A
		// missing match throws when fAll is set and is skipped otherwise.
		foreach( Params pars in this )
		{
			string sname = pars.Name;
			if ( spParams[sname] == null )
			{
				if ( fAll )
				{
					throw new Exception( "No section "+sname );
				}
			}
			else
			{
				pars.Update( spParams[sname], fAll );
			}
		}
	}

	/// <summary>
	/// Построить секционированные параметры по содержимому XML-документа
	/// </summary>
	/// <param name="xpl"></param>
	public virtual void FromXml( XmlElement xpl )
	{
		// GetAttribute returns an empty string when the attribute is absent, and that value still
		// goes through the Version check.
		Version = xpl.GetAttribute( cstrVersion );
		foreach( XmlNode xn in xpl.ChildNodes )
		{
			XmlElement xe = xn as XmlElement;
			// Text, whitespace and XML comment nodes fail the cast; COMMENT elements are skipped
			// by name.
			if ( xe!=null && !xe.Name.Equals("COMMENT") )
			{
				Params pars = Params.SectionFromXml( xe );
				// A second unnamed section throws. A repeated SECTION name is merged into the
				// first through Add.
				if ( pars.Name == null )
				{
					if ( sparms[strDefaultSectName] == null )
					{
						sparms[strDefaultSectName] = pars;
					}
					else
					{
						throw new Exception("Default section doubplicated");
					}
				}
				else
				{
					Add( pars );
				}
			}
		}
	}

	/// <summary>
	/// Получить секцию в виде XML-документа
	/// </summary>
	/// <param name="sect"></param>
	/// <param name="xd"></param>
	/// <returns></returns>
	public static XmlElement ToXml(Params sect, XmlDocument xd)
	{
		XmlElement xs = xd.CreateElement( CXmlSectName );
		if ( sect.Name != null )
		{
			xs.SetAttribute( strSectionName, sect.Name );
		}
		// Names are sorted so the output order does not depend on Hashtable order.
		ArrayList strl = new ArrayList( sect.AllNames );
		strl.Sort();
		foreach( string s in strl )
		{
			XmlElement xe = xd.CreateElement( strPrmTag );
			xe.SetAttribute( strPrmName, s );
			// Params.ValuetoStr turns the stored value into text, given the parameter name.
			XmlText xt = xd.CreateTextNode( Params.ValuetoStr( s, sect[s] ) );
			xe.AppendChild( xt );
			xs.AppendChild( xe );
		}
		return xs;
	}

	public string[] AllSections
	{
		get 
		{
			// Order follows the Hashtable and is unspecified; ToString sorts its copy.
			string[] data = new string[ sparms.Count ];
			sparms.Keys.CopyTo( data, 0 );
			return data;
		}
	}

	public void ToString( TextWriter tw )
	{
		// Output looks like "#<SectionedParams [2]", then " [name]>" plus the section dump for
		// each section, then ">".
		tw.WriteLine( "#<{0} [{1}]", GetType().Name, sparms.Count );
		string[] strl = AllSections;
		Array.Sort( strl );
		foreach( string s in strl)
		{
			tw.WriteLine( " [{0}]>", s );
			((Params)sparms[s]).ToString( tw );
		}
		tw.WriteLine( ">" );
	}

	/// <summary>
	/// Сформировать XML-документ в соответствии с содержимым полей
	/// </summary>
	/// <returns></returns>
	public XmlDocument ToXml()
	{
		XmlDocument xdoc = new XmlDocument();
		// The root element is parsed from "<PARAMETERS/>".
		xdoc.LoadXml( string.Format("<{0}/>", CXmlTopName ) );
		XmlElement troot = xdoc.DocumentElement;
		troot.SetAttribute( cstrVersion, Version );

		// Sections are emitted in sorted key order. The default section's Params.Name is null, so
		// it gets no NAME attribute.
		ArrayList strl = new ArrayList( sparms.Keys );
		strl.Sort();
		foreach( string s in strl )
		{
			XmlElement xs = ToXml( (Params)sparms[s], xdoc );
			troot.AppendChild( xs );
		}
		return xdoc;
	}

	/// <summary>
	/// Сохранить содержимое в XML-файле
	/// </summary>
	/// <param name="fnm"></param>
	public void Save( string fnm )
	{
		XmlDocument xdoc = ToXml();
		xdoc.Save( fnm );
	}

	#endregion

	#region [public: properties]

	public IParams this[string sectName]
	{
		// Returns null for an unknown section.
		get{ return (Params)sparms[sectName]; }
	}

	public void SetParam( string sect, string parm, object val )
	{
		if ( sparms[sect] == null )
		{
			// Unlike the getters below, setting a value creates the section on demand.
			CreateSection( sect );
		}
		((Params)sparms[sect]).Set( parm, val );
	}


	public string GetStringValue( string sect, string parm )
	{
		// No null check: an unknown section gives a NullReferenceException in this and each
		// following getter.
		return ((Params)sparms[sect]).GetStringValue( parm );
	}

	public int GetIntParam( string sect, string parm )
	{
		return ((Params)sparms[sect]).GetInt( parm );
	}

	public bool GetBoolParam( string sect, string parm )
	{
		return ((Params)sparms[sect]).GetBool( parm );
	}

	public double GetDoubleParam( string sect, string parm )
	{
		return ((Params)sparms[sect]).GetDouble( parm );
	}


	public string GetStringParam( string sect, string parm )
	{
		return ((Params)sparms[sect]).GetString( parm );
	}

	public IEnumerator SectEnum( string sect )
	{
		return ((Params)sparms[sect]).GetEnumerator();
	}
	#endregion


	#region [interface: IEnumerable]

	IEnumerator IEnumerable.GetEnumerator()
	{
		// Enumerates the Params values, which the foreach loops over Params in this class depend
		// on.
		return sparms.Values.GetEnumerator();
	}

	#endregion

	#region [private: methods]

	/// <summary>
	/// создать секцию
	/// </summary>
	/// <param name="strName"></param>
	public void CreateSection( string strName )
	{
		// Overwrites any existing section with the same name.
		sparms[strName] = new Params( strName );
	}

	#endregion





}
	#endregion

	#region [class SectionIEnumerator]

	/// <summary>
	/// Summary description for SectionEnumerator.
	/// </summary>
public class SectionEnumerator : IEnumerator
{
	/// <summary>
	/// The typed Current casts the entry's Value to Params. IEnumerator.Current returns the
	/// dictionary enumerator's own Current instead.
	/// </summary>
	private IDictionaryEnumerator m_deSections;

	internal SectionEnumerator( IDictionaryEnumerator deSections )
	{
		m_deSections = deSections;
	}


	#region [public] Properties

	public Params Current
	{
		get { return (Params)m_deSections.Value; }
	}

	#endregion
	
	#region IEnumerator interface
	object IEnumerator.Current
	{
		get { return m_deSections.Current; }
	}

	/// <summary>
	/// Переносит указтаель на следующий словарь в коллекции
	/// </summary>
	/// <returns></returns>
	public bool MoveNext()
	{
		return m_deSections.MoveNext();
	}

	/// <summary>
	/// Переносит указатель перечислителя на коллекцию
	/// </summary>
	public void Reset()
	{
		m_deSections.Reset();
	}
	#endregion

}
	#endregion
}
