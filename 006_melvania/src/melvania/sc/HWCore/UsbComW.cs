/*
 * Runs USB I/O through the WinUSB API on top of the base UsbCom class. The device opened by the
 * base class is wrapped with WinUsb_Initialize, and the resulting interface handle is returned to
 * the caller. Bulk reads can be overlapped: BeginDataXfer queues one and WaitAndFinishDataXfer
 * blocks until it ends. Control transfers and pipe writes and reads are synchronous. Control
 * transfers retry up to 50 times, with pending I/O cancelled before each try, and pipe writes
 * carry a 500 ms timeout. The byte[] overloads pin the array and pass its address to the pointer
 * versions. Failures are logged and end in an exception. A handle of zero is detected before the
 * try and raises InvalidHandleException.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using melvania.lib.HWEnv;

namespace melvania.sc.HWCore
{
    public class UsbComW : UsbCom
    {
        /// <summary>
        /// Static, so the one-time flush before the first overlapped read happens once per process,
        /// not once per instance.
        /// </summary>
        private static bool m_bflushed;
        public static int ReadPipeErrorCode = 0;
        private static int resetCounter;
        private const int ERROR_IO_PENDING = (int)FileUtilsUSB.Win32_IOErrors.ERROR_IO_PENDING;

        public UsbComW()
        {
        }

        // returns pointer to WINUSB
        public override IntPtr GetUsbDevice(int deviceNumber)
        {
            // Both zero and -1, the Win32 invalid-handle value, count as failure to open.
            var x = base.GetUsbDevice(0);
            if (x != IntPtr.Zero
                && x != (IntPtr)(-1))
            {
                var y = (IntPtr)(-1);
                // y starts at -1. Whatever interface handle WinUsb_Initialize writes back is
                // returned as is.
                WinUsb.WinUsb_Initialize(x, out y);
                return (y);
            }
            return(IntPtr.Zero);
        }

        public override IntPtr FromPath(string path)
        {
            var x = base.FromPath(path);
            if (x != IntPtr.Zero
                && x != (IntPtr)(-1))
            {
                var y = (IntPtr)(-1);
                WinUsb.WinUsb_Initialize(x, out y);
                return (y);
            }
            return IntPtr.Zero;
        }

        #region ***  transfer methods

        public override unsafe bool BeginDataXfer(int ep, IntPtr buf, uint bufLen, NativeOverlapped* ov)
        {
            try
            {
                // The finally block sets the flag even if the flush throws, so the flush is
                // attempted only once.
                if(!m_bflushed)
                {
                    try
                    {
                        // 0x82 is the endpoint address of IN endpoint 2, following the USB
                        // convention that bit 7 marks the IN direction.
                        WinUsb.WinUsb_FlushPipe(UsbDeviceHandle, 0x82);
                    }
                    catch (Exception)
                    {
                        HWEnv.WriteErrorLine("Exception: Failed to FlushPipe");
                    }
                    finally
                    {
                        m_bflushed = true;
                    }
                }

                uint obt = 0;
                // A nonzero result means the read finished at once. Zero with ERROR_IO_PENDING
                // means it was queued on the overlapped structure, and the caller must finish it
                // with WaitAndFinishDataXfer.
                int state = WinUsb.WinUsb_ReadPipe(UsbDeviceHandle, (byte)ep, buf, bufLen, out obt, (IntPtr)ov);
                if (state != 0) return(true);
                
                ReadPipeErrorCode = Marshal.GetLastWin32Error();
                if (ReadPipeErrorCode != ERROR_IO_PENDING)
                {
                    HWEnv.WriteErrorLine("Start ERROR: {0}", state);
                    return false;
                }
            }
            catch (Exception exc)
            {
                // Only access violations are logged, but any exception makes the start report
                // failure.
                if (exc is System.AccessViolationException )
                {
                    HWEnv.WriteErrorLine(exc.ToString());
                }
                return false;                
            }
			
            return true;
        }

        public override unsafe bool WaitAndFinishDataXfer(IntPtr buf, ref uint bufLen, NativeOverlapped* ov)
        {
            int state = 0;
            try
            {
                // The last argument, 1, makes the call block until the transfer ends. bufLen
                // receives the number of bytes actually transferred.
                state = WinUsb.WinUsb_GetOverlappedResult(UsbDeviceHandle, (IntPtr)ov, ref bufLen, 1);                
            }
            catch (Exception xc)
            {
                HWEnv.WriteErrorLine("Exception in WaitAndFinishDataXfer {0}", xc);
            }
            return state != 0 ;
        }

        #endregion

        public override unsafe int ControlTransfer(int type, int req, int value, int index, ref uint len, byte* data)
        {
            var setup = new WINUSB_SETUP_PACKET();

            setup.RequestType = (byte)type;
            setup.Request = (byte)req;
            setup.Value = (ushort)value;
            setup.Index = (ushort)index;
            // The setup packet's length field is 16 bits, so len is truncated to ushort.
            setup.Length = (ushort)len;

            ++resetCounter;

            int state=0;
            uint bytes = 0;
            uint l = len;
            bool recoverFlag = true;

            if (UsbDeviceHandle == (IntPtr)0 )
            {
                HWEnv.WriteErrorLine("ControlTransfer: Invalid Handle - (device disconnected) aborting operation");
                // This check sits outside the try, so a missing handle reaches the caller as
                // InvalidHandleException.
                throw new InvalidHandleException("Control Transfer - null handle - operation aborted");
            }
            try
            {
                state = WinUsb.WinUsb_ControlTransfer(this.UsbDeviceHandle, setup, (IntPtr)data, l, out bytes, IntPtr.Zero);
                if (state != 0) {  len = bytes; return state; };

                var t  = Marshal.GetLastWin32Error();
                HWEnv.WriteErrorLine("USB0.ControlTransfer -*ERROR*- Control transfer start failed: {0}", t);
                if (t == WinUsb.ERROR_INVALID_HANDLE) {
                    HWEnv.WriteErrorLine("ControlTransfer ERROR: Invalid Handle - (device disconnected) aborting operation");
                    // This exception is thrown inside the try. The catch below logs it, and the
                    // caller then gets the generic failure exception.
                    throw new InvalidHandleException("ControlTransfer attempt with null handle");                
                }                

                if (recoverFlag)
                {
                    int ii;
                    for (ii = 0; ii < 50 ; ii++ )
                    {
                        if (UsbDeviceHandle == (IntPtr)0)
                        {
                            HWEnv.WriteErrorLine("ControlTransfer ERROR: Invalid Handle - (device disconnected) aborting operation");
                            throw new InvalidHandleException("ControlTransfer attempt with null handle");
                        }

                        // Cancels outstanding I/O on the device before each retry.
                        CancelIo();
                        state = WinUsb.WinUsb_ControlTransfer(this.UsbDeviceHandle, setup, (IntPtr)data, l, out bytes, IntPtr.Zero);
                        if (state != 0)
                        {
                            HWEnv.WriteLine("USB0.ControlTransfer - Control transfer succeeded after {0} retrys", ii+1);
                            // On success, len is overwritten with the byte count the device
                            // actually moved.
                            len = bytes;
                            return state;
                        }
                    }
                    HWEnv.WriteErrorLine("USB0.ControlTransfer - Control transfer not successfull after {0} retrys", ii + 1);
                    
                }                
            }
            catch (Exception ex)
            {
                HWEnv.WriteErrorLine("USB0.ControlTransfer -exception {0}", ex);
            }
            // Reached on every path that does not return: all 50 retries failed, or an exception
            // was caught.
            throw new Exception ("Control transfer start failed");
        }

        protected unsafe int WritePipe(byte pipe,  uint _len, byte* data, out uint lenout)
        {
            int state = 0;
            uint bytes = 0;
            uint l = _len;

            if (UsbDeviceHandle == (IntPtr)0)
            {
                HWEnv.WriteErrorLine("ControlTransfer: Invalid Handle - (device disconnected) aborting operation");
                throw new InvalidHandleException("Control Transfer - null handle - operation aborted");
            }
            try
            {

                // Set a timeout policy to this pipe to 
                // avoid undefined transfer hang forever.
                uint timeout = 500; // 500 milliseconds
                // The 500 ms transfer timeout is set again before every write, so a stalled write
                // fails instead of blocking indefinitely.
                if (WinUsb.WinUsb_SetPipePolicy(UsbDeviceHandle, pipe, WinUsb.PIPE_TRANSFER_TIMEOUT, sizeof(uint), ref timeout) == 0)
                {
                    var e = Marshal.GetLastWin32Error();
                    HWEnv.WriteLine("Error setting timeout for EP{0:X} {1}", pipe, e );
                    // This is caught by the handler below and turns into the generic "Write Pipe
                    // transfer failed" exception.
                    throw new Exception("SetPipePolicy error");
                }

                state = WinUsb.WinUsb_WritePipe(this.UsbDeviceHandle, pipe, (IntPtr)data, l, out bytes, IntPtr.Zero);
                if (state != 0) { lenout = bytes; return state; };

                var t = Marshal.GetLastWin32Error();
                HWEnv.WriteErrorLine("USB0.ControlTransfer -*ERROR*- Control transfer start failed: {0}", t);
                if (t == WinUsb.ERROR_INVALID_HANDLE)
                {
                    HWEnv.WriteErrorLine("ControlTransfer ERROR: Invalid Handle - (device disconnected) aborting operation");
                    throw new InvalidHandleException("ControlTransfer attempt with null handle");
                }

            }
            catch (Exception ex)
            {
                HWEnv.WriteErrorLine("USB0.ControlTransfer -exception {0}", ex);
            }
            throw new Exception ("Write Pipe transfer failed");
        }


        public override unsafe int WritePipe(byte pipe, byte [] data, uint len, out uint lenin )
        {
            fixed (byte* buf = data)
                return WritePipe(pipe,  len, buf, out lenin);
        }


        protected unsafe int ReadPipe(byte pipe,  uint _len, byte* data, out uint lenout)
        {
            int state = 0;
            uint bytes = 0;
            uint l = _len;

            if (UsbDeviceHandle == (IntPtr)0)
            {
                HWEnv.WriteErrorLine("ControlTransfer: Invalid Handle - (device disconnected) aborting operation");
                throw new InvalidHandleException("Control Transfer - null handle - operation aborted");
            }
            try
            {
                // The read is synchronous, with no overlapped structure, unlike the read in
                // BeginDataXfer.
                state = WinUsb.WinUsb_ReadPipe(UsbDeviceHandle, pipe, (IntPtr)data, l, out bytes, IntPtr.Zero);
                if (state != 0) { lenout = bytes; return state; };

                var t = Marshal.GetLastWin32Error();
                HWEnv.WriteErrorLine("USB0.ControlTransfer -*ERROR*- Control transfer start failed: {0}", t);
                if (t == WinUsb.ERROR_INVALID_HANDLE)
                {
                    HWEnv.WriteErrorLine("ControlTransfer ERROR: Invalid Handle - (device disconnected) aborting operation");
                    throw new InvalidHandleException("ControlTransfer attempt with null handle");
                }

            }
            catch (Exception ex)
            {
                HWEnv.WriteErrorLine("USB0.ControlTransfer -exception {0}", ex);
            }
            throw new Exception ("Read Pipe transfer failed");
        }


        public override unsafe int ReadPipe(byte pipe,  byte [] data , out uint actlen)
        {
            uint _actlen = 0;
            int ret;
            fixed (byte* buf = data)
               ret= ReadPipe(pipe, (uint)data.Length, buf, out _actlen);

            // Any nonzero WinUSB status becomes 1, and actlen is set only from a successful read.
            if (ret != 0)
            {
                actlen = _actlen;
                return 1;
            }
            actlen = 0;
            return 0;
        }

        public override unsafe int ControlTransfer(int type, int req, int value, int index, ref uint len, byte[] data)
        {
            // A null or empty array pins as a null pointer, which allows a control transfer with
            // no data stage.
            fixed (byte * buf = data)
                return ControlTransfer(type, req, value, index, ref len, buf);
        }

        // Private Exceptions and classes
        class InvalidHandleException : ApplicationException
        {
            public InvalidHandleException(string _msg): base(_msg) {}
        }
    }
}
