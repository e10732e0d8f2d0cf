/*
 * Declares the contracts for pushing configuration into implementing objects and for describing
 * modules, stations, oscillators and motion axes, plus the identifier enums they use. Every method
 * on the setter interfaces returns void, so data flows one way, from the caller into the
 * implementer. The Make... methods on IRayInfoExSetter hand out the nested correction and
 * deflector setters. Several interfaces list a base that another of their bases already includes;
 * C# merges these, so the repeat adds no members.
 */
using System.Collections;
using norlania.lib.math.geom;

namespace melvania.lib.Interfaces
{
	/// <summary>
	/// All four frequency-state setter interfaces here extend IFreqStateSetter, so any of them can
	/// be passed to IPrvConfiguration.FillFreqState.
	/// </summary>
	public interface IFreqStateSetterHH : IFreqStateSetterH, IFreqStateSetter
	{
		void SetSynthParams(int fn, int _MS, int _MH, int _MR, int _MK);
		void SetHFConvParams(int nf, int _ID, int _WindowLength, int _NPeriods, int _ADC0, int _ADC1);
		void SetHF1ConvParams(int _ID, int _WindowLength, int _NPeriods, int _ADC0, int _ADC1);
	}

	public interface IFreqStateSetterHH_Ex : IFreqStateSetterH_Ex, IFreqStateSetter
	{
		/// <summary>
		/// Overloads the three-argument SetSynthParams inherited through IFreqStateSetterH_Ex. An
		/// implementer must supply both, and the compiler picks one by argument count.
		/// </summary>
		void SetSynthParams(int fn, int _MS, int _MH, int _MR, int _MK);
		/// <summary>
		/// Its parameters match the members of IBitGen18Params by name and type, apart from
		/// RateCoeff.
		/// </summary>
		void SetLowFreqBitSeq(int LSeq, int NFreq, string GenType, int[] NPeriods, double[] Coeffs, string BitSeq);
	}

	public interface IFreqStateSetterH_Ex : IFreqStateSetter
	{
		void SetSynthParams(int MS, int MH, int MR);
		void SetSynthDivider(int RDA);
		void SetLowFreqParams(int RDB, bool active);
		void SetConvParams(int _ID, int _WindowLength, int _NPeriods, int _ADC0, int _ADC1);
	}

	public interface IFreqStateSetterLL : IFreqStateSetter
	{
		/// <summary>
		/// Splits the low-frequency path into separate A and B setters. The conversion setters here
		/// take a single ADC, where the other setter interfaces take ADC0 and ADC1.
		/// </summary>
		void SetLowFreqAParams(int RDA, bool active);
		void SetLowFreqBParams(int RDB, bool active);
		void SetLFAConvParams(int ID, int WindowLength, int NPeriods, int ADC);
		void SetLFBConvParams(int ID, int WindowLength, int NPeriods, int ADC);
	}

	public interface IModuleDescription
	{
		string Name { get; }
		int SerialNumber { get; }
		MODULE_ID Id { get; }
		string Description { get; }
		int Version { get; }
	}

	public interface IOscillator
	{
		OscID ID { get; }
		int DividerMax { get; }
		int DividerMin { get; }
		int MultiplierMax { get; }
		int MultiplierMin { get; }
		double ReferenceHigh { get; }
		double ReferenceLow { get; }
		Activity Activity { get; }
		OscRole Role { get; }
		IOutputDivider[] GetOutputDividers();
	}

	public interface IOutputDivider
	{
		int DivK { get; }
		double HighFrequencyLimit { get; }
		double LowFrequencyLimit { get; }
	}

	public interface IParamsDescription
	{
		/// <summary>
		/// Returns a non-generic Hashtable, so both keys and values come back as object and need
		/// casts at the call site.
		/// </summary>
		Hashtable OpModes(string param_name);
	}

