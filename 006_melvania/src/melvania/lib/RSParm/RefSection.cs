using System;
using System.Xml;

namespace melvania.lib.RSParm
{
	#region [class RefSection : IRefSection]

	/// <summary>
	/// Summary description for RefSection.
	/// </summary>
public class RefSection : IRefSection
{
	#region [private fields]

	string m_name;
	string m_path;

	/// <summary>
	/// Роль секции в базе
	/// </summary>
	public VParams.SectionRole Role;

	/// <summary>
	/// Guid ссылаемой секции (не обязательное поле
	/// </summary>
	public Guid guid;

	#endregion


	#region [public: ctor]

	/// <summary>
	/// Конструктор
	/// </summary>
	public RefSection()
	{
	}


	/// <summary>
	/// Конструктор с параметрами
	/// </summary>
	/// <param name="name"></param>
	/// <param name="path"></param>
	public RefSection(string name, string path)
	{
		m_name = name;
		m_path = path;
	}

	#endregion

	#region [public: properties]

	/// <summary>
	/// Наименование референции
	/// </summary>
	public string Name
	{
		get{ return m_name; }
	}

	/// <summary>
	/// Путь к секции
	/// </summary>
	public string Path
	{
		get{ return m_path; }
	}

	#endregion


	#region [public: method]

	/// <summary>
	/// Сформировать секцию по XML-якорю
	/// </summary>
	/// <param name="xpe"></param>
	public void FromXml(XmlElement xpe)
	{
		// A missing attribute reads as an empty string, not null, so Name and Path become ""
		// rather than null.
		m_name = xpe.GetAttribute( "NAME" );
		m_path = xpe.GetAttribute( "TO" );
		string strGuid = xpe.InnerText;
		if ( strGuid != null && strGuid !="" )
		{
			// Throws FormatException on text that is not a valid Guid; FromXmlString reports
			// it through its error parameter.
			guid = new Guid( strGuid );
		}
		string strRole = xpe.GetAttribute( "role" );
		// Role is reset on every call, so a missing or empty role attribute always yields
		// Optional.
		Role = VParams.SectionRole.Optional;

		if ( strRole != null && strRole != "" )
		{
			// Case-insensitive parse; an unknown name throws ArgumentException, which
			// FromXmlString reports through its error parameter.
			Role = (VParams.SectionRole)Enum.Parse(typeof(VParams.SectionRole) ,strRole, true );
		}
	}

	/// <summary>
	/// Сформировать секцию по XML-строке
	/// </summary>
	/// <param name="str"></param>
	/// <param name="error"></param>
	public void FromXmlString(string str, out string error)
	{
		error = null;
		XmlDocument xd = new XmlDocument();
		try
		{
			xd.LoadXml(str);
		}
		catch(XmlException xe)
		{
			error = xe.Message;
			return;
		}

		try
		{
			FromXml( xd.DocumentElement );
		}
		catch(ApplicationException ae)
		{
			error = ae.Message;
		}
		catch(FormatException fe)
		{
			error = fe.Message;
		}
		catch(ArgumentException arge)
		{
			error = arge.Message;
		}
	}

	/// <summary>
	/// Сформировать из референции XML-якорь
	/// </summary>
	/// <param name="xd"></param>
	/// <returns></returns>
	public XmlElement ToXml(XmlDocument xd)
	{
		XmlElement xe = xd.CreateElement( "REF" );
		xe.SetAttribute( "TO", Path );
		xe.SetAttribute( "NAME", Name );
		if ( Role != VParams.SectionRole.Optional )
		{
			xe.SetAttribute( "role", Role.ToString() );
		}
		// An empty Guid writes no text node, and FromXml then leaves guid at its default, so the
		// round trip holds.
		if ( !guid.Equals(Guid.Empty) )
		{
			XmlText xt = xd.CreateTextNode( guid.ToString("D") );
			xe.AppendChild( xt );
		}
		return xe;
	}

	/// <summary>
	/// Сформировать XML-строку из референции
	/// </summary>
	/// <returns></returns>
	public string ToXmlString()
	{
		XmlDocument xd = new XmlDocument();
		XmlElement xe = ToXml( xd );
		return VParams.ToXmlString(xd, xe);
	}

	#endregion

}
	#endregion
}
