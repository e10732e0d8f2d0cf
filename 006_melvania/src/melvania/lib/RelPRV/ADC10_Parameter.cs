/*
 * Holds one ADC10 channel's A and B values, channel number, units and description;
 * StationDescription builds one per ADC10_ParametersType entry and keys it by Channel.
 */
using melvania.lib.Gen;

using melvania.lib.RelPRVClasses;


namespace melvania.lib.RelPRV
{
	public class ADC10_Parameter
	{
		public double  A;
		public double  B;
		public int     Channel;
		public string  Units;
		public string  Descr;

		public ADC10_Parameter(double _A, double _B, int _Channel, string _Units, string _Descr)
		{
			A       = _A;
			B       = _B;
			Channel = _Channel;
			Units   = _Units;
			Descr   = _Descr;
		}
	}
}
