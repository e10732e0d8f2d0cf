/*
 * Runs filter chains that scan streams. RunAsync builds the components, connects them and starts
 * the chain, and Stop cancels it and waits. FileStreamChain makes a file reader the head filter
 * and takes the stream format from the file itself, not from the StreamFormat setter. m_Cancel is
 * shared with the reader, so Stop also ends file reading.
 */
using System;
using System.IO;

using melvania.lib.Streaming;
using melvania.lib.StreamFormats;

namespace melvania.sc.ScanStreaming
{
  //---------------------------------------
  public abstract class ScanChainBase : FilterChain
  //---------------------------------------
  {
    /// <summary>
    /// The first filter of the chain, set by BuildChainComponents in subclasses.
    /// </summary>
    protected BaseFormattedStreamFilter m_HeadFilter;
    public abstract StreamFormatDescriptor StreamFormat { set;  }

    protected StreamFormatDescriptor m_Format;

    public string m_Name = "";

    //-------------------------------
    public override void RunAsync()
    //-------------------------------
    {
      // Build and connect must finish before Start. Only exceptions from Start are caught.
      BuildChainComponents();
      CompleteConnection();
      try
      {
        // A failure while starting is reported and the chain is stopped, not rethrown.
        Start();
      }
      catch (System.Exception ex)
      {
        melvania.lib.HWEnv.HWDebugging.DiagnosticMessage(ex.ToString());
        Stop();
      }
    }

    //-------------------------------
    public sealed override void Stop()
    //-------------------------------
    {
      // Signals cancellation first, so the wait can return, then stops the base chain. Sealed, so
      // subclasses can't change this order.
      m_Cancel.Set();
      SyncWaitComplete();
      base.Stop();
    }

    //--------------------------------------------------
    public override void PrintStatistics(TextWriter _log)
    //--------------------------------------------------
    {
      // Names the chain and its runtime type before the base statistics.
      _log.WriteLine(String.Format(" Statistics for Chain {0} of type {1}", m_Name, GetType()));
      base.PrintStatistics(_log);
    }
  }


  //---------------------------------------
  public class FileStreamChain : ScanChainBase
  //---------------------------------------
  {
    public string m_FileName;

    protected long m_StartPosition;
    protected System.IO.Stream m_FileStream;

    protected FormattedFileReadFilter m_FileReader;
    protected bool m_ContinuousMode;

    //-----------------------------------------
    public bool ContinuousMode
    //-----------------------------------------
    {
      get {return m_ContinuousMode; }
      set { m_ContinuousMode = value;
            // Passed on only if the reader exists. BuildChainComponents applies the stored value
            // later, so setting it before the build also works.
            if (m_FileReader != null)
              m_FileReader.ContinuousMode = value; }
    }

    public override StreamFormatDescriptor StreamFormat
    {
      // The format always comes from the file's descriptor.
      set { throw new System.ApplicationException("Can not set stream format in FileChain"); }
    }

    //-----------------------------
    public FileStreamChain(string _FileName)
    //-----------------------------
    {
      m_FileName = _FileName;
    }

    //-------------------------------
    public override void BuildChainComponents()
    //-------------------------------
    {
      // Opened read-only. Other processes may still read the file.
      FileStream _FileStream = new FileStream(m_FileName, FileMode.Open, FileAccess.Read, FileShare.Read);
      m_FileReader = new FormattedFileReadFilter(this, _FileStream, 0);
      m_HeadFilter = m_FileReader;
      // The reader uses the chain's cancel event, so Stop interrupts reading.
      m_FileReader.StopEvent = m_Cancel;

      // The descriptor is read from the file before streaming starts and becomes the head filter's
      // output format.
      m_Format = m_FileReader.ReadDescriptor();
      m_HeadFilter.OutputFormat = m_Format;
      m_FileReader.ContinuousMode = m_ContinuousMode;
    }
  }
}
