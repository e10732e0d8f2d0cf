/*
 * Describes an FSynth station; everything, including the parsing of the station record, comes from
 * StationDescription.
 */
using melvania.lib.Gen;

using melvania.lib.Interfaces;
using melvania.lib.RelPRVClasses;




namespace melvania.lib.RelPRV
{
	internal class FSynthStationDescription : StationDescription, IFSynthStationDescription
	{
		internal FSynthStationDescription(string _name, CBUSStationType pars, CBUS_ParameterType[] _cbps) : base(_name, pars, _cbps)  { }
	}
}
