/*
 * Temperature blocks wrap a ThermoSensorInterface and add timing. Measure starts a conversion and
 * records the time, and IsResultReady compares the elapsed time with the sensor's Delay. Result
 * and ResultWait fetch the value and keep it fresh for ExpireTimeSpan milliseconds. Setting T
 * above -400 replaces the sensor reading with T plus random jitter. The concrete sensor classes
 * only pick the sensor object and naming. FBFan drives a fan enable signal through station signal
 * commands and caches the last state written or read.
 */
using System;
using System.Threading;
using melvania.sc.HWCore;
using melvania.lib.HWEnv;
using melvania.lib.Gen;
using melvania.lib.Interfaces;

namespace melvania.sc.ScanLib
{
    public abstract class FBTSensor:  CBUSFunctionalBlock, ITemperature, ThermoSensorInterface
    {
        public TSensor TSensorRole = TSensor.NullRole;
        /// <summary>
        /// Any value above -400 replaces real readings with T plus jitter; -400 keeps the sensor in
        /// use.
        /// </summary>
        public double T = -400;  // some unachievable temperature
        /// <summary>
        /// Half-width of the random jitter added to T; zero or less disables jitter.
        /// </summary>
        public double DT = 1.5;

        /// <summary>
        /// Shared by all instances and created on first use.
        /// </summary>
        public static Random rdt;

        public DateTime timestamp;

        public double LastMeasurement;
        public ThermoSensorInterface m_Sensor;
        public bool MeasurementInProgress;

        public FBTSensor(CBUSStation st)
            : base(st)
        { }

        public static TSensor TSensorRoleFromString(string ss)
        {
            try
            {
                TSensor role = (TSensor)Enum.Parse(typeof(TSensor), ss);
                return role;
            }
            catch
            { throw new ApplicationException("Unrecognized Temperature Sensor Role: " + ss); }
        }

        public int ExpireTimeSpan = 7000;
        public DateTime CurrentMeasureExpireTime = DateTime.MinValue;

        /// <summary>
        /// DateTime.MinValue means nothing is cached; otherwise the cached result is valid until
        /// its expiry time.
        /// </summary>
        protected bool IsLastResultActual
        {
            get {
                return CurrentMeasureExpireTime != DateTime.MinValue
                    && DateTime.Now <= CurrentMeasureExpireTime;
            }
        }

        /// <summary>
        /// Order matters. A fresh cached result or a zero Delay is ready at once; otherwise a
        /// measurement must be running and Delay must have passed. Delay is scaled by 10000 ticks
        /// per millisecond, so 750 ms needs 7,500,000 elapsed ticks.
        /// </summary>
        public virtual bool IsResultReady
        {
            get
            {
                CheckEnabled();

                if (IsLastResultActual) return true;
                if (Delay == 0) return true;
                if (!MeasurementInProgress) return false;

                DateTime curTime = DateTime.Now;
                TimeSpan elapsed = curTime.Subtract(timestamp);

                long ReadyAfter= ((long)m_Sensor.Delay) * 10000;
                if (elapsed.Ticks < ReadyAfter) return false;
                else return true;
            }
        }

        /// <summary>
        /// Enable switches on both block and sensor; Disable clears only the block flag.
        /// </summary>
        public void Enable()
        {
            FBlockEnabled = true;
            m_Sensor.Enable();
        }

        public void Disable()
        {
            FBlockEnabled = false;
        }

        public bool Active { get { return m_Sensor.Active; } }
        public bool Start()
        { CheckEnabled(); return m_Sensor.Start(); }
        /// <summary>
        /// The in-progress flag is set before the call and the timestamp after it, so the delay
        /// counts from when Measure returns.
        /// </summary>
        public void Measure()
        {
            CheckEnabled(); 
            MeasurementInProgress = true;
            if (!manager.EmulationMode)
                m_Sensor.Measure();
            else m_Sensor.EmulateMeasure();
            timestamp = DateTime.Now;
        }

        public virtual void EmulateMeasure()
        { 
            m_Sensor.EmulateMeasure();
        }

        public ulong SerialNumber()
        { CheckEnabled(); return m_Sensor.SerialNumber(); }

        public string Description()
        { return m_Sensor.Description(); }
        public string NumberDesc()
        { return m_Sensor.NumberDesc(); }
        /// <summary>
        /// Clears the in-progress flag and picks the value. Emulation gives -300; a preset T gives
        /// T plus uniform jitter in [-DT, DT), rounded to 1/16. Otherwise the sensor's own reading
        /// is used. For T=25, DT=1.5 and a random 0.75, the offset is 0.5*1.5 = 0.75, giving 25.75.
        /// Setting the expiry time afterwards lets later calls reuse the value.
        /// </summary>
        protected double _result()
        {
            MeasurementInProgress = false;
            if (manager.EmulationMode)
                LastMeasurement = -300.0;
            else if (T > -400)
            {
                LastMeasurement = T;
                if (DT > 0)
                {
                    if (rdt == null) rdt = new Random();
                    LastMeasurement += (rdt.NextDouble() * 2.0 - 1.0) * DT;
                    LastMeasurement = Math.Round(LastMeasurement * 16.0) / 16.0;
                }
            }
            else
                LastMeasurement = m_Sensor.Result();

            CurrentMeasureExpireTime = DateTime.Now.AddMilliseconds(ExpireTimeSpan); 

            return LastMeasurement;
        }

