using System;

using melvania.lib.FileProcessing;

namespace melvania.lib.StreamFormats
{
  /// <summary>
  /// Unpacks the nodal records into the buffers ready for rendering.
  /// Supports only 4 nodes.
  /// </summary>
  public class ConvolutionRecordsV2ChartConvert : ConvolutionRecordsV2Processor
  {
    // output pointer
    private uint BufferPointer = 0;
    // Callback to swap buffer with new 
    private OnRecordBufferComplete BufferSwapper;
    // Chart buffers output points
    public IWordMemRW[] ConvBuffers = new IWordMemRW[5];
    // buffer length
    uint BufferCount = 0;

    /// <summary>
    /// The callback receives the buffers, the point count and this node's ID, and returns the
    /// buffers to write into next.
    /// </summary>
    public ConvolutionRecordsV2ChartConvert(OnRecordBufferComplete _sw)
    {
      BufferSwapper = _sw;
    }

    /// <summary>
    /// Record processing entry point
    /// </summary>
    /// <param name="_rec">Convolution Nodal Records</param>
    /// <returns></returns>
    public override bool ProcessRecord(BYRecord _rec)
    {
      // WW should be defined
      bool complete = !base.ProcessRecord(_rec);
      
      // When the base class reports a new block, the partial buffer is handed over first so points
      // from different blocks are not mixed.
      if (complete)
      { 
        // swap buffer
        ConvBuffers = BufferSwapper(ConvBuffers,BufferPointer, m_Id);
        ResetOutputBuffer();                        // reset output counter
      }

      // Here we have 4 nodal vectors ready
      UnpackRecord(_rec);

      BufferPointer++;                                  // Output pointer ++
      // BufferCount comes from the channel-0 buffer. If it is 0, this equality is never reached
      // and only an explicit Flush hands data over.
      if (BufferPointer == BufferCount)                  // Flush if buffer is complete
        Flush();

      return true;
    }

    // Flush output buffer
    public override void Flush()
    {
      ConvBuffers = BufferSwapper(ConvBuffers, BufferPointer, m_Id); // flush buffer
      // The next buffer's capacity is read from whatever buffer the callback returned.
      BufferCount = ConvBuffers[0].Count;
      ResetOutputBuffer();                        // reset output counter
    }

    // Reset buffer
    public override void ResetOutputBuffer()
    {
      BufferPointer = 0;
    }

    // Replace existing buffers
    public override void SetOutputBuffers(IWordMemRW[] _bufs)
    {
      // this is a node output handler
      for (int i = 0; i < _bufs.Length; i++)
        ConvBuffers[i] = _bufs[i];
      // Channel 0's length sets the capacity for all five channels.
      BufferCount = ConvBuffers[0].Count;
    }

		// Channels per node convolver unpack
    public override int ChannelsPerNode
    {
      // Five channels: two magnitudes, two phases and a phase difference; this must match the
      // number of ConvBuffers.
      get { return 5; }
    }


    // Unpack one complete record
    private void UnpackRecord(BYRecord _rec)
    {
      
      // magnitude (Memo: holdover in Payload[128] as rows!)
      double v1 = Math.Sqrt((double)_rec.PayLoad[0] * _rec.PayLoad[0] + (double)_rec.PayLoad[1] * _rec.PayLoad[1]);
      // magnitude
      double v2 = Math.Sqrt((double)_rec.PayLoad[2] * _rec.PayLoad[2] + (double)_rec.PayLoad[3] * _rec.PayLoad[3]);

      // phase atan
      double p1 = Math.Atan2(_rec.PayLoad[0], _rec.PayLoad[1]);
      // phase atan
      double p2 = Math.Atan2(_rec.PayLoad[2], _rec.PayLoad[3]);
      // diff atan
      double pd = (p1 - p2) / Math.PI * 100000;

      // write to buffer for graphing
      ConvBuffers[0][BufferPointer] = (uint)(int)v1;
      // Phase is scaled to ±100000 for ±π. For example π/2 gives 50000. The cast through int keeps
      // negatives as two's complement in the uint buffer.
      ConvBuffers[1][BufferPointer] = (uint)(int)(p1 / Math.PI * 100000);
      ConvBuffers[2][BufferPointer] = (uint)(int)v2;
      ConvBuffers[3][BufferPointer] = (uint)(int)(p2 / Math.PI * 100000);
      // The difference of two phases can span ±2π, giving ±200000.
      ConvBuffers[4][BufferPointer] = (uint)(int)pd;

    }


  }
}
