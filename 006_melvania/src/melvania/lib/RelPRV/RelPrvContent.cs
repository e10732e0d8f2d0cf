using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using melvania.lib.Gen;
using norlania.lib.math;

namespace melvania.lib.RelPRV
{
	// *** класс для работы с одним контентом PRV/PRS ***
	public class RelPrvContent : IPrvContent
	{
		/// <summary>
		/// Leaves m_content null, so members that read m_content need content assigned by other
		/// means first.
		/// </summary>
		public RelPrvContent()
		{
		}

		/// <summary>
		/// Wraps an already deserialized tree without copying it, so later SetZPZ edits are seen by
		/// whoever else holds the same object. ScanParametersFile stays null because no file name
		/// is recorded.
		/// </summary>
		public RelPrvContent(melvania.lib.RelPRVClasses.PARAMETERS content)
		{
			this.m_content = content;
		}

		// *** если указано bCheck и файл ошибочен, то выбросит исключение ***
		public RelPrvContent( string fname, bool bChk )
		{
			// With bChk the file is schema-checked before loading, and any validation error
			// throws. Without it the file is deserialized directly and schema problems only reach
			// the unknown-node/attribute log.
			if( bChk )
			{
				ReadValidate(fname);
			}
			else
			{
				LoadPRV( fname );
			}
		}

		// *** бросает исключение если ошибочен ***
		public RelPrvContent( string fname )
		{
			// Always validates, so a file with any schema error throws instead of loading.
			ReadValidate( fname );
		}


		/// <summary>
		/// Reads the file text through Crunch.Load, passing the XML declaration prefix. Both
		/// validation and loading use this, so they see the same text.
		/// </summary>
		public static string File2XmlString( string fname )
		{
			return Crunch.Load( fname, "<?xml" );
		}

		/// <summary>
		/// Validation runs on the whole string before any deserialization. m_errcnt is reset first
		/// so counts from an earlier call on the same instance do not carry over.
		/// </summary>
		private void ReadValidate( string fname )
		{
			m_errcnt = 0;
			// Errors are not thrown during validation. vhandler counts them, and the count is
			// checked after the whole document has been reported, so every error reaches the log.
			SchemaChecker chk = new SchemaChecker();
			string strXml = File2XmlString( fname );
			chk.validatestring( strXml, new ValidationEventHandler( vhandler ) );

			if( m_errcnt > 0 )
			{
				throw new System.Exception( "Wrong zendenix file: " + fname );
			}
			// The file is read a second time here, because LoadPRV works from a file name rather
			// than from the string just validated.
			LoadPRV( fname );
		}

		/// <summary>
		/// Each validation event, warnings included, raises m_errcnt, so a file with only warnings
		/// is still rejected by ReadValidate. Entries are numbered with the running count,
		/// right-aligned to width 4, e.g. "   3. Error:  ...".
		/// </summary>
		private void vhandler( object sender, ValidationEventArgs args )
		{
			m_errcnt ++;
			LogWin.Default.LogEx.WriteLine( String.Format( "{0,4}. {1}:  {2}", m_errcnt, args.Severity, args.Message ) );
		}

		/// <summary>
		/// Deserializes one PARAMETERS tree from an XML string and returns null on any
		/// deserialization failure, after logging it. Unknown nodes and attributes do not fail the
		/// call; the handlers only log them.
		/// </summary>
		public static melvania.lib.RelPRVClasses.PARAMETERS ContentFromString( string xml )
		{
			System.Xml.Serialization.XmlSerializer xmlser =
				new XmlSerializer(typeof(melvania.lib.RelPRVClasses.PARAMETERS));

			xmlser.UnknownNode      += new XmlNodeEventHandler      (serializer_UnknownNode)     ;
			xmlser.UnknownAttribute += new XmlAttributeEventHandler (serializer_UnknownAttribute);

			System.IO.TextReader rdr = new System.IO.StringReader( xml );
			System.Xml.XmlTextReader xrdr = new System.Xml.XmlTextReader( rdr );
			// A null resolver keeps the reader from fetching external resources such as DTDs or
			// external entities referenced by the document.
			xrdr.XmlResolver = null;

			melvania.lib.RelPRVClasses.PARAMETERS pr = null;
			
			try
			{
				pr = (melvania.lib.RelPRVClasses.PARAMETERS)(xmlser.Deserialize( xrdr ));
			}
			catch ( System.Exception x )
			{
				// XmlSerializer usually wraps the real parse problem, with its position, in the
				// inner exception, so that message is logged as well as the full trace.
				if ( x.InnerException != null )
				{
					LogWin.Default.LogEx.WriteLine( x.InnerException.Message );
				}
				LogWin.TraceError( x );
				rdr.Close();
				return null;
			}
			rdr.Close();
			return pr;
		}


		/// <summary>
		/// Same as ContentFromString but wraps the result in a new instance. It returns null rather
		/// than an empty instance when deserialization fails.
		/// </summary>
		public static RelPrvContent FromString( string xml )
		{
			melvania.lib.RelPRVClasses.PARAMETERS cont = ContentFromString( xml );
			if ( cont != null )
			{
				RelPrvContent prv = new RelPrvContent( cont );
				return prv;
			}
			return null;
		}

		/// <summary>
		/// Exposes the live tree, not a copy; changes made through it show up in later queries and
		/// in saved output.
		/// </summary>
		public melvania.lib.RelPRVClasses.PARAMETERS Content
		{
			get
			{
				return m_content;
			}
		}

		/// <summary>
		/// Serializes m_content to a string through a MemoryStream. It returns null if
		/// serialization throws; if reading back fails, retVal stays null and is returned.
		/// </summary>
		public string Content2XML()
		{
			System.Xml.Serialization.XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
			// Declares the hwc and corr prefixes so elements in those namespaces are written with
			// these prefixes instead of generated ones. SavePRV uses the same pair so both outputs
			// match.
			ns.Add( "hwc", "hwc" );
			ns.Add( "corr", "corr" );
			System.Xml.Serialization.XmlSerializer xmlser =
				new XmlSerializer(typeof(melvania.lib.RelPRVClasses.PARAMETERS));
			System.IO.Stream s = new System.IO.MemoryStream();

			try
			{
				xmlser.Serialize( s, m_content, ns );
			}
			catch ( System.Exception x ) 
			{
				LogWin.TraceError( x );
				s.Close();
				return null;
			}

			string retVal = null;
			try
			{
				// The serializer leaves the stream position at the end, so it must be rewound or
				// ReadToEnd would return an empty string.
				s.Seek(0, SeekOrigin.Begin);
				StreamReader sr = new System.IO.StreamReader( s );
				retVal = sr.ReadToEnd();
			}
			catch ( System.Exception )
			{
			}
			finally 
			{
				s.Close();
			}
			return retVal;
		}

		/// <summary>
		/// Writes m_content to filename and returns false only when serialization throws.
		/// FileMode.Create truncates an existing file of that name, and errors from opening the
		/// file are not caught here.
		/// </summary>
		public bool SavePRV( string filename )
		{
			System.Xml.Serialization.XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
			ns.Add( "hwc", "hwc" );
			ns.Add( "corr", "corr" );
			System.Xml.Serialization.XmlSerializer xmlser =
				new XmlSerializer(typeof(melvania.lib.RelPRVClasses.PARAMETERS));
			System.IO.Stream s = new System.IO.FileStream( filename, System.IO.FileMode.Create );
			try
			{
				xmlser.Serialize( s, m_content, ns );
			}
			catch ( System.Exception x ) 
			{
				LogWin.TraceError( x );
				s.Close();
				return false;
			}
			s.Close();
			return true;
		}

		/// <summary>
		/// Records the file name for ScanParametersFile, then replaces m_content with the tree from
		/// a freshly deserialized temporary instance. Its return value does not report failure.
		/// </summary>
		private bool LoadPRV( string fname )
		{
			m_sfile_name = fname;
			string strContent = File2XmlString( fname );
			RelPrvContent rpContent = FromString( strContent );
			this.m_content = rpContent.Content;
			return true;
		}

		/// <summary>
		/// Lists the schema-location attributes that validated files normally carry. The
		/// unknown-item handlers skip these, so ordinary files do not fill the log with noise.
		/// </summary>
		private static bool notsupportedattr( string s )
		{
			return ( s == "xsi:noNamespaceSchemaLocation" ||
                     s == "xsi:schemaLocation" );
		}


