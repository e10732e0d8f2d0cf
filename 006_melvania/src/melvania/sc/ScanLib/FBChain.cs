using System;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;
using melvania.lib.Gen;
using melvania.sc.ScanStreaming;
using melvania.sc.HWCore;

namespace melvania.sc.ScanLib
{
    /// <summary>
    /// Scanning chain communication module
    /// Operates in the output buffer of 72 bit words
    /// </summary>
    public abstract class FBChain : FunctionalBlock
    {
        protected IMCBspModule m_digital;

        /// <summary>
        /// Creates Scan Chain, depending on adc settings
        /// </summary>
        /// <returns></returns>
        public abstract ScanStreaming.ScanChain CreateScanChain();

        /// <summary>
        /// Returns the name of FBChain Functional Block
        /// </summary>
        /// <returns></returns>
        public override string name()
        {
            // The name is the Id, so each subclass sets it through Id.
            return Id;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public FBChain()
        {
            // Every chain needs the digital module of the communication module; construction
            // throws without it.
            m_digital = ModuleManager.Instance.GetCommunicationModule().m_digital;
            if (m_digital == null)
                throw new ApplicationException("Failed to get Communication module in FBChain");
        }

        // scan chain creation, separated because required for autoprobe
        public virtual ScanChain CreateScanChain(IStreamScanHelper _h)
        {
            return new ScanChain(_h);
        }
    }

    /// <summary>
    /// FT-IR chain class. uses DumpHelperBA83
    /// </summary>
    public class FBChainDumpBA : FBChain
    {
        public override string Id
        {
            get { return "FBCHainDumpBA"; }
        }

        public override ScanStreaming.ScanChain CreateScanChain()
        {
            // The dump helper is bound to record source CDS_D.
            return CreateScanChain((IStreamScanHelper)new DumpHelperBA83(m_digital, melvania.lib.StreamFormats.RecordSourceCode.CDS_D));
        }

        public override bool CheckHardwarePresence()
        {
            return true; // the chain uses communication module only
        }
    }
}
