using System;
using System.Runtime.InteropServices;

using melvania.lib.Streaming;
using melvania.lib.StreamFormats;

namespace melvania.sc.ScanStreaming
{
    /// <summary>
    /// A packet of stream data in unmanaged memory, so that the address handed to an overlapped
    /// read stays valid until the read completes. PayLoadCountBytes tells how much of it is filled.
    /// </summary>
    public unsafe class PacketSample : CMediaSample, IWordMem, IWordMemRW
    {
        private IntPtr m_buf;
        private int m_size;
        private uint m_payload;

        public PacketSample(int sizeBytes)
        {
            m_size = sizeBytes;
            m_buf = Marshal.AllocHGlobal(sizeBytes);
        }

        public IntPtr GetIntPtrBuf() { return m_buf; }

        public int SizeBytes { get { return m_size; } }

        public uint PayLoadCountBytes
        {
            get { return m_payload; }
            set { m_payload = value; }
        }

        public uint PayLoadCountQuads
        {
            get { return m_payload / 4; }
            set { m_payload = value * 4; }
        }

        public IWordMem GetIWordBuffer { get { return this; } }

        public uint Count { get { return (uint)(m_size / 4); } }

        public uint this[uint n]
        {
            get { return ((uint*)m_buf)[n]; }
            set { ((uint*)m_buf)[n] = value; }
        }

        uint IWordMem.this[int i] { get { return ((uint*)m_buf)[i]; } }

        /// <summary>
        /// Exchanges the buffers and payload counts of two samples without copying.
        /// </summary>
        public void SwapBuffers(PacketSample other)
        {
            IntPtr b = m_buf; m_buf = other.m_buf; other.m_buf = b;
            int s = m_size; m_size = other.m_size; other.m_size = s;
            uint p = m_payload; m_payload = other.m_payload; other.m_payload = p;
        }

        public override void Destroy()
        {
            base.Destroy();
            if (m_buf != IntPtr.Zero)
                Marshal.FreeHGlobal(m_buf);
            m_buf = IntPtr.Zero;
        }
    }

    /// <summary>
    /// Input pin whose pool holds packet samples of the pin's packet size.
    /// </summary>
    public class PacketInputPin : BasePacketInputPin
    {
        public PacketInputPin(IFilter host, String name, int pool)
            : base(host, name, pool)
        {
        }

        public override IMemoryAllocator CreateAllocator()
        {
            return new BaseMemoryAllocator(m_PoolSize, typeof(PacketSample), this);
        }
    }
}
