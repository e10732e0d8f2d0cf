/*
 * Keeps a static registry of ADC readers: current (I) and voltage (U) lists indexed by position or
 * id, plus AllADC10, which groups 10-bit readers by station name and then by channel for power
 * checks and log dumps. AddI/AddU fill the lists and mark them dirty, and check_i/check_u rebuild
 * the cached arrays lazily before any indexed access. Each CygnalADC subclass turns a CBUS command
 * exchange into a number: CygnalADC scales by kw or a vref formula, CygnalADC10 applies a linear
 * A·d+B pair, and CygnalADC24 configures a 24-bit converter once, then sign-extends and corrects
 * per gain setting. Init must run before GetI()/GetU(int) return live readings.
 */
using System;
using System.Collections;

using melvania.lib.HWEnv;
using melvania.lib.Gen;
using norlania.lib.math.geom;
using melvania.lib.Interfaces;
using melvania.sc.HWCore;
using melvania.lib.RelPRV;

namespace melvania.sc.ScanLib
{
	public class Cygnal
	{
		
		/// <summary>
		/// Voltage channels are flagged outside the range 12–25 and current channels above 4.7; the
		/// same limits drive ChkPower and DumpPWR.
		/// </summary>
		public const double 	minExternalVoltage = 12.0;
		public const double 	maxExternalVoltage = 25.0;
		public const double 	maxExternalCurrent = 4.7;
		
		//PWR CHN map
		public const int PWR_CHN_ExtVoltage = 13;
		public const int PWR_CHN_HighVoltage = 17;
		public const int PWR_CHN_LowVoltage = 18;
		
		public const int PWR_CHN_ExtCurrent = 6;
		public const int PWR_CHN_HighCurrent = 19;
		public const int PWR_CHN_LowCurrent = 20;
	   	
	
	   	private Cygnal() {}
	   	
		/// <summary>
		/// Key is the station Name; the value is a Hashtable from channel number to CygnalADC10.
		/// Only AddADC adds to it.
		/// </summary>
		public static Hashtable AllADC10	= new Hashtable();	   	

	   	/// <summary>
	   	/// Array snapshots of ai/au; null until the first check_i/check_u call and replaced
	   	/// whenever the matching dirty flag is set.
	   	/// </summary>
	   	private static CygnalADC[] ADCI	= null;
	   	private static CygnalADC[] ADCU	= null;

	   	private static Hashtable ADCITable	= new Hashtable();
	   	private static Hashtable ADCUTable	= new Hashtable();
	   	
		/// <summary>
		/// Positions in the current/voltage lists used by the parameterless GetI/GetU; Init moves
		/// IdxI to the "Photocurrent 1" entry.
		/// </summary>
		public static int	IdxI = 0;
		public static int	IdxU = 0;

		private static ArrayList ai = new ArrayList();
		private static ArrayList au = new ArrayList();

		/// <summary>
		/// Starting as true makes the first check build the arrays even while the lists are empty.
		/// </summary>
		private static bool m_dirty_i = true;
		private static bool m_dirty_u = true;
		
		public static bool Inited = false;
		
		/// <summary>
		/// Inited and bfirst are left untouched, so a reset does not send GetI/GetU back to their
		/// pre-Init behaviour.
		/// </summary>
		public static void ResetAll()
		{ 
			AllADC10.Clear();
			ADCI = null;
			ADCU = null;
			ADCITable.Clear();
			ADCUTable.Clear();
			IdxI = 0;
			IdxU = 0;
			ai.Clear();
			au.Clear();
			m_dirty_i = true;
			m_dirty_u = true;
		}
		
		/// <summary>
		/// Scans every station for the given name and channel and returns the first match's
		/// reading; 0.0 if that reading throws (after logging), -1.0 if nothing matches.
		/// </summary>
		public static double GetVal(string _name, int _ch)
		{
			foreach(DictionaryEntry de in AllADC10)
			{				
				if((string)de.Key != _name )
				{	continue;
				}
				
				Hashtable ht = (Hashtable)de.Value;
				
				foreach(DictionaryEntry ii in ht)
				{
					
					CygnalADC10 cc = (CygnalADC10)ii.Value;
				
					if(cc.chan == _ch)
					{
						try
						{
							return cc.Val();
						}
						catch(Exception e)
						{
							LogWin.TraceError(e);
							return 0.0;
						}	
					}
				}	
			}
			
			return -1.0;
		}
		
