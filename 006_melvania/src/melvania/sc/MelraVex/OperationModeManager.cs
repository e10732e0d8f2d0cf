/*
 * Keeps, for each named scan configuration, the per-pass operation modes read from the PRV
 * content, and drives the hardware for one scan pass from them. The constructor builds the mode
 * table, loads the configurations and encoder data, and registers the singleton. Initialize must
 * follow it to fetch the frequency driver and load the current configuration's pass list. Two
 * fields select everything else: m_scfg (current configuration name) and m_freqIDX (current pass).
 * PrepareForScanStart programs frequencies and the stream helper, pushes CBUS values with optional
 * thermo correction, passes HV correction data, and starts module preparation. Small static
 * holders, an overheat check and event-argument classes follow.
 */
namespace melvania.sc.MelraVex
{
	using System;
	using System.Collections;

	using melvania.lib.HWEnv;
	using melvania.lib.RelPRV;
	using melvania.lib.Gen;
	using melvania.lib.Interfaces;
	using melvania.sc;
	using melvania.sc.ScanLib;
	using melvania.sc.ScanStreaming;
	using melvania.sc.HWCore;

    /// <summary>
    /// general description for mode dependent set of parameters
    /// defined in RPRxxxx file with IOpMode standard
    /// </summary>
	public class OperationModeManager : IOperationModeManager
	{
		/// <summary>
		/// Maps a configuration name to its IOperationMode array, indexed by pass. It is filled
		/// once by BuildModesTable, where Hashtable.Add throws on a duplicate name.
		/// </summary>
		protected Hashtable m_Modes = new Hashtable();
		public int MinBaseAmp = 7000;
		public int MinInputAmp = 300;

		public Hashtable Configurations = new Hashtable();

		/// <summary>
		/// optional sound indicator
		/// </summary>
		/// <param name="_bOn"></param>
		public void SoundOn(bool _bOn)
		{
			// Does nothing when no audio indicator module is present.
			FBAudioIndicator audio = Modules.GetAudioIndicator();
			if (audio == null) return;
			audio.Audio = _bOn;
		}
		public void TiltOn(bool _bOn)
		{
			// Adds or removes the tilt station's address in DataStream_A of the BY7X digital
			// module. It is a no-op when tilt is absent or disabled, or when the digital module is
			// another type. The IndexOf checks keep the address from being added twice or removed
			// when absent.
			FBCBUSDataStream tilt = Modules.GetTilt();
			if (tilt == null || !tilt.FBlockEnabled) return;
			FBCommunicationModule com = Modules.GetCommunicationModule();
			if(com==null || !(com.m_digital is BY7XModuleBase)) return;
			BY7XModuleBase bymod = (com.m_digital as BY7XModuleBase);
			int id = tilt.Station.StationAddress;
			if(_bOn)
			{
				if(bymod.DataStream_A.IndexOf(id)<0)
					bymod.DataStream_A.Add(id);
			}
			else
			{
				if(bymod.DataStream_A.IndexOf(id)>=0)
					bymod.DataStream_A.Remove(id);
			}
		}
		public Hashtable AllOpModes
		{
			get
			{
				return m_Modes;
			}
		}
		/// <summary>
		/// Static, but Modules goes through Instance, so a manager must already be constructed. It
		/// sends CMEAS only to the power and laser-safety stations that exist.
		/// </summary>
		public static void CMEAS()
		{
			FBPower pwr = Modules.GetPower();
			if(pwr!=null) pwr.Station.SendCmd("",CBUS_CMD.CMEAS,0,0);

			FBLaserSafetyNoDeflection ls = Modules.GetLaserSafety();
			if(ls!=null) ls.Station.SendCmd("",CBUS_CMD.CMEAS,0,0);

		}
		public IOperationMode[] OpModes(string cfg)
		{
			// Returns null for an unknown configuration name, because the Hashtable indexer yields
			// null and casting null to the array type is allowed.
			return (IOperationMode[])m_Modes[cfg];
		}

