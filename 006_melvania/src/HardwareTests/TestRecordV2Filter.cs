/*
 * Each incoming packet is split into records with a RecordV2Extractor, and the records are
 * discarded, keeping only the extractor's statistics. One BYRecord is reused for every record and
 * is reset only once it is complete. A record cut off at the end of a packet therefore stays in
 * m_Rec and continues from the next packet.
 */
using melvania.sc.ScanStreaming;
using melvania.lib.Streaming;
using melvania.lib.StreamFormats;
using System.IO;

namespace HardwareTests
{
    [DeclareInPin("IN", typeof(PacketInputPin), 50)]
    public class TestRecordV2Filter : BasePacketFilter
    {
        RecordV2Extractor m_Extractor;
        BYRecord m_Rec;

        public TestRecordV2Filter(IFilterChain _chain, RecordV2Extractor _ex)
            : base("TESTEXTRACTRECORDS", _chain)
        {
            m_Extractor = _ex;
            m_Rec = new BYRecord();
        }

        public override void OnInPinAfterReceiveConnection(IPin _in)
        {
            base.OnInPinAfterReceiveConnection(_in);

            m_Extractor.StreamFormat = _in.Format;
        }
        protected override bool ProcessSample(PacketSample _pkt)
        {
            uint end = _pkt.PayLoadCountQuads;
            uint position = 0;
            // The loop ends only if ExtractRecord advances position through its ref argument on
            // every call.
            while (position < end)
            {
                m_Extractor.ExtractRecord((IWordMemRW)_pkt, ref position, m_Rec, end);
                if (m_Rec.state == RecordState.RecordComplete)
                {
                    m_Rec.Reset();
                }
            }

            return true;
        }

        public override void PrintStatistics(TextWriter _log)
        {
            m_Extractor.PrintStatistics(_log);
        }
    }
}
