/*
 * Builds, sends and reads framed commands for one axis of a TML controller over an ITmlTransport.
 * Each command goes into the shared buffer b as a length byte, two axis-address bytes, operands
 * and a sum checksum. SendCmd writes the frame, waits for 0x4F and resynchronizes between tries
 * with 0xFF/0x0D exchanges. Reads send a request through CmdAsync and parse the reply into rb with
 * ReadCmd while holding the object's lock. Block cancels DoCmd and GetValue, and emulation makes
 * Open, SendCmd, Sync and GetValue skip the transport.
 */
using System;
using melvania.lib.HWEnv;
using melvania.lib.Gen;
using System.Threading;
using System.Text;

namespace melvania.sc.Deflection
{
	/// <summary>
	/// TML device controller commands support
	/// </summary>
	public class TmlSupport
	{
		/// <summary>
		/// Коэфициент для сопряжения скорости с ее разрядностью из паттерна, 
		/// который зависит от набора и типа мотора
		/// </summary>
		public double VelocityFactor
		{
			get { return m_VelocityFactor; }
			set { m_VelocityFactor = value; }
		}

		/// <summary>
		/// TML device controller connection adapter
		/// </summary>
		public ITmlTransport ts;

		/// <summary>
		/// Serial port number of the TML device controller
		/// </summary>
		public int TmlPort;

		/// <summary>
		/// Axis within the TML device controller. 
		/// </summary>
		public int TmlAxis;

		/// <summary>
		/// Aerotech encoder hoisting factor
		/// </summary>
		protected double m_VelocityFactor = 1;

		/// <summary>
		/// Command buffer
		/// </summary>
		protected byte[] b = new byte[10];
		/// <summary>
		/// Responce buffer
		/// </summary>
		public byte[] rb = new byte[14];

		/// <summary>
		/// Host axis number
		/// </summary>
		public int TmlHostAxis { get { return TmlAxis; } }

		/// <summary>
		/// Emulation mode flag
		/// </summary>
		protected bool em;
		public bool EmulationMode
		{
			// True if either this instance's flag or the global HWDebugging flag is set, so
			// setting false cannot override the global one.
			get {  return em || HWDebugging.EmulationMode; }
			set { em = value; }
		}

		protected bool blocked;

		public void Unblock() { blocked = false; }

		public void Block() { blocked = true; }

		public bool Blocked { get { return blocked; } }

		/// <summary>
		/// Only DoCmd and GetValue call this, inside the lock; the CmdAsync path never does.
		/// </summary>
		public void CheckBlocked()
		{
			if (!blocked) { return;  }
			Env.WriteLine("[{0}]: blocked, operation cancelled", ts.Id);
			throw new MotorCancelException(ts.Id);
		}


		public TmlSupport()
		{
		}

		public void Open()
		{
			if (EmulationMode)  { return; }
			ts.Open();
			// A failed Sync is only logged, and Open does not throw for it.
			if (!Sync()) { Env.WriteLine("TML controller communication failure :" + TmlAxis); }
		}


		private bool fDetailedLog;

		public bool DetailedLog
		{
			get { return fDetailedLog; }
			set 
			{ 
				fDetailedLog = value; 
				if (ts != null) ts.DetailedLog = fDetailedLog;
			}
		}

		/// <summary>
		/// Skips non-hex characters and writes one byte per pair of digits, with the first digit as
		/// the high nibble: "4F 0d" writes 0x4F then 0x0D, and an unpaired last digit is never
		/// written.
		/// </summary>
		public void WriteHex(string s)
		{
			int n = 0; int v = 0;
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				if (c >= '0' && c <= '9') v += (c - '0');
				else if (c >= 'a' && c <= 'f') v += (c - 'a' + 10);
				else if (c >= 'A' && c <= 'F') v += (c - 'A' + 10);
				else continue;
				n++;
				if (n == 1) v <<= 4;
				else if (n == 2) { ts.Write((byte)v); v = 0; n = 0; }
			}
		}

		public void ReadAll()
		{
			while (ts.Read()) Env.WriteLine("{0:X2} ", ts.Data);
			Env.WriteLine("--");
		}

		/// <summary>
		/// The axis's high nibble forms HiAxis and its low nibble the upper half of LoAxis, so axis
		/// 0x25 gives 0x02 and 0x50. GetValue adds 1 into the free low half.
		/// </summary>
		public static byte HiAxis(int a) { return (byte)((a >> 4) & 0xF); }

