/*
 * Prepares host buffers for overlapped streaming reads and, on USB, starts those reads and
 * recovers the device. The base class keeps the communication module and fills buffers with a
 * marker word; the USB class queues one asynchronous read per buffer on pipe 0x82, whose high bit
 * marks a read pipe, and can cancel pending I/O and reset the device.
 */
namespace melvania.sc.HWCore
{
using System;

using melvania.lib.HWEnv;

  using System.Threading;

  public abstract class OverlappedIsoch  {

    private const uint SpecialWord = 0x81FF0000;
  
    protected ICommunicationModule Digital;

    public abstract void DoReadStreamOverlapped(IntPtr[] data, UInt32 _bufsize,
                                                GetNewBufferDelegate _new,
                                                DeliverBufferDelegate _deliver,
                                                ManualResetEvent _Cancel);
   
    public OverlappedIsoch(ICommunicationModule _m)
    {
      Digital = _m;
    }

    /// <summary>
    /// Writes SpecialWord into each whole 32-bit word only; with len = 10 two words are written and
    /// the last two bytes keep their old contents.
    /// </summary>
    protected unsafe void ZeroBuf(IntPtr buf, UInt32 len)
    {
      uint* ptr = (uint*)buf.ToPointer();      // prepare cast to ptr(uint)

      int i = 0;
      while (i < (len / 4))
        {
          ptr[i++] = SpecialWord;
        }
    }
    // Change of data ownership protocol demand from MCB
    public delegate void DeliverBufferDelegate();
    public delegate IntPtr GetNewBufferDelegate(int i);   // returnes new buffer number i
  }

  public partial class OverlappedIsochUSB: OverlappedIsoch
  {

    public OverlappedIsochUSB(ICommunicationModule _m) : base(_m)
    {
    }

    /// <summary>
    /// Each buffer gets its own overlapped structure; on a failed start the structures from the
    /// failed index onward are freed, those of reads already queued are kept, and thread priority
    /// goes back to Normal.
    /// </summary>
    private unsafe bool InitateAsyncXfer(IntPtr[] data, UInt32 _bufsize, int OverlapFactor,
                                UsbCom udev, System.Threading.NativeOverlapped** _overlaps)
    {
      for (int i = 0; i < OverlapFactor; i++)
      {
          ZeroBuf(data[i], _bufsize);

          bool qok = udev.BeginDataXfer(0x82, data[i], _bufsize, *(_overlaps + i));
  
          if (!qok)
          {
            HWEnv.WriteErrorLine("Transfer start failed at the buffer={0}", i);
            for (int j = i; j < OverlapFactor; j++)
              NativeOver.Free(*(_overlaps + j));      
            Thread.CurrentThread.Priority = ThreadPriority.Normal;
            return false;
          }
      }
      return true;
    }

    /// <summary>
    /// Tries up to 10 resets with a one-second pause after each, so a full failure takes about ten
    /// seconds.
    /// </summary>
    private bool TryToGetHandle()
    {
      USBDevice.Instance.USB.CancelIo();

      bool ok = false;

      int i = 0;
      for (; i < 10; i++)
      {
        ok = USBDevice.Instance.Reset();
        Thread.Sleep(1000);
        if (ok)
        {
          HWEnv.WriteErrorLine("DoReadStreamOverlapped Device reset on {0}th attempt", i + 1);
          return true;
        }
      }
      HWEnv.WriteErrorLine("Failed to reset after {0} attempts", i + 1);
      return false;
    }

  }
}
