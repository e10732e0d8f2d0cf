/*
 * A statistics-collecting BY71 extract/compress stage is built and fed recorded packets.
 * BY71_ECSSegmentStat creates a progress filter, then BY71_ECFilterStat, then a save filter, or a
 * terminator when there is no record file. When its input connects, BY71_ECFilterStat builds a
 * compressor from the record descriptors. It pushes each input packet into that compressor and
 * receives finished output through SwapBuffers, which delivers a filled buffer and returns an
 * empty one. The compressor is closed on end of stream and on Stop.
 */
using System;
using System.Collections.Generic;
using melvania.lib.Streaming;
using System.IO;
using System.Collections;
using melvania.lib.HWEnv;
using melvania.lib.StreamFormats;


namespace melvania.sc.ScanStreaming
{
    public class BY71_ECSSegmentStat : ChainSegment
    {
        ulong m_len;
        long m_time;
        RecFile m_rFile;
        RecType m_rType;
        IUpdater m_iupd;
        IBY71Processor m_processor;
        EncoderData m_EncoderData;
        public EncoderData EncoderData
        {
            get { return m_EncoderData; }
            set { m_EncoderData = value; }
        }


        public BY71_ECSSegmentStat(IFilterChain _h, ScanRecordParams sparm, IUpdater iupd,IBY71Processor processor)
            : base(_h)
        {
            m_processor = processor;
            m_len = sparm.len;
            m_time = sparm.time;
            m_rFile = sparm.rFile;
            m_rType = sparm.rType;
            m_iupd = iupd;
            m_EncoderData = sparm._encData;
        }

        public override void BuildChainComponents()
        {
            base.BuildChainComponents();
            ProgressUpdateFilter pfil = new ProgressUpdateFilter(this);
            pfil.FullTime = m_time;
            m_iupd.SetProgressHandler(pfil);
            BY71_ECFilterStat pse = new BY71_ECFilterStat(this, m_rType, m_EncoderData , m_processor);
            // Without a record file, the output goes to an EmptyTerminator instead of a save
            // filter.
            if (m_rFile == null)
            {
                EmptyTerminator et = new EmptyTerminator(this);
            }
            else
            {
                UnformattedSaveFilter sfil = new UnformattedSaveFilter(this, m_rFile, m_rType, StopEvent); // stop-event may be NULL and this OK
            }

        }
    }
    [DeclareInPin("IN", typeof(PacketInputPin), 50)]
    [DeclareBaseOutPin("OUT")]
    public class BY71_ECFilterStat : BasePacketFilter
    {
        const int MaxSectLen = 1024 * 1024;
        public EncoderData m_EncoderData;
        protected RecType m_rType;
        bool m_isCompressed;
        BYxxExtractCompress m_compressor;
        IBY71Processor m_processor;

        ulong m_Written;
        BaseOutputPin m_OutPin;

        public BY71_ECFilterStat(IFilterChain _chain, RecType _rType, EncoderData _EncoderData,IBY71Processor processor
            ) :
            base("BY71_ExtractCompress", _chain)
        {
            m_processor = processor;
            m_rType = _rType;
            m_EncoderData = _EncoderData;

            // Record types numerically at or after FileOut32BY71Enc16C select compressed output,
            // so this depends on the enum's order.
            m_isCompressed = ((int)_rType >= (int)RecType.FileOut32BY71Enc16C);

            m_OutPin = OutPins["OUT"] as BaseOutputPin;
        }

