/*
 * Pan axis that reads its position from a separate output encoder, while the motor encoder, seen
 * as XilBYEncoderAxisHE, carries the Hall effect registers. PreTmlActivate prepares those
 * registers before the controllers are activated. InitializeHardware initialises both encoders,
 * then LocateIndexHE locks the rotor onto a magnet with a forced rotation in torque mode.
 * Afterwards the Hall state is finalised and the controller is switched to position mode.
 */
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.sc.HWCore;
using melvania.sc.ScanLib;
using melvania.sc.MelraVex;


namespace melvania.sc.Deflection
{
    public class FBTmlPanHE : FBTmlPanBase
    {
        #region override
        /// <summary>
        /// Every position, circle and zeroing override below uses this encoder rather than the
        /// motor encoder passed to the base class.
        /// </summary>
        public readonly IEncoder OutputCtr; // true encoder
        public override int OutputEncCircle
        {
            get
            {
                return OutputCtr.EncCircle;
            }
        }
        public override XilBYEncoderAxis AzimuthOutputEncoder
        {
            get
            {
                return (XilBYEncoderAxis)OutputCtr;
            }
        }
        /// <summary>
        /// Keeps the low 24 bits and sign-extends bit 23, so a raw 0xFFFFFF reads as -1 count, that
        /// is -360/EncCircle degrees, rather than almost a full turn.
        /// </summary>
        public override double EmbPos()
        {
            // OutputCtr is true encoder
            int v = (int)OutputCtr.CurrentPosition & 0xffffff; // Output - true encoder
            if ((v & 0x800000) != 0) v |= unchecked((int)0xff000000); // force 32 bit sign extension
            return v * 360d / OutputCtr.EncCircle;
        }

        public override int EncoderPos
        {
            get
            {
                // Unlike EmbPos, the raw position is cast with no masking or sign extension.
                return (int)OutputCtr.CurrentPosition;
            }
        }
        public override void ZeroCounter()
        {
            OutputCtr.ZeroCounter2();
        }
        public override void SetZeroPosition()
        {
            OutputCtr.ZeroCounter();
        }

        public override int EncCircle
        {
            get
            {
                return OutputCtr.EncCircle;
            }
        }
        #endregion

        public FBTmlPanHE(ModuleBase m, IEncoder _ctr, IEncoder ctrOutput)
            : base(m, _ctr)
        {
            OutputCtr = ctrOutput;
        }

        protected XilBYEncoderAxisHE ctrHE
        {
            get
            {
                return (XilBYEncoderAxisHE)ctr;
            }
        }
        #region Virtuals from FBTmlMotor
        /// <summary>
        /// Initialize Hardware from state Pretmlactivate
        /// </summary>
        public override void PreTmlActivate()
        {
            var PowerActivator = manager.Fblocks[FBRole.FBTmlActivator] as IPowerActivator;
            // The activation state is only reported; preparation continues either way.
            if (PowerActivator.IsTMLActive())
            {
                HWEnv.WriteErrorLine("PowerActivator -*WARNING*- Motor Controllers are active in Azimuth PreTmlActivate");
            }
            // HALL is set to 3, FORCE is forced on and CATCH is forced off before LocateIndexHE
            // does its forced rotation.
            ctrHE.HESTEP.HALL.SValue = 0x02 + 0x01;
            ctrHE.HESTEP.FORCE.ForcedValue = 0x01;	// On
            ctrHE.HESHIFT.CATCH.ForcedValue = 0x0;	// Off
        }
        public override void LogEncoderInformation(string _where)
        {
            uint encount = ctrHE.ACNT24(); // low 24 bit of counter
            int Cnt = ctrHE.Ecnt();
            int Revol = ctrHE.NRevol();
            HWEnv.WriteLine("Azimuth Rotor at:{0} Rev: {1}, Count: {2}, IndPos: {3}", _where, Revol, encount, Cnt, ctrHE.MROT());
            HWEnv.WriteLine("          HE Registers : HESHIFT: 0x{0:X}; HESTEP: 0x{1:X}", ctrHE.HESHIFT.HValue, ctrHE.HESTEP.HValue);
        }
        /// <summary>
        /// Both encoders are initialised before the Hall index search. Any failure in the search or
        /// mode switch is logged and passed on to the caller.
        /// </summary>
        public override void InitializeHardware()
        {
            var PowerActivator = manager.Fblocks[FBRole.FBTmlActivator] as IPowerActivator;
            Env.WriteLine("Initialize Hardware for :" + this.Name);
            if (!PowerActivator.IsTMLActive())
            {
                HWEnv.WriteErrorLine("PowerActivator -*WARNING*- Motor Controllers are not active  before HE Calibration");
            }
            OutputCtr.InitializeHardware();
            ctrHE.InitializeHardware();
            try
            {
                this.LocateIndexHE();
                ctrHE.FinalInitializeHallState();
                Sleep(2000);

                Tml.ModePp1();	// position mode
                Tml.Upd();
            }
            catch
            {
                Env.WriteLine("Failure during Azimuth LocateIndexHE");
                throw;
            }
        }
        #endregion
        public void LocateIndexHE()
        {
            // Forced move with Hall Effect encoder
            Tml.Reset();	// reset motor

            Sleep(2000);

            Tml.ModeTt();			// torque mode
            Tml.REFTST = 5358; // 10% of 53580 -- output of current loop
            Tml.Upd();

            // The axis is enabled only for the forced rotation and switched off again afterwards.
            Tml.AxisOn();			// enable motor to lock onto the next magnet
            ctrHE.ForcedRotate();
            Tml.AxisOff();			// motor off
        }
    }
}