		public static byte LoAxis(int a) { return (byte)((a & 0xF) << 4); }

		/// <summary>
		/// n is the operand count (2, 4 or 6), already stored from b[3] onwards. b[0] = n + 2
		/// counts the address bytes and operands, and the checksum goes at b[n + 3]; for n = 6 that
		/// is b[9], the last slot of the buffer.
		/// </summary>
		protected void MakeCmd(int n)
		{
			if (n < 2 || n > 6 || (n & 1) != 0)
				throw new ArgumentException("Invalid Tml command bytes number", "n");
			b[0] = (byte)(n + 2);
			b[1] = HiAxis(TmlAxis);
			b[2] = LoAxis(TmlAxis);
			b[n + 3] = (CheckSumm(b));
		}

		/// <summary>
		/// Sums a[0] through a[a[0]] modulo 256, which excludes the checksum slot: 04 00 10 01 08
		/// gives 0x1D. ReadCmd applies it to received frames too.
		/// </summary>
		protected static byte CheckSumm(byte[] a)
		{
			if (a.Length < 1)
				throw new ArgumentException("Invalid Tml command buffer", "a");
			int n = a[0] + 1; int s = 0;
			for (int i = 0; i < n; i++) s += a[i];
			return (byte)(s & 0xFF);
		}

		protected int CmdLength()
		{
			return b[0] + 2;
		}


		/// <summary>
		/// Send TML command 1 byte operand
		/// </summary>
		/// <param name="nm">Mnemonic</param>
		/// <param name="op1"></param>
		/// <param name="op2"></param>
		public void Cmd(string nm, byte op1, byte op2)
		{
			// The lock guards b. The CmdAsync variants fill b without locking and are called from
			// GetValue and EmergencyStop while those hold the lock.
			lock (this)
			{
				b[3] = op1;
				b[4] = op2;
				MakeCmd(2);
				DoCmd(nm);
			}

		}

		public void CmdAsync(string nm, byte op1, byte op2)
		{
			b[3] = op1;
			b[4] = op2;
			MakeCmd(2);
			DoCmdAsync(nm);

		}

		/// <summary>
		/// Send TML command with 2 bytes operand
		/// </summary>
		/// <param name="nm">Mnemonic</param>
		/// <param name="op1"></param>
		/// <param name="op2"></param>
		/// <param name="op3"></param>
		/// <param name="op4"></param>
		public void Cmd(string nm, byte op1, byte op2, byte op3, byte op4)
		{
			lock (this)
			{
				b[3] = op1;
				b[4] = op2;
				b[5] = op3;
				b[6] = op4;
				MakeCmd(4);
				DoCmd(nm);
			}
		}

		/// <summary>
		/// Send TML command with 4 bytes operand
		/// </summary>
		/// <param name="nm"></param>
		/// <param name="op1"></param>
		/// <param name="op2"></param>
		/// <param name="op3"></param>
		/// <param name="op4"></param>
		/// <param name="op5"></param>
		/// <param name="op6"></param>
		public void Cmd(string nm, byte op1, byte op2, byte op3, byte op4, byte op5, byte op6)
		{
			lock (this)
			{
				b[3] = op1;
				b[4] = op2;
				b[5] = op3;
				b[6] = op4;
				b[7] = op5;
				b[8] = op6;
				MakeCmd(6);
				DoCmd(nm);
			}
		}

		public void CmdAsync(string nm, byte op1, byte op2, byte op3, byte op4, byte op5, byte op6)
		{
			b[3] = op1;
			b[4] = op2;
			b[5] = op3;
			b[6] = op4;
			b[7] = op5;
			b[8] = op6;
			MakeCmd(6);
			DoCmdAsync(nm);
		}


		public void CmdFixed(string nm, byte op1, byte op2, double a)
		{
			// Encodes a as 16.16 fixed point, with i the floor and j the fraction times 65536,
			// sending the fraction word first and each word high byte first. 2.5 gives operands 80
			// 00 00 02; -1.25 gives i = -2 and j = 0xC000.
			int i = (int)Math.Floor(a);
			int j = (int)((a - i) * 65536);
			nm = string.Format("{0} = {1}", nm, a);
			Cmd(nm, op1, op2, B1(j), B0(j), B1(i), B0(i));

		}

		public void CmdInt(string nm, byte op1, byte op2, int a)
		{
			nm = string.Format("{0} = {1}", nm, a);
			// Only the low 16 bits of a are sent, high byte first.
			Cmd(nm, op1, op2, B1(a), B0(a));
		}

