/*
 * A VParams that is its own root: every constructor points m_root at this instance. Load records
 * the file path after the base load. ToXml always passes true to the two-argument form. FromXml
 * also reads the last-update record into lastUpdateLine and lastUpdateSection.
 */
using System.Xml;

namespace melvania.lib.RSParm
{
	#region [class RootVParams : VParams, IRootVParams]
	/// <summary>
	/// Summary description for RootVParams.
	/// </summary>
public class RootVParams : VParams, IRootVParams
{
	#region [fields]

	protected string m_FilePath;
	public HistoryLine lastUpdateLine;
	public VParams lastUpdateSection;

	#endregion

	#region [public: last update]

	public HistoryLine LastUpdateLine
	{
		get { return lastUpdateLine; }
	}

	public IVParams LastUpdateSection
	{
		get { return lastUpdateSection; }
	}

	#endregion

	#region ctor
	public RootVParams()
	{
		m_root = this;
	}


	public RootVParams(string name, System.Guid guid, string _id) : base( name, guid, _id )
	{
		m_root = this;
	}

	public RootVParams( VParams pars, string _id) : base( pars, _id )
	{
		m_root = this;
	}
	#endregion

	#region [public: methods]

	public override XmlElement ToXml(XmlDocument xd)
	{
		return ToXml( xd, true );
	}


	public override void Load(string filename, bool readUnknown)
	{
		base.Load (filename, readUnknown);
		// Set only after base.Load returns, so a load that throws keeps the previous path.
		m_FilePath = filename;
	}
	#endregion


	#region [public: properties]

	public string FilePath
	{
		get {return m_FilePath; }
	}

	public override void FromXml(XmlElement xe, bool readUnknown)
	{
		base.FromXml (xe, readUnknown);
		// GetElementsByTagName searches all descendants, not just direct children, and only the
		// first match is read.
		XmlNodeList xnl = xe.GetElementsByTagName( strLastUpdate );
		if ( xnl.Count > 0 )
		{
			LastUpdateFromXml((XmlElement)xnl[0]);
		}
	}

	public void LastUpdateFromXml(XmlElement xe)
	{
		LastUpdateFromXml( xe, out lastUpdateLine, out lastUpdateSection );
	}


	#endregion


}
	#endregion

}
