using melvania.sc.HWCore;

namespace melvania.sc.ScanLib
{
    public class FBAudioIndicator : CBUSFunctionalBlock
    {
        bool m_a = true;
        public FBAudioIndicator(CBUSStation st) : base(st)
        {
            this.FBlockSInitialized = true;
        }
        public override string name()
        {
            return "FBAudioIndicator";
        }
        public override string Id
        {
            get { return "BW61"; }
        }
        /// <summary>
        /// Gets/Sets Audio indicator setting
        /// </summary>
        /// <remarks>Default vaue is true. Changes state of Board A digital line #10 on set</remarks>
        public bool Audio
        {
            // The cached value, not read from hardware; the default true is not sent until the
            // first set.
            get { return m_a; }
            set
            {
                m_a = value;
                // Written to the board on every set, even when unchanged.
                Station.SetParam( "Sound", 10, (m_a) ? 1 : 0 );
            }
        }
    }
}