		public void CmdLong(string nm, byte op1, byte op2, int a)
		{
			nm = string.Format("{0} = {1}", nm, a);
			// Sends the low word first, then the high word, each high byte first: 0x12345678 goes
			// out as 56 78 12 34.
			Cmd(nm, op1, op2, B1(a), B0(a), B3(a), B2(a));
		}

		/// <summary>
		/// HiAddr adds only bit 8 of the address to the opcode and LoAddr keeps bits 0-7, so SetInt
		/// on PCR at 771 (0x303) sends 0x21 0x03.
		/// </summary>
		public static byte HiAddr(int op, int p) { return (byte)(op | ((p >> 8) & 0x1)); }

		public static byte LoAddr(int p) { return (byte)(p & 0xFF); }

		public void SetInt(string nm, int p, int v)
		{
			CmdInt(nm, HiAddr(0x20, p), LoAddr(p), v);
		}

		public void SetLong(string nm, int p, int v)
		{
			CmdLong(nm, HiAddr(0x24, p), LoAddr(p), v);
		}

		public void SetFixed(string nm, int p, double v)
		{
			CmdFixed(nm, HiAddr(0x24, p), LoAddr(p), v);
		}


		public byte Read()
		{
			if (!ts.Read()) throw new ApplicationException("Tml controller responce read failure");
			return ts.Data;
		}


		/// <summary>
		/// Reads a length byte n, then n + 1 more bytes (the counted bytes plus the checksum) into
		/// a[1] to a[n + 1], and verifies the sum. A first byte of 13 is the 0x0D that Sync
		/// expects, so here it means the stream is out of step.
		/// </summary>
		public void ReadCmd(byte[] a)
		{
			byte n = Read();
			if (n == 13)
			{
				string msg = string.Format("Sync lost on read for {0}", ts.Id); melvania.lib.HWEnv.HWEnv.WriteErrorLine(msg);
				throw new ApplicationException(msg);
			}
			// When a is too short, the rest of the frame is still read off before throwing, which
			// leaves the stream at a frame boundary.
			if (a.Length < (n + 2))
			{
				n++;
				for (int i = 0; i < n; i++) Read();
				string msg = string.Format("Length of Tml command to read ({0}) > buffer length ({1})", n + 1, a.Length); melvania.lib.HWEnv.HWEnv.WriteErrorLine(msg);
				throw new ApplicationException(msg);
			}

			a[0] = n; n++;
			int i1 = 0;
			try
			{
				for (i1 = 0; i1 < n; i1++) a[i1 + 1] = Read();
			}
			finally { DumpReceived(a, i1 + 1); }
			byte s = CheckSumm(a);
			if (s != a[n])
			{
				Env.WriteLine("Received Tml command checksumm mismatch: expected 0x{0:X}, got 0x{1:X}", s, a[n]);
				throw new ApplicationException("Invalid received Tml command checksumm");
			}
		}


		/// <summary>
		/// Dump answer
		/// </summary>
		/// <param name="a"></param>
		/// <param name="n"></param>
		public void DumpReceived(byte[] a, int n)
		{
			if (!fDetailedLog) return;
			StringBuilder sb = new StringBuilder();
			if (ts != null) sb.AppendFormat("[{0}] ", ts.Id);
			sb.Append("Received ");
			for (int i = 0; i < n; i++) sb.AppendFormat("{0:X2} ", a[i]);
			Env.WriteLine(sb.ToString());
		}

		/// <summary>
		/// The request is op1/op2, then the host axis address with 1 added to its low byte, then
		/// the parameter address p. The reply's length byte must equal len. A read error or a wrong
		/// length is logged, followed by Sync, and retried for up to five tries. A send failure
		/// inside CmdAsync is outside the inner try and propagates. In emulation it returns right
		/// after the send and leaves rb untouched.
		/// </summary>
		public void GetValue(string nm, byte op1, byte op2, int p, int len)
		{
			nm = nm + "?";
			bool locked = false;
			try
			{
				System.Threading.Monitor.Enter(this, ref locked);
				CheckBlocked();
				for (int i = 0; i < 5; i++)
				{
					CmdAsync(nm, op1, op2, HiAxis(TmlHostAxis), (byte)(LoAxis(TmlHostAxis) + 1), B1(p), B0(p));
					try
					{
						if (EmulationMode) return;
						ReadCmd(rb);
						if (rb[0] != len)
						{
							melvania.lib.HWEnv.HWEnv.WriteErrorLine("Read Tml int value: invalid responce for channel {0}", ts.Id);
							throw new ApplicationException("Read Tml int value: invalid responce");
						}
						return;
					}
					catch (Exception e)
					{
						melvania.lib.HWEnv.HWEnv.WriteErrorLine("Tml read attempt {0}: {1} for {2}", i, e.Message, ts.Id);
						Sync();
					}
				}
			}
			finally
			{
				if (locked) System.Threading.Monitor.Exit(this);
			}
			melvania.lib.HWEnv.HWEnv.WriteErrorLine("TML value read failed for {0}", ts.Id);
			throw new ApplicationException("TML value read failed");
		}

