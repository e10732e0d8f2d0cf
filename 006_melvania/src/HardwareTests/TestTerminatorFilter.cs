/*
 * Acts as a chain end: it accepts every packet on its input, forwards nothing and counts packets
 * so the total can be printed with the statistics.
 */
using melvania.sc.ScanStreaming;
using melvania.lib.Streaming;
using melvania.lib.StreamFormats;
using System.IO;

namespace HardwareTests
{
    [DeclareInPin("IN", typeof(PacketInputPin), 50)]
    public class TestTerminatorFilter : BasePacketFilter
    {
        public int PacketCounter;
        public string m_Name;

        public TestTerminatorFilter(IFilterChain _chain, string _name)
            : base(_name, _chain)
        {
            m_Name = _name;
        }

        protected override bool ProcessSample(PacketSample smp)
        {
            // Counts calls, not bytes, so a packet of any size adds one.
            PacketCounter++;
            return true;
        }

        public override void PrintStatistics(TextWriter _log)
        {
            _log.WriteLine("Test Terminator: processed {0} packets", PacketCounter);
        }
    }
}