		/// <summary>
		/// Logs each element the PARAMETERS classes do not map, with its line and position, except
		/// the names filtered by notsupportedattr.
		/// </summary>
		protected static void serializer_UnknownNode
			(object sender, System.Xml.Serialization.XmlNodeEventArgs e)
		{
			if ( !notsupportedattr( e.Name ) )
			{
				LogWin.Default.Log.WriteLine("Unknown Node:"+e.Name+"\t"+e.Text);
				LogWin.Default.Log.WriteLine("at line "+e.LineNumber+" position "+e.LinePosition );
			}
		}

		/// <summary>
		/// Same logging as serializer_UnknownNode but for attributes. It includes the attribute
		/// value so the offending input can be found.
		/// </summary>
		protected static void serializer_UnknownAttribute
			(object sender, System.Xml.Serialization.XmlAttributeEventArgs e)
		{
			System.Xml.XmlAttribute attr = e.Attr;
			if ( !notsupportedattr( attr.Name ) )
			{
				LogWin.Default.Log.WriteLine("Unknown attribute " + attr.Name + "='" + attr.Value + "'");
				LogWin.Default.Log.WriteLine("at line "+e.LineNumber+" position "+e.LinePosition);
			}
		}

		/// <summary>
		/// Reports false with _date left at default(DateTime) when nothing is loaded or the file
		/// has no ExpirationDate element. Otherwise it builds a date from year, month and day; new
		/// DateTime throws ArgumentOutOfRangeException for an impossible date such as month 13.
		/// </summary>
		public bool ExpirationDate( out DateTime _date )
		{
			_date = default( DateTime );
			if( m_content == null )
				return false;
			melvania.lib.RelPRVClasses.ExpirationDateType _expDate = m_content.ParameterFileIdentification.ExpirationDate;
			if ( _expDate == null )
			{                            
				return false;
			}
			_date = new DateTime( _expDate.Year, _expDate.Month, _expDate.Day );
		
			return true; 
		}

		/// <summary>
		/// Converts the file's scanner identification into a ScannerIdentification. It returns null
		/// when nothing is loaded, when the element is missing, or when the built object fails
		/// IsCorrect.
		/// </summary>
		public ScannerIdentification ScannerIdentification()
		{
			if( m_content == null )
				return null;
			melvania.lib.RelPRVClasses.ScannerIdentification _ids = m_content.ScannerIdentification;
			if ( _ids == null )
				return null;

			ScannerIdentification __id = new ScannerIdentification();
			// Only Spherical is mapped; any other deflection system value in the file stays UNDEF.
			DEFLECTIONSYSTEM _deflsys = DEFLECTIONSYSTEM.UNDEF;
			melvania.lib.RelPRVClasses.DeflectionSystemIdentificationType _dsys = _ids.DeflectionSystem;
			if(_dsys == melvania.lib.RelPRVClasses.DeflectionSystemIdentificationType.Spherical)
				_deflsys = DEFLECTIONSYSTEM.SPHERICAL;
			
			__id.SetValue( _ids.ScannerId,  _ids.ScannerLabel, 
				CvtProcClass( _ids.ProcessingClass ), _deflsys, 
				_ids.ScannerRepairSeq );

			if( !__id.IsCorrect() )
				return null;

			return __id;
		}

		/// <summary>
		/// Maps the processing class to a relative .prp path. Any enum value other than the two
		/// listed gives null, which is passed on to SetValue unchanged.
		/// </summary>
		private string CvtProcClass( melvania.lib.RelPRVClasses.ProcessingClassType val )
		{
			switch( val )
			{
				case melvania.lib.RelPRVClasses.ProcessingClassType.ProcessingViLongprp:
					return "../Processing/ViLong.prp";
		
				case melvania.lib.RelPRVClasses.ProcessingClassType.ProcessingViShortprp:
					return "../Processing/ViShort.prp";
			}
			return null;
		}


		/// <summary>
		/// Returns the literal "Spherical" or null. GetDeflInfo and PushDeflectionData compare
		/// against this exact string to choose the spherical branch.
		/// </summary>
		public string ScannerDeflectionSystem()
		{
			if( m_content == null )
				return null;
			melvania.lib.RelPRVClasses.ScannerIdentification _ids = m_content.ScannerIdentification;
			if ( _ids == null )
				return null;
			melvania.lib.RelPRVClasses.DeflectionSystemIdentificationType _dsys = _ids.DeflectionSystem;
			if(_dsys == melvania.lib.RelPRVClasses.DeflectionSystemIdentificationType.Spherical)
				return "Spherical";
			return null;
		}

		/// <summary>
		/// XmlSerializer sets the ...Specified flag only when the optional element was present, so
		/// an absent CBUS_LaserSafety reads as false rather than as the field's default.
		/// </summary>
		public virtual bool LaserSafety
		{
			get
			{
				if( !m_content.HardwareSettings.Usage.CBUS_LaserSafetySpecified )
					return false;
				return m_content.HardwareSettings.Usage.CBUS_LaserSafety;
			}
		}

		public virtual double MaxCrosstalk
		{
			get
			{
				// Falls back to 200 when the file does not specify Max_Crosstalk.
				return m_content.HardwareSettings.Usage.Max_CrosstalkSpecified ? m_content.HardwareSettings.Usage.Max_Crosstalk : 200;
			}
		}

		/// <summary>
		/// Flattens every ConfKey in document order: group by group, then configuration by
		/// configuration within each group. It returns null when no configuration section exists,
		/// and an empty array when groups are present but hold no configurations.
		/// </summary>
		public string[] Configs
		{
			get
			{
				if ( m_content == null )
					return null;

				if ( m_content.Configurations == null )
					return null;

				if ( m_content.Configurations.ConfigurationGroup == null )
					return null;

				System.Collections.ArrayList _conv = new ArrayList();

				foreach ( melvania.lib.RelPRVClasses.ConfigurationGroupType T in m_content.Configurations.ConfigurationGroup )
				{
					foreach ( melvania.lib.RelPRVClasses.ConfigurationType S in T.Configuration )
						_conv.Add( S.ConfKey );
				}
				return (string[])_conv.ToArray( typeof( string ) );
			}
		}

		/// <summary>
		/// Maps each ConfKey to its display Name across all groups. Hashtable.Add throws
		/// ArgumentException when the same ConfKey appears twice anywhere in the file.
		/// </summary>
		public Hashtable/*<string,string>*/ ConfigsEx
		{
			get
			{
				if ( m_content == null )
					return null;

				if ( m_content.Configurations == null )
					return null;

				if ( m_content.Configurations.ConfigurationGroup == null )
					return null;

				Hashtable cfgs = new Hashtable();

				foreach ( melvania.lib.RelPRVClasses.ConfigurationGroupType T in m_content.Configurations.ConfigurationGroup )
				{
					foreach ( melvania.lib.RelPRVClasses.ConfigurationType S in T.Configuration )
						cfgs.Add( S.ConfKey, S.Name );
				}
				return cfgs;
				
			}
		}

		/// <summary>
		/// Maps each group Name to a string[] of its ConfKeys in document order. A repeated group
		/// Name makes Hashtable.Add throw ArgumentException.
		/// </summary>
		public Hashtable/*<string,string[]>*/ Groups
		{
			get
			{
				if ( m_content == null )
					return null;

				if ( m_content.Configurations == null )
					return null;

				if ( m_content.Configurations.ConfigurationGroup == null )
					return null;

				Hashtable grps = new Hashtable();

				foreach ( melvania.lib.RelPRVClasses.ConfigurationGroupType T in m_content.Configurations.ConfigurationGroup )
				{
					System.Collections.ArrayList _conv = new ArrayList();
					foreach ( melvania.lib.RelPRVClasses.ConfigurationType S in T.Configuration )
						_conv.Add( S.ConfKey );
					grps.Add( T.Name, _conv.ToArray( typeof( string ) ) );
				}
				return grps;
				
			}
		}

		/// <summary>
		/// Builds a new HVData on every access from HVCorrectionPC, so callers get separate objects
		/// rather than a shared one.
		/// </summary>
		public IHVData HVCorrection
		{
			get
			{
				return new HVData( m_content.FunctionalConfiguration.HVCorrectionPC );
			}
		}

