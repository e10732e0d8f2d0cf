/*
 * DAC parameter whose SValue is written to the station unchanged at ParameterOffset. It also
 * carries per-instance offsets and coefficients, which start at fixed defaults, can be replaced by
 * the longer constructors and are exposed read-only. This class does not use them itself.
 */
using melvania.lib;
using melvania.lib.Interfaces;


namespace melvania.sc.ScanLib
{
	/// <summary>
	/// Third generation DAC with no data conversion
	/// </summary>
	public class CbusPrmDACNoConvert : CBUSHParameter
	{
		protected int ThermoBaseOffset = 2;
		protected int ThermoCSROffset = 9;
		protected int TC = 0x80;
		protected int AC = 0x100;
		protected int BC = 0x1000;

		public int ThermoBase { get { return ThermoBaseOffset; } }
		public int ThermoCSR { get { return ThermoCSROffset; } }
		public int CoT { get { return TC; } }
		public int CoA { get { return AC; } }
		public int CoB { get { return BC; } }


		public CbusPrmDACNoConvert(CBUSParams _id, CBUSFunctionalBlock _fb, int number) :
			base(_id, _fb)
		{
			ParameterOffset = number;
		}
		public CbusPrmDACNoConvert(CBUSParams _id, CBUSFunctionalBlock _fb, int number, int tbase, int tcsr):
			base(_id, _fb)
		{
			ParameterOffset = number;
			ThermoBaseOffset = tbase;
			ThermoCSROffset = tcsr;
		}

		public CbusPrmDACNoConvert(CBUSParams _id, CBUSFunctionalBlock _fb, int number, int tbase, int tcsr, int _ct, int _ca, int _cb) :
			this (_id, _fb, number, tbase, tcsr)
		{
			AC = _ca;
			TC = _ct;
			BC = _cb;
		}
	

		/// <summary>
		/// No conversion, so the device receives exactly SValue, with no range check here.
		/// </summary>
		protected override int _ConvertValue()
		{ return _SValue; }
	
	}
}
