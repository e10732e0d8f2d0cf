/*
 * Packs Overlapped objects into native pointers for unmanaged I/O and frees them again. The static
 * Count goes up on each Alloc and down on each Free, so it counts the Alloc calls that have no
 * matching Free yet.
 */
using System.Threading;

namespace melvania.sc.HWCore
{
    public unsafe class NativeOver
    {
        private NativeOver() { }

        public static int Count;
        public static unsafe NativeOverlapped* Alloc(Overlapped ovb)
        {
            Count++;
            return ovb.Pack(null, null);
        }

        public static unsafe void Free(NativeOverlapped* ov)
        {
            Count--;
            Overlapped.Free(ov);
        }
    }
}
