/*
 * Declares setupapi calls and their marshalled structures for finding device interfaces:
 * SetupDiGetClassDevs opens a device list for a class GUID, SetupDiEnumDeviceInterfaces walks it
 * by MemberIndex, SetupDiGetDeviceInterfaceDetail yields each interface's DevicePath, and
 * SetupDiDestroyDeviceInfoList frees the list.
 */
using System;
using System.Runtime.InteropServices;

namespace melvania.sc.HWCore
{
	/// <summary>
	/// Summary description for SetupApi.
	/// </summary>
	public class SetupApi
	{
		[DllImport("setupapi.dll", SetLastError=true, CharSet=CharSet.Unicode)]
		public static extern int SetupDiGetDeviceInterfaceDetail(
			IntPtr DeviceInfoSet,
			SP_DEVICE_INTERFACE_DATA DeviceInterfaceData,
			[Out] [In] SP_DEVICE_INTERFACE_DETAIL_DATA DeviceInterfaceDetailData,
			int DeviceInterfaceDetailDataSize,
			IntPtr RequiredSize,
			IntPtr DeviceInfoData
			);

		[DllImport("setupapi.dll", SetLastError=true)]
		public static extern IntPtr SetupDiGetClassDevs(
			byte[] ClassGuid,
			IntPtr Enumerator,
			IntPtr hwndParent,
			uint Flags
			);

		[DllImport("setupapi.dll", SetLastError=true)]
		public static extern int SetupDiDestroyDeviceInfoList(
			IntPtr hdevinfo
			);

		[DllImport("setupapi.dll", SetLastError=true)]
		public static extern int SetupDiEnumDeviceInterfaces(
			IntPtr DeviceInfoSet,
			IntPtr DeviceInfoData,
			byte[] InterfaceClassGuid,
			uint MemberIndex,
			SP_DEVICE_INTERFACE_DATA DeviceInterfaceData
			);



		[StructLayout(LayoutKind.Sequential,Pack=1)]
		public class SP_DEVICE_INTERFACE_DATA
		{
			public int cbSize;
			public uint g1, g2, g3, g4;
			public uint Flags;
			public unsafe uint * Reserved;


			public SP_DEVICE_INTERFACE_DATA()
			{
				// With Pack=1 the fields add up to 28 bytes where pointers are 4 bytes and 32
				// where they are 8.
				cbSize = Marshal.SizeOf(this);
			}
		} //SP_DEVICE_INTERFACE_DATA;

		[StructLayout(LayoutKind.Sequential,Pack=1,CharSet=CharSet.Unicode)]
		public class SP_DEVICE_INTERFACE_DETAIL_DATA
		{
			public int cbSize;

			[MarshalAs(UnmanagedType.ByValTStr,SizeConst=262)]
			public string DevicePath;


			public SP_DEVICE_INTERFACE_DETAIL_DATA()
			{ Init(); }

			public unsafe void Init()
			{
				// The native header must report 6 bytes in a 32-bit process and 8 in a 64-bit one,
				// not the size of this managed class with its path buffer.
				cbSize = (sizeof(UInt32*) == 4) ?6 :8;
			}

		} //SP_DEVICE_INTERFACE_DETAIL_DATA;
	}
}