	public interface IPrismaticRayDeflectorSetter : IRayDeflectorSetter
	{
		void SetMirror(double ax, double ay, int nFaces, double rad, double rayshift, double rayvshift, double rayangle, double rayvangle, double axisshift, double axisangle);
		void SetMirrCorrTable(int lt, int[] arr);
		void SetPanCorrTable(int lt, int[] arr);
		void SetPanInverted(bool val);
		void SetFaceAngles(int[] ang);
		void SetMarkerAngles(int[] ang);
		/// <summary>
		/// IPrismaticRayDeflectorSetter, IRayCorrSetter, IRayInfoExSetter and
		/// ISphericalRayDeflectorSetter each end with Close(); the interfaces fix no call order, so
		/// what Close does is up to the implementation.
		/// </summary>
		void Close();
	}

	public interface IProcessorDescr
	{
		Hashtable StationsDescriptions { get; }
		IStationDescription GetStation(string name);
	}

	public interface IProjPoint
	{
		/// <summary>
		/// Because the input point is passed by ref, callers must pass a variable, not a property
		/// or a call result. The out parameter obliges every implementation to assign the result
		/// before it returns.
		/// </summary>
		void ToProj(ref VD3 pt, out VD3 res);
		void FromProj(ref VD3 prj, out VD3 pt);
		bool GoodPoint(ref VD3 pt);
	}

	public interface IRayCorrSetter
	{
		void SetFreqIdx(string idx);
		void SetFreq(double val);
		void SetZPhase(int val);
		void SetLTempLaser(double[] val);
		void SetLTempReceiver(double[] val);
		void SetLTempBoard(double[] val);
		void SetLTempRM(double[] val);
		void SetACorr(int step, int[] val);
		void SetACorrVar(int[] atbl);
		void SetBAmpPol(double[] val);
		void SetOptXT(double x, double y);
		void SetIFCorr(int val);
		void SetDCorr(int start, int step, int[] val);
		void SetAnglDistCorr(int start, int step, int width, int[] val);
		void SetDACorr(double[] val);
		void SetGainValue(double val);
		void SetMarkerData(double[] val);
		void SetXorFlag(int val);
		void SetMaxXTalk(double val);
		void Close();
	}

	/// <summary>
	/// Extends IProjPoint, so every deflector must also provide the ToProj, FromProj and GoodPoint
	/// projection methods.
	/// </summary>
	public interface IRayDeflector : IProjPoint
	{
		void GetSinglePoint(int ax, int ay, double d, out VD3 Pts);
		bool QWedgesOrder(int ax, int ay, out bool unk);
		void ToAngRI(int ax, int ay, out int aF, out int aS);
		/// <summary>
		/// All three out values must be assigned by the implementation even when the method returns
		/// false.
		/// </summary>
		bool BackCalc(bool pass, double u, double v, double z, out double ap, out double am, out double _d);
		VD3 BackCalc1(VD3 _pt, int _medPan);
		VD3 GetPointByFS(int aF, int aS, double d);
		bool IsPanInverted();
		bool IsMirrorInverted();
		double VAspect();
		double HAspect();
		int[] GetMarkerAngles();
		double GetAX();
		IRayDeflector Primary();
	}

	public interface IRayInfoExSetter
	{
		void SetOpModes(string[] oms);
		void SetFreqSet(string freqset);
		void SetNFreq(int npasses, int nfreqs);
		void SetAmbResolveMinFreq(double val);
		void SetAmbResolveWeight(int[] wght);
		/// <summary>
		/// Factory methods that return the nested setters. The frequency setter is created per nf
		/// index and pass-frequency name.
		/// </summary>
		IRayCorrSetter MakeFreqSetter(int nf, string passfreqname);
		ISphericalRayDeflectorSetter MakeSphericalDeflectorSetter();
		IFixedRayDeflectorSetter MakeFixedDeflectorSetter();
		void SetTiltData(double CfX, double CfY, double AnX, double AnY, double Delay, double[] TCorr);
		void SetDelays(double _abs, double _cf);
		void SetConvParams(int _ww, int _ww2, double _qfr);
		void SetCentralDistance(double val);
		void SetMaxDistance(double val);
		void Close();
	}

