using melvania.lib.RelPRVClasses;

namespace melvania.lib.RelPRV
{
	/// <summary>
	/// One configuration of a parameter file; GetConfiguration builds its MFConfig.
	/// </summary>
	public class ConfigWrapper
	{
		private ConfigurationType m_conf;

		private ConfigWrapper( ConfigurationType conf )
		{
			m_conf = conf;
		}

		public static ConfigWrapper GetConf( PARAMETERS content, ConfigurationType conf )
		{
			if ( content == null || conf == null )
				return null;
			return new ConfigWrapper( conf );
		}

		public IPrvConfiguration GetConfiguration( RelPrvContent prv )
		{
			return new MFConfig( m_conf.ConfKey, prv );
		}
	}
}