		/// <summary>
		/// Returns null when every PWR channel is within limits, otherwise two text lines per
		/// offending channel. Each channel gets ResetMinMax after its check, even when reading it
		/// threw.
		/// </summary>
		public static string ChkPower()
		{
			string str = null;
			
			foreach(DictionaryEntry de in AllADC10)
			{				
				string key = de.Key.ToString();

				if(key == "PWR")
				{
					Hashtable ht = (Hashtable)de.Value;
					
					foreach(DictionaryEntry ii in ht)
					{
						
						CygnalADC10 cc = (CygnalADC10)ii.Value;
					
						try
						{
							int ch = cc.chan;
							double val = cc.Val();
							
			
							if(ch == PWR_CHN_HighVoltage || ch == PWR_CHN_LowVoltage	||
								ch == PWR_CHN_ExtVoltage)
							{
								if(val < minExternalVoltage || val > maxExternalVoltage)
								{
									// Appending to a null string in C# treats it as empty, so the
									// first warning starts the text.
									str += string.Format("Channel = {0} Value = {1}{2} {3}\r\n", 
									ch, val, cc.Parameter.Units, cc.Parameter.Descr);

									str += string.Format("WARNING: possible problems with external power={0} supply/battery\r\n", val );
								}
							}

							if(ch == PWR_CHN_ExtCurrent	||
								ch == PWR_CHN_HighCurrent	||
								ch == PWR_CHN_LowCurrent)
							
							{
								if(val > maxExternalCurrent)
								{
										str += string.Format("Channel = {0} Value = {1}{2} {3}\r\n", 
									ch, val, cc.Parameter.Units, cc.Parameter.Descr);
									str += string.Format("WARNING: possible power overcurrent={0}\r\n", val );
								}
							}
						}
						catch(Exception e)
						{
							LogWin.TraceError(e);
						}
		
						cc.ResetMinMax();
					}
				}			
			}
			return str;
		}
		
		/// <summary>
		/// Same limit checks as ChkPower, but every channel is logged and warnings go to the log
		/// instead of a returned string.
		/// </summary>
		public static void DumpPWR(Hashtable ht)
		{
			foreach(DictionaryEntry ii in ht)
			{		
				CygnalADC10 cc = (CygnalADC10)ii.Value;	
				try
				{
					int ch = cc.chan;
					double val = cc.Val();
					
	
					HWEnv.Log.WriteLine("  Channel = {0} Value = {1}{2} {3}", 
						ch, val, cc.Parameter.Units, cc.Parameter.Descr);
	
					if(ch == PWR_CHN_HighVoltage || ch == PWR_CHN_LowVoltage	||
						ch == PWR_CHN_ExtVoltage)
					{
						if(val < minExternalVoltage || val > maxExternalVoltage)
						{
							HWEnv.Log.WriteLine("WARNING: possible problems with external power supply/battery");
						}
					}

					if(ch == PWR_CHN_ExtCurrent	||
						ch == PWR_CHN_HighCurrent	||
						ch == PWR_CHN_LowCurrent)
					
					{
						if(val > maxExternalCurrent)
						{
							HWEnv.Log.WriteLine("WARNING: possible power overcurrent");
						}
					}
				}
				catch(Exception e)
				{
					LogWin.TraceError(e);
				}

				cc.ResetMinMax();
			}
		}
		/// <summary>
		/// The PWR station is handed to DumpPWR, which also resets min/max; other stations only
		/// have their values logged.
		/// </summary>
		public static void DumpAll()
		{
			HWEnv.Log.WriteLine("=== CBUS Stations ADC10 values ===");
			
			foreach(DictionaryEntry de in AllADC10)
			{				
				string cbus_name = de.Key.ToString();

				HWEnv.Log.WriteLine("=== Station " + cbus_name + " ===");
				
				if(cbus_name == "PWR")
				{		
					DumpPWR((Hashtable)de.Value);
					continue;
				}
				
				Hashtable ht = (Hashtable)de.Value;					
				
				foreach(DictionaryEntry ii in ht)
				{				
					CygnalADC10 cc = (CygnalADC10)ii.Value;	

					try
					{
						HWEnv.Log.WriteLine("  Channel = {0} Value = {1}{2} {3}", 
							cc.chan, cc.Val(), cc.Parameter.Units, cc.Parameter.Descr);
					}
					catch(Exception e)
					{
						LogWin.TraceError(e);
					}
				}	
			}	
		}
		
