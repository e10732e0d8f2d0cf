/*
 * Laser control blocks on a CBUS station, built as a chain of subclasses that each extend the one
 * before. The abstract base switches the laser on during scan preparation. FBLaser_2 activates or
 * deactivates channel 0 and remembers the last command as its status. Later variants read
 * parameters marked Auto in a configuration table straight from device registers, check a trigger
 * bit after activation, and search by bisection for the lowest station parameter 4 value at which
 * the trigger bit is set.
 */
using System;
using System.Collections;

using melvania.lib.HWEnv;
using melvania.sc.HWCore;

namespace melvania.sc.ScanLib
{
	///////////////////////////////////////////
	// base laser impl class
	public abstract class FBLaser : CBUSFunctionalBlock, ILaser
	{
		protected CBUSHParameter p;
		protected CBUSHParameter k;

		public abstract bool On();
		public abstract bool Off();
		public abstract bool IsOn{ get; }
		public abstract bool IsOff{ get; }

		public FBLaser(CBUSStation stn) : base(stn){ }

		public override string name()
		{
			return "FBLaser";
		}

		public override string Id{ get{ return "S3DQ";}}

		/// <summary>
		/// Runs the base preparation first and then turns the laser on; the result of On is not
		/// checked, and TimeStamp.Zero is returned either way.
		/// </summary>
		public override TimeStamp PrepareForScan()
		{
			base.PrepareForScan();
			On();
			return TimeStamp.Zero;
		}
	}

	///////////////////////////////////////////
	// FBLaser for interferometer 2
	public class FBLaser_2: FBLaser
	{
		/// <summary>
		/// Records only the last On or Off call, not a hardware reading; it stays XBUnknown until
		/// one of them runs, so IsOn and IsOff are both false before then.
		/// </summary>
		protected LaserStatus m_nLaserStatus = LaserStatus.XBUnknown;

		public FBLaser_2(CBUSStation stn) : base(stn){ }

		public override bool On()
		{
			// A failed enabled-check is only logged, and activation goes ahead anyway.
			try{ CheckEnabled(); }
			catch (Exception ex){ HWEnv.WriteLine(ex.Message); HWEnv.WriteLine("Continue"); } 
			Station.Activate(0, 0);
			m_nLaserStatus = LaserStatus.XBOn;
			return true;
		}

		public override bool Off()
		{
			try{ CheckEnabled(); }
			catch (Exception ex){ HWEnv.WriteLine(ex.Message); HWEnv.WriteLine("Continue"); } 
			Station.Deactivate(0, 0);
			m_nLaserStatus = LaserStatus.XBOff;
			return true;
		}

		public override bool IsOn
		{
			get{ return m_nLaserStatus == LaserStatus.XBOn; }
		}

		public override bool IsOff
		{
			get{ return m_nLaserStatus == LaserStatus.XBOff; }
		}

	}

	///////////////////////////////////////////
	// FBLaser_2E with autostat for R_STAT and Q_STAT
	public class FBLaser_2E: FBLaser_2
	{
		public FBLaser_2E(CBUSStation stn) : base(stn){ }

		/// <summary>
		/// When the entry for c.FullName in _hp has Auto set, the value comes from two REGD reads
		/// at index i instead of GetValue. The first reply is the low part and the low byte of the
		/// second is shifted into bits 8-15, so 0x34 and 0x12 give 0x1234. Any negative reply
		/// returns -1. The entry must hold a bool under "Auto", or the unboxing throws.
		/// </summary>
		public virtual int GetCBUSVal(Hashtable _hp, ICbusParameter c)
		{
			string name = c.Name;
			Hashtable mcnfg = _hp[c.FullName] as Hashtable;
			if (mcnfg != null)
			{
				bool Auto = (bool)mcnfg["Auto"];
				if (Auto)
				{
					int i = 0;
					if (name == "Q_P")
						i = 0;
					int res = 0;
					int ret = Station.SendCmd("REGD", CBUS_CMD.REGD, 0, i);
					if (ret < 0)	// errors
						return -1;
					res = ret;
					ret = Station.SendCmd("REGD", CBUS_CMD.REGD, 1, i);
					if (ret < 0)	// errors
						return -1;
					res |= ((ret&0xFF)<<8);
					return res;
				}
				return c.GetValue();
			}
			return c.GetValue();
		}
	}


