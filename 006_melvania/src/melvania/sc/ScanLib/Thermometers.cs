/*
 * Models temperature sensors reached through a CBUSStation and turns their raw replies into
 * degrees, with Unknown as the failure value. ThermoSensor holds the shared state: a sensor stays
 * dummy until enabled, Start triggers Measure and marks it active, and Result clears active again.
 * DallasThermoSensor builds measurement, scratchpad and trim access, serial numbers and settings
 * on three abstract bus primitives. DualSensor, MultySensor and SingleSensor route those
 * primitives to different station commands. Replies count as failed when their high byte is
 * nonzero, and most reads retry up to eight times.
 */
using System;


using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.sc.HWCore;
using melvania.lib;

namespace melvania.sc.ScanLib
{
	/// <summary>
	/// (Temporary) Class for one-wire Dallas Semiconductor temperature sensors.
	/// </summary>
	public abstract class ThermoSensor : ThermoSensorInterface
	{
		/// <summary>
		/// Returned by Result on emulation, exhausted retries or exceptions; Value starts at the
		/// same number, so dummy sensors report it too.
		/// </summary>
		public const double Unknown = -300.0;
		public CBUSStation Station;
		public TSensor TSensorRole = TSensor.NullRole;
		public int family;
		public int number; // Номер на шине
		public double Value = -300.0;
		/// <summary>
		/// While true, Start skips Measure and Result returns Value without touching the bus.
		/// </summary>
		public bool dummy = true;
		protected bool active = false;

		public ThermoSensor(CBUSStation a, int n)
		{
			Station = a;
			number = n;
		}

		public bool Enabled
		{
			get { return !dummy; }
		}

		public bool IsEnabled
		{
			get { return !dummy; }
		}

		public virtual void Enable()
		{
			dummy = false;
		}

		public bool Active {
			get { return active;}
		}

		/// <summary>
		/// Произвести измерение
		/// </summary>
		public bool Start()
		{
			// If Measure throws, the error is logged and active keeps its previous value, so the
			// return reflects whatever state the sensor was already in.
			try
			{
				if(! dummy)
				{
					Measure();
				}

				active = true;
			}
			catch(Exception ex)
			{
				LogWin.TraceError(ex);
			}

			return active;
		}

		public abstract ulong SerialNumber();
		public abstract void Measure();
		public abstract string Description();
		public abstract double Result();
		public virtual void EmulateMeasure()
		{
		}

		public string NumberDesc() {
			return "[" + number.ToString() + "]";
		}

		public abstract int Delay { get; }
	}

	public class UnknownSensor : ThermoSensor
	{
		public UnknownSensor(CBUSStation a, int n) : base(a, n) {}

		/// <summary>
		/// Overridden to do nothing, so this sensor stays dummy and its Result always returns
		/// Value.
		/// </summary>
		public override void Enable()
		{
			// dummy
		}

		public override string Description()
		{
			return "Dummy "+Station.ToString()+" UNKNOWN"+NumberDesc();
		}

		public override double Result()
		{
			return Value;
		}

		public override void Measure()
		{
			// dummy
		}

		public override ulong SerialNumber()
		{
			return 0;
		}

		public override int Delay
		{
			get { return 0; }
		}
	}

	// Семейство DS1820 - температурные микросхемы от Dallas Semiconductor.
	// Любая вообще обращение к устройству начинается с инициализации, требует
	// посылки ROM-команды "Skip ROM" или "Match ROM", и посылки функциональной
	// команды.
	public abstract class DallasThermoSensor : ThermoSensor
	{
		public const int FamS = 0x10; // Микросхема бывает в двух семействах - DS18S20 и DS18B20
		public const int FamB = 0x28; // B

		/// <summary>
		/// Set by Measure from DS_prepare; while it is false, each Measure call tries writing the
		/// primary settings again.
		/// </summary>
		public bool DS_prepared;

		public abstract int DS_CMD(DallasCMD cmd);
		public abstract int DS_OWRST();
		public abstract int DS_WBYTE(int b);

		/// <summary>
		/// Zero switches the sensor to the station's TMPD path: Measure and Request do nothing, and
		/// Result reads through Result0.
		/// </summary>
		protected int m_delay = 600;

		public int SetDelay
		{
			set {
				m_delay = value;
			}
		}

		public override int Delay
		{
			get {
				return m_delay;
			}
		}

