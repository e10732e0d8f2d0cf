/*
 * Base class for one motor axis that holds speed limits, user zero and a cancel event, and leaves
 * the hardware work to subclasses. Speeds are fractions of MaxSpeed: SetRotationsPerSec turns
 * rotations per second into that fraction, and SetSpeed stores it in defSpeed. Blocking waits go
 * through Sleep, which watches eCancel. So Cancel or EmergencyStop from another thread breaks off
 * Wait with MotorCancelException until PowerUp or ResetCancel clears the event.
 */
using System;
using System.Text;
using melvania.sc.ScanLib;
using melvania.lib;
using melvania.lib.Gen;


namespace melvania.sc.Deflection
{
    public abstract class FBMotorAxis : ModuleFunctionalBlock, IMotorAxis
    {
        public bool AllowFullCircle = true;
        public int Direction = 1;
        protected double m_MaxSpeed;
        protected double m_MinSpeed;
        private double Accel;
        public double ParkingPos;
        public bool ParkingPosSpec;

        public abstract int EncCircle { get; }


        public double MeasureStepEnc;

        public int circle;

        /// <summary>
        /// Counted in Wait polls of 100 ms each, so the default allows about 600 seconds.
        /// </summary>
        public int Timeout = 6000;

        protected int curEncPosition;

        /// <summary>
        /// Auto-reset: the event stays set until one waiter takes the signal or Reset runs, and
        /// then it clears itself.
        /// </summary>
        public System.Threading.AutoResetEvent eCancel = new System.Threading.AutoResetEvent(false);

        private double m_UserZeroPosition;

        public abstract void DoCompleteMovement();

        public double defSpeed;

        public FBMotorAxis(HWCore.ModuleBase m) : base(m) { }

        public abstract double Angle { get; }

        public virtual double GetControllerPosition() { return GetPosition(); }

        public abstract int EncoderPos { get; }

        public abstract double GetReturnSpeed();

        public abstract double GetTargetingSpeed();

        public virtual bool Sync() { return true; }

        public virtual void SetPositioningMode(bool bPos) { }

        public abstract void ZeroCounter();

        public abstract double FAngle();

        public abstract bool IsRotating();

        public abstract double GetMinimumSpeed();

        public abstract void StartMovement(double _pos);

        public abstract void Move(double speed, int d, double pos);

        public override void InitializeHardware()
        {
        }

        public override bool CheckHardwarePresence()
        {
            FBHardwarePresent = true;
            return FBHardwarePresent;
        }
        public override string name() { return Id; }
        public string Name { get { return Id; } }

        /// <summary>
        /// The reciprocal of MaxSpeed times speed: MaxSpeed 50 and speed 0.5 give 0.04.
        /// </summary>
        public double Period(double speed)
        {
            return 1.0 / this.MaxSpeed / speed;
        }

        public abstract void ForceMovementCompletion();
        public abstract bool InMovement();
        public abstract void PowerDown();

        public virtual double MaxSpeed { get { return this.m_MaxSpeed; } set { this.m_MaxSpeed = value; } }
        public virtual double MinSpeed
        {
            get { return this.m_MinSpeed; }
            set { this.m_MinSpeed = value; }
        }

        public virtual double Acceleration
        {
            get { return this.Accel; }
            set { Accel = value; }
        }

        /// <summary>
        /// Acceleration is held relative to MaxSpeed and is scaled back here: 0.2 with MaxSpeed 50
        /// gives 10.
        /// </summary>
        public double AccelerationRps
        {
            get { return Acceleration * MaxSpeed; }
        }


        public virtual MotorState GetState()
        {
            return Blocked ? MotorState.Blocked : MotorState.Unknown;
        }

        public abstract void Start();
        public abstract void Stop();

        public virtual bool EmulationMode { get { return false; } set { } }

        public virtual AngularData AngularMode
        {
            get { return AngularData.Encoder; }
            // Every change is rejected with an exception.
            set { throw new Exception("Angular Mode Change not supported in " + Name); }
        }


