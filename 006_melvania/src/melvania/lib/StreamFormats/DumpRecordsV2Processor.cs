using System;
using System.IO;

namespace melvania.lib.StreamFormats
{
	public class DumpRecordsV2Processor:RecordsV2Processor
	{
		public uint m_DumpBufferSize;
		public int m_Channels;
		public uint FullBuffers;
		public uint IncompleteSegments;
		protected uint MarkerFactor;
		public override int ChannelsPerNode { get { return m_Channels;} }

		public override void Reset()
		{
			base.Reset ();
			FullBuffers= 0;
			IncompleteSegments =0;
		}
		protected override bool CheckRecordLength(BYRecord _rec)
		{
			// The payload must hold a whole number of marker steps; for BA83, with a factor of 2,
			// an odd count fails.
			if(_rec.PayLoadFillCount%MarkerFactor != 0) return false;
			if(m_DeviceType == DeviceType.BA83 && _rec.PayLoadFillCount != 0x40) return false;
			return true;
		}
		public override bool CheckTimeSequenceBreak(BYRecord _rec)  
		{
			// Marker must advance by quads over factor; e.g. 64 BA83 quads at factor 2 expect the
			// marker to rise by 32.
			bool err = ! (_rec.TimeMark == prevMarker + _rec.PayLoadFillCount/MarkerFactor);
			if(!err) return err;
			// there is one trap here.. hope we never need that 9 back
			// we are heading towards a buffer end, cumulative length fits perfectly
			// the previous record has reached a fill count of 131, suggesting the next record is going to be final for that buffer
			// we got a 9!?
			// most likey this is one dropped record
			// dropping the 9 would be good, but other than loosing as much data to len 16 we can not pad here
			// no can do!
			if(m_DeviceType == DeviceType.S3DA && 
				CurrentQuadCount == m_DumpBufferSize - 9 && 
				_rec.PayLoadFillCount == 9 && CurrentSequenceLength == 131) return false;

			return true;
		}
    
		public override void PrintStatistics(TextWriter _log)
		{
			base.PrintStatistics (_log);
			_log.WriteLine(string.Format("\tDumpRecordsProcessor FullBuffers  :{0} IncompleteSegments {1}",FullBuffers, IncompleteSegments));
			_log.Flush();
		}
		protected override void VerifyRecordDescriptors(RecordFormatDescriptor _rec)
		{
			base.VerifyRecordDescriptors (_rec);
			if(!(_rec is DumpRecordDescriptor))
				throw new ApplicationException(string.Format("Incompatible RecordFormatDescriptor Version/Type  {0} {1}", _rec.getVersion , _rec.GetType()));
			else
			{
				DumpRecordDescriptor dr = _rec as DumpRecordDescriptor;
				m_DumpBufferSize = (uint)dr.getDumpBufferSize;
				MarkerFactor = dr.getTimeMarkerFactor;
				m_Channels = dr.getADCChannels;
			}
		}
    /// <summary>
    /// Flags a segment cut short when an input buffer ends before the dump buffer is full.
    /// </summary>
    public virtual void InputBufferBoundary()
    {
      if(CurrentQuadCount != m_DumpBufferSize)
        IncompleteSegments=1;
    }
		public override bool ProcessRecord(BYRecord _rec)
		{
			if(!base.ProcessRecord (_rec))
			{
				IncompleteSegments= 0;
				return false;
			}
			else
			{
				IncompleteSegments= 0;
				// A full dump buffer ends the sequence, so the next record restarts timing without
				// a break check.
				if(CurrentQuadCount == m_DumpBufferSize)
				{
					FullBuffers++;
					MaxSequenceLength = CurrentSequenceLength;
					MaxQuadCount = m_DumpBufferSize;
					SequenceStarted = false;
					CurrentQuadCount = 0;
					CurrentSequenceLength = 0;
					prevMarker = 0;
					prevPayLoadCount = _rec.PayLoadFillCount;
				}
				// nothing extra to do 
				return true;
			}
		}
	}
}
