using System;
using System.Text;

using melvania.lib.StreamFormats;
using melvania.sc.HWCore;

namespace melvania.sc.ScanStreaming
{
    /// <summary>
    /// Base for scan helpers that program hardware convolution nodes and describe their records;
    /// node setup and ADC init run only on the first PrepareForScan.
    /// </summary>
    public abstract class ConvolutionScanHelper : StreamScanHelper
    {
        public ConvolutionNode[] m_ConvolutionNodes;
        public EncoderData m_EncoderData;

        private bool m_inited = false;

        protected ConvolutionScanHelper(IMCBspModule _m)
            : base(_m)
        {

        }
        
        /// <summary>
        /// Uses a 1024 maximum convolution buffer size and a convolution shift of 2.
        /// </summary>
        public ConvolutionScanHelper(IMCBspModule _m, IConvParameters[] _cp, EncoderData _ed) :
            this(_m, _cp, _ed, 1024, 2)
        {
        }

        /// <summary>
        /// For the correct angle convolution conversion both encoder data has to be specified
        /// It is also requred to specifi either Angular Grid or Angular Mask on the scanner level
        /// (see ConvolutionTSScanner for the example).
        /// </summary>
        /// <param name="_m"></param>
        /// <param name="_cp">Channel parameters (Channel A and Channel B is used to detect if the buffer has dumped)</param>
        /// <param name="_ed">Encoder data (mirror and pan num of pulses)</param>
        /// <param name="_maxSize">Maximum size for the convolution buffer</param>
        /// <param name="_cshift">Convolution shift. Channels A and B are combined into Complex convoluion buffer
        /// sum(CHA(j)*exp(-i*2*PI*(j - _cshift)k/W)) 
        /// </param>
        public ConvolutionScanHelper(IMCBspModule _m, IConvParameters[] _cp, EncoderData _ed, uint _maxSize, int _cshift) :
            base(_m)
        {
            int cn = _cp.Length;

            // A length below zero cannot occur, so the real limit is at most four nodes; a null
            // _cp throws NullReferenceException before this check.
            if (cn < 0 || cn > 4)
                throw new ApplicationException("Invalid number of Convolution Nodes");

            m_ConvolutionNodes = new ConvolutionNode[cn];

            if (cn > 0)
            {
                int i = 0;
                foreach (IConvParameters cp in _cp)
                {
                    // Nodes keep the order of _cp; signed parameter values are cast to uint, so a
                    // negative value wraps to a large number instead of being rejected.
                    m_ConvolutionNodes[i++] = new ConvolutionNode((uint)cp.ID, (uint)cp.ADC0, (uint)cp.ADC1, (uint)cp.WindowLength, (uint)cp.NPeriods, _maxSize, _cshift);
                }
            }

            m_EncoderData = _ed;
        }

        /// <summary>
        /// Clears every node on the ADC before loading, so nodes from an earlier configuration do
        /// not stay active; null slots are skipped.
        /// </summary>
        public void SetConvolutionNodes()
        {
            LVDSModule lvds = GetADC();

            lvds.ResetConvolutionNodes();

            for(int i = 0; i < m_ConvolutionNodes.Length; i++)
            {
                if(m_ConvolutionNodes[i] != null)
                   lvds.SetConvolutionNode(m_ConvolutionNodes[i]);
            }
        }

        public override bool PrepareForScan()
        {
            BYModule by = Digital as BYModule;

            // The angular map is refreshed on every call, even after the first, so a changed
            // AngularMask takes effect; without a mask the map is turned off.
            if (by != null)
                if (AngularMask != null)
                {
                    by.EnbAngMap = true;
                    by.InitHW_AngMap(MirrorPulse, PanPulse);
                    by.LoadAngMap(AngularMask);
                }
                else by.EnbAngMap = false;

            // Returns false on the first call, after the nodes and ADC are loaded, and true on
            // every call after that; later calls never reload the nodes.
            if (!m_inited)
            {
                SetConvolutionNodes();

                InitADC();

                m_inited = true;

                return false;
            }

            return true;
        }

        public virtual void InitADC()
        {
            LVDSModule lvds = GetADC();

            // Dump mode is turned off before PrepareForScan, so the ADC streams convolution
            // records rather than raw samples.
            lvds.SetDumpMode(false);

            lvds.PrepareForScan(); 
    
            MAINCSRBase mcsr = lvds.GetMainCSR();
            mcsr.CHNLRANGE.SValue = 15;
            mcsr.EMU.SValue = 0; 

            Digital.Registers.ADCCMD.ANGS.SValue = 0;

            uint wlen = lvds.GetConvolutionLength();
              
            // Writes the convolution length minus one, e.g. a length of 1024 gives 1023; a length
            // of 0 would wrap to 65535 after the cast.
            Digital.Registers.DBGTOOL.V.ForcedValue = (UInt16)(wlen - 1);
        }
    }
}
