/*
 * Adapts a single-source dump stream for charting. Assigning StreamFormat validates it, registers
 * a DumpRecordsV2Extractor under the stream's source ID, and copies that extractor's output format
 * and points per buffer. SetOutputBuffers and Flush forward to the extractor.
 */
using melvania.lib.StreamFormats;

namespace melvania.lib.StreamFormats
{
public class ADCDumpBufferExtractor : DumpRecordsProcessor , IChartBufferExtractor
{
  public IWordMemRW[] DumpBuffers;
  private OnChartBufferComplete m_BufferSwapper;
  public uint m_PointsPerBuffer;
  private StreamFormatDescriptor m_OutputFormat; 

  public ADCDumpBufferExtractor() { }
  public OnChartBufferComplete BufferSwapper { set { m_BufferSwapper = value; } }
	public override StreamFormatDescriptor StreamFormat
	{
		set{
      base.StreamFormat = value;
      // Set BufferSwapper before StreamFormat, because the extractor keeps the delegate it is
      // given here.
      DumpRecordsV2Extractor recordProc = new DumpRecordsV2Extractor(m_BufferSwapper);
        SetProcessor(recordProc,m_Id);

      DumpBuffers = new IWordMemRW[m_Channels];
      m_OutputFormat = recordProc.OutputFormat;
      // This value is already computed, because SetProcessor passed the record format to the
      // extractor.
      m_PointsPerBuffer = ((DumpRecordsV2Extractor) m_RecordProcessors[m_Id]).m_PointsPerBuffer;
		}
	}
  public void SetOutputBuffers(IWordMemRW[] _bufs)
  {
    m_RecordProcessors[m_Id].SetOutputBuffers(_bufs);
  }
  public void Flush()
  {
    m_RecordProcessors[m_Id].Flush();
  }
  public uint PointsPerBuffer { get { return m_PointsPerBuffer; } } 
  public StreamFormatDescriptor OutputFormat { get { return m_OutputFormat; } }
}
}
