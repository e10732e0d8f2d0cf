/*
 * Each entry is stored as a LINE element with DATE and HID attributes and the comment as its text,
 * and FromXml reads such an element back.
 */
using System;
using System.Globalization;
using System.Xml;

namespace melvania.lib.RSParm
{
	/// <summary>
	/// One entry of a parameter set's history: when, by whom (hid) and why.
	/// </summary>
	public class HistoryLine
	{
		public const string strTag = "LINE";
		public DateTime Date;
		public string HID;
		public string Comment;

		public HistoryLine( DateTime date, string hid, string comment )
		{
			Date = date;
			HID = hid;
			Comment = comment;
		}

		public XmlElement ToXml( XmlDocument xd )
		{
			XmlElement xe = xd.CreateElement( strTag );
			// The sortable "s" form drops fractions of a second, so a Date read back is cut to the
			// second.
			xe.SetAttribute( "DATE", Date.ToString( "s", CultureInfo.InvariantCulture ) );
			xe.SetAttribute( "HID", HID );
			// Without a comment no text node is written, and FromXml then gives an empty string,
			// not null.
			if ( Comment != null )
				xe.AppendChild( xd.CreateTextNode( Comment ) );
			return xe;
		}

		public static HistoryLine FromXml( XmlElement xe )
		{
			DateTime dt = DateTime.Parse( xe.GetAttribute( "DATE" ), CultureInfo.InvariantCulture );
			return new HistoryLine( dt, xe.GetAttribute( "HID" ), xe.InnerText );
		}

		public override string ToString()
		{
			return String.Format( "{0:s} {1}: {2}", Date, HID, Comment );
		}
	}
}