		/// <summary>
		/// Get TML controller's int value from the device
		/// </summary>
		/// <param name="nm"></param>
		/// <param name="p"></param>
		/// <returns></returns>
		public int GetInt(string nm, int p)
		{
			int res = 0;
			lock (this)
			{
				// Holding the lock across the request and the decoding keeps rb from being
				// overwritten in between. The 10-byte reply carries the value at rb[9] (high byte)
				// and rb[10] (low byte).
				GetValue(nm, 0xB0, 4, p, 10);
				// A TML int is a signed 16-bit value, as SetInt sends it.
				if (!EmulationMode) res = (short)MkInt(rb[9], rb[10]);
			}
			if (fDetailedLog) Env.WriteLine("=> {0}", res);
			return res;
		}

		/// <summary>
		/// Get TML controller's long value from the device
		/// </summary>
		/// <param name="nm"></param>
		/// <param name="p"></param>
		/// <returns></returns>
		public int GetLong(string nm, int p)
		{
			int res = 0;
			lock (this)
			{
				GetValue(nm, 0xB0, 5, p, 12);
				// The 12-byte reply has the low word at rb[9..10] and the high word at rb[11..12],
				// the order CmdLong sends.
				if (!EmulationMode) res = MkInt(rb[11], rb[12], rb[9], rb[10]);
			}
			if (fDetailedLog) Env.WriteLine("=> {0}", res);
			return res;
		}

		/// <summary>
		/// Get TML controller's Q-Float
		/// </summary>
		/// <param name="nm"></param>
		/// <param name="p"></param>
		/// <returns></returns>
		public double GetFixed(string nm, int p)
		{
			double res = 0;
			lock (this)
			{
				GetValue(nm, 0xB0, 5, p, 12);
				if (!EmulationMode)
				{
					// The integer word rb[11..12] is sign-extended from 16 bits and the fraction
					// word rb[9..10] is added as x / 65536. For example, 0xFFFE with 0xC000 gives
					// -2 + 0.75 = -1.25, the inverse of CmdFixed.
					int h = MkInt(rb[11], rb[12]);
					if ((h & 0x8000) != 0) h |= unchecked((int)0xFFFF0000);
					res = h + MkInt(rb[9], rb[10]) / 65536.0;
				}
			}
			if (fDetailedLog) Env.WriteLine("=> {0}", res);
			return res;
		}

		/// <summary>
		/// Dump current command
		/// </summary>
		/// <param name="nm"></param>
		/// <returns></returns>
		public string CmdDump(string nm)
		{
			StringBuilder sb = new StringBuilder();
			if (ts != null) sb.AppendFormat("[{0}] ", ts.Id);
			sb.Append(nm); if (nm.Length > 0) sb.Append(" ");
			int n = CmdLength();
			for (int i = 0; i < n; i++) sb.AppendFormat("{0:X2} ", b[i]);
			return sb.ToString();
		}


		/// <summary>
		/// Expects one 0x4F byte back per write. On a timeout or any other byte it runs Sync, even
		/// if that fails, and writes again, four writes in all, then throws with a frame dump.
		/// </summary>
		public void SendCmd(string nm)
		{
			if (EmulationMode) return;
			int nb = CmdLength();
			for (int k = 1; k <= 4; k++)
			{

				ts.Clear();
				int i;
				for (i = 0; i < nb; i++) ts.Write(b[i]);


				if (HWDebugging.EmulationMode) return;
				bool ok = ts.Read();
				if (!ok)
				{
					Env.WriteLine("Attempt {0}: read timeout", k);
				}
				else if (ts.Data == 0x4F) return;
				else Env.WriteLine("Attempt {0}: answer: 0x{1:X2} != 0x4F", k, ts.Data);
				if (!Sync()) { Env.WriteLine("TML Sync failed"); }
			}
			throw new ApplicationException(string.Format("Tml command failed: {0}", CmdDump(nm)));
		}