		public Hashtable GetHVcorr(int pass)
		{
			// Looks up the current configuration's array and indexes it by pass. An unregistered
			// m_scfg leaves the array null and the access throws.
			return ((IOperationMode[])m_Modes[m_scfg])[pass].HVcorr;
		}
		public Hashtable HVcorr
		{
			get
			{
				// Uses the current pass index m_freqIDX. HVCorr further down performs the same
				// lookup.
				return GetHVcorr(m_freqIDX);
			}
		}
		public Hashtable GetCBUSVals(int pass)
		{
			return ((IOperationMode[])m_Modes[m_scfg])[pass].CBUSVals;
		}
		public Hashtable GetCBUSParams(int pass)
		{
			return ((IOperationMode[])m_Modes[m_scfg])[pass].CBUSParams;
		}
		public Hashtable CBUSVals
		{
			get
			{
				return GetCBUSVals(m_freqIDX);
			}
		}
		public Hashtable CBUSParams
		{
			get
			{
				return GetCBUSParams(m_freqIDX);
			}
		}
		public string OpModeKey
		{
			get
			{
				// SetCBUSConfiguration stores this key in m_autoKey, and SetAuto compares against
				// it to tell whether the pass's mode changed.
				return ((IOperationMode[])m_Modes[m_scfg])[m_freqIDX].Key;
			}
		}
		public Hashtable Editparams
		{
			get
			{
				// Returns the same table as AllOpModes.
				return m_Modes;
			}
		}

		public EncoderData GetEncoderData()
		{
			return m_EncoderData;
		}
		// Singleton
		protected static OperationModeManager m_Instance;
		/// <summary>
		/// Assigned by the constructor, so the most recently constructed manager wins. It is null
		/// again after Dispose.
		/// </summary>
		public static OperationModeManager Instance 
		{ 	
			get { 
				return m_Instance; 
			} 
		}

		public IPrvContentS PrvContentS
		{
			get
			{
				return m_iprv;
			}
		}
		public static void Dispose()
		{
			// After this, the static Modules property throws, because Instance is null.
			Modules.Destroy();
			m_Instance = null;
		}
		/// <summary>
		/// Ineterface to module manager
		/// </summary>
		public static ModuleManager Modules
		{
			get
			{
				// Valid only between construction and Dispose, since it dereferences Instance.
				return Instance.m_Modules;
			}
		}

		public IConfigurations IConfigurations
		{
			get
			{
				return m_icfgs;
			}
			set
			{
				m_icfgs = value;
			}
		}

		public bool CustomCfg
		{
			get
			{
				return m_custom;
			}
			set
			{
				m_custom = value;
			}
		}

		private void BuildModesTable(IPrvContentS _opmodes)
		{
			// construct an operation modes array for the ScanDeamon
			string[] cfgs = _opmodes.Configs;
			// A PRV content without configurations leaves the mode table empty.
			if(cfgs==null)
				return;
			foreach(string s in cfgs)
			{
				IPrvConfiguration obj = _opmodes.GetConfiguration(s);
				IOperationMode [] iops =   obj.OperationModes;
				m_Modes.Add(s,iops);
			}
		}

		public OperationModeManager(ModuleManager mm, IPrvContentS _opmodes)
		{
			
			// A failure in InitFromZendenix is only logged, leaving m_icfgs null. Then m_scfg
			// stays null, HasConfiguration is false, and SetConfiguration and SetFreqConfiguration
			// do nothing. The mode table is built either way. Until m_Instance is assigned below,
			// the static Modules property cannot be used.
			m_iprv = _opmodes;
			try
			{
				m_icfgs = melvania.sc.MelraVex.Configurations.InitFromZendenix(_opmodes);
			}
			catch(Exception e)
			{
				LogWin.TraceError(e);
			}

			BuildModesTable(_opmodes);

			if(m_icfgs!=null) m_scfg = m_icfgs.GetDefaultConfigurationName();// probably config for closed cycle

			
			m_Modules = mm;
			m_Instance = this;
			ScanParametersFile = _opmodes.ScanParametersFile;
			m_EncoderData = InitEncoderData(_opmodes);

		}
		public void Initialize()
		{

			// The explicit cast throws if the frequency driver is some other type; a null driver
			// passes through. SetFreqConfiguration loads m_FrequenciesData for the current
			// configuration.
			FreqDriver = (FBFreqBase)Modules.GetFrequencyDriver();
			SetFreqConfiguration();
			IFGainDriver = Modules.GetSignalIFGainControl();
		}
		public string ScanParametersFile;
		protected FBFreqBase FreqDriver;

