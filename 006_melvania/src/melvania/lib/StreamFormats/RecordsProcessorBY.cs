/*
 * Base record processor for one source. Setting RecordFormat stores the descriptor, then verifies
 * that it is a RecordV2FormatDescriptor and copies its source ID and device type. ProcessRecord
 * only counts records, and the other virtuals are no-ops for subclasses to override. Reset zeroes
 * the counters and replaces the error list.
 */
using System;
using System.Collections;
using System.IO;

namespace melvania.lib.StreamFormats
{
	public class RecordsProcessorBY : IRecordProcessorBY
	{
		public uint m_Id;
		protected RecordFormatDescriptor m_RecordFormat;
		public System.Collections.ArrayList m_errors = new System.Collections.ArrayList();
		public DeviceType m_DeviceType;
		public int LogCount = 0;
		public int errcount = 0;
		public int m_RecordCount=0;

		public virtual void Reset()
		{
			errcount = 0;
			m_errors = new System.Collections.ArrayList();
			LogCount = 0;
			m_RecordCount=0;
		}

		public virtual RecordFormatDescriptor RecordFormat
		{set{m_RecordFormat = value; VerifyRecordDescriptors(value); }}
	
		protected virtual void VerifyRecordDescriptors(RecordFormatDescriptor _rec)
		{
			if(!(_rec is RecordV2FormatDescriptor))
				throw new ApplicationException(string.Format("Incompatible RecordFormatDescriptor Version/Type  {0} {1}", _rec.getVersion , _rec.GetType()));
			else
			{
				RecordV2FormatDescriptor cr = _rec as RecordV2FormatDescriptor;
				m_Id=(uint)cr.getSourceID;
				m_DeviceType=cr.getDeviceType;
			}
		}
	  public virtual void SetOutputBuffers(IWordMemRW[] _bufs){}
		public virtual bool ProcessRecord(BYRecord _rec)
		{
			m_RecordCount++;
			return true;
		}
		public virtual void PrintStatistics(TextWriter _log)
		{
			_log.WriteLine(string.Format("\t\tRecordProcessor for ID:{0}/{1}: RecordCount: {2} ErrorCount {3} ", m_Id, m_DeviceType, m_RecordCount, errcount));
			// Every entry in m_errors must be a string, or this cast throws.
			foreach(String str in m_errors)
				_log.WriteLine(str);
		}
    public virtual void Flush(){}
    public RecordsProcessorBY(){}
	}
}
