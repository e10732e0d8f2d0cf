/*
 * Builds stream format descriptors for convolution scans, with one helper per device and record
 * layout. Each helper derives from ConvolutionScanHelper, which turns the supplied parameters into
 * ConvolutionNode entries and stores the encoder data. Each CreateStreamDescriptor starts from the
 * base stream record descriptor and adds records keyed by source ID. The A0 helper adds one
 * convolution record per node, while the C4, C5 and C7 helpers fold all nodes into one record with
 * a frequency bit mask and a window length. Encoder pulse counts become separate records, except
 * in the C4 helper, where they become fields. The BA87 helpers pass a 2048 buffer size and their
 * own shift to the base constructor.
 */
using System;
using System.Text;
using System.IO;

using melvania.lib.StreamFormats;

using melvania.sc.HWCore;

namespace melvania.sc.ScanStreaming
{
    /// <summary>
    /// Helper that emits per-node convolution records. Its three-argument base constructor sets the
    /// buffer size to 1024 and the convolution shift to 2.
    /// </summary>
    public class ConvolutionHelperBA83_A0 : ConvolutionScanHelper
    {
        #region ====== Parameters =================================
        #endregion
        #region ====== Methods ====================================
        public ConvolutionHelperBA83_A0(IMCBspModule _m, IConvParameters[] _cp, EncoderData _ed) :
            base(_m, _cp, _ed)
        {
          
        }

        public override void PrintDescription(TextWriter _log)
        {
            _log.WriteLine("ConvolutionHelper");
        }

        /// <summary>
        /// Convolution care must be loaded prior the generation of stream descriptor
        /// Encoder record is applicable only in angular mode
        /// without the encoder record Null buffer is generated. 
        /// </summary>
        /// <returns></returns>
        public override StreamFormatDescriptor CreateStreamDescriptor()
        {
            RecordStreamDescriptorV2 sd = this.GetStreamRecordDescriptor();
            DeviceType dt =  DeviceType.BA83; 
            
            // Null slots are skipped. Each remaining node becomes a record whose source ID is its
            // CNVID cast to 16 bits, carrying the period count, window length and both ADC
            // channels.
            for(int i = 0; i < m_ConvolutionNodes.Length; i++)
            {
                if(m_ConvolutionNodes[i] != null)
                {
                    ConvolutionRecordV2Descriptor rd = new ConvolutionRecordV2Descriptor((UInt16)m_ConvolutionNodes[i].m_CNVID);
                    rd.m_DeviceType = dt;
                    rd.m_WP = (uint)m_ConvolutionNodes[i].NPeriods;
                    rd.m_WW = (uint)m_ConvolutionNodes[i].WindowLength;
                    rd.m_ChannelA = (uint)m_ConvolutionNodes[i].m_ChannelA;
                    rd.m_ChannelB = (uint)m_ConvolutionNodes[i].m_ChannelB;

                    sd.Records.Add(rd.getSourceID, rd);
                }
            }

            // The mirror encoder record uses source ID 0 and the pan record uses 1. Each is added
            // only when encoder data exists and its pulse count is non-zero.
            if (m_EncoderData != null && m_EncoderData.EncMirror != 0)
            {
                EncoderRecordV2Descriptor rd = new EncoderRecordV2Descriptor(0);
                rd.m_EncoderPulses = (uint)m_EncoderData.EncMirror;
                rd.m_DeviceType = dt;

                sd.Records.Add(rd.getSourceID, rd);
            }

            if (m_EncoderData != null && m_EncoderData.EncPan != 0)
            {
                EncoderRecordV2Descriptor rd = new EncoderRecordV2Descriptor(1);
                rd.m_EncoderPulses = (uint)m_EncoderData.EncPan;
                rd.m_DeviceType = dt;

                sd.Records.Add(rd.getSourceID, rd);
            }

            return sd;
        }

        #endregion
    }

    /// <summary>
    /// Packs all nodes into one CombinedRecordV2Descriptor with source ID 4, which also carries
    /// both encoder pulse counts, so no separate encoder records are added.
    /// </summary>
    public class ConvolutionHelperBA83_C4 : ConvolutionScanHelper
    {
        #region ====== Parameters =================================
        #endregion
        #region ====== Methods ====================================
        public override void PrintDescription(TextWriter _log)
        {
            _log.WriteLine("ConvolutionHelper_C4");
        }

