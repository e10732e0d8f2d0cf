/*
 * Gives indexed access to deflection memory words, mapping each EMBDeflection value to a ReadEmb
 * or WriteEmb address.
 */
using melvania.sc.HWCore;

namespace melvania.sc.Deflection
{
    public class EmbDeflection : EmbWrapper
    {
        public EmbDeflection(ICommunicationModule  mm)
            : base(mm)
        {
        }
        public uint this[EMBDeflection n]
        {
            get { return ReadEmb((uint)n); }
            set { WriteEmb((uint)n, value); }
        }
    }
}
