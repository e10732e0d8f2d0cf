/*
 * Drives a spherical deflection unit made of a pan axis and a mirror axis, both passed in as
 * IMotorAxis when it is built. Init registers the object under FBRole.DeflectionSystem so the
 * module manager can hand it out. Scan control then calls PowerUp or SpeedUp, may call
 * MoveToStartPosition to re-zero the mirror, and calls StartAzimuthSector to spin the mirror and
 * start the pan. MovePanTo positions the pan in a closed loop through DoMovement. m_Started is
 * shared state: StartAzimuthSector sets it, PowerUp, PowerDown and AbortScan clear it, and
 * MoveToStartPosition re-zeroes the mirror only while it is clear.
 */
using System;
using System.Linq;
using melvania.sc.ScanLib;
using melvania.lib;
using melvania.lib.Gen;

namespace melvania.sc.Deflection
{
    public class FBSphericalDeflection : AggregateFunctionalBlock, IDeflectionSpherical, IDeflectionScan
    {
        const string cstrLogFmt = "Step {0}, MirrorSpeed={1:f3}, PanSpeed={2:f3}, Sector={3:f0}";
        /// <summary>
        /// Number of move attempts MovePanTo makes before it reports failure.
        /// </summary>
        const int iNAT = 3;

        protected IMotorAxis m_Pan;
        public IMotorAxis PanAxis { get { return m_Pan; } }
        protected IMotorAxis m_Mirror;
        public IMotorAxis MirrorAxis { get { return m_Mirror; } }
        protected bool m_Started = false;
        /// <summary>
        /// Both mirror marks stay at -1 unless the four-argument constructor supplies them.
        /// </summary>
        double m_MirrorMarkHigh = -1;
        public double MirrorMarkHigh { get { return m_MirrorMarkHigh; } }
        double m_MirrorMarkLow = -1;
        public double MirrorMarkLow { get { return m_MirrorMarkLow; } }
        /// <summary>
        /// Position tolerance in degrees, used by MovePanTo for its early no-move check and for
        /// accepting an attempt.
        /// </summary>
        protected double dPosAcc = 0.1;
        private bool fDetailedLog;



        /// <summary>
        /// Divisor for slow movement steps: a return speed of 0.5 becomes 0.05.
        /// </summary>
        public double SpeedScale = 10;

        public double FastThreshold = 2;
        public double SlowStep = 2.0;


        public FBSphericalDeflection(IMotorAxis pan, IMotorAxis mir)
        {
            m_Pan = pan;
            m_Mirror = mir;
        }

        public FBSphericalDeflection(IMotorAxis pan, IMotorAxis mir, double mrklow, double mrkhigh)
        {
            m_Pan = pan;
            m_Mirror = mir;
            m_MirrorMarkLow = mrklow;
            m_MirrorMarkHigh = mrkhigh;
        }

        public override void Init()
        {
            // DeflectionModuleManager.DeflectionSystem looks the block up under this same role.
            manager.Fblocks.AddFunctionalBlock(FBRole.DeflectionSystem, this);
        }

        public override bool CheckHardwarePresence()
        {
            FBHardwarePresent = true;
            return FBHardwarePresent;
        }
        public override string name() { return Id; }
        public override string Id { get { return "SphericalDeflection"; } }

        /// <summary>
        /// Tests whether ang lies in the len degrees just before start by folding the difference
        /// into 0..360 and comparing it with 360 - len. For start 100 and len 10, ang 95 gives -5,
        /// folded to 355, which exceeds 350, so the result is true; ang 105 gives 5, so false. A
        /// difference under 1 degree counts as 0, so an angle at start is outside unless len
        /// exceeds 360.
        /// </summary>
        private bool InSector(double ang, double start, double len)
        {
            ang -= start;

            // special case to cope with 360 degrees deviation
            if (Math.Abs(ang) < 1.0) { ang = 0; }
            if (ang > 360) { ang -= 360; }
            if (ang < -360) { ang += 360; }
            if (ang < 0) { ang += 360; }

            return (ang > 360 - len);
        }

