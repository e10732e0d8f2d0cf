/*
 * Specialises the TML motor for the pan axis: angle notifications go to the shared AngleInformer
 * pan callback, state logging uses the position registers, and unlimited rotation is refused. Wait
 * polls every 100 ms for completion and aborts if the axis switches off. LocateZeroMarkFun turns
 * the axis a little more than one revolution with the output encoder's index capture set, treats a
 * changed revolution count as proof that the index was passed, and stores the index angle in
 * ZeroPanIndex, which SetZeroPositionEx later uses to set the zero.
 */
using System;
using System.Threading;
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.sc.ScanLib;
using melvania.sc.HWCore;


namespace melvania.sc.Deflection
{
    public abstract class FBTmlPanBase : FBTmlMotor
    {

        public override double ParkingPosition
        {
            get { return ParkingPos; }
        }
        public override bool ParkingPositionSpecified
        {
            get { return ParkingPosSpec; }
        }

        public override int EncCircle
        {
            get
            {
                return ctr.EncCircle;
            }
        }

        public override string Id
        {
            get
            {
                return "FBPanMotor";
            }
        }

        /// <summary>
        /// Each read powers the axis up, then calls ACNTL on the output encoder before taking its
        /// revolution count.
        /// </summary>
        public int NRevol
        {
            get
            {
                PowerUp();
                XilBYEncoderAxis ct = AzimuthOutputEncoder;
                ct.ACNTL();
                int nr = ct.NRevol();
                return nr;
            }
        }

        public abstract int OutputEncCircle
        { get; }

        public abstract XilBYEncoderAxis AzimuthOutputEncoder
        {
            get;
        }

        /// <summary>
        /// Eight output-encoder counts in degrees; with OutputEncCircle 36000 that is 0.08.
        /// </summary>
        public double LocationShift
        { 
            get
            {
                const double x = 8;
                return x / OutputEncCircle * 360;
            }
        }

        public double TimeCorr = 0.6;
        // time correction for TML command in seconds
        // positive value ends movement earlier
        public double ZeroPanIndex = -500d;
        public bool CompletePass;
        public bool ZeroPanIndexFound = false;
        public bool ZeroPanIndexMethodB = false;

        public FBTmlPanBase(HWCore.ModuleBase m, IEncoder _ctr)
            : base(m, _ctr)
        {
            m_tml.DetailedLog = true;
            InitOrder = 50;
        }

        public override double GetMinimumSpeed()
        {
            return this.MinSpeed;
        }

        public override bool SetNotification(HWCore.AngleCallback cb)
        {
            HWCore.AngleInformer.Instance().OnPanAngle = cb;
            return true;
        }

        /// <summary>
        /// The threshold is m_racc output-encoder counts in degrees (10 of 36000 gives 0.1); two
        /// EmbPos samples taken 200 ms apart must differ by at least that.
        /// </summary>
        public override bool IsRotating()
        {
            double rot_ang = m_racc * 360.0 / OutputEncCircle;
            double c0 = EmbPos();
            int delay = 100;
            Thread.Sleep(delay * 2);
            double c1 = EmbPos();
            double adiff = Math.Abs(c0 - c1);
            bool b = adiff >= rot_ang;
            if (!b)
                return b;
            return b;
        }

        public override void Start()
        {
            throw new ApplicationException("Unlimited movement not supported for Pan");
        }
        public override void ChangeSpeed(double speed0, double speed1, int dir)
        {
            throw new ApplicationException("Unlimited movement not supported for Pan");
        }

        public override void LogStateInfo()
        {
            LogStateInfo(true);
        }


        public override double LocateZeroMark()
        {
            return LocateZeroMarkFun(true);
        }
        /// <summary>
        /// Method B makes ZeroPanIndex relative to the current output-encoder angle: an index of
        /// 100 with the encoder at 130 gives 330, and with the encoder at 40 gives 60; the counter
        /// is then zeroed. Method A leaves the counter alone and records the current controller
        /// position as the user zero. If no index was found, the counter is simply zeroed.
        /// </summary>
        public virtual void SetZeroPositionEx()
        {
            if (ZeroPanIndexFound)
            {
                if (ZeroPanIndexMethodB)
                {
                    //{ ZeroPanIndexMethodB
                    XilBYEncoderAxis ax = AzimuthOutputEncoder;
                    double tmp = ax.CurrentPosition * 360 / OutputEncCircle;
                    if (tmp > ZeroPanIndex)
                    { 
                        ZeroPanIndex = 360 - (tmp - ZeroPanIndex);
                    }
                    else 
                    {
                        ZeroPanIndex -= tmp;
                    }
                    SetZeroPosition();
                    UserZeroPosition = 0;
                    return;
                    //} ZeroPanIndexMethodB
                }
                // { ZeroPanIndexMethodA
                UserZeroPosition = GetControllerPosition();
                //} ZeroPanIndexMethodA
                return;
            }

            SetZeroPosition();
            UserZeroPosition = 0;
        }
        /// <summary>
        /// Makes Timeout polls 100 ms apart, so Timeout 300 allows about 30 s. Returns true when
        /// Sleep reports true and false on completion, and throws if the axis goes off or the time
        /// runs out.
        /// </summary>
        public override bool Wait()
        {
            for (int n = 0; n < Timeout; n++)
            {
                if (Sleep(100))
                    return true;
                if (MovementCompleted())
                    return false;
                if (!IsAxisOn())
                {
                    String m = String.Format("{0} Axis Switched off during movement", Name);
                    HWEnv.WriteErrorLine(m);
                    throw new ApplicationException(m);
                }
            }
            {
                String m = String.Format("{0} movement completion time-out", Name);
                HWEnv.WriteErrorLine(m);
                throw new ApplicationException(m);
            }
        }

