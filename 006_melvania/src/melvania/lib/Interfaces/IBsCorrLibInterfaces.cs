/*
 * Hardware description and configuration contracts for CBUS modules. They cover address and board
 * identifier codes, a numbered list of parameter names, module description interfaces, and setters
 * that push synthesiser, conversion, heterodyne and bit-generator settings for a frequency state.
 */
using System.IO;
using melvania.lib.Util;

namespace melvania.lib.Interfaces
{
	// ReSharper disable once InconsistentNaming
	public enum CBUS_A
	{
		/// <summary>
		/// The codes are explicit hexadecimal values and every known one fits in a byte (the
		/// highest is 0xfc), while UNKNOWN = 0x100 lies just outside that range, so it cannot
		/// collide with any of them.
		/// </summary>
		ADC = 0x2,
		S3DB0 = 0x3,
		S3DB1 = 0xc,
		S3DE = 0xf,
		S3DP = 0x12,
		S3DI = 0x30,
		S3DN = 0x33,
		S3DL2 = 0x39,
		S3DL0 = 0x3c,
		S3DL1 = 0x3f,
		S3DL3 = 0x42,
		S3DC2 = 0x45,
		TST0 = 0x4b,
		TST1 = 0x4e,
		TILT = 0x5b,
		S3DC = 0xc0,
		S3DO0 = 0xc3,
		S3DO1 = 0xcc,
		S3DC1 = 0xcf,
		S3DQ0 = 0xf0,
		S3DQ = 0xf3,
		PWR = 0xf7,
		LSFTY = 0xf9,
		S3DW = 0xfc,
		UNKNOWN = 0x100
	};

	// ReSharper disable once InconsistentNaming
	public enum CBUS_ID
	{
		/// <summary>
		/// Values are explicit and not contiguous, so a new identifier needs its own value; CLDR =
		/// 0xff is the highest. LSFTY is 0x42 here but CBUS_A.LSFTY is 0xf9, so a cast between the
		/// two enums does not map names.
		/// </summary>
		Unknown = 0x0,
		S3DBv20 = 0x1,
		S3DEv40 = 0x2,
		S3DEv41 = 0x3,
		S3DIv21 = 0x4,
		S3DLv54 = 0x5,
		S3DLv61 = 0x6,
		S3DNv30 = 0x7,
		S3DLv70 = 0x8,
		S3DOv20 = 0x9,
		S3DLv75 = 0xa,
		S3DQv61 = 0xd,
		S3DRv25 = 0xe,
		S3DWv20 = 0x15,
		S3DCv40 = 0x18,
		S3DOv30 = 0x1d,
		S3DCv41 = 0x1e,
		S3DCv42 = 0x1f,
		S3DQv62 = 0x21,
		S3DCv43 = 0x22,
		S3DLv77 = 0x24,
		S3DLv80 = 0x25,
		S3DCv80 = 0x26,
		S3DHv41x12 = 0x27,
		S3DEv50 = 0x28,
		S3DP_0 = 0x32,
		S3DP_1 = 0x33,
		S3DLv85_0 = 0x34,
		S3DLv85_1 = 0x35,
		S3DLv85_2 = 0x36,
		S3DQv70_0 = 0x37,
		S3DQv70_1 = 0x38,
		S3DPv48_0 = 0x39,
		S3DPv48_1 = 0x3a,
		S3DPv50_0 = 0x3b,
		S3DPv50_1 = 0x3c,
		BP05_1 = 0x3d,
		BX05 = 0x3e,
		MHZ210_0 = 0x3f,
		MHZ210_1 = 0x40,
		BW55 = 0x41,
		LSFTY = 0x42,  //id=0x42
		BP05_HV = 0x43,
		BW56 = 0x44,
		BL92_1 = 0x45,
		BR16_0 = 0x46,
		BR16_1 = 0x47,
		BR15_0 = 0x48,
		BR15_1 = 0x49,
		BT36 = 0x4a,
		BT38 = 0x4b,
		BW57 = 0x4c,  //BW57
		BX62 = 0x4d,
		BR17_0 = 0x4e,
		BR17_1 = 0x4f,
		BR17_2 = 0x50,
		BW58 = 0x51,
		BV30 = 0x52,
		BP06_1 = 0x53,
		BR18_0 = 0x54,
		BR18_1 = 0x55,
		BR18_2 = 0x56,
		BP06B_1 = 0x57,
		BP06B_0 = 0x58,
		BL93_0 = 0x59,
		BL93_1 = 0x5A, 
		BL92B_1 = 0x5b,
		BR17B_2 = 0x5c,
		BP05B_1 = 0x5d,
		BL93D_1 = 0x5e,
		BX62B = 0x5f,  
		BL93G_1 = 0x60,
		BL93C_1 = 0x61,
		BL93E_1 = 0x62,
		BL93F_1 = 0x63,
		BL93H_1 = 0x64,
		BX62C = 0x65,
		BW58B = 0x66,
		BL95_0 = 0x67,
		BL95G_1 = 0x68,
		BL95H_1 = 0x69,
		BL92H_1 = 0x6a,
		BX61C = 0x6b,
		BL94H_1 = 0x6c,
		BT3804 = 0x6d,
		BM01 = 0x6e,
		BK01 = 0x6f,
		BM01T = 0x70,
		BW61 = 0x71,
		BX63C = 0x72,
		BK02 = 0x73,
		BX63B = 0x74,
		BX65C = 0x75,
		BX65B = 0x76,
		BX66C = 0x79,
		BX66B = 0x7A,
		BA87 = 0x7e,
		BR19_0 = 0x7f,
		BR19_1 = 0x80,
		BR19_2 = 0x81,
		BP07A = 0x82,
		BP07B = 0x83,
		BW62 = 0x85,
		BX59C = 0x86,
		BX59B = 0x87,
		BM02 = 0x88,
		BL96 = 0x8A,
		CLDR = 0xff
	};