		public bool Sync()
		{
			return Sync(100);
		}

		/// <summary>
		/// Writes 0xFF and waits for 0x0D, up to _count times (100 through Sync()); false means no
		/// 0x0D arrived. i counts the failed tries before the match.
		/// </summary>
		public bool Sync(int _count)
		{
			if (EmulationMode) return true;
			for (int i = 0; i < _count; i++)
			{
				ts.Clear();
				ts.Write(0xFF);
				if (ts.Read() && ts.Data == 0x0D)
				{
					if (i > 15) Env.WriteLine("Sync successful after more than {0} cycles", i);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Execute prepared command
		/// </summary>
		public void DoCmd(string nm)
		{
			// Monitor.Enter re-enters the lock that Cmd already holds, and CheckBlocked inside it
			// cancels the command if Block was called.
			if (fDetailedLog) Env.WriteLine(CmdDump(nm));
			bool locked = false;
			try
			{
				System.Threading.Monitor.Enter(this, ref locked);
				CheckBlocked();
				SendCmd(nm);
			}
			finally
			{
				if (locked)
					System.Threading.Monitor.Exit(this);
			}
		}

		public void DoCmdAsync(string nm)
		{
			if (fDetailedLog) Env.WriteLine(CmdDump(nm));
			SendCmd(nm);
		}


		/// <summary>
		/// These methods send fixed frames through Cmd, so each is locked and refused while
		/// blocked.
		/// </summary>
		public void Upd()
		{
			Cmd("Upd", 0x01, 0x08);
		}

		public void ModeSp1()
		{
			Cmd("ModeSp1", 0x59, 0x09, 0xBB, 0xC1, 0x83, 0x01);
		}

		public void ModePp1()
		{
			Cmd("ModePp1", 0x59, 0x09, 0xBD, 0xC1, 0x85, 0x01);
		}

		public void ModeTt()
		{
			Cmd("ModeTt", 0x59, 0x09, 0xB1, 0xC8, 0x81, 0x08);
		}

		public void Cpr()
		{
			Cmd("Cpr", 0x59, 0x09, 0xDF, 0xFF, 0x00, 0x00);
		}

		public void Tum0()
		{
			Cmd("Tum0", 0x59, 0x09, 0xBF, 0xFF, 0x00, 0x00);
		}

		public void Tum1()
		{
			Cmd("Tum1", 0x59, 0x09, 0xFF, 0xFF, 0x40, 0x00);
		}

		public void Stp()
		{
			Cmd("Stp", 0x01, 0xC4);
		}

		public void AxisOn()
		{
			Cmd("AxisOn", 0x01, 0x02);
		}

		public void AxisOff()
		{
			Cmd("AxisOff", 0x00, 0x02);
		}

		public void Reset()
		{
			Cmd("Reset", 0x04, 0x02);
		}

		public void FaultR()
		{
			Cmd("FaultR", 0x1C, 0x04);
		}

		public void ResetSync()
		{
			// Goes through CmdAsync, bypassing the lock and the blocked check; Sync runs only once
			// SendCmd has returned with its acknowledgement.
			CmdAsync("Reset", 0x04, 0x02);
			Sync();
		}

		public void EmergencyStop()
		{
			// blocked is set before waiting for the lock, so DoCmd or GetValue calls that reach
			// CheckBlocked afterwards are cancelled until Unblock. AxisOff itself goes out through
			// CmdAsync, which skips that check.
			blocked = true;
			bool locked = false;
			try
			{
				System.Threading.Monitor.Enter(this, ref locked);
				CmdAsync("AxisOff", 0x00, 0x02);

			}
			finally
			{
				if (locked)
					System.Threading.Monitor.Exit(this);
			}



		}


		/// <summary>
		/// Reads or writes the parameter as a 16-bit int at the enum's numeric value, logging it
		/// under the enum's name.
		/// </summary>
		public int this[TmlParam p]
		{
			get { return GetInt(p.ToString(), (int)p); }
			set { SetInt(p.ToString(), (int)p, value); }
		}

		public int this[string nm]
		{
			// noerr is false, so an unknown name throws ArgumentException instead of mapping to
			// parameter 0.
			get { return this[TmlSetup.ParamByName(nm, false)]; }
			set { this[TmlSetup.ParamByName(nm, false)] = value; }
		}

		public bool IsAxisOn()
		{
			// Reads MSR from the controller on each call and tests bit 13.
			return ((MSR & 0x2000) != 0);
		}

		/// <summary>
		/// A null array does nothing. If the axis was on, it is switched off for the writes and
		/// back on afterwards; an exception during the writes leaves it off.
		/// </summary>
		public void Setup(TmlSetup[] p)
		{
			if (p == null) return;
			bool on = IsAxisOn();
			if (on) AxisOff();

			foreach (TmlSetup s in p) this[s.par] = s.val;

			if (on) AxisOn();
		}

		/// <summary>
		/// Only the setters multiply by m_VelocityFactor; the getters return the value stored on
		/// the controller, so setting 10 with a factor of 2 reads back 20.
		/// </summary>
		public double CSPD { get { return GetFixed("CSPD", 672); } set { SetFixed("CSPD", 672, value * m_VelocityFactor); } }
		public double CACC { get { return GetFixed("CACC", 674); } set { SetFixed("CACC", 674, value * m_VelocityFactor); } }
		public int CPOS { get { return GetLong("CPOS", 670); } set { SetLong("CPOS", 670, value); } }
		public int APOS { get { return GetLong("APOS", 552); } }
		public double ASPD { get { return GetFixed("ASPD", 556); } }
		public int IA { get { return GetInt("IA", 569); } }
		public int IB { get { return GetInt("IB", 570); } }
		public int IC { get { return GetInt("IC", 572); } }
		public int IQ { get { return GetInt("IQ", 560); } }
		public int UAREF { get { return GetInt("UAREF", 566); } }
		public int UBREF { get { return GetInt("UBREF", 567); } }
		public int UCREF { get { return GetInt("UCREF", 568); } }
		public int UQREF { get { return GetInt("UQREF", 562); } }
		public int SPDERR { get { return GetInt("SPDERR", 558); } }
		public int POSERR { get { return GetInt("POSERR", 554); } }
		public int IMAXPROT { get { return GetInt("IMAXPROT", 663); } }
		public int THETA { get { return GetInt("THETA", 548); } }
		public int ELPOS { get { return GetInt("ELPOS", 545); } }
		public int CAPPOS { get { return GetLong("CAPPOS", 700); } }
		public int MSR { get { return GetInt("MSR", 776); } }
		public int MER { get { return GetInt("MER", 2300); } }
		public int SRL { get { return GetInt("SRL", 2318); } }
		public int SRH { get { return GetInt("SRH", 2319); } }
		public int MCR { get { return GetInt("MCR", 777); } }
		public int PCR { get { return GetInt("PCR", 771); } set { SetInt("PCR", 771, value); } }
		public int REFTST { get { return GetInt("REFTST", 641); } set { SetInt("REFTST", 641, value); } }
		public int RINCTST { get { return GetInt("RINCTST", 640); } set { SetInt("RINCTST", 640, value); } }
		public int THTST { get { return GetInt("THTST", 642); } set { SetInt("THTST", 642, value); } }
		public int TINCTST { get { return GetInt("TINCTST", 643); } set { SetInt("TINCTST", 643, value); } }

		public void LogState()
		{
			if (!fDetailedLog) return;

			Env.WriteLine("[{0}] MSR=0x{1:X}, PCR=0x{2:X}", ts.Id, MSR, PCR);
			Env.WriteLine("[{0}] APOS={1}, ASPD={2}, CPOS={3}, CSPD={4}, CACC={5}",
				ts.Id, APOS, ASPD, CPOS, CSPD, CACC);
		}



		/// <summary>
		/// B0 is the lowest byte. MkInt rebuilds a value from bytes given high first; the two-byte
		/// form does no sign extension, so 0xFF 0xFE gives 65534.
		/// </summary>
		public static byte B0(int x) { return (byte)(x & 0xFF); }
		public static byte B1(int x) { return (byte)((x >> 8) & 0xFF); }
		public static byte B2(int x) { return (byte)((x >> 16) & 0xFF); }
		public static byte B3(int x) { return (byte)((x >> 24) & 0xFF); }

		public static int MkInt(byte b1, byte b0) { return (b1 << 8) + b0; }
		public static int MkInt(byte b3, byte b2, byte b1, byte b0) { return (b3 << 24) + (b2 << 16) + (b1 << 8) + b0; }

	}
}
