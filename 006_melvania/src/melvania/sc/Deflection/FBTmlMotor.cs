/*
 * Drives one motor axis through a TmlSupport drive object while reading position from a separate
 * IEncoder, converting between degrees, revolutions per second and drive units through TmlCircle
 * and EncCircle. Initialisation opens the drive and applies the setup tables, and StartMovement
 * makes up to three attempts at a relative move, resetting the drive and recomputing the remaining
 * angle whenever the axis drops out. A move runs either in position mode through MoveToPosRps or
 * in speed mode, where the motor runs at constant speed and FastStop is issued once the encoder
 * angle enters the notification range; that range is detected either by a polling loop or by the
 * OnAngleCtr callback. MSR status bits decide the axis-on and in-motion state throughout.
 */
using System;
using System.Threading;
using melvania.lib.HWEnv;
using melvania.sc.ScanLib;
using melvania.lib.Gen;
using System.Management;
using melvania.lib;



namespace melvania.sc.Deflection
{
    /// <summary>
    /// Subclasses supply LogStateInfo() and may override Recalibrate, SetNotification,
    /// LogEncoderInformation, PreTmlActivate and EmbPos; SetNotification returns false here, so a
    /// StreamMode speed move throws unless a subclass installs a callback.
    /// </summary>
    public abstract class FBTmlMotor : FBMotorAxis
    {
        public int GearBox=1;

        public bool bMirrorDown = true;
        /// <summary>
        /// Created in the constructor and used by every drive operation; the Tml setter replaces
        /// it, and EmulationMode and DetailedLog then act on the new object.
        /// </summary>
        protected TmlSupport m_tml;
        public IEncoder ctr;


        /// <summary>
        /// The drive's emulation flag is copied from HWDebugging here; afterwards the EmulationMode
        /// property reads and writes it on m_tml.
        /// </summary>
        public FBTmlMotor(HWCore.ModuleBase m, IEncoder _ctr)
            : base(m)
        {
            ctr = _ctr;
            
            m_tml = new TmlSupport();
            m_tml.EmulationMode = HWDebugging.EmulationMode;
        }
        public override bool EmulationMode
        {
            get { return m_tml.EmulationMode; }
            set { m_tml.EmulationMode = value; }
        }
        /// <summary>
        /// Milliseconds that HwReset sleeps after the drive reset; zero or a negative value skips
        /// the wait.
        /// </summary>
        public int ResetTime;
        


        /// <summary>
        /// SpeedMode makes StartMovementRps run at constant speed and stop by angle; StreamMode
        /// then chooses the encoder callback instead of the polling loop.
        /// </summary>
        public bool SpeedMode;
        public bool StreamMode;
        public bool UseIndexMarkCapture;
        bool fDetailedLog;

        /// <summary>
        /// Setup applies setup first and then setuppos or setupwork according to posmode, falling
        /// back to setup when the chosen table is null.
        /// </summary>
        public TmlSetup[] setup ;
        public TmlSetup[] setuppos ;
        public TmlSetup[] setupwork;

        public double TmlCircle
        {
            get { return ctr.TmlCircle; }
        }


        public TmlSupport Tml
        {
            get { return m_tml; }
            set { m_tml = value; }
        }


        public override  bool Blocked
        {
            get { return m_tml.Blocked; }
        }
        /// <summary>
        /// Blocked takes precedence over register state; MSR bit 8192 clear means off, and with it
        /// set, bit 512 clear means running, matching IsAxisOn and InMovement.
        /// </summary>
        public override MotorState GetState()
        {
            if (Blocked) return MotorState.Blocked;
            int msr = m_tml.MSR;
            if ((msr & 8192) == 0) return MotorState.Off;
            if ((msr & 512) == 0) return MotorState.Run;
            return MotorState.On;
        }

        public bool DetailedLog
        {
            get { return fDetailedLog; }
            set { m_tml.DetailedLog = value; fDetailedLog = value; }
        }


        /// <summary>
        /// A negative value means no target is armed: OnAngleCtr ignores samples, and OnAngle sets
        /// -1 once it has stopped the motor.
        /// </summary>
        public double m_NotificationAngle = -1;
        public bool MovingForward = true;
        /// <summary>
        /// Number of callback samples dropped after each ResetAngleContext, copied into skipping.
        /// </summary>
        public int SkipAngles = 2;
        /// <summary>
        /// Set 2 degrees behind the start, StopAngle closes the arc that InNotificationRange tests,
        /// so positions just behind the start never count as having reached the target.
        /// </summary>
        public double StopAngle;
        public double TestAngle;
        public bool MLogic;

