/*
 * Record processor for convolution records. It accepts only payloads of exactly four words,
 * reports zero channels per node, and copies m_WW from its ConvolutionRecordV2Descriptor when the
 * format is set.
 */
using System;

namespace melvania.lib.StreamFormats
{
	public class ConvolutionRecordsV2Processor:RecordsV2Processor
	{
		public uint m_WW;
		public override int ChannelsPerNode { get { return 0;} }

		public override void Reset()
		{
			base.Reset ();
		}
		protected override bool CheckRecordLength(BYRecord _rec)
		{
			if(_rec.PayLoadFillCount != 4) return false;
			return true;
		} 
		protected override void VerifyRecordDescriptors(RecordFormatDescriptor _rec)
		{
			base.VerifyRecordDescriptors (_rec);
			if(!(_rec is ConvolutionRecordV2Descriptor))
				throw new ApplicationException(string.Format("Incompatible RecordFormatDescriptor Version/Type  {0} {1}", _rec.getVersion , _rec.GetType()));
			else
			{
				ConvolutionRecordV2Descriptor cr = _rec as ConvolutionRecordV2Descriptor;
				m_WW = cr.m_WW;
			}
		}
	}
}
