/*
 * Keeps the high-voltage setting in step with temperature. When the block is enabled and the
 * hardware is present, PrepareForScan reads the HV temperature sensor chosen by role, computes V =
 * round((B·dt + A)·dt + HV_V0) with dt = t − T0, writes it to the HV module and returns a settling
 * time. In auto mode the host does not compute anything: SetAuto loads scaled coefficients into
 * the HV station, which regulates on its own, and the host-side path returns zero. Init must run
 * first to obtain m_hv and the sensor and to mark the HV module as Slave, so it skips its own scan
 * preparation.
 */
using System;
using System.Collections;

using melvania.lib.HWEnv;
using melvania.lib.Gen;
using melvania.sc.HWCore;

namespace melvania.sc.ScanLib
{
	public class HVCorrectionPC : AggregateFunctionalBlock, HiVoltageCorrector
	{
		public double T0 = 24.0;
		public double A = 0.0;
		public double B = 0.0;
		public int HV_V0 = 0;
		public HiVoltageBase m_hv = null;
		/// <summary>
		/// −400 marks "not yet measured"; ApplyVoltageCorrection copies T into TPrev before each
		/// new measurement.
		/// </summary>
		protected double T = -400.0;
		protected double TPrev = -400.0;
				
		public bool m_Auto = false;
		public bool m_HasAutoMode = false;

		/// <summary>
		/// Set by SetHVcorrParams when any value differs, and cleared by SetAuto once the station
		/// has been reloaded.
		/// </summary>
		private bool	m_params_changed = false;
		private bool	m_auto_started = false;

		/// <summary>
		/// The long settling wait is Delay·10,000,000 and the short one a fifth of that; for
		/// Delay=3 these are 30,000,000 and 6,000,000.
		/// </summary>
		public int	Delay = 3;

		private ITemperature	HVTSensor = null;

		private TSensor			m_tSensorRole = TSensor.Receiver;
		
		public static bool Trace = false;
		
		/// <summary>
		/// Needs doubles under HV_A, HV_B and HV_T0 and an int under HV_V0; a missing key or a
		/// different boxed type makes the cast throw. In auto mode the new values are pushed
		/// straight to the station.
		/// </summary>
		public void	SetHVcorrParams(Hashtable ht)
		{
			
			double newA = (double) ht["HV_A"];
			m_params_changed = m_params_changed || !(A == newA);
			A = newA;
			
			newA = (double) ht["HV_B"];
			m_params_changed = m_params_changed || !(B == newA);
			B = newA;
			
			newA = (double) ht["HV_T0"];
			m_params_changed = m_params_changed || !(T0 == newA);
			T0 = newA;
			
			int V0 = (int) ht["HV_V0"];
			m_params_changed = m_params_changed || !(HV_V0 == V0);
			HV_V0 = V0;

			if(m_Auto)
			{
				SetAuto();
			}
		}
		
		public bool Auto
		{
			get
			{
				return m_Auto;
			}
			// Enabling is refused without auto support. Enabling also enables the block, which
			// makes the HV module a slave; disabling sends the stop command, but loading the
			// coefficients is left to SetAuto.
			set 
			{
				if(value && !m_HasAutoMode)
				{
					Env.WriteLine("Error setting auto mode");
					return;
				}
				m_Auto = value;
				if(m_Auto)
				{
					FBlockEnabled = true;
				}
				else
				{
					StopAuto();
				}
			}
		}
		public bool HasAutoMode
		{
			get
			{
				return m_HasAutoMode;
			}
			set
			{
				m_HasAutoMode = value;
			}
		}

		/// <summary>
		/// Returns −1 unless auto mode and the HV module are present; REGD bytes 0 and 1 form the
		/// value, with byte 1 as the high byte.
		/// </summary>
		public int ReadHighVoltageRegulatorV()
		{
			if(!m_Auto)
			{
				return -1;
			}
			
			if(m_hv == null)
			{	return -1;
			}

			int V = 0;
			int x = m_hv.Station.SendCmd("REGD", CBUS_CMD.REGD, 0);
			if(x < 0)
			{	return -1;
			}
			V = x;
			x = m_hv.Station.SendCmd("REGD", CBUS_CMD.REGD, 1);
			if(x < 0)
			{	return -1;
			}
			V = V | ((x & 0xff) << 8);
			return V;
		}
		/// <summary>
		/// REGD bytes 2 and 3 are combined the same way and converted by
		/// DallasThermoSensor.Temperature.
		/// </summary>
		public double ReadHighVoltageRegulatorT()
		{
			if(!m_Auto)
			{
				return -1.0;
			}
			
			if(m_hv == null)
			{	return -1.0;
			}

			int V = 0;
			int x = m_hv.Station.SendCmd("REGD", CBUS_CMD.REGD, 2);
			if(x < 0)
			{	return -1.0;
			}
			V = x;
			x = m_hv.Station.SendCmd("REGD", CBUS_CMD.REGD, 3);
			if(x < 0)
			{	return -1.0;
			}
			V = V | ((x & 0xff) << 8);
			return DallasThermoSensor.Temperature(V);
		}
				