	public interface IS3DAModuleDescription : IModuleDescription
	{
		double CPERIOD { get; }
		string S3DABoardVer { get; }
		string S3DABitFilePath { get; }
		double GetS3DAFreq(int i);
	}

	public interface ISphericalParameters : IDeflectionParameters
	{
		double MinSpeed { get; }
		double MaxSpeed { get; }
		int EncoderCount { get; }
	}

	public interface ISphericalRayDeflectorSetter : IRayDeflectorSetter
	{
		void SetAX(double val);
		void SetMirror(double maa, double mas, double ma, double mp, double rdx, double rdy, double rsx, double rsy, double mpr);
		void SetMarkerAngles(int[] val);
		void SetEncoderCoeff(double val);
		/// <summary>
		/// Takes two flags, where IPrismaticRayDeflectorSetter.SetPanInverted takes one.
		/// </summary>
		void SetPanInverted(bool val, bool mval);
		void SetMirrCorrTable(int lt, int[] arr);
		void SetPanCorrTable(int lt, int[] arr);
		void SetFourier(double[] four);
		void SetFourierPan(double[] four);
		void SetNPulses(int _panNP, int _mirrNP);
		void SetXorFlags(int _PanXorFlag, int _MirrorXorFlag);
		void Close();
	}

	public interface IStationDescription : IParamsDescription
	{
		int Diag { get; }
		string Name { get; }
		CBUS_ID ID { get; }
		CBUS_A ADDR { get; }
		int Version { get; }
		int FIRMWARE_CSM { get; }
		bool Enabled { get; }
		IFBDescription GetFBDescription(string name);
		object OptionalParameters();
		Hashtable ADC10Parameters();
	}

	/// <summary>
	/// ISphericalParameters already extends IDeflectionParameters, so listing it again adds
	/// nothing.
	/// </summary>
	public interface IStepperParameters : ISphericalParameters, IDeflectionParameters
	{
		int MacroStep { get; }
		int Rotation { get; }
		int AngularData { get; }
		double Acceleration { get; }
		double AccelerationStepDuration { get; }
		/// <summary>
		/// ITmlPanParameters declares ReturnSpeed and RotationAccuracy with the same signatures. A
		/// class implementing both interfaces can satisfy both with one public property each.
		/// </summary>
		double ReturnSpeed { get; }
		int RotationAccuracy { get; }
	}

	public interface ITSensorDescription : IFBDescription
	{
		string DS_EEPROM { get; }
		string Idx { get; }
	}

	public interface ITmlMirrorParameters : ITmlParameters, ISphericalParameters, IDeflectionParameters
	{
		bool UseIndexMarkCapture { get; }
		bool bMirrorDown { get; }
	}

	public interface ITmlPanParameters : ITmlParameters, ISphericalParameters, IDeflectionParameters
	{
		Hashtable TmlSetup { get; }
		Hashtable TmlSetupPos { get; }
		Hashtable TmlSetupWork { get; }
		double ReturnSpeed { get; }
		int InputAxisEncoderCount { get; }
		/// <summary>
		/// Pairs by name with InputAxisEncoderCount, in the same pattern as ParkingPosition with
		/// ParkingPositionSpecified and HallEmulationCode with HallEmulationCodePresent in
		/// ITmlParameters.
		/// </summary>
		bool InputAxisEncoderCountSpecified { get; }
		double TimeCorr { get; }
		bool CompletePass { get; }
		int RotationAccuracy { get; }
		double VelocityFactor { get; }
		int GearBox { get; }
		double TargetingSpeed { get; }
	}

	public interface ITmlParameters : ISphericalParameters, IDeflectionParameters
	{
		int TmlTransport { get; }
		int TmlPort { get; }
		int DebugMode { get; }
		int TmlAxis { get; }
		double EncoderDivider { get; }
		int XilDivider { get; }
		double Acceleration { get; }
		int ResetTime { get; }
		bool UseMotionStatus { get; }
		bool SecondaryEncoderEnabled { get; }
		bool HallEmulationPresent { get; }
		int HallEmulationOffset { get; }
		int HallEmulationCode { get; }
		bool HallEmulationCodePresent { get; }
		double ParkingPosition { get; }
		bool ParkingPositionSpecified { get; }
	}