        public DateTime TimeStamp { get { return timestamp; } }
        /// <summary>
        /// In emulation mode this returns -300 with no checks and no caching. Otherwise it throws
        /// when the delay has not passed, rather than waiting.
        /// </summary>
        public double Result()
        {
            if(manager.EmulationMode) return -300.0;

            CheckEnabled();
            if (IsResultReady) return _result();
            throw new Exception(" Insufficient delay between Measurement and result retrieval");
        }
        /// <summary>
        /// Returns the cached value while fresh; otherwise it waits until timestamp + Delay. With
        /// Delay 750 and a call 300 ms after Measure, it sleeps 450 ms. It never starts a
        /// measurement itself, so with none running it reads once Delay has passed since the last
        /// timestamp.
        /// </summary>
        public double ResultWait()
        {
            CheckEnabled();
            if (IsLastResultActual) return LastMeasurement;
            if (IsResultReady) return _result();
            
            DateTime curTime = DateTime.Now;
            if (curTime.CompareTo(timestamp.AddMilliseconds(Delay)) >= 0) // sumarry wait time tw + revd have elapsed
            {
                Env.WriteLine("Immediate result");
                return _result();  // do not wait
            }
            DateTime waitUntil = timestamp.AddMilliseconds(Delay);
            TimeSpan timeout = waitUntil.Subtract(curTime);

            Thread.Sleep(timeout);
            return _result();
        }

        public int Delay
        {
            get { return m_Sensor.Delay; }
        }
    }

    public class FBTDallasPtP : FBTSensor
    {
        /// <summary>
        /// Builds a DualSensor on the given port and sets its delay to _delay through SetDelay.
        /// </summary>
        public FBTDallasPtP(CBUSStation st, int port, int _delay):base(st)
        {
            m_Sensor = new DualSensor(Station, port, 40);
            ((DualSensor)(object)m_Sensor).SetDelay = _delay;
        }
        public FBTDallasPtP(CBUSStation st, int port):base(st)
        {
            m_Sensor = new DualSensor(Station, port, 40);
            HWEnv.WriteLine("Warning: *** Old Style Dallas Sensor instantiated");
        }

        public override string name() { return "FBTDallasPtP"; }

        public override string Id
        {
            get { return Station.Name + "_DS_" + m_Sensor.NumberDesc(); }
        }

    }

    public class FBTDallasMtD : FBTSensor
    {
        public FBTDallasMtD(CBUSStation st, int port)
            : base(st)
        {
            m_Sensor = new MultySensor(Station, port, 40);
        }
        public override string name() { return "FBTDallasPtP"; }

        public override string Id
        {
            get { return Station.Name + "_DS_" + m_Sensor.NumberDesc(); }
        }

    }

    /// <summary>
    /// internal temperature sensor of the Cygnal service processor 
    /// </summary>
    public class FBTCygnalInternal : FBTSensor
    {
        public FBTCygnalInternal(CBUSStation st)
            : base(st)
        {
            m_Sensor = new CygnalSensor(Station);
        }

        public override string name() { return "FBTCygnalInternal"; }

        public override string Id
        {
            get { return Station.Name + "_CygnalInternalTSensor"; }
        }
    }

    public class FBFan : CBUSFunctionalBlock, IFan
    {
        protected bool st = true;

        public FBFan(CBUSStation st)
            : base(st)
        {
            FBlockSInitialized = true;
        }

        public override string name() { return "FBFan"; }

        public override string Id
        {
            get { return Station.Name + "_Fan"; }
        }
        /// <summary>
        /// Only MotorFan and OpticalFan are accepted; any other parsed role throws.
        /// </summary>
        public static FBRole FanRoleFromString(string s)
        {
            FBRole role = FunctionalBlock.RoleFromString(s);
            if (role != FBRole.MotorFan && role != FBRole.OpticalFan)
                throw new ApplicationException("Unrecognized Fan Role: " + s);
            return role;
        }

        /// <summary>
        /// Creates and registers a fan block only when the station description has an enabled FBFan
        /// entry, using that entry's role.
        /// </summary>
        public static void Create(IStationDescription isd,CBUSStation st)
        {
			IFBDescription ifd = isd.GetFBDescription("FBFan");
			if (ifd != null && ifd.Enabled)
			{
				FBRole role = FanRoleFromString(ifd.Role);
				FunctionalBlock fblock = new FBFan(st);
				fblock.manager.Fblocks.AddFunctionalBlock(role, fblock);
			}
        }

        /// <summary>
        /// Writes signal 1 as 1 or 0 with WSIGS; ReadFEnb reads the same signal with RSIGS and
        /// tests bit 0.
        /// </summary>
        public void WriteFEnb(bool enb)
        {
            int data = enb ? 1 : 0;
            Station.SendCmd(Station.Name, CBUS_CMD.WSIGS, 1, data);
        }

        public bool ReadFEnb()
        {
            int sigs = Station.SendCmd(Station.Name, CBUS_CMD.RSIGS, 1, 0);
            return ((sigs & 0x01) == 1);
        }

        /// <summary>
        /// The setter writes the hardware before updating st, so a throwing write leaves st
        /// unchanged. The getter returns the cached value, and ReadState refreshes it from the
        /// hardware.
        /// </summary>
        public bool State { get { return st; } set { WriteFEnb(value); st = value; } }
        public bool ReadState()
        { st = ReadFEnb(); return st; }
    }

}
