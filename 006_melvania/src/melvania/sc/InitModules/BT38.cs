/*
 * Builds the BT38 module: one CBUS station with voltage and current test-point cygnals on ADC
 * channels 2 and 3, a frequency block that is only initialised here, and a loopback block
 * registered with the manager whose C_A0 to C_A3 parameters are bound as masks.
 */
using melvania.lib.Interfaces;
using melvania.sc.ScanLib;

namespace melvania.sc.InitModules
{
	public class BT38: CBUSModuleBuilder
	{
		public BT38(CBUSMapper _map, IModuleDescription moddescr)
			: base(_map, moddescr)
		{
		}
		protected override void CreateStations(IProcessorDescr ProcessorDescr)
		{
			CBUSStation st = AddCBUS_Station("BT38", 75, 75);
			//voltage and current test point voltages
            Cygnal.AddU(new CygnalADC("TSTV0", st, 2, 1.0));
			Cygnal.AddI(new CygnalADC("TSTI0", st, 3, 1.0));

			FBFreqBT38 fs = new FBFreqBT38();
			fs.Init();
			FBLoopback fm = new FBLoopback (st);
			manager.Fblocks.AddFunctionalBlock(FBRole.LoopBack, fm);
            //control the tx/rx countdown periods
            AddCBUSHParameter(new CbusPrmMask(CBUSParams.C_A0, fm, 0, 1));
            // The four masks all target fm and differ only in their third argument, 0 to 3, with
            // the same last argument 1.
            AddCBUSHParameter(new CbusPrmMask(CBUSParams.C_A1, fm, 1, 1));
            AddCBUSHParameter(new CbusPrmMask(CBUSParams.C_A2, fm, 2, 1));
            AddCBUSHParameter(new CbusPrmMask(CBUSParams.C_A3, fm, 3, 1));

		}
	}
}
