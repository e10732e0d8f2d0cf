using System;
using System.Collections;
using System.IO;

using melvania.lib.FileProcessing;

namespace melvania.lib.StreamFormats
{
	/// <summary>
	/// Base class for "converted ADC"
	/// conveolved nodal records processors
	/// </summary>
	public class ADCConvBufferProcessor : ConvRecordsProcessor
	{
    // Number of time marks to track in the process pool
    // - alignment depth
    protected const int cAlignmentDepth = 7;
    // Number of Convolution Nodes Max
    public const int MaxConvolutionNodes = 4;
    // Max Number of Channels of data per Node
    public int m_ChannelsPerNode = 4;

    // Weighting Window
    public uint m_WW;
    // Small buffers used in formation of full "Layers"
		protected Stack m_RecordPool;
    // Pool of Layers to be matched based on time mark
    protected Stack m_LayersPool;
    // Holder for the record under extraction
    protected BYRecord m_TempRecord;
    // Extracted "Layers" indexed via time mark
    protected Hashtable m_Layers = new Hashtable();
		/// <summary>
		/// Time mark of the previous completed layer, used to detect gaps in the sequence.
		/// </summary>
		protected uint prevMarker;
		protected bool SequenceStarted = false;
    protected int m_CompleteLayers = 0;         // debug
    protected int ErrSequence = 0;
    protected int ErrOldLayers = 0;
    /// <summary>
    /// The first record format fixes m_WW; every later one must match it.
    /// </summary>
    private bool m_WWInitialized = false;
    // Tin mark of the last completed layer
    protected uint prevBreak;

    /// <summary>
    /// Convolution Processor Stream Format
    /// </summary>
    public override StreamFormatDescriptor StreamFormat
    {
      set
      {
        base.StreamFormat = value;
        // Sized so that cAlignmentDepth layers can be in flight at once, each holding one record
        // per source.
        m_RecordPool = new Stack(cAlignmentDepth * NumberOfSources);
        m_LayersPool = new Stack(cAlignmentDepth);
        RecordStreamDescriptorV2 fmt = value as RecordStreamDescriptorV2;
        foreach (System.Collections.DictionaryEntry ent in fmt.Records)
        {
          RecordV2FormatDescriptor rec = ent.Value as RecordV2FormatDescriptor;
          // Record formats are processed before the pools are filled, because NumberOfSources may
          // depend on them.
          ProcessRecordFormat(rec);
        }
        // Init record pool
        for (int i = 0; i < cAlignmentDepth * NumberOfSources; i++)
          m_RecordPool.Push(new BYRecord());
        // Init layers pool
        for (int i = 0; i < cAlignmentDepth; i++)
          m_LayersPool.Push(new ConvLayer(NumberOfSources));
      }
    }

    // Sanity check on record format
    protected virtual void ProcessRecordFormat(RecordV2FormatDescriptor _rec)
    {
      if (!(_rec is ConvolutionRecordV2Descriptor))
        throw new ApplicationException(string.Format("Incompatible RecordFormatDescriptor Version/Type  {0} {1}",_rec.getVersion, _rec.GetType()));

      ConvolutionRecordV2Descriptor cfd = _rec as ConvolutionRecordV2Descriptor;
      // Accepts IDs 128 through 128 + MaxConvolutionNodes inclusive, which is one more than the
      // node count.
      if (cfd.getSourceID < 128 || cfd.getSourceID > 128+MaxConvolutionNodes)
        throw new ApplicationException("Invalid Source ID in Convolution Fromat Descriptor");
      if (!m_WWInitialized)
      { 
        m_WW = cfd.m_WW;
        m_WWInitialized = true;
      }
      else if (m_WW != cfd.m_WW)
        throw new ApplicationException(string.Format("ConvolutionProcessor: Unequal m_WW unsupported {0} {1}", cfd.m_WW, m_WW));
    }

    // Create layer class
    protected ConvLayer InitLayer(BYRecord _rec)
    {
      // Pop throws InvalidOperationException if more than cAlignmentDepth time marks are open at
      // once.
      ConvLayer cl = m_LayersPool.Pop() as ConvLayer;
      cl.AddRecord(_rec);
      // Hashtable.Add throws if a layer with this time mark already exists.
      m_Layers.Add(_rec.TimeMark, cl);
      return cl;
    }

    /// Add nodal record to layer. If layer is complete -
    /// process and dispose
    protected void AddRecord(BYRecord _rec)
    {
      short src = (short)_rec.SourceID;
      ConvLayer cl = m_Layers[_rec.TimeMark] as ConvLayer;
      bool complete = false;
      if (cl == null)
      { 
        cl = InitLayer(_rec);
        // With a single source, one record already completes the layer.
        complete = (NumberOfSources == 1);
      }
      else
        complete = cl.AddRecord(_rec);
      if (complete)
        CompleteLayer(cl);

    }

