/*
 * Attaches a DumpRecordsV2Processor under the dump stream's single source ID once the format is
 * set.
 */
namespace melvania.lib.StreamFormats
{
	public class DumpRecordsV2Analyzer:DumpRecordsProcessor
	{
		public DumpRecordsV2Analyzer()
		{
		}
		public override StreamFormatDescriptor StreamFormat
		{
			set{
				base.StreamFormat =value;
				SetProcessor(new DumpRecordsV2Processor(),m_Id); 
			}
		}
	}
}
