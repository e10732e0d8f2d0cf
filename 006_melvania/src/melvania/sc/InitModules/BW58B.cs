/*
 * Replaces the BW58 station setup with one PWR station: it registers the station and its TSPtP
 * link, adds power and fan blocks, then calls the overridable AddBWCygnals to register ADC10
 * signals named BW58B.
 */
using System.Collections;
using melvania.sc.ScanLib;
using melvania.lib.Interfaces;

namespace melvania.sc.InitModules
{
	public class BW58B : BW58
	{
		public BW58B (CBUSMapper _map, IModuleDescription moddescr): base (_map, moddescr)
        {
        }
        protected override void CreateStations(IProcessorDescr ProcessorDescr)
        {
            IStationDescription pwrDescr = ProcessorDescr.GetStation("PWR");
            CBUSStation pwrst = AddCBUS_Station(pwrDescr);
            CreateTSPtP(pwrst, pwrDescr, 0, 0);
            FBRole fbrole = melvania.sc.ScanLib.FBRole.Power;
            ScanLib.FBPower fb = new ScanLib.FBPower(pwrst);
            manager.Fblocks.AddFunctionalBlock(fbrole, fb);
            ScanLib.FBFan.Create(pwrDescr, pwrst);
            AddBWCygnals("BW58B", pwrst, pwrDescr);
        }
        /// <summary>
        /// Registers seven ADC10 signals on the given station, all under one name: four through
        /// AddU and three through AddI. Because the method is virtual, a derived builder can change
        /// this set while reusing CreateStations.
        /// </summary>
        protected  virtual void AddBWCygnals(string name, CBUSStation st, IStationDescription isd)
        {
            // All seven signals share one parameter table, read once from the station description.
            Hashtable adc10param = isd.ADC10Parameters();
            Cygnal.AddU(new CygnalADC10(name, st, adc10param, 12, 192e-6, 0, 0));
            Cygnal.AddU(new CygnalADC10(name, st, adc10param, 13, 1192e-6, 0, 0));
            Cygnal.AddI(new CygnalADC10(name, st, adc10param, 6, 192e-6, 0, 0));
            Cygnal.AddU(new CygnalADC10(name, st, adc10param, 17, 192e-6, 0, 0));
            Cygnal.AddU(new CygnalADC10(name, st, adc10param, 18, 192e-6, 0, 0));
            Cygnal.AddI(new CygnalADC10(name, st, adc10param, 19, 192e-6, 0, 0));
            Cygnal.AddI(new CygnalADC10(name, st, adc10param, 20, 192e-6, 0, 0));
        }
    }
}
