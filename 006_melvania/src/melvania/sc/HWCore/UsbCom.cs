using System;
using System.Threading; 
using System.Runtime.InteropServices; 

namespace melvania.sc.HWCore
{
    #region comments
    #pragma warning disable 1591
    /// <summary>
    /// Low-level communication with USB (Universal Serial Bus)
    /// </summary>
    #endregion
    public abstract class UsbCom : IUSB0
    {
        #region implementation
        #region private constants
        private const uint MaxPacketLength = 512;
        #endregion
        #region private data
        /// <summary>
        /// The handle is static, so every UsbCom instance shares one device; Free on any instance
        /// closes it for all.
        /// </summary>
        static IntPtr udev = IntPtr.Zero; // device handle
        static readonly IntPtr InvHandle = new IntPtr(-1); // Constant returned if the device does not exist
        public static Guid m_ClassGUID = new Guid("{6bdd1fc6-810f-11d0-bec7-08002be2092f}");
        public static Guid DeviceInterfaceGUIDNew = new Guid("{95b80895-a54c-4157-9ddc-28da9b53add6}");
        private readonly Guid m_DeviceInterfaceGUID = DeviceInterfaceGUIDNew;
        #endregion
        #region Abstarct
        public abstract int ControlTransfer(int type, int req, int value, int index, ref uint len, byte[] data);
        public abstract int WritePipe(byte pipe, byte[] data,uint len, out uint lenin);
        public abstract int ReadPipe(byte pipe, byte[] data, out uint actlen);
        public abstract unsafe bool BeginDataXfer(int ep, IntPtr buf, uint bufLen, System.Threading.NativeOverlapped* ov);
        public abstract unsafe bool WaitAndFinishDataXfer(IntPtr buf, ref uint bufLen, System.Threading.NativeOverlapped* ov);
        public abstract unsafe int ControlTransfer(int type, int req, int value, int index, ref uint len, byte* data);
        #endregion
        #region properties
        public bool Connected
        {
            get
            {
                // Both zero and -1 (INVALID_HANDLE_VALUE) mean not connected.
                return (UsbDeviceHandle != IntPtr.Zero) && ((IntPtr)UsbDeviceHandle != InvHandle);
            }
        }
        protected internal IntPtr UsbDeviceHandle { get { return udev; } }
        #endregion
        #region methods
        public virtual System.Guid DeviceInterfaceGUID { get {return m_DeviceInterfaceGUID;} }
        public virtual System.Guid ClassGUID { get {return m_ClassGUID;} }
        /// <summary>
        /// Opens the communication channel
        /// </summary>
        /// <returns>The communication channel</returns>
        public static UsbCom OpenComm()
        {
            return OpenComm(true);
        }
        /// <summary>
        /// Always creates the WinUSB implementation; with init false, no device is opened.
        /// </summary>
        public static UsbCom OpenComm(bool init)
        {
            UsbCom usbCom = null;

            usbCom = new UsbComW(); // Use WinUsb drivers for XilCardW8
            if (init) usbCom.InitWinUsbHardware(null);
            return usbCom;
        }
        /// <summary>
        /// Opens the device by path, or the first device if no path is given
        /// </summary>
        /// <param name="path">the physical path of the device or null</param>
        /// <returns>True if the device is connected</returns>
        public bool InitWinUsbHardware(string path)
        {
            if (path == null)
                udev = GetUsbDevice(0);
            else
                udev = FromPath(path);
            return Connected;
        }
        /// <summary>
        /// Vendor control request, device to host
        /// </summary>
        public bool ControlRead(int req, int val, int index, uint len, byte[] data)
        {
            uint actLen = len;
            // 0xC0 means vendor request, device-to-host; a transfer shorter than len counts as a
            // failure.
            int requestType = 0xC0;
            int res = ControlTransfer(requestType, req, val, index, ref actLen, data);
            return (res != 0) && (actLen == len);
        }
        /// <summary>
        /// Vendor control request, host to device
        /// </summary>
        public bool ControlWrite(int req, int val, int index, uint len, byte[] data)
        {
            uint actLen = len;
            // 0x40 means vendor request, host-to-device.
            int requestType = 0x40;
            int res = ControlTransfer(requestType, req, val, index, ref actLen, data);
            return (res != 0) && (actLen == len);
        }
        /// <summary>
        /// Writes a block of data split in packets of MaxPacketLength bytes
        /// </summary>
        public bool ControlWriteX(int req, int val, int index, uint l, byte[] p)
        {
            byte[] packet = new byte[MaxPacketLength];
            uint sent = 0;
            bool ok = true;
            while (ok && sent < l)
            {
                uint chunk = (uint)Math.Min((long)packet.Length, (long)(l - sent));
                // A short final chunk is sent with its own length; the buffer is cleared first so
                // no stale bytes remain.
                if (chunk < packet.Length)
                    Array.Clear(packet, 0, packet.Length);
                Buffer.BlockCopy(p, (int)sent, packet, 0, (int)chunk);
                ok = ok && ControlWrite(req, val, index, chunk, packet);
                sent += chunk;
            }
            return ok;
        }
        #region  turn FromPath into virtual
        /// <summary>
        /// Builds a communication device having a given Path
        /// </summary>
        /// <param name="sPath">the physical path of the device</param>
        /// <returns>the native USB handle</returns>
        public virtual IntPtr FromPath(string sPath)
        {
            IntPtr udev = new IntPtr(-1);

            udev = FileUtilsUSB.CreateFile(sPath,
               (uint)(FILE_ACCESS.GENERIC_READ | FILE_ACCESS.GENERIC_WRITE),
               (uint)(FILE_SHARE.FILE_SHARE_READ | FILE_SHARE.FILE_SHARE_WRITE),
               IntPtr.Zero,
               (uint)(FILE_CREATION.OPEN_EXISTING),
               (uint)(FILE_FLAG.FILE_FLAG_OVERLAPPED),
               IntPtr.Zero);

            return udev;
        }
        #endregion
        #region Turn GetUSBDevice into virtual:
        /// <summary>
        /// Obtains the device having a specified index
        /// </summary>
        /// <param name="deviceNumber"></param>
        /// <returns></returns>
        public virtual IntPtr GetUsbDevice(int deviceNumber)
        {
            Guid g;
            Guid ifg = DeviceInterfaceGUID;
            g = new Guid(ifg.ToByteArray());
            byte[] guidarray = g.ToByteArray();

            IntPtr hInfoSet = SetupApi.SetupDiGetClassDevs(guidarray, IntPtr.Zero, IntPtr.Zero,
               (uint)(DIGCF.DIGCF_DEVICEINTERFACE | DIGCF.DIGCF_PRESENT));

            if (hInfoSet == new IntPtr(-1))
                return hInfoSet;

            SetupApi.SP_DEVICE_INTERFACE_DATA Data = new SetupApi.SP_DEVICE_INTERFACE_DATA();
            SetupApi.SP_DEVICE_INTERFACE_DETAIL_DATA detailData = new SetupApi.SP_DEVICE_INTERFACE_DETAIL_DATA();
            IntPtr udev = new IntPtr(-1);

            if ((SetupApi.SetupDiEnumDeviceInterfaces(hInfoSet, System.IntPtr.Zero, guidarray, (uint)deviceNumber, Data) != 0)
             && (SetupApi.SetupDiGetDeviceInterfaceDetail(hInfoSet, Data, detailData, Marshal.SizeOf(detailData), System.IntPtr.Zero, System.IntPtr.Zero) != 0))
            {
                string path = detailData.DevicePath;

                udev = FileUtilsUSB.CreateFile(path,
                      (uint)(FILE_ACCESS.GENERIC_READ | FILE_ACCESS.GENERIC_WRITE),
                      (uint)(FILE_SHARE.FILE_SHARE_READ | FILE_SHARE.FILE_SHARE_WRITE),
                      IntPtr.Zero,
                      (uint)(FILE_CREATION.OPEN_EXISTING),
                      (uint)(FILE_FLAG.FILE_FLAG_OVERLAPPED),
                      IntPtr.Zero);
            }
            SetupApi.SetupDiDestroyDeviceInfoList(hInfoSet);

            return udev;
        }