        public override bool CheckHardwarePresence()
        {
            FBHardwarePresent = true;
            return FBHardwarePresent;
        }

        /// <summary>
        /// Because the base table is written before the mode table, the mode table's values are the
        /// ones left in force.
        /// </summary>
        public void Setup()
        {
            m_tml.Setup(setup);
            SetupMode();
        }
        public void SetupMode()
        {
            TmlSetup[] s = posmode ? setuppos : setupwork;
            if (s == null)
                s = setup;
            m_tml.Setup(s);
        }
        /// <summary>
        /// The encoder is initialised before the drive is opened and set up; LogInitInfo prints
        /// only when detailed logging is on.
        /// </summary>
        public override void InitializeHardware()
        {
            Env.WriteLine("Initialize Hardware for :" + Name);
            ctr.InitializeHardware();

            m_tml.Open();
            Setup();
            LogInitInfo();
        }

        /// <summary>
        /// Recalibrate is empty here, so Reset amounts to HwReset plus whatever a subclass adds.
        /// </summary>
        public void Reset()
        {
            Env.WriteLine("Reset tml for :" + Name);
            HwReset();
            Recalibrate();
        }
        public void HwReset()
        {
            Env.WriteLine("HwReset tml for :" + Name);
            m_tml.Reset();
            if (ResetTime > 0)
                Thread.Sleep(ResetTime);
        }
        public virtual void Recalibrate()
        { 
        }
        public override String name()
        {
            return Id;
        }



        public override double Angle
        {
            get { return EncoderPos; }
        }
        public abstract void LogStateInfo();
        /// <summary>
        /// Logs a snapshot of drive registers: position registers for fPos, speed registers
        /// otherwise. Detailed logging on m_tml is switched off while the registers are read and
        /// set back to true in finally; the method only gets that far when it was on.
        /// </summary>
        public void LogStateInfo(bool fPos)
        {
            if (!fDetailedLog) return;
            DetailedLog = false;
            try
            {
                int type = m_tml.IA;
                int dist = m_tml.IB;
                int spd = m_tml.IC;
                int iq = m_tml.IQ;
                int uref = m_tml.UAREF;
                int vref = m_tml.UBREF;
                int uqref = m_tml.UCREF;
                int iqref = m_tml.UQREF;
                int msr = m_tml.MSR;
                String ts = TsId();
                if (fPos)
                {
                    int pos = m_tml.APOS;
                    int err = m_tml.POSERR;
                    Delim();
                    Env.WriteLine("[{0}] APOS={1}, POSERR={2}", ts, pos, err);
                }
                else
                {
                    double spos = m_tml.ASPD;
                    int serr = m_tml.SPDERR;
                    Delim();
                    Env.WriteLine("[{0}] ASPD={1}, SPDERR={2}", ts, spos, serr);
                }
                Env.WriteLine("[{0}] IA={1}, IB={2}, IC={3}, IQ={4}", ts, type, dist, spd, iq);
                Env.WriteLine("[{0}] UAREF={1}, UBREF={2}, UCREF={3}, UQREF={4}", ts, uref, vref, uqref, iqref);
                LogStatReg(ts, msr);
                Delim();
            }
            finally
            {
                DetailedLog = true;
            }
        }
        /// <summary>
        /// Returns true when SRH bit 32768 is set, which AxisOnOK treats as a fault that needs
        /// FaultR.
        /// </summary>
        public bool LogStatReg(String msg, int msr)
        {
            int pcr = m_tml.PCR;
            int mcr = m_tml.MCR;
            int mer = m_tml.MER;
            int srl = m_tml.SRL;
            int srh = m_tml.SRH;
            Env.WriteLine("[{0}] MSR=0x{1:X4}, PCR=0x{2:X4}, MCR=0x{3:X4}", msg, msr, pcr, mcr);
            Env.WriteLine("[{0}] MER=0x{1:X4}, SRL=0x{2:X4}, SRH=0x{3:X4}", msg, mer, srl, srh);
            return (srh & 32768) != 0;
        }

        /// <summary>
        /// Uses the same logging suppression as LogStateInfo while the registers are read.
        /// </summary>
        public void LogInitInfo()
        {
            if (!fDetailedLog) return;
            DetailedLog = false;
            try
            {
                int maxproc = m_tml.IMAXPROT;
                int theta = m_tml.THETA;
                int elpos = m_tml.ELPOS;
                int apos = m_tml.APOS;
                int cappos = m_tml.CAPPOS;
                Delim();
                Env.WriteLine("[{0}] IMAXPROT={1}, THETA={2}, ELPOS={3}, APOS={4}, CAPPOS={5}",
                    TsId(), maxproc, theta, elpos, apos, cappos);
                Delim();
            }
            finally
            {
                DetailedLog = true;
            }
        }