		public const int PrimarySettingsSize = 3;
		public const int ExtendedSettingsSize = 2;
		public const int SerialNumberSize = 8;
		/// <summary>
		/// Layout shared by DS_ReadSettings and DS_WriteSettings: 3 primary bytes, then 2 trim
		/// bytes, then the 8-byte serial number, 13 in all.
		/// </summary>
		public const int SettingsSize = 13;

		public DallasThermoSensor(CBUSStation a, int n, int fam) : base(a, n)
		{
			family = fam;
		}

		public DallasThermoSensor(CBUSStation a, int n) : this(a, n, DallasThermoSensor.FamB)
		{
		}

		public override ulong SerialNumber()
		{
			// Bytes are packed first byte highest: {0x28, 0x01, 0, ...} gives 0x2801000000000000.
			// A zeroed read therefore gives 0.
			int[] res = DS_ReadSerialNumber();
			ulong v = 0;

			for(int i = 0; i < DallasThermoSensor.SerialNumberSize; i++)
			{
				uint n = (uint)res[i];
				v = (v<<8) | n;
			}

			return v;
		}

		public static bool FamilyOK(int fam)
		{
			return (fam == DallasThermoSensor.FamS || fam == DallasThermoSensor.FamB);
		}

		#region nvm by request

		/// <summary>
		/// s must hold at least SettingsSize entries in the DS_ReadSettings layout, so a read, edit
		/// and write round trip keeps the serial bytes matching.
		/// </summary>
		public void DS_WriteSettings(int[] s, bool WEE)
		{
			int[] ext = new int[ExtendedSettingsSize];
			int[] prim = new int[PrimarySettingsSize];
			int[] id = new int[SerialNumberSize];

			for(int i  = 0; i < PrimarySettingsSize; i++)
			{
				prim[i] = s[i];
			}

			for(int i  = 0; i < ExtendedSettingsSize; i++)
			{
				ext[i] = s[i + PrimarySettingsSize];
			}

			for(int i  = 0; i < SerialNumberSize; i++)
			{
				id[i] = s[i + PrimarySettingsSize + ExtendedSettingsSize];
			}

			// The serial number inside s is compared with the chip before anything is written, so
			// settings taken from another chip are rejected with no bus writes.
			int[] real = DS_ReadSerialNumber();

			// Проверить идентификационный номер на совпадение, если нет - прекратить запись.
			for(int i = 0; i < SerialNumberSize; i++)
			{
				if(id[i] != real[i])
				{
					throw new ApplicationException(string.Format("Wrong 64-bit chip serial number - can not write"));
				}
			}

			// Trim bytes go first and throw once their retries run out; a primary-write failure
			// comes back as false and is turned into an exception here.
			DS_WriteExtendedSettings(ext, WEE);
			if(! DS_WritePrimarySettings(prim, WEE))
			{
				throw new ApplicationException(string.Format("Primary settings write failed"));
			}
		}

		public int[] DS_ReadSettings()
		{
			int[] s = new int[SettingsSize];
			DS_REE(); // softpor

			// DS_ReadPrimarySettings rethrows once its retries are used up, so a failing bus
			// aborts the whole read.
			int[] prim = DS_ReadPrimarySettings();
			int[] ext = DS_ReadExtendedSettings();

			for(int i  = 0; i < PrimarySettingsSize; i++)
			{
				s[i] = prim[i];
			}

			for(int i  = 0; i < ExtendedSettingsSize; i++)
			{
				s[i + PrimarySettingsSize] = ext[i];
			}

			int[] id = DS_ReadSerialNumber();

			for(int i = 0; i < SerialNumberSize; i++)
			{
				s[i + PrimarySettingsSize + ExtendedSettingsSize] = id[i];
			}

			return s;
		}

