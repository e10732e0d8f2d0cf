/*
 * Builds a description of a CBUS station from its CBUSStationType record. The constructor reflects
 * over every public field and property of the record and sorts the non-null values into tables.
 * These hold functional block and TSENSOR descriptions, CBUS parameter definitions with their
 * values per operation mode, AD0GN and DECI values, and ADC10 channels. The getters serve those
 * tables or read the record directly, parsing enum values by name when their Specified flag is
 * set.
 */
using melvania.lib.Gen;
using melvania.lib.Interfaces;
using melvania.lib.RelPRVClasses;
using norlania.lib.math.geom;
using System;
using System.Collections;
using System.Reflection;

namespace melvania.lib.RelPRV
{	
	internal class StationDescription : IStationDescription 
	{
		protected CBUSStationType m_pars;
		protected string m_name;
		/// <summary>
		/// m_ht maps member name or "TSENSOR#"+INDEX to a description; m_cbs maps name to
		/// definition; m_cbs_vals maps each parameter to a mode-to-int table; m_params maps AD0GN
		/// Value to VD2(A, B) and "DECI" to an int; m_htADC10 maps channel to ADC10_Parameter.
		/// </summary>
		protected Hashtable m_ht;
		protected Hashtable m_htADC10;
		protected Hashtable m_cbs;
		protected Hashtable m_cbs_vals;
		protected Hashtable m_params;


		/// <summary>
		/// Leaves the record and all tables null.
		/// </summary>
		internal StationDescription() { }

		internal StationDescription(string name, CBUSStationType pars, CBUS_ParameterType[] _cbps) 
		{  
			m_pars = pars; 
			m_name = name; 
			m_ht = new Hashtable();
			m_cbs = new Hashtable();
			m_cbs_vals = new Hashtable();
			m_params = new Hashtable();                         
			m_htADC10 = new Hashtable();

			FieldInfo[]    fis = m_pars.GetType().GetFields();
			PropertyInfo[] pis = m_pars.GetType().GetProperties();
			ArrayList names = new ArrayList();

			foreach(FieldInfo fi in fis) 
			{
				names.Add(fi.Name);
			}
			foreach(PropertyInfo pi in pis) 
			{
				names.Add(pi.Name);
			}

			foreach(string n in names) 
			{
				object o = ModuleDescription.GetFieldOrProperty(m_pars, n);
				if (o == null) continue;
				if(o is FunctionalBlockType)   {
					FBDescription fbd = new FBDescription(o as FunctionalBlockType);
					m_ht.Add(n, fbd);
					continue;
				}
				if(o is FBFanType)    {
					FBDescription fbd = new FBDescription(o as FBFanType);
					m_ht.Add(n, fbd);
					continue;
				}
				if(o is Array)   {
					Array a = o as Array;
					// The array's kind is judged from element 0 only; arrays of any other kind are
					// skipped.
					object aa = a.GetValue(0);

					if(aa is TSENSORType)  
					{
						foreach(TSENSORType ts in (o as Array)) 
						{
							TSensorDescription TSD = new TSensorDescription(ts);
							// A repeated INDEX makes Hashtable.Add throw.
							m_ht.Add("TSENSOR#" + ts.INDEX, TSD);
						}
                        continue;
					}

					if(aa is CBUSParameterDefinitionType)  
					{
						foreach(CBUSParameterDefinitionType cbdef in a)
						{
						// Each definition's name is registered, and values are gathered
						// for that parameter.
						string param_name = cbdef.Name;   
						m_cbs.Add(param_name, cbdef);

						// Values come from the _cbps list passed in, matched by exact name; a
						// definition with no value gets no entry in m_cbs_vals.
						foreach(CBUS_ParameterType cbpar in _cbps) 
						{
							if(param_name == cbpar.Name) 
							{
								if(!m_cbs_vals.ContainsKey(param_name)) {m_cbs_vals.Add(param_name, new Hashtable());}
								Hashtable h = (Hashtable)m_cbs_vals[param_name];

								string opkey = cbpar.OpModeKey;
								// An empty key stores the value under "ALL_MODES", while "90;102"
								// with Value "7" stores 7 under both "90" and "102". int.Parse
								// throws on non-integer text, and a mode repeated for one
								// parameter throws on Add.
								if(opkey == "" || opkey == null) 
								{
									opkey = "ALL_MODES";
									h.Add(opkey, int.Parse(cbpar.Value));
								}
								else 
								{
									string[] opmodes = opkey.Split(new char[1] {';'});
									foreach(string opmode in opmodes) 
									{
										h.Add(opmode, int.Parse(cbpar.Value));
									}
								}
							}
						
						}
						}
						continue;
					}

					if(aa is AD0GN_ParametersType) 
					{
						foreach(AD0GN_ParametersType ad0 in (o as Array)) 
						{
							m_params.Add(ad0.Value, new VD2(ad0.A, ad0.B));
						}

						continue;
					}

					if(aa is ADC10_ParametersType)
					{
						foreach(ADC10_ParametersType adc in (o as Array)) 
						{
							m_htADC10.Add(adc.Channel, new ADC10_Parameter(adc.A, adc.B, adc.Channel, adc.Units, adc.Descr));
						}
						continue;
					}
					continue;
				}
				// Audio indicator and data stream blocks are found by member name, after the type
				// checks above.
				if(n == "FBAudioIndicator") 
				{
					FBDescription fbd = new FBDescription(o as FBAudioIndicatorType);
					m_ht.Add(n, fbd);
					continue;
				}
				if(n == "FBCBUSDataStream") 
				{
					FBCBUSDataStreamDescription fbd = new FBCBUSDataStreamDescription(o as FBCBUSDataStreamType);
					m_ht.Add(n, fbd);
					continue;
				}
				if(n == "DECI") 
				{
					m_params.Add(n, (int)o);
					continue;
				}
			}		

		}

