/*
 * Builds receiver and high-voltage modules. Receiver_x has two HV helpers that register a
 * high-voltage block under FBRole.HV with its E_V parameter. The 16-bit helper also adds cygnals
 * chosen by the station's CBUS ID. HV_0 and HV_1 build only the S3DE station. Receiver_1 adds the
 * S3DO shutter station and picks its sensor call from the already registered HV station.
 * Receiver_1B replaces the HV helper with one that accepts only two IDs and builds only the
 * shutter on S3DO.
 */
using System;
using System.Collections;
using melvania.lib.Interfaces;
using melvania.sc.ScanLib;

namespace melvania.sc.InitModules
{
	public abstract class Receiver_x : CBUSModuleBuilder
	{
		public Receiver_x (CBUSMapper _map, IModuleDescription moddescr)
			: base(_map, moddescr)
		{
		}

		virtual protected void CreateHiVoltage16(IStationDescription prm)
        {
            CBUSStation st = base.AddCBUS_Station(prm);
            CBUSFunctionalBlock fb = new HiVoltage16(st);
            base.AddCBUSHParameter(new CbusPrmE16(CBUSParams.E_V, fb));
            manager.Fblocks.AddFunctionalBlock(FBRole.HV, fb);

            // Cygnals depend on the CBUS ID. IDs 60 and 61 use plain ADC channels 14, 15, 7 and 8.
            // IDs 83 and 87 add one 24-bit channel 7 reader built from the optional parameters.
            // Any other ID gets no cygnals.
            if (st.CBUS_ID == 60)
            {
                Cygnal.AddI(new CygnalADC("Receiver", st, 14, 6.98e-6));
                Cygnal.AddU(new CygnalADC("Receiver", st, 15, 192e-6));
                Cygnal.AddI(new CygnalADC("Photocurrent 0", st, 7, 0, 2.5, 1e6 / 4990));
                Cygnal.AddI(new CygnalADC("Photocurrent 1", st, 8, 0, 2.5, 1e6 / 499000));
            }
			if (st.CBUS_ID == 61)
            {
                Cygnal.AddI(new CygnalADC("Receiver", st, 14, 6.98e-6));
                Cygnal.AddU(new CygnalADC("Receiver", st, 15, 192e-6));
                Cygnal.AddI(new CygnalADC("Photocurrent 0", st, 7, 0, 2.5, 1e6 / 4990));
                // This differs from the ID 60 block only in channel 8's last argument: 10.0
                // instead of 1e6 / 499000, which is about 2.0.
                Cygnal.AddI(new CygnalADC("Photocurrent 1", st, 8, 0, 2.5, 10.0));
            }
			//Set up cygnals for 24 bit version of BP
			if (st.CBUS_ID == 83)
			{
				// The as cast gives null when the optional parameters are not a Hashtable, and
				// that null is passed on as is.
				Hashtable param = prm.OptionalParameters() as Hashtable;
				Cygnal.AddI (new CygnalADC24 ("Photocurrent 0", st, param, 7, 0, 2.5, 1e6 / 4990));
			}
			if (st.CBUS_ID == 87)
			{
				Hashtable param = prm.OptionalParameters () as Hashtable;
				Cygnal.AddI (new CygnalADC24B("Photocurrent 0", st, param, 7, 0, 2.5, 1e6 / 4990));
			}
        }
        /// <summary>
        /// The 12-bit counterpart uses the same role and parameter with CbusPrmE12 and adds no
        /// cygnals.
        /// </summary>
        protected void CreateHiVoltage12(IStationDescription sect)
        {
            CBUSStation st = base.AddCBUS_Station(sect);
            CBUSFunctionalBlock fb = new HiVoltage12(st);
            base.AddCBUSHParameter(new CbusPrmE12(CBUSParams.E_V, fb));
            manager.Fblocks.AddFunctionalBlock(FBRole.HV, fb);
        }
    }
	
    public class HV_0 : Receiver_x
    {
        public HV_0(CBUSMapper _map, IModuleDescription moddescr)
            : base(_map, moddescr)
        {
        }

        protected override void CreateStations(IProcessorDescr ProcessorDescr)
        {
            CreateHiVoltage12(ProcessorDescr.GetStation("S3DE"));
        }
    }
    public class HV_1 : Receiver_x
    {
        public HV_1(CBUSMapper _map, IModuleDescription moddescr)
            : base(_map, moddescr)
        {
        }

