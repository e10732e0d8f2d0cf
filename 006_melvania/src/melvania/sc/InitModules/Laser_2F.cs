/*
 * Inherits the Laser_2E settings but turns bQL on and creates an FBLaser_2F. QPAdr stays 7.
 */
using melvania.lib.Interfaces;
using melvania.sc.ScanLib;

namespace melvania.sc.InitModules
{
	public class Laser_2F : Laser_2E {
		public Laser_2F(CBUSMapper _map, IModuleDescription moddescr) : base(_map, moddescr) { }
		public override bool bQL() { return true; }
		override public CBUSFunctionalBlock CreateFBLaser(CBUSStation qs) { return new FBLaser_2F(qs); }
		override protected void CreateStations(IProcessorDescr ipd) {
			base.CreateStations(ipd);
		}
	}
}
