/*
 * Adjusts the Laser_2D build through its overridable hooks: QPAdr gives 7, the four flags give
 * false, and CreateFBLaser supplies an FBLaser_2E.
 */
using melvania.lib.Interfaces;
using melvania.sc.ScanLib;

namespace melvania.sc.InitModules
{
	public class Laser_2E : Laser_2D {
		public Laser_2E(CBUSMapper _map, IModuleDescription moddescr) : base(_map, moddescr) { }

		override public int QPAdr() { return 7; }
		override public bool bQK() { return false; }
		override public bool bQM() { return false; }
		override public bool bQL() { return false; }
		override public bool bQS() { return false; }

		override public CBUSFunctionalBlock CreateFBLaser(CBUSStation qs) { return new FBLaser_2E(qs); }

		/// <summary>
		/// This adds nothing to the base station build.
		/// </summary>
		override protected void CreateStations(IProcessorDescr ipd) {
			base.CreateStations(ipd);
		}
	}
}
