/*
 * Tells whether a scanner device interface is present by asking the Windows SetupAPI for
 * interfaces of two interface class GUIDs, trying the newer one first. SelectUsbDevice opens a
 * device information set for one class, enumerates its first interface and requests its detail
 * data. Once the set is open, it releases it on every path, and it records the class that
 * succeeded in GUIDSelected. SP_DEVICE_INTERFACE_DATA is the managed layout handed to the
 * enumeration call.
 */
using System;
using System.Runtime.InteropServices;
using SP_DEVICE_INTERFACE_DETAIL_DATA = melvania.sc.HWCore.SetupApi.SP_DEVICE_INTERFACE_DETAIL_DATA;


namespace norlania.lib.system
{
    /// <summary>
    /// Gets info about the state of the Usb devices.
    /// </summary>
    public class Usb : IUsb
    {
       
        internal static Guid GUIDClassImagingDEvices = new Guid("{6bdd1fc6-810f-11d0-bec7-08002be2092f}");

         ///<summary>The old interface of scanner. It's no present in device manager, dispite of the shail and the scanner are active.</summary>
        internal static Guid GUIDScanner0 = new Guid("{3d9e57ab-d854-4ed5-ab94-05934e361783}"); //IMPU + STI

        ///<summary>The new interface of scanner is shown in device manager as a class</summary>
        internal static Guid GUIDScanner1 = new Guid("{95b80895-a54c-4157-9ddc-28da9b53add6}");

        #region WinApi

        [DllImport("setupapi.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int SetupDiGetDeviceInterfaceDetail(
                                        IntPtr DeviceInfoSet,
                                        SP_DEVICE_INTERFACE_DATA DeviceInterfaceData,
                                        [In][Out] SP_DEVICE_INTERFACE_DETAIL_DATA DeviceInterfaceDetailData,
                                        Int32 DeviceInterfaceDetailDataSize,
                                        IntPtr RequiredSize,
                                        IntPtr DeviceInfoData);

        /// <summary>
        /// The class GUID is passed as its 16 bytes from Guid.ToByteArray, which match the native
        /// GUID layout.
        /// </summary>
        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern IntPtr SetupDiGetClassDevs(
                                      byte[] ClassGuid,
                                      IntPtr Enumerator,
                                      IntPtr hwndParent,
                                      uint Flags);
       
        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern int SetupDiDestroyDeviceInfoList(IntPtr hdevinfo);

        [DllImport("setupapi.dll", SetLastError = true)]
        private static extern int SetupDiEnumDeviceInterfaces(
                             IntPtr DeviceInfoSet,
                             IntPtr DeviceInfoData,
                             byte[] InterfaceClassGuid,
                             uint MemberIndex,
                             SP_DEVICE_INTERFACE_DATA DeviceInterfaceData);
       
        #endregion

        /// <summary>
        /// Holds the class whose interface was found by the last successful SelectUsbDevice call.
        /// </summary>
        private Guid GUIDSelected;

        /// <summary>
        /// Stops at the first class that yields an interface, so the older class is probed only
        /// when the newer one finds none.
        /// </summary>
        public bool IsScannerPresent()
        {
            if(SelectUsbDevice(GUIDScanner1))
                return true;
            else if(SelectUsbDevice(GUIDScanner0))
                return true;
            else 
                return false;
        }

        private bool SelectUsbDevice(Guid DeviceInterfaceGUID)
        {
            UInt32 MemberIndex = 0;
            Boolean Result = false;
            // Copying through a byte array yields an equal Guid; its bytes are what the native
            // calls receive.
            Guid guidDeviceInterface = new Guid(DeviceInterfaceGUID.ToByteArray());
            byte[] bGuidDeviceInterface = guidDeviceInterface.ToByteArray();
            // Opens a device information set for the class. After the handle check below, it is
            // released by SetupDiDestroyDeviceInfoList on every path.
            IntPtr hDeviceInfoSet = SetupDiGetClassDevs(
               bGuidDeviceInterface,
               IntPtr.Zero,
               IntPtr.Zero,
               18);// 0x00000002 | 0x00000010);
            // A handle of -1 is INVALID_HANDLE_VALUE, so the call failed and there is nothing to
            // release.
            if (hDeviceInfoSet == (IntPtr)(-1)) return Result;

            SP_DEVICE_INTERFACE_DATA oInterfaceData =
                                            new SP_DEVICE_INTERFACE_DATA();
            SP_DEVICE_INTERFACE_DETAIL_DATA oDetailData =
                                            new SP_DEVICE_INTERFACE_DETAIL_DATA();

            // Only index 0 is queried, so only the first interface of the class is considered; a
            // non-zero return means that interface exists.
            int iResult = SetupDiEnumDeviceInterfaces(
                        hDeviceInfoSet,
                        IntPtr.Zero,
                        bGuidDeviceInterface,
                        MemberIndex,
                        oInterfaceData);


            if (iResult != 0)
            {
                // RequiredSize and DeviceInfoData are passed as null, and the buffer size is the
                // marshaled size of oDetailData. Success here is taken as the device being
                // present.
                iResult = SetupDiGetDeviceInterfaceDetail(
                                             hDeviceInfoSet, oInterfaceData,
                                             oDetailData,
                                             Marshal.SizeOf(oDetailData),
                                             IntPtr.Zero, IntPtr.Zero);
                if (iResult != 0)
                {
                    GUIDSelected = DeviceInterfaceGUID;
                    Result = true; 
                }
            }
            SetupDiDestroyDeviceInfoList(hDeviceInfoSet);
            return Result;
        }
    }

    /// <summary>
    /// Pack = 1 keeps the fields unpadded; g1..g4 hold the interface class GUID as four 32-bit
    /// words.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal class SP_DEVICE_INTERFACE_DATA
    {
        public Int32 cbSize;
        public uint g1;
        public uint g2;
        public uint g3;
        public uint g4;
        public UInt32 Flags;
        public unsafe UInt32* Reserved;

        public SP_DEVICE_INTERFACE_DATA()
        {
            // SetupAPI checks cbSize against the structure size, so the constructor sets it to the
            // marshaled size.
            cbSize = Marshal.SizeOf(this);
        }
    }
}
