/*
 * Holds temperature-sensor blocks by Id, and optionally by path and by role. A reading runs in
 * order: AllSensors collects the sensors that have a role, and MeasureAll starts each usable one
 * and works out how long until the last result is due. The caller sleeps that long plus 2% and
 * then reads the results. An unavailable sensor reads as -300, and emulation mode returns fixed
 * negative values instead of readings.
 */
using System;
using System.Collections;
using System.Threading;
using System.IO;
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.lib;

namespace melvania.sc.ScanLib
{
	/// <summary>
	/// Description of TemperatureSensorsManager.
	/// </summary>
	public class TemperatureSensorsManager
	{
		public Hashtable m_FBSensors;
		public Hashtable m_FBSensorsByRole;
		
		public Hashtable m_Paths = new Hashtable();
		
		public IErrorHandlingInteface ErrHandler;
		
		public TemperatureSensorsManager ()
		{
			m_FBSensorsByRole = new Hashtable();
			m_FBSensors = new Hashtable();
		}
		
		/// <summary>
		/// Both tables use Add, so a duplicate path or Id throws ArgumentException.
		/// </summary>
		public void AddSensor(string path, FBTSensor ts)
		{
			m_Paths.Add(path,ts);
			m_FBSensors.Add(ts.Id, ts);
		}
		public void AddSensor(FBTSensor ts)
		{
			// The station name is used as the path key.
			AddSensor(ts.Station.Name, ts);
		}
		
		public void AddSensor(TSensor role, FBTSensor ts)
		{
			// Unlike the path overloads, an Id that is already registered is accepted here, and no
			// path is recorded.
			if (!m_FBSensors.Contains(ts.Id)) m_FBSensors.Add(ts.Id,ts);
			if (role != TSensor.NullRole)
			{
 			 	ts.TSensorRole = role;
				// The first sensor to claim a role keeps it; a later one has its TSensorRole set,
				// but it is left out of the role table and the conflict is reported.
				if (m_FBSensorsByRole.Contains(role))
				{
					ErrHandler.NotifyError(String.Format("Conflicting role: {0}: {1} assignment is ignored",role,ts.Id),
					                       ErrorLevel.Error, ErrorLocation.ParameterFile);
				}
				else
				{
					m_FBSensorsByRole.Add(role, ts);
				}
			}
		}
		
		/// <summary>
		/// Returns null when no sensor has the role, because the Hashtable indexer yields null for
		/// a missing key.
		/// </summary>
		public FBTSensor GetSensorByRole(TSensor role)
		{
			return (FBTSensor)m_FBSensorsByRole[role];
		}
		
		public void ListTSensors()
		{
			IDictionaryEnumerator e = m_FBSensors.GetEnumerator();
			while (e.MoveNext())
			{
				Env.WriteLine(e.Key.ToString());
			}
		}
		
		public ThermoSensorInterface ThermoI(TSensor role)
		{
			FBTSensor ts = GetSensorByRole(role);
			if (ts == null) return null;
			return ts.m_Sensor;
		}
		
		/// <summary>
		/// Tries every TSensor value and keeps only the roles that have a sensor, keyed by the enum
		/// value.
		/// </summary>
		public Hashtable AllSensors()
		{
			Hashtable all = new Hashtable();
			Array arr = Enum.GetValues(typeof(TSensor));
			for (int i = 0; i<arr.Length ;i++)
			{
				ITemperature ts = this.GetSensorByRole((TSensor)arr.GetValue(i));
				if (ts!=null)
				{
					all.Add((TSensor)arr.GetValue(i),ts);
				}
			}
			return all;
		}
		
		/// <summary>
		/// Each value must implement ThermoSensorInterface; the result table uses the same keys as
		/// the input.
		/// </summary>
		public Hashtable AllResults(Hashtable sensors)
		{
			Hashtable all = new Hashtable();
			foreach (DictionaryEntry s in sensors)
			{
				ThermoSensorInterface ts = (ThermoSensorInterface)s.Value;
				all.Add(s.Key, ts.Result());
			}
			return all;
		}
		
		

		
		/// <summary>
		/// Only enabled sensors whose hardware is present, or any enabled sensor in emulation mode,
		/// are measured. Other sensors add no wait.
		/// </summary>
		public TimeSpan MeasureAll(Hashtable sensors)
		{
			DateTime tm = DateTime.Now;
			foreach (DictionaryEntry s in sensors)
			{
				FBTSensor ts = (FBTSensor)s.Value;
				if (ts.FBlockEnabled)
				{
					if (ts.FBHardwarePresent || ts.manager.EmulationMode)
					{
						ts.Measure();
						DateTime mt = ts.TimeStamp;
						// A result is due Delay milliseconds after the sensor's TimeStamp. tm
						// keeps the latest due time, and it is never earlier than the start time.
						DateTime reach = mt.Add(TimeSpan.FromMilliseconds(ts.Delay));
						if (tm.CompareTo(reach)<0)
						{
							tm = reach;
						}
					}
				}
			}
			DateTime cur = DateTime.Now;

			

			
			// The wait is whatever remains until the latest due time, or zero if that time has
			// passed. Example: a stamp at .010 s with Delay 750 is due at .760 s; if the loop ends
			// at .020 s, the wait is 740 ms.
			TimeSpan delay = cur.CompareTo(tm) >= 0 ? TimeSpan.FromMilliseconds(0): tm.Subtract(cur);

			return delay;
		}
		
