namespace melvania.lib.Interfaces
{
	/// <summary>
	/// Marker of a frequency state that a parameter file fills (IPrvContent.FillFreqState looks
	/// for the IFreqStateSetterHH, HH_Ex, H or BR18 form).
	/// </summary>
	public interface IFreqStateSetter
	{
	}

	/// <summary>A filter range entry of a synthesiser station.</summary>
	public interface IFilterRange
	{
	}

	/// <summary>Marker of a ray deflector whose parameters can be set (prismatic, spherical, fixed).</summary>
	public interface IRayDeflectorSetter
	{
	}

	/// <summary>Marker of the parameters of a deflection module (spherical, stepper, TML motors).</summary>
	public interface IDeflectionParameters
	{
	}

	/// <summary>Marker of the description of a frequency-synthesiser station.</summary>
	public interface IFSynthStationDescription
	{
	}

	/// <summary>A CBUS parameter set of a station.</summary>
	public interface IParm
	{
	}
}
