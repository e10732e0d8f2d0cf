/*
 * Common base for the BA83 module variants. It creates their common and convolution register sets
 * and, after the base activation, prepares the hardware. In emulation mode only the base
 * activation runs.
 */
using melvania.lib.HWEnv;

namespace melvania.sc.HWCore
{
    public abstract class BA83_CX_Module : BA_CX_Module
    {
        public BA83_CX_Module(IMCBspModule m, BAVersion _ver, string _name) : base(m, _ver, _name)
        {

        }

        public override void Activate()
        {
            base.Activate();
            if (!EmulationMode)
            {
                // Preset Convolution Modules
                GetMainCSR().CSL.SValue = 0;
                GetMainCSR().CHNLRANGE.SValue = 15;

                GetMainCSR().RESET.SValue = 1;
                // Open Rx16 Input buses
                Digital.Registers.ISOCSR.ExternalOutputEnable.ForcedValue = 0;
                // Each ForcedValue write performs its own register sync, so the enable bit is
                // driven to 0 and then to 1 rather than simply left at 1.
                Digital.Registers.ISOCSR.ExternalOutputEnable.ForcedValue = 1;
                SendBitSeq(m_BitSeqLength, m_BitSeq); // otherwise that would use BE-supplied clock - overspeeding
            }
        }

        protected override void CreateConvolutionRegisters()
        {
            _RegistersConvolution = new BA_CX_ConvolutionRegisters(this, "BA_CX_ConvolutionRegisters", 4);
        }

        protected override void CreateCommonRegisters()
        {
            _RegistersCommon = new BA_CX_CommonRegisters(this, "BA_CX_CommonRegisters");
        }

    } // class BA83_CX_Module


} // namespace
