/*
 * Builds controller modules from a processor description. The base CreateStations adds the APD
 * shutter on S3DO0, then the laser shutter on S3DO1, then the temperature sensors on S3DC. Contr_0
 * and Contr_1 differ only in the sensor helper they call, CreateTSMtD or CreateTSPtP, each for
 * indexes 0 and 1 on one shared station.
 */
using melvania.lib.Interfaces;
using melvania.sc.ScanLib;

namespace melvania.sc.InitModules
{
	public abstract class Contr_x : CBUSModuleBuilder
	{
		public Contr_x(CBUSMapper _map, IModuleDescription moddescr)
			: base(_map, moddescr)
		{
		}
		protected void CreateAPDShutter(IStationDescription sect)
		{
			var st = AddCBUS_Station(sect);
			var fbdescr = sect.GetFBDescription ("FBShutter");
			// A missing FBShutter description counts as enabled, and only an explicitly disabled
			// one skips the block. The station itself is added either way.
			if (null == fbdescr || fbdescr.Enabled)
			{
				var fb = new FB_APD_Shutter (st);
				FBRole rl = FBRole.ReceiverShutter;
				manager.Fblocks.AddFunctionalBlock (rl, fb);
			}
		}
		protected void CreateLaserShutter(IStationDescription sect)
		{
			var st = AddCBUS_Station(sect);
			var fbdescr = sect.GetFBDescription ("FBShutter");
			if (null == fbdescr || fbdescr.Enabled)
			{
				var fb = new FB_LaserShutter (st);
				FBRole rl = FBRole.LaserShutter;
				manager.Fblocks.AddFunctionalBlock (rl, fb);
			}
		}
		protected override void CreateStations(IProcessorDescr proc)
		{
			CreateAPDShutter(proc.GetStation("S3DO0"));
			CreateLaserShutter(proc.GetStation("S3DO1"));
			CreateCxTempSensors(proc.GetStation ("S3DC"));
		}
		/// <summary>
		/// Called last by CreateStations with the S3DC description. Each override adds that station
		/// itself before attaching its two sensors.
		/// </summary>
		protected abstract void CreateCxTempSensors (IStationDescription proc);
	}
	public class Contr_0 : Contr_x
	{
		public Contr_0(CBUSMapper _map, IModuleDescription moddescr)
			: base(_map, moddescr)
		{
		}
		protected override void CreateCxTempSensors(IStationDescription sect)
		{
			var st = AddCBUS_Station(sect);
            CreateTSMtD(st, sect, 0);
            CreateTSMtD(st, sect, 1);
        }
	}
	public class Contr_1 : Contr_x
	{
		public Contr_1(CBUSMapper _map, IModuleDescription moddescr)
			: base(_map, moddescr)
		{
        }
		protected override void CreateCxTempSensors(IStationDescription sect)
		{
			var st = AddCBUS_Station(sect);
            CreateTSPtP(st, sect, 0);
            CreateTSPtP(st, sect, 1);
        }
	}
}