		/// <summary>
		/// Only CygnalADC10 readers with a station are grouped; a second reader for the same
		/// station and channel is ignored, so the first one stays.
		/// </summary>
		public static void AddADC(CygnalADC _a)
		{
			if(_a is CygnalADC10)
			{
				if(_a.cb == null)
					return;
				if(!AllADC10.ContainsKey(_a.cb.Name))
				{
					AllADC10.Add(_a.cb.Name, new Hashtable());
				}
				Hashtable ht = (Hashtable)AllADC10[_a.cb.Name];
				if(ht.ContainsKey(_a.chan))
					return;
				ht.Add(_a.chan, _a);
			}
			
			
		}
		
	   	/// <summary>
	   	/// The reader is always offered to AddADC, but joins the current list only if its id is
	   	/// new; duplicate ids are dropped silently.
	   	/// </summary>
	   	public static void AddI(CygnalADC _a)
	   	{
	   		AddADC(_a);
			if(!ADCITable.Contains(_a.id))
			{
				ai.Add(_a); 
				ADCITable.Add(_a.id, _a);
				m_dirty_i = true;
			}
	   	}
	   	public static void AddU(CygnalADC _a)
	   	{
			AddADC(_a);
			if(!ADCUTable.Contains(_a.id))
			{
				au.Add(_a);
				ADCUTable.Add(_a.id, _a);
				m_dirty_u = true;
			}
	   	}

	   	
		/// <summary>
		/// The "Off" entries have no station, so their Val is always 0.0. Because AddI/AddU skip
		/// known ids, calling Init again adds no second "Off". If no "Photocurrent 1" exists, IdxI
		/// keeps its previous value.
		/// </summary>
		public static void Init()
		{
			AddI(new CygnalADC("Off", null, 0, 0.0, 0.0, 0.0));
			AddU(new CygnalADC("Off", null, 0, 0.0, 0.0, 0.0));

			check_i();
			int i = 0;
			foreach(CygnalADC ask in ADCI)
			{
				string found = ask.id;
				if(found == "Photocurrent 1")
				{
					IdxI = i;
					break;
				}
				i++;
			}

			Inited = true;
		}
		
		private	static void  check_i()
		{
			if(m_dirty_i)
			{
			    ADCI	=(CygnalADC[]) ai.ToArray(typeof(CygnalADC));;
			    m_dirty_i = false;
			}
		}
		
		private static void check_u()
		{	
			if(m_dirty_u)
			{
			    ADCU	=(CygnalADC[]) au.ToArray(typeof(CygnalADC));
			    m_dirty_u = false;
			}
		}
		
		public static	int	CurrentSensorsCount()
		{
			check_i();
			return ADCI.Length;
		}
		
		
		public static	int	VoltageSensorsCount()
		{
			check_u();
			return ADCU.Length;
		}
		
		/// <summary>
		/// No range check here: an index outside the array throws, unlike GetI(int), which returns
		/// 0.0.
		/// </summary>
		public static 	CygnalADC	GetADCI(int i)
		{
			check_i();
			return ADCI[i];
		}
		
