/*
 * Laser-safety block that gets the speed by sending RVAL to its CBUS station and reading RDAT(0).
 * To stop the motor it stops the mirror and pan axes, but only when the manager is a deflection
 * module manager.
 */
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.sc.HWCore;

namespace melvania.sc.ScanLib
{
	public class FBLaserSafety : FBLaserSafetyNoDeflection
	{
		public FBLaserSafety(CBUSStation st)	: base (st)
		{		}

		public override int GetSpeed()
		{
			Station.SendCmd("",CBUS_CMD.RVAL,0,0);
			return Station.RDAT(0);
		}


		protected override void StopMotor()
		{
			if (dmanager != null) 
			{
				dmanager.GetMirrorAxis().Stop();
				dmanager.GetPanAxis().Stop();
			}
			else Env.WriteLine("LSFTY OnAppStart -- No deflection system! ");
		}

		private IDeflectionModuleManager dmanager
		{
			get { return manager as IDeflectionModuleManager; }
		}


	}
}
