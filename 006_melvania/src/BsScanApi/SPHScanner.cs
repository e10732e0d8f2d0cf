/*
 * Drives a spherical scanner through the melvania scanner library and answers the SDK's planning
 * questions from one shared SphericalScanData. InitHardwareX stores the parameters and starts
 * InitThread, which builds m_lib and sets m_hwInited. Pan, mirror, fan and scan members all reach
 * the hardware through m_lib, so they depend on that thread having run. m_thread is non-null while
 * an init or scan thread runs, and IsIDLE treats that as busy. The calculator setters and Launch
 * write the same m_plan, so a scan overwrites the areas and densities set for estimates, and the
 * reverse.
 */
using System;
using System.IO;
using System.Threading;

using IBsScanApi;
using BsEvScanApi;
using BsStructScanApi;
using melvania.lib.RelPRV;
using melvania.sc.HWCore;
using melvania.sc.ScanLib;
using melvania.sc.MelraVex;
using melvania.sc.Deflection;
using melvania.sc.ScanDeflection;
using melvania.sc.ScanStreaming;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace BsScanApi
{
	/// <summary>
	/// The scanner of the SDK: IScanner over melvania.sc's ScannerLibDeflection. It is also its own
	/// calculator, over the scan plan (SphericalScanData) that its scans run with. Densities are
	/// in points per degree. Hardware init, scans and the zero-mark search run on their own thread
	/// and report through the events.
	/// </summary>
	public class SPHScanner : IScanner, IScannerCalculator
	{
		/// <summary>
		/// Static, so one writer serves every instance. InitThread hands it to the library when it
		/// runs, and the scan thread reads it when it logs, so a later SetLog also redirects a
		/// running instance's scan messages.
		/// </summary>
		static TextWriter m_log = TextWriter.Null;

		/// <summary>
		/// Assigned as soon as InitThread constructs it, before init succeeds. A failed init leaves
		/// it set with m_hwInited false. Disconnect clears it.
		/// </summary>
		ScannerLibDeflection m_lib;
		RelPrvContentS m_prv;
		/// <summary>
		/// Shared by the calculator members and Launch. Initialize can replace it with a caller's
		/// object.
		/// </summary>
		SphericalScanData m_plan = new SphericalScanData();
		/// <summary>
		/// Set only by Initialize; nothing here clears it.
		/// </summary>
		bool m_calcInited;
		bool m_hwInited;
		/// <summary>
		/// Cached so a value set before init can be pushed to the deflection system once InitThread
		/// has built it.
		/// </summary>
		bool m_detailedLog;
		bool m_stopMirrorAfterScan = true;
		/// <summary>
		/// Keeps the last scan's starter after that scan ends. StopCurrentScan therefore also
		/// checks m_thread.
		/// </summary>
		ScanSphericalStarter m_starter;
		/// <summary>
		/// Both worker threads set this to null themselves before raising their final event. The
		/// zero-mark thread is never stored here.
		/// </summary>
		Thread m_thread;
		/// <summary>
		/// Starts unsignalled, so LocateZeroMarkSync waits out its full timeout if no search was
		/// ever started.
		/// </summary>
		ManualResetEvent m_zeroFound = new ManualResetEvent(false);

		public event EVInstrumentConnected OnStateChanged;
		public event EVInstrumentConnected OnInstrumentConnected;
		public event EVScanStarted OnScanStarted;
		public event EVScanFinished OnScanFinished;
		public event EVScanProgress OnScanProgress;
		public event EVScanInterrupted OnScanInterrupted;
		public event EVHWInit OnHWInit;
		public event EVHWInited OnHWInited;
		public event EVZeroMarkFound OnZeroMarkFound;
		public event EVPanMoved OnPanMoved;
		public event EVParkingComplete OnParkingComplete;

		/// <summary>
		/// The stream the scanner library logs to; scanners created afterwards use it.
		/// </summary>
		public static void SetLog(TextWriter log)
		{
			m_log = log;
		}

		public static IScanner CreateScnner()
		{
			return new SPHScanner();
		}

		/// <summary>
		/// Parameters read from a .zendenix file.
		/// </summary>
		class ZendenixParameter : IScanParameter
		{
			public RelPrvContentS Content;
		}

		/// <summary>
		/// A fan as a hardware component whose state is read and set.
		/// </summary>
		class FanState : IHardwareComponentState
		{
			IFan m_fan;
			public FanState(IFan fan) { m_fan = fan; }
			public bool State
			{
				get { return m_fan.ReadState(); }
				set { m_fan.State = value; }
			}
		}

		#region Connection and parameters

		public void TryConnection()
		{
			// Reports the library's static readiness flag; the hardware is not touched.
			RaiseConnected(ScannerLibBase.ScannerReady);
		}

		void RaiseConnected(bool connected)
		{
			// Both events get the same args object.
			EVInstrumentConnectedArgs args = new EVInstrumentConnectedArgs(connected);
			if (OnInstrumentConnected != null)
				OnInstrumentConnected(this, args);
			if (OnStateChanged != null)
				OnStateChanged(this, args);
		}

		/// <summary>
		/// The board's serial number; 0 while no scanner is connected.
		/// </summary>
		public int ScannerID()
		{
			if (!ScannerLibBase.ScannerReady)
				return 0;
			return BYUSB0.ScannerIdN;
		}

		public string[] ScannerConfigs(string aParametersFileName)
		{
			// Reads the file on each call and keeps nothing, unlike ScannerConfigs(), which uses
			// m_prv.
			return new RelPrvContentS(aParametersFileName).Configs;
		}

		/// <summary>
		/// The configurations of the parameter file the hardware was initialised from.
		/// </summary>
		public string[] ScannerConfigs()
		{
			if (m_prv == null)
				return new string[0];
			return m_prv.Configs;
		}

		public string DefaultScannerConfig()
		{
			if (m_prv == null)
				return null;
			return m_prv.DefaultConfigName;
		}

		/// <summary>
		/// InitHardware passes a parameter file name here. InitHardwareX casts to
		/// ZendenixParameter, so only objects from this method are accepted.
		/// </summary>
		public IScanParameter GetZendenix(string xml)
		{
			ZendenixParameter p = new ZendenixParameter();
			p.Content = new RelPrvContentS(xml);
			return p;
		}

		public void InitHardware(string aParametersFileName)
		{
			InitHardwareX(GetZendenix(aParametersFileName));
		}

		/// <summary>
		/// Builds the modules from the parameters and wakes the hardware on a thread of its own:
		/// OnHWInit, then OnHWInited with the result.
		/// </summary>
		public void InitHardwareX(IScanParameter IParam)
		{
			m_prv = ((ZendenixParameter)IParam).Content;
			// Cleared and m_thread set before Start, so IsIDLE reports busy while the init thread
			// runs.
			m_hwInited = false;
			m_thread = new Thread(new ThreadStart(InitThread));
			m_thread.IsBackground = true;
			m_thread.Start();
		}

		void InitThread()
		{
			if (OnHWInit != null)
				OnHWInit(this, new EVHWInitArgs());
			bool ok = false;
			try
			{
				m_lib = new ScannerLibDeflection(m_log, m_prv, this);
				m_lib.ScannerStateChanged += new ScannerStateListener(Lib_ScannerStateChanged);
				// When InitParameters fails, ok stays false and the modules are never woken.
				if (m_lib.InitParameters())
				{
					// DeviceInit tells whether the board is there; in the code's emulation mode
					// the modules are woken without it, so Init gives the result.
					m_lib.DeviceInit();
					ok = m_lib.Init();
				}
				if (ok)
					Deflection().DetailedLog = m_detailedLog;
			}
			catch (Exception ex)
			{
				m_log.WriteLine("InitHardware: " + ex.Message);
			}
			// m_hwInited and m_thread are updated before OnHWInited. A handler therefore sees
			// IsIDLE true after a success and can launch a scan straight away.
			m_log.Flush();
			m_hwInited = ok;
			m_thread = null;
			if (OnHWInited != null)
				OnHWInited(this, new EVHWInitedArgs(ok));
		}

		void Lib_ScannerStateChanged(ScannerState s)
		{
			// Ready maps to connected; every other library state is reported as disconnected.
			RaiseConnected(s == ScannerState.Ready);
		}

		public void Disconnect()
		{
			if (m_lib != null)
				m_lib.DeviceClose();
			// From here on, Deflection throws until the next init.
			m_lib = null;
			m_hwInited = false;
			RaiseConnected(false);
		}

		#endregion

		#region Pan and mirror

		IDeflectionSpherical Deflection()
		{
			if (m_lib == null)
				throw new InvalidOperationException("Hardware not initialised");
			// Every pan and mirror member goes through here, so they throw
			// InvalidOperationException before init and after Disconnect.
			return (IDeflectionSpherical)((DeflectionModuleManager)m_lib.GetModules()).DeflectionSystem();
		}

		public bool ParkingPositionSpecified()
		{
			return Deflection().PanAxis.ParkingPositionSpecified;
		}

		public double ParkingPosition()
		{
			return Deflection().PanAxis.ParkingPosition;
		}

		public void ParkAzimuth()
		{
			// The && stops before any move when no parking position is set. OnParkingComplete is
			// raised either way, with ok false in that case.
			bool ok = ParkingPositionSpecified() && Deflection().MovePanTo(ParkingPosition());
			if (OnParkingComplete != null)
				OnParkingComplete(this, new EVParkingCompleteArgs(ok));
		}

		/// <summary>
		/// Searches the pan's zero mark on a thread of its own; OnZeroMarkFound tells where.
		/// </summary>
		public void LocateZeroMark()
		{
			// The axis is read on the caller's thread, so a missing init throws here rather than
			// inside the worker.
			IMotorAxis pan = Deflection().PanAxis;
			// Reset before the thread starts, so LocateZeroMarkSync waits for this search and not
			// an earlier one.
			m_zeroFound.Reset();
			Thread t = new Thread(delegate ()
			{
				double idx = pan.LocateZeroMark();
				m_zeroFound.Set();
				if (OnZeroMarkFound != null)
					OnZeroMarkFound(this, new EVZeroMarkFoundArgs(idx));
			});
			t.IsBackground = true;
			t.Start();
		}

		public void LocateZeroMarkSync()
		{
			// The WaitOne result is discarded; after 30 seconds this returns whether or not the
			// mark was found.
			m_zeroFound.WaitOne(30000);
		}

		public double Position()
		{
			return Deflection().PanAxis.GetPosition();
		}

		public void SetAbsPanZero()
		{
			Deflection().PanAxis.SetZeroPosition(0.0);
		}

		public void SetZeroPosition()
		{
			Deflection().PanAxis.SetZeroPosition();
		}

		public void MoveToPosition(double pos)
		{
			IDeflectionSpherical d = Deflection();
			// The MovePanTo result is ignored; the event carries the position read back after the
			// move.
			d.MovePanTo(pos);
			if (OnPanMoved != null)
				OnPanMoved(this, new EVPanMovedArgs(d.PanAxis.GetPosition()));
		}

		public bool MirrorDown()
		{
			return ((FBTmlMirrorBase)Deflection().MirrorAxis).MirrorDown();
		}

		public bool DetailedLog
		{
			get { return m_detailedLog; }
			set
			{
				m_detailedLog = value;
				// Before init the value is only stored; InitThread applies it once the modules
				// exist.
				if (m_hwInited)
					Deflection().DetailedLog = value;
			}
		}

		public bool StopMirrorAfterScan
		{
			get { return m_stopMirrorAfterScan; }
			set { m_stopMirrorAfterScan = value; }
		}

		public void StopMirror()
		{
			Deflection().MirrorAxis.Stop();
		}

		public void StopPanMove()
		{
			Deflection().PanAxis.EmergencyStop();
		}

		public void SoundOn(bool bOn)
		{
			OperationModeManager.Instance.SoundOn(bOn);
		}

		public IHardwareComponentState GetMotorFan()
		{
			// Reads m_lib directly rather than through Deflection. Returns null when the modules
			// have no motor fan.
			IFan f = m_lib.GetModules().GetMotorFan();
			return f == null ? null : new FanState(f);
		}

		public IHardwareComponentState GetOpticalFan()
		{
			IFan f = m_lib.GetModules().GetOpticalFan();
			return f == null ? null : new FanState(f);
		}

		public bool IsIDLE()
		{
			// Idle means init succeeded and no init or scan thread is running. A zero-mark search
			// does not count as busy.
			return m_hwInited && m_thread == null;
		}

		public bool IsUSBReady()
		{
			return IsIDLE() && ScannerLibBase.ScannerReady;
		}

		#endregion

		#region Scans

		public void LaunchScan(string aFn, double aStart, double aEnd, double aHRes, double aVRes, string aCfg, ScanOptions aOpt)
		{
			Launch(aFn, new SphericalAreas(aStart, aEnd), aHRes, aVRes, aCfg, aOpt);
		}

		public void LaunchScanPolygon(string aFn, ZPolygon aPolygon, double aHRes, double aVRes, string aCfg, ScanOptions aOpt)
		{
			Launch(aFn, new SphericalAreas(aPolygon.ToDoubleArray()), aHRes, aVRes, aCfg, aOpt);
		}

		/// <summary>
		/// Writes the scan of the areas to aFn on a thread of its own. Refused (throws) until the
		/// hardware is initialised and while another scan or init runs.
		/// </summary>
		void Launch(string aFn, SphericalAreas areas, double hDens, double vDens, string aCfg, ScanOptions aOpt)
		{
			if (!IsIDLE())
				throw new InvalidOperationException("Scanner not ready: hardware not initialised or busy");

			// A null configuration keeps the operation mode's current one.
			if (aCfg != null)
				m_lib.OperationModeManager.SetConfigurationX(aCfg);
			m_plan.Areas = areas;
			m_plan.VDens = vDens;
			m_plan.HDens = hDens;

			double left, right;
			// The sector comes from the pan range of the areas. Example: areas 30 to 120 give
			// StartAngle 30 and Sector 90.
			areas.GetPanRange(out left, out right);
			SphericalScannerInfo si = new SphericalScannerInfo(m_lib.GetModules());
			si.StartAngle = left;
			si.Sector = right - left;
			si.MirrorSpeed = m_plan.VSpeed;
			// Resolution is the reciprocal of density. Example: 10 points per degree gives 0.1
			// degree.
			si.VRes = 1 / m_plan.VDens;
			si.HRes = 1 / m_plan.HDens;
			si.DataLength = m_plan.DataLength;

			m_lib.SetScanFileName(aFn);
			ScanHeaderInfo sh = new ScanHeaderInfo(GetType().Assembly.GetName().Version.ToString(),
				m_plan.HDens, m_plan.VDens, left, right);
			m_starter = (ScanSphericalStarter)m_lib.CreateScanStarter(sh);
			// m_thread is not yet set, so the scanner stays idle after this exception.
			if (m_starter == null)
				throw new IOException("Cannot open the scan file " + aFn);

			m_starter.ScanData = m_plan;
			m_starter.ScanInfo = si;
			m_starter.StopMirrorAfterScan = m_stopMirrorAfterScan;
			m_starter.ReturnToOrig = (aOpt & ScanOptions.PAN_RETURN2ORIG) != 0;
			m_starter.ScanProgress = new IncrementEventHandler(Starter_ScanProgress);
			m_starter.ScanSectionCompleted += new ScanListener(Starter_ScanSectionCompleted);

			// ONCE, BEFORE and AFTER have the same bits in both enums.
			CalibrSect cse = (CalibrSect)((int)aOpt & (int)ScanOptions.CALIBR_ALL);
			// A local copy, so the thread runs this scan's starter even if m_starter is replaced
			// later.
			ScanSphericalStarter starter = m_starter;
			m_thread = new Thread(delegate ()
			{
				bool ok = false;
				try
				{
					ok = starter.Run(cse);
				}
				catch (Exception ex)
				{
					m_log.WriteLine("Scan: " + ex.Message);
				}
				m_log.Flush();
				// Cleared before the final event, so its handlers already see the scanner idle.
				m_thread = null;
				if (ok)
				{
					if (OnScanFinished != null)
						OnScanFinished(this, new EVScanFinishedArgs());
				}
				else if (OnScanInterrupted != null)
					OnScanInterrupted(this, new EVScanInterruptedArgs());
			});
			m_thread.IsBackground = true;
			m_thread.Start();
		}

		void Starter_ScanSectionCompleted(ScanPhaseEventArgs e)
		{
			// Of the starter's phase events, only StartScan is relayed.
			if (e.phaseEvt == ScanPhaseEvent.StartScan && OnScanStarted != null)
				OnScanStarted(this, new EVScanStartedArgs());
		}

		void Starter_ScanProgress(int done)
		{
			if (OnScanProgress != null)
				OnScanProgress(this, new EVScanProgressArgs(done));
		}

		/// <summary>
		/// Aborts the running scan; its thread then raises OnScanInterrupted.
		/// </summary>
		public void StopCurrentScan()
		{
			// After a scan ends m_thread is null, so a late call does nothing.
			if (m_starter != null && m_thread != null)
				m_starter.AbortScan();
		}

		#endregion

		#region IScannerCalculator

		public IScannerCalculator GetCalculator(string _cfg)
		{
			// Returns this same instance, whose shared plan now carries the configuration name.
			SetConfiguration(_cfg);
			return this;
		}

		public IScannerCalculator CreateCalculator()
		{
			// A new instance with its own plan and no hardware, so its estimates leave this
			// scanner's plan alone.
			return new SPHScanner();
		}

		/// <summary>
		/// Takes the scan plan to calculate with (a SphericalScanData); anything else keeps the
		/// current one.
		/// </summary>
		public void Initialize(object _obj)
		{
			if (_obj is SphericalScanData)
				m_plan = (SphericalScanData)_obj;
			// Set even when _obj is not a SphericalScanData and the plan is kept.
			m_calcInited = true;
		}

		public bool IsInitialized()
		{
			return m_calcInited;
		}

		public void SetSector(double _HRes, double _VRes, double _left, double _right)
		{
			m_plan.Areas = new SphericalAreas(_left, _right);
			// The parameters are stored as densities (points per degree) despite their Res names;
			// Launch turns them into resolutions.
			m_plan.VDens = _VRes;
			m_plan.HDens = _HRes;
		}

		public void SetAreas(double _HRes, double _VRes, ZPolygon _areas)
		{
			m_plan.Areas = new SphericalAreas(_areas.ToDoubleArray());
			m_plan.VDens = _VRes;
			m_plan.HDens = _HRes;
		}

		/// <summary>
		/// Estimates reflect whatever last wrote m_plan, including a launched scan.
		/// </summary>
		public void GetScanEstimations(out double aTime, out long aNbPoints, out double aFileSize)
		{
			aTime = m_plan.Time;
			aNbPoints = m_plan.NPoints;
			aFileSize = m_plan.CprFileSize;
		}

		public double MinHorDens(double vres)
		{
			double min, max;
			m_plan.GetHDensLimits(vres, out min, out max);
			return min;
		}

		public double MaxHorDens(double vres)
		{
			double min, max;
			m_plan.GetHDensLimits(vres, out min, out max);
			return max;
		}

		public double MinVertDens
		{
			get { double min, max; m_plan.GetVDensLimits(out min, out max); return min; }
		}

		public double MaxVertDens
		{
			get { double min, max; m_plan.GetVDensLimits(out min, out max); return max; }
		}

		public double MinEqDens
		{
			get { double min, max; m_plan.GetEqDensLimits(out min, out max); return min; }
		}

		public double MaxEqDens
		{
			get { double min, max; m_plan.GetEqDensLimits(out min, out max); return max; }
		}

		public void CorrectDensity(ref double _hres, ref double _vres, bool _eq)
		{
			m_plan.VDens = _vres;
			m_plan.HDens = _hres;
			// The densities round-trip through the plan: both are written, CorrectDens adjusts
			// them (equal steps when _eq is true), and the corrected values are copied back to the
			// caller.
			m_plan.CorrectDens(_eq);
			_hres = m_plan.HDens;
			_vres = m_plan.VDens;
		}

		public void SetConfiguration(string _cfg)
		{
			m_plan.ConfigData.ConfigName = _cfg;
		}

		#endregion
	}
}