		/// <summary>
		/// Returns the cached array itself; a later AddI replaces it with a new array rather than
		/// changing this one.
		/// </summary>
		public static CygnalADC[] GetADCI()
		{
			check_i();
			return ADCI;
		}

		public static CygnalADC[] GetADCU()
		{
			check_u();
			return ADCU;
		}
				
		public static 	CygnalADC	GetADCU(int i)
		{
			check_u();
			return ADCU[i];		
		}
		
		public static	double	GetI()
		{
			return GetI(IdxI);
		}
		
		public static	double	GetU()
		{
			return GetU(IdxU);
		}
		
		/// <summary>
		/// Returns 0.0 before Init and for any index outside the list, so callers cannot tell these
		/// cases from a real zero reading.
		/// </summary>
		public static	double	GetI(int i)
		{
			check_i();
			
			if(!Inited)
			{	return 0.0;
			}
			
			if(i < 0 || i >= ADCI.Length)
			{
				return 0.0;
			}
			
			return ADCI[i].Val();
		}
		
		public static	double	GetU(int i)
		{			
			check_u();

			if(!Inited)
			{	return 0.0;
			}

			if(i < 0 || i >= ADCU.Length)
			{
				return 0.0;
			}

			return ADCU[i].Val();
		}
		
		/// <summary>
		/// Hashtable returns null for an unknown key, which gives -1.0 here.
		/// </summary>
		public static double	GetU(string _id)
		{
			CygnalADC	cadc = (CygnalADC) ADCUTable[_id];
			if(cadc == null)
			{	return -1.0;
			}
			return cadc.Val();
		}

		/// <summary>
		/// On the first successful lookup of the process, the value is read again after a 1.5 s
		/// pause and that second reading is returned; bfirst is static, so only one call ever pays
		/// for the pause.
		/// </summary>
		public static double	GetI(string _id)
		{
			CygnalADC	cadc = (CygnalADC) ADCITable[_id];
			if(cadc == null)
			{	return -1.0;
			}
			double x = cadc.Val();
			if(bfirst)
			{
				System.Threading.Thread.Sleep(1500);
				x = cadc.Val();
				bfirst = false;
			}
			return x;
		}
		
		public static CygnalADC GetADCI(string _id)
		{
			CygnalADC	cadc = (CygnalADC) ADCITable[_id];
			return cadc;
		}
		public static bool bfirst = true;

	} // Class Cygnal
	
	/// <summary>
	/// Fields: id is the lookup name, cb the station the commands go through, chan the input, and
	/// kw/vref/ki select and parameterise the scaling in Val.
	/// </summary>
	public class CygnalADC
	{
		public string		id;
		public	CBUSStation	cb;
		public	int		chan;
		public	double	kw;
		public	double	vref;
		public	double	ki;

		public CygnalADC(string id, CBUSStation cb, int chan, double kw, double vref = 0, double ki = 0)
		{
			this.id		= id;			
			this.cb		= cb;
			this.chan	= chan;
			this.kw		= kw;
			this.vref	= vref;
			this.ki		= ki;
		}
		
		public override	string ToString()
		{
			return id;
		}
		
		/// <summary>
		/// Every command goes through cb with the label "Cygnal ADC", so cb must be non-null.
		/// </summary>
		public	int SendCmd(CBUS_CMD c, int arg)
		{
			return cb.SendCmd("Cygnal ADC", c, arg);
		}
		
		public	int SendCmd(CBUS_CMD c, int arg, int arg1)
		{
			return cb.SendCmd("Cygnal ADC", c, arg, arg1);		
		}
		
		public	void	ResetMinMax()
		{
			SendCmd(CBUS_CMD.CMEAS, 0, 0);
		}
		
