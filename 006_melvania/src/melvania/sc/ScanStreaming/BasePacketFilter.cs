using melvania.lib;
using melvania.lib.StreamFormats;
using melvania.lib.Streaming;

namespace melvania.sc.ScanStreaming
{
  // A base class for filters that accept packets only; the samples are assumped to be packets - check the pin types when connecting
  public abstract class BasePacketFilter : BaseFormattedStreamFilter
  {
    /// <summary>
    /// Packet-only handler that every subclass must implement.
    /// </summary>
    abstract protected bool ProcessSample(PacketSample smp);

    public BasePacketFilter(string name, IFilterChain _chain)
      : base(name, _chain)
    {
    }

    protected override bool ProcessSample(string name, CMediaSample smp)
    {
      // The cast throws InvalidCastException if a non-packet sample arrives, and the name argument
      // is not passed on.
      return ProcessSample((PacketSample)smp);
    }
  }



}
