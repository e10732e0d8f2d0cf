using System;
using System.Text;
using melvania.lib.HWEnv;
using System.Threading;
using melvania.lib.Gen;
using melvania.sc.HWCore;

namespace melvania.sc.Deflection
{
    /// <summary>
    /// Поддержка имитации датчика Холла с использованием внутренних регистров XILINX
    /// </summary>
    public class XilBYEncoderAxisHE : XilBYEncoderAxis, IAxisHallEmulation
    {
        /// <summary>
        /// Number of Hall phase changes the emulation uses per electrical cycle; the phases table
        /// below also has six entries.
        /// </summary>
        public const uint MotorPoles = 6;

        /// <summary>
        /// Maps encoder channel to the HESHIFT/HESTEP register index. Only channels 0 and 4 support
        /// Hall emulation; -1 marks unsupported channels, and a channel of 5 or more throws
        /// IndexOutOfRange.
        /// </summary>
        private int[] _heIndex = { 0, -1, -1, -1, 1 };

        public XilBYEncoderAxisHE(CommonEncoderParameters encPar) : base(encPar)
        {
        }

        /// <summary>
        /// Registers index for HESHIFT and HESTEP for this channel
        /// </summary>
        private int HeIndex
        {
            get
            {
                // Throws rather than returning -1, so every HESHIFT/HESTEP access on an
                // unsupported channel fails early instead of indexing a register array with -1.
                int index = _heIndex[MChannel];
                if (index < 0) { throw new ApplicationException(string.Format("Invalid Encoder Channel for Hall Emulation: {0}", MChannel)); }
                return index;
            }
        }

        /// <summary>
        /// SHIFT Register for the AXIS Hall Emulation (depends on the axis empty or not)
        /// </summary>
        public melvania.sc.HWCore.RegisterHESHIFT HESHIFT
        {
            get {  return m_digital.Registers.HESHIFT[HeIndex]; }
        }
        /// <summary>
        /// STEP register fpr Hall emulation
        /// </summary>
        public melvania.sc.HWCore.RegisterHESTEP HESTEP
        {
            get { return m_digital.Registers.HESTEP[HeIndex]; }
        }

        public ushort MagneticOffset;
        public ushort SSEL_Code;

        /// <summary>
        /// HE Offset register field of A
        /// </summary>
        public uint HEOFFSET
        {
            get { return HESHIFT.OFFSET.SValue; }
            set { HESHIFT.OFFSET.SValue = value; }
        }
        /// <summary>
        /// HE Step select field
        /// </summary>
        public ushort SSEL
        {
            get { return (ushort)HESHIFT.SSEL.SValue; }
            set { HESHIFT.SSEL.SValue = value; }
        }
        /// <summary>
        /// HE Incremental step register
        /// </summary>
        public ushort ISTEP
        {
            get { return (ushort)HESTEP.ISTEP.SValue; }
            set { HESTEP.ISTEP.SValue = value; }
        }
        /// <summary>
        /// Current Hall Emulation Set -- 3 bits
        /// </summary>
        public RegisterHESTEP.HallPhase HALL
        {
            get { return (RegisterHESTEP.HallPhase)HESTEP.HALL.SValue; }
            set { HESTEP.HALL.SValue = (uint)value; }
        }
        public SingleBit HEFORCE
        {
            get { return (SingleBit)HESTEP.FORCE.SValue; }
            set { HESTEP.FORCE.SValue = (uint)value; }
        }

        #region IAxisHallEmulation members
        /// <summary>
        /// Initial hall state before encoder index capture
        /// i.e. force HE.
        /// </summary>
        /// <remarks>
        /// Isomorph to HECOMP dependent _TX method of BYEncoderAxisHE
        /// </remarks>
        public void PreInitialHallState()
        {
            // FORCE must be set before HALL is forced, so the drive sees the forced Hall code
            // rather than the emulated one.
            HESTEP.FORCE.SValue = 1;   // Required for some FPGA versions
            HESTEP.HALL.ForcedValue = 3;  // Set a code for arbitrary initial motor position
        }

