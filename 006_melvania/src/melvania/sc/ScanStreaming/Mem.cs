/*
 * Allocates native memory on the process heap for element stores whose element size, typing and
 * per-index access come from subclasses. Initialisation picks one of two layouts. One is a single
 * contiguous block with a -1 guard int before and after the data. The other is a table of pointers
 * to fragments, each at most MAXSZ bytes. Dispose frees whichever layout Init built, and the
 * finaliser calls it, so unfreed instances are released during collection. Static helpers copy
 * bytes, resize or measure heap blocks, and read system-wide memory status.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;

namespace melvania.sc.ScanStreaming
{
	public abstract partial class Mem
	{
		private const int HEAP_ZERO_MEMORY = 0x00000008;
		private static double KB = 1024.0;
		protected static int POW2 = 22;
		/// <summary>
		/// 2&lt;&lt;21, which is 4,194,304 bytes (4 MiB), the largest fragment size.
		/// </summary>
		protected static int MAXSZ = 2<<(POW2-1);
	    protected int m_FragSize;
		protected int m_ElInBlock;
		bool m_bdiv;
		/// <summary>
		/// In the contiguous layout this points at the data, 4 bytes past the block start. In the
		/// fragmented layout it points at the table of fragment pointers.
		/// </summary>
		unsafe protected void** m_mem;
		protected int m_sz;
		protected bool m_bok;
		protected int m_szEl;
		protected int m_nx;
		protected int m_ny;
		protected bool m_bPerm;
		static IntPtr ph = GetProcessHeap();
		public 	static TextWriter log = TextWriter.Null;
		public static MEMORYSTATUSEX status = new MEMORYSTATUSEX();

		[DllImport("Kernel32")]
		extern static IntPtr GetProcessHeap();
		
		[DllImport("Kernel32")]
		unsafe extern static void* HeapAlloc(IntPtr hHeap, Int32 flags, Int32 size);

		[DllImport("Kernel32")]
		unsafe extern static bool HeapFree(IntPtr hHeap, Int32 flags, void* block);

		[DllImport("Kernel32")]
		unsafe extern static void* HeapReAlloc(IntPtr hHeap, Int32 flags, void* block, Int32 size);

		[DllImport("Kernel32")]
		unsafe extern static Int32 HeapSize(IntPtr hHeap, Int32 flags, void* block);
		

		[StructLayout(LayoutKind.Sequential)]
			public class MEMORYSTATUSEX
		{
			public int dwLength;
			public uint dwMemoryLoad;
			public ulong ullTotalPhys;
			public ulong ullAvailPhys;
			public ulong ullTotalPageFile;
			public ulong ullAvailPageFile;
			public ulong ullTotalVirtual;
			public ulong ullAvailVirtual;
			public ulong ullAvailExtendedVirtual;
			public MEMORYSTATUSEX()
			{
				// GlobalMemoryStatusEx needs dwLength set to the structure size before the call,
				// so every new instance is ready to pass.
				this.dwLength = Marshal.SizeOf(this);
			}
		}

		[DllImport("Kernel32.dll")]
		static extern Int32 GlobalMemoryStatusEx(
			[In, Out]MEMORYSTATUSEX rBuffer);

		public int NX{get{return m_nx;}}
		public int NY{get{return m_ny;}}
		bool m_seq = true;
		public bool IsSequential{set{m_seq = value;}}
		public double Size{get{return m_sz/KB;}}

		/// <summary>
		/// tp must have a constructor taking one int, the element count. Elements are stored at
		/// indices 0..n-1 in the collection's enumeration order.
		/// </summary>
		public static Mem FromArray(System.Collections.ICollection ar, Type tp)
		{
			int n = ar.Count;
			Mem mm = (Mem)Activator.CreateInstance(tp, new object[]{n});
			int i = 0;
			foreach(object o in ar)mm.Set(o, i++);
			return mm;
		}

		protected Mem(int sz)
		{
			Init(sz,sz <= MAXSZ);
		}

	    private void Init(int sz, bool bPerm)
		{
			Init(sz, bPerm, GetElementSize());
		}

		unsafe void Init(int sz, bool bPerm, int linesize)
		{
			log.WriteLine("Mem.Init({0},{1},{2}) started", sz,bPerm, linesize);
			this.m_sz = sz;
 			m_szEl = this.GetElementSize();
			m_bPerm = bPerm || !(sz >MAXSZ);
			// The contiguous layout is chosen when the caller asks for it or when the data plus
			// one guard fits in MAXSZ.
			m_bPerm = bPerm || !(sz +4 >MAXSZ);
			if(m_bPerm)
			{
				m_FragSize =	sz;
				// Allocates 8 extra bytes and writes a -1 int at offset 0 and at offset sz+4. The
				// data then starts at offset 4, and CHK checks both guards.
				m_mem = (void**)Alloc(m_sz+8);
				byte* pp = (byte*)m_mem;
				*(int*)pp = -1;
				*(int*)(pp+m_sz+4) = -1;
				m_mem = (void**)(pp+4);
				
			}else
			{
				// Rounds MAXSZ down to a multiple of the line size so no line is split across
				// fragments. For example, with linesize 12 this gives 349525*12 = 4194300. A size
				// of 10,000,000 then gives 2 full fragments plus a 1,611,400-byte remainder, so 3
				// table slots.
				m_FragSize =	 MAXSZ/linesize*linesize; 
				if(m_FragSize == 0)m_FragSize = m_szEl;
				int nip = sz/m_FragSize;  // int part
				bool bRest = ((sz%m_FragSize) != 0);
				int n = nip+(bRest ? 1 : 0);
				m_mem = (void**)Alloc(sizeof(IntPtr)*n);
				for(int i=0; i<nip; i++)((IntPtr*)m_mem)[i] = (IntPtr)Alloc(m_FragSize);
				if(bRest)((IntPtr*)m_mem)[nip] = (IntPtr)Alloc(sz - m_FragSize*nip);
				// Holds the number of full fragments only, not counting the remainder fragment.
				m_ElInBlock = nip;
			}
			// This is true only when the fragment size equals MAXSZ exactly.
			m_bdiv = MAXSZ == m_FragSize;
			m_bok = true;
						log.WriteLine("Mem.Init({0},{1},{2}) finished", sz, bPerm, linesize);
		}


		protected Mem(int sz, bool bPerm)
		{
			this.Init(sz,bPerm);
		}

		protected Mem(int sz, bool bPerm, int linesize)
		{
			this.Init(sz,bPerm, linesize);
		}

		public unsafe void CHK()
		{
			// Steps back over the leading guard. This is only meaningful for the contiguous
			// layout.
			byte* pp = (byte*)m_mem - 4;
			if(*(int*)pp != -1) throw new Exception("Mem before corrupted");
			if(*(int*)(pp +m_sz+ 4) != -1) throw new Exception("Mem after corrupted");
		}

		int next_n = -1;
		int prev_n = -1;
		unsafe byte* prev;
		int i_stop;

		int next_nb = -1;
		int prev_nb = -1;
		unsafe byte* prevb;
		int i_stopb;

		public unsafe void Dispose()
		{
		    if (m_mem == null)
		        return;
            log.WriteLine("Dispose memory started");
			if(m_bPerm)
			{
				this.CHK();
				// HeapFree needs the pointer HeapAlloc returned, so m_mem is moved back over the
				// leading guard first.
				this.m_mem = (void**)((byte*)m_mem -4);
				Mem.Free((void*)this.m_mem);
			}else
			{
				// Recomputes the full-fragment count and remainder the same way Init did, so every
				// fragment is freed before the table itself.
				int nEls = this.m_sz/m_FragSize;
				bool bRest = ((m_sz%m_FragSize) != 0);
				for(int i=0; i<nEls; i++)Mem.Free((void*)((IntPtr*)m_mem)[i]);
				if(bRest)Mem.Free((void*)((IntPtr*)m_mem)[nEls]);
				Mem.Free((void*)this.m_mem);
			}
			m_mem = null;
			log.WriteLine("Dispose memory finished");

		}
		~Mem()
		{
			Dispose();
		}
		public virtual void Unlock(){}

		public static void ShowTrace(System.Diagnostics.StackTrace st)
		{
		}

		public static void CleanAll()
		{
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}

		unsafe protected void* Alloc(int size)
		{
			// HEAP_ZERO_MEMORY makes new blocks start zero-filled. On failure, a forced collection
			// runs pending finalisers, which may free other instances' blocks, and then the
			// allocation is retried once.
			void* pblk = HeapAlloc(ph, HEAP_ZERO_MEMORY, size);
			if(pblk == null)
			{
				GC.Collect();
				GC.WaitForPendingFinalizers();
				pblk = HeapAlloc(ph, HEAP_ZERO_MEMORY, size);
				if(pblk == null)
				{
					string ss = String.Format("HeapAlloc of {0} bytes in Mem obj with size {1} byte failed", size, m_sz );
					OutOfMemoryException oom = new OutOfMemoryException(ss);
					throw oom;
				}
			}
			return pblk;
		}

		public static void CopyMem(Mem pDst, int dIdx, Mem pSrc, int sIdx, int count)
		{
			// Copies count bytes one at a time through the index accessors, advancing both
			// indices.
			for(int i=0; i<count; i++)pDst.SetByte(pSrc.GetByte(sIdx++), dIdx++);
		}

		unsafe protected static void CopyMem(byte* pDst, byte* pSrc, int count)
		{ 
			byte* pSrcb = pSrc;
			byte* pDstb = pDst;
			// Copies whole ints first, then the count&3 leftover bytes. A count of 10 gives 2 int
			// copies and 2 single bytes. There is no overlap handling here.
			int n = count/4;
			while(n != 0)
			{
				*(int*)pDstb = *(int*)pSrcb;
				pDstb +=4;
				pSrcb +=4;
				n--;
			}			
			n = count & 3;
			while(n != 0)
			{
				*pDstb++ = *pSrcb++;
				n--;
			}
		}

		unsafe protected static void Copy(void* dst, void* src, int count)
		{
			
			// Copies forward when the source lies after the destination and backward otherwise, so
			// overlapping ranges are copied correctly. Equal pointers copy nothing.
			if((byte*)src > (byte*)dst)
			{
				while (count != 0) {
					*(byte*)dst = *(byte*)src;
					dst = (byte*)dst + 1;
					src = (byte*)src + 1;
					count--;
				}
			}else if((byte*)src < (byte*)dst)
			{
				src = (byte*)src + count;
				dst = (byte*)dst + count;

				while (count != 0) {
					dst = (byte*)dst - 1;
					src = (byte*)src - 1;
					*(byte*)dst = *(byte*)src;
					count--;
				}
			}

		}

		unsafe protected static void Free(void* block)
		{
			// Throws when the heap rejects the block.
			if(!HeapFree(ph, 0, block))throw new InvalidOperationException();
		}
        public unsafe void* _GetBuf()
        {
            return (void*)this.m_mem;
        }

		unsafe protected static void* ReAlloc(void* block, int size)
		{
			// Any bytes added by growing the block are zeroed.
			void* pblk = HeapReAlloc(ph, HEAP_ZERO_MEMORY, block, size);
			if(pblk == null)throw new OutOfMemoryException();
			return pblk;
		}

		unsafe protected static int SizeOf(void* block)
		{
			int n = HeapSize(ph, 0, block);
			// HeapSize reports failure as -1.
			if(n == -1)throw new InvalidOperationException();
			return n;
		}

		public static MEMORYSTATUSEX MemStatus()
		{
			var mm = new MEMORYSTATUSEX();
			// Returns a fresh snapshot and does not update the static status field. A zero return
			// from the call means failure.
			if (GlobalMemoryStatusEx( mm ) == 0)
				throw new ApplicationException( "GlobalMemoryStatusEx failed" );
			return mm;
		}
		protected abstract bool CanBeSplited();

		protected abstract void Set(object ob, int idx);

		public abstract object GetValue(int i, int j);

		public abstract void SetValue(object ob, int i, int j);

		public abstract Type Tp
		{
			get;
		}

		public abstract int Length 
		{
			get;
		}

		public virtual double GetDouble(int i, int j)
		{
			return 0;
		}

		protected abstract int GetElementSize();

	

	}
}