        private void Delim()
        {
            Env.WriteLine("==========================================================");
        }
        private String TsId()
        {
            return m_tml.ts.Id;
        }

        public bool IsAxisOn()
        {
            return (m_tml.MSR & 8192) != 0;
        }
        /// <summary>
        /// Returns at once if MSR already shows the axis on. Otherwise it issues Stop, then
        /// PowerUp, and polls up to four times 100 ms apart. Exceptions from either phase are
        /// logged and swallowed, so callers must test IsAxisOn afterwards, as StartMovement does.
        /// </summary>
        public void CheckAxisOn()
        {
            try
            {
                if (IsAxisOn()) return;
                Env.WriteLine("Axis is off for {0}, switching it on", ctr.Name);
                Stop();
            }
            catch (Exception ex)
            {
                if (ex is MotorCancelException) HWEnv.WriteErrorLine("MotorCancelException during CheckAxisOn {0}", ex);
                else HWEnv.WriteErrorLine("Exception during CheckAxisOn {0}", ex);
            }
            try
            {
                PowerUp();
                for (int n = 1; n < 5; n++)
                {
                    if (IsAxisOn()) break;
                    Env.WriteLine("Waiting for Axis On {0}", n);
                    Sleep(100);
                }
            }
            catch (Exception ex)
            {
                HWEnv.WriteErrorLine("Exception during PowerUp in CheckAxisOn {0}", ex);
            }
        }


        /// <summary>
        /// _pos is a relative angle in degrees. Each of up to three attempts reapplies the setup,
        /// makes sure the axis is on, starts the move at defSpeed times MaxSpeed, and returns if
        /// the axis is still on 100 ms later; completion is left to CompleteMovement. If the axis
        /// dropped, the rest of the move is recomputed from the new controller position, the drive
        /// is reset, and the next attempt starts with that remainder. Throws once the attempts run
        /// out or the remainder cannot be found.
        /// </summary>
        public override void StartMovement(double _pos)
        {
            double tpos0 = _pos;
            double cpos0 = GetControllerPosition();
            HWEnv.WriteLine("Start Movement from {0} to {1}", cpos0, _pos);
            if (EmulationMode)
                return;

            for (int n = 1; n <= 3; n++)
            {
                Setup();
                CheckAxisOn();
                LogInitInfo();

                if (!IsAxisOn())
                {
                    HWEnv.WriteErrorLine("StartMovement - failed to switch Axis on, attempt {0}", n);
                    continue;
                }


                StartMovementRps(tpos0, defSpeed * MaxSpeed, AccelerationRps);
                Sleep(100);
                if (IsAxisOn() || m_tml.EmulationMode) return;
                Env.WriteLine("[{0}] Attempt {1} to start movement from {2:F3} by {3:F3}: axis got off",
                    TsId(), n, cpos0, tpos0);

                double cpos = GetControllerPosition();
                tpos0 = RemainingAngle(tpos0, cpos0, cpos);
                // RemainingAngle returns 1000 when the current position lies outside the travelled
                // arc and its 2-degree margins.
                if (tpos0 >= 1000)
                {
                    Env.WriteLine("[{0}] Can't restart movement from {1:F3}", TsId(), cpos);
                    break;
                }
                cpos0 = cpos;
                Env.WriteLine("[{0}] Restarting movement from {1:F3} by {2:F3}", TsId(), cpos0, tpos0);
                Reset();
            }
            Env.WriteLine("[{0}] Failed to start movement: axis is off", TsId());
            throw new ApplicationException("Failed to start movement: axis got off");
        }
        /// <summary>
        /// Corrects a single wrap only: inputs in [-360, 720) map into [0, 360), so -10 gives 350
        /// and 370 gives 10, while values further out stay outside the range.
        /// </summary>
        public double Norm360(double x)
        {
            if (x < 0) return (x + 360.0);
            if (x >= 360) return (x - 360);
            return x;
        }
        /// <summary>
        /// Inclusive test; when from &gt; to the range wraps through 0, so from 350 to 10 accepts
        /// 355 and 5 but not 20.
        /// </summary>
        public bool AngleInRange(double x, double from, double to)
        {
            if (from <= to)
                return (x >= from && x <= to);
            return (x >= from && x < 360) || (x >= 0 && x <= to);
        }

        /// <summary>
        /// Forward distance for inputs already in [0, 360): from 350 to 20 gives 30.
        /// </summary>
        public double AngleDist(double from, double to)
        {
            double d = to - from;
            return (d >= 0 ? d : (d + 360.0));
        }

