using System;
using System.IO;

namespace melvania.lib.StreamFormats
{
	public abstract class RecordsV2Processor:RecordsProcessorBY
	{
		//time marker error control
		public uint prevMarker;
		public uint prevPayLoadCount;
		public bool SequenceStarted;
		public uint CurrentQuadCount;
		public uint CurrentSequenceLength;
		public uint MaxSequenceLength;
		public long  MaxQuadCount;
		public int segmentBreaks;
		public int ErrorBadPayloadCount;
		public abstract int ChannelsPerNode {get;}

		public override void Reset()
		{
			base.Reset ();
			ErrorBadPayloadCount = 0;

			prevMarker = 0;
			prevPayLoadCount = 0;
			SequenceStarted=false;
			CurrentQuadCount = 0;
			CurrentSequenceLength=0;
			MaxSequenceLength = 0;
			MaxQuadCount = 0;
			segmentBreaks = 0;
		}
		public virtual void ResetOutputBuffer(){}
		public override void PrintStatistics(TextWriter _log)
		{
			base.PrintStatistics (_log);
			_log.WriteLine(string.Format("\t{0} MaxSequenceLength: {1}  MaxSequenceQuadCount {2} ",GetType(), MaxSequenceLength , MaxQuadCount));
			_log.WriteLine(string.Format("\t\tTimeSequenceBreaks :{0} Invalid Length {1}",segmentBreaks, ErrorBadPayloadCount));
			_log.Flush();
		}

		protected override void VerifyRecordDescriptors(RecordFormatDescriptor _rec)
		{
			base.VerifyRecordDescriptors (_rec);
			if(!(_rec is RecordV2FormatDescriptor))
				throw new ApplicationException(string.Format("Incompatible RecordFormatDescriptor Version/Type  {0} {1}", _rec.getVersion , _rec.GetType()));
		}

    public virtual void OnInputBufferBoundary()
    {
    }
		/// <summary>
		/// Returns true for a break. The base never reports one, so only overrides can.
		/// </summary>
		public virtual bool CheckTimeSequenceBreak(BYRecord _rec)  	// returns false if correct sequence, break otherwise, good style for overrides
		{
			return false; 
		}
		protected virtual bool CheckRecordLength(BYRecord _rec)   	// returns true, if correct length, false otherwise
		{
			return true; 
		}
		/// <summary>
		/// Returns false only when a time break starts a new sequence. Bad-length records are
		/// counted and dropped but still return true.
		/// </summary>
		public override bool ProcessRecord(BYRecord _rec)
		{
			base.ProcessRecord (_rec);
			// The first record of a sequence is taken as the reference for marker and length, and
			// is never checked itself.
			if(!SequenceStarted)
			{
				ResetOutputBuffer();
				SequenceStarted=true;
				prevMarker = _rec.TimeMark;
				prevPayLoadCount = _rec.PayLoadFillCount;
				CurrentSequenceLength = 1;
				CurrentQuadCount = _rec.PayLoadFillCount;
				return true;
			}
			else
			{
				bool err=false;
				if(!CheckRecordLength(_rec))  // there shouldn't be a record with utter garbage, datarecords of the wrong length, hence this check, do note that if we do this
				{											// we need to e careful one higher up don't get confused by this and treat a false return value as meaning a timing error in the currently fused datastream
					ErrorBadPayloadCount++;		// while this is true, the record was not processed though, so no data from a record with the wrong length has entered the stream at this point
					err=true;							// we don't get here unless we get past the initial case where seuqence started is false
					return true;
				}
				if(!err)err=CheckTimeSequenceBreak(_rec);  // all records, except the developer should have exactly the same record payload length, due to fusing mechanism
															 // and the timestamping policy
															 // therfore a simple check at all record boundaries that ^time of current record - time of previous record == nominal^ after each record
				if(!err)															 // if so, processing the new record, otherwise, we may have a some data going missing, or garbage (FPGA reset) and we 
				{															 // need to start over timestamping the sequence, i.e. we do not process the new record at this point other than to timestamp it at this point						
					CurrentQuadCount += _rec.PayLoadFillCount;
					prevMarker = _rec.TimeMark;
					prevPayLoadCount = _rec.PayLoadFillCount;
					CurrentSequenceLength++;
					return true;
				}
				else
				{
					// Flushes the segment before the marker reset, so output before the break
					// stays apart from what follows.
					segmentBreaks++;
					Flush();
					// start new sequence, current records will be processed from next call, check end of loop
					prevMarker = _rec.TimeMark;
					prevPayLoadCount = _rec.PayLoadFillCount;
					MaxSequenceLength = Math.Max(MaxSequenceLength,CurrentSequenceLength);
					CurrentSequenceLength=1;
					MaxQuadCount = Math.Max(MaxQuadCount, CurrentQuadCount);
					CurrentQuadCount = _rec.PayLoadFillCount;
					return false; 
				}
			}
		}

		protected void LogTimeSequenceBreak(BYRecord _rec)
		{
			// At most ten breaks are logged, and none before the first sequence has closed or when
			// the current count equals one full 16384-quad buffer.
			if (MaxSequenceLength != 0 && LogCount < 10 && CurrentQuadCount != 0x4000)
			{
				LogCount++;
				m_errors.Add(string.Format("\t TimeMarkBreak: Current Length = {0}, CurrentQuad {1}", CurrentSequenceLength, CurrentQuadCount));
				m_errors.Add(string.Format("\t PrevRecord Length {0}, TimeMark {1}", prevPayLoadCount, prevMarker));
				m_errors.Add(string.Format("\t CurrentRecord Length {0}, TimeMark {1}", _rec.PayLoadFillCount, _rec.TimeMark));
			}
		}
	}
}