		/// <summary>
		/// The first pass enables and measures each enabled sensor whose hardware is present. A
		/// sensor that throws is disabled and reported, and the loop continues with the next one.
		/// </summary>
		public void InitializeSensors()
		{
			
			
			foreach (DictionaryEntry s in this.m_FBSensors)
			{
				ITemperature ts = (ITemperature)s.Value;
				if (((CBUSFunctionalBlock)s.Value).FBlockEnabled)
				{
					if (((CBUSFunctionalBlock)s.Value).CheckHardwarePresence())
					{
						try
						{
							ts.Enable();
							ts.Measure();
						}
						catch (Exception e)
						{
							((FunctionalBlock)ts).FBlockEnabled = false;
							this.ErrHandler.NotifyError(String.Format("Thermosensor failed {0}",((FunctionalBlock)ts).name()),
							                       e,ErrorLevel.Error, ErrorLocation.Hardware);
						}
					}
				}
			}
			// In emulation mode, the second pass, which waits for each enabled sensor's result, is
			// skipped.
			if (HWDebugging.EmulationMode) return;
			foreach (DictionaryEntry s in m_FBSensors)
			{
				ITemperature ts = (ITemperature)s.Value;
				if (ts.IsEnabled)
				{
					// A result of exactly -0.0625 disables the sensor.
					if (ts.ResultWait() == -0.0625)
					{
						ts.Disable();
					}
				}
			}
			
		}
		/// <summary>
		/// Returns -300 for a null sensor, for a disabled block, or for absent hardware outside
		/// emulation mode; otherwise it returns the sensor's Result.
		/// </summary>
		public double GetThermo(FBTSensor sensor)
		{
			if (sensor==null) return -300;
			if ((!sensor.FBHardwarePresent && !sensor.manager.EmulationMode) || !sensor.FBlockEnabled)
			{
				return -300;
			}
			else
			{
				return sensor.Result();
			}
		}
		public void DumpAll(System.IO.TextWriter tw)
		{
			tw.WriteLine("=== TSENSOR values ===");
			int cnt = 0;
			foreach (double d in GetThermo())
			{
				tw.WriteLine(String.Format("Thermo[{0}]={1}",cnt++, d));
			}
		}
		public double[] GetThermo()
		{
			Hashtable sensors = AllSensors();
			TimeSpan wait = this.MeasureAll(sensors);
			// Sleeps 2% longer than the computed wait; 740 ms becomes 754 ms, because the cast
			// truncates 754.8.
			Thread.Sleep((int)(wait.TotalMilliseconds*1.02));
			// In emulation mode the sensors are still measured and the sleep still happens, but
			// fixed values are returned.
			if (HWDebugging.EmulationMode)return new double[]{-301,-302,-303} ;
			// The values are always in the order Laser, Receiver, RF. A role with no sensor is
			// absent from the table, so the lookup gives null and GetThermo returns -300.
			return new double[]{
				GetThermo((FBTSensor)sensors[TSensor.Laser]),
				GetThermo((FBTSensor)sensors[TSensor.Receiver]),
				GetThermo((FBTSensor)sensors[TSensor.RF])
			};
		}

        public ThermoResults GetThermoTable()
        {
            Hashtable sensors;
            ThermoResults tres = new ThermoResults();

            sensors = AllSensors();
            TimeSpan wait = this.MeasureAll(sensors);
            Thread.Sleep((int)(wait.TotalMilliseconds * 1.02));
            foreach (DictionaryEntry de in sensors)
            {
                // The key is converted to text and parsed back into a TSensor. In emulation mode
                // the value is -300 minus the role's numeric value, e.g. -301 for value 1.
                object o = Enum.Parse(typeof(TSensor), de.Key.ToString());
                TSensor lav = (TSensor)o;

                if (!HWDebugging.EmulationMode)
                {
                    tres.Add(de.Key, GetThermo((FBTSensor)de.Value));
                }
                else
                {
                    tres.Add(de.Key, (double)(-300 - (int)lav));
                }
            }
                
            return tres;
        }

		public void ListRolesPresence()
		{
			ListRolePresence(TSensor.Laser);
			ListRolePresence(TSensor.Receiver);
			ListRolePresence(TSensor.RF);
			ListRolePresence(TSensor.Power);
			ListRolePresence(TSensor.ADCBA);
			ListRolePresence(TSensor.RFV);
		}
		
		public void ListRolePresence(TSensor role)
		{
			if (!m_FBSensorsByRole.Contains(role))
			{
				Env.WriteLine("Thermosensor is not assigned: {0}",role);
			}
			else
			{
				FunctionalBlock fb = (FunctionalBlock)(m_FBSensorsByRole[role]);
				if (!fb.FBlockEnabled)
				{
					Env.WriteLine("Thermosensor {0} is disabled",role);
				}
			}
		}
	}
    /// <summary>
    /// Result of the temperature reading
    /// based on HashTable
    /// </summary>
    public class ThermoResults : Hashtable
    {
        /// <summary>
        /// Returns -300 when there is no entry for the role; stored values must be boxed doubles,
        /// or the cast throws.
        /// </summary>
        public double Temperature(TSensor ts)
        {
            object o = this[ts];
            if (o == null)
            {
                return -300;
            }
            else
            {
                return (double)o;
            }
        }
    }
}