		/// <summary>
		/// Collects hardware module descriptions keyed by their Name. At most one communication
		/// module is added, chosen by the runtime type of HardwareConfiguration.Item; BY74A is also
		/// wrapped in a BY73ModuleDescription. The BA83 module is added when present, and if its
		/// Name equals the communication module's Name, Hashtable.Add throws.
		/// </summary>
		public Hashtable/*<string,ModuleDescription>*/ ModuleDescriptions()
		{
			Hashtable modules = new Hashtable();

			melvania.lib.RelPRVClasses.CommunicationModuleType hwSys = m_content.HardwareConfiguration.Item;
			if( hwSys is melvania.lib.RelPRVClasses.BY73Type )
			{
				BY73ModuleDescription _BY73 = new BY73ModuleDescription( hwSys as melvania.lib.RelPRVClasses.BY73Type );
				modules.Add( _BY73.Name, _BY73 );
			}
			else if( hwSys is melvania.lib.RelPRVClasses.BY73BType )
			{
				BY73ModuleDescription _BY73B = new BY73ModuleDescription( hwSys as melvania.lib.RelPRVClasses.BY73BType );
				modules.Add( _BY73B.Name, _BY73B );
			}
			else if( hwSys is melvania.lib.RelPRVClasses.BY73CType )
			{
				BY73ModuleDescription _BY73C = new BY73ModuleDescription( hwSys as melvania.lib.RelPRVClasses.BY73CType );
				modules.Add( _BY73C.Name, _BY73C );
			}
			else if( hwSys is melvania.lib.RelPRVClasses.BY73HType )
			{
				BY73ModuleDescription _BY73H = new BY73ModuleDescription( hwSys as melvania.lib.RelPRVClasses.BY73HType );
				modules.Add( _BY73H.Name, _BY73H );
			}
			else if( hwSys is melvania.lib.RelPRVClasses.BY74AType )
			{
				BY73ModuleDescription _BY74A = new BY73ModuleDescription( hwSys as melvania.lib.RelPRVClasses.BY74AType );
				modules.Add( _BY74A.Name, _BY74A );
			}
			melvania.lib.RelPRVClasses.BA83Type _BA83 = m_content.HardwareConfiguration.BA83;
			if ( _BA83 != null )
			{
				BA83ModuleDescription _BA83_descr = new BA83ModuleDescription( _BA83 );
				modules.Add( _BA83_descr.Name, _BA83_descr );
			}
			return modules;
		}


		/// <summary>
		/// Keys each CBUS module by its NAME value converted with ToString. Every description gets
		/// the same shared CBUS_Settings object, and a repeated NAME makes Hashtable.Add throw.
		/// </summary>
		public Hashtable/*<string,CBUSModuleDescription>*/ CBUSModuleDescriptions()
		{
			Hashtable modules = new Hashtable();
			melvania.lib.RelPRVClasses.CBUSModuleType[] cbusVMs = m_content.HardwareConfiguration.CBUS_Configuration;
			if( cbusVMs != null )
			{
				foreach( melvania.lib.RelPRVClasses.CBUSModuleType cbusVM in cbusVMs )
				{
					CBUSModuleDescription _CBUSM = new CBUSModuleDescription( cbusVM, m_content.HardwareSettings.CBUS_Settings );
					modules.Add( cbusVM.NAME.ToString(), _CBUSM );
				}
			}
			return modules;
		}

		public Hashtable/*<string,DeflectionModuleDescription>*/ DeflectionModuleDescriptions()
		{
			return DeflectionModuleDescription.CreateAll( m_content );
		}


		/// <summary>
		/// Builds functional blocks under fixed keys, only for elements present in the file.
		/// FBSphericalDeflection is added whenever a deflection system exists, and its motors
		/// argument is null when the deflection system's Item is not a TmlMotorsType.
		/// </summary>
		public Hashtable/*<string,IFunctionalConfiguration>*/ FunctionalConfigurations()
		{
			Hashtable funcs = new Hashtable();
			if( m_content.FunctionalConfiguration != null )
			{
				if( m_content.FunctionalConfiguration.HVCorrectionPC != null )
					funcs.Add( "HVCorrectionPC", HVCorrection );

				if( m_content.FunctionalConfiguration.FBFreq != null )
					funcs.Add( "FBFreq", new FBlock( m_content.FunctionalConfiguration.FBFreq ) );

				if( m_content.FunctionalConfiguration.FBTmlActivator != null )
					funcs.Add( "FBTmlActivator", new FBlock( m_content.FunctionalConfiguration.FBTmlActivator ) );
			}
			if( m_content.HardwareConfiguration.DeflectionSystem != null )
			{
				melvania.lib.RelPRVClasses.TmlMotorsType _TmlMotors = m_content.HardwareConfiguration.DeflectionSystem.Item as melvania.lib.RelPRVClasses.TmlMotorsType;
				funcs.Add( "FBSphericalDeflection", new FSphericalBlock( _TmlMotors ) );
			}
			return funcs;
		}

		public string DefaultConfigName
		{
			get
			{
				if( m_content.Configurations != null )
					return m_content.Configurations.Default;
				return null;
			}
		}

		/// <summary>
		/// Holds the file name only when content came through LoadPRV; it is null for instances
		/// built from a PARAMETERS object or through FromString.
		/// </summary>
		public string ScanParametersFile
		{
			get
			{
				return m_sfile_name;
			}
		}

		/// <summary>
		/// Looks the configuration up by its ConfKey and lets the matching wrapper build it against
		/// this instance. It returns null when the key is unknown.
		/// </summary>
		public IPrvConfiguration GetConfiguration( string fullName )
		{
			ConfigWrapper wrp = GetWrapper( fullName );
			if ( wrp == null )
				return null;
			return wrp.GetConfiguration( this );
		}

		public IDeflectionInfo GetDeflectionInfo( string fullName )
		{
			IPrvConfiguration conf = GetConfiguration( fullName );
			if ( conf == null )
				return null;
			return conf.GetDeflectionInfo();
		}

		/// <summary>
		/// Returns 0, not an error, for an unknown configuration key, so callers cannot tell a
		/// missing configuration from one with no frequencies.
		/// </summary>
		public int NFreq( string fullName )
		{
			IPrvConfiguration conf = GetConfiguration( fullName );
			if ( conf == null )
				return 0;
			return conf.NFreq();
		}

		/// <summary>
		/// Reads the conversion mode from the BA83 module description when present and uses
		/// CONVMODE.A0 otherwise.
		/// </summary>
		public melvania.lib.Interfaces.CONVMODE GetConvMode()
		{
			melvania.lib.RelPRVClasses.BA83Type _BA83 = m_content.HardwareConfiguration.BA83;
			if ( _BA83 != null )
			{
				BA83ModuleDescription _BA83_descr = new BA83ModuleDescription( _BA83 );
				return _BA83_descr.ConvMode;
			}
			return melvania.lib.Interfaces.CONVMODE.A0;
		}

		public double GetFCrystal()
		{
			melvania.lib.RelPRVClasses.BA83Type _BA83 = m_content.HardwareConfiguration.BA83;
			if ( _BA83 != null )
			{
				return _BA83.Fcrystal;
			}
			// Default returned when the file has no BA83 module.
			return 77.76;
		}


		public double GetGainValue( string fullName, int np, string FreqType )
		{
			IPrvConfiguration conf = GetConfiguration( fullName );
			// An unknown configuration gives gain 0, unlike ReadGainValue, whose default is 1.0.
			if ( conf == null )
				return 0;

			return conf.GetGainValue( np, FreqType );
		}

        public IFrequencyData ConfigurationParameters( string fullName )
		{
			IPrvConfiguration conf = GetConfiguration( fullName );
			if ( conf == null )
				return null;

			return conf.ConfigurationParameters();
		}

		/// <summary>
		/// Linear search across all groups; the first configuration whose ConfKey equals Key
		/// exactly, with case counted, wins, so a duplicate key later in the file is never reached.
		/// </summary>
		private ConfigWrapper GetWrapper( string Key )
		{
			if ( m_content.Configurations == null )
				return null;

			foreach ( melvania.lib.RelPRVClasses.ConfigurationGroupType Group in m_content.Configurations.ConfigurationGroup )
				foreach ( melvania.lib.RelPRVClasses.ConfigurationType Conf in Group.Configuration )
					if ( Conf.ConfKey == Key )
						return ConfigWrapper.GetConf( Content, Conf );

			return null;
		}


