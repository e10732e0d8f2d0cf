/*
 * Runs the Cross_Module_2 build, then adds two ADC10 signals through AddI on the same LSFTY
 * station, reached via the laser-safety block the base registered.
 */
using System.Collections;
using melvania.lib.Interfaces;
using melvania.sc.ScanLib;

namespace melvania.sc.InitModules
{
	public class Cross_Module_4 : Cross_Module_2 {
		public Cross_Module_4(CBUSMapper _map, IModuleDescription moddescr) : base(_map, moddescr) { }
		protected override void CreateStations(IProcessorDescr ProcessorDescr) {
			base.CreateStations(ProcessorDescr);
			IStationDescription lsfty = ProcessorDescr.GetStation("LSFTY");
			// This needs the base call first, because that call registers this block; the cast
			// throws if CreateFBLaserSafety returned another type.
			FBLaserSafetyNoDeflection fb = (FBLaserSafetyNoDeflection)manager.Fblocks[FBRole.LaserSafety];
			CBUSStation qs = fb.Station;
			Hashtable lsfty_ht = lsfty.ADC10Parameters();
			Cygnal.AddI(new CygnalADC10("LSFTY", qs, lsfty_ht, 6, 0.000192, 0, 0));
			Cygnal.AddI(new CygnalADC10("LSFTY", qs, lsfty_ht, 10, 0.000192, 0, 0));
		}
	}
}
