using System.Xml;

namespace melvania.sc.MelraVex
  {
  /// <summary>
  /// methods to make XML presentation of class
  /// </summary>
  public interface IToXml
    {
    /// <summary>
    /// Export data to XmlElement. May call XmlDocument.CreateElement()
    /// </summary>
    /// <param name="doc">Document where creates new child element</param>
    /// <returns>Created element</returns>
    XmlElement ToXML(XmlDocument doc);
    }
  }
