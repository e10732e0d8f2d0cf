/*
 * Wires analyzer objects into scan filter chains used by hardware tests. Each chain class makes
 * its analyzer or processor in its constructor. BuildChainComponents first lets the base class
 * build its part of the chain, then creates a test filter that receives both the chain and that
 * analyzer, so the filter and the chain's statistics output share the same object. The file-based
 * chain reads from a named file and also adds a terminator filter.
 */
using System.IO;

using melvania.lib.Streaming;
using melvania.lib.StreamFormats;
using melvania.lib.HWEnv;

namespace HardwareTests
{
  //--------------------------------------------
  public class SequentialAnalyzeSegment : melvania.sc.ScanStreaming.ChainSegment
  //--------------------------------------------
  {
    /// <summary>
    /// Created in the constructor and handed to the filter made in BuildChainComponents, so
    /// PrintStatistics reports whatever that filter fed into it.
    /// </summary>
    public SequentialAnalyzer m_tester;

    //--------------------------------------------
    public SequentialAnalyzeSegment(IFilterChain _head)
      : base(_head)
    //--------------------------------------------
    {
      m_tester = new SequentialAnalyzer();
    }

    //--------------------------------------------
    public override void BuildChainComponents()
    //--------------------------------------------
    {
      base.BuildChainComponents();
      // The base components are built first. The filter gets this segment and the shared analyzer.
      // The local is not read again, so only the constructor call matters here.
      SequentialTestFilter _TestRecordFilter = new SequentialTestFilter(this, m_tester);
    }

    //--------------------------------------------
    public override void PrintStatistics(TextWriter _log)
    //--------------------------------------------
    {
      base.PrintStatistics(_log); 
      // Writes the chain's own statistics first, then the analyzer's.
      m_tester.PrintStatistics(_log);
    }
  }


  //--------------------------------------------
  public class StreamRecordsV2Segment : melvania.sc.ScanStreaming.ChainSegment
  //--------------------------------------------
  {
    public RecordV2Extractor m_Extractor;

    //------------------------------------------
    public StreamRecordsV2Segment(IFilterChain _head)
      : base(_head)
    //------------------------------------------
    {
      m_Extractor = new RecordV2Extractor();
    }

    //--------------------------------------------
    public override void BuildChainComponents()
    //--------------------------------------------
    {
      base.BuildChainComponents();
      // Same pattern as the sequential segment: the base build runs first, then the filter is
      // constructed with the shared extractor.
      TestRecordV2Filter _TestRecordFilter = new TestRecordV2Filter(this, m_Extractor);
    }

    //--------------------------------------------
    public override void PrintStatistics(TextWriter _log)
    //--------------------------------------------
    { m_Extractor.PrintStatistics(_log); }
  }

  //--------------------------------------------
  public class StreamDumpAnalyzerV2OpenSegment : melvania.sc.ScanStreaming.ChainSegment
  //--------------------------------------------
  {
    public IStreamProcessor m_StreamProcessor;
    
    //--------------------------------------------
    public StreamDumpAnalyzerV2OpenSegment(IFilterChain _h)
      : base(_h)
    //--------------------------------------------      
    {
      // This segment has no PrintStatistics override, so the processor's counters are not written
      // by it.
      m_StreamProcessor = new DumpRecordsV2Analyzer();
    }

    //--------------------------------------------
    public override void BuildChainComponents()
    //--------------------------------------------
    {
      base.BuildChainComponents();
      TestRecordAnalysisFilter _TestAnalysisFilter = new TestRecordAnalysisFilter(this, m_StreamProcessor);
    }

  }

  //---------------------------------------------
  public class FileStreamDumpRecordsV2AnalyzerChain : melvania.sc.ScanStreaming.FileStreamChain
  //---------------------------------------------
  {
    public IStreamProcessor m_StreamProcessor;

    //------------------------------------------
    public FileStreamDumpRecordsV2AnalyzerChain(string _FileName, ushort _id, uint _Factor)
      : base(_FileName)
    //------------------------------------------
    {
      // Created before BuildChainComponents runs, which passes this same processor to the analysis
      // filter.
      m_StreamProcessor = new DumpRecordsV2Analyzer();
    }

    //--------------------------------------------
    public override void BuildChainComponents()
    //--------------------------------------------
    {
      base.BuildChainComponents();
      TestRecordAnalysisFilter _TestElementProcessor = new TestRecordAnalysisFilter(this, m_StreamProcessor);
      // Built after the analysis filter. Of the chains here, only this file-based one adds a
      // terminator.
      TestTerminatorFilter _TestTerminatorFilter = new TestTerminatorFilter(this, "Terminator");
    }

    //--------------------------------------------
    public override void PrintStatistics(TextWriter _log)
    //--------------------------------------------
    {
      // Prints a banner line, then the file-chain statistics, then the processor's statistics.
      _log.WriteLine("***********FileStreamDumpRecordsV2AnalyzerTester Statistics");
      base.PrintStatistics(_log);
      m_StreamProcessor.PrintStatistics(_log);
    }      

  }

}
