/*
 * Declares read-only views of scanner configuration content. IPrvContent holds named
 * configurations and module descriptions and hands out IPrvConfiguration objects by full name.
 * IPrvConfiguration pushes its data into the melvania.lib.Interfaces setters through FillFreqState
 * and PushInformation. The internal IPass gathers the frequency, conversion, heterodyne and
 * bit-generator parameter sets, and the other interfaces describe deflection, thermo sensors,
 * steppers and high-voltage settings.
 */
using System;
using System.Collections;

namespace melvania.lib.RelPRV
{
	public enum DEFLECTIONSYSTEM
	{
		/// <summary>
		/// UNDEF is -1, not 0, so default(DEFLECTIONSYSTEM) and any unset field read as SPHERICAL
		/// rather than UNDEF.
		/// </summary>
		UNDEF = -1,
		SPHERICAL = 0,
	}

	public interface IBitGen18Params
	{
		int RateCoeff { get; }
		int NFreq { get; }
		int LSeq { get; }
		string GenType { get; }
		string BitSeq { get; }
		int[] NPeriods { get; }
		double[] Coeffs { get; }
	}

	public interface IConvParams
	{
		int ID { get; }
		int ADC0 { get; }
		int ADC1 { get; }
		int NPeriods { get; }
		bool Active { get; }
	}

	public interface IDeflectionInfo
	{
		DEFLECTIONSYSTEM Type { get; }
		bool PanInverted { get; }
		double AX { get; }
		double AY { get; }
		int SupportEnd { get; }
		int SupportStart { get; }
		bool EncHaveSupport { get; }
		int[] MarkerAngles { get; }
	}

	public interface IFBlock
	{
		string Name { get; }
		bool Enabled { get; }
	}

	public interface IFGAINControl
	{
		string GainName { get; }
		int IFGAIN_Code { get; }
		double IFGAIN_Value { get; }
	}

	public interface IFSphericalBlock : IFBlock
	{
		double[] MirrorMarks { get; }
	}

	public interface IFrequencyData
	{
		bool IsPresent { get; }
		int NF { get; }
		double[] Freq { get; }
	}

	public interface IHFreqParams
	{
		string RoleS { get; }
		string RoleH { get; }
		bool Active { get; }
		int MultiplierS { get; }
		int MultiplierH { get; }
		int DivK { get; }
	}

	public interface IHVData : IFBlock
	{
		/// <summary>
		/// Hides IFBlock.Enabled to add a setter. Through an IFBlock reference only the getter is
		/// reachable, and an implementer can back both with one public property.
		/// </summary>
		new bool Enabled { get; set; }
		double A { get; set; }
		double B { get; set; }
		double T0 { get; set; }
		int HV_V0 { get; set; }
		bool Auto { get; }
		bool HasAutoMode { get; }
	}

	public interface IHeterodyne18Params
	{
		int Id { get; }
		int Multiplier { get; }
		int DivK { get; }
		string Osc { get; }
	}

	public interface ILFreqParams
	{
		int RefDividerB { get; }
	}

	public interface IMotorSteppers
	{
		double Acceleration { get; }
		double AccelerationStepDuration { get; }
		double TargetingSpeed { get; }
		int EncoderCount { get; }
		int Rotation { get; }
		double MaxSpeed { get; }
	}

	public interface IOperationMode
	{
		Hashtable HVcorr { get; }
		Hashtable CBUSVals { get; }
		Hashtable CBUSParams { get; }
		string Key { get; }
	}

	/// <summary>
	/// Internal, so code outside this assembly cannot name it, though its member types are public.
	/// </summary>
	internal interface IPass
	{
		int FSyntDivider { get; }
		int WindowLength { get; }
		int RefDividerA { get; }
		IHFreqParams[] HFreqParams { get; }
		ILFreqParams[] LFreqParams { get; }
		IConvParams[] ConvParams { get; }
		IHeterodyne18Params[] Heterodyne18Params { get; }
		IBitGen18Params BitGen18Params { get; }
	}