        /// <summary>
        /// Input additional He registers mayn not be required 
        /// This to be used instead of _Config()
        /// this is also when the rotor index is caught
        /// </summary>
        /// <remarks>
        /// Isomorph to _OnastartCat method of A3200AxisHE
        /// </remarks>
        public void FinalInitializeHallState()
        {
            // SSEL must be written before CalculateISTEP, because the calculation reads SSEL back
            // from HESHIFT.
            HESHIFT.SSEL.ForcedValue = SSEL_Code;
            HESHIFT.OFFSET.ForcedValue = MagneticOffset;

            ushort newIStep;
            bool calcSuccess = HESTEP.CalculateISTEP(CountsPerRevolution, SSEL, out newIStep);
            if (calcSuccess) { HESTEP.ISTEP.ForcedValue = newIStep; }
            else { throw new ApplicationException("Failed to calculate ISTEP"); }

            // Arms capture, then releases FORCE so the emulation runs from the registers. HSEL
            // reads zero once the capture is done.
            HESHIFT.CATCH.ForcedValue = 1;
            HESTEP.FORCE.ForcedValue = 0;
            int steps = 0;
            // Steps the Hall phase until capture clears HSEL. The loop stops after 101 steps, and
            // the check below turns a timeout into an exception.
            while (HESHIFT.HSEL.HValue != 0)
            {
                steps++;
                CatchStep();
                if (steps > 100) { break; }
            }
            HWEnv.WriteLine("After HSEL Capture HSEL =$  {0}, in {1} steps", HESHIFT.HSEL.HValue, steps);
            if (HESHIFT.HSEL.HValue != 0) { throw new ApplicationException(string.Format("Failure to Capture Hall Emulation in {0}", Name)); }
        }

        /// <summary>
        /// Counter for the emulation rotor in HE forced mode
        /// </summary>
        private int motorStepN;

        /// <summary>
        /// The phases depend on the Xilinx model. sicne we do not catch index here the phase selection was
        /// not clarified. It turns out it has ot be 6 chanegs for a full revolution.
        /// </summary>
        private readonly ushort[] phases = { 3, 1, 5, 4, 6, 2 };

        public void ForcedRotate()
        {
            if (HWDebugging.EmulationMode) { return; }
            // Restarting the phase counter at zero keeps the phases table in step with the forced
            // code sequence on every search.
            motorStepN = 0;

            // One retry; if both attempts fail, only the error is logged and no exception is
            // thrown, so the caller continues.
            if (ForcedRotate1()) { return; }

            HWEnv.WriteLine("Failed to find rotor index. Retry.");
            if (ForcedRotate1()) { return; }

            HWEnv.WriteLine("*** Failed to find rotor index. Stop search.");
            HWEnv.ErrorLog.WriteLine("Failed to find rotor index in two attempts");
        }