		/// <summary>
		/// A null string gives an empty array. Splitting on both space and comma lets values be
		/// separated by either or by both, e.g. "1, 2" splits to "1", "", "2" and yields {1, 2}.
		/// </summary>
		public static int[] ToIntList( string dt )
		{
			if( dt == null )
				return new int[0];

			string[] dat = dt.Split( new char[]{' ', ','} );
			return ToIntList( dat );
		}

		/// <summary>
		/// Makes two passes: the first counts non-empty entries so the array is sized exactly, and
		/// the second parses them in order. Int32.Parse throws FormatException or OverflowException
		/// for a non-integer or an out-of-range piece.
		/// </summary>
		public static int[] ToIntList( string[] dat )
		{
			if( dat == null )
				return new int[0];

			int cnt = dat.Length;

			foreach ( string S in dat )
				if ( S == "" || S == null )
					--cnt;

			int[] x = new int[cnt];
			int j = 0;

			foreach ( string S in dat )
				if ( S != "" && S != null )
					x[j++] = Int32.Parse( S );

			return x;
		}
        /// <summary>
        /// Splits on space and comma exactly like the int version, so the same separators are
        /// accepted for real-valued lists.
        /// </summary>
        public static double[] ToDoubleList(string dt) 
		{ 
			if( dt == null )
				return new double[0];

			string[] dat = dt.Split( new char[]{' ', ','} );
			return ToDoubleList( dat );
		}

        /// <summary>
        /// Same two-pass count-then-fill scheme as ToIntList(string[]), parsing each non-empty
        /// piece with InvDouble.Parse.
        /// </summary>
        public static double[] ToDoubleList(string[] dat) 
		{ 
			if( dat == null )
				return new double[0];

			int cnt = dat.Length;

			foreach ( string S in dat )
				if ( S == "" || S == null )
					--cnt;

			double[] x = new double[cnt];
			int j = 0;

			foreach ( string S in dat )
				if ( S != "" && S != null )
					x[j++] = InvDouble.Parse( S );

			return x;
		}

		#region IPrvContent Members


		/// <summary>
		/// Builds deflection info from the first spherical correction entry that has a CMirror.
		/// Angles come out scaled to 32768 units per full turn, where PushDeflectionData works in
		/// arcseconds. It returns null when there are no corrections, the scanner is not spherical,
		/// or no entry has a CMirror.
		/// </summary>
		public IDeflectionInfo GetDeflInfo()
		{
			if ( m_content.Corrections == null )
				return null;

			string _deflsys = ScannerDeflectionSystem();

			if ( _deflsys == "Spherical" )
			{
				foreach ( melvania.lib.RelPRVClasses.SphericalDeflectionSystemType Spherical in m_content.Corrections.SphericalDeflectionSystemGroup )
				{
					if ( Spherical.CMirror != null )
					{
						melvania.lib.RelPRVClasses.CMirrorType CMirror = Spherical.CMirror;
						melvania.lib.RelPRVClasses.DeflectionSystemType _deflsystem = m_content.HardwareConfiguration.DeflectionSystem;
						melvania.lib.RelPRVClasses.SupportType _support = _deflsystem != null ? _deflsystem.Support : null;
						// 1296000 is 360·3600, the arcseconds in a full turn, so SAX in arcseconds
						// is rescaled to 32768 per turn: SAX 324000 (a quarter turn) gives 8192.
						// Without SAX, AXR is taken as already in those units.
						double _AXdbl = CMirror.SAXSpecified ? ( CMirror.SAX * 32768.0 / 1296000.0 ) : ((double)(CMirror.AXR));
						int[] _ovr = ToIntList( CMirror.SMarkerAngles );
						if ( _ovr != null && _ovr.Length != 0 )
						{
							int i;
							// Scales arcseconds to 2^32 per turn and then shifts right by 17,
							// leaving 2^15 per turn, the same unit as _AXdbl. For example 324000
							// gives 2^30, and 2^30 >> 17 is 8192.
							for ( i = 0; i < _ovr.Length; i ++ )
								_ovr[ i ] = ( (int)(long)(_ovr[ i ] * System.Math.Pow( 2.0, 32.0 ) / 1296000.0) ) >> 17;
						}
						else
						{
							// MarkerAngles is used unscaled, as already being in 32768-per-turn
							// units, when no SMarkerAngles are given.
							_ovr = ToIntList( CMirror.MarkerAngles );
						}
					
						// The support start and end are passed only when the hardware deflection
						// system declares encoder support. Otherwise the shorter constructor is
						// used.
						if ( _support != null && _support.EncHaveSupport )
							return new DeflectionInfo( DEFLECTIONSYSTEM.SPHERICAL, Spherical.PanInverted, _AXdbl, 0.0, _support.SupportStart, _support.SupportEnd, _ovr );
		
						return new DeflectionInfo( DEFLECTIONSYSTEM.SPHERICAL, Spherical.PanInverted, _AXdbl, 0.0, _ovr );
					}
				}
			}

			return null;
		}

		/// <summary>
		/// First CGain entry matching both keys supplies the gain. Without corrections, groups or a
		/// match, the neutral factor 1.0 is returned.
		/// </summary>
		public double ReadGainValue( ProcessKeys keys )
		{
			if ( m_content.Corrections != null && m_content.Corrections.CGainGroup != null )
			{
				foreach ( melvania.lib.RelPRVClasses.CGainType CGain in m_content.Corrections.CGainGroup )
				{
					if ( keys.CheckFreqTypeKey( CGain.FreqTypeKey ) && keys.CheckOpModeKey( CGain.OpModeKey ) )
					{
						return CGain.Value;
					}
				}
			}
			return 1.0;
		}