		public virtual int[] DS_ReadSerialNumber()
		{
			int[] res = new int[DallasThermoSensor.SerialNumberSize];
			// Eight attempts, with SerialNumberSize reused as the count. Each attempt sends a
			// reset and ReadROM, then reads eight bytes, and a bad reply restarts it.
			int tries = DallasThermoSensor.SerialNumberSize;

			bool ok = true;
			int t, es;
			try
			{
				for(t = 0; t < tries; t++)
				{
					ok = true;
					// Сброс, выбор одного устройства и команда чтения ROM
					es = DS_OWRST();

					if(BadRes(es))
					continue;

					es = DS_WBYTE((int)DallasCMD.ReadROM);

					if(BadRes(es))
					continue;

					for(int i = 0; i < DallasThermoSensor.SerialNumberSize; i++)
					{
						es = DS_RBYTE();

						// A bad byte marks the attempt failed; if this happens on the last
						// attempt, ok stays false and the result is zeroed below.
						if(BadRes(es)) {
							ok = false;
							break;
						}

						res[i] = es;
					}

					if(ok)
					break;
				}
			}
			catch
			{
				ok = false;
			}

			// Exceptions from the bus also land here with ok false, so the caller gets eight zeros
			// instead of an exception.
			if(! ok)
			{
				for(int i = 0; i < DallasThermoSensor.SerialNumberSize; i++)
				{
					res[i] = 0;
				}
			}

			return res;
		}

		public void DS_REE()
		{
			DS_CMD(DallasCMD.SoftPOR);
		}

		private bool DS_prepare()
		{
			// Writes the three primary bytes to the scratchpad only, since WEE is false.
			return DS_WritePrimarySettings(new int[]{100,236/*6*16 + 12 - для 12-битного ацп*/,127}, false);
		}

		public bool DS_WritePrimarySettings(int[] w, bool WEE)
		{
			// Eight retries after the first attempt, so up to nine tries in all. Only exceptions
			// trigger a retry, because DS_WBYTE replies are not checked here, and running out
			// returns false instead of throwing.
			int tries = 8;
			bool ok = false;

			while(true)
			{
				try
				{
					DS_CMD(DallasCMD.WriteScratchPad);

					// Each value is cut to its low byte, so 0x1F4 is sent as 0xF4.
					DS_WBYTE(w[0] & 0xff);
					DS_WBYTE(w[1] & 0xff);
					DS_WBYTE(w[2] & 0xff);

					if(WEE)
					{
						DS_CMD(DallasCMD.CopyScratchPad);
					}

					ok = true;
					break;
				}
				catch
				{
					if(tries-- > 0)
						continue;
				}
				break;
			}
			return ok;
		}

		public int[] DS_ReadPrimarySettings()
		{
			int[] r = new int[9];
			int tries = 8;

			while(true)
			{
				try
				{
					DS_CMD(DallasCMD.ReadScratchPad);

					// All nine scratchpad bytes are read, but only bytes 2 to 4 are returned, the
					// same three that DS_WritePrimarySettings writes.
					for(int i = 0; i < 9; i++)
					{
						r[i] = DS_RBYTE();
					}
					break;
				}
				catch
				{
					// Up to nine attempts; after the last one the exception reaches the caller.
					if(tries-- <= 0)
					{
						for(int i = 0; i < 9; i++)
						{
							r[i] = 0;
						}
						throw;
					}
				}
			}

			return new int[]{ r[2], r[3], r[4] };
		}

		public void DS_WriteExtendedSettings(int[] w, bool WEE)
		{
			int tries = 8;

			while(true)
			{
				try
				{
					// The sequence starts from a soft reset, and the byte read after ReadTrim2 is
					// discarded.
					DS_CMD(DallasCMD.SoftPOR);

					DS_CMD(DallasCMD.ReadTrim2);
					DS_RBYTE();
					DS_CMD(DallasCMD.WriteTrim1);

					DS_WBYTE(w[0] & 0xff);

					DS_CMD(DallasCMD.WriteTrim2);

					DS_WBYTE(w[1] & 0xff);

					if(WEE)
					{
						// With WEE set, CopyTrim follows, then a second soft reset.
						DS_CMD(DallasCMD.CopyTrim);
						DS_CMD(DallasCMD.SoftPOR);
					}
					break;
				}
				catch
				{
					if(tries-- <= 0)
						throw;
				}
			}
		}

		private bool BadRes(int _res)
		{
			// Replies carry an error code in bits 8 to 15 and data in bits 0 to 7: 0x0028 is good
			// data 0x28, while 0x0128 is a failure.
			return (_res & 0xff00) == 0 ? false : true;
		}

