/*
 * Base for processors of a dump stream that has exactly one source. Its format check, run by the
 * base StreamFormat setter, requires dump record descriptors. It copies their channel count and
 * source ID into m_Channels and m_Id, which subclasses then use to register their single record
 * processor.
 */
using System;
using System.Collections;

namespace melvania.lib.StreamFormats
{
	public abstract class DumpRecordsProcessor:StructuredStreamProcessor
	{
		public int m_Channels;
		public int Channels{get{return m_Channels;}}
		public short m_Id;
		public DumpRecordsProcessor()
		{
		}
		public override void SetProcessor(IRecordProcessorBY _proc, int _id)
		{
			// A second registration throws, whatever its ID.
			if(NumberOfSources != 0) throw new ApplicationException("DumpRecordsV2Analyzer -- Only a single SourceID supported");
			else
				base.SetProcessor(_proc, _id);
		}
		protected override void VerifyRecordDescriptors(StreamFormatDescriptor _d)
		{
			base.VerifyRecordDescriptors (_d);
			if(!(_d is RecordStreamDescriptorV2))
				throw new ApplicationException(string.Format("Incompatible StreamFormat Descriptor  {0}", _d.GetType()));
			else
			{
				RecordStreamDescriptorV2 d = _d as RecordStreamDescriptorV2;
				foreach (DictionaryEntry kp in d.Records)
				{
					RecordFormatDescriptor rfd = kp.Value as RecordFormatDescriptor;
					if(!(rfd is DumpRecordDescriptor))
						throw new ApplicationException(string.Format("Incompatible RecordFormatDescriptor Version/Type  {0} {1}", rfd.getVersion , rfd.GetType()));
					DumpRecordDescriptor drd = rfd as DumpRecordDescriptor;
					// When there are several records, the last one enumerated sets these fields.
					m_Channels = drd.getADCChannels;
					m_Id = drd.getSourceID;
				}
			}
		}
	}
}