        public override void OnInPinAfterReceiveConnection(IPin _in)
        {
            
            m_OutPin.Format = _in.Format;
            m_OutPin.m_PacketSize = MaxSectLen;

            // The compressor is built only once, so a reconnect keeps the first one.
            if (m_compressor == null)
            {
                CreateCompressor(_in.Format);
            }
        }
        void CreateCompressor(StreamFormatDescriptor fmt)
        {
            if (!(fmt is RecordStreamDescriptorV2))
                throw new ApplicationException(string.Format("Incompatible StreamFormat Descriptor  {0}", fmt.GetType()));
            RecordStreamDescriptorV2 rfmt = fmt as RecordStreamDescriptorV2;
            ArrayList srcids = new ArrayList();
            CombinedRecordV2Descriptor comb = null;
            List<C5RecordV2Descriptor> c5Recs = new List<C5RecordV2Descriptor>();
            // Convolution and encoder records add their source IDs in enumeration order. A
            // combined record is kept, the last one if there are several, and C5 records are
            // collected.
            foreach (DictionaryEntry de in rfmt.Records)
            {
                RecordFormatDescriptor item = de.Value as RecordFormatDescriptor;
                if (item is ConvolutionRecordV2Descriptor)
                {
                    srcids.Add((int)(item as ConvolutionRecordV2Descriptor).getSourceID);
                }
                else if (item is EncoderRecordV2Descriptor)
                {
                    srcids.Add((int)(item as EncoderRecordV2Descriptor).getSourceID);
                }
                else if (item is CombinedRecordV2Descriptor)
                {
                    comb = (CombinedRecordV2Descriptor)item;
                }
                else if (item is C5RecordV2Descriptor)
                {
                    c5Recs.Add((C5RecordV2Descriptor)item);
                }
            }

            {
                ProcessByteArray recsaver = new ProcessByteArray(SwapBuffers);

                // A processor passed to the constructor is used by whichever compressor is chosen;
                // otherwise a BY71Compressor with the compression flag is created.
                if (m_processor == null)
                {
                    m_processor = new BY71Compressor(m_isCompressed);
                }
                // C5 records take priority over a combined record, which takes priority over the
                // plain source-ID list. Only a single C5 record with RecordType below 8 is
                // accepted; more than one, or a higher type, throws.
                if (c5Recs.Count != 0)
                {
                    if (c5Recs.Count == 1 && c5Recs[0].RecordType < 8)
                    {
                        // On the C5 path m_processor is not handed to the compressor directly. It
                        // is attached to a BY71C5StatProcess, which is passed to the compressor
                        // instead.
                        BY71C5StatProcess statProcess = new BY71C5StatProcess();
                        statProcess.Init(c5Recs[0], m_EncoderData,0);
                        statProcess.SetStatProcessor(m_processor);

                        BY71C5ExtractCompress cmp = new BY71C5ExtractCompress();
                        cmp.Init(c5Recs[0], m_EncoderData, null, recsaver, (int)m_rType,statProcess);
                        m_compressor = cmp;
                    }
                    else
                    {
                        throw new Exception("C8 is not supported");
                    }
                }
                else if (comb != null)
                {
                    BY71CombExtractCompress cmp = new BY71CombExtractCompress();
                    cmp.Init(comb, m_EncoderData, null, recsaver, (int)m_rType, m_processor);
                    m_compressor = cmp;
                }
                else
                {
                    int[] srclist = (int[])srcids.ToArray(typeof(int));
                    BY71ExtractCompress cmp = new BY71ExtractCompress();
                    cmp.Init(srclist, m_EncoderData, null, recsaver, (int)m_rType, m_processor);
                    m_compressor = cmp;
                }

                FramePaddingType pad = rfmt.FramePadding;

                {
                    // Padding uses the descriptor's frame size as the skip value and 4 as the
                    // alignment value.
                    int alignskip = rfmt.getFrameSize;
                    int algnleft = 4;
                    m_compressor.SetPadding(pad, alignskip, algnleft);
                }
            }
        }
        /// <summary>
        /// The compressor calls this with a full buffer and its byte length; a null buffer only
        /// asks for the first empty buffer. Either way it gets back a new buffer from the output
        /// pin with a zero payload.
        /// </summary>
        PacketSample SwapBuffers(PacketSample buf, int len)
        {
            if (buf != null)
            {
                DeliverBuffers(buf, len);
            }

            return this.AskBuffers();
        }
        PacketSample AskBuffers()
        {
            PacketSample smp = (PacketSample)m_OutPin.GetDeliveryBuffer();
            smp.PayLoadCountBytes = 0;
            return smp;
        }
        /// <summary>
        /// The length must be a whole number of 4-byte words, or the method throws before
        /// delivering: 4096 passes, 4098 throws.
        /// </summary>
        void DeliverBuffers(PacketSample outbuff, int _outpos)
        {
            // aligning 4 bytes!
            if (_outpos % 4 != 0)
            {
                throw new Exception("Wrong m_outpos: "+_outpos);
            }
            _outpos = (_outpos+3) & (-4);
            outbuff.PayLoadCountBytes = (uint)_outpos;
            m_OutPin.Deliver(outbuff);
            m_Written += (uint)_outpos;
        }


        /// <summary>
        /// Start is overridden with an empty body, so the base class Start is not called for this
        /// filter.
        /// </summary>
        public override void Start()
        {
        }
        protected override bool ProcessEndOfStream(string name)
        {
            // The compressor is closed before the base class handles end of stream, so any output
            // it hands over while closing reaches the pin first.
            m_compressor.Close();
            return base.ProcessEndOfStream(name);
        }
        public override void Stop()
        {
            m_compressor.Close();
            base.Stop();
        }
		protected override bool ProcessSample(PacketSample _pkt)
		{
            uint quads = _pkt.PayLoadCountQuads;
            IWordMem pbuf = _pkt as IWordMem;

            // Nothing is delivered here; output leaves through SwapBuffers whenever the compressor
            // fills a buffer.
            m_compressor.ProcessBuffer(pbuf, quads);

            return true;
        }

        public override void PrintStatistics(TextWriter _log)
        {
            base.PrintStatistics(_log);
            m_compressor.PrintStatistics(_log);
        }

    }
}