		public int[] DS_ReadExtendedSettings()
		{
			int[] r = new int[ExtendedSettingsSize];
			int es = 0;
			int tries = 8;
			try
			{
				// A bad reply at any of the four steps restarts the attempt from ReadTrim1.
				for(int t = 0; t < tries; t++)
				{
					es = DS_CMD(DallasCMD.ReadTrim1);

					if(BadRes(es))
					continue;

					es = DS_RBYTE();

					if(BadRes(es))
					continue;

					r[0] = es & 0xff;

					es = DS_CMD(DallasCMD.ReadTrim2);

					if(BadRes(es))
					continue;

					es = DS_RBYTE();

					if(BadRes(es))
					continue;

					r[1] = es & 0xff;

					break;
				}
			}
			catch
			{
				for(int i = 0; i < ExtendedSettingsSize; i++)
				{
					r[i] = 0;
				}
				throw;
			}

			return r;
		}

		public static int[] ConvTRIM2CL(int[] trim)
		{
			// Packs two trim bytes into two fields. The first field is the bit-reversed first byte
			// plus the low 3 bits of the second byte as bits 8 to 10; the second field is the
			// upper 5 bits of the second byte. For a second byte 0x2B, bits 011 (3) go to bits 8
			// to 10 and 00101 (5) becomes the second field.
			return new int[]{Hwutil.ReverseBits(trim[0], 8) | ((trim[1] & 0x07) << 8),
								((trim[1] >> 3) & 0x1f)};
		}

		public static int[] ConvCL2TRIM(int[] w)
		{
			// Mirrors ConvTRIM2CL's layout: bits 8 to 10 of w[0] return to the low 3 bits of the
			// second trim byte and w[1]'s low 5 bits to its upper 5. With 3 and 5 this rebuilds
			// 0x2B.
			return new int[]{Hwutil.ReverseBits(w[0], 8), ((w[0] >> 8) & 7) | ((w[1] & 0x1f) << 3)};
		}

		#endregion

		/// <summary>
		/// Проверить, есть ли устройство, подготовить устройство для работы после сброса. Запустить измерение температуры.
		/// </summary>
		public override void Measure()
		{
			// A zero delay means temperatures come from Result0, so no conversion is started here.
			if(m_delay == 0)
			{
				return;
			}

			if(! DS_prepared)
			{
				try
				{
					// A false return or an exception marks the sensor dummy, after which Start no
					// longer calls Measure; an exception also skips the conversion.
					DS_prepared = DS_prepare();
					dummy = ! DS_prepared;
				}
				catch(Exception ex)
				{
					LogWin.TraceError(ex);
					dummy = true;
					return;
				}
			}

			 DS_CMD(DallasCMD.ConvertT);
		}

		/// <summary>
		/// Запрос значения с шины.
		/// </summary>
		/// <returns></returns>
		public int Request()
		{
			if(m_delay == 0)
			{
				return 0;
			}

			// The raw ReadScratchPad reply is returned so Result can check its error byte before
			// reading data bytes.
			return DS_CMD(DallasCMD.ReadScratchPad);
		}

		public string BaseDesc()
		{
			return (dummy ? "Dummy ":"") + Station.ToString() + " DS18" + (family == DallasThermoSensor.FamS?"S":"B") + "20";
		}

		public int DS_RBYTE()
		{
			// Two steps: RVAL, whose error reply is passed back unchanged, then RDAT, which
			// supplies the byte.
			int res = Station.SendCmd("Thermo", CBUS_CMD.RVAL, 0, 8, 1);

			if((res & 0xff00) != 0)
			{
				return res;
			}

			res = Station.SendCmd("Thermo",  CBUS_CMD.RDAT, 0, 0, 1);
			return res;
		}

		/// <summary>
		/// Прочитать измеренное значение температуры.
		/// </summary>
		public override double Result()
		{
			if(HWDebugging.EmulationMode)
				return Unknown;

			active = false;

			if(m_delay == 0)
			{
				return Result0();
			}

			if(dummy)
			{
				return Value;
			}

			ushort v = 0;

			int tries, es;

			try {
				// If all 8 tries fail without an exception, Unknown is returned.
				for(tries = 0; tries < 8; tries++)
				{
					// Запрос старшего и младшего регистров температуры
					es = Request();

					if(BadRes(es))
					continue;

					es = DS_RBYTE();

					if(BadRes(es))
					continue;

					// The first data byte is the low half and the second the high half: 0x91 then
					// 0x01 gives 0x0191.
					v = (ushort)es;

					es = DS_RBYTE();

					if(BadRes(es))
					continue;

					v |= (ushort) (es << 8);

					break;
				}

				if(tries >= 8)
				{
					return Unknown;
				}
			}
			catch
			{
				return Unknown;
			}

			// Negative words become their magnitude: 0xFF5E turns into 0x00A2 (162). For FamB that
			// gives 162 / 16 = 10.125, returned as -10.125.
			bool minus = !(((v) & 0x8000) == 0);
			if(minus)
			{
				v = (ushort)(~v+1); // Дополнение до двух
			}

			// Температура измеряется в половинках градуса (DS18S20) либо в шестнадцатых долях градуса (DS18B20)
			double res = (double)v / (double)((family == DallasThermoSensor.FamS)?2:16);
			// Positive example: 0x0191 is 401, which gives 25.0625 for FamB and 200.5 for FamS.
			if(! minus)
				return (res);
			return (-res);
		}

