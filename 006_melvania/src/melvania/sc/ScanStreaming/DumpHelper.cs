/*
 * Provides scan helpers that prepare the acquisition hardware for a record stream and describe
 * that stream. They cover a dump of LVDS data, a sequential test mode, and two convolution setups
 * with fixed node layouts. Each helper's PrepareForScan writes module registers or the iso mode,
 * and its CreateStreamDescriptor returns the matching descriptor. Two small holders keep five
 * integers each, set in the constructor and read only through properties.
 */
using System;
using System.IO;

using melvania.lib.StreamFormats;
using melvania.sc.HWCore;

namespace melvania.sc.ScanStreaming
{
    /// <summary>
    /// Dump helper whose record ID comes from the constructor, replacing the field's initial 192.
    /// </summary>
    public class DumpHelperBA83 : StreamScanHelper
    {
        #region ====== Parameters =================================
        public Int16 m_id = 192;
        public bool SetRefDividerC = true;
        #endregion
        #region ====== Methods ====================================
        public DumpHelperBA83(IMCBspModule _m, RecordSourceCode _id)
            : base(_m)
        {
            m_id = (short)_id;

            // Dump mode is enabled here and again in PrepareForScan; the convolution helpers'
            // InitADC methods turn it off.
            LVDSModule lvds = Digital.LVDS;
            lvds.SetDumpMode(true);
        }

        public override StreamFormatDescriptor CreateStreamDescriptor()
        {
            RecordStreamDescriptorV2 rd = null;

            rd = new DumpStreamDescriptorBA83(m_id);

            return rd;
        }

        /// <summary>
        /// Enables dump mode before calling PrepareForScan on the LVDS module. It then writes the
        /// record ID and the decimator into the dump CSR and sets the iso mode to Work. Returns
        /// false on every call.
        /// </summary>
        public override bool PrepareForScan()
        {
            LVDSModule lvds = Digital.LVDS;

            lvds.SetDumpMode(true);
            lvds.PrepareForScan();

            lvds.Dump.DUMPCSR.ID.SValue = (uint)m_id;
            lvds.Dump.DUMPCSR.DECIMATOR.SValue = 95; //must be less than 96

            Digital.IsoMode = IsoType.Work;

            return false;
        }

        public override void PrintDescription(TextWriter _log)
        {
            _log.WriteLine("ScanDumpHelper : Records id: {0}", m_id);
        }

        #endregion
    }


    /// <summary>
    /// Puts the digital module in SequentialTest iso mode and describes the stream with
    /// SequentialTestStreamDescriptorBY. No LVDS setup is done.
    /// </summary>
    public class SequentialTestHelper : StreamScanHelper
    {
        #region ====== Methods ====================================
        public SequentialTestHelper(IMCBspModule _m)
            : base(_m)
        {

        }

        public override StreamFormatDescriptor CreateStreamDescriptor()
        {
            return new SequentialTestStreamDescriptorBY();
        }

        public override bool PrepareForScan()
        {
            Digital.IsoMode = IsoType.SequentialTest;
            return false;
        }

        public override void PrintDescription(TextWriter _log)
        {
            _log.WriteLine("SequentialTestHelper : ");
        }

        #endregion
    }

    /// <summary>
    /// Test variant of the C5 helper built through the protected constructor, so it starts with two
    /// empty node slots that CreateHelper fills.
    /// </summary>
    public class ConvolutionTestHelperC5 : ConvolutionHelperBA83_C5
    {
        #region ====== Parameters =================================
        protected int NumberOfSources = 2;
        #endregion
        #region ====== Methods ====================================
        /// <summary>
        /// Node 0 reads ADC channels 0 and 1, and node 1 reads channels 2 and 3. Both get _wp and
        /// _np unchanged as their last two arguments. The inherited CreateStreamDescriptor then
        /// sets mask bits 0 and 1, giving 0x3.
        /// </summary>
        public static IStreamScanHelper CreateHelper(IMCBspModule _m, uint _wp, uint _np)
        {
            ConvolutionTestHelperC5 ch = new ConvolutionTestHelperC5(_m);

            ch.m_ConvolutionNodes[0] = new ConvolutionNode (0, 0, 1, _wp, _np);
            ch.m_ConvolutionNodes[1] = new ConvolutionNode (1, 2, 3, _wp, _np);

            return ch;
        }