		/// <summary>
		/// Sends the first spherical correction entry to a spherical deflector setter, converting
		/// every angle to arcseconds, then closes the setter and returns. A non-spherical scanner,
		/// or a spherical group that yields no entry, gets a fixed deflector setter that is created
		/// and closed with no data.
		/// </summary>
		public void PushDeflectionData( melvania.lib.Interfaces.IRayInfoExSetter ri )
		{
			string _deflsys = ScannerDeflectionSystem();

			if ( _deflsys == "Spherical" )
			{
				foreach ( melvania.lib.RelPRVClasses.SphericalDeflectionSystemType Spherical in m_content.Corrections.SphericalDeflectionSystemGroup )
				{
					melvania.lib.Interfaces.ISphericalRayDeflectorSetter sdrs = ri.MakeSphericalDeflectorSetter();

					// Encoder coefficient, inversion flags and XOR flags are set for every entry
					// before the optional mirror data, so they reach the setter even without a
					// CMirror.
					sdrs.SetEncoderCoeff( Spherical.PanEncoderCoeff );
					sdrs.SetPanInverted( Spherical.PanInverted, Spherical.MirrorInverted );
					sdrs.SetXorFlags( Spherical.PanXorFlag, Spherical.MirrorXorFlag );

					if ( Spherical.CMirror != null )
					{
						melvania.lib.RelPRVClasses.CMirrorType CMirror = Spherical.CMirror;

						// The reverse of GetDeflInfo's scaling: AXR in 32768 units per turn
						// becomes arcseconds, so AXR 8192 gives 324000. An S-prefixed value, when
						// specified, is already in arcseconds and is used as is.
						double _AXdbl = CMirror.SAXSpecified ? CMirror.SAX : ( CMirror.AXR / 32768.0 * 1296000.0 );

						// Plain angles in degrees become arcseconds through ×3600, e.g. 1.5° gives
						// 5400.
						double _maxis = CMirror.SMirrorAxisAngleSpecified ? CMirror.SMirrorAxisAngle : CMirror.MirrorAxisAngle * 3600.0;

						double _mang = CMirror.SMirrorAngleSpecified ? CMirror.SMirrorAngle : CMirror.MirrorAngle * 3600.0;

						// Radians become arcseconds through /π·648000, so π/2 gives 324000. Mirror
						// precession defaults to 0 when SMirrorPrec is absent.
						double _mray_x = CMirror.SRayDirXSpecified ? CMirror.SRayDirX : CMirror.RayDirX / Math.PI * 648000.0/*180.0 * 3600.0*/;
						double _mray_y = CMirror.SRayDirYSpecified ? CMirror.SRayDirY : CMirror.RayDirY / Math.PI * 648000.0/*180.0 * 3600.0*/;
						double _mprec  = CMirror.SMirrorPrecSpecified ? CMirror.SMirrorPrec : 0.0;

						sdrs.SetAX( _AXdbl );
                        sdrs.SetMirror( _maxis, CMirror.MirrorAxisShift, _mang, CMirror.MirrorPos, _mray_x, _mray_y, CMirror.RayShiftX, CMirror.RayShiftY, _mprec );

						// SMarkerAngles in arcseconds are used directly. Only the fallback
						// MarkerAngles, which are in 32768 units per turn, are converted, e.g.
						// 8192 becomes 324000.
						int[] _ovr = ToIntList( CMirror.SMarkerAngles );
						if ( _ovr == null || _ovr.Length == 0 )
						{
							_ovr = ToIntList( CMirror.MarkerAngles );
							if ( _ovr != null && _ovr.Length != 0 )
							{
								for ( int i = 0; i < _ovr.Length; i ++ )
									_ovr[ i ] = (int)(_ovr[ i ] * 1296000.0 / 32768.0);
							}
						}
						// ToIntList never returns null, so marker angles are always pushed,
						// possibly as an empty array.
						if ( _ovr != null )
							sdrs.SetMarkerAngles( _ovr );
					}

					if ( Spherical.Fourier != null )
					{
						double[] _four = ToDoubleList( Spherical.Fourier );
						sdrs.SetFourier( _four );
					}

					if ( Spherical.FourierPan != null )
					{
						double[] _four = ToDoubleList( Spherical.FourierPan );
						sdrs.SetFourierPan( _four );
					}
		

					melvania.lib.RelPRVClasses.EncoderCorrTableType MirrorEncoderCorrTable = Spherical.MirrorEncoderCorrTable;
					// Only the first text node of the table is parsed. Its value count must equal
					// NPoints, or the whole push stops with an exception before the setter is
					// closed.
					if ( MirrorEncoderCorrTable != null && MirrorEncoderCorrTable.Text.Length > 0 )
					{
						int npoints = MirrorEncoderCorrTable.NPoints;
						
						int[] data = ToIntList( MirrorEncoderCorrTable.Text[ 0 ] );
						if ( data.Length != npoints )
							throw new System.Exception( "Wrong length of mirror encoder correction table" );

						sdrs.SetMirrCorrTable( npoints, data );
					}

					melvania.lib.RelPRVClasses.EncoderCorrTableType PanEncoderCorrTable = Spherical.PanEncoderCorrTable;
					if ( PanEncoderCorrTable != null && PanEncoderCorrTable.Text.Length > 0 )
					{
						int npoints = PanEncoderCorrTable.NPoints;
						
						int[] data = ToIntList( PanEncoderCorrTable.Text[ 0 ] );
						if ( data.Length != npoints )
							throw new System.Exception( "Wrong length of pan encoder correction table" );

						sdrs.SetPanCorrTable( npoints, data );
					}

					melvania.lib.RelPRVClasses.TmlMotorsType _TmlMotors = null;
					if ( m_content.HardwareConfiguration.DeflectionSystem != null )
						_TmlMotors = m_content.HardwareConfiguration.DeflectionSystem.Item as melvania.lib.RelPRVClasses.TmlMotorsType;

					if ( _TmlMotors != null )
					{
						// Pulse counts default to 1 for a motor whose parameters are missing.
						int m0 = 1, m1 = 1;
						if ( _TmlMotors.TmlMotor_0 != null && _TmlMotors.TmlMotor_0.TmlMotor_0_Parameters != null )
							m0 = _TmlMotors.TmlMotor_0.TmlMotor_0_Parameters.EncoderCount;
						if ( _TmlMotors.TmlMotor_1 != null && _TmlMotors.TmlMotor_1.TmlMotor_1_Parameters != null )
							m1 = _TmlMotors.TmlMotor_1.TmlMotor_1_Parameters.EncoderCount;

						// Motor 1's count is passed first and motor 0's second.
						sdrs.SetNPulses( m1, m0 );
					}
					sdrs.Close();
					return;
				}
			}

			melvania.lib.Interfaces.IFixedRayDeflectorSetter frs = ri.MakeFixedDeflectorSetter();
			frs.Close();
		}
		/// <summary>
		/// Returns null when the spherical correction data is usable and an error message
		/// otherwise. It requires exactly one spherical entry and requires that entry to carry a
		/// CMirror; a second entry is reported before its own CMirror is checked.
		/// </summary>
		public string CheckSphericalCorrData( ProcessKeys keys )
		{
			if ( m_content.Corrections.SphericalDeflectionSystemGroup == null )
				return null;
			// The leading spaces let the name be joined straight onto "Missing" and "More than one
			// fit for".
			string SphericalDeflectionSystem = " SphericalDeflectionSystem";
			string CMirror = " CMirror";

			int cnt = 0;
			foreach ( melvania.lib.RelPRVClasses.SphericalDeflectionSystemType Spherical in m_content.Corrections.SphericalDeflectionSystemGroup )
			{
				if ( cnt > 0 )
					return "More than one fit for" + SphericalDeflectionSystem;
				++cnt;
				if ( Spherical.CMirror == null )
					return "Missing" + CMirror;
			}
			if ( cnt == 0 )
				return "Missing" + SphericalDeflectionSystem;
			return null;
		}

		/// <summary>
		/// Same exactly-one rule as the spherical check, but without the CMirror requirement. It
		/// returns null on success and a message otherwise.
		/// </summary>
		public string CheckSpiralCorrData( ProcessKeys keys )
		{
			string SpiralDeflectionSystem = " SpiralDeflectionSystem";
			int cnt = 0;
			foreach ( melvania.lib.RelPRVClasses.SpiralDeflectionSystemType Spiral in m_content.Corrections.SpiralDeflectionSystemGroup )
			{
				if ( cnt > 0 )
					return "More than one fit for" + SpiralDeflectionSystem;
				++cnt;
			}
			if ( cnt == 0 )
				return "Missing" + SpiralDeflectionSystem;
			return null;
		}

		/// <summary>
		/// Applies the first ResolveAmbiguityConf whose ConfKey equals confKey. MinFreq is pushed
		/// only when specified, weights only when present, and MaxDistance always for a match.
		/// Nothing is pushed when no entry matches or the group is absent.
		/// </summary>
		public void PushAmpResolveConf( string confKey, melvania.lib.Interfaces.IRayInfoExSetter irc )
		{
			melvania.lib.RelPRVClasses.ResolveAmbiguityGroupType _ampRes = m_content.OperationModes.ResolveAmbiguityGroup;
			if ( _ampRes == null || _ampRes.ResolveAmbiguityConf == null )
				return;

			foreach ( melvania.lib.RelPRVClasses.ResolveAmbiguityConfType t in _ampRes.ResolveAmbiguityConf )
			{
				if ( t.ConfKey == confKey )
				{
					if ( t.MinFreqSpecified )
						irc.SetAmbResolveMinFreq( t.MinFreq );
					string _weights = t.Weight;
					if ( _weights != null )
					{
						int[] data = ToIntList( _weights );
						irc.SetAmbResolveWeight( data );
					}
					irc.SetMaxDistance( t.MaxDistance );
					break;
				}
			}
		}


		/// <summary>
		/// Pushes tilt-sensor coefficients, angles and delay, plus an optional TCorr list. When
		/// TCorr is absent, null is passed in place of the list.
		/// </summary>
		public void PushTiltSensorData( melvania.lib.Interfaces.IRayInfoExSetter irc )
		{
			melvania.lib.RelPRVClasses.TiltSensorType _Tilt = m_content.Corrections.TiltSensor;
			if ( _Tilt == null )
				return;
			string _tcorr = _Tilt.TCorr;
			double[] _wdat = null;
			if ( _tcorr != null )
			{
				string[] _wdat_S = _tcorr.Split( new char[]{' '} );
				_wdat = new double[_wdat_S.Length];

				for ( int i = 0; i < _wdat.Length; i ++ )
					_wdat[ i ] = InvDouble.Parse( _wdat_S[ i ] );
			}

			irc.SetTiltData( _Tilt.CoeffX, _Tilt.CoeffY, _Tilt.AngleX, _Tilt.AngleY, _Tilt.Delay, _wdat );
		}
        