        /// <summary>
        /// Fake virtual function - does nothing
        /// </summary>
        /// <param name="ep"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public virtual int SetXferSize(int ep, int size)
        {
            return 1;
        }

        /// <summary>
        /// Initiates an usb transfer through the given endpoint using overlapped IO
        /// (propagate the call to V4)
        /// </summary>
        /// <param name="ep">endpoint number</param>
        /// <param name="buf">buffer address</param>
        /// <param name="bufLen">buffer length (bytes)</param>
        /// <param name="ov">Pointer to native overlapped structure IOVERLAPPED</param>
        /// <returns>True if the transfer was initiated</returns>
        public unsafe bool BeginDataXfer(int ep, byte[] buf, uint bufLen, System.Threading.NativeOverlapped* ov)
        {
            // The array is pinned only during this call. For overlapped I/O that completes later,
            // the caller must keep the buffer valid by other means.
            fixed (byte* b = buf)
            {
                return this.BeginDataXfer(ep, new IntPtr(b), bufLen, ov);
            }
        }

        #endregion
        #region service methods
        /// <summary>
        /// Closes usb device handle taking effect free supported only in v4 dll
        /// </summary>
        public virtual void Free()
        {
            if (this.Connected)
            {
                WinUsb.WinUsb_Free(UsbDeviceHandle );
                udev = IntPtr.Zero;
            }
        } 
        #endregion
        #region static methods
        /// <summary>
        /// Swaps adjacent byte pairs from first up to last. If last is not greater than first, it
        /// runs to the end of the array. An odd range reads one byte past its end.
        /// </summary>
        public static void Swap2Byte(byte[] a, int first = 0, int last = 0)
        {
            if (last <= first)
                last = a.Length;
            for (int i = first; i < last; i += 2)
            {
                byte b = a[i];
                a[i] = a[i + 1];
                a[i + 1] = b;
            }
        }
        /// <summary>
        /// Packet layout: a 4-byte header, the payload padded to even length, then a 16-bit
        /// ones'-complement checksum. buff must hold length + 6 bytes, and the return value is the
        /// padded payload length.
        /// </summary>
        public static int PrepareEP6Buffer(byte[] source, int length, int offset, byte[] buff, int cnt)
        {
            // Hardware restriction: data length should be even
            if (length > source.Length - offset)
                length = source.Length - offset;

            int _l = length;
            // Hardware restriction: the payload length must be even, so a 5-byte payload is padded
            // to 6.
            if ((length & 1) != 0) length += 1;

            // Header word count includes the header itself: 6 payload bytes + 4 = 10 bytes, giving
            // 5 words. The packet number modulo 64 is stored in the upper 6 bits of byte 1.
            buff[0] = (byte)(((length + 4) / 2) & 0XFF); // control information (length+...)/2
            buff[1] = (byte)((((length + 4) / 2) >> 8) + ((cnt & 0X3F) << 2)); // control information + Packet Number %64
            buff[2] = 0; // control information
            buff[3] = 4;// control information

            int i = 0;
            for (; i < _l; i++)
                buff[i + 4] = source[offset + i];
            if ((i == _l) && (_l < length)) // one more byte
                buff[length + 3] = 0; // last byte of lentgh should be zero if length is odd

            // Compute Checksum
            Swap2Byte(buff, 4, length + 4);
            uint cs = 0;
            for (i = 0; i < (length + 4) / 2; i++)
                cs += (ushort)(buff[2 * i] + (buff[2 * i + 1] << 8));
            // The 32-bit sum is truncated to 16 bits and then complemented.
            cs = (ushort)(0XFFFF ^ cs); // complement of checksum

            buff[length + 4] = (byte)(cs & 0XFF);
            buff[length + 5] = (byte)(cs >> 8);

            return length;
        } 
        #endregion
        /// <summary>
        /// Encapsulated method used to clear WinUsb transfers
        /// </summary>
        public void CancelIo()
        {
            // Resets input endpoint 2 (0x82) to drop pending transfers.
            WinUsb.WinUsb_ResetPipe(this.UsbDeviceHandle, (byte)0x80 + 2); // 0x82 - input endpoint 2
        }
        #endregion
        #endregion
    }
}
