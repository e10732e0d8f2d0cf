using System;

using melvania.lib.FileProcessing;

namespace melvania.lib.StreamFormats
{
  /// <summary>
  /// Class extracting the ADC streamed data from buffer
  /// and converting it into "Chart" format where each
  /// type of laser (ranger, 2 X inclinometers, 2 Y inclinometers) is
  /// represented as an individual "channel" in most cases useful
  /// for rendering and display
  /// </summary>
  public class ADCConvBufferExtractor : ADCConvBufferProcessor
  {
    // Callback type for swapping the output buffers when the buffers are full
    private OnChartBufferComplete BufferSwapper;
    // Max number of points per channel per buffer
    public uint m_PointsPerBuffer = 1024;

    // Output data buffers - tree-structured. Level 1 - sources
    // level 2 - channels within source
    public IWordMemRW[][] Buffers;
    /// <summary>
    /// Running total of output channels over all sources; grows by m_ChannelsPerNode for each
    /// accepted record format.
    /// </summary>
    protected int m_Channels = 0;

    // Point record processor
    protected RecordsV2Processor m_RProcessor;
    // Call backs for swapping node buffers
    protected OnRecordBufferComplete m_RecordSwapper;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="_sw">buffer swap callback</param>
    public ADCConvBufferExtractor(OnChartBufferComplete _sw)
    {
      BufferSwapper = _sw;
      m_PointsPerBuffer = 1024;

      // The same delegate instance is handed to every per-source processor, so all node buffers
      // funnel into RecordBufferSwapper.
      m_RecordSwapper = RecordBufferSwapper;
      m_RProcessor = new ConvolutionRecordsV2ChartConvert(m_RecordSwapper);
      // Taken from a throwaway processor so the channel count is known before any record format is
      // processed.
      m_ChannelsPerNode = m_RProcessor.ChannelsPerNode;

    }

    // Override for setting up the record extractions
    protected override void ProcessRecordFormat(RecordV2FormatDescriptor _rec)
    {
      // This processor handles only convolved records with WW =1 so
      // no need to save the record processors in a list
      base.ProcessRecordFormat(_rec);

      // Accumulated before the processor is registered, so the flat output array must hold
      // NumberOfSources * m_ChannelsPerNode buffers.
      m_Channels += m_ChannelsPerNode;
      // Set up callback
      SetProcessor(new ConvolutionRecordsV2ChartConvert(m_RecordSwapper), _rec.getSourceID);
    }

    // Mask this, there is no need to select record processors here
    protected override void SetRecordProcessor(short id)
    {
    }

    // Int ID -> index
    public int IDIndex(uint id)
    {
      // Source IDs start at 128, so ID 130 maps to index 2. IDs below 128 give a negative index.
      return (int)id - 128;
    }

    // Callback for the node processors
    protected int nswapped;             // number buffers processed
    protected uint comcount;            // common point count
    protected bool[] swapped;           // source swap flag
    protected IWordMemRW[] rawbufs;  // current flat buffer
    protected IWordMemRW dummybuf;   // dummy buffer for intermediate nodes
    protected IWordMemRW[] RecordBufferSwapper(IWordMemRW[] _buf, uint count, uint _id)
    {

      // The first node to report in a round fixes the point count. Every other node in the same
      // round must report the same count, or the channels would misalign.
      if (nswapped == 0)
        comcount = count;
      else if (comcount != count)
        throw new ApplicationException("Internal error: source payload count mismatch");

      int sid = IDIndex(_id);
      // Each source may report only once per round; the flags are cleared only after all sources
      // have reported.
      if (swapped[sid])                                     // should not happen
        throw new ApplicationException("Internal error: source id duplicated");

      int chans = _buf.Length;
      if(chans != m_ChannelsPerNode) 
        throw new ApplicationException("Internal error: channels count mismatch");

      swapped[sid]=true;
      nswapped++;
      Buffers[sid]=_buf;           // save buffers

      // The output is handed on only after every source has filled its buffers. Until then each
      // node keeps writing into the shared dummy buffer.
      if (nswapped >= NumberOfSources)
      {
        // Order matters: the node buffers are copied into the flat array, the caller swaps it, and
        // the result is split back and pushed to every processor.
        FlatBuffers();
        rawbufs = BufferSwapper(rawbufs, comcount);
        StructBuffers();
        SetRecordOutputBuffers();
       
        for (int s = 0; s < swapped.Length; s++)
          swapped[s] = false;
        nswapped = 0;
        // This returns the fresh buffers for the last reporting source; the other sources got
        // theirs through SetRecordOutputBuffers.
        return Buffers[sid];   
      }
      IWordMemRW[] dummy = new IWordMemRW[chans];           // return dummy buffer for intermediate nodes
      // The dummy is sized from the first round's count and never resized, and only channel 0 of
      // it is filled.
      if(dummybuf == null)
        dummybuf = new IWordArray(new uint [comcount]);
      dummy[0] = dummybuf;                                  // using dummy 0
      return dummy;

    }

    // Set Output Buffers
    public void SetOutputBuffers(IWordMemRW[] _bufs)
    {
      // Must be called after StreamFormat is set, because NumberOfSources and the record
      // processors must already exist.
      rawbufs = _bufs;
      StructBuffers();
      SetRecordOutputBuffers();
      // Resetting the round state here discards any partial round left from earlier buffers.
      swapped = new bool[NumberOfSources];
      nswapped = 0;
    }

    // Call flush for all
    public void Flush()
    {
      for (int i = 0; i < NumberOfSources; i++)
      {
        // Processors are keyed by source ID, so index i looks up ID 128 + i.
        IRecordProcessorBY proc = m_RecordProcessors[128 + i];
        if (proc == null) 
          throw new ApplicationException("Internal error: record processor missing");
        proc.Flush();
      }
    }

    // Output buffer management

    // Set
    public void SetRecordOutputBuffers()
    {
      for (int i = 0; i < NumberOfSources; i++)
      {
        IRecordProcessorBY proc = m_RecordProcessors[128 + i];
        if (proc == null)
          throw new ApplicationException("Internal error: record processor missing");
        proc.SetOutputBuffers(Buffers[i]);
      }
    }
    // from flat (for the external)
    public void StructBuffers()
    {
      // Flat layout is source-major: with 5 channels per node, source 1 channel 2 is rawbufs[7].
      Buffers = new IWordMemRW[NumberOfSources][];
      for (int i = 0; i < NumberOfSources; i++)
      {
        Buffers[i] = new IWordMemRW[m_ChannelsPerNode];
        for (int j = 0; j < m_ChannelsPerNode; j++)
          Buffers[i][j] = rawbufs[i * m_ChannelsPerNode + j];
      }
    }
    // to flat (for shuffles)
    public void FlatBuffers()
    {
      // Copies the inverse of StructBuffers so the caller sees the node buffers in the same
      // source-major order.
      for (int i = 0; i < NumberOfSources; i++)
        for (int j = 0; j < m_ChannelsPerNode; j++)
          rawbufs[i * m_ChannelsPerNode + j] = Buffers[i][j];
    }


  }
}
