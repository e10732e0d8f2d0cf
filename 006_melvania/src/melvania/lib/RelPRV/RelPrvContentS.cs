using System.Collections;
using System.Xml;
using zendenix.verify;

namespace melvania.lib.RelPRV
{
	/// <summary>
	/// A parameter file with one of its configurations selected, as the scanner and the
	/// processing use it. The file's default configuration is selected at first.
	/// </summary>
	public class RelPrvContentS : RelPrvContent, IPrvContentS
	{
		private string m_config;

		// *** бросает исключение если ошибочен ***
		public RelPrvContentS( string fname ) : base( fname )
		{
			m_config = DefaultConfigName;
		}

		public RelPrvContentS( melvania.lib.RelPRVClasses.PARAMETERS content ) : base( content )
		{
			m_config = DefaultConfigName;
		}

		public string Config
		{
			get { return m_config; }
			set { m_config = value; }
		}

		public string ConfigName
		{
			get
			{
				Hashtable cfgs = ConfigsEx;
				if ( cfgs == null || m_config == null )
					return null;
				return cfgs[ m_config ] as string;
			}
		}

		public bool HasConfiguration
		{
			get { return m_config != null && GetConfiguration( m_config ) != null; }
		}

		/// <summary>
		/// Compares the CheckSum attribute of the root with the sum rprverifyBase computes over the
		/// file as read (over the content written out when there is no file).
		/// </summary>
		public bool CheckControlSum()
		{
			XmlDocument xd = new XmlDocument();
			xd.LoadXml( ScanParametersFile != null ? File2XmlString( ScanParametersFile ) : Content2XML() );
			XmlAttribute at = xd.DocumentElement.Attributes[ "CheckSum" ];
			if ( at == null )
				return false;
			CheckSum cs = new CheckSum();
			rprverifyBase.ComputeCheckSum( xd.DocumentElement, cs );
			int stored;
			return int.TryParse( at.Value, out stored ) && stored == cs.Value;
		}
	}
}