		/// <summary>
		/// Passes absolute and coefficient delays only when DelayInfo exists, and leaves the setter
		/// untouched otherwise.
		/// </summary>
		public void PushDelayData( melvania.lib.Interfaces.IRayInfoExSetter irc )
		{
			melvania.lib.RelPRVClasses.DelayInfoType _Delay = m_content.Corrections.DelayInfo;
			if ( _Delay == null )
				return;

			irc.SetDelays( _Delay.AbsDelay, _Delay.CoeffDelay );
		}


		/// <summary>
		/// Loads every per-mode, per-frequency correction for one key pair into a ray-correction
		/// setter and closes it on each path. Within each correction group only the first matching
		/// entry is used; the exception is frequency, where every match is pushed and the last one
		/// wins.
		/// </summary>
		public void PushSinglePassRayCorr( ProcessKeys keys, melvania.lib.Interfaces.IRayCorrSetter irc )
		{
			// The frequency index is the op-mode key and frequency-type key joined by '#', e.g.
			// "M1#F2".
			irc.SetFreqIdx( keys.OpModeKey + "#" + keys.FreqTypeKey );
			foreach ( melvania.lib.RelPRVClasses.FrequencyType Freq in m_content.OperationModes.FrequencyGroup.Frequency )
			{
				if ( keys.CheckOpModeKey( Freq.OpModeKey ) && keys.CheckFreqTypeKey( Freq.FreqTypeKey ) )
				{
					irc.SetFreq( Freq.Value );
				}
			}

			// Without a Corrections section only the frequency is pushed, but the setter is still
			// closed.
			if ( m_content.Corrections == null )
			{
				irc.Close();
				return;
			}

			if ( m_content.Corrections.CDistAmplGroup != null )
			{
				if ( m_content.Corrections.CDistAmplGroup.CDistAmpl != null )
				{
					foreach ( melvania.lib.RelPRVClasses.CDistAmplType CDistAmpl in m_content.Corrections.CDistAmplGroup.CDistAmpl )
					{
						if ( keys.CheckOpModeKey( CDistAmpl.OpModeKey ) && keys.CheckFreqTypeKey( CDistAmpl.FreqTypeKey ) )
						{
							int ACorrStep = CDistAmpl.ACorrStep;
							// A missing Text becomes an empty array through ToIntList(null), so
							// SetACorr still gets called with the step.
							int[] Text1 = ToIntList( CDistAmpl.Text == null ? null : CDistAmpl.Text[ 0 ] );
						
							irc.SetACorr( ACorrStep, Text1 );					
							break;
						}
					}
				}

				if ( m_content.Corrections.CDistAmplGroup.CDistAmplVar != null )
				{
					foreach ( melvania.lib.RelPRVClasses.CDistAmplVarType CDistAmplVar in m_content.Corrections.CDistAmplGroup.CDistAmplVar )
					{
						if ( keys.CheckOpModeKey( CDistAmplVar.OpModeKey ) && keys.CheckFreqTypeKey( CDistAmplVar.FreqTypeKey ) )
						{
							int[] Text1 = ToIntList( CDistAmplVar.Text == null ? null : CDistAmplVar.Text[ 0 ] );
							irc.SetACorrVar( Text1 );					
							break;
						}
					}
				}
			}

			if ( m_content.Corrections.CDistDistGroup != null )
			{
				foreach ( melvania.lib.RelPRVClasses.CDistDistType CDistDist in m_content.Corrections.CDistDistGroup.CDistDist )
				{
					if ( keys.CheckOpModeKey( CDistDist.OpModeKey ) && keys.CheckFreqTypeKey( CDistDist.FreqTypeKey ) )
					{
						int DCorrStart = CDistDist.DCorrStart;
						int DCorrStep = CDistDist.DCorrStep;
						int[] Text1 = ToIntList( CDistDist.Text == null ? null : CDistDist.Text[ 0 ] );

						irc.SetDCorr( DCorrStart, DCorrStep, Text1 );					
						break;
					}
				}
			}
			
			if ( m_content.Corrections.CDistAngleGroup != null )
			{
				foreach ( melvania.lib.RelPRVClasses.CDistAngleType CDistAngle in m_content.Corrections.CDistAngleGroup )
				{
					// Angle-distance correction is matched on frequency type alone; the op mode is
					// not checked here.
					if ( keys.CheckFreqTypeKey( CDistAngle.FreqTypeKey ) )
					{
						int AnCorrStart = CDistAngle.AnCorrStart;
						int AnCorrStep = CDistAngle.AnCorrStep;
						int AnCorrWidth = CDistAngle.AnCorrWidth;
						int[] Text1 = ToIntList( CDistAngle.Text == null ? null : CDistAngle.Text[ 0 ] );
						
						irc.SetAnglDistCorr( AnCorrStart, AnCorrStep, AnCorrWidth, Text1 );					
						break;
					}
				}
			}

			if ( m_content.Corrections.CLTempBoardGroup != null )
			{
				foreach ( melvania.lib.RelPRVClasses.CLTempBoardType CLTempBoard in m_content.Corrections.CLTempBoardGroup )
				{
					if ( keys.CheckOpModeKey( CLTempBoard.OpModeKey ) && keys.CheckFreqTypeKey( CLTempBoard.FreqTypeKey ) )
					{
						irc.SetLTempBoard( CLTempBoard.LTempBoard );					
						break;
					}
				}
			}

			if ( m_content.Corrections.CLTempLaserGroup != null )
			{
				foreach ( melvania.lib.RelPRVClasses.CLTempLaserType CLTempLaser in m_content.Corrections.CLTempLaserGroup )
				{
					if ( keys.CheckOpModeKey( CLTempLaser.OpModeKey ) && keys.CheckFreqTypeKey( CLTempLaser.FreqTypeKey ) )
					{
						irc.SetLTempLaser( CLTempLaser.LTempLaser );					
						break;
					}
				}
			}

			if ( m_content.Corrections.CLTempReceiverGroup != null )
			{
				foreach ( melvania.lib.RelPRVClasses.CLTempReceiverType CLTempReceiver in m_content.Corrections.CLTempReceiverGroup )
				{
					if ( keys.CheckOpModeKey( CLTempReceiver.OpModeKey ) && keys.CheckFreqTypeKey( CLTempReceiver.FreqTypeKey ) )
					{
						irc.SetLTempReceiver( CLTempReceiver.LTempReceiver );					
						break;
					}
				}
			}

			if ( m_content.Corrections.CPhaseInfoGroup != null )
			{
				foreach ( melvania.lib.RelPRVClasses.CPhaseInfoType CPhaseInfo in m_content.Corrections.CPhaseInfoGroup )
				{
					if ( keys.CheckOpModeKey( CPhaseInfo.OpModeKey ) && keys.CheckFreqTypeKey( CPhaseInfo.FreqTypeKey ) )
					{
						irc.SetZPhase( CPhaseInfo.PhZ );
						break;
					}
				}
			}

			if ( m_content.Corrections.AmpCorrectionGroup != null )
			{
				// Only the first amplitude-correction string is used, and it is not matched
				// against keys at all.
				foreach ( string stAmpCorrectionGroup in m_content.Corrections.AmpCorrectionGroup )
				{
					double[] _dacorr = ToDoubleList( stAmpCorrectionGroup );
					irc.SetDACorr( _dacorr );
					break;
				}
			}

			// The gain found here also scales the optical crosstalk below, so the gain block has
			// to run before COptXTalkGroup. Without a matching gain the factor stays 1.0.
			double _gain_one = 1.0;
			if ( m_content.Corrections.CGainGroup != null )
			{
				foreach ( melvania.lib.RelPRVClasses.CGainType CGain in m_content.Corrections.CGainGroup )
				{
					if ( keys.CheckOpModeKey( CGain.OpModeKey ) && keys.CheckFreqTypeKey( CGain.FreqTypeKey ) )
					{
						_gain_one = CGain.Value;
						irc.SetIFCorr( CGain.Correction );						
						irc.SetGainValue( _gain_one );
						break;
					}
				}
			}

			if ( m_content.Corrections.CMarkerDataGroup != null )
			{
				foreach ( melvania.lib.RelPRVClasses.CMarkerDataType CMarkerData in m_content.Corrections.CMarkerDataGroup )
				{
					if ( keys.CheckOpModeKey( CMarkerData.OpModeKey ) && keys.CheckFreqTypeKey( CMarkerData.FreqTypeKey ) )
					{
						irc.SetMarkerData( CMarkerData.MarkerData );						
						break;
					}
				}
			}

			if ( m_content.Corrections.COptXTalkGroup != null )
			{
				foreach ( melvania.lib.RelPRVClasses.COptXTalkType COptXTalk in m_content.Corrections.COptXTalkGroup )
				{
					if ( keys.CheckOpModeKey( COptXTalk.OpModeKey ) && keys.CheckFreqTypeKey( COptXTalk.FreqTypeKey ) )
					{
						// Crosstalk is stored unscaled in the file and multiplied by the chosen
						// gain, e.g. OptXTX 0.02 with gain 2.5 gives 0.05.
						irc.SetOptXT( COptXTalk.OptXTX * _gain_one, COptXTalk.OptXTY * _gain_one );
						break;
					}
				}
			}

			if( m_content.Corrections.CExtraFreqInfoGroup != null )
				foreach ( melvania.lib.RelPRVClasses.CExtraFreqInfoType CExtraFrq in m_content.Corrections.CExtraFreqInfoGroup )
				{
					if ( keys.CheckOpModeKey( CExtraFrq.OpModeKey ) && keys.CheckFreqTypeKey( CExtraFrq.FreqTypeKey ) )
					{
						irc.SetXorFlag( CExtraFrq.XorFlag );
						irc.SetMaxXTalk( CExtraFrq.MaxXTalk );
						break;
					}
				}

			irc.Close();
		}