	///////////////////////////////////////////
	// FBLaser_2F, the same as 2E plus R_LOW auto
	public class FBLaser_2F: FBLaser_2E
	{
		public FBLaser_2F(CBUSStation stn) : base(stn){ }

		/// <summary>
		/// Adds Q_L at register index 3; any other name still reads index 0.
		/// </summary>
		public override int GetCBUSVal(Hashtable _hp, ICbusParameter c)
		{
			string name = c.Name;
			Hashtable mcnfg = _hp[c.FullName] as Hashtable;
			if (mcnfg != null)
			{
				bool Auto = (bool)mcnfg["Auto"];
				if (Auto)
				{
					int i = 0;
					if (name == "Q_P")
						i = 0;
					else if (name == "Q_L")
						i = 3;
					int res = 0;
					int ret = Station.SendCmd("REGD", CBUS_CMD.REGD, 0, i);
					if (ret < 0)	// errors
						return -1;
					res = ret;
					ret = Station.SendCmd("REGD", CBUS_CMD.REGD, 1, i);
					if (ret < 0)	// errors
						return -1;
					res |= ((ret&0xFF)<<8);
					return res;
				}
				return c.GetValue();
			}
			return c.GetValue();
		}
	}

	///////////////////////////////////////////
	// FBLaser_2G, the same as 2F plus activation check and Q_M auto
	public class FBLaser_2G: FBLaser_2F
	{
		public FBLaser_2G(CBUSStation stn) : base(stn){ }

		private const int QSTATWait = 100;
		private bool m_ok = true;
		private bool m_first = true;

		/// <summary>
		/// bLong picks the first Activate argument: 0 when true, 1 when false. The status becomes
		/// XBOn even when no QSTAT reply arrives; m_ok and the return value carry that outcome
		/// instead.
		/// </summary>
		public bool On(bool bLong)
		{
			try{ CheckEnabled(); }
			catch (Exception ex){ HWEnv.WriteLine(ex.Message); HWEnv.WriteLine("Continue"); } 
			Station.Activate( (bLong ? 0 : 1) , 0);
			bool actv = WaitResponse();
			m_nLaserStatus = LaserStatus.XBOn;
			m_ok = actv;
			melvania.lib.Gen.Env.WriteLine("Laser activation status: {0}", m_ok);
			return actv;
		}

		/// <summary>
		/// m_first only changes where a failed trigger check is logged: the first failure goes to
		/// the general log as a warning, later ones go to the HW error output.
		/// </summary>
		public override bool On()
		{
			bool ret = On(true);
			int trg = GetTrig();
			if (trg > 0) 
				melvania.lib.Gen.Env.WriteLine("Laser activation OK");
			else
			{
				if (m_first)
					melvania.lib.Gen.Env.WriteLine(" ---HW_WARNING--- First laser activation ERROR: trig = {0}", trg);
				else HWEnv.WriteErrorLine(" ---HW_WARNING--- Laser activation: trig = {0}", trg);
			}
			m_first = false;
			return ret;
		}

		/// <summary>
		/// Bit 3 (0x8) of the RSIGS reply is the trigger flag. A failed command returns -1 and
		/// clears m_ok, a clear bit returns 0, and a set bit returns 1.
		/// </summary>
		public int GetTrig()
		{
			int trig = Station.SendCmd("", CBUS_CMD.RSIGS, 0, 0);
			m_ok = trig >= 0;
			if (trig < 0)
				return -1;
			if ((trig&0x8) == 0)
				return 0;
			return 1;
		}