        public ConvolutionTestHelperC5(IMCBspModule _m) :
            base(_m)
        {
            m_ConvolutionNodes = new ConvolutionNode[2];
        }

        public override void PrintDescription(TextWriter _log)
        {
            _log.WriteLine("ConvolutionTestHelperC5");
            base.PrintDescription(_log);
        }

        /// <summary>
        /// Alternative ADC setup. Unlike the base InitADC, it activates the module, loads the Xil
        /// image, and programs RefDividerA with ratio 18 and its clock enabled. It does not call
        /// PrepareForScan on the LVDS module or touch the digital ADCCMD and DBGTOOL registers.
        /// </summary>
        public void InitADCTest()
        {
            IMCBspModule m = Digital;

            LVDSModule lvds = m.LVDS;

            lvds.SetDumpMode(false);

            lvds.Activate();

            lvds.LoadXilImage(false);
          
            MAINCSRBase mcsr = lvds.GetMainCSR();
            mcsr.CHNLRANGE.SValue = 15;
            mcsr.EMU.SValue = 0;

            ADCCommon alvds = lvds._RegistersCommon;
            alvds.RefDividerA.Ratio.SValue = 18;
            alvds.RefDividerA.CLKCSRENABLE.SetOn();
        }
        #endregion
    }

    public class _ConvParameters : IConvParameters
    {
        #region ====== Variables ===================================
        private int m_id;
        private int m_adc0;
        private int m_adc1;
        private int m_wlength;
        private int m_nperiods;
        #endregion
        #region ====== Methods ====================================
        /// <summary>
        /// The argument order is ID, window length, periods, then the two ADC channels, which
        /// differs from the property order. ConvolutionScanHelper passes ADC0 and ADC1 to
        /// ConvolutionNode right after the ID.
        /// </summary>
        public _ConvParameters(int _id, int _wl, int _nper, int _adc0, int _adc1)
        {
            m_id = _id;
            m_wlength = _wl;
            m_nperiods = _nper;
            m_adc0 = _adc0;
            m_adc1 = _adc1;
        }
        #endregion
        #region ====== Properties ==================================
        public int ID
        {
            get { return m_id; }
        }
        public int ADC0
        {
            get { return m_adc0; }
        }
        public int ADC1
        {
            get { return m_adc1; }
        }
        public int NPeriods
        {
            get { return m_nperiods; }
        }
        public int WindowLength
        {
            get { return m_wlength; }
        }
        #endregion
    }
    /// <summary>
    /// Holds an ID and four integers, set once in the constructor and exposed read-only.
    /// </summary>
    public class _SyntParameters
    {
        #region ====== Variables ===================================
        private int m_id;
        private int m_M;
        private int m_R;
        private int m_K;
        private int m_Osc;
        #endregion
        #region ====== Methods ====================================
        public _SyntParameters(int id, int m, int r, int k, int osc)
        {
            m_id = id;
            m_K = k;
            m_M = m;
            m_R = r;
            m_Osc = osc;
        }
        #endregion
        #region ====== Properties ==================================
        public int ID
        {
            get { return m_id; }
        }
        public int M
        {
            get { return m_M; }
        }
        public int R
        {
            get { return m_R; }
        }
        public int K
        {
            get { return m_K; }
        }
        public int Osc
        {
            get { return m_Osc; }
        }
        #endregion
    }