        /// <summary>
        /// bA selects method A and is also passed to SetIDXH; ZeroPanIndexMethodB is set from it
        /// for SetZeroPositionEx. Returns the index angle, or -500 with ZeroPanIndexFound false on
        /// any failure, including exceptions, which are logged.
        /// </summary>
        public double LocateZeroMarkFun(bool bA)
        {
            Env.WriteLine("Azimuth: Start Locating Index");
            ZeroPanIndexMethodB = !bA;
            PowerUp();
            XilBYEncoderAxis ax = AzimuthOutputEncoder;
            double ang = LocationShift;
            bool bOk = false;
            UInt32 cp0 = 0;
            int nr0;
            try
            {
                ax.SetIDXH(bA);
                ax.ACNTL();
                cp0 = ax.CurrentPosition;
                nr0 = ax.NRevol();
                SetPositioningMode(/*SetPan*/true);
                // 363 degrees plus the shift makes the move longer than one full turn, so the
                // index is crossed wherever the axis starts.
                double rang = 363 + ang;
                int n_ax;
                // All four rounds run even after the axis is on; only the state after the loop
                // decides whether to move.
                for (n_ax = 0; n_ax < 4; n_ax++)
                {
                    Setup();
                    CheckAxisOn();
                    LogInitInfo();

                    if (!IsAxisOn())
                    {
                        HWEnv.WriteErrorLine("LocateZeroMark - failed to switch Axis on, attempt {0}", n_ax + 1);
                    }
                }
                if (!IsAxisOn())
                {
                    HWEnv.WriteErrorLine("LocateZeroMark - failed to switch Axis on, attempt {0}. Giving up", n_ax);
                    bOk = false;
                }
                else
                {
                    StartMovementRps(rang, ReturnSpeed * MaxSpeed, AccelerationRps);
                    Sleep(1000);
                    CompleteMovement();

                    Sleep(1000);
                    ax.ACNTL();
                    int nr1 = ax.NRevol();
                    // An unchanged revolution count means the index was not passed.
                    if (nr1 == nr0)
                    {
                        Env.WriteLine("failed to LocateZeroMark");
                    }
                    else
                    {
                        bOk = true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogWin.TraceError(ex);
            }
            finally
            {
                // Index capture and positioning mode are switched back in every case, including
                // failure.
                ax.SetIDXH(false);
                SetPositioningMode(/*SetPan*/false);
            }
            if (!bOk)
            {
                ZeroPanIndexFound = false;
                ZeroPanIndex = -500;
                return ZeroPanIndex;
            }
            UInt32 cpzmark = ax.ZeroCnt();

            double cpzmarkAng = cpzmark * 360.0 / OutputEncCircle;
            if (bA)  // {ZeroPanIndexMethodA
            {
                ax.ACNTL();
                UInt32 cp1 = ax.CurrentPosition;
                // In method A the captured count plus the counts travelled, in degrees, should
                // come to about one turn. Within 358..362 the excess over 360 replaces the shift,
                // so 361 gives 1, and ZeroPanIndex becomes the controller position minus that
                // value, wrapped once into the non-negative range.
                double diff = (cpzmark + cp1 - cp0) * 360 / OutputEncCircle;
                if (diff > 358 && diff < 362)
                {
                    ang = diff - 360;
                }
                double ctr = GetControllerPosition() - ang;
                if (ctr < 0)
                    ctr = ctr + 360;
                ZeroPanIndex = ctr;
                ZeroPanIndexFound = true;
                return ctr;
            }  //}ZeroPanIndexMethodA
            // Method B stores the captured count directly as an angle.
            ZeroPanIndexFound = true;
            ZeroPanIndex = cpzmarkAng;
            return cpzmarkAng;
        }
    }
}
