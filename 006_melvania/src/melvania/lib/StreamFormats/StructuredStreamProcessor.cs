/*
 * Splits incoming word buffers into records and routes each complete record to the processor
 * registered for its source ID. StreamFormat and SetProcessor fill two 256-entry tables indexed by
 * source ID, and whichever runs second hands the format to the processor, so either order works.
 * ProcessBuffer and Reset need StreamFormat first, because they use the extractor it creates.
 */
using System;
using System.Collections;
using System.IO;
using melvania.lib.StreamFormats;

namespace melvania.lib.StreamFormats
{
	public class StructuredStreamProcessor:StreamProcessorBase,IStructuredStreamProcessorBY
	{
		/// <summary>
		/// Reused across records and across ProcessBuffer calls; it is reset only between records
		/// within a buffer, and in Reset.
		/// </summary>
		protected BYRecord					m_Record=new BYRecord();
		protected IRecordProcessorBY[]		m_RecordProcessors = new IRecordProcessorBY[0x100];
    protected RecordV2FormatDescriptor[] m_RecordFormats = new RecordV2FormatDescriptor[0x100];
		protected RecordV2Extractor			m_Extractor;
		/// <summary>
		/// Read position within the current buffer. The extractor advances it, and it restarts at 0
		/// on each ProcessBuffer call.
		/// </summary>
		protected uint						ind;
    public int ErrNonIDRecords = 0;
    public ulong m_Read = 0;
    public int LogCount = 0;
    public System.Collections.ArrayList m_errors = new System.Collections.ArrayList();
    /// <summary>
    /// Counts SetProcessor registrations; DumpRecordsProcessor uses it to allow only one source.
    /// </summary>
    public int NumberOfSources=0;
		public RecordStreamDescriptorV2 m_Descriptor;


		public override StreamFormatDescriptor StreamFormat
		{set{
				base.StreamFormat = value;
				VerifyRecordDescriptors(value);
				m_Descriptor = (RecordStreamDescriptorV2)value;
				m_Extractor = new RecordV2Extractor();
				m_Extractor.StreamFormat = value;
				foreach (DictionaryEntry kp in m_Descriptor.Records)
				{
					RecordV2FormatDescriptor rfd = kp.Value as RecordV2FormatDescriptor;
					int id = rfd.getSourceID;
          // Formats are never cleared, so a second StreamFormat with the same IDs, or two records
          // sharing one ID, throws.
          if (m_RecordFormats[id] == null)
            m_RecordFormats[id] = rfd;
          else
            throw new System.ApplicationException(string.Format("RecordStreamProcessor : Duplicate Format for Record ID: {0}", id));  
					if(m_RecordProcessors[id] != null)
						m_RecordProcessors[id].RecordFormat=rfd;
				}
		}}
		public virtual void SetProcessor(IRecordProcessorBY _proc, int _id)
		{
			if (_id > 0xff) throw new ApplicationException(string.Format("Invalid RecordProcessor ID {0}", _id));
			if (m_RecordProcessors[_id] != null) throw new ApplicationException(string.Format("Duplicate RecordProcessor ID {0}", _id));
			else
				m_RecordProcessors[_id] = _proc;
			// Assigning the format makes the processor verify it and read its settings.
			if(m_RecordFormats[_id] != null)
					m_RecordProcessors[_id].RecordFormat=m_RecordFormats[_id];
      NumberOfSources++;
		}
		public override void Reset()
		{
			base.Reset ();
			// m_Extractor exists only after StreamFormat has been set, so calling Reset before
			// that throws a NullReferenceException.
			m_Extractor.Reset();
      ind = 0;
      m_Record = new BYRecord();
			m_errors = new System.Collections.ArrayList();
      LogCount = 0;
      m_Read = 0;
      ErrNonIDRecords = 0;
		}
		protected virtual void VerifyRecordDescriptors(StreamFormatDescriptor _d)
		{
			if(!(_d is RecordStreamDescriptorV2))
				throw new ApplicationException(string.Format("Incompatible StreamFormat Descriptor  {0}", _d.GetType()));
			else
			{
				RecordStreamDescriptorV2 d = _d as RecordStreamDescriptorV2;
				if(d.Records.Count == 0)
					throw new ApplicationException(string.Format("StructuredStreamProcessor: No record descriptors"));

				foreach (DictionaryEntry kp in d.Records)
				{
					RecordFormatDescriptor rfd = kp.Value as RecordFormatDescriptor;
					if(!(rfd is RecordV2FormatDescriptor))
						throw new ApplicationException(string.Format("Incompatible RecordFormatDescriptor Version/Type  {0} {1}", rfd.getVersion , rfd.GetType()));
				}
			}
		}
		public override bool ProcessBuffer(IWordMem _buf, uint _count)
		{
			if (m_FormatDescriptor == null) throw new ApplicationException("StructuredStreamProcessor: no StreamFormat");
			ind = 0;
			m_Read += _count;
			
			while (true)
			{
				m_Extractor.ExtractRecord(_buf, ref ind, m_Record, _count);
				if (m_Record.state == RecordState.RecordComplete)
				{
					ProcessRecord(m_Record);
				}
				// The break comes before m_Record.Reset, so a record still open when the buffer
				// ends stays in m_Record for the next call.
				if (ind == _count)
					break;
				m_Record.Reset();
			}
			return true;
		}
		public virtual void ProcessRecord(BYRecord _rec)
		{
			// Records whose ID has no registered processor are skipped without counting.
			if (m_RecordProcessors[_rec.SourceID] == null)
				return;
			m_RecordProcessors[_rec.SourceID].ProcessRecord(_rec);
		}
		public override void PrintStatistics(TextWriter _log)
		{
      _log.WriteLine("\tStructuredStreamProcessor Statistics: Total data processed: {0}, records with unexpeced ID's {1}", m_Read, ErrNonIDRecords );
			foreach(String str in m_errors)
				_log.WriteLine(str);           
      m_Extractor.PrintStatistics(_log);
			
			// This loop covers IDs 0 to 254.
			for(int i=0;i<0xff;i++)
				if (m_RecordProcessors[i] != null)
					m_RecordProcessors[i].PrintStatistics(_log);
		}
	}
}
