/*
 * Loads and saves parameter objects as XML through XmlSerializer. ReadFilters deserializes a
 * FiltersParameters file, or for a null name builds one with every section created empty. LoadXML
 * is the general loader and reads an embedded Filters.xml resource when it gets no file name.
 * Unknown elements and attributes do not stop loading; they are logged with their position, except
 * the two schema-location attributes.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using melvania.lib.Interfaces;
using melvania.lib;
using melvania.lib.Gen;
using melvania.lib.Xml;

namespace melvania.processing.mflib.helper
{
	///
	public class ReadParams
	{
		/// -----------------------------------------------
		public static FiltersParameters ReadFilters(String fn)
		{
			// A null fn never calls LoadXML here. A deserialization failure, or a root of another
			// type, makes the result null.
			FiltersParameters fp = fn != null
					? LoadXML(fn, typeof(FiltersParameters)) as FiltersParameters
					: new FiltersParameters()
					{
						Filters = new FiltersType(),
						MakeMesh = new MakeMeshType(),
						MakeMeshEx = new MakeMeshType(),
						MakePicture = new MakePictureType(),
						MakeScan = new MakeScanType(),
						PointCloud = new PointCloudType(),
						PointCloudEx = new PointCloudType(),
						ProjectManage = new ProjManageType(),
						Version = new FiltersParametersVersion()
					};
			return fp;
		}
		
			
		/// <summary>
		/// Returns null when the content cannot be deserialized. An error opening the file happens
		/// before the try block, so it reaches the caller.
		/// </summary>
		public static object LoadXML(string fname, Type type)
		{
			XmlSerializer serializer = new XmlSerializer(type);
			// The handlers are attached before Deserialize, so unknown content is reported while
			// it is read.
			serializer.UnknownNode += new XmlNodeEventHandler(serializer_UnknownNode);
			serializer.UnknownAttribute += new XmlAttributeEventHandler(serializer_UnknownAttribute);


			// find and open file
			Stream reader;
			if (fname == null)
			{
				GRes gres = GRes.Inst(typeof(ReadParams));
				reader = gres.ResourceStream("Filters.xml");
			}
			else
			{
				reader = new FileStream(fname, FileMode.Open, FileAccess.Read);
			}

			// deserialize object
			object res = null;
			try
			{
				res = serializer.Deserialize(reader);
			}
			catch (Exception e)
			{
				LogWin.TraceErrorEx(e);
				reader.Close();
				return null;
			}
			reader.Close();

			// and return it
			return res;
		}

		/// spearare methofd
		private static bool notsupportedattr(string s)
		{
			// Matches the two schema-location attributes, which the handlers leave out of the log.
			return s == "xsi:noNamespaceSchemaLocation" || s == "xsi:schemaLocation";

		}

		#region XmlSerializer Events
		/// <summary>
		/// Called when unknown element found in input stream during deserialization
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected static void serializer_UnknownNode(object sender, XmlNodeEventArgs e)
		{
			if (!notsupportedattr(e.Name))
			{
				LogWin.Default.Log.WriteLine("Unknown Node:" + e.Name + "\t" + e.Text);
				LogWin.Default.Log.WriteLine("at line " + e.LineNumber + " position " + e.LinePosition);
			}
		}

		/// <summary>
		/// Called when unknown attribute found in input stream during deserialization
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected static void serializer_UnknownAttribute(object sender, XmlAttributeEventArgs e)
		{
			XmlAttribute attr = e.Attr;
			if (!notsupportedattr(attr.Name))
			{
				LogWin.Default.Log.WriteLine("Unknown attribute " + attr.Name + "='" + attr.Value + "'");
				LogWin.Default.Log.WriteLine("at line " + e.LineNumber + " position " + e.LinePosition);
			}

		}

		#endregion //XmlSerializer Events
		/// -----------
		public static void XMLSave(object obj, Type type, string fname)
		{
			// Replaces fname if it exists, and serialization errors pass to the caller.
			XmlSerializer serializer = new XmlSerializer(type);

			Stream writer = new FileStream(fname, FileMode.Create);
			serializer.Serialize(writer, obj);

			writer.Close();
		}
	}
}
