using System.Collections;
using System.Linq;
using melvania.sc.ScanLib;
using melvania.lib.Interfaces;

namespace melvania.sc.InitModules
{
    /// <summary>
    /// Builds the RF board stations in a fixed order: S3DC1, then the signal station S3DL0, then
    /// the heterodyne station S3DL1.
    /// </summary>
    public abstract class RF_Module : CBUSModuleBuilder
	{
        public RF_Module(CBUSMapper _map, IModuleDescription moddescr)
            : base(_map, moddescr)
        {
        }
		protected abstract void CreateRFSignal_BR(IStationDescription prm);
		protected abstract void CreateRFHeterodyne_BR(IStationDescription prm);

		virtual protected CBUSStation CreateRFMHz11(IStationDescription prm)
		{
			var st = AddCBUS_Station(prm);
            CreateTSPtP(st, prm, 0);
            return st;
		}

		/// <summary>
		/// prm must also implement IFSynthStationDescriptionEx. Otherwise the cast gives null and
		/// the next line throws.
		/// </summary>
		public void InitFSynth(FBFSynth fs, IFSynthStationDescription prm)
		{
			var prmr = prm as IFSynthStationDescriptionEx;

			fs.m_DOsc = prmr.GetOscillators();
		}

		protected override void CreateStations (IProcessorDescr prm)
		{
			CreateRFMHz11(prm.GetStation("S3DC1"));
			CreateRFSignal_BR(prm.GetStation("S3DL0"));
			CreateRFHeterodyne_BR(prm.GetStation("S3DL1"));
		}

        protected void CreateRFThermo(IStationDescription prm)
        {
            var st = AddCBUS_Station(prm);
            CreateTSPtP(st, prm, 0);
        }
	}

	//Original RF11B
	public class RF_Module_BR17 : RF_Module
	{
		/// <summary>
		/// Bit width of the two modulation level parameters. RF_Module_BR19 sets 7 in its
		/// constructor, which runs after this one.
		/// </summary>
		protected int modLevelBits;

		public RF_Module_BR17(CBUSMapper _map, IModuleDescription moddescr)
			: base(_map, moddescr)
		{
			modLevelBits = 6;
		}
		protected override void CreateRFSignal_BR(IStationDescription prm)
		{
			var st = AddCBUS_Station(prm);
			var prmr = prm as IFSynthStationDescriptionEx;

			var fss = new FsSi4133(st, FSynthRole.Signal, prmr.GetOscillators());
			InitFSynth(fss, prm as IFSynthStationDescription);
			manager.Fblocks.AddFunctionalBlock(FBRole.Signal, fss);

			//Contrary to usual practice, these parameters are set in receiver rather than in the signal generator object
			var fmod = new FBModulation(st, ModulationFilterMode.FilterFixed);
			manager.Fblocks.AddFunctionalBlock(FBRole.ModulationControl, fmod);
			// Both masks take their width from modLevelBits, so they are 6 bits here and 7 for
			// RF_Module_BR19.
			AddCBUSHParameter(new CbusPrmMask(CBUSParams.L0_P0, fmod, 0, modLevelBits));
			AddCBUSHParameter(new CbusPrmMask(CBUSParams.L0_P1, fmod, 1, modLevelBits));
		}

		protected override void CreateRFHeterodyne_BR(IStationDescription prm)
		{
			var st = AddCBUS_Station(prm);
			var prmr = prm as IFSynthStationDescriptionEx;

            var fi = new FBGain_6b(st);
			// The IF gain for the signal is registered before the heterodyne synthesizer on the
			// same station.
			AddCBUSHParameter(new FBIFGain.CbusPrmAMP(CBUSParams.L1_A, fi));
			manager.Fblocks.AddFunctionalBlock(FBRole.IFGainSignal, fi);

			var fh = new FsSi4133(st, FSynthRole.Heterodyne, prmr.GetOscillators());
			manager.Fblocks.AddFunctionalBlock(FBRole.Heterodyne, fh);
			InitFSynth(fh, prm as IFSynthStationDescription);

			var fil = new FBGain_6b(st, "_LF");
			// Unlike L1_A, the low-frequency gain parameter passes an explicit 0.
			AddCBUSHParameter(new FBIFGain.CbusPrmAMP(CBUSParams.L1_B, fil, 0));
			manager.Fblocks.AddFunctionalBlock(FBRole.IFGainLowReceived, fil);
		}
	}

	//RF11B at rev B51 or later
    //Testpoints Monitor added
    //IF gains for the second receiver converter reassigned
	public class RF_Module_BR17B : RF_Module_BR17
	{
		public RF_Module_BR17B(CBUSMapper _map, IModuleDescription moddescr)
			: base(_map, moddescr)
		{
		}

        /// <summary>
        /// Uses the four-argument test point overload and adds ADC10 voltage and current signals on
        /// channels 13 to 15.
        /// </summary>
        protected override CBUSStation CreateRFMHz11(IStationDescription prm)
        {
            var st = AddCBUS_Station(prm);
            CreateTSPtP(st, prm, 0,0);
            Hashtable prm_cyg = prm.ADC10Parameters();
            Cygnal.AddU(new CygnalADC10(st, prm_cyg, 13, 192e-6)); //monitor the voltage at a test point on the board
            Cygnal.AddI(new CygnalADC10(st, prm_cyg, 14, 192e-6)); //monitor the current at a test point on the board
            Cygnal.AddU(new CygnalADC10(st, prm_cyg, 15, 192e-6)); //the exitation wire is still functional with ADC10 version
            return st;
        }
	}

	//RF11B at rev BA10 or later
	//Heterodyne and IFGain LF are from the higher rate driver
	//IFGains for C and for LF are 7bit
	public class RF_Module_BR19 : RF_Module_BR17B
	{
		public RF_Module_BR19(CBUSMapper _map, IModuleDescription moddescr)
			: base(_map, moddescr)
		{
			modLevelBits = 7;
		}

		/// <summary>
		/// Same layout as the BR17 heterodyne station, but both IF gains are 7-bit blocks.
		/// </summary>
		protected override void CreateRFHeterodyne_BR(IStationDescription prm)
		{
			var st = AddCBUS_Station(prm);
			var prmr = prm as IFSynthStationDescriptionEx;

			var fi = new FBGain_7b(st);
			AddCBUSHParameter(new FBIFGain.CbusPrmAMP(CBUSParams.L1_A, fi));
			manager.Fblocks.AddFunctionalBlock(FBRole.IFGainSignal, fi);

			var fh = new FsSi4133(st, FSynthRole.Heterodyne, prmr.GetOscillators());
			manager.Fblocks.AddFunctionalBlock(FBRole.Heterodyne, fh);
			InitFSynth(fh, prm as IFSynthStationDescription);

			var fil = new FBGain_7b(st, "_LF");
			AddCBUSHParameter(new FBIFGain.CbusPrmAMP(CBUSParams.L1_B, fil, 0));
			manager.Fblocks.AddFunctionalBlock(FBRole.IFGainLowReceived, fil);
		}
	}
}