		/// <summary>
		/// Returns early only when auto is already running with unchanged parameters; otherwise it
		/// disables regulation first, so the station is reloaded while stopped. Values are scaled
		/// and truncated: T0=24 gives 3072, A=2.5 gives 40, B=0.1 gives 25. WPRM9 with 1 then turns
		/// regulation on.
		/// </summary>
		public void SetAuto()
		{
			if(m_auto_started && !m_params_changed)
			{
				return;
			}
			StopAuto();

			if(m_hv != null)
			{
				HWEnv.WriteLine("==== Setting Auto Correction for {0}.{1} ====", 
				m_hv.Station.parent.FullName, m_hv.Station.Name);
			
				m_hv.Station.SetParam("HV_T0", 2, (int) (128.0 * T0));
				m_hv.Station.SetParam("HV_V0", 3, HV_V0);
				m_hv.Station.SetParam("HV_A",  4, (int)(16.0 * A));
				m_hv.Station.SetParam("HV_B",  5, (int)(256.0 * B));
				m_hv.Station.SendCmd("VCSR", CBUS_CMD.WPRM9, 1);
			}
			// This goes through the Auto setter, so without HasAutoMode it reports an error and
			// m_Auto keeps its previous value.
			Auto = true;
			m_params_changed = false;
			m_auto_started = true;
		}
		
		public void StopAuto()
		{
			if(m_hv == null)
			{	return;
			}
				
			HWEnv.WriteLine("==== Disabling Auto Correction for {0}.{1} ====", 
			m_hv.Station.parent.FullName, m_hv.Station.Name);
			m_hv.Station.SendCmd("VCSR", CBUS_CMD.WPRM9, 0);

			m_auto_started = false;
		}

		bool	HasHValue
		{
			get
			{
				if(m_hv == null)
				{	return false;
				}

				IHardwareParameter	hp = m_hv.CBUSItem("E_V");
				return hp.HasHValue;
			}
		}

		int	HValue
		{
			get
			{
				if(m_hv == null)
				{	
					return -1;
				}
				return m_hv.HValue;
			}
		}
		
		public int	CurrentVoltageCode
		{
			get
			{
				if(m_hv == null)
				{	return -1;
				}
				int x;
				x = m_hv.GetHParameter("E_V");
				return x;
			}
		}

		public double TCurrent
		{
			get
			{
				return T;
			}
		}
		
		/// <summary>
		/// Mirrors the enabled state into the HV module's Slave flag, so while correction is active
		/// the HV module does not prepare its own scan.
		/// </summary>
		public override bool	FBlockEnabled
		{
			set
			{
				base.FBlockEnabled = value;
				if(m_hv != null)
				{
					m_hv.Slave = value;
				}
			}
			get 
			{
				return base.FBlockEnabled;
			}
		}
		
		public TSensor	tSensorRole
		{
			set
			{
				// Looking up the sensor needs manager, so the role can be set only once the block
				// is attached.
				HVTSensor = manager.m_TSManager.GetSensorByRole(value);	
				m_tSensorRole = value;
			}
			get
			{
				return m_tSensorRole;
			}
		}

		public HVCorrectionPC():base()
		{
		}
		
		/// <summary>
		/// Missing parts are reported through ErrHandler, but the method carries on;
		/// FBlockSInitialized and Slave are set only when both the HV module and the sensor exist.
		/// </summary>
		public override void	Init()
		{
			FBlockEnabled = false;
			m_hv = manager.GetHiVoltage();
			if(m_hv == null)
			{
				ModuleManager.ErrHandler.NotifyError("Cannot Initialize HVCorrectionPC without HV Module",
				ErrorLevel.Severe, ErrorLocation.ParameterFile);
			}
			HVTSensor = manager.m_TSManager.GetSensorByRole(tSensorRole);	
			
			if(Trace)
			{
				TraceState();
			}
			
			if(HVTSensor == null)			
			{
				ModuleManager.ErrHandler.NotifyError("Cannot Initialize HVCorrectionPC without HV Temperature sensor",
				ErrorLevel.Severe, ErrorLocation.ParameterFile);
			}				
			if(HVTSensor == null || m_hv == null)
			{
				return;
			}
			FBlockSInitialized = true;
			m_hv.Slave = true;
		}