        public ConvolutionHelperBA83_C4(IMCBspModule _m, IConvParameters[] _cp, EncoderData _ed) :
            base(_m, _cp, _ed)
        {
          
        }
        public override StreamFormatDescriptor CreateStreamDescriptor()
        {
            RecordStreamDescriptorV2 sd = this.GetStreamRecordDescriptor();

            CombinedRecordV2Descriptor rd = new CombinedRecordV2Descriptor(4);
            int freqNo = 0;
            // Starts at 360 and is replaced by each non-null node's window length in turn, so the
            // record ends up with the last node's value. With no nodes, 360 remains.
            UInt32  maxWL = 360;   
            int freqMask = 0;
   
            for (int i = 0; i < m_ConvolutionNodes.Length; i++)
            {
                if (m_ConvolutionNodes[i] != null)
                {
                    freqNo++;
                    maxWL = m_ConvolutionNodes[i].WindowLength;

                    // Only the low five bits of the ID are used, and only IDs 0, 1 and 2 set a
                    // bit. For nodes with IDs 0 and 2 the mask becomes 0x1 | 0x4 = 0x5, while an
                    // ID of 3 or more sets nothing.
                    switch (m_ConvolutionNodes[i].m_CNVID & 0x1F)
                    {
                        case 0: freqMask |= 0x0001; break;
                        case 1: freqMask |= 0x0002; break;
                        case 2: freqMask |= 0x0004; break;
                    }
                }
            }
            rd.m_FreqMask = (uint)freqMask;

            // A missing or zero mirror count still produces a value here: a warning is written and
            // the count falls back to 360 * 500 = 180000.
            if (m_EncoderData != null && m_EncoderData.EncMirror != 0)
            {
                rd.m_MirrorEncoderPulses = (uint)m_EncoderData.EncMirror;
            }
            else
            {
                melvania.lib.HWEnv.HWEnv.WriteLine("*****m_EncoderData.EncMirror not initialized in CreateStreamDescriptor");
                rd.m_MirrorEncoderPulses = 360 * 500;
            }

            // The pan count falls back in the same way, to 360 * 10000 = 3600000.
            if (m_EncoderData != null && m_EncoderData.EncPan != 0)
            {
                rd.m_PanEncoderPulses = (uint)m_EncoderData.EncPan;
            }
            else
            {
                melvania.lib.HWEnv.HWEnv.WriteLine("*****m_EncoderData.EncPan not initialized in CreateStreamDescriptor");
                rd.m_PanEncoderPulses = 360 * 10000;
            }

            rd.m_WW = maxWL;

            sd.Records.Add(rd.getSourceID, rd);

            return sd;
        }


        #endregion
    }

    /// <summary>
    /// Emits a C5 record with source ID 5 holding the frequency mask and window length, followed by
    /// separate encoder records as in the A0 helper.
    /// </summary>
    public class ConvolutionHelperBA83_C5 : ConvolutionScanHelper
    {
        #region ====== Methods ====================================
        public override void PrintDescription(TextWriter _log)
        {
            _log.WriteLine("ConvolutionHelper_C5") ;
        }

        /// <summary>
        /// Leaves m_ConvolutionNodes unassigned, so a subclass that uses this constructor must set
        /// the array before CreateStreamDescriptor reads its Length.
        /// </summary>
        protected ConvolutionHelperBA83_C5(IMCBspModule _m) :
            base(_m)
        {
          
        }

        public ConvolutionHelperBA83_C5(IMCBspModule _m, IConvParameters[] _cp, EncoderData _ed) :
            base(_m, _cp, _ed)
        {
          
        }
        public override StreamFormatDescriptor CreateStreamDescriptor()
        {
            RecordStreamDescriptorV2 sd = this.GetStreamRecordDescriptor();

            C5RecordV2Descriptor crd = new C5RecordV2Descriptor(5);
            int freqNo = 0;
            UInt32 maxWL = 360;
            int freqMask = 0;

            // Same mask rule as the C4 helper: IDs 0 to 2 map to bits 0 to 2. The window length
            // comes from the last non-null node, or is 360 if there is none.
            for (int i = 0; i < m_ConvolutionNodes.Length; i++)
            {
                if (m_ConvolutionNodes[i] != null)
                {
                    freqNo++;
                    maxWL = m_ConvolutionNodes[i].WindowLength;

                    switch (m_ConvolutionNodes[i].m_CNVID & 0x1F)
                    {
                        case 0: freqMask |= 0x0001; break;
                        case 1: freqMask |= 0x0002; break;
                        case 2: freqMask |= 0x0004; break;
                    }
                }
            }
            crd.m_FreqMask = (uint)freqMask;
            crd.m_WW = maxWL;
            sd.Records.Add(crd.getSourceID, crd);

            DeviceType dt = DeviceType.BA83;
            if (m_EncoderData != null && m_EncoderData.EncMirror != 0)
            {
                EncoderRecordV2Descriptor rd = new EncoderRecordV2Descriptor(0);
                rd.m_EncoderPulses = (uint)m_EncoderData.EncMirror;
                rd.m_DeviceType = dt;

                sd.Records.Add(rd.getSourceID, rd);
            }

            if (m_EncoderData != null && m_EncoderData.EncPan != 0)
            {
                EncoderRecordV2Descriptor rd = new EncoderRecordV2Descriptor(1);
                rd.m_EncoderPulses = (uint)m_EncoderData.EncPan;
                rd.m_DeviceType = dt;

                sd.Records.Add(rd.getSourceID, rd);
            }
            return sd;
        }


        #endregion
    }

