/*
 * Contracts for a filter graph: filters keep their input and output pins in Hashtables and receive
 * samples by pin name through before and after hooks plus an end-of-stream call. Filters offer
 * plain, underscore and Sync start and stop variants. Pins connect to another pin and carry a
 * packet size and a StreamFormatDescriptor. Allocators hand out CMediaSample buffers through
 * GetBuffer and take them back through NotifyFree, and a chain adds filters by name and exposes a
 * ManualResetEvent as StopEvent.
 */
using System.Collections;
using System.IO;
using System.Threading;

namespace melvania.lib.Streaming
{
    public interface IFilter
    {
        Hashtable OutPins { get; }
        Hashtable InPins { get; }
        bool OnBeforeReceiveSample(string pinname, CMediaSample smp);
        bool OnAfterReceiveSample(string pinname, CMediaSample smp);
        bool OnReceiveEndOfStream(string pinname);
        bool _Start();
        void Start();
        bool _Stop();
        bool StartSync();
        void SyncWaitStop();
        void OnInPinAfterReceiveConnection(IPin _pin);
        void PrintStatistics(TextWriter _log);
    }

    public interface IFilterChain
    {
        void Cancel();
        void RunSync();
        void RunAsync();
        void Stop();
        void PrintStatistics(TextWriter _log);
        bool AddFilter(string name, BaseFilter filter);
        void Start();
        void BuildChainComponents();
        void SyncWaitComplete();
        ManualResetEvent StopEvent { get; }
    }

    public interface IMemoryAllocator
    {
        bool Commit();
        bool Decommit();
        CMediaSample GetBuffer();
        void NotifyFree(CMediaSample smp);
        int SampleCount { get; }
        bool Commited { get; }
    }

    public interface IPin
    {
        IFilter Host { get; }
        string Name { get; }
        PinDir Dir { get; }
        bool Connect(IPin receive_pin);
        bool Reconnect(IPin receive_pin);
        bool ReceiveConnection(IPin connector);
        bool Disconnect();
        /// <summary>
        /// ConnectedTo can be set directly, while IsLinked and LinkedTo are read-only.
        /// </summary>
        IPin ConnectedTo { get; set; }
        int PacketSize { get; set; }
        bool IsLinked { get; }
        IPin LinkedTo { get; }
        melvania.lib.StreamFormats.StreamFormatDescriptor Format { get; set; }
    }

    public enum PinDir
    {
        Input = 0,
        Output = 1,
    }
}
