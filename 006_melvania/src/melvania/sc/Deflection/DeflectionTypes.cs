/*
 * Types for the deflection hardware layer: enums for axes and motor states, numeric codes for
 * parameters and values, and interfaces for motor axes, encoders, Hall emulation, angle
 * notification and a byte-level transport. The spherical deflection exposes a pan axis and a
 * mirror axis as IMotorAxis, while the single-axis and pan variants extend IMotorAxis directly.
 */
namespace melvania.sc.Deflection
{
    /// <summary>
    /// No member is zero, so default(AngularData) matches no named value.
    /// </summary>
    public enum AngularData
    {
        Encoder = 1,
    }

    public enum DeflectionAxis
    {
        Pan = 0,
        Mirror = 1,
    }

    /// <summary>
    /// The codes are not contiguous and none of them is zero, so a default value matches no member.
    /// </summary>
    public enum EMBDeflection
    {
        FS0W0 = 11,
        FS0W1 = 12,
        TXDA = 61,
        RXDA = 62,
        TXDB = 63,
        RXDB = 64,
        AMX = 65,
        AMY = 66,
        ANGX = 67,
        ANGY = 68,
        TOTAL = 76,
    }

    public interface IAngleNotification
    {
        bool NotificationSupported { get; set; }
        double NotificationAngle { get; set; }
        void OnAngle();
    }

    public interface IAxisHallEmulation
    {
        uint HEOFFSET { get; set; }
        ushort SSEL { get; set; }
        ushort ISTEP { get; set; }
        melvania.sc.HWCore.RegisterHESTEP.HallPhase HALL { get; set; }
        SingleBit HEFORCE { get; set; }
    }

    public interface IDeflectionPan : melvania.sc.ScanLib.IMotorAxis
    {
        double[] GetRotationRange();
    }

    public interface IDeflectionScan1Axis : melvania.sc.ScanLib.IDeflectionScan, melvania.sc.ScanLib.IMotorAxis
    {
        void SetScanSector(double _sector);
    }

    public interface IDeflectionSpherical : melvania.sc.ScanLib.IDeflectionScan
    {
        melvania.sc.ScanLib.IMotorAxis PanAxis { get; }
        melvania.sc.ScanLib.IMotorAxis MirrorAxis { get; }
        bool MovePanTo(double ang);
        bool DetailedLog { get; set; }
    }

    public interface IEncoder
    {
        uint CurrentPosition { get; }
        void Reset();
        uint CountsPerRevolution { get; }
        void InitializeHardware();
        void ZeroCounter();
        void ZeroCounter2();
        string Name { get; }
        double TmlCircle { get; }
        int EncCircle { get; }
    }

    /// <summary>
    /// Byte transport: Write takes one byte, Read returns only a bool, and the byte itself is
    /// exposed through the Data property.
    /// </summary>
    public interface ITmlTransport
    {
        void Write(byte x);
        bool Read();
        byte Data { get; }
        bool Open();
        void Close();
        void Clear();
        string Id { get; }
        int DebugMode { get; set; }
        bool DetailedLog { get; set; }
    }

    public enum MotorState
    {
        Unknown = 0,
        Blocked = 1,
        Off = 2,
        On = 3,
        Run = 4,
    }

    /// <summary>
    /// Clear and Set are 0 and 1, so casting to int gives the bit value directly.
    /// </summary>
    public enum SingleBit
    {
        Clear = 0,
        Set = 1,
    }

    /// <summary>
    /// Declaration order is not numeric order; for example, SATS (619) is listed before IMAXP
    /// (614), so sort by value before relying on sequence.
    /// </summary>
    public enum TmlParam
    {
        NONE = 0,
        KPP = 606,
        SFTKPP = 607,
        KIP = 608,
        SFTKIP = 609,
        KDP = 610,
        SFTKDP = 611,
        KDFP = 612,
        SATP = 613,
        SATS = 619,
        IMAXP = 614,
        IMAXS = 620,
        POSOKLIM = 874,
        TONPOSOK = 875,
        IDRSTEP = 635,
    }

    /// <summary>
    /// Also out of order: CACC (674) is listed before CSPD (672), and MER (2300) falls between
    /// CAPPOS (700) and SRL (2318).
    /// </summary>
    public enum TmlValue
    {
        CACC = 674,
        CSPD = 672,
        CPOS = 670,
        APOS = 552,
        ASPD = 556,
        IQ = 560,
        IA = 569,
        IB = 570,
        IC = 572,
        MSR = 776,
        PCR = 771,
        UQREF = 562,
        UAREF = 566,
        UBREF = 567,
        UCREF = 568,
        SPDERR = 558,
        POSERR = 554,
        IMAXPROT = 663,
        THETA = 548,
        ELPOS = 545,
        CAPPOS = 700,
        MER = 2300,
        SRL = 2318,
        SRH = 2319,
        MCR = 777,
        REFTST = 641,
        RINCTST = 640,
        THTST = 642,
        TINCTST = 643,
    }
}