		public double MaxXTalk;

		protected IPrvContentS m_iprv;
		protected EncoderData m_EncoderData;
		FBIFGain IFGainDriver;

		protected ModuleManager m_Modules;
		protected IConfigurations m_icfgs;
		protected bool m_custom=false;
		protected string m_scfg;

		#region  from previous OperationMode

		protected IFState[]  m_FrequenciesData;	// optimal parameters for scan based on MaxAmp levels
		#endregion // from previous OperationMode

		/// <summary>
		/// Together with m_old_idx, remembers what SetFreqPass last programmed, so a repeated call
		/// can return the cached helper.
		/// </summary>
		private string m_old_cfg = null;
		/// <summary>
		/// When true, SetFreqPass rebuilds the stream helper even for an unchanged pass and
		/// configuration.
		/// </summary>
		public bool ForceReinit;

		/// <summary>
		/// which CBUS Parameter need to be skiped if CorrFromT is True
		/// </summary>
		public string Prm_To_Skip_Termo;

		/// <summary>
		/// Stream helper from the latest SetFreqPass; Helper and the out overloads of
		/// PrepareForScan hand it out.
		/// </summary>
		StreamScanHelper m_Helper;
		/// <summary>
		/// Current pass. It selects both the operation mode in m_Modes and the IFState in
		/// m_FrequenciesData.
		/// </summary>
		int m_freqIDX;

		#region speed config stuff

		/// <summary>
		/// returns the current configuration
		/// </summary>
		/// <returns></returns>
		public IScanConfiguration GetCurrentCfg()
		{
			// Returns null when configurations failed to load.
			if(m_icfgs==null)
			 return null;
			IScanConfiguration cfg = m_icfgs.GetConfiguration(m_scfg);
			return cfg;
		}
		/// <summary>
		/// returns the name of the current configuration
		/// </summary>
		/// <returns></returns>
		public string GetCurrentCfgName()
		{
			 return m_scfg;
		}
		/// <summary>
		/// returns the name of the default configuration
		/// </summary>
		/// <returns></returns>
		public virtual string GetDefaultConfig()
		{
			if(m_icfgs==null) return null;
			return
				m_icfgs.GetDefaultConfigurationName();
		}

		/// <summary>
		/// Check if the configuration name is valid
		/// and this operation mode manager has configurations in general
		/// </summary>
		public virtual bool HasConfiguration
		{
			get
			{
				return m_scfg!=null;
			}
		}

		/// <summary>
		/// Check if the frequency state array is valid
		/// </summary>
		public virtual bool HasFreq
		{
			get
			{
				// NPasses and GetFreqState do not check this; call it first.
				return m_FrequenciesData != null && m_FrequenciesData.Length > 0;
			}
		}

