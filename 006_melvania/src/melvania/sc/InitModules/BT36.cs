/*
 * Sets up the S3DN station: it registers the station, attaches an RF attenuator block with its bus
 * parameter, builds TSPtP, and registers the ADC10 signals RFV0 and RFV1.
 */
using System.Collections;
using melvania.sc.ScanLib;
using melvania.lib.Interfaces;

namespace melvania.sc.InitModules
{
	public class BT36 : CBUSModuleBuilder
	{
		public BT36 (CBUSMapper _map, IModuleDescription moddescr): base (_map, moddescr)
        {
        }
        protected override void CreateStations(IProcessorDescr ProcessorDescr)
        {
            IStationDescription s3dnDescr = ProcessorDescr.GetStation("S3DN");
            CBUSStation s3dnst = AddCBUS_Station(s3dnDescr);
            // One attenuator instance is shared by the functional block list and by parameter A_0.
            FBRFAttenuator rfa = new FBRFAttenuator(s3dnst, 0);
            manager.Fblocks.AddFunctionalBlock(FBRole.RFAttenuator, rfa);
            AddCBUSHParameter(new CbusPrmRFA(CBUSParams.A_0, rfa, 0));
            CreateTSPtP(s3dnst, s3dnDescr, 0, 0);
            // Both signals share this one parameter table and differ only in name and in the
            // fourth constructor argument.
            Hashtable adc10param = s3dnDescr.ADC10Parameters();
            ScanLib.Cygnal.AddU(new ScanLib.CygnalADC10("RFV0", s3dnst, adc10param, 2, 1, 0, 0));
            ScanLib.Cygnal.AddU(new ScanLib.CygnalADC10("RFV1", s3dnst, adc10param, 3, 1, 0, 0));
        }
    }
}
