/*
 * Wraps the IEMB object taken from a communication module and exposes it as an indexer keyed by
 * EMB. Reads and writes pass through unchanged, and EmulationMode is read from the same object.
 */
using melvania.lib.HWEnv;

using melvania.sc.HWCore;

namespace melvania.sc.HWCore
{
	public class EmbWrapper 
	{
        public bool EmulationMode
        {
            get
            {
                return m_emb.EmulationMode;
            }
        }
        public EmbWrapper(ICommunicationModule mm)
        {
            m_emb = mm.Emb;
        }
        /// <summary>
        /// The EMB key is cast to uint and back to EMB before it reaches IEMB, so the value that
        /// arrives is the one passed in.
        /// </summary>
        public uint this[ EMB n]
        {
            get
            {
                return ReadEmb((uint)n);
            }
            set
            {
                WriteEmb((uint)n, value);
            }
        }

        #region protected members
        protected uint ReadEmb(uint _addr)
        {

            return m_emb.ReadEmb((EMB)_addr);
        }
        protected void WriteEmb(uint _addr, uint v)
        {
            m_emb.WriteEmb((EMB)_addr, v);
        }
        #endregion
        private IEMB m_emb;

    }


}