		public virtual bool SetConfigurationX(string xConfig)
		{

			// An unchanged name returns true without touching the hardware. Otherwise the new name
			// is stored even when it is null or empty, in which case the method returns false and
			// m_scfg is left null or empty. A valid name needs m_icfgs loaded, copies the
			// configuration's Custom flag, and reloads the pass list.
			if(m_scfg == xConfig)
				return true;
			m_scfg = xConfig;
			if(xConfig =="" || xConfig==null)
				return false;
			IScanConfiguration cfg = m_icfgs.GetConfiguration(m_scfg);
			m_custom = cfg.Custom;

			SetConfiguration();
			return true;
		}
        /// <summary>
        /// compute the linear shift for thermo corrected CBUS parameter @ t
        /// </summary>
        /// <param name="_ht"></param>
        /// <param name="T"></param>
        /// <returns></returns>
        private int CBUSV(Hashtable _ht, double T)
        {
            // Quadratic in dt = T - T0, truncated toward zero. Example: V0=1000, A=2.5, B=0.1,
            // T0=25, T=35 gives dt=10 and 1000+25+10 = 1035. All four entries must be boxed
            // doubles, or the casts throw.
            double a = (double)_ht["A"];
            double b = (double)_ht["B"];
            double tb = (double)_ht["T0"];
            double v0 = (double)_ht["V0"];
            double dt = T - tb;
            return (int)(v0 + a * dt + b * dt * dt);
        }
        private void SetAuto(Hashtable _ht, ICbusParameter c)
        {
            string k = this.OpModeKey;

            // Skips only when auto mode is already running for the same mode key recorded by the
            // previous SetCBUSConfiguration. Otherwise the device's auto correction is switched
            // off before the coefficients are rewritten.
            if (_ht["_Started"] != null && (bool)_ht["_Started"] && k == m_autoKey)
                return;            // already initialized
            StopAuto(_ht, c);
           
            double a = (double)_ht["A"];
            double b = (double)_ht["B"];
            double tb = (double)_ht["T0"];
            double v0 = (double)_ht["V0"];
            CBUSHParameter cp = c.GetHost();
            // Only CbusPrmDACNoConvert hosts carry the thermo register layout used below. Any
            // other host type throws.
            if (!(cp is CbusPrmDACNoConvert))
                throw new ApplicationException(string.Format("Bad CBUS parameter type, expected 'CbusPrmDACNoConvert' encountered {0}", cp.GetType()));
            CbusPrmDACNoConvert cpd = (CbusPrmDACNoConvert)cp;
            CBUSStation st = cpd.Station;

            int ia = cpd.ThermoBase;
            bool trace = HWDebugging.Trace.CBUSTrace;
            try
            {
                HWEnv.WriteLine("==== Setting Auto Correction for {0}.{1}.{2} ====", st.parent.FullName, st.Name, c.FullName);
                HWEnv.WriteLine("T0 = {0}, V0 = {1}, A = {2}, B = {3}; config = {4}", (int)(cpd.CoT * tb), (int)v0, (int)(cpd.CoA * a), (int)(cpd.CoB * b),m_scfg);
                // Writes T0, V0, A and B to four consecutive registers from ThermoBase, scaled by
                // CoT, CoA and CoB. Example: CoA=100 and A=0.25 writes 25. VCSR=1 then enables
                // on-device correction after the coefficients are in place.
                st.SetParam("T0", ia + 0, (int)(cpd.CoT * tb));
                st.SetParam("V0", ia + 1, (int)v0);
                st.SetParam("A", ia + 2, (int)(cpd.CoA * a));
                st.SetParam("B", ia + 3, (int)(cpd.CoB * b));


                st.SetParam("VCSR", cpd.ThermoCSR, 0x01);
            }
            catch (Exception e)
            {
                // Write errors are logged but not rethrown, so _Started is still set true below.
                // The finally block restores the CBUS trace flag to its value on entry.
                LogWin.TraceError(e);
            }
            finally
            {
                HWDebugging.Trace.CBUSTrace = trace;
            }
            _ht["_Started"] = true;

        }
        private void StopAuto(Hashtable _ht, ICbusParameter c)
        {
            CBUSHParameter cp = c.GetHost();
            if (!(cp is CbusPrmDACNoConvert))
                throw new ApplicationException(string.Format("Bad CBUS parameter type, expected 'CbusPrmDACNoConvert' encountered {0}", cp.GetType()));
            CbusPrmDACNoConvert cpd = (CbusPrmDACNoConvert)cp;
            CBUSStation st = cpd.Station;
            HWEnv.WriteLine("==== Disabling Auto Correction for {0}.{1}.{2} ====", st.parent.FullName, st.Name, c.FullName);
            // Writing 0 to the VCSR register switches the device's own correction off. _Started
            // records that for SetAuto and SetCBUSConfiguration.
            st.SetParam("VCSR", cpd.ThermoCSR, 0x00);
            _ht["_Started"] = false;
        }
        /// <summary>
        /// set all the CBUS parameters needed for the scan
        /// </summary>
        public void SetCBUSConfiguration()
        {

            // Runs two passes over the current pass's CBUS values. Keys lose their first 10
            // characters to give the parameter name, so a shorter key throws. Names missing from
            // the module's parameter table are skipped.
            Hashtable hCBUSParams = m_Modules.GetCBUSParameters();
            // here init thermocorrections
            double[] temps = null;
            // Only temps[0] is used, and only for parameters with manual thermo correction.
            temps = Modules.m_TSManager.GetThermo();

            Hashtable _cbusVals = CBUSVals;
            Hashtable _cbusParams = CBUSParams;

            bool qskiptermo = false;

            if (_cbusVals != null)
            {
                CBUSMapper cbmap = Scan.CBUSMap;
                // First pass: parameters without a thermo description get their table value and
                // are synced at once.
                foreach (DictionaryEntry _de in _cbusVals)
                {
                    string cbpname = ((string)_de.Key).Substring(10);
                    ICbusParameter par = (ICbusParameter)hCBUSParams[cbpname];
                    if (par != null)
                    {
                        // The parameter named by Prm_To_Skip_Termo always gets its plain table
                        // value instead of a corrected one.
                        qskiptermo = cbpname == Prm_To_Skip_Termo;
                        Hashtable hpar = _cbusParams[(string)_de.Key] as Hashtable;
                        if (hpar == null)
                        {
                            par.SoftSet((int)_de.Value);
                            par.Sync();
                        }
                    }


                }
                // Second pass: parameters with a thermo description. Their hpar table must hold
                // boxed bools under TCorrEnabled, Auto and HasAutoMode.
                foreach (DictionaryEntry _de in _cbusVals)
                {
                    string cbpname = ((string)_de.Key).Substring(10);
                    ICbusParameter par = (ICbusParameter)hCBUSParams[cbpname];
                    if (par != null)
                    {
                        qskiptermo = cbpname == Prm_To_Skip_Termo;
                        Hashtable hpar = _cbusParams[(string)_de.Key] as Hashtable;
                        if (hpar != null)
                        {


                            bool tcorr = (bool)hpar["TCorrEnabled"];
                            bool auto = (bool)hpar["Auto"];
                            bool hasAutoMode = (bool)hpar["HasAutoMode"];
                            // On the first call after construction, auto-capable parameters are
                            // stopped first. This clears _Started, so SetAuto below cannot be
                            // skipped on a stale flag.
                            if (m_first_set && hasAutoMode) StopAuto(hpar, par);
                            if (!qskiptermo && tcorr != false)
                            {

                                if (auto)
                                    SetAuto(hpar, par);
                                else
                                {
                                    // Manual correction: a running device auto mode is stopped
                                    // before the host computes the value from temps[0].
                                    if (hasAutoMode && hpar["_Started"] != null && (bool)hpar["_Started"])
                                        StopAuto(hpar, par);
                                    int nv = CBUSV(hpar, temps[0]);
                                    par.SoftSet(nv);
                                }
                            }
                            else
                            {
                                // Correction off or skipped: auto mode is stopped if the parameter
                                // supports it, and the raw table value is written.
                                if (hasAutoMode) StopAuto(hpar, par);
                                par.SoftSet((int)_de.Value);
                            }
                        }
                    }
                }

            }
            // Recording the mode key lets the next call leave unchanged auto parameters alone.
            m_autoKey = OpModeKey;
            m_first_set = false;
        }

