namespace melvania.sc.HWCore
{
using System;
  using System.Runtime.InteropServices;
  //------------------------------------------------------------------------
  // USB code includes Native Import definitions and packaging the WinUSB
  // functionality into a class 
  //------------------------------------------------------------------------
  class WinUsb
  {
    public const int ERROR_INVALID_HANDLE = (int)FileUtilsUSB.Win32_IOErrors.ERROR_INVALID_HANDLE;
    public const uint PIPE_TRANSFER_TIMEOUT = 0x03;
    //--------Defining Natvie WinUSB Functions -------------------
    [DllImport("winusb.dll", SetLastError = true)]
    public static extern int WinUsb_FlushPipe(IntPtr InterfaceHandle, byte PipeID);

    /// <summary>
    /// Each import sets SetLastError, so a zero return can be read with Marshal.GetLastWin32Error.
    /// </summary>
    [DllImport("winusb.dll", SetLastError = true)]
    public static extern int WinUsb_ResetPipe(IntPtr InterfaceHandle, byte PipeID);

    [DllImport("winusb.dll", SetLastError = true)]
    public static extern int
      WinUsb_AbortPipe(
	      IntPtr InterfaceHandle,     // in, Handle received from WinUsb_Initialize.
	      byte PipeID                  // in, Pipe ID. The most significant bit is '1' 
	                                   //     for a read Pipe. Set to '0' for a write Pipe.
      );

    [DllImport("winusb.dll", SetLastError = true)]
    public static extern int WinUsb_Initialize(IntPtr DeviceHandle, out IntPtr InterfaceHandle);

    /// <summary>
    /// The setup packet is passed by value, so its managed layout must match the native WinUSB
    /// setup packet structure.
    /// </summary>
    [DllImport("winusb.dll", SetLastError = true)]
    public static extern int WinUsb_ControlTransfer(
      IntPtr InterfaceHandle,
      WINUSB_SETUP_PACKET SetupPacket,
      IntPtr Buffer,
      uint BufferLength,
      out uint LengthTransferred,
      IntPtr over
      );

    [DllImport("winusb.dll", SetLastError = true)]
    public static extern int WinUsb_Free(IntPtr DeviceHandle);

    /// <summary>
    /// Buffer is a raw pointer, so the memory must stay pinned or unmanaged until the transfer
    /// ends, overlapped reads included.
    /// </summary>
    [DllImport("winusb.dll", SetLastError = true)]   
    public static extern int WinUsb_ReadPipe(
      IntPtr InterfaceHandle,
	    byte PipeID,
	    IntPtr Buffer,
	    uint BufferLength,
      out uint LengthTransferred,
	    IntPtr over
      );

    /// <summary>
    /// The value is passed by reference as a 32-bit uint, so ValueLength should be 4 for policies
    /// stored as 32 bits.
    /// </summary>
    [DllImport("winusb.dll", SetLastError = true)]
    public static extern int WinUsb_SetPipePolicy(
      IntPtr InterfaceHandle,     // in, Handle received from WinUsb_Initialize.
	    byte PipeID,                 // in, Pipe ID. The most significant bit is '1' 
	                                 //     for a read Pipe. Set to '0' for a write Pipe.
	    uint PolicyType,             // in, Value indicating which policy to set (see Remarks).
	    uint ValueLength,            // in, Length of the variable pointed to by Value.
	    ref uint Value   // in, Pointer to a variable that contains the new value
	                                 //     for the policy.
      );

    [DllImport("winusb.dll", SetLastError = true)]
    public static extern int WinUsb_WritePipe(
      IntPtr InterfaceHandle,
	    byte PipeID,
	    IntPtr Buffer,
	    uint BufferLength,
      out uint LengthTransferred,
	    IntPtr over
      );
    /// <summary>
    /// bWait is a Win32 BOOL passed as int: nonzero blocks until the transfer finishes.
    /// </summary>
    [DllImport("winusb.dll", SetLastError = true)]
    public static extern int
      WinUsb_GetOverlappedResult(
        IntPtr InterfaceHandle,           // in, Handle receieved from <see cref="WinUsb_ControlTransfer"/> or <see cref="WinUsb_ReadPipe"/> or <see cref="WinUsb_WritePipe"/>
                                          //       when the transfer was initiated.
        IntPtr lpOverlapped,              // in, Pointer to an <see cref="OVERLAPPED"/> structure used during a transfer.
        ref uint lpNumberOfBytesTransferred,       // out, Pointer to a variable that receives the total number of bytes retrieved
                                          //      from the device. 
        int bWait                         // in, Value indicating whether to wait for the transfer to complete.
                                          //     If TRUE the call wait. If FALSE the call return immediately.
      );

  //-------------WinUSB import section ends ----------
  } // of class WinUsb
    //------------------------------
} //of namespace 
//------------------
