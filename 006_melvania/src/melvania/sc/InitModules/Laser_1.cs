/*
 * Builds the S3DQ station, calls CreateTSPtP on it with index 0, registers an FBLaser_1 block in
 * the Laser role and binds DAC parameters Q_P and Q_K to it.
 */
using melvania.lib.Interfaces;
using melvania.sc.ScanLib;

namespace melvania.sc.InitModules
{
	public class Laser_1 : CBUSModuleBuilder {
		public CBUSStation stde;
		public Laser_1(CBUSMapper _map, IModuleDescription moddescr) : base(_map, moddescr) { }

		override protected void CreateStations(IProcessorDescr ProcessorDescr) {
			IStationDescription stdesc = ProcessorDescr.GetStation("S3DQ");
			CBUSStation qs = AddCBUS_Station(stdesc);
			CreateTSPtP(qs, stdesc, 0);
			CBUSFunctionalBlock fb = new FBLaser_1(qs);
			manager.Fblocks.AddFunctionalBlock(FBRole.Laser, fb);
			// Q_P uses DAC index 0 of the laser block and Q_K uses index 1.
			AddCBUSHParameter(new CbusPrmDAC(CBUSParams.Q_P, fb, 0));
			AddCBUSHParameter(new CbusPrmDAC(CBUSParams.Q_K, fb, 1));
		}
	}
}
