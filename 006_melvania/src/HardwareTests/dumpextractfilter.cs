/*
 * A dump stream is split into per-channel chart buffers by an IChartBufferExtractor, and channel i
 * is delivered on the i-th output pin. The extractor calls SwapBuffers whenever it has filled its
 * buffers, and that callback hands back fresh ones from the pins. The first set is taken lazily on
 * the first packet, after connection has sized the pool. The channel count must not exceed the
 * four declared output pins, because the callback indexes m_OutPins by channel.
 */
using melvania.sc.ScanStreaming;
using melvania.lib.Streaming;
using melvania.lib.StreamFormats;
using System.IO;

namespace HardwareTests
{
    // extraction from Dump - Encoders 
    [DeclareBaseOutPin("OUTA")]
    [DeclareBaseOutPin("OUTB")]
    [DeclareBaseOutPin("OUTC")]
    [DeclareBaseOutPin("OUTD")]
    [DeclareInPin("IN", typeof(PacketInputPin), 50)]
    public class DumpExtractFilter : BasePacketFilter
    {
        public IChartBufferExtractor m_Extractor;
        public int m_Channels;
        bool m_PoolInitialized = false;
        uint m_Points;
        PacketSample[] _minipool;

		/// <summary>
		/// extracts chart buffers from a dump
		/// </summary>
        public DumpExtractFilter(IFilterChain _chain, IChartBufferExtractor _ex)
            : base("DumpExtract", _chain)
        {
            m_Extractor = _ex;
            m_Extractor.BufferSwapper = new OnChartBufferComplete(SwapBuffers);
        }

        public override void OnInPinAfterReceiveConnection(IPin _in)
        {
            base.OnInPinAfterReceiveConnection(_in);

            m_Extractor.StreamFormat = _in.Format;

            // Channels and PointsPerBuffer are read only after StreamFormat is assigned. Each
            // output packet holds m_Points values of 4 bytes, so 1024 points give 4096-byte
            // packets.
            int c = m_Extractor.Channels;
            m_Points = m_Extractor.PointsPerBuffer;
            ChartStreamFormatDescriptorV1 fmt = new ChartStreamFormatDescriptorV1(-8192, 8191);
            foreach (BaseOutputPin p in m_OutPins)
            {
                p.PacketSize = (int)m_Points*4;
				p.Format = fmt;
            }
            m_Channels = m_Extractor.Channels;

            _minipool = new PacketSample[c];
        }
        protected IWordMemRW[] SwapBuffers(IWordMemRW[] _bufs, uint _count)
        {
            // A call with anything other than a full buffer of points returns the same buffers, so
            // the extractor keeps filling them.
            if (_count != m_Points)
            {
                return _bufs;
            }
            for (int i = 0; i < _bufs.Length; i++)
            {
                PacketSample dbuf = _bufs[i] as PacketSample;

                dbuf.PayLoadCountQuads = _count;
                m_OutPins[i].Deliver(dbuf);
                // The replacement goes into the same array the extractor was first given, which is
                // refilled in place.
                _minipool[i] = (PacketSample)m_OutPins[i].GetDeliveryBuffer();
            }
            return _minipool;
        }
		protected override bool ProcessSample(PacketSample _pkt)
		{
            if (!m_PoolInitialized)
            {
                for (int i = 0; i < m_Channels; i++)
                {
                    _minipool[i] = (PacketSample)m_OutPins[i].GetDeliveryBuffer();
                }
                m_Extractor.SetOutputBuffers(_minipool);
                m_PoolInitialized = true;
            }
            m_Extractor.ProcessBuffer(_pkt, _pkt.PayLoadCountQuads);
            return true;
        }

        public override void PrintStatistics(TextWriter _log)
        {
            m_Extractor.PrintStatistics(_log);
        }
    }

}
