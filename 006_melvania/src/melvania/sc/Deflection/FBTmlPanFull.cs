/*
 * Exposes the base class's ctr encoder as the azimuth output encoder and reports its EncCircle
 * value.
 */
using melvania.sc.HWCore;

namespace melvania.sc.Deflection
{
    public class FBTmlPanFull : FBTmlPanBase
    {
        public FBTmlPanFull(ModuleBase m, IEncoder _ctr) : base(m, _ctr) { }     
        public override XilBYEncoderAxis AzimuthOutputEncoder
        {
            // The explicit cast throws InvalidCastException whenever ctr is not an
            // XilBYEncoderAxis.
            get { return (XilBYEncoderAxis)ctr; }
        }
        public override int OutputEncCircle { get => ctr.EncCircle; }
    }
}
