/*
 * Manages one process-wide native buffer in static state: its address, byte length and opened and
 * locked flags. Open allocates committed read-write virtual memory of the recorded length, raises
 * the process working set by that length plus an overhead, and locks the pages in RAM; Close
 * undoes these steps in reverse. Require and Realloc resize by closing, setting the new length and
 * reopening, so buffer contents are never carried over. The working set values read once by Init
 * are the base for both raising and restoring. GetWord reads 32-bit words from the buffer with
 * bounds checks.
 */
using System;
using System.Runtime;
using System.Runtime.InteropServices;
using melvania.lib.HWEnv;

namespace melvania.lib.HWEnv {
///Memory support
public class Memory
    {
	private Memory() {} // to prevent direct creation
    //------------------------------------------------
    //vmem. virtual memory lock/unlock support
      [DllImport("Kernel32.dll")]
      private static extern int GlobalMemoryStatusEx(
        [In,Out]MEMORYSTATUSEX rBuffer
      );

      [StructLayout (LayoutKind.Sequential)]
      public class MEMORYSTATUSEX
      {
        public MEMORYSTATUSEX()
        {
          // Sets dwLength to the marshaled size, which GlobalMemoryStatusEx requires before it
          // fills the struct.
          this.dwLength = Marshal.SizeOf(this);
        }
        public int dwLength;
        public uint dwMemoryLoad;
        public ulong ullTotalPhys;
        public ulong ullAvailPhys;
        public ulong ullTotalPageFile;
        public ulong ullAvailPageFile;
        public ulong ullTotalVirtual;
        public ulong ullAvailVirtual;
        public ulong ullAvailExtendedVirtual;
      }
      [DllImport("Kernel32.dll")]
      private static extern int GetProcessWorkingSetSize(
        int hProcess,
        ref uint lpMinimumWorkingSetSize,
        ref uint lpMaximumWorkingSetSize);
      [DllImport("Kernel32.dll")]
      private static extern int SetProcessWorkingSetSize(
        int hProcess,
        uint dwMinimumWorkingSetSize,
        uint dwMaximumWorkingSetSize);
      [DllImport("Kernel32.dll")]
      public static extern int GetCurrentProcess();

      [DllImport("Kernel32.dll")]
      public static extern IntPtr VirtualAlloc(IntPtr lpAddress,uint dwSize,uint flAllocationType,uint flProtect);
      [DllImport("Kernel32.dll")]
      public static extern int VirtualFree(IntPtr lpAddress,uint dwSize,uint dwFreeType);
      [DllImport("Kernel32.dll", SetLastError = true)]
      public static extern int VirtualLock(IntPtr lpAddress,uint dwSize);
      [DllImport("Kernel32.dll")]
      public static extern int VirtualUnlock(IntPtr lpAddress,uint dwSize);
      [DllImport("Kernel32.dll", EntryPoint = "GetLastError")]
      public static extern int GetLastError();

    /* Win32API constants for VirtualAlloc params */
    public const uint PAGE_NOACCESS         = 0x01;
    public const uint PAGE_READONLY         = 0x02;
    public const uint PAGE_READWRITE        = 0x04;
    public const uint PAGE_WRITECOPY        = 0x08;
    public const uint PAGE_EXECUTE          = 0x10;
    public const uint PAGE_EXECUTE_READ     = 0x20;
    public const uint PAGE_EXECUTE_READWRITE= 0x40;
    public const uint PAGE_EXECUTE_WRITECOPY= 0x80;
    public const uint PAGE_GUARD            =0x100;
    public const uint PAGE_NOCACHE          =0x200;
    public const uint PAGE_WRITECOMBINE     =0x400;

    public const uint MEM_COMMIT                = 0x01000;
    public const uint MEM_RESERVE               = 0x02000;
    public const uint MEM_DECOMMIT              = 0x04000;
    public const uint MEM_RELEASE               = 0x08000;
    public const uint MEM_FREE                  = 0x10000;
    public const uint MEM_PRIVATE               = 0x20000;
    public const uint MEM_MAPPED                = 0x40000;
    public const uint MEM_RESET                 = 0x80000;
    public const uint MEM_TOP_DOWN              =0x100000;
    public const uint MEM_WRITE_WATCH           =0x200000;