        /// <summary>
        /// Signed degrees still to travel for a relative move rpos that started at spos, given the
        /// current position cpos. Forward example: rpos 90, spos 350, cpos 20 gives tpos 80; cpos
        /// lies in 350..80, so the result is 90 - 30 = 60. An overshoot into the 2 degrees past the
        /// target (rpos 90, spos 10, cpos 101) gives -1, a move back; a position in the 2 degrees
        /// behind the start adds that gap. Backward moves mirror these cases.
        /// </summary>
        public double RemainingAngle(double rpos, double spos, double cpos)
        {
            double tpos = Norm360(spos + rpos);
            if (rpos >= 0)
            {
                if (AngleInRange(cpos, spos, tpos))
                    return rpos - AngleDist(spos, cpos);
                if (AngleInRange(cpos, Norm360(spos - 2), spos))
                    return rpos + AngleDist(cpos, spos);
                if (AngleInRange(cpos, tpos, Norm360(spos + rpos + 2)))
                    return -AngleDist(tpos, cpos);
            }
            else
            {
                if (AngleInRange(cpos, tpos, spos))
                    return rpos + AngleDist(cpos, spos);
                if (AngleInRange(cpos, spos, Norm360(spos + 2)))
                    return rpos - AngleDist(spos, cpos);
                if (AngleInRange(cpos, Norm360(tpos - 2), tpos))
                    return AngleDist(cpos, tpos);
            }
            return 1000;
        }