        private bool ForcedRotate1()
        {
            // The low register is refreshed before its high half is read, so the high half holds a
            // current value.
            m_digital.Registers.AROTL[MChannel]._Refresh();
            uint unprocessedIdx = m_digital.Registers.AROTH[MChannel].IDXT.HValue;
            m_digital.Registers.ACNTL[MChannel]._Refresh();
            uint cr0 = m_digital.Registers.ACNTH[MChannel].TRN.HValue;
            uint cr = cr0;
            if (unprocessedIdx != 0)
            {
                HWEnv.WriteLine("Before searching index, unprocessed index flag = {0}, index counter = {1}", unprocessedIdx, cr0);
            }
            // Extra forward steps taken past the index. If the index turned up in the first two
            // steps the motor is pushed 3 steps further, otherwise 1, so the backward pass starts
            // clearly beyond it.
            int addSteps = 3;

            Env.WriteLine("Searching Encoder Index for {0} motor", Name);
            bool indexFound = false;
            int stepN = 0;
            uint posValue;
            // 76 cycles -- empirical value for SMAC2
            for (; stepN < 76 && !indexFound; stepN++)
            {
                ForcedStep(false);
                m_digital.Registers.ACNTL[MChannel]._Refresh();
                cr = m_digital.Registers.ACNTH[MChannel].TRN.HValue;
                // A change in the turn counter TRN means the encoder index passed during this
                // step.
                if (cr != cr0)
                {
                    if (stepN >= 2)
                        addSteps = 1;
                    indexFound = true;
                    posValue = m_digital.Registers.AROT[MChannel].HValue24 & 0xffffff;
                    HWEnv.WriteLine("Encoder Index for {0} found at step # {1}", Name, stepN);
                }
                cr0 = cr;
            }
            if (!indexFound)
            {
                HWEnv.WriteLine("*** Rotor Index rotate -- Encoder Index not found after {0} steps", stepN);
                HWEnv.ErrorLog.WriteLine("*** Rotor Index rotate -- Encoder Index not found after {0} steps", stepN);
            }
            else
            {
                for (var i = 0; i < addSteps; i++)
                {
                    ForcedStep(false);
                    stepN++;
                }
            }

            m_digital.Registers.ACNTL[MChannel]._Refresh();
            cr0 = m_digital.Registers.ACNTH[MChannel].TRN.HValue;
            cr = cr0;
            uint width = 10;
            bool succ = false;
            // Backward pass over the same distance plus 3 steps. Each index crossing is checked to
            // lie within 10 counts of zero, wrapping around the encoder count. Example: with 4000
            // counts, 0..9 and 3990..3999 are accepted.
            for (int i = 0; i < stepN + 3; i++)
            {
                ForcedStep(true);
                m_digital.Registers.ACNTL[MChannel]._Refresh();
                cr = m_digital.Registers.ACNTH[MChannel].TRN.HValue;
                if (cr != cr0)
                {
                    posValue = m_digital.Registers.AROT[MChannel].HValue24 & 0xffffff;
                    succ = posValue < width || posValue >= m_EncoderCount - width;
                    if (!succ)
                    {
                        HWEnv.WriteLine("*** Rotor index locate -- False index found!");
                        HWEnv.ErrorLog.WriteLine("*** Rotor index locate -- False index found for {0}: Last Encoder Value={1}", Name, posValue);
                    }
                    HWEnv.WriteLine("Encoder value for {1} (before Index) was {0}", posValue, Name);
                }
                cr0 = cr;
            }
            // Only the last crossing seen on the backward pass sets the result. With no crossing
            // at all, the result is false.
            if (indexFound) return succ;
            else return false;

        }

        private void HallStep(bool direction)
        {
            // Adding 5 modulo 6 steps backward by one without a negative remainder, for example 0
            // -> 5.
            motorStepN = (motorStepN + (direction ? 1 : 5)) % 6;  // add 6 to subtract 1 modulo 6
            HESTEP.HALL.ForcedValue = phases[motorStepN];
        }
        /// <summary>
        /// the unit takes about 10 ms to settle. Therefore, we delay a bit
        /// </summary>
        /// <param name="direction"></param>
        /// <returns></returns>
        public uint ForcedStep(bool direction)
        {
            uint prev = 0;
            // Do step
            HallStep(direction);
            int stepN = motorStepN;
            // The unit takes about 10 ms to settle, so a 100 ms pause leaves margin before the
            // counters are sampled.
            System.Threading.Thread.Sleep(100);
            m_digital.Registers.ACNTL[MChannel]._Refresh();
            m_digital.Registers.ACNTH[MChannel]._Refresh();
            prev = m_digital.Registers.ACNT[MChannel].Value24;
            uint newTurnCount = m_digital.Registers.ACNTH[MChannel].TRN.HValue;
            uint posValue = m_digital.Registers.AROT[MChannel].HValue24 & 0xffffff;
            HWEnv.WriteLine(" -- stepN = {0}, rotAng = {1}, rotCnt = {2}, hallCode={3}, mrot={4}", stepN, prev, newTurnCount, phases[stepN], posValue);
            return prev;

        }

        /// <summary>
        /// Steps forward only, with a short 2 ms pause; used while waiting for capture to clear
        /// HSEL.
        /// </summary>
        public void CatchStep()
        {
            HallStep(true);
            System.Threading.Thread.Sleep(2);
        }

        #endregion

    }
}
