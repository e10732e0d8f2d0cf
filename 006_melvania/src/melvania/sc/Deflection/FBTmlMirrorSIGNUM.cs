/*
 * Mirror block variant whose parking position is fixed at 0 and whose counts per circle come
 * straight from its encoder.
 */
using melvania.lib.HWEnv;
using melvania.sc;
using melvania.sc.HWCore;

namespace melvania.sc.Deflection {
	public class FBTmlMirrorSIGNUM : FBTmlMirrorBase {

		public FBTmlMirrorSIGNUM( ModuleBase m, IEncoder _ctr)
			: base( m, _ctr) {
        }

        public override double ParkingPosition { get { return 0; } }
        public override int EncCircle { get { return ctr.EncCircle; } }
	}
}