        /// <summary>
        /// speed is in revolutions per second and acceleration in revolutions per second squared; a
        /// zero rpos returns before anything is logged or sent.
        /// </summary>
        public void StartMovementRps(double rpos, double speed, double acceleration)
        {
            Env.WriteLine("{1} StartMovement to relative POS={0:F3}", rpos, ctr.Name);
            if (rpos == 0) return;
            double cpos0 = GetControllerPosition();
            LogPos(cpos0);
            LogStateInfo();

            if (SpeedMode)
            {
                // Example with speed 1, acceleration 2 and rpos 360 from 0: DecStartAngle gives
                // 270, so the notification angle is 270, the test angle 135 and the stop angle
                // 358.
                double ds = DecStartAngle(rpos, speed, acceleration);
                NotificationAngle = Norm360(cpos0 + ds);
                MovingForward = rpos > 0;
                TestAngle = Norm360(cpos0 + ds / 2);
                double svp = 2;       // makes better positioning 
                StopAngle = Norm360(cpos0 + (rpos > 0 ? -svp : svp));
                Env.WriteLine("Angles: target = {0:f4}, test = {1:f4}, stop = {2:f4}", NotificationAngle, TestAngle, StopAngle);
                // The callback is armed before StartRps, so samples are already being checked when
                // motion begins.
                if (StreamMode && !Notify(true))
                {
                    Env.WriteLine("Notification not supported -- can't move to position in speed control mode");
                    throw new ApplicationException("Notification not supported");
                }
                StartRps(rpos > 0 ? speed : -speed, acceleration);
                if (!StreamMode)
                {
                    DateTime start = DateTime.Now;
                    // The limit is 1.5 times the computed move time plus 20 s; the 1.5 s move of
                    // the example gets 22.25 s. Sleep(0) only yields between polls.
                    DateTime timeout = start.AddSeconds(ExpectedMovementTime(rpos, speed, acceleration) * 1.5 + 20);
                    while (PollAngle())
                    {
                        if (DateTime.Now > timeout)
                        {
                            FastStop();
                            String msg = String.Format("{0} speed mode movement polling time-out", Name);
                            Env.WriteLine(msg);
                            throw new ApplicationException(msg);
                        }
                        Sleep(0);
                    }
                }
                return;
            }
            MoveToPosRps(rpos, speed, acceleration);
        }
        /// <summary>
        /// Returns false once it has issued the stop, which ends the polling loop in
        /// StartMovementRps.
        /// </summary>
        public bool PollAngle()
        {
            double cpos = GetControllerPosition();
            if (InNotificationRange(cpos))
            {
                FastStop();
                Env.WriteLine("Stop command issued at position {0}", cpos);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Any exception from the stop command is discarded, so callbacks and polling loops keep
        /// running.
        /// </summary>
        public void FastStop()
        {
          try
          {
            m_tml.Stp();
          }
          catch(Exception)
          {
          }
        }
        /// <summary>
        /// InRange tests the forward arc from NotificationAngle to StopAngle. Moving forward, a
        /// position inside that arc has reached or passed the target; moving backward, the arc
        /// holds the positions not yet reached, so comparing with MovingForward inverts the result.
        /// </summary>
        public bool InNotificationRange(double pos)
        { 
            return InRange(NotificationAngle, StopAngle, pos) == MovingForward;
        }
        /// <summary>
        /// Enabling resets the skip counter, the sample counter and the test-angle flag before
        /// installing OnAngleCtr; disabling passes null. Returns SetNotification's result.
        /// </summary>
        public bool Notify(bool enable)
        {
            HWCore.AngleCallback cb = null;
            if (enable)
            {
                cb = new HWCore.AngleCallback(OnAngleCtr);
                ResetAngleContext();
            }
            return SetNotification(cb);
        }
        public virtual bool SetNotification(HWCore.AngleCallback cb)
        {
            return false;
        }
        public virtual void LogEncoderInformation(string _where)
        { 
        }
        /// <summary>
        /// Converts to drive units: acceleration times |TmlCircle| / 1e6 and speed times
        /// |TmlCircle| / 1000 give units per millisecond squared and per millisecond. The position
        /// is rpos/360 of TmlCircle, so TmlCircle 4000 and rpos 90 give 1000.5, truncated to 1000.
        /// The drive commands follow in a fixed order and end with Upd.
        /// </summary>
        public void MoveToPosRps(double rpos, double speed, double acceleration)
        {

            LogEncoderInformation("MoveToPosRps");

            m_tml.CACC = acceleration * Math.Abs(TmlCircle) / 1e6;
            m_tml.CSPD = speed * Math.Abs(TmlCircle) / 1000;
            int pos = (int)(rpos / 360.0 * TmlCircle + 0.5);
            m_tml.CPOS = pos;
            m_tml.Cpr();
            m_tml.ModePp1();
            m_tml.Tum0();
            m_tml.Upd();
        }


        /// <summary>
        /// Uses the same unit conversion as MoveToPosRps but sets no target position; the sign of
        /// speed carries the direction, and only a stop command ends the motion.
        /// </summary>
        public void StartRps(double speed, double acceleration)
        {
            m_tml.CACC = acceleration * Math.Abs(TmlCircle) / 1e6;
            m_tml.CSPD = speed * Math.Abs(TmlCircle) / 1000;
            m_tml.ModeSp1();
            m_tml.Tum0();
            m_tml.Upd();
        }


        public double NotificationAngle
        {
            get
            {
                return m_NotificationAngle;
            }
            set
            {
                m_NotificationAngle = value;
            }
        }

        /// <summary>
        /// Clears NotificationAngle before disabling the callback and stopping, so any later sample
        /// finds no target. With MLogic set, a forced register value on the communication module's
        /// parent is changed before and after the stop. Logs how far the position was past the
        /// target when processing began.
        /// </summary>
        public void OnAngle()
        {
            double cpos = GetControllerPosition();
            Env.WriteLine("Target angle processing started");
            HWCore.IMCBspModule bsp = null;
            if (MLogic)
                bsp = ScanLib.ModuleManager.Instance.GetCommunicationModule().parent as HWCore.IMCBspModule;
            if (bsp != null)
                bsp.Registers.ASTRM[0].ID.ForcedValue = 0x44;
            double target_angle = NotificationAngle;
            NotificationAngle = -1;
            Notify(false);
            FastStop();
            if (bsp != null)
                bsp.Registers.ASTRM[0].ID.ForcedValue = 0x40;
            Env.WriteLine("Target angle {0:f4} - {1:f4} = {2:f4}", cpos, target_angle, cpos - target_angle);
            Env.WriteLine("Processing end. Angle: {0:f4}-{1:f4}", cpos, GetControllerPosition());
        }

        public int skipping;



        public int angrecctr ;
        public double StreamAngle;

        public int LogAngleStep = 0;

        public bool StopStream = false;
        public bool TestAnglePassed;

        /// <summary>
        /// Called for each encoder sample. c is a count converted to degrees as c*360/EncCircle, so
        /// with EncCircle 36000 a count of 9000 is 90. Samples are dropped while skipping is
        /// positive and ignored while no target is armed. Returns true except when the stop has
        /// been triggered and StopStream is set.
        /// </summary>
        public bool OnAngleCtr(int c, int time)
        {
            if (skipping > 0)
            {
                skipping--;
                return true;
            }
            double _sa = ((double)c) * 360 / EncCircle;
            StreamAngle = _sa;
            if (NotificationAngle < 0)
                return true;
            // Every LogAngleStep-th sample, counted by angrecctr, compares the streamed angle with
            // a fresh controller reading; zero disables this.
            if (LogAngleStep > 0 && (angrecctr % (LogAngleStep)) == 0)
            {
                double cp = GetControllerPosition();
                Env.WriteLine("Enc: {0}, Stm: {1}, diff: {2}", cp, _sa, cp - _sa);
            }
            bool fc = true;
            if (!TestAnglePassed && InRange(TestAngle, NotificationAngle, _sa))
            {
                TestAnglePassed = true;
                double _ctr = GetControllerPosition();
                Env.WriteLine("Test angle: {0:f4} - {1:f4} = {2:f4}", _ctr, TestAngle, _ctr - TestAngle);
            }
            if (InNotificationRange(_sa))
            {
                OnAngle();
                if (StopStream) fc = false;
            }
            angrecctr++;
            return fc;
        }

        /// <summary>
        /// Reads the controller position n times and returns the last reading, or 0 when n is not
        /// positive.
        /// </summary>
        public double ManyGetCP(int n)
        {
            if(n <= 0) return 0;

            double cpos = 0;
            for (int i = 0; i < n; i++)
                cpos = GetControllerPosition();

            return cpos;
        }

        /// <summary>
        /// True when x lies on the forward arc from a to b, inclusive. With a 350, b 10 and x 5,
        /// the arc length is 20 and the offset 15, so the result is true; x 20 gives an offset of
        /// 30 and false.
        /// </summary>
        public bool InRange(double a, double b, double x)
        { 
            double a1 = b-a;
            if (a1 < 0)
                a1 += 360;
            double x1 = x-a;
            if (x1 < 0)
                x1 += 360;
            return (x1 <= a1);
        }

        public void ResetAngleContext()
        {
            prevdiff = 400;
            TestAnglePassed = false;
            skipping = SkipAngles;
            angrecctr = 0;
        }



        /// <summary>
        /// Returns revolutions, not degrees: the raw encoder count divided by EncCircle.
        /// </summary>
        public override double FAngle()
        {
            return ((double)EncoderPos / EncCircle);
        }
        public double prevdiff = 400;
        protected bool posmode = true;
        protected double m_ReturnSpeed = 0.5;
        protected int m_racc = 10;
        private void LogPos(double cpos)
        {
            double tpos = TmlPos();
            Env.WriteLine("{3} Position: ENCODER={0:F3}, Tml={1:F3}, Dif={2:F3}", cpos, tpos, tpos - cpos, ctr.Name);
        }
        private void LogPos()
        {
            LogPos(GetControllerPosition());
        }
        /// <summary>
        /// Blocks in Wait, which subclasses define, and logs drive state and both position readings
        /// before and after it.
        /// </summary>
        public override void CompleteMovement()
        {
            LogStateInfo();
            Wait();
            Env.WriteLine("CompleteMovement");
            LogPos();
            LogStateInfo();
        }

        /// <summary>
        /// Acts only while MSR reports motion. After Stop it sleeps for the time needed to
        /// decelerate from the current speed at AccelerationRps, then throws if motion is still
        /// reported.
        /// </summary>
        public override void ForceMovementCompletion()
        {
            if (!InMovement())
            {
                return;
            }

            Env.WriteLine("Motor moves. Forcing movement completion");

            Stop();
            WaitForSpeed(ActualSpeedRps(), 0.0);
            if (InMovement())
            {
                Env.WriteLine("Failed to stop motor and complete movement");
                throw new ApplicationException("Failed to stop motor and complete movement");
            }
        }

        public void WaitForSpeed(double from, double to)
        {
            WaitForSpeed(from, to, AccelerationRps);
        }
        /// <summary>
        /// Sleeps for a computed time instead of reading the speed: |to-from|/acc with a 10% margin
        /// plus 0.1 s, so 2 rps to 0 at 4 rps/s gives 0.65 s, a 650 ms sleep.
        /// </summary>
        public void WaitForSpeed(double from, double to, double acc)
        {
            double time = Math.Abs((to - from) / acc) * 1.1 + 0.1;
            Env.WriteLine("Waiting for speed change {0}rps -> {1}rps. Expected time: {2}s", from, to, time);
            Sleep((int)Math.Ceiling(time * 1000));
        }

        public override bool InMovement()
        {
            bool inmove = (m_tml.MSR & 512) == 0;
            return inmove;
        }

        public bool UseMotionStatus;
        /// <summary>
        /// Without UseMotionStatus the base class decides; with it, completion means MSR bit 512 is
        /// set.
        /// </summary>
        public override bool MovementCompleted()
        {
            if (!UseMotionStatus) return base.MovementCompleted();
            return !InMovement();
        }


        public override void PowerDown()
        {
            LogInitInfo();
            m_tml.AxisOff();
            Env.WriteLine("AxisOff for: " + Name);
        }

        /// <summary>
        /// Returns true only if MSR shows the axis on. Otherwise it logs the status registers and,
        /// if SRH bit 32768 is set, sends FaultR and checks that bit again to report whether it
        /// cleared; the result is false either way.
        /// </summary>
        public bool AxisOnOK()
        {
            int msr = m_tml.MSR;
            if ((msr & 8192) != 0)
            {
                Env.WriteLine("AxisOn for: {0} Status: OK", Name);
                return true;
            }
            Env.WriteLine("AxisOn for: {0} Status: Failed", Name);
            bool fatal = LogStatReg(Name, msr);
            if (fatal)
            {
                m_tml.FaultR();
                if ((m_tml.SRH & 32768) != 0)
                {
                    Env.WriteLine("FaultReset for: {0} Status: Failed", Name);
                    LogStatReg(Name, m_tml.MSR);
                }
                else
                   Env.WriteLine("FaultReset for: {0} Status: OK", Name);
            }
          
            return false;
        }

        public virtual void PreTmlActivate()
        { 
        }
        /// <summary>
        /// Runs in three phases. Base power-up, Unblock and Stp are tried up to three times, and if
        /// all three fail the method returns without error. AxisOn is then tried up to four times,
        /// with Unblock after each ApplicationException, and the method throws if none succeeds.
        /// After a settling delay of 400 ms plus 200 ms per recursion level, AxisOnOK is checked;
        /// on failure PowerUp calls itself with m_ecnt raised, giving at most three passes (400,
        /// 600, 800 ms), and m_ecnt is reset to 0 on the way out.
        /// </summary>
        public override void PowerUp()
        {
            int n_retries = 3;
            int n_attempt;
            for (n_attempt = 0; n_attempt < n_retries; n_attempt++)
                try
                {
                    base.PowerUp();

                    m_tml.Unblock();

                    m_tml.Stp();
                    break;
                }
                catch (Exception ex)
                {
                    HWEnv.WriteErrorLine("Failed To PowerUp {0}, attempt {1} of {2}", ex, n_attempt, n_retries);
                    if (n_attempt == n_retries - 1)
                    {
                        return;
                    }
                    continue;
                }
            int n;
            bool ax_on = false;
            for (n = 0; n < 4; n++)
            {
                try
                {
                    m_tml.AxisOn();
                    ax_on = true;
                }
                catch (ApplicationException ex)
                {
                    HWEnv.WriteErrorLine("AxisOn attempt {2} failed for {0} with message {1}",
                        Name, ex, n + 1);
                    m_tml.Unblock();
                    continue;
                }
                break;
            }
            if ( !ax_on )
            {
                HWEnv.WriteErrorLine("AxisOn failed for {0} after {1} attempts", Name, n + 1);
                throw new ApplicationException(String.Format("Failure to Power up axis {0} ", Name));
            }

            if (n != 0)
            {
                Env.WriteLine("AxisOn succeeded for {0} after {1} attempts", Name, n + 1);
                HWEnv.WriteErrorLine("AxisOn succeeded for {0} after {1} attempts", Name, n + 1);
            }


            // If Sleep returns true, the check and the recursive retries are skipped.
            if (Sleep( 400 + m_ecnt * 200 )) return;
            
            bool b = AxisOnOK();
            LogInitInfo();
            if (!b && m_ecnt < 2)
            {
                m_ecnt++;
                PowerUp();
                m_ecnt = 0;
            }
            else if (b && m_ecnt != 0)
            {
                HWEnv.WriteErrorLine("AxisOn started on subsequent attempt: {0} for {1}", m_ecnt, Name);
            }
            else if (!b)
            {
                HWEnv.WriteErrorLine(" ---HW_WARNING--- AxisOn for: {0} Status: {1} Cnt: {2}", Name, (b ? "OK" : "failed"), m_ecnt);
            }
        }


        /// <summary>
        /// Recursion depth of PowerUp's retry; zero outside a call.
        /// </summary>
        int m_ecnt;



        
        public override void Stop()
        {
            LogStateInfo();
            Env.WriteLine("Stop tml for :" + Name);
            m_tml.Stp();
        }

        /// <summary>
        /// The drive's emergency stop and Unblock run before the base class's emergency handling.
        /// </summary>
        public override void EmergencyStop()
        {
            m_tml.EmergencyStop();
            m_tml.Unblock();
            base.EmergencyStop();
            Env.WriteLine("Emergency Stop for:" + Name);
        }

        public override double LocateZeroMark()
        {
            return 0;
        }


        public override void SetZeroPosition(double _pos)
        {
        }
        public override void SetZeroPosition()
        {
            ctr.ZeroCounter2();
        }

        /// <summary>
        /// Positions are taken from the encoder through EmbPos, not from the drive's APOS register.
        /// </summary>
        public override double GetControllerPosition()
        {
            return EmbPos();
        }
        public override double GetActualSpeed()
        {
            return ActualSpeedRps() / MaxSpeed;
        }

        /// <summary>
        /// Inverse of the CSPD conversion: ASPD 4 with TmlCircle 4000 gives 1 rps.
        /// </summary>
        public double ActualSpeedRps()
        {
            return m_tml.ASPD * 1000 / Math.Abs(TmlCircle);
        }

        /// <summary>
        /// The setup tables are rewritten only when the mode actually changes.
        /// </summary>
        public override void SetPositioningMode(bool bPos)
        {
            if (bPos == posmode) return;
            posmode = bPos;
            SetupMode();
        }

        public bool PositioningMode {
            get { return posmode; }
        }

        /// <summary>
        /// Only the low 24 bits of the encoder count are kept, and bit 23 is sign-extended, so
        /// 0xFFFFFF reads as -1 and the angle is -360/EncCircle; the result can be negative and is
        /// not normalised.
        /// </summary>
        public virtual double EmbPos()
        {
            int p_count = (int)ctr.CurrentPosition;
            p_count &= 0xffffff;
            if ((p_count & 0x800000) != 0)
                p_count |= -0x1000000;

            return ((double)p_count) / EncCircle * 360.0;
        }
        /// <summary>
        /// The drive's own position in degrees, which LogPos compares with the encoder reading.
        /// </summary>
        public double TmlPos()
        {
            double apos = m_tml.APOS;
            return apos * 360 / TmlCircle;
        }
        public override void DoCompleteMovement()
        {
            Stop();
        }


        public override void Move(double speed, int n_dir, double pos)
        {
            // for backward compatibility
            StartMovement(pos);
        }


        /// <summary>
        /// The full raw count, unlike EmbPos, which keeps only 24 bits.
        /// </summary>
        public override int EncoderPos
        {
            get { return (int)ctr.CurrentPosition; }
        }

        public override void ZeroCounter()
        {
            ctr.ZeroCounter();
        }


        public double ReturnSpeed
        {
            get
            {
                return m_ReturnSpeed;
            }
            set
            {
                m_ReturnSpeed = value;
            }
        }
        public int RotationAccuracy
        {
            get
            {
                return m_racc;
            }
            set
            {
                m_racc = value;
            }
        }


        // for use by util function located in ScanLib
        public override double GetReturnSpeed()
        {
            return ReturnSpeed;
        }


        public double TargetingSpeed
        {
            get
            {
                return m_TargetingSpeed;
            }
            set
            {
                m_TargetingSpeed = value;
            }
        }

        public override bool Sync()
        {
            return m_tml.Sync();
        }

        public double m_TargetingSpeed = 0.05;
        // for use by util function located in ScanLib
        public override double GetTargetingSpeed()
        {
            return TargetingSpeed; 
        }




        /// <summary>
        /// Decelerating from speed at acc takes speed²/(2·acc) revolutions, times 360 for degrees.
        /// With speed 1 and acc 2 that is 90, so rpos 360 returns 270 and rpos -360 returns -270.
        /// When the move is too short to reach full speed (90 &gt;= |rpos|/2, for example rpos
        /// 100), deceleration starts halfway, at 50.
        /// </summary>
        public double DecStartAngle(double rpos, double speed, double acc)
        {
            double dang = speed / acc * speed / 2 * 360;
            if (dang >= Math.Abs(rpos / 2))
                return rpos / 2;
            return (rpos >= 0 ? (rpos - dang) : (rpos + dang));
        }

        /// <summary>
        /// Trapezoid profile: the ramp time speed/acc for each ramp plus the cruise distance over
        /// speed, so speed 1, acc 2 and rpos 360 give 1 + 0.5 = 1.5 s. A short move uses the
        /// triangular time 2·sqrt(revolutions/acc); rpos 100 gives about 0.75 s.
        /// </summary>
        public double ExpectedMovementTime(double rpos, double speed, double acc)
        {
            double dang = speed / acc * speed / 2 * 360;
            double arp = Math.Abs(rpos);
            if (dang >= arp / 2)
                return 2 * Math.Sqrt(arp / 360.0 / acc);
            return speed / acc * 2 + (arp - dang * 2) / 360.0 / speed;
        }
    }
}