		/// <summary>
		/// Sends ADCN with the channel, then ADCS, then ADCR, each step separated by 20 ms, and
		/// then reads two data bytes. The low byte comes first: d0=0x34 and d1=0x02 give 0x0234 =
		/// 564.
		/// </summary>
		public	virtual	int	ReadADC()
		{	
			SendCmd(CBUS_CMD.ADCN, chan);	
			System.Threading.Thread.Sleep(20);
			SendCmd(CBUS_CMD.ADCS, 0);
			System.Threading.Thread.Sleep(20);
			SendCmd(CBUS_CMD.ADCR, 0);
			int d0 = SendCmd(CBUS_CMD.RDAT, 0);
			int d1 = SendCmd(CBUS_CMD.RDAT, 1);
			int d;
			
	 		d = (d0 & 0xFF) | ((d1 & 0xFF) << 8);
			
			return d;
		}
		
		/// <summary>
		/// Without a station the result is 0.0 and no command is sent. Nonzero kw wins, e.g. d=512,
		/// kw=0.01 gives 5.12; otherwise vref 0 returns the raw count.
		/// </summary>
		public	virtual	double	Val()
		{
			if(cb == null)
			{
				return 0.0;
			}

			double d = ReadADC();

			if(kw != 0.0)
			{
				// 10bit ADC component of general purpose ADC or battery input or
				// charge current
				return d * kw;
			}
			else if(vref == 0.0)
			{
				// 8bit ADC component of photocurrent and battery voltage inputs
				// fractional binary 
				// external pull-up
				return d;
			}
			else
			{
				//  8bit ADC du temperature sensor input LM34	
				double v = (vref / 1024) * (d / 64); 
				// d is a double, so d/64 is not truncated; vref=5, d=640 gives
				// v=(5/1024)·10≈0.0488 and a result of ki·(5−0.0488).
				return ki * (vref - v); 
			}
		}
	} // class CygnalADC
	
	public class CygnalADC10	:	CygnalADC
	{
		/// <summary>
		/// Calibration pair; when the table has no entry for the channel, A=1, B=0 leaves the raw
		/// count unchanged.
		/// </summary>
		private ADC10_Parameter	m_AB;
		public ADC10_Parameter    Parameter
		{
			get { return m_AB; }
		}
		public CygnalADC10(string id, CBUSStation cb, Hashtable pars,
			int chan, double kw, double vref = 0, double ki = 0):base(id, cb, chan, kw, vref, ki)
		{
			if(pars != null && pars[chan] != null)
			{
				m_AB = (ADC10_Parameter) pars[chan];
			}
			else
			{
				m_AB = new ADC10_Parameter(1.0, 0.0, chan, "Unknown", "Unknown");
			}
		}
		
		/// <summary>
		/// The station name becomes the id, so cb must be non-null here.
		/// </summary>
		public CygnalADC10(CBUSStation cb, Hashtable pars,
			int chan, double kw, double vref = 0, double ki = 0):base(cb.Name, cb, chan, kw, vref, ki)
		{
			if(pars != null && pars[chan] != null)
			{
				m_AB = (ADC10_Parameter) pars[chan];
			}
			else
			{
				m_AB = new ADC10_Parameter(1.0, 0.0, chan, "Unknown", "Unknown");
			}
		}
		
		/// <summary>
		/// CBUS tracing is switched off for the two ADCD reads and restored in finally. If a read
		/// throws, the error is logged and 0 is returned, because d is assigned only after both
		/// reads succeed.
		/// </summary>
		public override	int	ReadADC()
		{	
			bool ff = HWDebugging.Trace.CBUSTrace;
			int d = 0;
			try
			{
				HWDebugging.Trace.CBUSTrace = false;
				int d0 = SendCmd(CBUS_CMD.ADCD, 0, chan);
				int d1 = SendCmd(CBUS_CMD.ADCD, 1, chan);
			 	d = (d0 & 0xFF) | ((d1 & 0xFF) << 8);
			}
			catch(Exception e)
			{
				LogWin.TraceError(e);
			}
			finally
			{
				HWDebugging.Trace.CBUSTrace = ff;
			}
			
			return d;
		}

		public override	double	Val()
		{
			if(cb == null)
			{
				return 0.0;
			}

			double d = ReadADC();

			// Example: A=0.02, B=−1 and d=600 give 11.0.
			return m_AB.A * d + m_AB.B;
		}
	} // class

