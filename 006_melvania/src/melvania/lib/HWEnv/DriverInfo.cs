/*
 * Reads the date and description of the driver installed for one fixed device interface GUID
 * through the Windows SetupAPI, and prints them to a TextWriter. getInfo opens the list of present
 * devices for the GUID, takes the first device, sets install flags so the installed driver is
 * chosen, builds that device's compatible-driver list and copies its first entry into the static
 * DriverInfoData. WriteDriverInfo calls getInfo and then reads that shared field, so the two must
 * run in this order. Because the result lives in one static object, concurrent calls overwrite
 * each other's data.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using melvania.lib.HWEnv;

namespace melvania.lib.HWEnv {
  public class DriverInfo {
    public DriverInfo() {}

    //Imports 
    [DllImport("setupapi.dll")]
    static extern IntPtr SetupDiGetClassDevsA (ref Guid ClassGuid, UInt32 Enumerator, IntPtr hwndParent, UInt32 Flags);
    [DllImport("setupapi.dll")]
    static extern bool SetupDiEnumDeviceInfo (IntPtr DeviceInfoSet, UInt32 MemberIndex, SP_DEVINFO_DATA DeviceInfoData);
    [DllImport("setupapi.dll")]
    static extern bool SetupDiDestroyDeviceInfoList(IntPtr DeviceInfoSet);
    [DllImport("setupapi.dll")]
    static extern bool SetupDiGetDeviceInstallParams(IntPtr DeviceInfoSet, SP_DEVINFO_DATA DeviceInfoData, [In, Out] SP_DEVINSTALL_PARAMS DeviceInstallParams);
    [DllImport("setupapi.dll")]
    static extern bool SetupDiSetDeviceInstallParams(IntPtr DeviceInfoSet, SP_DEVINFO_DATA DeviceInfoData, SP_DEVINSTALL_PARAMS DeviceInstallParams);
    [DllImport("setupapi.dll")]
    static extern bool SetupDiBuildDriverInfoList(IntPtr DeviceInfoSet, SP_DEVINFO_DATA DeviceInfoData, UInt32 DriverType);
    [DllImport("setupapi.dll")]
    static extern bool SetupDiEnumDriverInfo(IntPtr DeviceInfoSet, SP_DEVINFO_DATA DeviceInfoData, UInt32 DriverType, UInt32 MemberIndex, [In, Out] SP_DRVINFO_DATA DriverInfoData);

    /// <summary>
    /// Flag values passed to SetupAPI: DIGCF_* select which devices SetupDiGetClassDevsA returns,
    /// DI_FLAGSEX_* go into SP_DEVINSTALL_PARAMS.FlagsEx, and SPDIT_COMPATDRIVER selects the
    /// compatible-driver list.
    /// </summary>
    const int DIGCF_PRESENT = 0x2;
    const int DIGCF_INTERFACEDEVICE = 0x10;
    const int DI_FLAGSEX_ALLOWEXCLUDEDDRVS = 0x00000800;
    const int SPDIT_COMPATDRIVER = 0x00000002;
    const int DI_FLAGSEX_INSTALLEDDRIVER = 0x4000000;  //ex. FlagEx = 0x4008800 := DI_FLAGSEX_INSTALLEDDRIVER + DI_FLAGSEX_ALLOWEXCLUDEDDRVS

    //Structs 
    [StructLayout(LayoutKind.Sequential)]
    public class SP_DEVINFO_DATA {
      /// <summary>
      /// Must be set to the struct size the native side expects before the call, or the call fails;
      /// getInfo sets it to 28.
      /// </summary>
      public Int32 cbSize;
      public Guid ClassGuid; // Guid DONT_CARE := {00000000-0000-0000-0000-000000000000}; 	
      public Int32 DevInst; // DEVINST handle
      public ulong Reserved;
      }

    [StructLayout(LayoutKind.Sequential)]
    public class SP_DEVINSTALL_PARAMS {
      public Int32 cbSize;
      public Int32 Flags;
      public Int32 FlagsEx;
      public Int32 hwndParent;
      public Int32 InstallMsgHandler;
      public Int32 InstallMsgHandlerContext;
      public Int32 FileQueue;
      public Int32 ClassInstallReserved;
      public Int32 Reserved;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst=260)]
      public string DriverPath; //MAX_PATH = 260;
      }

    [StructLayout(LayoutKind.Sequential)]
    public class SP_DRVINFO_DATA {
      /// <summary>
      /// Preset to the size SetupAPI checks for this struct, so DriverInfoData can be passed
      /// without setting cbSize at each call.
      /// </summary>
      public Int32 cbSize = 796;
      public Int32 DriverType;
      public Int32 Reserved;      	  
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
      public string Description;  //was char Description [256];
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
      public string MfgName;  //was char MfgName [256];
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst=256)]
      public string ProviderName;  //was char ProviderName [256];
      public System.Runtime.InteropServices.ComTypes.FILETIME DriverDate;
      public Int64 DriverVersion; 
      }

      /// <summary>
      /// Shared result buffer: filled by SetupDiEnumDriverInfo in getInfo and read afterwards by
      /// WriteDriverInfo.
      /// </summary>
      static SP_DRVINFO_DATA DriverInfoData = new SP_DRVINFO_DATA();

      /// <summary>
      /// Returns true only when each SetupAPI step succeeds and DriverInfoData holds the first
      /// compatible driver of the first present device exposing the interface guid; any failed step
      /// returns false.
      /// </summary>
      public static bool getInfo (Guid guid)  //wraper method (for current device guid)
      { 
        SP_DEVINFO_DATA spDevInfoData = new SP_DEVINFO_DATA();
        SP_DEVINSTALL_PARAMS spDevInstParams = new SP_DEVINSTALL_PARAMS();
          // The two flags together ask for present devices that expose guid as a device interface,
          // not as a setup class.
          IntPtr hwDevInfoList = SetupDiGetClassDevsA(ref guid, 0, IntPtr.Zero, DIGCF_PRESENT | DIGCF_INTERFACEDEVICE);
		  // A failed call returns INVALID_HANDLE_VALUE, which reads as -1 here.
		  if (hwDevInfoList.ToInt32() == -1) return false;  //INVALID_HANDLE_VALUE
          
          spDevInfoData.cbSize = 28; //Important, because we need The DEVINST handle! 
          spDevInfoData.ClassGuid = Guid.Empty;

          // Index 0 takes only the first matching device; other devices with the same interface
          // are not examined.
          bool bRes = SetupDiEnumDeviceInfo(hwDevInfoList, 0, spDevInfoData); //doDEVINST is returned!
          if (!bRes) { //if failed, Cleanup&Destroy  
            SetupDiDestroyDeviceInfoList(hwDevInfoList);
      	    return false;
        	}                   
          // The install-params size is taken from the marshaled layout, not a hard-coded value.
          spDevInstParams.cbSize = Marshal.SizeOf(spDevInstParams);

          bRes = SetupDiGetDeviceInstallParams(hwDevInfoList, spDevInfoData, spDevInstParams);  // The spDevInstParams->DriverPath will be retured[here]! 
          if (!bRes) {
      	    return false;
        	}

          // The OR adds both bits: 0x4000000 | 0x800 gives 0x4000800 on top of any flags already
          // set, so the driver list built next is limited to the installed driver and may include
          // excluded drivers.
          spDevInstParams.FlagsEx |= (DI_FLAGSEX_INSTALLEDDRIVER + DI_FLAGSEX_ALLOWEXCLUDEDDRVS);	//or just 	DI_FLAGSEX_INSTALLEDDRIVER
 
          bRes = SetupDiSetDeviceInstallParams(hwDevInfoList, spDevInfoData, spDevInstParams); //FIX The spDevInstParams.FlagsEx; 	  		
          if (bRes) {
            // The flags must be written back before this call; SetupDiBuildDriverInfoList reads
            // them when it builds the list.
            bRes = SetupDiBuildDriverInfoList(hwDevInfoList, spDevInfoData, SPDIT_COMPATDRIVER);
            if (!bRes) {
              return false;
              }

            // Member index 0 copies only the first entry of the driver list into DriverInfoData.
            bRes = SetupDiEnumDriverInfo(hwDevInfoList, spDevInfoData, SPDIT_COMPATDRIVER, 0, DriverInfoData); //doDRIVERINFO is returned!; 
            if (!bRes) {
              return false;
              }
           return true;
    	    }
          return false;
      }//method getInfo 



      /// <summary>
      /// Writes a header, then either "Not found", an error message, or the driver date and
      /// description; returns true only in the last case. Exceptions are caught and reported to tw
      /// instead of being thrown.
      /// </summary>
      public static bool WriteDriverInfo (TextWriter tw) {
        tw.WriteLine ("Driver information:");
        try {
          if (! getInfo ( new Guid ("2efece59-aa19-417b-84ca-25d9459925ea") ) ) {   //KmLib_Driver_Guid - The GUID of the device interface
            tw.WriteLine ("Not found");
            return false;
            }
          // FILETIME holds two 32-bit halves; the high half is shifted up 32 bits and the low half
          // is cast through uint so it is not sign-extended, e.g. a low half of -1 adds
          // 4294967295, not -1.
          long n64 = ( ((long) DriverInfoData.DriverDate.dwHighDateTime) << 32 ) + (long)(uint) DriverInfoData.DriverDate.dwLowDateTime;
          // The 64-bit value counts 100-ns ticks since 1601 in UTC, which FromFileTimeUtc turns
          // into a DateTime.
          DateTime dt = DateTime.FromFileTimeUtc (n64);
          tw.WriteLine ("DriverDate    {0}", dt);
          tw.WriteLine ("Description    {0}", DriverInfoData.Description);
          } 
        catch(Exception e) {
          tw.WriteLine ("Error:    {0}", e.Message);
          return false; 
          }
        return true;
        }

  
      };//class
 }//melvania.lib.HWEnv namespace
