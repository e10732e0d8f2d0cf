/*
 * Shared types for the stream-format layer: enums for devices, descriptor versions, padding,
 * record and stream kinds; interfaces for word buffers and for the processors that consume them;
 * and delegates for finished output buffers. A processor takes an IWordMem and a word count
 * through ProcessBuffer, or BYRecord objects through ProcessRecord. It writes into the IWordMemRW
 * array given to SetOutputBuffers and prints statistics to a TextWriter. The completion delegates
 * take the filled array and a count and return an IWordMemRW array.
 */
using System.IO;

namespace melvania.lib.StreamFormats
{
    public enum DeviceType
    {
        S3DY = 0,
        S3DA = 1,
        BY70 = 2,
        BY71 = 3,
        BA83 = 4,
    }

    public enum FormatDescriptorVersions
    {
        Version1 = 0,
        Version1_1 = 1,
    }

    public enum FramePaddingType
    {
        None = 0,
        FrameStartV1 = 1,
        EndOfFrameV2 = 2,
    }

    /// <summary>
    /// Formats are split by direction: StreamFormat can only be assigned and OutputFormat only
    /// read, and BufferSwapper can be assigned but not read back.
    /// </summary>
    public interface IChartBufferExtractor
    {
        uint PointsPerBuffer { get; }
        int Channels { get; }
        OnChartBufferComplete BufferSwapper { set; }
        StreamFormatDescriptor StreamFormat { set; }
        StreamFormatDescriptor OutputFormat { get; }
        void SetOutputBuffers(IWordMemRW[] _bufs);
        bool ProcessBuffer(IWordMem _buf, uint _count);
        void PrintStatistics(TextWriter _log);
        void Flush();
    }

    public interface IRecordProcessorBY
    {
        bool ProcessRecord(BYRecord _rec);
        void SetOutputBuffers(IWordMemRW[] _bufs);
        RecordFormatDescriptor RecordFormat { set; }
        void PrintStatistics(TextWriter _log);
        void Flush();
    }

    public interface IStreamProcessor
    {
        bool ProcessBuffer(IWordMem _buf, uint _count);
        void PrintStatistics(TextWriter _log);
        void Reset();
        StreamFormatDescriptor StreamFormat { set; }
    }

    /// <summary>
    /// Adds registration of an IRecordProcessorBY under an int id on top of the plain stream
    /// processor contract.
    /// </summary>
    public interface IStructuredStreamProcessorBY : IStreamProcessor
    {
        void SetProcessor(IRecordProcessorBY _proc, int _id);
    }

    /// <summary>
    /// There are two read-only indexers, one taking a uint and one an int, and both return a uint
    /// word.
    /// </summary>
    public interface IWordMem
    {
        uint Count { get; }
        uint this[uint n] { get; }
        int SizeBytes { get; }
        uint this[int i] { get; }
    }

    public interface IWordMemRW : IWordMem
    {
        /// <summary>
        /// The new keyword hides the uint indexer to add a setter; the int indexer inherited from
        /// IWordMem stays read-only, so writes through this interface must use a uint index.
        /// </summary>
        new uint this[uint n] { get; set; }
    }

    public delegate IWordMemRW[] OnChartBufferComplete(IWordMemRW[] _buf, uint count);

    public delegate IWordMemRW[] OnRecordBufferComplete(IWordMemRW[] _buf, uint count, uint _id);

    public delegate void ProcessAggregateRecord(AggregateRecord rec);

    public enum RecordSourceCode : short
    {
        CDS_V = 64,
        CDS_A = 128,
        CDS_M = 160,
        CDS_M5 = 165,
        CDS_D = 192,
    }

    public enum RecordState
    {
        Unitialized = 0,
        HeaderCandidateFound = 1,
        HeaderCandidateVerified = 2,
        RecordComplete = 3,
    }

    public enum RecordV2Counters
    {
        TotalRecords = 0,
        TotalRecordsSize = 1,
        TotalDataProcessed = 2,
        InterRecordFillers = 3,
        PreSequenceFillers = 4,
        ZeroQuadCounter = 5,
        NonZeroPadding = 6,
        ErrorPayLoadSign = 7,
        ErrorHeaderLength = 8,
        ErrorSequenceBreaks = 9,
        ErrorZeroTimeMarker = 10,
        /// <summary>
        /// Equals the number of counters declared above it (0 through 10), so it can size an array
        /// indexed by them.
        /// </summary>
        MaxCounters = 11,
        // The names RecordV2Extractor counts under.
        Records = TotalRecords,
        WordsInRecords = TotalRecordsSize,
        WordsExamined = TotalDataProcessed,
        BBCount = InterRecordFillers,
        RunthroughFromStart = PreSequenceFillers,
        /// <summary>
        /// The aliases share numbers with the names above; for example, BadHeader and
        /// ErrorHeaderLength are both 8. ZeroQuadCounter (5) and NonZeroPadding (6) have no alias.
        /// </summary>
        UnitializedRecord = ErrorPayLoadSign,
        BadHeader = ErrorHeaderLength,
        GapInRecordNumbers = ErrorSequenceBreaks,
        ZeroTimeMarks = ErrorZeroTimeMarker,
        __Number = MaxCounters,
    }

    public enum RecordV2Type
    {
        Dump = 0,
        DumpTest1 = 1,
        DumpTest2 = 2,
        ConvolutedPhase = 3,
        EncoderData = 4,
        CombinedRecord = 5,
        C5Record = 6,
    }

    public enum StreamType
    {
        RawV1 = 0,
        RawV2 = 1,
        RecordBasedV1 = 2,
        RecordBasedV2 = 3,
        RecordBasedV3 = 4,
        Converted = 5,
    }
}
