/*
 * Processes a record stream in which every record must be a convolution or combined descriptor.
 * Setting StreamFormat validates and registers the formats through the base class, then attaches
 * one ConvolutionRecordsV2Processor per convolution record, keyed by its source ID. Combined
 * records get no processor, so their records are dropped at dispatch.
 */
using System;
using System.Collections;


namespace melvania.lib.StreamFormats
{
	public class ConvRecordsProcessor:StructuredStreamProcessor
	{
		public const short m_BaseID=0x80;
		public ConvRecordsProcessor()
		{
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
					if(!(rfd is ConvolutionRecordV2Descriptor) && !(rfd is CombinedRecordV2Descriptor))
            throw new ApplicationException(string.Format("Incompatible RecordFormatDescriptor Version/Type  {0} {1}", rfd.getVersion , rfd.GetType()));
				}
			}
		}
		/// <summary>
		/// This is virtual so a subclass can attach a different processor type. A repeated ID
		/// throws in SetProcessor.
		/// </summary>
		protected virtual void SetRecordProcessor(short id)
		{
			SetProcessor(new ConvolutionRecordsV2Processor(),id);	
		}
		public override StreamFormatDescriptor StreamFormat
		{set{
				 base.StreamFormat = value;
				foreach(DictionaryEntry kp in ((RecordStreamDescriptorV2)value).Records)
					if(kp.Value is ConvolutionRecordV2Descriptor)
					{
						ConvolutionRecordV2Descriptor rfd = kp.Value as ConvolutionRecordV2Descriptor;
						SetRecordProcessor(rfd.getSourceID); 
					}
		}}
	}
}