		public virtual Hashtable ADC10Parameters() { return m_htADC10; }

		public virtual object OptionalParameters()  { return m_params;}



		


		public virtual bool Enabled  {  get  { return m_pars.Enabled;  } }

		public virtual int  Diag  {  get  { return m_pars.DIAG;  } }

		public virtual string  Name {  get  { return m_name; }  }

		public virtual int  SerialNumber { get { return 0; } }

		public virtual CBUS_ID  ID 
		{  get  { 
				// Enum values convert by name; without the Specified flag the enum's default is
				// returned.
				return m_pars.CBUS_IDSpecified ? (CBUS_ID)Enum.Parse(typeof(CBUS_ID), m_pars.CBUS_ID.ToString()) : default(CBUS_ID); 
			}
		}

		public virtual CBUS_A  ADDR 
        {  get  { return m_pars.MODULE_ADDRSpecified ? (CBUS_A)Enum.Parse(typeof(CBUS_A), m_pars.MODULE_ADDR.ToString()) : default(CBUS_A); } }

		public virtual int  Version
		{ get {return m_pars.FIRMWARE_VERSpecified ? m_pars.FIRMWARE_VER : 0;} }

        public virtual int  FIRMWARE_CSM
        { get {
                return m_pars.FIRMWARE_CSMSpecified ? m_pars.FIRMWARE_CSM : 0;
               }
        }


        /// <summary>
        /// Returns null for an unknown name.
        /// </summary>
        public virtual IFBDescription GetFBDescription(string name)
		{
			return m_ht[name] as IFBDescription;
		}


		/// <summary>
		/// Returns null for a parameter with no values; otherwise the keys are mode names or
		/// "ALL_MODES".
		/// </summary>
		public Hashtable OpModes(string param_name)
		{
			return m_cbs_vals[param_name] as Hashtable;
		}
	}	// StationDescription
}