		public double Result0()
		{
			active = false;
			ushort v = 0;

			int tries, es;

			try {
				for(tries = 0; tries < 8; tries++)
				{
					// Offset 0 gives the low byte and offset 1 the high byte of the station's
					// temperature word, which Temperature reads in 1/128 degree steps.
					es = Station.SendCmd("Thermo",  CBUS_CMD.TMPD, 0, 0, 1);

					if(BadRes(es))
					continue;

					v = (ushort)es;

					// readbyte
					es = Station.SendCmd("Thermo",  CBUS_CMD.TMPD, 1, 0, 1);

					if(BadRes(es))
					continue;

					v |= (ushort)(es << 8);

					break;
				}

				if(tries >= 8)
				{
					return Unknown;
				}
			}
			catch(Exception ex)
			{
				LogWin.TraceError(ex);
				return Unknown;
			}


			double temp = Temperature(v);
			return temp;
		}

		#region calculation

		public static double Temperature(int d)
		{
			int q = d & 0xffff;
			int t;
			// Example: 0x0C80 (3200) gives 25.0; 0xFF80 has bit 15 set, and 0xFF80 ^ 0xFFFF + 1 =
			// 128, so the result is -1.0.
			if((q & 0x8000) == 0)
			{
				t = q;
			}
			else
			{
				t = (q^65535)+1;
				t = -t;
			}

			double cel = (double)t / 128.0;
			return cel;
		}
		#endregion
	}

	public class DualSensor : DallasThermoSensor
	{
		/// <summary>
		/// Reset and command pass the sensor's number, selecting one sensor; byte writes do not.
		/// </summary>
		public DualSensor(CBUSStation a, int n, int fam) : base(a, n, fam) {}

		public override string Description()
		{
			return BaseDesc() + NumberDesc();
		}

		public override int DS_OWRST()
		{
			return Station.SendCmd("Thermo",  CBUS_CMD.DSRST, number, 0);
		}

		public override int DS_CMD(DallasCMD cmd)
		{
			return Station.SendCmd("Thermo", CBUS_CMD.DSCMD, number, (int)cmd, 2);
		}

		public override int DS_WBYTE(int b)
		{
			return Station.SendCmd("Thermo",  CBUS_CMD.DSWBT, b, 8, 1);
		}
	}

	// Адрес и семейство в EEPROM.
	public class MultySensor : DallasThermoSensor
	{
		public MultySensor(CBUSStation a, int n, int fam) : base(a, n, fam) {}

		public override string Description()
		{
			return BaseDesc() + NumberDesc();
		}

		public static int EEAdr(int n)
		{
			// Each sensor owns an 8-byte EEPROM record: sensor 2 occupies addresses 16 to 23, and
			// the first byte is read as its family.
			return n * SerialNumberSize;
		}

		public static MultySensor Probe(CBUSStation a, int n)
		{
			int fam = Family(a, n);
			MultySensor res = new MultySensor(a, n, fam);
			// An unrecognized family leaves the sensor dummy, so Start skips Measure and Result
			// returns Value.
			if(DallasThermoSensor.FamilyOK(fam))
			{
				res.dummy = false;
			}
			return res;
		}

		public static int Family(CBUSStation a, int n)
		{
			return a.GetEEPROM(EEAdr(n));
		}