        public virtual bool EncMode { get { return true; } }

        public abstract double LocateZeroMark();

        public abstract void SetZeroPosition(double _pos);

        public abstract void SetZeroPosition();

        public abstract double ParkingPosition { get; }

        public double UserZeroPosition
        {
            get { return this.m_UserZeroPosition; }
            set { this.m_UserZeroPosition = value; }
        }
        public void Cancel()
        {
            eCancel.Set();
        }

        public void ResetCancel()
        {
            eCancel.Reset();
        }
        /// <summary>
        /// Returns false after the full delay; a cancel signal throws MotorCancelException instead,
        /// so the method never returns true.
        /// </summary>
        public bool Sleep(int ms)
        {
            bool canceled = eCancel.WaitOne(ms, false);
            if (canceled)
            {
                Env.WriteLine("{0}: operation canceled", Name);
                throw new MotorCancelException(Name);
            }
            return canceled;
        }

        /// <summary>
        /// Polls every 100 ms and returns false once MovementCompleted; after Timeout polls it logs
        /// and throws ApplicationException.
        /// </summary>
        public virtual bool Wait()
        {
            int i;
            for (i = 0; i < Timeout; i++)
            {
                if (Sleep(100)) { return true; }
                if (MovementCompleted()) { return false; }
            }
            string errmsg = string.Format("{0} movement completion time-out", Name);
            Env.WriteLine(errmsg);
            throw new ApplicationException(errmsg);
        }
        public virtual bool MovementCompleted() { return !IsRotating(); }
        /// <summary>
        /// Sets the target rate, starts the axis and returns WaitSpeedUp, which is true here.
        /// </summary>
        public virtual bool SpeedUp(double rps)
        {
            SetRotationsPerSec(rps);
            Start();
            return WaitSpeedUp();
        }

        public virtual bool WaitSpeedUp() { return true; }

        public double GetMaximumSpeed()
        {
            return this.MaxSpeed;
        }

        /// <summary>
        /// Clamps rpc to the speed limits and stores it as a fraction of maximum. With maximum 50
        /// and minimum 1, rpc 0.5 gives 0.02, 25 gives 0.5 and 60 gives 1.
        /// </summary>
        public void SetRotationsPerSec(double rpc)
        {
            if (rpc < this.GetMinimumSpeed())
            {
                this.SetSpeed(this.GetMinimumSpeed() / this.GetMaximumSpeed());
            }
            else if (rpc > this.GetMaximumSpeed())
            {
                this.SetSpeed(1);
            }
            else
            {
                this.SetSpeed(rpc / this.GetMaximumSpeed());
            }
        }
        /// <summary>
        /// Caps the fraction at 1.0; values below zero or below the minimum pass through unchanged.
        /// </summary>
        public virtual void SetSpeed(double _speed)
        {
            if (_speed > 1.0) { _speed = 1.0; }
            defSpeed = _speed;
        }
        public virtual void ChangeSpeed(double speed0, double speed1, int d) { throw new ApplicationException("Change Speed Method not Supported"); }
        public virtual double GetActualSpeed() { return defSpeed; }

        /// <summary>
        /// FAngle is a fraction of a turn, so 0.25 gives 90 degrees.
        /// </summary>
        public double GetPosition() { return FAngle() * 360; }

        public virtual void CompleteMovement() { DoCompleteMovement(); }

        public virtual bool Blocked { get { return false; } }

        /// <summary>
        /// Clears any pending cancel so that waits after an emergency stop can run.
        /// </summary>
        public virtual void PowerUp() { ResetCancel(); }

        public virtual void EmergencyStop() { Cancel(); }

        public virtual bool Rotating { get { return IsRotating(); } }

        public virtual bool ParkingPositionSpecified { get { return false; } }

        /// <summary>
        /// Folds any angle into the range from 0 up to but not including 360: -30 gives 330 and 725
        /// gives 5.
        /// </summary>
        public static double NormalAngle(double ang) { return ang - 360 * Math.Floor(ang / 360); }

    }
}
