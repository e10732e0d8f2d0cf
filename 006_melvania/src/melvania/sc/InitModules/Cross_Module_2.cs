/*
 * Builds the LSFTY station, registers a laser-safety block and fans on it, adds four ADC10
 * signals, then an optional solenoid shutter block. Cross_Module_4 calls this first and extends
 * the same station.
 */
using System.Collections;
using melvania.lib.Interfaces;
using melvania.sc.ScanLib;

namespace melvania.sc.InitModules {
	public class Cross_Module_2 : CBUSModuleBuilder {
		public Cross_Module_2(CBUSMapper _map, IModuleDescription moddescr) : base(_map, moddescr) { }


		override protected void CreateStations(IProcessorDescr ProcessorDescr) {
			IStationDescription lsfty = ProcessorDescr.GetStation("LSFTY");
			CBUSStation qs = AddCBUS_Station(lsfty);
			FunctionalBlock fb = manager.CreateFBLaserSafety(qs);
			// The block is registered even for a disabled station; only its enabled flag follows
			// the description.
			fb.FBlockEnabled = lsfty.Enabled;
			manager.Fblocks.AddFunctionalBlock(FBRole.LaserSafety, fb);
			FBFan.Create(lsfty, qs); // Fans
			Hashtable lsfty_ht = lsfty.ADC10Parameters();
			Cygnal.AddU(new CygnalADC10("LSFTY", qs, lsfty_ht, 8, 0.000192, 0.0, 0.0));
			Cygnal.AddU(new CygnalADC10("LSFTY", qs, lsfty_ht, 17, 0.000192, 0, 0));
			Cygnal.AddU(new CygnalADC10("LSFTY", qs, lsfty_ht, 18, 0.000192, 0, 0));
			Cygnal.AddU(new CygnalADC10("LSFTY", qs, lsfty_ht, 13, 0.000192, 0, 0));
			IFBDescription sol32Description = lsfty.GetFBDescription("FBShutter");
			// A missing FBShutter description counts as enabled, so the shutter is added unless
			// its description exists and is disabled.
			if (sol32Description == null || sol32Description.Enabled) {
				fb = new FB_LaserShutterSol(qs);
				manager.Fblocks.AddFunctionalBlock(FBRole.LaserShutter, fb);
			}
		}
	}
}