		/// <summary>
		/// Returns the first matching frequency value, or -1 when nothing matches or there are no
		/// operation modes.
		/// </summary>
		public double ReadSingleFreq( ProcessKeys keys )
		{
			if ( m_content.OperationModes != null )
			{
				foreach ( melvania.lib.RelPRVClasses.FrequencyType Freq in m_content.OperationModes.FrequencyGroup.Frequency )
				{
					if ( keys.CheckOpModeKey( Freq.OpModeKey ) && keys.CheckFreqTypeKey( Freq.FreqTypeKey ) )
					{
						return Freq.Value;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// Matches on op mode alone; the first CommonParameters entry for that mode wins, and -1
		/// means no entry.
		/// </summary>
		public int FSyntDivider( ProcessKeys keys )
		{
			foreach ( melvania.lib.RelPRVClasses.CommonParametersType CommonParams in m_content.HardwareSettings.CommonParameters )
			{
				if ( keys.CheckOpModeKey( CommonParams.OpModeKey ) )
				{
					return CommonParams.FSyntDivider;
				}
			}
			return -1;
		}

		/// <summary>
		/// Returns WindowLength and sets _ww2 to WindowLength2 from the first op-mode match.
		/// Without a match it returns -1 and leaves _ww2 at 0.
		/// </summary>
		public int WindowLength( ProcessKeys keys, out int _ww2 )
		{
			_ww2 = 0;
			foreach ( melvania.lib.RelPRVClasses.CommonParametersType CommonParams in m_content.HardwareSettings.CommonParameters )
			{
				if ( keys.CheckOpModeKey( CommonParams.OpModeKey ) )
				{
					_ww2 = CommonParams.WindowLength2;
					return CommonParams.WindowLength;
				}
			}
			return -1;
		}

		/// <summary>
		/// Same op-mode-only lookup as FSyntDivider, returning -1 when no entry matches.
		/// </summary>
		public int RefDividerA( ProcessKeys keys )
		{
			foreach ( melvania.lib.RelPRVClasses.CommonParametersType CommonParams in m_content.HardwareSettings.CommonParameters )
			{
				if ( keys.CheckOpModeKey( CommonParams.OpModeKey ) )
				{
					return CommonParams.RefDividerA;
				}
			}
			return -1;
		}

		/// <summary>
		/// Copies Active and NPeriods and tags the result with the device ID. ADC0 and ADC1 are
		/// always set to 0 here, whatever the file holds.
		/// </summary>
		private IConvParams GetSingleConvParams( melvania.lib.RelPRVClasses.ConvDevice_ParametersType pars, int id )
		{
			ConvParams _pars = new ConvParams();
			int _ADC0 = 0, _ADC1 = 0;

			_pars.Active = pars.Active;
			_pars.ADC0 = _ADC0;
			_pars.ADC1 = _ADC1;
			_pars.NPeriods = pars.NPeriods;
			_pars.ID = id;

			return _pars;
		}

		/// <summary>
		/// Returns the parameters of the first device entry matching both keys, scanning devices in
		/// document order, or null.
		/// </summary>
		public IConvParams ReadSingleConvParams( ProcessKeys keys )
		{
			if ( m_content.HardwareSettings.ConvDevice != null )
			{
				foreach ( melvania.lib.RelPRVClasses.ConvDeviceType ConvDevice in m_content.HardwareSettings.ConvDevice )
				{
					foreach ( melvania.lib.RelPRVClasses.ConvDevice_ParametersType ConvDevicePars in ConvDevice.ConvDevice_Parameters )
					{
						if ( keys.CheckOpModeKey( ConvDevicePars.OpModeKey ) && keys.CheckFreqTypeKey( ConvDevicePars.FreqTypeKey ) )
						{
							return GetSingleConvParams( ConvDevicePars, ConvDevice.ID );
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Matches on op mode only, so every frequency-type entry of every device for that mode is
		/// returned, in document order. The result is an empty array, not null, when nothing
		/// matches.
		/// </summary>
		public IConvParams[] ReadMultiConvParams( ProcessKeys keys )
		{
			ArrayList _convs = new ArrayList();

			if ( m_content.HardwareSettings.ConvDevice != null )
			{
				foreach ( melvania.lib.RelPRVClasses.ConvDeviceType ConvDevice in m_content.HardwareSettings.ConvDevice )
				{
					foreach ( melvania.lib.RelPRVClasses.ConvDevice_ParametersType ConvDevicePars in ConvDevice.ConvDevice_Parameters )
					{
						if ( keys.CheckOpModeKey( ConvDevicePars.OpModeKey ) )
						{
							_convs.Add( GetSingleConvParams( ConvDevicePars, ConvDevice.ID ) );
						}
					}
				}
			}
			return (IConvParams[])_convs.ToArray( typeof( IConvParams ) );
		}

		/// <summary>
		/// The oscillator name defaults by the device's role: "Osc1" for role "Signal1" and "Osc0"
		/// for any other role. DivK defaults to 0 when unspecified.
		/// </summary>
		private IHFreqParams GetSingleFreqHParams( melvania.lib.RelPRVClasses.HFDevice_ParametersType pars, int syntdiv, string roleS )
		{
			return new HFreqParams()
			{
				FSyntDivider = syntdiv,
				Active = pars.Active,
				MultiplierH = pars.MultiplierH,
				MultiplierS = pars.MultiplierS,
				Osc = pars.Osc != null ? pars.Osc : ( roleS == "Signal1" ? "Osc1" : "Osc0" ),
				DivK = pars.DivKSpecified ? pars.DivK : 0
			};
		}

		public IHFreqParams ReadSingleFreqHParams( ProcessKeys keys )
		{
			if ( m_content.HardwareSettings.HFDevice != null )
			{
				foreach ( melvania.lib.RelPRVClasses.HFDeviceType HFDevice in m_content.HardwareSettings.HFDevice )
				{
					foreach ( melvania.lib.RelPRVClasses.HFDevice_ParametersType HFDevicePars in HFDevice.HFDevice_Parameters )
					{
						if ( keys.CheckOpModeKey( HFDevicePars.OpModeKey ) && keys.CheckFreqTypeKey( HFDevicePars.FreqTypeKey ) )
						{
							// The synthesizer divider is looked up again from CommonParameters for
							// each result; it is -1 when no entry matches the op mode.
							return GetSingleFreqHParams( HFDevicePars, FSyntDivider( keys ), HFDevice.RoleS );
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Like ReadMultiConvParams, this matches op mode only and returns an empty array when
		/// nothing matches.
		/// </summary>
		public IHFreqParams[] ReadMultiFreqHParams( ProcessKeys keys )
		{
			ArrayList _convs = new ArrayList();

			if ( m_content.HardwareSettings.HFDevice != null )
			{
				foreach ( melvania.lib.RelPRVClasses.HFDeviceType HFDevice in m_content.HardwareSettings.HFDevice )
				{
					foreach ( melvania.lib.RelPRVClasses.HFDevice_ParametersType HFDevicePars in HFDevice.HFDevice_Parameters )
					{
						if ( keys.CheckOpModeKey( HFDevicePars.OpModeKey ) )
						{
							_convs.Add( GetSingleFreqHParams( HFDevicePars, FSyntDivider( keys ), HFDevice.RoleS ) );
						}
					}
				}
			}
			
			return (IHFreqParams[])_convs.ToArray( typeof( IHFreqParams ) );
		}

		/// <summary>
		/// Skips devices without a parameter list and copies only RefDividerB into each result.
		/// </summary>
		public ILFreqParams[] ReadMultiFreqLParams( ProcessKeys keys )
		{
			ArrayList _convs = new ArrayList();

			if ( m_content.HardwareSettings.LFDevice != null )
			{
				foreach ( melvania.lib.RelPRVClasses.LFDeviceType LFDevice in m_content.HardwareSettings.LFDevice )
				{
					if ( LFDevice.LFDevice_Parameters != null )
						foreach ( melvania.lib.RelPRVClasses.LFDevice_ParametersType LFDevicePars in LFDevice.LFDevice_Parameters )
						{
							if ( keys.CheckOpModeKey( LFDevicePars.OpModeKey ) )
							{
								LFreqParams lf = new LFreqParams();

								lf.RefDividerB = LFDevicePars.RefDividerB;

								_convs.Add( lf );
							}
						}
				}
			}
			return (ILFreqParams[])_convs.ToArray( typeof( ILFreqParams ) );
		}

		/// <summary>
		/// Only NPeriods and the device ID are filled; the other ConvParams members keep their
		/// defaults.
		/// </summary>
		private IConvParams GetSingleConv18Params( melvania.lib.RelPRVClasses.ConvDeviceBR18_ParametersType pars, int id )
		{
			return new ConvParams()
			{
				NPeriods = pars.NPeriods,
				ID = id
			};
		}

		public IConvParams[] ReadMultiConv18Params( ProcessKeys keys )
		{
			ArrayList _convs = new ArrayList();

			if ( m_content.HardwareSettings.ConvDeviceBR18 != null )
			{
				foreach ( melvania.lib.RelPRVClasses.ConvDeviceBR18Type ConvDevice in m_content.HardwareSettings.ConvDeviceBR18 )
				{
					foreach ( melvania.lib.RelPRVClasses.ConvDeviceBR18_ParametersType ConvDevicePars in ConvDevice.ConvDevice_Parameters )
					{
						if ( keys.CheckOpModeKey( ConvDevicePars.OpModeKey ) )
						{
							_convs.Add( GetSingleConv18Params( ConvDevicePars, ConvDevice.ID ) );
						}
					}
				}
			}
			return (IConvParams[])_convs.ToArray( typeof( IConvParams ) );
		}

		/// <summary>
		/// DivK defaults to 1 here, unlike the 0 default in GetSingleFreqHParams.
		/// </summary>
		private IHeterodyne18Params GetSingleHeter18Params( melvania.lib.RelPRVClasses.HeterodyneDeviceBR18_ParametersType pars, int id, int syntdiv )
		{
			return new Heterodyne18Params()
			{
				Id = id,
				FSyntDivider = syntdiv,
				Multiplier = pars.Multiplier,
				Osc = pars.Osc,
				DivK = pars.DivKSpecified ? pars.DivK : 1
			};
		}

		public IHeterodyne18Params[] ReadMultiHeter18Params( ProcessKeys keys )
		{
			ArrayList _convs = new ArrayList();

			if ( m_content.HardwareSettings.HeterodyneDeviceBR18 != null )
			{
				foreach ( melvania.lib.RelPRVClasses.HeterodyneDeviceBR18Type HF in m_content.HardwareSettings.HeterodyneDeviceBR18 )
				{
					foreach ( melvania.lib.RelPRVClasses.HeterodyneDeviceBR18_ParametersType HFpars in HF.HeterodyneDevice_Parameters )
					{
						if ( keys.CheckOpModeKey( HFpars.OpModeKey ) )
						{
							_convs.Add( GetSingleHeter18Params( HFpars, HF.ID, FSyntDivider( keys ) ) );
						}
					}
				}
			}
			return (IHeterodyne18Params[])_convs.ToArray( typeof( IHeterodyne18Params ) );
		}

		/// <summary>
		/// GenType defaults to "Sum". NFreq is the number of NPeriods values, e.g. "4 8 16" gives
		/// NFreq 3.
		/// </summary>
		private BitGen18Params GetSingleBitGen18Params( melvania.lib.RelPRVClasses.BitGenDeviceBR18_ParametersType pars )
		{
			BitGen18Params bitGen18Params = new BitGen18Params();
			bitGen18Params.GenType = pars.GenType;
			if( bitGen18Params.GenType == null )
				bitGen18Params.GenType = "Sum";
            bitGen18Params.RateCoeff = pars.RateCoeff;
			bitGen18Params.LSeq = pars.LSequence;
			bitGen18Params.NPeriods = ToIntList( pars.NPeriods );
            bitGen18Params.NFreq = bitGen18Params.NPeriods.Length;
			
			// When Coeffs is absent, one coefficient of 1.0 is made per frequency. A supplied list
			// is used as parsed, so its length comes from the file and not from NFreq.
			if( pars.Coeffs == null )
			{
				bitGen18Params.Coeffs = new double[ bitGen18Params.NFreq ];
				for( int i = 0; i < bitGen18Params.NFreq; i ++ )
					bitGen18Params.Coeffs[ i ] = 1.0;
			}
			else
			{
				bitGen18Params.Coeffs = ToDoubleList( pars.Coeffs ); 
			}
			bitGen18Params.BitSeq = pars.Sequence;

			return bitGen18Params;
		}

		/// <summary>
		/// Returns the parameters of the first op-mode match across all bit-generator devices, or
		/// null.
		/// </summary>
		public BitGen18Params ReadBitGen18Params( ProcessKeys keys )
		{
			if ( m_content.HardwareSettings.BitGenDeviceBR18 != null )
			{
				foreach ( melvania.lib.RelPRVClasses.BitGenDeviceBR18Type BG in m_content.HardwareSettings.BitGenDeviceBR18 )
				{
					foreach ( melvania.lib.RelPRVClasses.BitGenDeviceBR18_ParametersType P in BG.BitGenDeviceBR18_Parameters )
					{
						if ( keys.CheckOpModeKey( P.OpModeKey ) )
						{
							return GetSingleBitGen18Params( P );
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Changes PhZ in the loaded tree in place for the first entry whose frequency type equals
		/// ft and whose semicolon-separated OpModeKey list contains mode exactly. For example "A;B"
		/// matches mode "B". The change is kept in memory, so a later SavePRV writes it out. It
		/// returns false when nothing matches.
		/// </summary>
		public bool SetZPZ( string mode, string ft, int val )
		{
			melvania.lib.RelPRVClasses.CPhaseInfoType[] zpz = m_content.Corrections.CPhaseInfoGroup;

			foreach ( melvania.lib.RelPRVClasses.CPhaseInfoType info in zpz )
			{
				if ( info.FreqTypeKey == ft )
					foreach ( string md in info.OpModeKey.Split( ';' ) )
					{
						if ( md == mode )
						{
							info.PhZ = val;
							return true;
						}
					}
			}

			return false;
		}
		#endregion

		/// <summary>
		/// The deserialized file content read by every query; it is protected so subclasses share
		/// it.
		/// </summary>
		protected melvania.lib.RelPRVClasses.PARAMETERS m_content;
		/// <summary>
		/// Running count of validation events for the current ReadValidate call.
		/// </summary>
		private int       m_errcnt             ;
		/// <summary>
		/// File name recorded by LoadPRV and returned by ScanParametersFile.
		/// </summary>
		protected string  m_sfile_name;
	}
}