    /// <summary>
    /// Standalone convolution helper with room for four nodes. It drives the LVDS module as a
    /// BA83_A0_Module directly instead of going through ConvolutionScanHelper.
    /// </summary>
    public class ConvolutionWorkHelperC5 : StreamScanHelper
    {
        #region ====== Parameters =================================
        /// <summary>
        /// Loop bound for SetConvolutionNodes and CreateStreamDescriptor. With 3, only slots 0 to 2
        /// of the four-node array are loaded and described.
        /// </summary>
        protected int NumberOfSources = 3;
        public ConvolutionNode[] m_ConvolutionNodes = new ConvolutionNode[4];
        #endregion
        #region ====== Methods ====================================
        /// <summary>
        /// Nodes 2 and 3 reuse the channel pairs of nodes 0 and 1 (0/1 and 2/3) under IDs 2 and 3.
        /// </summary>
        public static ConvolutionWorkHelperC5 CreateHelper(IMCBspModule _m, uint _wp, uint _np)
        {
            ConvolutionWorkHelperC5 ch = new ConvolutionWorkHelperC5(_m);

            ch.m_ConvolutionNodes[0] = new ConvolutionNode(0, 0, 1, _wp, _np);
            ch.m_ConvolutionNodes[1] = new ConvolutionNode(1, 2, 3, _wp, _np);
            ch.m_ConvolutionNodes[2] = new ConvolutionNode(2, 0, 1, _wp, _np);
            ch.m_ConvolutionNodes[3] = new ConvolutionNode(3, 2, 3, _wp, _np);

            return ch;
        }

        public ConvolutionWorkHelperC5(IMCBspModule _m) :
            base(_m)
        {
        }

        public override void PrintDescription(TextWriter _log)
        {
            _log.WriteLine("ConvolutionWorkHelper") ;
        }

        /// <summary>
        /// Casts the LVDS module directly, so a module of any other type throws
        /// InvalidCastException. Nodes are added without first resetting the existing ones.
        /// </summary>
        public void SetConvolutionNodes()
        {
            IMCBspModule m = Digital;

            for (int i = 0; i < NumberOfSources; i++)
            {
                if (m_ConvolutionNodes[i] != null)
                {
                    ConvolutionNode ci = m_ConvolutionNodes[i];
                    ((BA83_A0_Module)m.LVDS).SetConvolutionNode(ci);
                }
            }
        }
        /// <summary>
        /// Initializes the ADC before loading nodes, the reverse of the order in
        /// ConvolutionScanHelper, and returns false on every call.
        /// </summary>
        public override bool PrepareForScan()
        {
            InitADC();
            SetConvolutionNodes();

            return false;
        }
        public void InitADC()
        {
            IMCBspModule m = Digital;

            // Because of the as cast, a module of another type yields null, and the next call then
            // throws NullReferenceException.
            BA83_A0_Module lvds = m.LVDS as BA83_A0_Module;

            lvds.SetDumpMode(false);

            BA83_A0_MAINCSR mcsr = lvds.GetMainCSR();
            mcsr.CHNLRANGE.SValue = 15;
            mcsr.EMU.SValue = 0;
        }

        /// <summary>
        /// Builds a fresh descriptor instead of using the base record descriptor, and keys each
        /// record by its array index instead of the node ID. With CreateHelper's layout, index and
        /// ID are equal.
        /// </summary>
        public override StreamFormatDescriptor CreateStreamDescriptor()
        {
            DeviceType dt = DeviceType.BA83;

            RecordStreamDescriptorV2 sd = new RecordStreamDescriptorV2();

            for (int i = 0; i < NumberOfSources; i++)
            {
                if (m_ConvolutionNodes[i] != null)
                {
                    ConvolutionRecordV2Descriptor rd = new ConvolutionRecordV2Descriptor((ushort)i);
                    rd.m_DeviceType = dt;
                    rd.m_WP = (uint)m_ConvolutionNodes[i].NPeriods;
                    rd.m_WW = (uint)m_ConvolutionNodes[i].WindowLength;
                    rd.m_ChannelA = (uint)m_ConvolutionNodes[i].m_ChannelA;
                    rd.m_ChannelB = (uint)m_ConvolutionNodes[i].m_ChannelB;

                    sd.Records.Add(rd.getSourceID, rd);
                }
            }

            return sd;
        }

        #endregion
    }
}
