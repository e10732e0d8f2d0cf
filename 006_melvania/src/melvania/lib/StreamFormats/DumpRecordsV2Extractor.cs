namespace melvania.lib.StreamFormats
{
	public class DumpRecordsV2Extractor:DumpRecordsV2Processor
  {
    private bool freq4;
    private uint BufferPointer;
    public IWordMemRW[] DumpBuffers;
    private OnChartBufferComplete BufferSwapper;
    public uint m_PointsPerBuffer;
    private StreamFormatDescriptor m_OutputFormat; 
    private bool EvenQuad = true;
    public StreamFormatDescriptor OutputFormat { get { return m_OutputFormat; } }

    /// <summary>
    /// Output values are signed 14-bit samples, hence the chart range from -8192 to 8192.
    /// </summary>
    public DumpRecordsV2Extractor(OnChartBufferComplete _sw)
    {
      BufferSwapper = _sw;
      m_OutputFormat = new ChartStreamFormatDescriptorV1(-8192, 8192);
    }
    public override RecordFormatDescriptor RecordFormat 
		{
			set
			{
				base.RecordFormat = value;
        if (m_Channels == 4)
        {
          freq4 = true;
          // Four-channel quads alternate between channel pairs, so each point uses two quads:
          // 16384 quads make 8192 points.
          m_PointsPerBuffer = m_DumpBufferSize / 2;
        }
        else if (m_Channels == 2)
        {
          freq4 = false;
          m_PointsPerBuffer = m_DumpBufferSize;
        }

        // Only the array is made here; the buffers themselves come from SetOutputBuffers or from
        // the swapper.
        DumpBuffers = new IWordMemRW[m_Channels];
			}
		}
		/// <summary>
		/// The swapper hands back buffers to fill next, along with how many points the finished
		/// ones hold.
		/// </summary>
		public override void Flush()
		{
      if (BufferPointer != 0)
      {
        DumpBuffers = BufferSwapper(DumpBuffers, BufferPointer);
        ResetOutputBuffer();
      }
		}
    public override bool ProcessRecord(BYRecord _rec)
    {
      bool err = !base.ProcessRecord(_rec);
      if (err)
      {
        // first flush the current segment
        // will be zero if end of last record was a full buffer
        Flush();

        // done: flush will have prepared the buffers for us already
        // we insert zeroes for the input discontinuities to create gaps on the screen
        // when those buffers fill up

        int channels = 4;
        if (!freq4)
        {
          channels = 2;
        }

        // 200 zero points are written per channel after a break so the chart shows a gap, with no
        // bounds check against the buffer end.
        for (int i = 0; i < 200; i++)
        {
          for (int j = 0; j < channels; j++)
            DumpBuffers[j][BufferPointer] = 0;
          BufferPointer++;
        }
        if (freq4)
          ExtractChannelFromRecord4Ch(_rec);
        else//not much to tell input, the stream will be appearently issin discontinuiteis from now on
          ExtractChannelFromRecord2Ch(_rec);
        // The extractors stop or flush at the buffer end, so a full buffer always matches exactly.
        if (BufferPointer == m_PointsPerBuffer)
          Flush();
        return false;
      }

      // regulkar record, carry on
      // no buffer is complete
      if (freq4)
        ExtractChannelFromRecord4Ch(_rec);
      else
        ExtractChannelFromRecord2Ch(_rec);

      if (BufferPointer == m_PointsPerBuffer)
      {
        Flush();
      }
      return true;
    }
    public override void ResetOutputBuffer()
    {
      BufferPointer = 0;
      EvenQuad = true;
    }
    public override void SetOutputBuffers(IWordMemRW[] _bufs)
    {
      for (int i = 0; i < _bufs.Length; i++)
        DumpBuffers[i] = _bufs[i];
    }
    #region quad maniupulation
    protected static void UnpackDumpQuad4Ch(uint _quad, ref int high, ref int low)
    {
      // The left shift puts bit 13 in the short's sign bit and the divide sign-extends the value,
      // e.g. 0x3fff becomes -1.
      low = (short)((_quad & 0x3fff) << 2);
      low /= 4;
      high = (short)(((_quad >> 16) & 0x3fff) << 2);
      high /= 4;
    }
    protected static void UnpackDumpQuad2Ch(uint _quad, ref int high, ref int low)
    {
      // In the low half only 12 bits are taken, giving the range -2048 to 2047.
      low = (short)((_quad & 0xfff) << 4);
      low /= 16;
      high = (short)(((_quad >> 16) & 0x3fff) << 2);
      high /= 4;
    }
    protected void ExtractChannelFromRecord4Ch(BYRecord _rec)
    {
      // Each record starts on an even quad, so an odd-length record drops its unpaired last quad.
      EvenQuad = true;
      for (uint i = 0; i < _rec.PayLoadFillCount; i++)
      {
        int low = 0, high = 0;
        UnpackDumpQuad4Ch(_rec.PayLoad[i], ref high, ref low);

        if (EvenQuad)// fill the first 2 buffers
        {
          DumpBuffers[0][BufferPointer] = (uint)low;
          DumpBuffers[1][BufferPointer] = (uint)high;
          EvenQuad = false;
        }
        else
        {
          DumpBuffers[2][BufferPointer] = (uint)low;
          DumpBuffers[3][BufferPointer] = (uint)high;
          EvenQuad = true;
          BufferPointer++;
          // Stops at the buffer end, so any quads left over in this record are dropped.
          if (BufferPointer == m_PointsPerBuffer)
            return;
        }
      }
    }
    /// <summary>
    /// When the buffer end is reached inside the loop the buffers are flushed and filling continues
    /// in the next ones.
    /// </summary>
    protected void ExtractChannelFromRecord2Ch(BYRecord _rec)
    {
      for (uint i = 0; i < _rec.PayLoadFillCount; i++)
      {
        int low = 0, high = 0;
        UnpackDumpQuad2Ch(_rec.PayLoad[i], ref high, ref low);
        DumpBuffers[0][BufferPointer] = (uint)low;
        DumpBuffers[1][BufferPointer] = (uint)high;
        BufferPointer++;
        if (BufferPointer == m_PointsPerBuffer)
          Flush();
      }
    }
    #endregion quad maniupulation
  }
}
