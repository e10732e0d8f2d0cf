/*
 * Each packet is run through an IStreamProcessor and then forwarded unchanged on the OUT pin, so
 * an analyzer or extractor can sit in the middle of a chain. The output pin copies the input
 * format and packet size, which are set when the input connects.
 */
using melvania.sc.ScanStreaming;
using melvania.lib.Streaming;
using melvania.lib.StreamFormats;
using System.IO;

namespace HardwareTests
{
    /// <summary>
    /// filter, which performs record stream analysis 
    /// </summary>

    [DeclareBaseOutPin("OUT")]
    [DeclareInPin("IN", typeof(PacketInputPin), 50)]
    public class TestRecordAnalysisFilter : BasePacketFilter
    {
        public IStreamProcessor m_StreamProcessor;
        protected BaseOutputPin m_OutPin;
        /// <param name="_chain">current chain</param>
        /// <param name="_ex">instance of any stream processor : analyzer, extractor, ... </param>
        public TestRecordAnalysisFilter(IFilterChain _chain, IStreamProcessor _ex)
            : base("RECORDANALISYS", _chain)
        {
            m_StreamProcessor = _ex;
            m_OutPin = OutPins["OUT"] as BaseOutputPin;
        }

        public override void OnInPinAfterReceiveConnection(IPin _in)
        {
            base.OnInPinAfterReceiveConnection(_in);

            m_StreamProcessor.StreamFormat = _in.Format;
            m_OutPin.Format = _in.Format;
            m_OutPin.m_PacketSize = _in.PacketSize;
        }
        public override void PrintStatistics(TextWriter _log)
        {
            m_StreamProcessor.PrintStatistics(_log);
        }
        protected override bool ProcessSample(PacketSample _pkt)
        {
            uint count = _pkt.PayLoadCountQuads;
            m_StreamProcessor.ProcessBuffer((IWordMemRW)_pkt, _pkt.PayLoadCountQuads);
            // The processor reads the packet before anything is forwarded. The data then go
            // downstream in a buffer taken from the output pin and filled by SwapBuffers, not in
            // _pkt itself.
            PacketSample dbuf = (PacketSample)m_OutPin.GetDeliveryBuffer();

            dbuf.SwapBuffers(_pkt);
            m_OutPin.Deliver(dbuf);
            return true;
        }
    }
}
