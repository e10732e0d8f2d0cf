/*
 * Turns a word stream of V2 records into time-aligned groups holding one record per source.
 * RecordV2Extractor parses records word by word into pooled BYRecord objects.
 * AggregateRecordsProcessor maps each record's source ID to a queue index through DeviceIDMap and
 * keeps one circular queue per source. When any convolution queue holds cAlignmentDepth records,
 * it emits an AggregateRecord through the ProcessRec callback. Convolution records are grouped
 * only by exactly equal time marks, while each encoder contributes its latest record at or before
 * that time. The StreamFormat setter must run before ProcessBuffer, because it builds the map,
 * queues, pool and extractor.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace melvania.lib.StreamFormats
{
    #region RECORDSV2

    /// <summary>
    /// Builds the source-ID map from a RecordStreamDescriptorV2. Convolution sources get the first
    /// NConv queue indices and encoder sources the next NEnc.
    /// </summary>
    public abstract class AggregateProcessor : StreamProcessorBase
    {
        public const short m_BaseConvID = 128;
        public const short m_BaseEncID = 64;
        public int NConv, NEnc;
        /// <summary>
        /// Indexed by 8-bit source ID. A value of -1 means the ID has no descriptor, so its records
        /// are counted and dropped.
        /// </summary>
        public int[] DeviceIDMap; // 0...N_StreamProcessors-1
        protected RecordV2Extractor m_Extractor;
        protected uint ind;
        protected BYRecord m_Record;
        public RecordStreamDescriptorV2 m_Descriptor;

        public int NumberOfSources
        {
            get { return NConv + NEnc; }
        }

        public AggregateProcessor()
        {

        }

        /// <summary>
        /// Accepts only a RecordStreamDescriptorV2 whose Records values are all convolution or
        /// encoder descriptors. A dump or combined descriptor makes the assignment throw.
        /// </summary>
        protected void VerifyRecordDescriptors(StreamFormatDescriptor _d)
        {
            if (!(_d is RecordStreamDescriptorV2))
                throw new ApplicationException(String.Format("Incompatible StreamFormat Descriptor  {0}", _d.GetType()));
            RecordStreamDescriptorV2 dv2 = _d as RecordStreamDescriptorV2;
            foreach (DictionaryEntry entry in dv2.Records)
            {
                RecordFormatDescriptor rd = entry.Value as RecordFormatDescriptor;
                if (!(rd is ConvolutionRecordV2Descriptor) && !(rd is EncoderRecordV2Descriptor))
                    throw new ApplicationException(String.Format("Incompatible RecordFormatDescriptor Version/Type  {0} {1}", rd.getVersion, rd.GetType()));
            }
        }

        public override StreamFormatDescriptor StreamFormat
        {
            set
            {
                // The base checks run first, so a rejected descriptor throws before any map is
                // built.
                base.StreamFormat = value; //Includes RawV2
                VerifyRecordDescriptors(value);
                m_Descriptor = (RecordStreamDescriptorV2)value;
                // The extractor gets the same descriptor, so it parses with the same frame size
                // and padding mode.
                m_Extractor = new RecordV2Extractor();
                m_Extractor.StreamFormat = value;
                NConv = NEnc = 0;
                // Every ID starts at -1. IDs that have a descriptor are marked 0 as placeholders
                // and renumbered below.
                DeviceIDMap = new int[256];
                for (int i = 0; i < 256; i++)
                    DeviceIDMap[i] = -1;
                foreach (DictionaryEntry entry in ((RecordStreamDescriptorV2)value).Records)
                {
                    if (entry.Value is ConvolutionRecordV2Descriptor)
                    {
                        ConvolutionRecordV2Descriptor cd = entry.Value as ConvolutionRecordV2Descriptor;
                        DeviceIDMap[cd.getSourceID] = 0;
                        ++NConv;
                    }
                    else
                        if (entry.Value is EncoderRecordV2Descriptor)
                        {
                            EncoderRecordV2Descriptor ed = entry.Value as EncoderRecordV2Descriptor;
                            DeviceIDMap[ed.getSourceID] = 0;
                            ++NEnc;
                        }
                }

                {//enumerate
                    // Numbers the marked IDs in ascending order, the convolution range 128..191
                    // first and then the encoder range 64..127. For example, convolution IDs 128
                    // and 130 and encoder ID 64 become 0, 1 and 2, so an index below NConv is a
                    // convolution.
                    int j = 0;
                    for (int i = m_BaseConvID; i < m_BaseConvID + 64; i++)
                    {
                        if (DeviceIDMap[i] >= 0)
                            DeviceIDMap[i] = j++;
                    }
                    for (int i = m_BaseEncID; i < m_BaseEncID + 64; i++)
                    {
                        if (DeviceIDMap[i] >= 0)
                            DeviceIDMap[i] = j++;
                    }
                }
            }
        }
    }

    /// <summary>
    /// One aligned output group. Records holds convolution records at indices 0..NConv-1 and
    /// encoder records after them, and any slot may be null. IsComplete is true only when every
    /// convolution slot is filled.
    /// </summary>
    public class AggregateRecord
    {
        public uint TimeMark;

        public int NConv, NEnc;
        public BYRecord[] Records;
        public bool IsComplete;

        public AggregateRecord(int nconv, int nenc)
        {
            NConv = nconv;
            NEnc = nenc;
            Records = new BYRecord[NConv + NEnc];
        }

        /// <summary>
        /// Copies this group into _ar, reusing _ar's BYRecord objects and creating one only for an
        /// empty slot, so a consumer can keep a persistent copy. _ar must have at least NConv +
        /// NEnc slots.
        /// </summary>
        public void Copy(AggregateRecord _ar)
        {
            _ar.TimeMark = this.TimeMark;
            _ar.IsComplete = this.IsComplete;
            for (int i = 0; i < (NConv + NEnc); i++)
                if (Records[i] == null)
                    _ar.Records[i] = null;
                else
                {
                    if (_ar.Records[i] == null)
                        _ar.Records[i] = new BYRecord();
                    Records[i].Copy(_ar.Records[i]);
                }
        }

        /// <summary>
        /// Only clears the slots; the records themselves are not returned to any pool.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < (NConv + NEnc); i++)
                Records[i] = null;
            IsComplete = false;
        }
    }

    /// <summary>
    /// Records come from a fixed pool and go back to it when dropped or after a group is emitted.
    /// The ProcessRec callback must therefore copy anything it keeps, for example with
    /// AggregateRecord.Copy.
    /// </summary>
    public class AggregateRecordsProcessor : AggregateProcessor
    {
        /// <summary>
        /// A group is emitted when a convolution queue reaches this depth; queues hold twice as
        /// many (m_CountLimit is 14).
        /// </summary>
        const int cAlignmentDepth = 7;
        /// <summary>
        /// One queue per DeviceIDMap index. Each queue keeps records in arrival order, and its
        /// StartTime is the time mark of the head record.
        /// </summary>
        RecordQueue[] Sources;
        /// <summary>
        /// Earliest head time among the convolution queues, which is the time of the next group. It
        /// is meaningful only while MaxCount is nonzero.
        /// </summary>
        uint TimeFirst;
        int MaxCount;
        int m_CountLimit;

        AggregateRecord outbuf;
        protected ProcessAggregateRecord m_ProcessRec;
        private Stack m_RecordPool;

        /// <summary>
        /// ErrNonIDRecords counts records with unmapped IDs, and ErrSkippedEncoders counts
        /// discarded encoder records. ErrForgottenRecords counts queued records dropped because a
        /// new record's time went back before its queue head.
        /// </summary>
        public int ErrNonIDRecords, ErrSkippedEncoders, ErrIncompleteRecords, ErrForgottenRecords;
        public ulong m_Read;
        public int LogCount;
        public ArrayList m_errors = new ArrayList();

        public ProcessAggregateRecord ProcessRec
        {
            set { m_ProcessRec = value; }
        }

        #region RecordQueue_Helper class



        /// <summary>
        /// Fixed-capacity circular buffer. m_Start is the head slot and Count the number held, so
        /// the tail slot is (m_Start + Count) % MaxNRecords.
        /// </summary>
        class RecordQueue
        {
            public int MaxNRecords;
            public int Count;
            int m_Start;
            BYRecord[] m_Array;
            public uint StartTime;

            public RecordQueue(int c)
            {
                MaxNRecords = c;
                Count = 0;
                m_Start = 0;
                m_Array = new BYRecord[c];
                StartTime = 0;
            }

            public BYRecord First
            {
                get
                {
                    if (Count == 0)
                        throw new Exception("Empty RecordQueue");
                    return m_Array[m_Start];
                }
            }

            /// <summary>
            /// Removes the head, wrapping m_Start to 0 at capacity, and moves StartTime to the new
            /// head. When the queue becomes empty, StartTime keeps the removed record's time.
            /// </summary>
            public BYRecord Get()
            {
                if (Count == 0)
                    throw new Exception("Empty RecordQueue");
                BYRecord r = m_Array[m_Start++];
                if (m_Start == MaxNRecords)
                    m_Start = 0;
                --Count;
                if (Count > 0)
                    StartTime = m_Array[m_Start].TimeMark;
                return r;
            }

            /// <summary>
            /// Appends at the tail; StartTime changes only when the queue was empty. A full queue
            /// throws.
            /// </summary>
            public void Put(BYRecord rec)
            {
                if (Count == MaxNRecords)
                    throw new Exception("Empty RecordQueue");
                int ind = (m_Start + Count) % MaxNRecords;
                m_Array[ind] = rec;
                if (Count == 0) StartTime = rec.TimeMark;
                ++Count;
            }
        }

        #endregion

        /// <summary>
        /// Record being filled by the extractor. It is kept across ProcessBuffer calls, so a record
        /// split between two buffers is finished by the next call.
        /// </summary>
        private BYRecord m_TempRecord;

        public AggregateRecordsProcessor()
        {
        }

        /// <summary>
        /// Sizes everything from NumberOfSources, which the base setter has just computed: the pool
        /// holds 14 records per source and each queue has 14 slots. Assigning again replaces the
        /// queues and the pool, discarding any queued records.
        /// </summary>
        public override StreamFormatDescriptor StreamFormat
        {
            set
            {
                base.StreamFormat = value; //Includes base RecordV2 recognizer
                m_CountLimit = 2 * cAlignmentDepth;
                m_RecordPool = new Stack(m_CountLimit * NumberOfSources);
                for (int i = 0; i < m_CountLimit * NumberOfSources; i++)
                    m_RecordPool.Push(new BYRecord()); 
                Sources = new RecordQueue[NumberOfSources];
                for (int i = 0; i < NumberOfSources; i++)
                    Sources[i] = new RecordQueue(m_CountLimit);  // i < NConv -> Convolutions 
                MaxCount = 0;
                TimeFirst = 0;

                outbuf = new AggregateRecord(NConv, NEnc);
            }
        }

        /// <summary>
        /// Wrap-aware comparison that is true when a is before b. Shifting a - b left by one and
        /// testing the sign tests bit 30 of the difference, so it holds for marks less than 2^30
        /// apart, even across a wrap. For example, a=5 and b=10 give 0xFFFFFFFB, which is negative
        /// after the shift, so true; a=0xFFFFFFF0 and b=0x10 are also true.
        /// </summary>
        static bool TimeLess(uint a, uint b)
        {
            return (int)((a - b) << 1) < 0;
        }


        /// <summary>
        /// Parses _count words of _buf into records and routes each complete one to its queue. It
        /// returns as soon as the extractor stops mid-record, leaving the partial record in
        /// m_TempRecord. Both exits return true.
        /// </summary>
        public override bool ProcessBuffer(IWordMem _buf, uint _count)
        {
            if(m_FormatDescriptor == null)
                throw new ApplicationException("StructuredStreamProcessor: no StreamFormat");
            uint ind = 0;
            m_Read += _count;
            while (ind != _count)
            {
                if (m_TempRecord == null)
                {
                    // Pooled records keep their old contents, so Reset clears the header fields
                    // before extraction.
                    m_TempRecord = m_RecordPool.Pop() as BYRecord;
                    m_TempRecord.Reset();
                }
                BYRecord rec = m_TempRecord;
                m_Extractor.ExtractRecord(_buf, ref ind, rec, _count);
                if (rec.state != RecordState.RecordComplete)
                    return true;
                m_TempRecord = null;
                uint sid = rec.SourceID;
                int i = -1;
                // IDs of 256 and above have no map entry and count as unmapped.
                if (sid < 256)
                    i = DeviceIDMap[sid];
                if (i < 0)
                {
                    ErrNonIDRecords++;
                    m_RecordPool.Push(rec);
                    continue;
                }

                bool IsConv = i < NConv;
                RecordQueue q = Sources[i];
                // A record earlier than its queue's head means that source's time went backwards.
                // The queued records are dropped so the queue stays in time order.
                while (q.Count > 0 && AggregateRecordsProcessor.TimeLess(rec.TimeMark, q.StartTime))
                {
                    m_RecordPool.Push(q.Get());
                    ErrForgottenRecords++;
                }
                q.Put(rec);

                if (IsConv)
                {
                    // Keeps TimeFirst at the earliest convolution time seen since the last group;
                    // a MaxCount of 0 means no convolution records were pending.
                    if (MaxCount == 0 || AggregateRecordsProcessor.TimeLess(rec.TimeMark, TimeFirst))
                        TimeFirst = rec.TimeMark;
                    MaxCount = Math.Max(MaxCount, q.Count);
                    if (q.Count >= cAlignmentDepth)
                        ProcessLayer();
                }
                else
                {
                    // Encoder queues never trigger output. Once one reaches 14 records, its oldest
                    // is discarded.
                    if (q.Count >= m_CountLimit)
                    {
                        m_RecordPool.Push(q.Get());
                        ErrSkippedEncoders++;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Emits one group at TimeFirst. Convolution heads with exactly that time are taken; the
        /// others stay queued with a null slot, which makes the group incomplete. The new TimeFirst
        /// and MaxCount come from the heads left after removal.
        /// </summary>
        void ProcessLayer()
        {
            uint fTime = 0;
            int maxCount = 0;
            bool allpresent = true;
            for (int i = 0; i < NConv; i++)
            {
                RecordQueue q = Sources[i];

                if (q.Count > 0 && q.StartTime == TimeFirst)
                {
                    outbuf.Records[i] = q.Get();
                }
                else
                {
                    outbuf.Records[i] = null;
                    allpresent = false;
                }
                if (q.Count > 0)
                {
                    if (maxCount == 0 || AggregateRecordsProcessor.TimeLess(q.StartTime, fTime))
                        fTime = q.StartTime;
                    maxCount = Math.Max(maxCount, q.Count);

                }
            }
            // Each encoder contributes its latest record at or before TimeFirst, and earlier ones
            // are discarded. With queued times 90, 95 and 105 and TimeFirst 100, 90 is discarded,
            // 95 is used and 105 waits.
            for (int i = NConv; i < NumberOfSources; i++)
            {
                BYRecord last = null;
                RecordQueue q = Sources[i];
                while (q.Count > 0 && !TimeLess(TimeFirst, q.StartTime))
                {
                    if (last != null)
                    {
                        m_RecordPool.Push(last);
                        ErrSkippedEncoders++;
                    }
                    last = q.Get();
                }
                outbuf.Records[i] = last; // can be null
            }
            outbuf.IsComplete = allpresent;
            outbuf.TimeMark = TimeFirst;
            if (m_ProcessRec != null)
            {
                m_ProcessRec(outbuf);
                // reset the outbuf fields
                outbuf.IsComplete = allpresent;
                outbuf.TimeMark = TimeFirst;
            }
            // Every record in the group goes back to the pool after the callback, to be reused by
            // later extraction.
            for (int i = 0; i < NumberOfSources; i++)
            {
                if (outbuf.Records[i] != null)
                    m_RecordPool.Push(outbuf.Records[i]);
            }
            MaxCount = maxCount;
            TimeFirst = fTime;
        }
    }

    /// <summary>
    /// One parsed record: header fields, a time mark and a fixed 125-word payload. 125 is the
    /// largest payload a 7-bit length field allows: 127 minus the header and time-mark words. Reset
    /// leaves the payload words in place; PayLoadFillCount says how many are valid.
    /// </summary>
    public class BYRecord
    {
        private uint[] m_PayLoad;

        public RecordState state;
        public uint Header;
        public uint TimeMark;
        public uint PayLoadFillCount;
        public uint FullLength;
        public uint RecordNumber;
        public uint SourceID;

        public BYRecord()
        {
            m_PayLoad = new uint[125];
        }

        public uint[] PayLoad { get { return m_PayLoad; } }

        public void Reset()
        {
            Header = 0;
            TimeMark = 0;
            PayLoadFillCount = 0;
            FullLength = 0;
            RecordNumber = 0;
            SourceID = 0;
            state = RecordState.Unitialized;
        }

        /// <summary>
        /// Copies all 125 payload words, regardless of PayLoadFillCount, into _by's existing array.
        /// </summary>
        public void Copy(BYRecord _by)
        {
            _by.Header = Header;
            _by.TimeMark = TimeMark;
            _by.PayLoadFillCount = PayLoadFillCount;
            _by.FullLength = FullLength;
            _by.RecordNumber = RecordNumber;
            _by.SourceID = SourceID;
            _by.state = state;
            for (int i = 0; i < 125; i++)
                _by.PayLoad[i] = this.PayLoad[i];
        }
    }


    /// <summary>
    /// A header word has bit 31 set and packs the length in bits 24..30, the source ID in bits
    /// 16..23 and the record number in bits 0..15. It is followed by length - 2 payload words and
    /// one time-mark word. Parsing state lives in the BYRecord, so it can stop at _count and resume
    /// on the next buffer with the same record.
    /// </summary>
    public class RecordV2Extractor : StreamProcessorBase
    {
        /// <summary>
        /// Indexed by RecordV2Counters values and sized by its __Number member.
        /// </summary>
        public long[] Counters = new long[(int)RecordV2Counters.__Number];
        public bool SequenceStarted;
        public uint prevRecordNumber;
        public bool FirstRecord = true;
        public ArrayList m_errors = new ArrayList();

        public RecordV2Extractor()
        {
        }
        public override bool ProcessBuffer(IWordMem buf, uint _count)
        {
            return false;
        }
        /// <summary>
        /// Advances ind until one record completes or _count is reached. For example, header
        /// 0x85800003 gives length 5, source 128 and record number 3, so the next 3 words are
        /// payload and the 4th is the time mark.
        /// </summary>
        public void ExtractRecord(IWordMem buf, ref uint ind, BYRecord rec, uint _count)
        {
            uint bit_header = 0;
            uint ind0 = ind;
            while (ind < _count)
            {
                // With EndOfFrameV2, the last 4 words of every frame are skipped, treating ind as
                // an offset from a frame boundary. With frame size 1024, words 1020..1023 are
                // skipped, and nonzero words there are counted in Counters[6].
                if (m_FramePadding == FramePaddingType.EndOfFrameV2 && (ind % m_FrameSize) >= (m_FrameSize - 4))
                {
                    if (buf[ind] != 0)
                        ++Counters[6];
                    ++ind;
                    continue;
                }
                if (buf[ind] == 0)
                    ++Counters[5];
                bit_header = 0;
                uint bf = buf[ind];
                if (bf != 0)
                    bit_header = buf[ind] & 0x80000000;
                if (bit_header != 0)
                {
                    if (rec.state == RecordState.Unitialized)
                    {
                        SequenceStarted = true;
                        rec.state = RecordState.HeaderCandidateFound;
                        rec.Header = buf[ind];
                        // Analyze the header
                        rec.SourceID = (rec.Header >> 16) & 0xFF;
                        rec.RecordNumber = (rec.Header & 0xFFFF);
                        rec.PayLoadFillCount = 0;
                        rec.FullLength = (rec.Header >> 24) & 0x7F;
                        // Lengths of 2 or less are rejected: the state returns to Unitialized and
                        // the header word is skipped.
                        if (rec.FullLength <= 2)
                        {
                            ++Counters[(int)RecordV2Counters.BadHeader];
                            rec.state = RecordState.Unitialized;
                            m_errors.Add(String.Format("VerifyRecords: FormatError at {0} ", ind));
                        }
                        ++ind;
                        continue;
                    }
                    else
                    {
                        // A header inside an unfinished record abandons that record. ind is not
                        // advanced, so the same word is parsed again as a new header on the next
                        // pass.
                        rec.state = RecordState.Unitialized;
                        ++Counters[(int)RecordV2Counters.UnitializedRecord];
                        continue;
                    }
                }
                // Words outside any record are skipped and counted separately before and after the
                // first header seen.
                if (rec.state == RecordState.Unitialized)
                {
                    if (SequenceStarted)
                        ++Counters[(int)RecordV2Counters.BBCount];
                    else
                        ++Counters[(int)RecordV2Counters.RunthroughFromStart];
                    ++ind;
                    continue;
                }
                if (rec.state == RecordState.HeaderCandidateFound)
                {
                    if (rec.PayLoadFillCount < (rec.FullLength - 2))
                    {
                        rec.PayLoad[rec.PayLoadFillCount] = buf[ind];
                        ++rec.PayLoadFillCount;
                        ++ind;
                        continue;
                    }
                    rec.TimeMark = buf[ind];
                    if (rec.TimeMark == 0)
                        ++Counters[(int)RecordV2Counters.ZeroTimeMarks];
                    rec.state = RecordState.RecordComplete;
                    ++ind;
                    ++Counters[(int)RecordV2Counters.Records];
                    Counters[(int)RecordV2Counters.WordsInRecords] += rec.FullLength;
                    if (!FirstRecord)
                    {
                        // Record numbers are 16-bit and must rise by one, wrapping from 0xFFFF to
                        // 0. For example, 7 after 5 counts one gap, as does 1 after 0xFFFF.
                        if ((prevRecordNumber == 0xFFFF && rec.RecordNumber != 0) ||
                            (prevRecordNumber != 0xFFFF && (rec.RecordNumber != (prevRecordNumber + 1))))
                            ++Counters[(int)RecordV2Counters.GapInRecordNumbers];
                    }
                    prevRecordNumber = rec.RecordNumber;
                    FirstRecord = false;
                    break; // Completed the record
                }
                ind++;
            }
            // ind - ind0 counts every word consumed in this call, including skipped padding.
            Counters[(int)RecordV2Counters.WordsExamined] += ind - ind0;
        }
        public override void PrintStatistics(System.IO.TextWriter _log)
        {
            _log.WriteLine("\tRecordsV2Extractor Statistics:");

            for (int i = 0; i < (int)RecordV2Counters.__Number; i++)
                _log.WriteLine("\t\tCounter[{0}] = {1}",
                    ((RecordV2Counters)i).ToString(),
                    Counters[i]);
            _log.Flush();
        }
    }
    #endregion
}