	public enum CBUSParams // ReSharper disable once InconsistentNaming
	{
		/// <summary>
		/// There are no explicit values, so members are numbered 0 to 25 in declaration order, e.g.
		/// Generic is 10 and C_A0 is 17; inserting or reordering a member shifts every later
		/// number.
		/// </summary>
		E_V,
		L0_A,
		L0_P0,
		L0_P1,
		L1_A,
		L1_P0,
		L1_P1,
		Q_P,
		Q_K,
		P1_A,
		Generic,
		L2_A,
		L3_A,
		L0_B,
		L0_R,
		L1_B,
		A_0,
		C_A0, C_A1, C_A2, C_A3,
		Q_L, Q_M, Q_S, Q_D, Q_W
	}

	public interface ICBUSModuleDescription : IModuleDescription
	{	IProcessorDescr ProcessorDescr { get; }
	}

	public delegate void GeneralHandler();

	public delegate void GeneralStringHandler(string _s);

	public interface IFBDescription
	{	string Role { get; }
		bool Enabled { get; }
	}

	/// <summary>
	/// Declares Role and Enabled itself instead of inheriting IFBDescription, so an implementer
	/// cannot be used as an IFBDescription unless it lists both interfaces.
	/// </summary>
	public interface IDeflectionModuleDescription : IModuleDescription
	{	string Role { get; }
		bool Enabled { get; }
		IDeflectionParameters DeflectionParameters { get; }
	}

	/// <summary>
	/// Extends three description interfaces, so an implementer must satisfy all of them as well as
	/// returning oscillators and filter ranges.
	/// </summary>
	public interface IFSynthStationDescriptionEx : IFSynthStationDescription, IStationDescription, IParamsDescription
	{	IOscillator[] GetOscillators();
		IFilterRange[] GetFilterRanges();
	}

	public interface IFBCBUSDataStreamDescription : IFBDescription
	{	string PacketId { get;}
	}

	public interface IBY73ModuleDescription : IModuleDescription
	{	string BoardVer { get; }
		int MaintCode { get; }
	}
	public interface IBA83ModuleDescription : IModuleDescription
	{	string BoardVer { get; }
		string XilConv { get; }
		string XilDump { get; }
		double Fcrystal { get; }
		CONVMODE ConvMode { get; }
	}
	public interface IFixedRayDeflectorSetter : IRayDeflectorSetter
	{	void Close();
	}

	public interface ICamera
	{	string Name { get; }
		TextWriter Log { get; set; }
		string FilesDirectory { get; set; }
	}

	public enum CONVMODE
	{
		A0,
		C1,
		C2,
		C4,
		C5,
		C7
	}

	/// <summary>
	/// Exclusive is 0 and Concurrent is 1, so default(Activity) is Exclusive.
	/// </summary>
	public enum Activity
		{ Exclusive, Concurrent}

	/// <summary>
	/// Adds synthesiser, divider, low-frequency and conversion settings to IFreqStateSetter; the HF
	/// conversion call takes two ADC values where the LF call takes one.
	/// </summary>
	public interface IFreqStateSetterH : IFreqStateSetter
	{	void SetSynthParams(int MS, int MH, int MR);
		void SetSynthDivider(int RDA);
		void SetLowFreqParams(int RDB, bool active);
		void SetLFConvParams(int ID, int WindowLength, int NPeriods, int ADC);
		void SetHFConvParams(int _ID, int _WindowLength, int _NPeriods, int _ADC0, int _ADC1);
	}

	/// <summary>
	/// Adds common, conversion, heterodyne and bit-generator settings; SetBitGenParams takes
	/// NPeriods and Coeffs as arrays alongside a scalar NFreq.
	/// </summary>
	public interface IFreqStateSetterBR18 : IFreqStateSetter
	{	void SetCommonData(double MainFreq, int RDA, int WindowLength);
		void SetConvParams(int ID, int NPeriods);
		void SetHeterodyneParams(int ID, int M, int R, int K, int Osc);
		void SetBitGenParams(int RateCoeff, int LSeq, int NFreq, string GenType, int[] NPeriods, double[] Coeffs, string BitSeq);
	}
}
