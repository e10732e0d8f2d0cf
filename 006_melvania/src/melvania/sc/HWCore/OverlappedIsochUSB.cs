/*
 * Keeps a ring of overlapped reads running on the USB endpoint. Buffers complete in ring order and
 * are delivered, then each slot is zeroed and queued again. A failed completion re-opens the
 * handle and restarts the whole ring. The loop gives up after three failures in a row, then
 * cancels I/O and frees the overlapped structures.
 */
using System;
using System.Threading;
using melvania.lib.HWEnv;

namespace melvania.sc.HWCore
{
  public partial class OverlappedIsochUSB
  {
    // Consecutive failed transfers before the stream is given up
    private const int MaxFailures = 3;

    /// <summary>
    /// Keeps data.Length overlapped reads queued on endpoint 0x82. Each completed buffer is handed
    /// on through _new, which returns the buffer to queue next in its place; runs until _Cancel.
    /// </summary>
    public override unsafe void DoReadStreamOverlapped(IntPtr[] data, UInt32 _bufsize,
                                                GetNewBufferDelegate _new,
                                                DeliverBufferDelegate _deliver,
                                                ManualResetEvent _Cancel)
    {
      int OverlapFactor = data.Length;
      UsbCom udev = USBDevice.Instance.USB;
      // The pointer array lives on this call's stack, and the overlapped structures it points to
      // are freed before the method ends.
      NativeOverlapped** overlaps = stackalloc NativeOverlapped*[OverlapFactor];
      for (int i = 0; i < OverlapFactor; i++)
        overlaps[i] = NativeOver.Alloc(new Overlapped());

      Thread.CurrentThread.Priority = ThreadPriority.Highest;
      if (!InitateAsyncXfer(data, _bufsize, OverlapFactor, udev, overlaps))
        return;

      int failures = 0;
      int n = 0;
      while (!_Cancel.WaitOne(0))
      {
        uint len = _bufsize;
        if (!udev.WaitAndFinishDataXfer(data[n], ref len, overlaps[n]))
        {
          HWEnv.WriteErrorLine("Transfer failed at the buffer={0}", n);
          // Leaving with break, rather than return, lets the cancel-and-free code below run.
          if (_Cancel.WaitOne(0) || ++failures >= MaxFailures || !TryToGetHandle())
            break;
          udev = USBDevice.Instance.USB;
          if (!InitateAsyncXfer(data, _bufsize, OverlapFactor, udev, overlaps))
            return;
          // InitateAsyncXfer queued all buffers again, so waiting starts over from slot 0.
          n = 0;
          continue;
        }
        failures = 0;
        // _new receives the index of the finished slot and returns the buffer that takes its
        // place; that buffer is zeroed before it is queued.
        data[n] = _new(n);
        _deliver();
        ZeroBuf(data[n], _bufsize);
        if (!udev.BeginDataXfer(0x82, data[n], _bufsize, overlaps[n]))
        {
          HWEnv.WriteErrorLine("Transfer start failed at the buffer={0}", n);
          break;
        }
        // With four buffers the slots are waited on in the order 0, 1, 2, 3, 0, and so on.
        n = (n + 1) % OverlapFactor;
      }

      udev.CancelIo();
      for (int i = 0; i < OverlapFactor; i++)
        NativeOver.Free(overlaps[i]);
      Thread.CurrentThread.Priority = ThreadPriority.Normal;
    }
  }
}
