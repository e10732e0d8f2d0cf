/*
 * Reads and writes objects as XML through XmlSerializer. Unknown nodes and attributes in the input
 * are written to the log with their position, except the two xsi schema-location names, and
 * loading continues. A failed load is logged and returns null instead of throwing.
 */
using System;
using System.Xml.Serialization;
using System.Xml;
using System.IO;

namespace melvania.lib.Gen
{
  public class XmlClassHelper
  {

    /// <summary>
    /// Takes ownership of the stream and closes it on both the success path and the failure path.
    /// Callers must cast the result to the type they asked for, and must check it for null.
    /// </summary>
    static public object LoadXML(Stream fs, Type type)
    {
      XmlSerializer und = new XmlSerializer(type);

      und.UnknownNode += new XmlNodeEventHandler(serializer_UnknownNode);
      und.UnknownAttribute += new XmlAttributeEventHandler(serializer_UnknownAttribute);


      Object o = null;
      try
      {
        o = und.Deserialize(fs);
      }
      catch (Exception e)
      {
        LogWin.TraceErrorEx(e);
        fs.Close();
        return null;
      }
      fs.Close();

      return o;
    }

    static public object LoadXML(string fname, Type type)
    {
      // Opening the file happens outside the try in the overload below, so a missing or unreadable
      // file throws to the caller instead of returning null.
      Stream fs = new FileStream(fname, FileMode.Open, FileAccess.Read);
      return LoadXML(fs, type);
    }

    static bool notsupportedattr(string s)
    {
      // Names the schema-location attributes that are expected in input files but have no matching
      // member, so they are not logged.
      return s == "xsi:noNamespaceSchemaLocation" || s == "xsi:schemaLocation";
    }


    protected static void serializer_UnknownNode(object sender, XmlNodeEventArgs e)
    {
      if (!notsupportedattr(e.Name))
      {
        LogWin.Default.Log.WriteLine("Unknown Node:" + e.Name + "\t" + e.Text);
        LogWin.Default.Log.WriteLine("at line " + e.LineNumber + " position " + e.LinePosition);
      }
    }

    protected static void serializer_UnknownAttribute(object sender, XmlAttributeEventArgs e)
    {
      XmlAttribute attr = e.Attr;
      if (!notsupportedattr(attr.Name))
      {
        LogWin.Default.Log.WriteLine("Unknown attribute " + attr.Name + "='" + attr.Value + "'");
        LogWin.Default.Log.WriteLine("at line " + e.LineNumber + " position " + e.LinePosition);
      }
    }

    public static void XMLSave(object obj, Type type, string fname)
    {
      XmlSerializer und = new XmlSerializer(type);
      // FileMode.Create replaces any existing file of the same name.
      Stream fs = new FileStream(fname, FileMode.Create);
      und.Serialize(fs, obj);

      fs.Close();

    }

  }
}