	public interface IPrvConfiguration
	{
		IPrvContent ScannerInfo { get; }
		string[] GetFreqPaths();
		double[] Freqs();
		int NPass();
		int NFreq();
		IOperationMode[] OperationModes { get; }
		/// <summary>
		/// Any of the frequency-state setter interfaces can be passed here, since all of them
		/// extend IFreqStateSetter.
		/// </summary>
		void FillFreqState(melvania.lib.Interfaces.IFreqStateSetter res, int ipass);
		double GetGainValue(int nPath, string FreqTypeKey);
		int GetCbusValue(int nPath, string cbus_name);
		Hashtable GetCbusParams(int nPath, string cbus_name);
		IDeflectionInfo GetDeflectionInfo();
		IFrequencyData ConfigurationParameters();
		/// <summary>
		/// Feeds an IRayInfoExSetter, whose Make... methods hand out the nested frequency and
		/// deflector setters.
		/// </summary>
		void PushInformation(melvania.lib.Interfaces.IRayInfoExSetter ri);
		/// <summary>
		/// CBUSParam and CBUSPresent take the same parameter and operation-mode key, returning the
		/// value and whether it exists respectively.
		/// </summary>
		int CBUSParam(melvania.lib.Interfaces.CBUSParams prm, string OpModeKey);
		bool CBUSPresent(melvania.lib.Interfaces.CBUSParams prm, string OpModeKey);
		string[] GetOpModeKeys();
	}

	public interface IPrvContent
	{
		string[] Configs { get; }
		Hashtable ConfigsEx { get; }
		Hashtable Groups { get; }
		string DefaultConfigName { get; }
		ScannerIdentification ScannerIdentification();
		string ScannerDeflectionSystem();
		string ScanParametersFile { get; }
		IHVData HVCorrection { get; }
		IDeflectionInfo GetDeflectionInfo(string fullName);
		IPrvConfiguration GetConfiguration(string fullName);
		int NFreq(string fullName);
		IFrequencyData ConfigurationParameters(string fullName);
		bool LaserSafety { get; }
		double MaxCrosstalk { get; }
		Hashtable ModuleDescriptions();
		Hashtable CBUSModuleDescriptions();
		Hashtable DeflectionModuleDescriptions();
		Hashtable FunctionalConfigurations();
		bool SetZPZ(string mode, string ft, int val);
		bool SavePRV(string filename);
		string Content2XML();
		/// <summary>
		/// The date is an out parameter, so implementations must assign it even when returning
		/// false.
		/// </summary>
		bool ExpirationDate(out DateTime _date);
	}

	public interface IPrvContentS : IPrvContent
	{
		/// <summary>
		/// Adds a settable Config alongside the read-only ConfigName and the HasConfiguration flag.
		/// </summary>
		string ConfigName { get; }
		string Config { get; set; }
		bool HasConfiguration { get; }
		bool CheckControlSum();
	}

	public interface ISteppers
	{
		int GearBox { get; }
		int MacroStep { get; }
		int PanFastStepDuration { get; }
		int PanSlowStepDuration { get; }
		double PanReturnSpeed { get; }
		IMotorSteppers Pan { get; }
		IMotorSteppers Mirror { get; }
		bool MicroStepsSupported { get; }
	}

	public interface ISynthData
	{
		double FCrystal { get; }
		int R { get; }
	}

	public interface IThermoSensor
	{
		melvania.lib.Interfaces.ThermoType SensorType { get; }
		melvania.lib.Interfaces.ThermoSensorConnectionType ConnectionType { get; }
		melvania.lib.Interfaces.CBUS_A ModuleAddr { get; }
		int LocalAddress { get; }
	}

	public interface IThermoSensors
	{
		IThermoSensor GetSensor(melvania.lib.Interfaces.ThermoSensorRole rl);
		bool HasSensor(melvania.lib.Interfaces.ThermoSensorRole rl);
	}

	/// <summary>
	/// Internal copy of melvania.lib.Interfaces.TmlTransportType with the same values. A conversion
	/// between the two by casting works only while the numbers match.
	/// </summary>
	internal enum TmlTransportType
	{
		RS232 = 0,
		Emb = 1,
		MCBsp = 2,
	}
}
