/*
 * Drives a continuously rotating mirror motor in speed mode and can park it at a fixed encoder
 * position. SetSpeed stores a requested fraction of the maximum speed in defSpeed, and Start turns
 * that into a run. ChangeSpeedRpsWait writes a new controller speed and acceleration, sleeps for
 * the estimated ramp time, then polls the measured speed until it is within tolerance, exceeds a
 * limit or times out. MinMirrorSpeed is a floor for MinSpeed and GetMinimumSpeed; MirrorDown
 * lowers both for its moves and restores them afterwards. DistrStat tallies how often each integer
 * value occurs at one speed.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Threading;

using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.sc.HWCore;
using melvania.sc.ScanLib;
using melvania.sc.MelraVex;

namespace melvania.sc.Deflection
{
    /// <summary>
    /// Distribution of counted values at a given speed
    /// </summary>

    public class DistrStat
    {
        public double Rps;
        private ArrayList a = new ArrayList();

        public DistrStat()
        {
        }

        /// <summary>
        /// Linear search of the tally: a repeated value increments its count, and a new value is
        /// appended with count one.
        /// </summary>
        public void Add(int v)
        {
            foreach (CountedValue c in a)
            {
                if (c.Val == v)
                {
                    c.Count++;
                    return;
                }
            }
            a.Add(new CountedValue(v));
        }

        public override string ToString()
        {
            // The list is sorted in place by CountedValue.CompareTo, so values print by ascending
            // count; adding 5, 5 and 7 at 10 RPS prints "At 10 RPS: 7*1 5*2".
            a.Sort();
            StringBuilder b = new StringBuilder ();
            b.AppendFormat("At {0} RPS:", Rps);
            foreach (CountedValue c in a)
            {
                b.AppendFormat(" {0}", c);
            }
            return b.ToString();
        }
    }

    /// <summary>
    /// Mirror motor controller abstract base class
    /// </summary>
    public abstract class FBTmlMirrorBase : FBTmlMotor
    {
        public double AXR = 21000;	//  Z encoder position value for Mirror Down
        public double MinMirrorSpeed = 6.5;	// XIL working solution
        public bool f_ChangeSpeedTime = true; //Should we change speed using our estimates?
        public const double PermittedelativeSpeedError = 0.03;

        public FBTmlMirrorBase(ModuleBase m, IEncoder _ctr)
            : base(m, _ctr)
        {
            SpeedMode = true;
            InitOrder = 60; // Mirror is initialized after the Pan,Tilt is initialized
        }

        #region implementation of abstract members
        /// <summary>
        /// Set after the first full 360-degree turn in MirrorDown, so later calls on this instance
        /// skip that turn.
        /// </summary>
        bool m_zf = false;
        /// <summary>
        /// Returns false at once when bMirrorDown is false or the axis will not power up. Otherwise
        /// it returns whether the final position is within 10 degrees of the target. The finally
        /// block restores both speed floors and powers the motor down, even when an exception is
        /// thrown.
        /// </summary>
        public bool MirrorDown()
        {
            bool result = false;	// return value
            double OrgMirrorMinRots = MinMirrorSpeed;
            double OrgMinRots = MinSpeed;
            try
            {
                if (!bMirrorDown)
                    return result;	// no need to move it

                // A rotating mirror is powered down and polled every 200 ms until it stops; this
                // wait has no timeout.
                if (Rotating) // if mirror is already moved to Down, no need to stop it
                {
                    PowerDown();
                    while (Rotating) Thread.Sleep(200);
                }

                // AXR is taken as a fraction of 32768 and counted back from a full turn; with
                // EncCircle 10000 the target is (1 - 21000/32768) * 10000, which truncates to
                // 3591.
                int AXRTarget = (int)((1 - AXR / 32768d) * EncCircle); // compute counts form degrees
                CheckAxisOn();
                // Up to four checks 100 ms apart give the axis time to come on after CheckAxisOn.
                for (int z = 1; z < 5; z++)
                {
                    if (IsAxisOn())
                        break;
                    Thread.Sleep(100);
                }
                if (!IsAxisOn())
                {
                    Env.WriteLine("ERROR: Moving Mirror to Down position -- failed to power up the mirror");
                    return false;
                }

                // MinMirrorSpeed must be lowered first because the MinSpeed setter clamps to it;
                // in the other order MinSpeed would stay at the old floor.
                MinMirrorSpeed = 0.01;
                MinSpeed = 0.01;

                if (!m_zf)
                {
                    StartMovementRps(360, 0.8, 0.8);
                    Wait();
                    m_zf = true;
                }

                int MaxEnc = EncCircle;
                int ActualPos = EncoderPos;

                // Whole degrees still to move, truncated toward zero and kept within -359..359.
                // With target 3591, position 1000 and 10000 counts per turn this is 2591*360/10000
                // = 93; from position 9000 it is -194. A value within 10 degrees of zero or of a
                // full turn counts as in position.
                int MoveValue = ((AXRTarget - ActualPos) * 360 / MaxEnc) % 360;
                int AbsMoveValue = Math.Abs(MoveValue);
                result = (AbsMoveValue > 350 || AbsMoveValue < 10);

                if (!result) // not in position; do fine postioning
                {
                    Env.WriteLine("Mirror down info: Z pos ={0} Cur Pos {1}, Moving by {2} deg", AXRTarget, ActualPos, MoveValue);

                    StartMovementRps(MoveValue, 0.8, 0.8);
                    Wait(); //Wait for the movement
                    ActualPos = EncoderPos;
                    MoveValue = (AXRTarget - ActualPos) * 360 / MaxEnc % 360;
                    result = (MoveValue > 350 || MoveValue < 10);
                }

                Env.WriteLine("Mirror down info: Z pos ={0} Res pos{1}, Pos acc{2} deg", AXRTarget, ActualPos, MoveValue);
            }
            finally
            {
                // Restored in the same order as they were lowered, so MinSpeed is clamped against
                // the original MinMirrorSpeed again.
                MinMirrorSpeed = OrgMirrorMinRots;
                MinSpeed = OrgMinRots;
                PowerDown();
            }
            return result;
        }
        #endregion
        #region Overrides
        public override string Id
        {
            get
            {
                return "FBMirrorMotor";
            }
        }

        public override bool SetNotification(AngleCallback cb)
        {
            AngleInformer.Instance().OnMirrorAngle = cb;
            return true;
        }
        public override double GetMinimumSpeed()
        {
            // The effective minimum is the larger of the two floors.
            return (m_MinSpeed > MinMirrorSpeed) ? m_MinSpeed : MinMirrorSpeed;
        }

        public override double MinSpeed
        {
            get
            {
                return m_MinSpeed;
            }
            set
            {
                // Any value at or below MinMirrorSpeed is replaced by it; with a floor of 6.5,
                // setting 3 stores 6.5.
                m_MinSpeed = (value <= MinMirrorSpeed) ? MinMirrorSpeed : value;
            }
        }

        /// <summary>
        /// The argument is a fraction of GetMaximumSpeed. It is capped at 1 and raised so the
        /// resulting speed is not below MinSpeed: with a maximum of 50 and MinSpeed 6.5, a request
        /// of 0.1 (5 rps) becomes 0.13. Only defSpeed changes; Start applies it.
        /// </summary>
        public override void SetSpeed(double _speed)
        {
            if (_speed > 1) _speed = 1;

            if (_speed * this.GetMaximumSpeed() < this.MinSpeed)
            {
                _speed = MinSpeed / GetMaximumSpeed();
            }

            defSpeed = _speed;
        }
        /// <summary>
        /// Determines whether this instance is rotating.
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if the specified instance is rotating; otherwise, <c>false</c>.
        /// </returns>
        public override bool IsRotating()
        {
            // Two position samples 200 ms apart are compared; with EncCircle 36000 the ten-step
            // threshold is 0.1 degree.
            double ds = 3600.0 / EncCircle; // ten encoder steps in degrees
            double pos1 = EmbPos(); // current position in degrees
            int how_long = 100;
            System.Threading.Thread.Sleep(2 * how_long);
            double pos2 = EmbPos(); // position in 0.2 s
            double dpos = Math.Abs(pos1 - pos2); // absolute value of the position difference
            bool res = (dpos >= ds); // If at least 10 encoder steps in 0.2 s then rotor is rotating
            if (res) return res; 
            return res;
        }
        #region Debug
        public override void LogStateInfo()
        {
            this.LogStateInfo(false);
        }
        #endregion
        #endregion
        #region Methods Specific to Mirror -Move to Mirror or Abstract
        /// <summary>
        /// When the current speed is already within 3% of the request (9.8 rps against 10, for
        /// example), it returns true without changing anything. Otherwise it restarts the motor,
        /// sets the new speed and waits for it.
        /// </summary>
        public bool ChangeSpeedRpsWait(double rps)
        {
            double actRps = ActualSpeedRps();
            // Chooses the overspeed check used while polling. When speeding up, a speed 20% above
            // the request fails; when slowing down, a speed 10% above MaxSpeed fails.
            bool changeUp = (rps >= actRps);

            if (rps != 0 && Math.Abs((rps - actRps) / rps) < PermittedelativeSpeedError)
            {
                Env.WriteLine("ChangeSpeedRPS - NOOP speed within limits, actual speed {0:F2}, requested speed {1:F2}", actRps, rps);
                return true;
            }

            double maxRotorSpeedRps = MaxSpeed * 1.1;
            Start();
            Env.WriteLine("Call to ChangeSpeedRps, actual =$ {0:F2}, requested {1:F2}", actRps, rps);
            ChangeSpeedRps(rps);
            //To prevent failur because of timer
            if (f_ChangeSpeedTime)
            {
                var t0 = DateTime.Now;
                // Expected ramp time plus 10%; from 0 to 10 rps at 5 rps per second this is 2.2 s.
                // Time spent in LogStateInfo is taken off the sleep.
                double delta_t = Math.Abs(rps - actRps) / AccelerationRps * 1.1; // 10% more time to wait for the sleep
                LogStateInfo();
                var tt = delta_t - (DateTime.Now - t0).TotalSeconds;
                int inttt = (int)Math.Ceiling(tt * 1000);
                if (inttt > 0) Thread.Sleep(inttt);
                Env.WriteLine("Change speed time: total {0:F3} s, sleep {1} ms", delta_t, inttt);
            }
            else
            {
                LogStateInfo();
                Thread.Sleep(2000);
            }
            // Up to 75 polls 300 ms apart, about 22.5 s plus logging time. Success needs the speed
            // within 4% of the request, 9.6 to 10.4 rps for 10. On timeout the motor is stopped
            // and false is returned.
            for (int cnt = 0; cnt < 75; cnt++)
            {
                LogStateInfo();
                actRps = ActualSpeedRps();
                if (changeUp)
                {
                    if (actRps >= rps * 1.2)
                    {
                        Env.WriteLine("Error:***Actual speed {1} exceeds required {0}", rps, actRps);
                        return false;
                    }
                }
                else if (actRps >= maxRotorSpeedRps)
                {
                    Env.WriteLine("Error:***Actual speed {1} exceeds limit {0}", maxRotorSpeedRps, actRps);
                    return false;
                }
                if (Math.Abs(actRps - rps) <= rps * 0.04) return true; // in tolerance 4%

                Thread.Sleep(300);
            }
            LogStateInfo(); // timeout - stop the mirror
            Stop();
            Env.WriteLine("Timeout waiting for requested mirror speed {0} actual {1}", rps, actRps);
            return false;
        }
        #endregion
        /// <summary>
        /// Checks rotation in steps of 250 ms, at least once. Each IsRotating call itself takes
        /// about 200 ms, so 1000 ms gives four checks over roughly 1.8 s. Throws
        /// ApplicationException if the mirror is still rotating.
        /// </summary>
        public void WaitForStop(int ms)
        {
            // 1. Find how many times to wait for 250 ms till timeout
            int num = ms / 250;
            if (num <= 0) num = 1;
            for (int i = 0; i < num; i++)
            {
                if (!IsRotating())
                    return;
                Thread.Sleep(250);
            }
            string errMsg = String.Format("Mirror failed to stop in more than {0}ms", ms);
            Env.WriteLine(errMsg);
            throw new ApplicationException(errMsg);
        }

        public override void Start() // was protected
        {
            Setup();
            LogInitInfo();
            // defSpeed is the fraction stored by SetSpeed, so the run speed is that share of
            // MaxSpeed in rps.
            StartRps(defSpeed * this.MaxSpeed, AccelerationRps);

            LogStateInfo();	// Debug
        }
        /// <summary>
        /// Changes the speed.
        /// </summary>
        /// <param name = "rps">The rps.</param>
        /// <returns></returns>
        public override bool SpeedUp(double rps)
        {
            // In emulation mode nothing is sent to the controller and success is reported.
            if (m_tml.EmulationMode) return true;
            CheckAxisOn();

            bool result = ChangeSpeedRpsWait(rps);
            return result;
        }

        public void ChangeSpeedRps(double speed)
        {
            ChangeSpeedRps(speed, AccelerationRps); // use current acceleration value
        }

        public void ChangeSpeedRps(double speed, double acceleration)
        {
            // Speed and acceleration are scaled by TmlCircle into controller units, acceleration
            // divided by 1000000 and speed by 1000, and both are written before Upd.
            m_tml.CACC = acceleration * TmlCircle / 1000000; // now change the current speed and acceleration
            m_tml.CSPD = speed * TmlCircle / 1000;
            m_tml.Upd();
        }

        public override void ChangeSpeed(double speed0, double speed1, int dir)
        {
            // Only the target fraction speed1 is used; speed0 and dir have no effect.
            ChangeSpeedRps(speed1 * MaxSpeed);
        }
    }
}