        /// <summary>
        /// required for non scanning adjustment
        /// </summary>
        /// <param name="name"></param>
        /// <param name="v"></param>
        /// <param name="brestore"></param>
        public int ForceCBUSParameter(string name, int v, bool brestore)
        {
            // Finds the CBUS entry named name and returns the value read before the change. It
            // returns -1 when there are no values, no matching entry, or no such parameter. With
            // brestore, an Auto parameter only has device correction re-enabled and v is ignored;
            // others get ForcedSet(v). Without brestore, a thermo-described parameter has device
            // correction disabled before ForcedSet(v). A plain parameter is always force-set.
            Hashtable hCBUSParams = m_Modules.GetCBUSParameters();
            Hashtable _cbusVals = CBUSVals;
            Hashtable _cbusParams = CBUSParams;

            if (_cbusVals != null)
            {
                CBUSMapper cbmap = Scan.CBUSMap;
                foreach (DictionaryEntry _de in _cbusVals)
                {
                    string cbpname = ((string)_de.Key).Substring(10);
                    if (cbpname == name)
                    {
                        ICbusParameter par = (ICbusParameter)hCBUSParams[cbpname];
                        if (par == null) return -1;
                        int v0 = par.GetValue();
                        Hashtable _hpar = _cbusParams[(string)_de.Key] as Hashtable;
                        if (_hpar != null)
                        {
                            bool auto = (bool)_hpar["Auto"];
                            if (brestore)
                            {
                                if (auto)
                                {
                                    CBUSHParameter cp = par.GetHost();
                                    if (!(cp is CbusPrmDACNoConvert))
                                        throw new ApplicationException(string.Format("Bad CBUS parameter type, expected 'CbusPrmDACNoConvert' encountered {0}", cp.GetType()));
                                    CbusPrmDACNoConvert cpd = (CbusPrmDACNoConvert)cp;
                                    CBUSStation st = cpd.Station;
                                    st.SetParam("VCSR", cpd.ThermoCSR, 0x01);
                                }
                                else
                                    par.ForcedSet(v);

                                return v0;
                            }
                            else
                            {
                                CBUSHParameter cp = par.GetHost();
                                if (!(cp is CbusPrmDACNoConvert))
                                    throw new ApplicationException(string.Format("Bad CBUS parameter type, expected 'CbusPrmDACNoConvert' encountered {0}", cp.GetType()));
                                CbusPrmDACNoConvert cpd = (CbusPrmDACNoConvert)cp;
                                CBUSStation st = cpd.Station;
                                st.SetParam("VCSR", cpd.ThermoCSR, 0x00);
                            }

                        }
                        par.ForcedSet(v);
                        return v0;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// set current configuration state in the scan driver module
        /// </summary>
        public void SetConfiguration()
        {
            // Reloads the current configuration's pass list, replacing any list set through
            // SetFrequencyData.
            if(m_icfgs==null) 
                return;
            SetFreqConfiguration();
        }

			// IScanControl
			
		/// <summary>
		/// return what configuration is set
		/// </summary>
		/// <returns></returns>
        public virtual string GetConfigurationX()
        {

            return m_scfg;
        }	// what is the config name
		
		/// <summary>
		/// sets the current frequency (with converters)
		/// </summary>
		/// <param name="idx"></param>
        public virtual void SetFreq(int idx)
        {

            // Only records the index; the hardware is programmed later by SetPass, SetFreqWait or
            // PrepareForScan.
            m_freqIDX = idx;
        }
        public virtual void SetFreqWait(int idx)
        {

            m_freqIDX = idx;
            // Subject to SetFreqPass's cache, so an unchanged pass is not reprogrammed.
            SetFreqPass(m_freqIDX);
        }
		/// <summary>
		/// returns current frequency
		/// </summary>
		/// <returns></returns>
        public virtual int GetFreq()
        {

            return m_freqIDX;
        }
		/// <summary>
		/// returns the number of passes in the scan
		/// </summary>
        public virtual int NPasses
        {

            get
            {
                // Throws when no pass list is loaded; check HasFreq first.
                int n = m_FrequenciesData.Length; return n;
            }
        }
		/// <summary>
		/// prepares the hardware for an upcoming scan
		/// </summary>
		/// <param name="idx"></param>
        public virtual void SetPass(int idx)
        {

            m_Helper = SetFreqPass(idx);
            m_freqIDX = idx;
        }



        public void SetPassIdx(int idx) { m_freqIDX = idx; }

			/// <summary>
			/// does all the setup for the scan
			/// </summary>
			/// <returns></returns>
        public void PrepareForScan()
        {

            // Blocks on the returned TimeStamp until module preparation completes.
            PrepareForScanStart().Wait();
        }
        public void PrepareForScan(out StreamScanHelper _hlp)
        {

            PrepareForScanStart().Wait();
            _hlp = m_Helper;
        }
        public TimeStamp tsPrepareForScan()
        {

            return PrepareForScanStart();
        }

        public TimeStamp tsPrepareForScan(out StreamScanHelper _hlp)
        {

            TimeStamp ts = PrepareForScanStart();
            _hlp = m_Helper;
            return ts;
        }
        public StreamScanHelper Helper { get { return m_Helper; } }
        public Hashtable HVCorr { get { return ((IOperationMode[])m_Modes[m_scfg])[m_freqIDX].HVcorr; } }

        public TimeStamp PrepareForScanStart()
        {

            // Order matters: the stream helper and frequencies for m_freqIDX, then the CBUS values
            // for that pass, then HV correction data, then the module manager's own preparation,
            // which yields the TimeStamp. The HV block is read through the static Scan.Modules,
            // not this manager's Modules.
            m_Helper = SetFreqPass(m_freqIDX);
            SetCBUSConfiguration();
            HVCorrectionPC hvpc = Scan.Modules.Fblocks[FBRole.HV_Correction] as HVCorrectionPC;
            if (hvpc != null) hvpc.SetHVcorrParams(HVCorr);
            TimeStamp ts = Modules.PrepareForScan();
            return ts;
        }
        #endregion // speed config stuff

        /// <summary>
        /// -1 means no pass has been programmed yet; ResetFreqIdx restores it so the next
        /// SetFreqPass rebuilds.
        /// </summary>
        int m_old_idx = -1;
        string m_autoKey = "";
        bool m_first_set = true;

        public void ResetFreqIdx()
        {
            m_old_idx = -1;
        }

        public StreamScanHelper SetFreqPass(int idx)
        {
            // Example: SetPass(2) twice on an unchanged, non-custom configuration; the second call
            // just logs and returns the cached helper.
            if (idx == m_old_idx && m_old_cfg == m_scfg && !(m_custom || ForceReinit))
            {
                Env.WriteLine("SetFreqPass NULL SetFreqPass Operation");
                return m_Helper;
            }
            m_freqIDX = idx;
            StreamScanHelper ret = null;
            // Requires a communication module, since its m_digital is read unconditionally.
            FBCommunicationModule cmm = Modules.GetCommunicationModule();
            object o = cmm.m_digital;
            IConvParameters[] ccp = new IConvParameters[0];
            // Without a frequency driver, the ADC chain gets an empty converter-parameter array.
            if(FreqDriver!=null)
                ccp = FreqDriver.SetFrequencies(GetFreqState(idx));
            // The cast throws if the ADC module is another chain type; only a null module reaches
            // the explicit exception.
            BA83_XX_ChainBuilder adcb = (BA83_XX_ChainBuilder)Modules.GetADC();
            if(adcb==null)
                throw new ApplicationException("No ADC Module Instantiated. Can not initialize stream in SetFreqPass");
            ret = adcb.GetStreamScanHelper(ccp,m_EncoderData);
            // The cache fields are updated only after a successful build, so a failed call is
            // retried in full.
            m_old_idx = m_freqIDX;
            m_old_cfg = m_scfg;
            m_Helper = ret;
            return ret;
        }

		public void SetFreqConfiguration()
		{
			if(m_icfgs==null)
			{
				return;
			}
			IScanConfiguration cfg = m_icfgs.GetConfiguration(m_scfg);
			m_FrequenciesData = cfg.GetPasses();
		}

		public IFState GetFreqState(int idx)
		{
			// The index is not checked; out of range throws IndexOutOfRangeException.
			return m_FrequenciesData[idx];
		}

        public IFState GetFrequencyData(int idx)
        {
	return m_FrequenciesData[idx];
}
		/// <summary>
		/// Sets the data from the pass map
		/// </summary>
		/// <param name="ips"></param>
		 public void SetFrequencyData(IFState[] ips)
		{
			// Copies references into a new array, so later edits to the caller's array do not
			// change the pass list. Unlike the single-state overload, it leaves m_custom alone.
			m_FrequenciesData = new IFState[ips.Length];
			for(int i=0;i<ips.Length;i++)
			{
				m_FrequenciesData[i] = ips[i];
			}
		}
       public void SetFrequencyData(IFState _fd)
{
// Marks the state custom, so SetFreqPass rebuilds on every call instead of using its cache.
m_FrequenciesData = new IFState[1];
	m_FrequenciesData[0] = _fd;
			m_custom =true;
}

        #region internal stuff

		/// <summary>
		/// initializes the encoder description from Zendenix
		/// and write it to the stream helper
		/// </summary>
		/// <param name="zendenix"></param>
       protected  EncoderData InitEncoderData(IPrvContentS zendenix)
	    {
		    // Marker angles and axis come from the deflection info of the PRV's Config name; the
		    // support range is copied only when the encoder has support. Each spherical deflection
		    // module then sets EncMirror for role MirrorAxis and EncPan for any other role. If
		    // several match, the last in Hashtable enumeration order wins.
		    EncoderData d = new EncoderData();
		    Hashtable hdefdesc = zendenix.DeflectionModuleDescriptions();
		    string cfgname = zendenix.Config;
		    IDeflectionInfo defDesc = zendenix.GetDeflectionInfo(cfgname);
		    if (defDesc != null)
		    {
			    d.AXR = defDesc.AX;
			    d.MarkerAngles = defDesc.MarkerAngles;
			    if (defDesc.EncHaveSupport)
			    {
				    d.EncHaveSupport = true;
				    d.SupportStart = defDesc.SupportStart;
				    d.SupportEnd = defDesc.SupportEnd;
			    }
		    }

		    foreach (IDeflectionModuleDescription dmd in hdefdesc.Values)
		    {
			    ISphericalParameters dp = dmd.DeflectionParameters as ISphericalParameters;
			    if (dp != null)
			    {
				    int enc = dp.EncoderCount;
				    if (dmd.Role == "MirrorAxis") d.EncMirror = enc;
				    else d.EncPan = enc; // Assumin Pan 
			    }
		    }
		    return d;
	    }
        #endregion // internal stuff
    }
    public class Scan
	{
		/// <summary>
		/// Static holders read elsewhere, for example Scan.CBUSMap and Scan.Modules in this file;
		/// OpModes stays null until assigned.
		/// </summary>
		public static ModuleManager Modules;
		public static CBUSMapper CBUSMap;

		public static OperationModeManager OpModes = null;
       protected Scan(){}        
 }
	public class Overheat
	{
		/// <summary>
		/// Static and writable, so a change affects every later Check and OverheatException.
		/// </summary>
		public static double CriticalTemperature = 70;
		private Overheat(){}
		/// <summary>
		/// check if the module is overheated
		/// </summary>
		/// <param name="trm"></param>
		/// <returns></returns>
		public static bool Check(double[] trm)
		{
			// Only the first three readings count. Example with 70: {65, 71, 90} is true; {65, 69,
			// 68, 95} is false, since 95 is the fourth. An empty array returns false.
			int n = trm.Length;
			if(n >3) n = 3;
			for(int i=0;i<n;i++)
				if(trm[i]>=CriticalTemperature) return true;
			return false;
		}
	}

    public class OverheatException : ApplicationException
	{
		public double [] Temperature;
		public double CriticalTemperature;
		public OverheatException(double [] trm):base("Overheat")
		{
			// Keeps at most three readings, matching Check, plus the threshold in force when the
			// exception is built.
			int n = trm.Length;
			if(n >3) n = 3;
			Temperature = new double[n];
			Array.Copy(trm,Temperature,n);
			CriticalTemperature = Overheat.CriticalTemperature;
		}
	}	

	public class ScanPhaseEventArgs: EventArgs
	{
		public ScanPhaseEvent phaseEvt;

		public string message;

		public ScanPhaseEventArgs(ScanPhaseEvent et, string msg)
		{
			phaseEvt = et;
			message = msg;
		}
	}

	public class IncrementEventArgs: EventArgs
	{
		public int increment;
		public IncrementEventArgs(int v)
		{
			increment = v;
		}
	}
}