        /// <summary>
        /// Converts _ang to controller coordinates by adding UserZeroPosition, then makes up to
        /// iNAT relative moves. Each move recomputes the remaining difference from the controller
        /// position. Returns whether the final error is below dPosAcc.
        /// </summary>
        public bool MovePanTo(double _ang)
        {
            bool fResult = false;
            double err = 0.0;
            int mtry = -1;
            IMotorAxis imot = m_Pan;
            double uzp = imot.UserZeroPosition;
            double ang = _ang + uzp;
            double cur = imot.GetControllerPosition();

            // When the pan is already within tolerance, the method returns success without
            // changing positioning mode or speed.
            if (Math.Abs(cur - ang) < dPosAcc)
            {
                Env.WriteLine("Move Pan To NOOP, position within accuracy");
                return true;
            }

            imot.SetPositioningMode(true);
            imot.SetSpeed(imot.GetReturnSpeed());
            Env.WriteLine("Move Pan To from position of {0:F3} degrees to position of {1:F3} - {3:F3} degrees  at speed {2}", cur - uzp, ang, imot.GetReturnSpeed(), uzp);
            try
            {
                // mtry starts at -1, so the loop runs with mtry 0, 1 and 2.
                while (++mtry < iNAT)
                {
                    cur = imot.GetControllerPosition();
                    double delta = ang - cur;
                    // Wraps the difference so the pan turns the short way: a target of 10 from 350
                    // gives -340, corrected to +20.
                    if (delta < -200)
                    {
                        delta += 360.0;
                    }
                    else if (delta > 200)
                    {
                        delta -= 360.0;
                    }
                    DoMovement(delta, imot);
                    // The error is wrapped the same way, so a result just across the 0/360 seam
                    // counts as a small error.
                    err = imot.GetControllerPosition() - ang;
                    if (err < -200)
                    {
                        err += 360.0;
                    }
                    else if (err > 200)
                    {
                        err -= 360.0;
                    }
                    if (Math.Abs(err) < dPosAcc)
                    {
                        fResult = true;
                        break;
                    }
                    else
                    {
                        Env.WriteLine("Failure to achieve the accuracy in {0} steps; error {1} degrees", mtry, err);
                        if (mtry < iNAT)
                        {
                            Env.WriteLine("Improving Move to from position of {0} degrees to position of {1} degrees  at speed {2}", imot.GetControllerPosition(), ang, imot.GetReturnSpeed());
                        }
                        else
                        {
                            Env.WriteLine("Failure to achieve the accuracy in {0} steps, remaining ");
                        }
                    }
                }
            }
            finally
            {
                if (!fResult)
                {
                    Env.WriteLine("Failure to achieve the accuracy in {0} steps ", mtry);
                }
                // Runs even when a movement throws, so positioning mode is switched off on every
                // exit.
                imot.SetPositioningMode(false);
            }
            return fResult;
        }

        public void DoMovement(double ang, IMotorAxis imot)
        {
            DoMovementStep(ang, imot, false);
        }

        /// <summary>
        /// Blocks until the axis reports completion. The value goes straight to StartMovement, and
        /// MovePanTo passes the wrapped difference, not an absolute angle.
        /// </summary>
        public void DoMovementStep(double ang, IMotorAxis imot, bool slowly)
        {
            Env.WriteLine("Movement step: {0:F3} deg, {1}", ang, slowly ? "slow" : "fast");
            double speed = imot.GetReturnSpeed();
            if (slowly)
            {
                speed /= SpeedScale;
            }
            imot.SetSpeed(speed);
            imot.StartMovement(ang);
            imot.CompleteMovement();
        }

        public bool DetailedLog
        {
            get { return fDetailedLog; }
            // Passes the flag to each axis that is an FBTmlMotor; other axis types are left as
            // they are.
            set
            {
                fDetailedLog = value;
                FBTmlMotor tm = m_Mirror as FBTmlMotor;
                if (tm != null) { tm.DetailedLog = fDetailedLog; }
                tm = m_Pan as FBTmlMotor;
                if (tm != null) { tm.DetailedLog = fDetailedLog; }
            }
        }

