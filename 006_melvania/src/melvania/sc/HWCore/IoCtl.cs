/*
 * Builds Windows device I/O control codes for the USB adapter driver by packing device type,
 * access, function and transfer method into one 32-bit value.
 */
using System;

namespace melvania.sc.HWCore
{
	/// <summary>
	/// Summary description for IoCtl.
	/// </summary>
	public class IoCtl
	{
		private const UInt32 FILE_DEVICE_UNKNOWN = 0x00000022;


		private const UInt32 IOCTL_ADAPT_INDEX = 0x00;

		private const UInt32 METHOD_BUFFERED   = 0x00;
		private const UInt32 METHOD_IN_DIRECT  = 0x01;
		private const UInt32 METHOD_OUT_DIRECT = 0x02;
		private const UInt32 METHOD_NEITHER = 0x03;

		private const UInt32 FILE_ANY_ACCESS     = 0x00;
		private const UInt32 FILE_SPECIAL_ACCESS = FILE_ANY_ACCESS;
		private const UInt32 FILE_READ_ACCESS    = 0x0001;    // file & pipe
		private const UInt32 FILE_WRITE_ACCESS   = 0x0002;    // file & pipe

		public static UInt32 CTL_CODE(UInt32 DeviceType, UInt32 Function,UInt32 Method,UInt32 Access)
		{
			// Device type fills bits 16 and up, access bits 14-15, function bits 2-13 and method
			// bits 0-1; for example 0x22 with function 0x0e, buffered, any access gives
			// 0x00220038.
			return ((DeviceType << 16) | (Access << 14) | (Function << 2) | Method);
		}

		public static UInt32 IOCTL_ADAPT_SET_TRANSFER_SIZE{get{return CTL_CODE(FILE_DEVICE_UNKNOWN,  0x0e, METHOD_BUFFERED, FILE_ANY_ACCESS);}}
		/// <summary>
		/// Function 0x08 packs to 0x00220020, and 0x09 below packs to 0x00220024; each property
		/// rebuilds its code on every read.
		/// </summary>
		public static UInt32 IOCTL_ADAPT_SEND_EP0_CONTROL_TRANSFER {get{return CTL_CODE(FILE_DEVICE_UNKNOWN,  0x08, METHOD_BUFFERED, FILE_ANY_ACCESS);}}
		public static UInt32 IOCTL_ADAPT_SEND_NON_EP0_TRANSFER {get{return CTL_CODE(FILE_DEVICE_UNKNOWN,  0x09, METHOD_BUFFERED, FILE_ANY_ACCESS);}}
	}
}