		public override	string	Id
		{
			get
			{
				return "HVCorrectionPC";
			}
		}
		
		public override	string	name()
		{
			return "HiVoltageCorrector";
		}
		
		public override	TimeStamp	PrepareForScan()
		{
			if(FBlockEnabled && FBHardwarePresent)
			{
				return ApplyVoltageCorrection();
			}
			
			return TimeStamp.Zero;
		}
		
		/// <summary>
		/// FBHardwarePresent is updated only when a sensor exists; with no HV module or no sensor,
		/// false is returned and the flag is left as it was.
		/// </summary>
		public override bool	CheckHardwarePresence()
		{
			if(m_hv == null)
			{
				return false;
			}
			bool b1 = m_hv.CheckHardwarePresence();
			
			if(HVTSensor == null)
			{
				return false;
			}			
			else
			{
				bool b2;
				b2 = b1 && ((CBUSFunctionalBlock)HVTSensor).CheckHardwarePresence();				
				FBHardwarePresent = (b1 && b2);
				return FBHardwarePresent;
			}			
		}
		
		public override void		InitializeHardware()
		{
			CheckEnabled();
			ApplyVoltageCorrection();
			if(Auto)
			{
				SetAuto();
			}
		}
		
		public int	ComputeCorrectedVoltage(double t)
		{
			return ComputeCorrectedVoltage(A, B, T0, t);
		}
		
		/// <summary>
		/// HV_V0 always comes from the field. Example: A=2, B=0.1, T0=24, HV_V0=1000, t=30 gives
		/// dt=6 and (0.6+2)·6+1000 = 1015.6, rounded to 1016.
		/// </summary>
		public int	ComputeCorrectedVoltage(double _A, double _B, double _T0, double _t)
		{
			double dt = _t - _T0;
			int V = (int)Math.Round((_B * dt + _A) * dt + (HV_V0));
			return V;
		}
				
		public TimeStamp	ApplyVoltageCorrection()
		{
			// In auto mode the station regulates itself, so there is nothing to wait for.
			if(Auto)
			{
				return TimeStamp.Zero;
			}
			
			CheckEnabled();

			TPrev = T;
			HVTSensor.Measure();
			T = HVTSensor.ResultWait();
			
			return ApplyVoltageCorrection(T);
		}
		
		public double	MeasureT()
		{
			HVTSensor.Measure();
			return HVTSensor.ResultWait();
		}

		public TimeStamp	ApplyVoltageCorrection(double t)
		{
			CheckEnabled();
			int V = ComputeCorrectedVoltage(t);
			
			// −400 is used when the module has no current value; in that case the voltage is
			// always written.
			int oldV = -400;
			if(HasHValue)
			{
				oldV = HValue;
			}
			
			
			Env.WriteLine("HV correction: {0} => {1}, temp={2}", oldV, V, t);
			T = t;
			if(!HasHValue || (oldV != V))
			{
				m_hv.SetVoltage(V);
				// A change smaller than round(A/8) gets the shorter wait; with A=16 the threshold
				// is 2, so a change of 1 waits Delay/5.
				if(Math.Abs(V - oldV) < (int)Math.Round(A / 8.0))
				{
					return new TimeStamp((Delay * 10000000L)/5L);
				}
				else
				{
					return new TimeStamp((Delay * 10000000L));
				}
			}
			
			return TimeStamp.Zero;
		}
		
		public	void	TraceState()
		{
			Env.WriteLine("HV: {4}, params: T0={0}, A={1}, B={2}, Sensor={3}",
			T0, A, B, HVTSensor, ((FBlockEnabled)?"On":"Off"));
		}
		
		public string State
		{
			get 
			{
				return string.Format("HighVoltageCorrection={0} T0={1} A={2} B={3}. TSensor ={4}",
				((FBlockEnabled)?"On":"Off"), T0, A, B, tSensorRole);
			}
		}
		public void Restore()
		{
			
		}
		
		/// <summary>
		/// Also overwrites T, so TCurrent reflects this measurement.
		/// </summary>
		public double	GetHVTemperature()
		{
			CheckEnabled();
			HVTSensor.Measure();
			T = HVTSensor.ResultWait();
			return T;
		}
	}
}