		/// <summary>
		/// The serial number comes from the station's EEPROM record, not from the bus, so
		/// DS_WriteSettings compares against this stored copy.
		/// </summary>
		public override int[] DS_ReadSerialNumber()
		{
			int[] res = new int[DallasThermoSensor.SerialNumberSize];
			for(int i = 0; i < DallasThermoSensor.SerialNumberSize; i++)
			{
				res[i] = Station.GetEEPROM(EEAdr(number)+i);
			}

			return res;
		}

		public override int DS_OWRST()
		{
			return Station.SendCmd("Thermo",  CBUS_CMD.ACT0, 0, 0);
		}

		public override int DS_CMD(DallasCMD cmd)
		{
			// Commands carry the sensor's EEPROM record address instead of its bus number.
			return Station.SendCmd("Thermo", CBUS_CMD.WPRM0, EEAdr(number), (int)cmd);
		}

		public override int DS_WBYTE(int b)
		{
			return Station.SendCmd("Thermo",  CBUS_CMD.ACT1, b, 8, 1);
		}
	}

	/// <summary>
	/// Датчик, подключенный к встроенному вычислителю
	/// </summary>
	public class SingleSensor : DallasThermoSensor
	{
		/// <summary>
		/// Uses bus number 0 and, through the two-argument base constructor, the FamB family.
		/// </summary>
		public SingleSensor(CBUSStation a) : base(a, 0) {}

		public override string Description()
		{
			return BaseDesc();
		}

		public override int DS_OWRST()
		{
			return Station.SendCmd("Thermo",  CBUS_CMD.DSRST, 0, 0); // 0 - only thermometer on the line - not target
		}

		public override int DS_CMD(DallasCMD cmd)
		{
			return Station.SendCmd("Thermo",  CBUS_CMD.DSCMD, 0, (int)cmd);
		}

		public override int DS_WBYTE(int b)
		{
			return Station.SendCmd("Thermo",  CBUS_CMD.DSWBT, b, 8, 1);
		}
	}

	/// <summary>
	/// Reads temperature through the station's ADC commands; Measure does nothing, Delay is 0, and
	/// SerialNumber is 0.
	/// </summary>
	public class CygnalSensor : ThermoSensor
	{
		public const double VREF = 2.44; // Напряжение, подаваемое по линии ADCRef
		public CygnalSensor(CBUSStation a) : base(a, 0) {}

		public override string Description()
		{
			return (dummy ? "Dummy ":"") + Station.ToString() + " Cygnal";
		}

		public override double Result()
		{
			if(HWDebugging.EmulationMode)
				return Unknown;

			active = false;
			if(dummy)
			{
				return Value;
			}

			try
			{
				return GetTemp();
			}
			catch(Exception ex)
			{
				LogWin.TraceError(ex);
				return Unknown;
			}
		}

		public override ulong SerialNumber()
		{
			return 0;
		}

		public override void Measure()
		{
			//empty
		}

		public override int Delay
		{
			get {
				return 0;
			}
		}

		public int SendCmd(CBUS_CMD c, int arg)
		{
			return Station.SendCmd("Cygnal Thermo", c, arg, 0);
		}

		public double GetTemp()
		{
			// Eight attempts; a bad reply at any step restarts the sequence, and Unknown follows
			// when all of them fail.
			for(int i = 0; i < 8; i++)
			{
				int adc = 0;

				adc = SendCmd(CBUS_CMD.ADCN, 16); // Подключить

				if((adc & 0xff00) != 0)
					continue;

				adc = SendCmd(CBUS_CMD.ADCS, 0); // sOffset

				if((adc & 0xff00) != 0)
					continue;

				adc = SendCmd(CBUS_CMD.ADCR, 0); // resultRead

				if((adc & 0xff00) != 0)
					continue;

				int adchi = SendCmd(CBUS_CMD.RDAT, 0);

				if((adchi & 0xff00) != 0)
					continue;

				int adclo = SendCmd(CBUS_CMD.RDAT, 1);

				if((adclo & 0xff00) != 0)
					continue;

				// The byte from RDAT 0 becomes the low half and the byte from RDAT 1 the high
				// half.
				int adcres = ( (adchi & 0xff) | ((adclo & 0xff) << 8) );

				// Integer division by 64 drops the low 6 bits first. Example: 0x8000 (32768) gives
				// 512 and V = 1.22, then (1.22 - 0.776) / 0.00286 ≈ 155.2.
				double V = (double)(0.0023828125 * (adcres / 64));
				return (V - 0.776) / 0.00286;
			}

			return Unknown;
		}

	}
}