        protected override void CreateStations(IProcessorDescr ProcessorDescr)
        {
            CreateHiVoltage16(ProcessorDescr.GetStation("S3DE"));
        }
    }

    public class Receiver_1 : Receiver_x
    {
        public Receiver_1(CBUSMapper _map, IModuleDescription moddescr)
            : base(_map, moddescr)
        {
        }

		protected override void CreateStations(IProcessorDescr ProcessorDescr)
		{
			CreateHiVoltage16 (ProcessorDescr.GetStation ("S3DE"));
			IStationDescription isd = ProcessorDescr.GetStation ("S3DO");
			var st = AddCBUS_Station (isd);
			var fbdescr = isd.GetFBDescription ("FBShutter");

			if (null == fbdescr || fbdescr.Enabled)
			{
				var fb = new FB_APD_Shutter (st);
				FBRole rl = FBRole.ReceiverShutter;
				manager.Fblocks.AddFunctionalBlock (rl, fb);
			}
			// Reads the HV station that CreateHiVoltage16 registered above, so that call must come
			// first. ID 87 selects the four-argument CreateTSPtP overload, and every other ID
			// selects the three-argument one.
			CBUSStation HVStation = manager.GetHiVoltage ().Station;
            if (HVStation.CBUS_ID == 87)
            {
                CreateTSPtP(st, isd, 0, 0);
            }
            else
            {
                CreateTSPtP(st, isd, 0);
            }

            CreateTSCyg(st, isd);
        }
    }
    public class Receiver_1B : Receiver_1
    {
        public Receiver_1B(CBUSMapper _map, IModuleDescription moddescr)
            : base(_map, moddescr)
        {
        }

        /// <summary>
        /// E_V uses a non-converting parameter with extra argument 1. Only IDs 93 and 87 are
        /// accepted. Any other ID throws after the block and its parameter have already been added.
        /// </summary>
        protected override void CreateHiVoltage16(IStationDescription prm)
        {
            CBUSStation st = base.AddCBUS_Station(prm);
            CBUSFunctionalBlock fb = new HiVoltage16(st);
            base.AddCBUSHParameter(new CbusPrmE16NoConvert(CBUSParams.E_V, fb, 1));
            manager.Fblocks.AddFunctionalBlock(FBRole.HV, fb);

            Hashtable param = prm.OptionalParameters() as Hashtable;

			if (st.CBUS_ID == 93)
			{
				// ID 93 discards the optional parameters for the ADC10 set and reads two
				// photocurrent channels, 7 and 8.
				param = prm.ADC10Parameters ();
				Cygnal.AddI (new CygnalADC10 ("Photocurrent 0", st, param, 7, 0, 2.5, 1e6 / 4990));
				Cygnal.AddI (new CygnalADC10 ("Photocurrent 1", st, param, 8, 0, 2.5, 10.0));
				CreateTSPtP (st, prm, 0, 0);
			}
			else
			{
				if (st.CBUS_ID != 87)
				{
					throw new System.ApplicationException (String.Format ("Unsupported Photoreceiver Module {0}, expected BP06B_1 or BP05B_1", st.CBUS_ID.ToString ()));
				}
				Cygnal.AddI (new CygnalADC24B ("Photocurrent 0", st, param, 7, 0, 2.5, 1e6 / 4990)); //using voltage input on ch7
				CreateTSPtP (st, prm, 0, 0);
			}
        }
		
		/// <summary>
		/// Unlike Receiver_1, a null S3DO description is skipped, and no sensors are attached to
		/// the shutter station. For this module the temperature sensor comes from CreateHiVoltage16
		/// on the HV station.
		/// </summary>
		protected override void CreateStations(IProcessorDescr ProcessorDescr)
		{
			CreateHiVoltage16 (ProcessorDescr.GetStation("S3DE"));
			IStationDescription isd = ProcessorDescr.GetStation("S3DO");
			if (isd != null)
			{
				var st = AddCBUS_Station (isd);
				var fbdescr = isd.GetFBDescription ("FBShutter");
				if (null == fbdescr || fbdescr.Enabled)
				{
					var fb = new FB_APD_Shutter (st);
					FBRole rl = FBRole.ReceiverShutter;
					manager.Fblocks.AddFunctionalBlock (rl, fb);
				}
			}
		}
    }
}
