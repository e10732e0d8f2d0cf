/*
 * Builds and serves a name-keyed set of scan configurations read from a PRV content source.
 * InitFromZendenix walks each configuration name and, for every pass, pairs an OpModeSettings made
 * from that pass's L1_A and L1_B bus values with a frequency state from Create, which the PRV
 * configuration then fills. The per-pass arrays go into a ScanConfiguration stored in a Hashtable
 * under its name. Keys of the form base#suffix let the query methods group sub-configurations by
 * base name, and the default name is only stored and handed back.
 */
using System;
using System.Collections;

namespace melvania.sc.MelraVex
{

	//-----------------------------------------------------------------------------
	public class OpModeSettings : IOpModeSettings
	{
		int m_L1_BCode = 0; // Device configuration!
		int m_GCode = 0;
		/// <summary>
		/// The gain code comes first; InitFromZendenix passes the pass's L1_A value here and L1_B
		/// as the second argument.
		/// </summary>
		public OpModeSettings(Int32 _gcode, Int32 L1_BCode)
		{
			m_L1_BCode = L1_BCode;
			m_GCode = _gcode;
		}

		/// <summary>
		/// GainCode G1..G5 in old notation
		/// </summary>
		public Int32 GainCode
		{
			get
			{
				return m_GCode;
			}
		}

		/// <summary>
		/// Gain name
		/// </summary>
		public string GainName
		{
			get
			{
				// Prefixes the stored code with G, so code 3 gives "G3".
				return "G" + m_GCode.ToString();
			}
		}

		public int L1_BCode
		{
			get
			{
				return m_L1_BCode;
			}
		}
	}


	public class ScanConfiguration : IScanConfiguration, IToXml
	{
		/// <summary>
		/// One frequency state per pass, index-aligned with m_cs; an entry stays null when Create
		/// returned null for that pass.
		/// </summary>
		private ScanLib.IFState[] m_IFSts;
		private IOpModeSettings[] m_cs;
		private string m_name;
      private bool m_custom = false;
      public bool Custom { get { return m_custom; } set{ m_custom = value; } }

     public System.Xml.XmlElement ToXML(System.Xml.XmlDocument doc)
     {
        // Only an empty Configuration element is produced; none of the fields are written into it.
        System.Xml.XmlElement root = doc.CreateElement("Configuration");

        return root;
     }

		public ScanConfiguration(
			ScanLib.IFState[] _IFSts
			,IOpModeSettings[] _cs
			, string _name 
			)
		{
			m_IFSts = _IFSts;
			m_cs = _cs;
			m_name = _name;
		}

		public int GainCode(int ip)
		{
			// ip is a pass index; a value outside the array throws IndexOutOfRangeException.
			return m_cs[ip].GainCode;
		}

		public ScanLib.IFState[] GetPasses()
		{
			return m_IFSts;
		}

		public IOpModeSettings[] OpModeSettings()
		{
			return m_cs;
		}

		public string GetName()
		{
			return m_name;
		}

	}

	public class Configurations : IConfigurations
	{
		public Configurations()
		{
			m_scs = new Hashtable();
		}

		private static ScanLib.IFState Create()
		{
			// Returns null when the Signal slot holds no block, and throws for any synthesizer
			// type other than FSYN_LO_HI_HI.
			ScanLib.IFState ifs = null;

           ScanLib.FBCommunicationModule com =
 					ScanLib.ModuleManager.Instance.GetCommunicationModule();
           object digital = com.m_digital;

			double f1MHz = (double)melvania.sc.ScanLib.ModuleManager.Instance.GetMainFrequency();

			// The direct cast throws InvalidCastException if the Signal block is not an IFSynth.
			ScanLib.IFSynth syn = (ScanLib.IFSynth)ScanLib.ModuleManager.Instance.Fblocks[ScanLib.FBRole.Signal];
			if (syn != null)
			{
				ScanLib.FSynthType ft = syn.GetFSynthType();

				if (ft == ScanLib.FSynthType.FSYN_LO_HI_HI) 	ifs = new ScanLib.FreqStateLHH_Ex(f1MHz);
				else throw new ApplicationException("Unsupported Signal generator");
			}

			return ifs;
		}

