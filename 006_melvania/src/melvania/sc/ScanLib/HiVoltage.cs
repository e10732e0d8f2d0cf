/*
 * A high-voltage module whose setting lives in the hardware parameter "E_V". When Slave is set, a
 * controlling block owns the timing: PrepareForScan returns zero, and only SetVoltage, which
 * writes E_V and calls the base preparation directly, reaches the hardware. The two subclasses
 * differ only in the name they report.
 */
using melvania.lib.HWEnv;

namespace melvania.sc.ScanLib
{
	public abstract class HiVoltageBase : CBUSFunctionalBlock
	{
		public int	E_V = 0;

		public bool Slave = false;
		
		public int HVCode
		{
			get
			{
				return GetHParameter("E_V");
			}
		}
		public int HValue
		{
			get
			{
				IHardwareParameter	hp = CBUSItem("E_V");
				return hp.HValue;
			}
		}

		public HiVoltageBase(CBUSStation st):base(st)
		{
		}
		
		public override bool	FBlockEnabled
		{
			set
			{
				base.FBlockEnabled = value;
			}
			get
			{
				return base.FBlockEnabled;
			}
		}

		public override	TimeStamp	PrepareForScan()
		{
			if(Slave)
			{
				return TimeStamp.Zero; 
			}

			return base.PrepareForScan();
		}
		
		/// <summary>
		/// Calls base.PrepareForScan so that the write happens even while Slave suppresses this
		/// class's own override.
		/// </summary>
		public void	SetVoltage(int v)
		{
			SetHParameter("E_V", v);
			base.PrepareForScan();
		}
	}
	
	public class HiVoltage16 : HiVoltageBase
	{

		public HiVoltage16(CBUSStation st):base(st)
		{
		}
		
		public override	string	Id
		{
			get
			{
				return "HiVoltage";
			}
		}
		
		public override	string	name()
		{
			return "HiVoltage16";
		}
	}	
	
	
	public class HiVoltage12 : HiVoltageBase
	{
		public HiVoltage12(CBUSStation st):base(st)
		{
		}
		
		public override	string	name()
		{
			return "HiVoltage12";
		}
				
		public override	string	Id
		{
			get
			{
				return "HiVoltage";
			}
		}
	}
}
