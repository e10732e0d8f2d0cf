/*
 * Runs power-up for a mirror axis whose encoder must be an XilBYEncoderAxisHE. Before activation
 * it warns if motor controllers are already active and forces the hall state. During hardware init
 * it warns if they are not active and initializes the encoder. It then locates the index and
 * enables hall emulation, in that order.
 */
using System.Threading;
using melvania.lib.HWEnv;
using melvania.lib.Gen;
using melvania.sc;
using melvania.sc.HWCore;
using melvania.sc.ScanLib;
namespace melvania.sc.Deflection {
	public class FBTmlMirrorHE : FBTmlMirrorSIGNUM {

		#region	info & commmon
		/// <summary>
		/// The cast throws InvalidCastException when the encoder given to the constructor is not an
		/// XilBYEncoderAxisHE.
		/// </summary>
		protected XilBYEncoderAxisHE ctrHE { get { return (XilBYEncoderAxisHE)ctr; } }
		public FBTmlMirrorHE( ModuleBase m, IEncoder _ctr)
			: base( m, _ctr) {
		}

        public override void PreTmlActivate()
        {
            MelraVex.IPowerActivator tmlBridge = manager.Fblocks[FBRole.FBTmlActivator] as MelraVex.IPowerActivator;
            // A controller that is already active only logs a warning; the hall values below are
            // still written.
            if (tmlBridge.IsTMLActive()) HWEnv.WriteErrorLine("PowerActivator -*WARNING*- Motor Controllers are active in Mirror PreTmlActivate");

            ctrHE.HESTEP.HALL.SValue = 3;
            ctrHE.HESTEP.FORCE.ForcedValue = 1;
        }

		#endregion

		public override void InitializeHardware() {
            Env.WriteLine("Initialize Hardware for :" + Name);
            MelraVex.IPowerActivator tmlBridge = manager.Fblocks[FBRole.FBTmlActivator] as MelraVex.IPowerActivator;
            if (!tmlBridge.IsTMLActive()) HWEnv.WriteErrorLine("PowerActivator -*WARNING*- Motor Controllers are not active in Mirror Initialize Hardware");
            base.ctr.InitializeHardware();
            // The index search must finish before hall emulation starts; failures in either are
            // logged and passed on to the caller.
            try
            {
                LocateIndexHE();
                EnableHallEmulation();
            }
            catch
            {
                HWEnv.WriteErrorLine("Failure during Mirror LocateIndexHE");
                throw;
            }
		}

		public void LocateIndexHE() {
			// The drive is reset and given two seconds before mode and reference settings are
			// changed. Upd applies them before the axis is powered for the forced rotation.
			Tml.Reset();
			Thread.Sleep(2000);
			Tml.ModeTt();
			Tml.REFTST = 5358;
			Tml.Upd();
			Tml.AxisOn();
			ctrHE.ForcedRotate();
		}

		public void EnableHallEmulation() {
			// The axis is switched off before the final hall state is set. After a two-second
			// wait, mode Sp1 is applied with Upd.
			Tml.AxisOff();
			ctrHE.FinalInitializeHallState();
			int	ms = 2000;
			Thread.Sleep( ms);
			Tml.ModeSp1();
			Tml.Upd();
			base.LogInitInfo();
		}
	}
}