    /// <summary>
    /// Address of the current buffer; IntPtr.Zero when nothing is allocated.
    /// </summary>
    private static IntPtr m_adr=IntPtr.Zero;
    public static IntPtr adr {
        get { return m_adr; }
        set { m_adr = value; }
        }

    /// <summary>
    /// Byte length used by the next Alloc, Lock, Unlock and working set change, and by the GetWord
    /// bounds check.
    /// </summary>
    public static uint len=0;
    public static int Len { 
        get { return (int) len; }
        }
    public static IntPtr Mem {
        get { return adr; } 
        }

    /// <summary>
    /// Reads word n as a uint at byte offset 4*n. With len = 16, n may be 0 to 3: n = 3 gives
    /// (3+1)*4 = 16, allowed; n = 4 gives 20 &gt; 16 and throws.
    /// </summary>
    public unsafe static uint GetWord(int n) {
        if (!opened) throw new ApplicationException ("Memory not opened");
        if (n < 0 || (n+1)*4 > len) throw new ArgumentOutOfRangeException ("n", n, "word index out of range");
        uint* ptr = (uint*) (void*) adr;
        return *(ptr + n);
        }

    /// <summary>
    /// Only validates and records the new length; the buffer itself is changed by Close before and
    /// Open after, as Require and Realloc do.
    /// </summary>
    public static void Resize(int nb)         // Release old, create new buffer
      {
                if (nb < 0) throw new ArgumentOutOfRangeException ("length", nb, "invalid memory buffer length");
                len = (uint) nb;
		}

    /// <summary>
    /// Reserves and commits n bytes at an address chosen by the system; a zero result means failure
    /// and throws.
    /// </summary>
    public static IntPtr Alloc(uint n) {
      IntPtr adr = VirtualAlloc (IntPtr.Zero, n, MEM_COMMIT, PAGE_READWRITE);
      if (adr == IntPtr.Zero) throw new ApplicationException ("Virtual memory commit failed");
      return adr;
      }

    public static void Free(IntPtr a) {
      // With MEM_RELEASE the size must be 0 and the whole region from the allocation is freed.
      if (VirtualFree (a, 0, MEM_RELEASE) == 0) throw new ApplicationException ("Virtual memory release failed");
      }

    public static bool Opened { get {return opened;} }

    public static void Alloc() {
      adr = Alloc (len);
      opened = true;
      }
    public static void Free() {
      Free (adr);
      adr = IntPtr.Zero;
      opened = false;
     }

    public static bool locked = false;
    public static bool opened = false;

 	public static void Lock()
	{
	  // The address is printed as 8 hex digits from its low 32 bits.
	  HWEnv.WriteLine("Locking memory ({0} bytes at 0x{1:x8}) \r", len, (uint)((int)adr));
       if (!MemoryInitialized)
          Init();              //init memory working set info

      // VirtualLock is declared with SetLastError, so GetLastWin32Error below returns its error
      // code.
      locked = VirtualLock(adr,len) != 0;
      if (!locked)
        {
        int err = Marshal.GetLastWin32Error();
        HWEnv.WriteLine("Can't lock memory; err code {0} \r", err);
        }
     return;
   	}

    static private bool MemoryInitialized = false;


    /// <summary>
    /// 5 * 1024 * 1024 = 5242880 bytes added on top of the buffer length when the working set is
    /// raised.
    /// </summary>
    public static uint ovr = 5 * 1024 * 1024;      // overhead for already allocated heap and addtl needs