		/// <summary>
		/// Waits QSTATWait milliseconds, then polls QSTAT up to QSTATWait times until a reply is
		/// non-negative. CBUS error reporting is suppressed while polling, and the previous setting
		/// is put back afterwards.
		/// </summary>
		public bool WaitResponse()
		{
			System.Threading.Thread.Sleep(QSTATWait);
			int res = -1;
			bool ign = HWDebugging.Trace.IgnoreCBUSErrors;
			HWDebugging.Trace.IgnoreCBUSErrors = true;
			for (int i=0; res<0 && i<QSTATWait; i++)
				res = Station.SendCmd("Laser", CBUS_CMD.QSTAT, 0, 0);
			HWDebugging.Trace.IgnoreCBUSErrors = ign;
			return res >= 0;
		}

		/// <summary>
		/// Q_M reads at register index 6.
		/// </summary>
		public override int GetCBUSVal(Hashtable _hp, ICbusParameter c)
		{
			string name = c.Name;
			Hashtable mcnfg = _hp[c.FullName] as Hashtable;
			if (mcnfg != null)
			{
				bool Auto = (bool)mcnfg["Auto"];
				if (Auto)
				{
					int i = 0;
					if (name == "Q_P")
						i = 0;
					else if (name == "Q_L")
						i = 3;
					else if (name == "Q_M")
						i = 6;
					int res = 0;
					int ret = Station.SendCmd("REGD", CBUS_CMD.REGD, 0, i);
					if (ret < 0)	// errors
						return -1;
					res = ret;
					ret = Station.SendCmd("REGD", CBUS_CMD.REGD, 1, i);
					if (ret < 0)	// errors
						return -1;
					res |= ((ret&0xFF)<<8);
					return res;
				}
				return c.GetValue();
			}
			return c.GetValue();
		}

		/// <summary>
		/// Writes the candidate value to station parameter 4 of this block, re-activates the laser,
		/// and reports whether the trigger bit is set.
		/// </summary>
		protected virtual bool AboveThreshold(int q_l)
		{
			Station.SetParam(Id, 4, q_l);
			On(true);
			return (GetTrig() > 0);
		}

		/// <summary>
		/// Bisects between 0 and the current Q_M for the smallest value that still triggers. It
		/// runs only if Q_M triggers and 0 does not. Each triggering midpoint becomes the new upper
		/// bound and any other midpoint the new lower bound, until the two are adjacent; from
		/// q_h=100, if 50 triggers and 25 does not, the search continues between 25 and 50. If the
		/// two ends do not bracket, Q_M is returned unchanged. A failed RSIGS command ends the loop
		/// and returns -1.
		/// </summary>
		public int GetQ_Lx()
		{
			int q_h = GetHParameter("Q_M");
			int q_l = 0;
			int q_m = 0;
			bool bl = true;
			bool bh = false;
			bool bb;
			bl = AboveThreshold(q_h);
			bh = AboveThreshold(q_l);
			while (m_ok && q_h>q_l+1 && bl && !bh)
			{
				q_m = (q_h + q_l)/2;
				bb = AboveThreshold(q_m);
				if (bb)
				{
					q_h = q_m;
					bl = bb;
				}
				else
				{
					q_l = q_m;
					bh = bb;
				}
			}
			if (m_ok)
				return q_h;
			return -1;
		}
	}

	///////////////////////////////////////////
	// FBLaser_3
	public class FBLaser_3: FBLaser_2G
	{
		public FBLaser_3(CBUSStation stn) : base(stn){ }

		private const int TriggerWait = 50;

		/// <summary>
		/// Same as the base version, but pauses TriggerWait milliseconds after activation before
		/// reading the trigger.
		/// </summary>
		protected override bool AboveThreshold(int q_l)
		{
			Station.SetParam(Id, 4, q_l);
			On(true);
			System.Threading.Thread.Sleep(TriggerWait);
			return (GetTrig() > 0);
		}

	}
}
