/*
 * Three parameter kinds that differ only in how _SValue becomes the returned int: passing it
 * through Hwutil.ReverseBits with width 16, returning it unchanged, or handing it to the base
 * class's CBUSconv_DAC. Each constructor stores its number argument as ParameterOffset.
 */
using norlania.lib.math.geom;
using melvania.lib.Interfaces;
using melvania.lib.HWEnv;
using melvania.sc.HWCore;

namespace melvania.sc.ScanLib
{
	public class CbusPrmE16 : CBUSHParameter
	{
		public CbusPrmE16(CBUSParams _id, CBUSFunctionalBlock _fb, int number = 0):base(_id,_fb)
		{
			ParameterOffset = number;
		}

		protected override int _ConvertValue()
		{
			int x;
			x =  Hwutil.ReverseBits(_SValue, 16);
			return x;
		}

	}
	
	public class CbusPrmE16NoConvert : CBUSHParameter
	{
		public CbusPrmE16NoConvert(CBUSParams _id, CBUSFunctionalBlock _fb, int number):base(_id,_fb)
		{
			ParameterOffset = number;
		}

		protected override int _ConvertValue()
		{
			return _SValue;
		}

	}
	
	public class CbusPrmE12 : CbusPrmDAC
	{
		public CbusPrmE12(CBUSParams _id, CBUSFunctionalBlock _fb, int number = 0):
		base(_id,_fb,0)
		{
			ParameterOffset = number;
		}

		protected override int _ConvertValue()
		{
			// The code passed to CBUSconv_DAC is always 0 here, so only the raw value changes the
			// result.
			int code = 0;
			return CBUSconv_DAC(_SValue, code);
		}
	}
}