    public static void IncWs(){
      if (!MemoryInitialized)
        Init();
      // Raises both limits by buffer length plus overhead from the values noted at Init, e.g. len
      // 1048576 adds 6291456 bytes; nothing is changed if the working set could not be read.
      if (wsok && !SetWs(wsmin + len + ovr, wsmax + len + ovr)) 
        HWEnv.WriteLine("Can't change working set \r");
      return;
      }
    public static void DecWs() {
      // Restores the limits noted at Init, so each IncWs is undone by one DecWs.
      if (wsok)
        SetWs(wsmin, wsmax);
      return;
      }

   public static void Unlock()
   {
    HWEnv.WriteLine("Unlocking memory\r");
    // Does nothing unless Lock succeeded; an unlock failure logs and throws, leaving locked true.
    if (locked)
        {
        if (VirtualUnlock(adr,len) == 0)
          {
          int err = GetLastError();
          HWEnv.WriteLine("Can't lock memory; err code {0} \r", err);
          throw new ApplicationException("Virtual memory unlock failed");
          }
        locked = false;
        }
   	}

    /// <summary>
    /// Order matters: the working set is raised before Lock because the system limits how many
    /// pages a process can lock to its working set size.
    /// </summary>
    public static void Open() {
      Alloc();
      IncWs();
      Lock();
      return;
      }
    public static void Close() {
      // Runs the steps of Open in reverse; a call when nothing is open does nothing.
      if (!opened) return;
      Unlock();
      Free();
      DecWs();
      }
 
   /// <summary>
   /// Returns true only when no buffer was open and a new one is opened. If one is open and len
   /// fits, it is kept and false is returned; if len is larger, the old buffer is closed, its
   /// contents discarded, a larger one opened, and false is returned.
   /// </summary>
   public static bool Require(int len) {
      bool all_ok = true;
      if (opened) {
        if (len <= Len) return false;
        all_ok = false;
        Close();      // to free old buffer 
        } 
      Resize(len);
      Open();
      return all_ok;
      }

    public static void Realloc(int len) {
      Close();      // to free old buffer 
      Resize(len);
      Open();
      }

   public static MEMORYSTATUSEX status = new MEMORYSTATUSEX();

   /// <summary>
   /// Records the working set limits that IncWs and DecWs use as their base; IncWs and Lock call it
   /// the first time they run.
   /// </summary>
   public static void Init()
    {
    NoteWs ();
    MemoryInitialized = true;
    }
    public static void NoteWs () {
      wsok = GetWs();
      ShowWs ();
      if (!wsok) HWEnv.WriteLine("Can't get working set\r");
      }

    /// <summary>
    /// Releases the buffer directly, without Unlock or DecWs, and leaves adr set if the release
    /// fails.
    /// </summary>
    public static void Cleanup()
    {
    if (adr != IntPtr.Zero) {
      if (VirtualFree(adr,0,MEM_RELEASE) == 0)
        {
        HWEnv.WriteLine("Can't release virtual memory\r");
        return;
        }
      adr = IntPtr.Zero;
      }
    return;
    }

    public static void GetStatus()
    {
    // Fills the shared status object; a zero return from GlobalMemoryStatusEx means failure.
    if (GlobalMemoryStatusEx(status) == 0 )
      throw new ApplicationException("GlobalMemoryStatusEx failed");
    return;
    }
    public static bool  GetWs()
    {
      // Writes the current limits into wsmin and wsmax.
      return GetProcessWorkingSetSize(GetCurrentProcess(),ref wsmin, ref wsmax) != 0;
    }

    public static uint wsmin = 0;
    public static uint wsmax = 0;
    public static bool wsok  = false;
    public static bool  SetWs(uint mi, uint ma)
    {
      return SetProcessWorkingSetSize(GetCurrentProcess(), mi, ma) != 0;
    }
    public static void ShowWs()
    {
    // Uses locals so reading the limits for display does not alter the noted wsmin and wsmax.
    uint mi = 0, ma = 0;
    if (GetProcessWorkingSetSize(GetCurrentProcess(),ref mi, ref ma) != 0)
      HWEnv.WriteLine("Working Set: min={0}, max={1}\r",mi, ma);
    else
      HWEnv.WriteLine("Working Set: can't get Working Set info\r");
    return;
    }

 } // class Memory
}