	/// <summary>
	/// Numbering starts at 1, so default(MODULE_ID), the value of an unset field, is 0 and matches
	/// no member. Values are explicit, so reordering or inserting members leaves existing numbers
	/// unchanged.
	/// </summary>
	public enum MODULE_ID
	{
		Contr_0 = 1,
		Contr_1 = 2,
		Fsynth_0_s = 10,
		Fsynth_0_h = 11,
		Fsynth_1_s = 12,
		Fsynth_1_h = 13,
		Fsynth_2_s = 14,
		Fsynth_2_h = 15,
		Fsynth_3_s = 16,
		Fsynth_3_h = 17,
		HF_Amp_0 = 20,
		HV_0 = 30,
		HV_1 = 31,
		IF_Amp_0 = 40,
		Laser_0 = 50,
		Laser_1 = 51,
		Laser_2 = 52,
		Laser_3 = 53,
		Receiver_0 = 60,
		Receiver_1 = 61,
		Receiver_2 = 62,
		Receiver_1B = 63,
		RF_Module_0 = 70,
		RF_Module_1 = 71,
		RF_Module_2 = 72,
		RF_Module_3 = 73,
		RF_Module_BR16 = 74,
		RF_Module_BR15 = 75,
		RF_Module_BR17 = 76,
		Temp_0 = 80,
		Temp_1 = 81,
		Temp_2 = 82,
		Board_0 = 90,
		BX61 = 91,
		BT36 = 92,
		BT38 = 93,
		BW58 = 94,
		RF_Module_BR18 = 95,
		BK02 = 96,
		RF_Module_BR19 = 97,
		Receiver_BP07 = 98,
		BW61 = 99,
		BW62 = 100,
		BA87CBUS = 101,
		BW58B = 102,
	}

	/// <summary>
	/// IOscillator exposes both OscID and OscRole, so an oscillator's number and its role are
	/// separate values.
	/// </summary>
	public enum OscID
	{
		Osc0 = 0,
		Osc1 = 1,
	}

	public enum OscRole
	{
		Signal = 0,
		Heterodyne = 1,
	}

	public interface ScProcStripes
	{
		void SetDeflection(IRayDeflector _defl);
		void SetCVTMatrix(Matr _M);
		void SetAreas(int _nProcs, AreaRect[] _areas);
		void StartArea(int _nArea, int _nProc);
		void AddStripe(ScPointStripe _line);
		void CloseAreaPart(int _nArea, int _nProc);
		void CloseArea(int _nArea);
		void Close();
	}

	/// <summary>
	/// None is 0, so an unset ScannerType field reads as None.
	/// </summary>
	public enum ScannerType
	{
		None = 0,
		Spherical = 1,
		Spiral = 2,
	}

	public enum ThermoSensorConnectionType
	{
		Single = 0,
		Dual = 1,
		Multiple = 2,
	}

	public enum ThermoSensorRole
	{
		Laser = 0,
		Receiver = 1,
		RF = 2,
		Power = 3,
		Test = 4,
		RF0 = 5,
		RF1 = 6,
		RF2 = 7,
	}

	/// <summary>
	/// Values are explicit and not in ascending order. default(ThermoType) is 0, which no member
	/// has, so an unset field names no sensor type.
	/// </summary>
	public enum ThermoType
	{
		DS18S20 = 16,
		DS18B20 = 40,
		CYGNAL = 1,
	}

	/// <summary>
	/// An internal enum with the same name and values is declared in melvania.lib.RelPRV. Change
	/// both together.
	/// </summary>
	public enum TmlTransportType
	{
		RS232 = 0,
		Emb = 1,
		MCBsp = 2,
	}
}
