/*
 * Every packet reaching the single input pin goes into a SequentialAnalyzer, and nothing is passed
 * on because no output pin is declared. The analyzer gets the input format at connection time,
 * before any packet arrives. Its statistics are printed between this filter's heading and the base
 * statistics.
 */
using melvania.sc.ScanStreaming;
using melvania.lib.Streaming;
using melvania.lib.StreamFormats;
using System.IO;

namespace HardwareTests
{
    [DeclareInPin("IN", typeof(PacketInputPin), 50)]
    public class SequentialTestFilter : BasePacketFilter
    {
        SequentialAnalyzer tester;

        public SequentialTestFilter(IFilterChain _chain, SequentialAnalyzer _tst)
            : base("SEQ", _chain)
        {
            tester = _tst;
        }

        public override void OnInPinAfterReceiveConnection(IPin _in)
        {
            base.OnInPinAfterReceiveConnection(_in);

            tester.StreamFormat = _in.Format;
        }
        protected override bool ProcessSample(PacketSample _pkt)
        {
            tester.ProcessBuffer((IWordMemRW)_pkt, _pkt.PayLoadCountQuads);
            return true;
        }

        public override void PrintStatistics(TextWriter _log)
        {
            _log.WriteLine(" \tSequential Test Filter Statistics: ");
            tester.PrintStatistics(_log);
            base.PrintStatistics(_log);
        }
    }
}
