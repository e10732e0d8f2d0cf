/*
 * Wraps Win32 file-open and device-enumeration constants in typed uint enums so callers pass named
 * values; DIGCF flags combine by OR, with present device interfaces giving 0x12.
 */
namespace melvania.sc.HWCore
{
    // The values are FileUtilsUSB's constants.
    public enum FILE_ACCESS : uint { GENERIC_READ = FileUtilsUSB.GENERIC_READ, GENERIC_WRITE = FileUtilsUSB.GENERIC_WRITE }
    public enum FILE_SHARE : uint { FILE_SHARE_READ = FileUtilsUSB.FILE_SHARE_READ, FILE_SHARE_WRITE = FileUtilsUSB.FILE_SHARE_WRITE }
    public enum FILE_CREATION : uint { OPEN_EXISTING = FileUtilsUSB.OPEN_EXISTING }
    public enum FILE_FLAG : uint { FILE_FLAG_OVERLAPPED = FileUtilsUSB.FILE_FLAG_OVERLAPPED }
    // SetupDiGetClassDevs flags
    public enum DIGCF : uint { DIGCF_PRESENT = 0x00000002, DIGCF_DEVICEINTERFACE = 0x00000010 }
}