	public class CygnalADC24	:	CygnalADC
	{
		const int N_ADCN	= 8;
		const int N_ADCL	= 5;

		/// <summary>
		/// False until the first Val call; the AD0GN/DECI setters clear it whenever the value
		/// changes, which forces a reconfiguration on the next Val.
		/// </summary>
		private bool m_Initialized	= false;
		protected TimeStamp	m_InitStamp;
		
		private	int m_AD0GN	= 0;
		public	int	AD0GN
		{
			get
			{
				return m_AD0GN;
			}
			set
			{
				// Stays initialized only if it already was and the gain is unchanged.
				m_Initialized = m_Initialized && (m_AD0GN == value);
				m_AD0GN	= value;
			}
		}
	
		private	int m_DECI	= 0;
		public	int	DECI
		{
			get
			{
				return m_DECI;
			}
			set
			{
				m_Initialized	= m_Initialized && (m_DECI == value);
				m_DECI			= value;
			}
		}
		
		Hashtable	m_pars;
		public	Hashtable Parameters
		{
			get
			{
				return m_pars;
			}
		}

		protected CBUS_CMD m_cmd = CBUS_CMD.ADCN;
		/// <summary>
		/// pars must hold an int under "DECI", otherwise the unboxing cast throws. That key is
		/// removed from the caller's table, so the remaining entries, keyed by gain code, are the
		/// corrections read in Val.
		/// </summary>
		public CygnalADC24(string id, CBUSStation cb, Hashtable pars,
			int chan, double kw, double vref, double ki):base(id, cb, chan, kw, vref, ki)
		{
			m_DECI	= (int)pars["DECI"];
			pars.Remove("DECI");
			m_pars	= pars;
		}
		
		/// <summary>
		/// Configures with negative select 0 and positive select 1, then starts m_InitStamp, which
		/// Val waits on before the first read.
		/// </summary>
		public virtual bool InitializeADC(int _AD0GN, int _DECI)
		{
			AD0GN = _AD0GN;
			DECI = _DECI;
			bool initialized = DoADCN(0, 1, AD0GN, m_DECI);
			m_InitStamp = new TimeStamp(1000);
			m_InitStamp.Start();
			return initialized;
		}
		
		public bool	DoADCN(int ADC0NSEL, int ADC0PSEL, int _AD0GN, int _DECI)
		{
			AD0GN = _AD0GN;
			DECI = _DECI;
			
			// & binds tighter than |, so the low nibble carries the negative select and the high
			// nibble the positive one. With gain 2 and DECI 3, d0=0x10 and d1=2|24|0x80=154.
			int d0 = ADC0NSEL & 0xF | ((ADC0PSEL & 0xF) << 4);
			int d1 = AD0GN | (DECI << 3) | 0x80;
			int res = SendCmd(m_cmd, d0, d1);
			// A negative reply counts as failure; any other value counts as success.
			if(res < 0)
			{
				return false; 
			}
			return true;
		}

		public override	double	Val()
		{
			if(cb == null)
			{
				return 0.0;
			}
			bool initResult = false;
			// m_Initialized is set even when InitializeADC reports failure, so a failure is logged
			// once and not retried until AD0GN or DECI changes.
			if(!m_Initialized) 
			{
				initResult = InitializeADC(m_AD0GN, m_DECI);
				if(!initResult)
				{
					HWEnv.WriteLine("CygnalADC24 init Failure");
				}
				if(m_InitStamp != null)
				{
					m_InitStamp.Wait();
				}

				m_Initialized = true;
			}

			int d	= ReadADC24();			     
			if(d < 0)
			{
				HWEnv.WriteLine("CygnalADC24 read Failure");
				return 0.0;
			}
			// The 24-bit two's-complement value is widened to a signed int before scaling.
			double dd	= ExtendSign(d);
			VD2	xy = new VD2(1.0, 0.0);
			
			try
			{
				// A failed lookup or cast for the current gain is logged, and the uncorrected
				// value is returned.
				xy = (VD2)m_pars[m_AD0GN];
			}
			catch(Exception e)
			{
				LogWin.TraceError(e);
				return dd;
			}
			// Example: dd=1000 with correction (0.5, 2) gives 502.
			return dd * xy.X + xy.Y;
		}