        public void PowerDown(ISphericalInfoProvider scaninfo)
        {
            PowerDown();
        }
        protected void PowerDown()
        {
            if (m_Pan != null) { m_Pan.PowerDown(); }
            if (m_Mirror != null) { m_Mirror.PowerDown(); }
            m_Started = false;
        }

        /// <summary>
        /// Both axes are cast to FBMotorAxis, so a non-null axis of another IMotorAxis type throws
        /// InvalidCastException. Clearing the cancel event lets waits run again after AbortScan.
        /// </summary>
        public virtual void PowerUp(ISphericalInfoProvider scaninfo)
        {
            if (m_Pan != null) { m_Pan.PowerUp(); ((FBMotorAxis)m_Pan).ResetCancel();}
            if (m_Mirror != null) { ((FBMotorAxis)m_Mirror).ResetCancel(); m_Mirror.PowerUp();}
            m_Started = false;
        }

        /// <summary>
        /// Returns on the first successful speed-up and throws ApplicationException after the
        /// fourth failure.
        /// </summary>
        public void MirrorSpeedUp(double speedtmp)
        {
            for (int i = 1; i <= 4; i++)
            {
                if (m_Mirror.SpeedUp(speedtmp)) { return; }
                Env.WriteLine("Mirror speed-up attempt {0} failed", i);
            }
            throw new ApplicationException("Failed to speed-up mirror");
        }

        /// <summary>
        /// Powers both axes and brings the mirror to the scan's MirrorSpeed; the pan is powered but
        /// not started.
        /// </summary>
        public void SpeedUp(ISphericalInfoProvider scaninfo)
        {
            ISphericalInfoProvider si = scaninfo;
            if (m_Pan != null)
            {
                m_Pan.PowerUp();
            }
            if (m_Mirror != null)
            {
                m_Mirror.PowerUp();
                MirrorSpeedUp(si.MirrorSpeed);
            }
        }

        /// <summary>
        /// Brings the mirror to speed first. Then it switches the pan out of positioning mode, sets
        /// PanSpeed (clamped by SetRotationsPerSec) and starts it over relAngle without waiting.
        /// m_Pan is used without a null check, so a pan axis is required.
        /// </summary>
        public void StartAzimuthSector(ISphericalInfoProvider scaninfo, double relAngle)
        {
            ISphericalInfoProvider si = scaninfo;

            if (m_Mirror != null)
            {
                MirrorSpeedUp(si.MirrorSpeed);
            }

            m_Pan.SetPositioningMode(false);
            m_Pan.SetRotationsPerSec(si.PanSpeed);
            m_Pan.StartMovement(relAngle);

            m_Started = true;
        }

        public void StopPass(ISphericalInfoProvider scaninfo)
        {
        }

        public void MoveToStartPosition(ISphericalInfoProvider scaninfo)
        {
            if (!m_Started && MirrorAxis != null)
            {
                // Sets the mirror's zero to the position where LocateZeroMark finds the mark.
                MirrorAxis.SetZeroPosition(MirrorAxis.LocateZeroMark());
            }
        }

        /// <summary>
        /// Stops come before power-down; on FBMotorAxis axes the stop signals the cancel event, so
        /// a blocked Wait throws MotorCancelException.
        /// </summary>
        public void AbortScan(ISphericalInfoProvider scaninfo)
        {
            if (PanAxis != null) { PanAxis.EmergencyStop(); }
            if (MirrorAxis != null) { MirrorAxis.EmergencyStop(); }
            PowerDown();
            m_Started = false;
        }

        public double MaxMirrorSpeed
        {
            get
            {
                if (m_Mirror == null) { throw new ApplicationException("Internal error: No mirror motor FB"); }

                return m_Mirror.GetMaximumSpeed();
            }
        }

    }



    /// <summary>
    /// Both estimates return 0 whatever deflection is passed.
    /// </summary>
    class SphericalDeflectionEstimator
    {
        public static double EstimatePassDuration(FBSphericalDeflection d)
        {
            return 0;
        }
        public static double EstimateReturnDuration(FBSphericalDeflection d)
        {
            return 0;
        }
    }
}