    /// <summary>
    /// Same descriptor layout as the BA83 C5 helper, with record source ID 5 and encoder records
    /// tagged DeviceType.BA83. It passes a 2048 buffer size and shift 2 to the base constructor.
    /// </summary>
    public class ConvolutionHelperBA87_C5 : ConvolutionScanHelper
    {
        #region ====== Methods ====================================
        public override void PrintDescription(TextWriter _log)
        {
            _log.WriteLine("ConvolutionHelper BA87_C5");
        }

        public ConvolutionHelperBA87_C5(IMCBspModule _m, IConvParameters[] _cp, EncoderData _ed) :
            base(_m, _cp, _ed, 2048, 2)
        {

        }
        public override StreamFormatDescriptor CreateStreamDescriptor()
        {
            RecordStreamDescriptorV2 sd = this.GetStreamRecordDescriptor();

            C5RecordV2Descriptor crd = new C5RecordV2Descriptor(5);
            int freqNo = 0;
            UInt32 maxWL = 360;
            int freqMask = 0;

            for (int i = 0; i < m_ConvolutionNodes.Length; i++)
            {
                if (m_ConvolutionNodes[i] != null)
                {
                    freqNo++;
                    maxWL = m_ConvolutionNodes[i].WindowLength;

                    switch (m_ConvolutionNodes[i].m_CNVID & 0x1F)
                    {
                        case 0: freqMask |= 0x0001; break;
                        case 1: freqMask |= 0x0002; break;
                        case 2: freqMask |= 0x0004; break;
                    }
                }
            }
            crd.m_FreqMask = (uint)freqMask;
            crd.m_WW = maxWL;
            sd.Records.Add(crd.getSourceID, crd);

            DeviceType dt = DeviceType.BA83;
            if (m_EncoderData != null && m_EncoderData.EncMirror != 0)
            {
                EncoderRecordV2Descriptor rd = new EncoderRecordV2Descriptor(0);
                rd.m_EncoderPulses = (uint)m_EncoderData.EncMirror;
                rd.m_DeviceType = dt;

                sd.Records.Add(rd.getSourceID, rd);
            }

            if (m_EncoderData != null && m_EncoderData.EncPan != 0)
            {
                EncoderRecordV2Descriptor rd = new EncoderRecordV2Descriptor(1);
                rd.m_EncoderPulses = (uint)m_EncoderData.EncPan;
                rd.m_DeviceType = dt;

                sd.Records.Add(rd.getSourceID, rd);
            }
            return sd;
        }


        #endregion
    }

    /// <summary>
    /// Uses a C5RecordV2Descriptor with source ID 7, a 2048 buffer size and convolution shift 5,
    /// and its mask covers four IDs instead of three.
    /// </summary>
    public class ConvolutionHelperBA87_C7 : ConvolutionScanHelper
    {
        #region ====== Methods ====================================
        public override void PrintDescription(TextWriter _log)
        {
            _log.WriteLine("ConvolutionHelper BA87_C7");
        }

        public ConvolutionHelperBA87_C7(IMCBspModule _m, IConvParameters[] _cp, EncoderData _ed) :
            base(_m, _cp, _ed, 2048, 5)
        {

        }
        public override StreamFormatDescriptor CreateStreamDescriptor()
        {
            RecordStreamDescriptorV2 sd = this.GetStreamRecordDescriptor();

            C5RecordV2Descriptor crd = new C5RecordV2Descriptor(7);
            int freqNo = 0;
            // Defaults to 960 when no node is present; otherwise the last non-null node's window
            // length is used.
            UInt32 maxWL = 960;
            int freqMask = 0;

            for (int i = 0; i < m_ConvolutionNodes.Length; i++)
            {
                if (m_ConvolutionNodes[i] != null)
                {
                    freqNo++;
                    maxWL = m_ConvolutionNodes[i].WindowLength;

                    // Any masked ID below 4 sets bit 1 << id, so IDs 1 and 3 give 0x2 | 0x8 = 0xA.
                    // Masked IDs from 4 to 31 are ignored.
                    uint id = m_ConvolutionNodes[i].m_CNVID & 0x1F;
                    if (id < 4) freqMask |= 1 << (int)id;
                }
            }
            crd.m_FreqMask = (uint)freqMask;
            crd.m_WW = maxWL;
            sd.Records.Add(crd.getSourceID, crd);

            // Encoder records follow the same rules as the other helpers: ID 0 for mirror and 1
            // for pan, each added only when its pulse count is non-zero.
            DeviceType dt = DeviceType.BA83;
            if (m_EncoderData != null && m_EncoderData.EncMirror != 0)
            {
                EncoderRecordV2Descriptor rd = new EncoderRecordV2Descriptor(0);
                rd.m_EncoderPulses = (uint)m_EncoderData.EncMirror;
                rd.m_DeviceType = dt;

                sd.Records.Add(rd.getSourceID, rd);
            }

            if (m_EncoderData != null && m_EncoderData.EncPan != 0)
            {
                EncoderRecordV2Descriptor rd = new EncoderRecordV2Descriptor(1);
                rd.m_EncoderPulses = (uint)m_EncoderData.EncPan;
                rd.m_DeviceType = dt;

                sd.Records.Add(rd.getSourceID, rd);
            }
            return sd;
        }


        #endregion
    }

}