		/// <summary>
		/// DCPY with N_ADCN and N_ADCL must return a non-negative value with bit 0x10 set. Three
		/// RDAT bytes are then ORed low to high; bytes 3 and 4 are read after them, but only the
		/// reply for byte 4 is checked for failure. The result is −1 on any failure, and a good
		/// result is never negative.
		/// </summary>
		public virtual int ReadADC24()
		{
			bool bStatusOK = true;

			int data = SendCmd(CBUS_CMD.DCPY, N_ADCN, N_ADCL);
						
			if(data < 0 || !(((data) & 0x10) != 0))
			{
				bStatusOK = false;
			}
			
			int	v = 0;

			for (int i = 0; (bStatusOK) && i < 3; i++)
			{
				data = SendCmd(CBUS_CMD.RDAT, i, 0);
				if(data < 0)
				{
					bStatusOK = false;
				}
				v |= (data << (i * 8));
			}
			
			int	d = SendCmd(CBUS_CMD.RDAT, 3, 0);

			// read ADC0L
			d = SendCmd(CBUS_CMD.RDAT, 4, 0);
			if(d < 0)
			{
				bStatusOK = false;
			}

			if(bStatusOK)
				return v;
				
			return -1;
		}

		/// <summary>
		/// Example: 0xFFFFFE gives (0xFFFFFE ^ 0xFFFFFF)+1 = 2, so −2; 0x7FFFFF stays 8388607.
		/// </summary>
		public virtual	int	ExtendSign(int  w)
		{
			int d;
			if((w & 0x800000) == 0 )
			{
				d = w;}
			else
			{
				d = (w ^ 0xffffff)+1;									
				d = - d;
			}

			return d;
		}
	} // class

	/// <summary>
	/// Configures through WPRM14 instead of ADCN and reads the three bytes with ADCD, masking each
	/// byte to 8 bits.
	/// </summary>
	public class CygnalADC24B	:	CygnalADC24
	{	
		public CygnalADC24B(string id, CBUSStation cb, Hashtable pars, int chan,
		    double kw, double vref, double ki):
		    base(id, cb, pars, chan, kw, vref, ki)
		{
			m_cmd = CBUS_CMD.WPRM14;
		}
	
		public override	int ReadADC24()
		{
			bool bStatusOK = true;
						
			int	v = 0;
		
			for (int i = 0; (bStatusOK) && i < 3; i++)
			{
				int T = SendCmd(CBUS_CMD.ADCD, i, 0);
				if(T < 0)
				{
					bStatusOK = false;
				}
				v |= ((T & 0xFF) << (8 * i));
			}

			if(bStatusOK)
				return v;
				
			return -1;
		}
	} // class

	public class CygnalADC24B_07	:	CygnalADC24
	{	
		public CygnalADC24B_07(string id, CBUSStation cb, Hashtable pars, int chan,
		    double kw, double vref, double ki):
		    base(id, cb, pars, chan, kw, vref, ki)
		{
			m_cmd	= CBUS_CMD.WPRM14;
		}
		
		/// <summary>
		/// Sends nothing and leaves m_InitStamp null, so the first Val logs an init failure, skips
		/// the wait and goes straight to reading via SNSD.
		/// </summary>
		public override	bool InitializeADC(int _AD0GN, int _DECI)
		{
		    return false;
		}
	
		public override	int ReadADC24()
		{
			bool bStatusOK = true;
						
			int	v = 0;
		
			for (int i = 0; (bStatusOK) && i < 3; i++)
			{
				int T = SendCmd(CBUS_CMD.SNSD, i, 0);
				if(T < 0)
				{
					bStatusOK = false;
				}
				v |= ((T & 0xFF) << (8 * i));
			}

			if(bStatusOK)
				return v;
				
			return -1;
		}
	} // class
}