    // Complete Layer
    // - complete record processors and dispose
    protected virtual void CompleteLayer(ConvLayer _tl)
    {
      // A sequence break is only counted; processing still goes on.
      CheckTimeSequenceBreak(_tl.TimeMark);
      // Clear all layers prior to this
      ICollection cl = ((Hashtable)m_Layers.Clone()).Keys;
      int delta=0;
      foreach (uint _time in cl)
      { 
        // Unsigned subtraction cast to int, so wrapped time marks still compare by their signed
        // difference. Older layers give a positive delta and are dropped as incomplete.
        delta = (int)(_tl.TimeMark - _time);
        if (delta > 0)
        {
          ConvLayer lay = m_Layers[_time] as ConvLayer;
          DisposeLayer(lay);
          ErrOldLayers++;
          prevBreak=_time;
        }
      }
      // process
      for (int i = 0; i < _tl.Count; i++)
      {
        BYRecord _r = _tl.m_Nodes[i];
        ProcessRecord(_r);
      }
      m_CompleteLayers++;
      DisposeLayer(_tl);
    }

    // Check and record sequence breaks
    public bool CheckTimeSequenceBreak(uint _cur)
    {
      // Unsigned difference, so wraparound of the time mark still gives the expected m_WW step.
      bool incr = ((_cur - prevMarker) != m_WW);
      bool BreakRet = false;
      if (SequenceStarted)
      {
        if (incr)
        {
          BreakRet = true;
          ErrSequence++;
        }
      }
      prevMarker = _cur;
      SequenceStarted = true;
      return BreakRet;
    }

    // Dispose the layer
		protected void DisposeLayer(ConvLayer _tl)
		{
			m_Layers.Remove(_tl.TimeMark);
			// Returns the layer's records to the record pool before the layer itself goes back to
			// its pool.
			_tl.Reset(m_RecordPool);
			m_LayersPool.Push(_tl);
		}

    /// <summary>
    /// Main Entry:
    /// Process the stream
    /// </summary>
    /// <param name="_buf">input/output buffer</param>
    /// <param name="_count">buffer length</param>
    public override bool ProcessBuffer(IWordMem _buf, UInt32 _count)
    {
      if (m_FormatDescriptor == null)
        throw new ApplicationException("StructuredStreamProcessor: no StreamFormat");
      // ind is shared with the extractor; a partly extracted record is kept in m_TempRecord and
      // finished on the next call.
      ind = 0;
      m_Read += _count;
      while (ind != _count)
      {
        if (m_TempRecord == null)
          m_TempRecord = m_RecordPool.Pop() as BYRecord;
        BYRecord rec = m_TempRecord;
        m_Extractor.ExtractRecord(_buf, ref ind, rec, _count);
        if (rec.state != RecordState.RecordComplete)
          return true;              // skip the rest
        else
          m_TempRecord = null;
        // Maps IDs 128.. to node indices 0..NumberOfSources-1; anything else is counted and
        // recycled.
        short _src = (short)(rec.SourceID - (uint)128);
        // Sanity
        if (_src < 0 || _src >= NumberOfSources)
        {  // invalid convolution node ID
          ErrNonIDRecords++;
          rec.Reset();
          m_RecordPool.Push(rec);
          continue;
        }
        AddRecord(rec);         // Add Record to the layer
      }
      return true;
    }


    public override void PrintStatistics(TextWriter _log)
    {
      _log.WriteLine("ADCConvBufferProcessor Statistics");
      _log.WriteLine(string.Format("Complete Layers {0}, SeqBreaks {1} NonIDRecs {2}, Old {3} left {4}",
        m_CompleteLayers, ErrSequence, ErrNonIDRecords, ErrOldLayers, m_Layers.Count));
      base.PrintStatistics(_log);
    }


    protected class ConvLayer
    {
      // Number of input fields completed
      public int Count = 0;
      // Time Mark
      public uint TimeMark = 0;
      // Input record buffers - indexed acccording the Source ID
      public BYRecord[] m_Nodes = null;
      // Init the layer
      public ConvLayer(int _nodes)
      {
        m_Nodes = new BYRecord[_nodes];
      }

      // Dispose nodes back to the pool and reset
      public void Reset(Stack _pool)
      {
        Count = 0;
        TimeMark = 0;
        for (int i = 0; i < m_Nodes.Length; i++)
          if (m_Nodes[i] != null)
          {
            m_Nodes[i].Reset();
            _pool.Push(m_Nodes[i]);
            m_Nodes[i] = null;
          }
      }

      // Add Record
      // - adds the record to the layer and notifies the caller 
      // - if the layer is complete
      public bool AddRecord(BYRecord _rec)
      {
        // The node index assumes an ID range already checked by ProcessBuffer.
        short ind = (short)(_rec.SourceID - (uint)128);
        if (m_Nodes[ind] != null)
          throw new ApplicationException("Duplicate TimeMark/ID in Convolution Processor");
        m_Nodes[ind] = _rec;
        if (Count == 0)
          TimeMark = _rec.TimeMark;
        Count++;
        // The layer is complete once every source slot is filled.
        if (Count == m_Nodes.Length)
          return true;
        return false;
      }
    }

	}
}
