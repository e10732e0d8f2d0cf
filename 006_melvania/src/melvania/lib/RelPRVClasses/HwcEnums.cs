using System;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace melvania.lib.RelPRVClasses
{
    [Serializable]
    [GeneratedCode("xsd", "2.0.50727.1432")]
    [XmlType(Namespace = "hwc")]
    public enum CBUS_ID_Type
    {
        Unknown = 0,
        S3DBv20 = 1,
        S3DEv40 = 2,
        S3DEv41 = 3,
        S3DIv21 = 4,
        S3DLv54 = 5,
        S3DLv61 = 6,
        S3DNv30 = 7,
        S3DLv70 = 8,
        S3DOv20 = 9,
        S3DLv75 = 10,
        S3DQv61 = 11,
        S3DRv25 = 12,
        S3DWv20 = 13,
        S3DCv40 = 14,
        S3DOv30 = 15,
        S3DCv41 = 16,
        S3DCv42 = 17,
        S3DQv62 = 18,
        S3DCv43 = 19,
        S3DLv77 = 20,
        S3DLv80 = 21,
        S3DCv80 = 22,
        S3DHv41x12 = 23,
        S3DEv50 = 24,
        S3DP_0 = 25,
        S3DP_1 = 26,
        S3DLv85_0 = 27,
        S3DLv85_1 = 28,
        S3DLv85_2 = 29,
        S3DQv70_0 = 30,
        S3DQv70_1 = 31,
        S3DPv48_0 = 32,
        S3DPv48_1 = 33,
        S3DPv50_0 = 34,
        S3DPv50_1 = 35,
        BP05_1 = 36,
        BX05 = 37,
        MHZ210_0 = 38,
        MHZ210_1 = 39,
        BW55 = 40,
        BX61 = 41,
        LSFTY = 42,
        BP05_HV = 43,
        BW56 = 44,
        BL92_1 = 45,
        BR16_0 = 46,
        BR16_1 = 47,
        BR15_0 = 48,
        BR15_1 = 49,
        BT36 = 50,
        BT38 = 51,
        BW57 = 52,
        BX62 = 53,
        BR17_0 = 54,
        BR17_1 = 55,
        BR17_2 = 56,
        BR19_0 = 57,
        BR19_1 = 58,
        BR19_2 = 59,
        BW58 = 60,
        BP06_1 = 61,
        BR18_0 = 62,
        BR18_1 = 63,
        BR18_2 = 64,
        BP06B_1 = 65,
        BP06B_0 = 66,
        BL93_0 = 67,
        BL93_1 = 68,
        BL92B_1 = 69,
        BR17B_2 = 70,
        BP05B_1 = 71,
        BL93D_1 = 72,
        BX62B = 73,
        BL93G_1 = 74,
        BL93C_1 = 75,
        BL93E_1 = 76,
        BL93F_1 = 77,
        BL93H_1 = 78,
        BX62C = 79,
        BW58B = 80,
        BL95_0 = 81,
        BL96 = 82,
        BL95G_1 = 83,
        BL95H_1 = 84,
        BL92H_1 = 85,
        BX61C = 86,
        BL94H_1 = 87,
        BT3804 = 88,
        BM01 = 89,
        BK01 = 90,
        BM01T = 91,
        BM02 = 92,
        BW61 = 93,
        BX63C = 94,
        BK02 = 95,
        BX59B = 96,
        BX59C = 97,
        BX63B = 98,
        BX65C = 99,
        BX65B = 100,
        BX66C = 101,
        BX66B = 102,
        [XmlEnum("BX59C")]
        BX59C1 = 103,
        [XmlEnum("BX59B")]
        BX59B1 = 104,
        BP07A = 105,
        BP07B = 106,
        CLDR = 107,
        BW62 = 108,
        BA87 = 109,
    }

    [Serializable]
    [XmlType(Namespace = "hwc")]
    [GeneratedCode("xsd", "2.0.50727.1432")]
    public enum DeflectionSystemIdentificationType
    {
        None = 0,
        Spherical = 1,
    }

    [Serializable]
    [XmlType(Namespace = "hwc")]
    [GeneratedCode("xsd", "2.0.50727.1432")]
    public enum FBRole
    {
        Receiver = 0,
        Laser = 1,
    }

    [Serializable]
    [GeneratedCode("xsd", "2.0.50727.1432")]
    [XmlType(Namespace = "hwc")]
    public enum FanRole
    {
        MotorFan = 0,
        OpticalFan = 1,
    }

    [Serializable]
    [GeneratedCode("xsd", "2.0.50727.1432")]
    [XmlType(Namespace = "hwc")]
    public enum MODULE_ADDR_Type
    {
        S3DC2 = 0,
        S3DC1 = 1,
        S3DC = 2,
        S3DO0 = 3,
        S3DO1 = 4,
        S3DE = 5,
        S3DL0 = 6,
        S3DL1 = 7,
        S3DL2 = 8,
        S3DL3 = 9,
        TST0 = 10,
        TST1 = 11,
        TILT = 12,
        S3DP = 13,
        S3DQ = 14,
        S3DQ0 = 15,
        LSFTY = 16,
        S3DN = 17,
        PWR = 18,
        INCLINOMETER = 19,
        ADC = 20,
    }

    [Serializable]
    [GeneratedCode("xsd", "2.0.50727.1432")]
    [XmlType(Namespace = "hwc")]
    public enum MODULE_PROTOCOL_Type
    {
        CBUS_REV45 = 0,
    }

    [Serializable]
    [XmlType(Namespace = "hwc")]
    [GeneratedCode("xsd", "2.0.50727.1432")]
    public enum MODULE_STRUCTURE_Type
    {
        CBUS_Module = 0,
    }

    [Serializable]
    [GeneratedCode("xsd", "2.0.50727.1432")]
    [XmlType(Namespace = "hwc")]
    public enum ModuleNameType
    {
        Laser_1 = 0,
        Laser_2 = 1,
        Laser_2B = 2,
        Laser_2C = 3,
        Laser_2D = 4,
        Laser_2E = 5,
        Laser_2F = 6,
        Laser_2G = 7,
        Laser_3 = 8,
        Contr_0 = 9,
        Contr_1 = 10,
        HV_1 = 11,
        RF_Module_2B = 12,
        RF_Module_2 = 13,
        RF_Module_1 = 14,
        Receiver_2 = 15,
        Receiver_1 = 16,
        Receiver_1B = 17,
        Receiver_BP07 = 18,
        BX61 = 19,
        BX62 = 20,
        BW55 = 21,
        BW56 = 22,
        BW57 = 23,
        BW58 = 24,
        BW58B = 25,
        BW61 = 26,
        BW62 = 27,
        BT36 = 28,
        BT38 = 29,
        BK02 = 30,
        RF_Module_BR15 = 31,
        RF_Module_BR16 = 32,
        RF_Module_BR17 = 33,
        RF_Module_BR17B = 34,
        RF_Module_BR18 = 35,
        RF_Module_BR19 = 36,
        Cross_Module_2 = 37,
        Cross_Module_3 = 38,
        Cross_Module_4 = 39,
        BA87CBUS = 40,
    }

    [Serializable]
    [GeneratedCode("xsd", "2.0.50727.1432")]
    [XmlType(Namespace = "corr")]
    public enum OpticsType
    {
        HemiSpherical = 0,
        Spiral = 1,
        Prismatic = 2,
    }

    [Serializable]
    [XmlType(Namespace = "hwc")]
    [GeneratedCode("xsd", "2.0.50727.1432")]
    public enum OscActivityType
    {
        Concurrent = 0,
        Exclusive = 1,
    }

    [Serializable]
    [GeneratedCode("xsd", "2.0.50727.1432")]
    [XmlType(Namespace = "hwc")]
    public enum OscBrandType
    {
        ZCOMM = 0,
        Si4133 = 1,
    }

    [Serializable]
    [GeneratedCode("xsd", "2.0.50727.1432")]
    [XmlType(Namespace = "hwc")]
    public enum OscIDType
    {
        Osc0 = 0,
        Osc1 = 1,
    }

    [Serializable]
    [GeneratedCode("xsd", "2.0.50727.1432")]
    [XmlType(Namespace = "hwc")]
    public enum OscRoleType
    {
        Signal = 0,
        Heterodyne = 1,
    }

    [Serializable]
    [GeneratedCode("xsd", "2.0.50727.1432")]
    [XmlType(Namespace = "hwc")]
    public enum PacketId
    {
        Inclinometer = 0,
        Inclinometer1 = 1,
    }

    [Serializable]
    [XmlType(Namespace = "hwc")]
    [GeneratedCode("xsd", "2.0.50727.1432")]
    public enum ProcessingClassType
    {
        [XmlEnum("..\\Processing\\ViLong.prp")]
        ProcessingViLongprp = 0,
        [XmlEnum("..\\Processing\\ViShort.prp")]
        ProcessingViShortprp = 1,
    }

    [Serializable]
    [GeneratedCode("xsd", "2.0.50727.1432")]
    public enum ZENDENIXClassTypes
    {
        CommunicationOnly = 0,
        RangeUnit = 1,
        DeflectionOnly = 2,
        CompleteScanner = 3,
    }

    [Serializable]
    [XmlType(Namespace = "hwc")]
    [GeneratedCode("xsd", "2.0.50727.1432")]
    public enum SpiralMotorRole
    {
        MotorX = 0,
        MotorY = 1,
    }

    [Serializable]
    [XmlType(Namespace = "hwc")]
    [GeneratedCode("xsd", "2.0.50727.1432")]
    public enum StreamRole
    {
        Inclinometer = 0,
        Inclinometer1 = 1,
    }

    [Serializable]
    [XmlType(Namespace = "hwc")]
    [GeneratedCode("xsd", "2.0.50727.1432")]
    public enum SynthTypes
    {
        ZCOMM = 0,
    }

    [Serializable]
    [GeneratedCode("xsd", "2.0.50727.1432")]
    [XmlType(Namespace = "hwc")]
    public enum TSRole
    {
        RF = 0,
        RFV = 1,
        RF2 = 2,
        Receiver = 3,
        Laser = 4,
        Power = 5,
        Test = 6,
        ADCBA = 7,
    }

    [Serializable]
    [XmlType(Namespace = "hwc")]
    [GeneratedCode("xsd", "2.0.50727.1432")]
    public enum TmlTransportType
    {
        Emb = 0,
        MCBsp = 1,
    }
}
