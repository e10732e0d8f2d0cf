/*
 * Core hardware types for the CBUS module bus: command codes, CBUS_EE address codes, status bits,
 * bus modes and a call status, register access modes, hardware version enums, a device descriptor
 * struct, and callback delegates for angles and device readiness.
 */
namespace melvania.sc.HWCore
{
    public enum AccessMode
    {
        NONE = 0,
        RW = 1,
        RO = 2,
        WO = 3,
        IGNORE = 4,
    }

    public delegate bool AngleCallback(int ctr, int time);

    public enum BAVersion
    {
        BA8301 = 0,
        BA8302 = 1,
        BA83_VV_10 = 2,
        BA87_V0 = 3,
        BA83_T2 = 4,
        BA87_T1 = 5,
        BA87_T0 = 6,
    }

    public enum BY73Version
    {
        BY7301 = 0,
        BY7302 = 1,
        BY7302_X = 2,
        BY73_T1 = 3,
        BY73_T2 = 4,
        BY73_TS = 5,
        BY73_T3 = 6,
        BY73_C = 7,
        BY74_A = 8,
        BY74_B = 9,
        BY74_C = 10,
    }

    /// <summary>
    /// Success is zero, so an unassigned CBUSStatus reads as Success.
    /// </summary>
    public enum CBUSStatus
    {
        Success = 0,
        Busy = 1,
        Error = 2,
        TimeOut = 3,
    }

    /// <summary>
    /// Values run from 1 to 76 without gaps in declaration order, plus DATA at 254. The WPRM codes
    /// are not contiguous: WPRM7 is 15 but WPRM8 is 25, so a parameter command cannot be computed
    /// as WPRM0 plus an index.
    /// </summary>
    public enum CBUS_CMD
    {
        QSTAT = 1,
        ACT0 = 2,
        ACT1 = 3,
        WEE = 4,
        REE = 5,
        ID = 6,
        RVAL = 7,
        WPRM0 = 8,
        WPRM1 = 9,
        WPRM2 = 10,
        WPRM3 = 11,
        WPRM4 = 12,
        WPRM5 = 13,
        WPRM6 = 14,
        WPRM7 = 15,
        VER = 16,
        RESTR = 17,
        WSIGS = 18,
        RSIGS = 19,
        RPGM = 20,
        RDAT = 21,
        DSCMD = 22,
        DSRST = 23,
        DSWBT = 24,
        WPRM8 = 25,
        WPRM9 = 26,
        WPRM10 = 27,
        WPRM11 = 28,
        WDAT = 29,
        WD8 = 30,
        CPGM = 31,
        WADR = 32,
        CEE = 33,
        WPGM = 34,
        JPGM = 35,
        ADCN = 36,
        ADCS = 37,
        ADCR = 38,
        MDBG0 = 39,
        MDBG1 = 40,
        WPRM12 = 41,
        WPRM13 = 42,
        WPRM14 = 43,
        WPRM15 = 44,
        WSTB = 45,
        RD8 = 46,
        FCPY = 47,
        GETBA = 48,
        RPRM = 49,
        DCPY = 50,
        ADCD = 51,
        TMPD = 52,
        REGD = 53,
        WPRM16 = 54,
        WPRM17 = 55,
        WPRM18 = 56,
        WPRM19 = 57,
        WPRM20 = 58,
        WPRM21 = 59,
        WPRM22 = 60,
        WPRM23 = 61,
        WPRM24 = 62,
        WPRM25 = 63,
        WPRM26 = 64,
        WPRM27 = 65,
        WPRM28 = 66,
        WPRM29 = 67,
        WPRM30 = 68,
        WPRM31 = 69,
        CMEAS = 70,
        RSTB = 71,
        CPUID = 72,
        SNSD = 73,
        DBGD = 74,
        ENB = 75,
        DSB = 76,
        DATA = 254,
    }

    /// <summary>
    /// Several names share a value: CALIB and PRM16 are both 0, and PRM24 and CYGNAL_TSENSOR are
    /// both 16, so ToString on 0 or 16 may give either name. PRM0 to PRM11 step by 2 from 32, PRM12
    /// to PRM15 step by 2 from 64, and PRM16 to PRM31 step by 2 from 0.
    /// </summary>
    public enum CBUS_EE
    {
        CALIB = 0,
        PRM0 = 32,
        PRM1 = 34,
        PRM2 = 36,
        PRM3 = 38,
        PRM4 = 40,
        PRM5 = 42,
        PRM6 = 44,
        PRM7 = 46,
        PRM8 = 48,
        PRM9 = 50,
        PRM10 = 52,
        PRM11 = 54,
        PRM12 = 64,
        PRM13 = 66,
        PRM14 = 68,
        PRM15 = 70,
        PRM16 = 0,
        PRM17 = 2,
        PRM18 = 4,
        PRM19 = 6,
        PRM20 = 8,
        PRM21 = 10,
        PRM22 = 12,
        PRM23 = 14,
        PRM24 = 16,
        PRM25 = 18,
        PRM26 = 20,
        PRM27 = 22,
        PRM28 = 24,
        PRM29 = 26,
        PRM30 = 28,
        PRM31 = 30,
        SN = 56,
        MyNumber = 62,
        OK = 63,
        BASE = 6656,
        CYGNAL_TSENSOR = 16,
    }

    public enum CBUS_MODE
    {
        CBUS_MD_STD = 0,
        CBUS_MD_WLST = 1,
        CBUS_MD_CLST = 2,
        CBUS_MD_EXT = 3,
    }

    public enum CBUS_PRM
    {
        VCSR = 9,
        TCSR = 10,
        ACSR = 14,
        /// <summary>
        /// 31 equals the highest WPRM and PRM suffix.
        /// </summary>
        MAXPRM = 31,
    }

    /// <summary>
    /// Each status is a distinct bit from 1 to 128, so one byte can hold several. Without [Flags],
    /// ToString on a mix such as ACT|EEOK (value 9) prints the number 9.
    /// </summary>
    public enum CBUS_STAT
    {
        ACT = 1,
        BSY = 2,
        MOD = 4,
        EEOK = 8,
        SNS1 = 16,
        NUM = 32,
        ERR = 64,
        TSNSOK = 128,
    }

    /// <summary>
    /// Eighteen bytes in all, laid out field for field like the standard USB device descriptor,
    /// with ushort vendor, product and version ids.
    /// </summary>
    public struct DEVICEDSCR
    {
        public byte length;
        public byte type;
        public byte spec_ver_minor;
        public byte spec_ver_major;
        public byte dev_class;
        public byte sub_class;
        public byte protocol;
        public byte max_packet;
        public ushort vendor_id;
        public ushort product_id;
        public ushort version_id;
        public byte mfg_str;
        public byte prod_str;
        public byte serialnum_str;
        public byte configs;
    }

    public delegate void DeviceStateChanged(INotifiable dev, bool ready);
}
