/*
 * Acts as the central registry for one hardware session. It holds functional blocks by role, CBUS
 * stations by name, a temperature-sensor manager and a list of modules. Every constructor stores
 * the new object as the static Instance, so the most recently built manager is the one Instance
 * returns. Typed getters look blocks up by role: some use a direct cast, which throws on a type
 * mismatch, and others use `as`, which yields null. Hardware initialization runs the functional
 * blocks first and then the temperature sensors.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using melvania.lib.HWEnv;
using melvania.sc.HWCore;
using melvania.sc.ScanStreaming;
using melvania.lib.Gen;


namespace melvania.sc.ScanLib
{
	public class ModuleManager : IModuleManager
	{
		public FunctionalBlocksManager Fblocks;
		public ArrayList modules;

		private static ModuleManager m_Instance = null;

		//  ref to module manager
		// Initialized by calling ModuleManager Constructor

		public static ModuleManager Instance
		{
			get {
				return m_Instance;
			}
		}
		public Hashtable CBUS_Stations;

		/// <summary>
		/// Merges every station's HParameters into one table. Hashtable.Add throws
		/// ArgumentException if two stations share a key.
		/// </summary>
		public Hashtable GetCBUSParameters()
		{
			Hashtable ret = new Hashtable();
			foreach(CBUSStation st in CBUS_Stations.Values)
			{
				if(st.HParameters != null)
				foreach(DictionaryEntry de in st.HParameters)
				{
					ret.Add(de.Key, de.Value);
				}
			}
			return ret;
		}

		public TemperatureSensorsManager m_TSManager;
		public melvania.sc.HWCore.ICommunicationModule		m_digital;
		public bool EmulationMode
		{
			get{	return HWDebugging.EmulationMode;	}
			set	{	HWDebugging.EmulationMode = value;	}
		}

		public bool IsHardwarePresent;
		public bool InitializationFailed;
		// Error Handling interface of this Session
		// should be set to some implementation,
		//  shown in the screen form, or to the NullErrorHandler

		public static IErrorHandlingInteface ErrHandler;

		/// <summary>
		/// A role string that fails to parse is logged and mapped to NullRole instead of
		/// propagating the exception.
		/// </summary>
		public FunctionalBlock Role(string ss)
		{
			FBRole role;
			try {
				role = FunctionalBlock.RoleFromString(ss);
			}
			catch(Exception ex){
				LogWin.TraceError(ex);
				role = FBRole.NullRole;
			}
			return Fblocks[role];
		}
		public HiVoltageBase	GetHiVoltage()
		{
			return (HiVoltageBase)Fblocks[FBRole.HV];
		}
		/// <summary>
		/// Returns null instead of throwing when the HV_Correction slot holds another type.
		/// </summary>
		public HiVoltageCorrector	GetHVCorrector()
		{
			object o = Fblocks[FBRole.HV_Correction];
			if(o != null && o is HiVoltageCorrector)
				return (HiVoltageCorrector)o;
			return null;
		}
		public IShutter GetLaserShutter()
		{
			return (IShutter) Fblocks[FBRole.LaserShutter];
		}
		public ILaser	GetLaser()
		{
			return (ILaser) Fblocks[FBRole.Laser];
		}
		public IShutter GetReceiverShutter()
		{
			return (IShutter) Fblocks[FBRole.ReceiverShutter];
		}
		public IFSynth GetSignalSynthesizer()
		{
			return (IFSynth) Fblocks[FBRole.Signal];
		}
		public IFSynth GetHeterodyneSynthesizer()
		{
			return (IFSynth)Fblocks[FBRole.Heterodyne];
		}
		public IFFreq GetFrequencyDriver()
		{
			return (IFFreq)Fblocks[FBRole.Freq];
		}

		public FBCBUSDataStream GetTilt()	{
			return (FBCBUSDataStream)Fblocks[FBRole.Inclinometer];
		}
		public FBIFGain GetSignalIFGainControl()
		{
			return (FBIFGain) Fblocks[FBRole.IFGainSignal];
		}
		public IADC GetADC()
		{
			return (IADC)Fblocks[FBRole.ADC];
		}

		/// <summary>
		/// Uses a direct cast, so a block of another type under the Communication role throws
		/// InvalidCastException.
		/// </summary>
		public FBCommunicationModule GetCommunicationModule()
		{
			FBCommunicationModule com =
				(FBCommunicationModule)Fblocks[FBRole.Communication];
			ICommunicationModule mod = com.m_digital;
			return com;
		}

		public double GetMainFrequency()
		{
			return ((FBMainGenerator)Fblocks[FBRole.MainGenerator]).MainFrequency;
		}
		public ITemperature GetReceiverTemperatureSensor()
		{
			return (ITemperature) Fblocks[FBRole.ReceiverTemperatureSensor];
		}
		public FBLaserSafetyNoDeflection GetLaserSafety()
		{
			object o = Fblocks[FBRole.LaserSafety];
			return o as FBLaserSafetyNoDeflection;
		}
		public FBPower GetPower(){
			object o = Fblocks[FBRole.Power];
			return o as FBPower;
		}
		public FBAudioIndicator GetAudioIndicator()
		{
			object o = Fblocks[FBRole.AudioIndicator];
			return o as FBAudioIndicator;
		}
		public FBModulation GetModulation()
		{
			object o = Fblocks[FBRole.ModulationControl];
			return o as FBModulation;
		}
		public IFan GetMotorFan()
		{
			object o = Fblocks[FBRole.MotorFan];
			return o as IFan;
		}
		public IFan GetOpticalFan()
		{
			object o = Fblocks[FBRole.OpticalFan];
			return o as IFan;
		}
		/// <summary>
		/// Motor fan first, then optical fan, skipping either if absent. With neither present, an
		/// empty array is returned.
		/// </summary>
		public IFan[] GetFans()
		{
			ArrayList lst = new ArrayList();
			IFan  fan = GetMotorFan();
			if(fan != null)
				lst.Add(fan);

			fan = GetOpticalFan();
			if(fan != null)
				lst.Add(fan);
			IFan[] items = new IFan[lst.Count];
			if(items.Length != 0)
				lst.CopyTo(items);

			       
			return items;
		}		

		/// <summary>
		/// The chained parameterless constructor already sets Instance and builds the collections.
		/// This constructor then adds the communication module.
		/// </summary>
		public ModuleManager(melvania.sc.HWCore.ICommunicationModule mm) : this()
		{
			m_Instance = this;

			m_digital = mm;
		}
		public ModuleManager ()
        {
			m_Instance = this;
			modules = new ArrayList();
			CBUS_Stations = new Hashtable();
            Fblocks = new FunctionalBlocksManager();
			m_TSManager = new TemperatureSensorsManager();
		}

		// returns true if all hardware CRC are Ok
		// otherwise returns false

		public bool InitializeHardware()
		{
			// Sensors are initialized even when block initialization reports failure, and only the
			// block result is returned.
			bool ret = Fblocks.InitializeHardware();
			m_TSManager.InitializeSensors();
			return ret;
		}

		public TimeStamp	PrepareForScan()
		{
			return Fblocks.PrepareForScan();
		}
		public void Add(ModuleBase mm){
			modules.Add(mm);
		}
		/// <summary>
		/// Every station is checked, even after one fails. The result is false if any station
		/// reports absent.
		/// </summary>
		public bool CheckHardwarePresence(){
			bool ret = true;

			IEnumerator it = CBUS_Stations.Values.GetEnumerator();
			while(it.MoveNext()){
				CBUSStation st = (CBUSStation)it.Current;
				bool b = st.CheckHardwarePresence();
				ret = b ? ret : false;
			}
			return ret;
		}

		public void AddCBUS_Station(CBUSStation cb)
		{
			// Stations are keyed by StationName, and Hashtable.Add throws on a duplicate name.
			CBUS_Stations.Add(cb.StationName, cb);
		}

		public virtual FunctionalBlock CreateFBLaserSafety(CBUSStation qs)
		{
			return new FBLaserSafetyNoDeflection(qs);
		}
		public void Destroy(){
			modules = null;
		}
	}

	/// <summary>
	/// Holds the fixed main frequency given at construction, which frequency drivers read through
	/// GetMainFrequency. Its presence check accepts only a BY7XModuleBase communication module and
	/// throws for any other type.
	/// </summary>
	public class FBMainGenerator:ModuleFunctionalBlock
	{
		public ICommunicationModule m_digital;

		public override string name()
		{ return "MainGenerator"; }

		public override string GetInfo()
		{
			return String.Format("F: {0}", fc);
		}

		public FBMainGenerator(ICommunicationModule cm, double _fc, ModuleBase m)
			: base(m)
		{
			fc = _fc;
            m_digital = cm;
		}

		double fc;

		public double MainFrequency
		{get{ return fc; }}
		public override string Id
		{
			get
			{
				string id;
				id =  this.name();
				return id;
			}
		}
		public override bool CheckHardwarePresence()
		{
			if(m_digital is BY7XModuleBase)
				return true;

			throw new ApplicationException(String.Format(
			" MainGenerator: Unsupported CommunicationModule {0}",
			m_digital.GetType().ToString()));

		}
	}
}
