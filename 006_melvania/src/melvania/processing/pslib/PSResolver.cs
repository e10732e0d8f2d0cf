namespace melvania.processing.pslib
{
    /// <summary>
    /// Lower-level use only
    /// </summary>
    public class PSResolver
    {
        int m_NFreq;

        /// <summary>
        /// Constructor
        /// </summary>
        public PSResolver(melvania.CorrLib.RayInfoEx _RI,  PSCorrContext _cs)
        {
            m_NFreq = _RI.NFreqs();
        }
    }
}
