/*
 * Holds module builders: an abstract functional-block builder with a frequency variant that picks
 * its block from the registered signal generator's type, plus the BW58 and Battery Warden
 * power-station builders. BW6X.CreateStations adds the PWR station and checks its CBUS ID against
 * the one the subclass fixes. It then adds a temperature sensor, an optional audio indicator, the
 * power block, the fan and the cygnals, named by the subclass.
 */
using System;
using System.Collections;
using melvania.lib;
using melvania.sc.ScanLib;
using melvania.lib.Interfaces;

namespace melvania.sc.InitModules
{
	public abstract class FunctionalBlockBuilder
	{
		public ModuleManager manager;
		protected melvania.lib.RelPRV.IFBlock FBDescr;
		public FunctionalBlockBuilder(ModuleManager mm, melvania.lib.RelPRV.IFBlock _descr)
		{
			this.manager = mm;
			this.FBDescr = _descr;
		}
		public abstract void InstantiateFB();
	}
	public class FBFreq_Builder : FunctionalBlockBuilder
	{
		private bool enable = true;
		public FBFreq_Builder(ModuleManager mm, melvania.lib.RelPRV.IFBlock descr)
			: base(mm, descr)
		{
			// Copied from the description at construction and later applied to the block as
			// FBlockEnabled.
			this.enable = descr.Enabled;
		}
		public override void InstantiateFB()
		{
			AggregateFunctionalBlock FreqBox = null;
			var digitalBox = manager.GetCommunicationModule().m_digital;
			// Reads the Signal role, so a signal generator must already be registered when
			// InstantiateFB runs. An entry of another type makes this cast throw.
			IFSynth sgen = (IFSynth)manager.Fblocks[FBRole.Signal];
			if (sgen != null)
			{
				FSynthType s = sgen.GetFSynthType();
				// Only BaSiLabs is accepted and any other type throws. A null generator leaves
				// FreqBox null, so nothing is initialised and no exception is raised.
				if (s == FSynthType.BaSiLabs)
				{
					FreqBox = new FBFreqBASiLabs();
				}
				else
					throw new System.ApplicationException ("Unsupported Signal generator");
			}
			if (FreqBox != null)
			{
				FreqBox.FBlockEnabled = enable;
				FreqBox.Init();
			}
		}
	}
	public class BW58 : CBUSModuleBuilder
	{
		public BW58(CBUSMapper _map, IModuleDescription moddescr)
			: base(_map, moddescr)
		{
		}
		protected override void CreateStations(IProcessorDescr ProcessorDescr)
		{
			IStationDescription isd = ProcessorDescr.GetStation("PWR");
			CBUSStation st = AddCBUS_Station(isd);
            CreateTSPtP(st, isd, 0, 0);
            FBFan.Create (isd, st);
			Hashtable prm = isd.ADC10Parameters ();
            // Voltage channels 12 and 13 use different scale factors, and current channel 6 shares
            // the first one. All three read with the PWR station's ADC10 parameters.
            Cygnal.AddU(new CygnalADC10("BW58", st, prm, 12, 192e-6));
            Cygnal.AddU(new CygnalADC10("BW58", st, prm, 13, 1192e-6));
            Cygnal.AddI(new CygnalADC10("BW58", st, prm, 6, 192e-6));
        }
	}
	//Battery Warden 61 and 62
	//Differences: a) different CBUSID; b) different count of cygnal voltage measurements; c) addition of TSPowerMon
	public abstract class BW6X : BW58B
	{
		protected string CygnalStationName;
		protected CBUS_ID RequiredStationId;
		protected BW6X(CBUSMapper _map, IModuleDescription moddescr, string cyName, CBUS_ID stId)
			: base(_map, moddescr)
		{
			CygnalStationName = cyName;
			RequiredStationId = stId;
		}
		protected override void CreateStations(IProcessorDescr processorDescr)
		{
			IStationDescription isd = processorDescr.GetStation("PWR");
			CBUSStation bwSt = AddCBUS_Station(isd);
			// Runs after AddCBUS_Station, so a mismatched ID throws only after the station has
			// been added. The message gives the expected ID first, then the received one.
			CheckID(isd, RequiredStationId);
            CreateTSPtP(bwSt, isd, 0, 0);
            CreateAudioIndicator(bwSt, isd);

            var fb = new FBPowerEx(bwSt);
			manager.Fblocks.AddFunctionalBlock(FBRole.Power, fb);
			FBFan.Create(isd, bwSt);
			AddBWCygnals(CygnalStationName, bwSt, isd);
		}
		protected void CreateAudioIndicator(CBUSStation st, IStationDescription isd)
		{
			var fbdescr = isd.GetFBDescription ("FBAudioIndicator");
			// Unlike the shutters, this block is opt-in: a missing FBAudioIndicator description
			// means no block is created.
			if (null != fbdescr && fbdescr.Enabled)
			{
				var fb = new FBAudioIndicator (st);
				manager.Fblocks.AddFunctionalBlock (FBRole.AudioIndicator, fb);
			}
		}
		protected void CheckID(IStationDescription isd, CBUS_ID id)
		{
			if (isd.ID != id)
			{
				throw new System.ApplicationException(String.Format("Wrong CBUS_ID, expected {0}, received: {1}"
					, id, isd.ID));
			}
		}
	}
	//Original Battery Warden (also a clone)
	public class BW61 : BW6X
	{
		/// <summary>
		/// Fixes the cygnal name "BW61" and requires the PWR station to carry CBUS_ID.BW61.
		/// </summary>
		public BW61(CBUSMapper _map, IModuleDescription moddescr)
			: base(_map, moddescr, "BW61", CBUS_ID.BW61)
		{
		}
	}
}