		public static IConfigurations InitFromZendenix(melvania.lib.RelPRV.IPrvContentS _prv)
		{
			Configurations conf = new Configurations();
			// A source with no configuration list yields null, not an empty set.
			if (_prv.Configs == null) return null;

			foreach (string config in _prv.Configs)
			{
				melvania.lib.RelPRV.IPrvConfiguration pcfg = _prv.GetConfiguration(config);

				_prv.ConfigurationParameters(config); // implicit aggregation

                  ScanLib.IFState[] ifst = new ScanLib.IFState[pcfg.NPass()];
                  IOpModeSettings[] cs = new IOpModeSettings[pcfg.NPass()];

                  for (int i = 0; i < pcfg.NPass(); i++)
                  {
                      int L1_B = pcfg.GetCbusValue(i, "L1_B");
                      int L1_A = pcfg.GetCbusValue(i, "L1_A");
                      OpModeSettings op = new OpModeSettings(L1_A, L1_B);
                      cs[i] = op;

                      // Each pass gets a new state object, so FillFreqState fills a separate
                      // instance per pass; if Create returns null the slot stays null while the op
                      // settings are still kept.
                      ScanLib.IFState ifs = Create();
                      if (ifs != null)
                      {
                          pcfg.FillFreqState(ifs, i);
                          ifst[i] = ifs;
                      }
                  }
                  IScanConfiguration sconfig = new ScanConfiguration(
                            ifst,
                            cs,
                            config
                            );
                  // AddCfg's result is ignored, so for a repeated name the first configuration is
                  // kept and later ones are dropped.
                  conf.AddCfg(sconfig);
              }

			// The default name is stored without checking that a configuration of that name was
			// added.
			conf.SetDefault(_prv.DefaultConfigName);
			return conf;
		}

		public void SetDefault(string dcfg)
		{
			m_def = dcfg;
		}

		public bool AddCfg(IScanConfiguration isc)
		{
			string iscName = isc.GetName();
			if(m_scs.ContainsKey(iscName)) return false;
			m_scs.Add(iscName, isc);
			return true;
		}

		public string[] GetFreqConfigurationNames()
		{
			System.Collections.ArrayList all = new System.Collections.ArrayList();
			
			foreach (DictionaryEntry de in m_scs)
			{
				// base name - key - is name#100, name#110, name#120 etc.
				string fs = de.Key as string;
				// Every key must contain '#': IndexOf returns -1 otherwise and Substring throws.
				// Keys A#100, A#110 and B#100 give A and B once each, in Hashtable order.
				int ind = fs.IndexOf('#');
				fs = fs.Substring(0,ind);
				if(!all.Contains(fs)) all.Add(fs);
			}

			return (string[])all.ToArray(typeof(string));
		}

		public string[] GetAllConfigurationNames()
		{
			// The order of names follows Hashtable enumeration and is not sorted.
			string[] ret = new string[m_scs.Count];
			int i=0;

			foreach(string s in m_scs.Keys)
			{
				ret[i++]=s;
			}
			return ret;
		}

		public string[] GetSubConfigurationNames(string name)
		{
			System.Collections.ArrayList all = new System.Collections.ArrayList();
			
			foreach (DictionaryEntry de in m_scs)
			{
				// base name - key - is name#300, name#310, name#320 etc.
				string fs = de.Key as string;
				int ind = fs.IndexOf('#');
				string basename = fs.Substring(0,ind);
				// Exact, case-sensitive base match: name A selects A#100 and A#110 but not AB#100.
				if(basename == name) all.Add(fs);
			}

			return (string[])all.ToArray(typeof(string));
		}


		public IScanConfiguration GetConfiguration(string name)
		{
			// An unknown name returns null, since the Hashtable indexer yields null for a missing
			// key.
			return m_scs[name] as IScanConfiguration;
		}

		public string GetDefaultConfigurationName()
		{
			return m_def;
		}

		private Hashtable m_scs;
		string m_def;


	}

} // bs.sc.MelraVex
