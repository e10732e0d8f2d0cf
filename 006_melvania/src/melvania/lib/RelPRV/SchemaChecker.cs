using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using melvania.lib.Gen;

namespace melvania.lib.RelPRV
{
	/// <summary>
	/// SchemaChecker checks if xml file an xsd schema collection.
	/// </summary>
	public class SchemaChecker
	{
		XmlSchemaSet m_xsc;
		/// <summary>
		/// Names of embedded resources, loaded through GRes when no schema path is given.
		/// </summary>
		static string [] schemas = { "prvschema.xsd", "HardwareConfiguration.xsd", "Corrections.xsd"};
		
		/// <summary>
		/// Just default ctor
		/// </summary>
		public SchemaChecker()
		{
			newsc(null);
		}

		/// <summary>
		/// about the same
		/// </summary>
		/// <param name="s">name of the file holding the main schema</param>
		public SchemaChecker(string s)
		{
			newsc(s);
		}

		/// <summary>
		/// A null, empty or whitespace-only path loads the three internal schemas. Any other path
		/// loads only that file, without the internal ones.
		/// </summary>
		private void newsc(string s)
		{
			m_xsc = new XmlSchemaSet();
			if (null == s || "" == s.Trim())
			{ // with no external schema the internal ones are used
				
				foreach(string sch in schemas)
				{
					m_xsc.Add(null, 
						new XmlTextReader(
						GRes.Inst(GetType()).ResourceStream(sch)));
				}
			}
			else
				m_xsc.Add(null, s);
		}

		/// <summary>
		/// Validate given input file of parameters in respect of the internal schema.
		/// Give the handler to handle ValidationException
		/// </summary>
		/// <param name="s"></param>
		/// <param name="vhandler"></param>
		public void validatefile(string s, ValidationEventHandler vhandler)
		{
		
			// Opened read-only with FileShare.Read, so other readers can hold the file open at the
			// same time.
			XmlTextReader xtr = 
				new XmlTextReader(
				new FileStream(s, FileMode.Open, FileAccess.Read, FileShare.Read)
				);
            xtr.WhitespaceHandling = WhitespaceHandling.Significant;
			xtrvalidate(xtr, vhandler);
		}
		/// <summary>
		/// Validate a given string with xml data against the internal
		/// parameters schema.
		/// Give the handler to handle ValidationException
		/// </summary>
		public void validatestring(string s, ValidationEventHandler vhandler)
		{
			xtrvalidate(
				new XmlTextReader(new StringReader(s)), vhandler);
		}

		/// <summary>
		/// Actually validate, taking the schema collection to verify 
		/// the xml text
		/// </summary>
		/// <param name="xtr"></param>
		/// <param name="vhandler"></param>
		public void xtrvalidate(XmlTextReader xtr, ValidationEventHandler vhandler)
		{
			// DTDs are ignored and no resolver is set, so reading fetches no external DTD or
			// entity.
			xtr.DtdProcessing = DtdProcessing.Ignore;
			xtr.XmlResolver = null;
			
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.Schemas.Add(m_xsc);
			settings.ValidationType = ValidationType.Schema;
			// Problems reach the handler instead of being thrown. vhandler must not be null,
			// because Invoke is bound here.
			settings.ValidationEventHandler += new ValidationEventHandler(vhandler.Invoke);
			XmlReader rdr = XmlReader.Create(xtr, settings);
			
			// Validation happens only as nodes are read. Stopping early leaves the rest of the
			// document unchecked.
			while (rdr.Read()) 
			{	// just read through all file
			}
			rdr.Close();
		}
	}
}
