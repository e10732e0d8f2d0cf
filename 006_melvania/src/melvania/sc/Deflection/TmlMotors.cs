/*
 * Builds the TML-driven mirror and pan motor functional blocks for a deflection module, and
 * supplies the UART transport they use over the MCBsp communication module. InitModuleParameters
 * runs as a chain: the base class checks the parameters and prepares the encoder settings, then
 * calls the subclass's CreateFunctionalBlock to build the encoder and block into this.fb, then
 * copies the motor settings and attaches a transport. Each subclass override calls the base first,
 * then casts this.fb and adds its mirror- or pan-specific settings. A separate builder adds one
 * power activator per manager, chosen by the type of communication module. The transport polls
 * hardware registers in 10 ms steps, and a shared cancel event can interrupt any wait.
 */
using System;
using System.Management;

using melvania.sc.ScanLib;
using melvania.sc.HWCore;
using melvania.sc.InitModules;
using melvania.lib.Interfaces;
using melvania.lib.RelPRV;

using System.Xml.Serialization;
using System.Collections;

using melvania.lib;
using melvania.lib.Gen;

namespace melvania.sc.Deflection
{
    /// <summary>
    /// TmlPar and EncPar are set in InitModuleParameters before CreateFunctionalBlock runs, so
    /// subclass implementations can read both.
    /// </summary>
    public abstract class TmlBuilderBase : DeflectionModuleBuilder
    {
        protected ITmlParameters TmlPar;
        protected CommonEncoderParameters EncPar;
        protected abstract void CreateFunctionalBlock();
        protected TmlBuilderBase(IModuleDescription moddescr) : base(moddescr) { }
        /// <summary>
        /// Casts this.fb to FBTmlMotor, so CreateFunctionalBlock must already have stored such a
        /// block and set Tml.TmlPort. The transport is built on that port, and its constructor
        /// throws for any port other than 0 or 1.
        /// </summary>
        protected virtual void FillMotorTmlParameters(IMCBspModule mc)
        {
            FBTmlMotor tm = (FBTmlMotor)this.fb;
            tm.MaxSpeed = this.TmlPar.MaxSpeed;
            tm.MinSpeed = this.TmlPar.MinSpeed;
            tm.AllowFullCircle = true;
            tm.ParkingPos = this.TmlPar.ParkingPosition;
            tm.ParkingPosSpec = this.TmlPar.ParkingPositionSpecified;
            tm.Tml.ts = new MCBspTmlTransport(mc, tm.Tml.TmlPort);
            tm.Tml.ts.DebugMode = this.TmlPar.DebugMode;
            tm.Tml.TmlAxis = this.TmlPar.TmlAxis;

            tm.Acceleration = this.TmlPar.Acceleration;
            tm.ResetTime = this.TmlPar.ResetTime;
            tm.UseMotionStatus = this.TmlPar.UseMotionStatus;
	
            // VelocityFactor is copied only for pan parameters; mirror blocks keep whatever value
            // they already had.
            if (this.TmlPar is ITmlPanParameters)
            {
                tm.Tml.VelocityFactor = ((ITmlPanParameters)this.TmlPar).VelocityFactor;
            }
        }
        /// <summary>
        /// The order matters: the type check, then the communication module, then EncPar, then
        /// CreateFunctionalBlock, and only then FillMotorTmlParameters, which depends on the block
        /// and port that the create step sets.
        /// </summary>
        public override void InitModuleParameters(IDeflectionParameters prm)
        {
            if (!(prm is ITmlParameters))
                throw new ApplicationException("Wrong parameters in TmlBuilderbase");
            this.TmlPar = prm as ITmlParameters;

            IMCBspModule mc = this.manager.GetCommunicationModule().m_digital;

            // The encoder settings start from the TML parameters; CreateFunctionalBlock then
            // overrides name, channel and other fields, and the pan subclass may replace the
            // object entirely.
            EncPar = new CommonEncoderParametersSetter(TmlPar);
            EncPar.CommunicationModule = mc;

            CreateFunctionalBlock();

            FillMotorTmlParameters(mc);

        }
    }

    public abstract class TmlMirror : TmlBuilderBase
    {
        public TmlMirror(IModuleDescription moddescr) : base(moddescr) { }
        protected override string ParametersPath
        {
            get
            {
                return @"TmlMotor_0_Parameters";
            }
        }
        public override void InitModuleParameters(IDeflectionParameters prm)
        {
            // The base runs first, so this.fb already holds the block that the subclass created.
            base.InitModuleParameters(prm);
            FBTmlMotor tm = (FBTmlMotor)this.fb;

            if (!(this.fb is FBTmlMirrorBase))
                throw new ApplicationException("Wrong Functional Block Inside TmlMirror.InitModuleParameters");

            // Requires the manager to be a DeflectionModuleManager; the mirror block receives its
            // AXR from it.
            DeflectionModuleManager dmm = this.manager as DeflectionModuleManager;
            ((FBTmlMirrorBase)this.fb).AXR = dmm.AXR;

            // The mirror-down callback is wired into laser safety only when the manager's laser
            // safety block is an FBLaserSafety; otherwise nothing is hooked.
            FBLaserSafety fbLaser = this.manager.GetLaserSafety() as FBLaserSafety;
            if (fbLaser != null)
                fbLaser.TurnMirrorDownCall = new TurnMirrorDown(((FBTmlMirrorBase)this.fb).MirrorDown);
        }
    }
    public abstract class TmlPan : TmlBuilderBase
    {
        protected TmlPan(IModuleDescription moddescr) : base(moddescr) { }

        protected override string ParametersPath
        {
            get
            {
                return @"TmlMotor_1_Parameters";
            }
        }

        /// <summary>
        /// The base check accepts any ITmlParameters, but this override also requires
        /// ITmlPanParameters and throws after the base has already built the block.
        /// </summary>
        public override void InitModuleParameters(IDeflectionParameters prm)
        {
            base.InitModuleParameters(prm);
            FBTmlPanBase fp = (FBTmlPanBase)this.fb;

            ITmlPanParameters tpp = prm as ITmlPanParameters;

            if (tpp == null)
                throw new ApplicationException("Wrong parameters in TmlPan");

            fp.TargetingSpeed = tpp.TargetingSpeed;
            fp.ReturnSpeed = tpp.ReturnSpeed;
            fp.GearBox = tpp.GearBox;
            fp.CompletePass = tpp.CompletePass;
            fp.TimeCorr = tpp.TimeCorr;
            // The default speed starts out equal to the targeting speed.
            fp.defSpeed = tpp.TargetingSpeed;
            fp.ReturnSpeed = tpp.ReturnSpeed;
            fp.RotationAccuracy = tpp.RotationAccuracy;
            
            // Each setup table comes from its own hashtable; a null result means that table has no
            // usable entries.
            fp.setup = GetTmlSetup(tpp.TmlSetup);
            fp.setuppos = GetTmlSetup(tpp.TmlSetupPos);
            fp.setupwork = GetTmlSetup(tpp.TmlSetupWork);
        }

        /// <summary>
        /// Keeps only keys that start with "TML_", resolves the rest of the key through
        /// TmlSetup.ParamByName, and skips names that resolve to NONE. For example, the key
        /// "TML_ABC" with value 5 looks up "ABC" and, if it is known, adds TmlSetup(p, 5). Values
        /// must be boxed ints, or the cast throws. Entries follow Hashtable enumeration order.
        /// </summary>
        private TmlSetup[] GetTmlSetup(Hashtable ht) {
            if (ht != null) {
                ArrayList al = new ArrayList();
                String pfx = "TML_";
                int len = pfx.Length;
                foreach (String s in ht.Keys)
                {
                    if (s.StartsWith(pfx))
                    {
                        TmlParam p = TmlSetup.ParamByName(s.Substring(len));
                        if (p != TmlParam.NONE)
                            al.Add(new TmlSetup(p, (int)ht[s]));
                    }
                }
                // An empty result becomes null rather than a zero-length array.
                if (al.Count > 0) {
                    return (TmlSetup[])al.ToArray(typeof(TmlSetup));
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Mirror axis builder; its encoder always uses channel 0.
    /// </summary>
    public class TmlMotor_0 : TmlMirror
    {
        private const int MirrorAxisChannel = 0;
        public TmlMotor_0(IModuleDescription moddescr) : base(moddescr) { }

        public override void InitModuleParameters(IDeflectionParameters prm)
        {
            base.InitModuleParameters(prm);
            FBTmlMirrorBase fm = (FBTmlMirrorBase)this.fb;

            ITmlMirrorParameters mm = prm as ITmlMirrorParameters;
            if (mm == null)
                throw new ApplicationException("Bad TmlMirrorParameters in TmlMotor_0");

            fm.bMirrorDown = mm.bMirrorDown;
        }
        /// <summary>
        /// With Hall emulation, a Hall-emulating encoder is created and given its offset and SSEL
        /// code. The presence check runs after the code is assigned, so a missing code throws
        /// before any block is stored. Without Hall emulation, a plain encoder feeds the SIGNUM
        /// block.
        /// </summary>
        protected override void CreateFunctionalBlock()
        {
            FBTmlMotor fm = null;
            EncPar.Name = "Mirror";
            EncPar.Channel = MirrorAxisChannel;

            if (TmlPar.HallEmulationPresent == true)
            {
                XilBYEncoderAxisHE cea = new XilBYEncoderAxisHE(EncPar);

                cea.MagneticOffset = (ushort)TmlPar.HallEmulationOffset;
                cea.SSEL_Code = (ushort)TmlPar.HallEmulationCode;

                // Encoders with Hall emulation require SSEL code, since they are not connected through flat cable
                if (TmlPar.HallEmulationCodePresent == false)
                    throw new ApplicationException("Hall Emulation Code not provided in zendenix for Mirror Encoder");

                fm = new FBTmlMirrorHE(gx, cea);
            }
            else
            {
                IEncoder mirrorMotor = new XilBYEncoderAxis(EncPar);
                fm = new FBTmlMirrorSIGNUM(gx, mirrorMotor);
            }
            // Storing the block and its port here is what lets FillMotorTmlParameters create the
            // transport afterwards.
            this.fb = fm;
            fm.Tml.TmlPort = TmlPar.TmlPort;
        }
    }

    /// <summary>
    /// Pan axis builder; the output encoder is on channel 1, and with Hall emulation an input
    /// encoder is added on channel 4.
    /// </summary>
    public class TmlMotor_1 : TmlPan
    {
        private const int PanInputAxisChannel = 4;
        private const int PanOutputAxisChannel = 1;

        public TmlMotor_1(IModuleDescription moddescr) : base(moddescr) { }

        protected override string ParametersPath
        {
            get
            {
                return @"TmlMotor_1_Parameters";
            }
        }

        protected override void CreateFunctionalBlock()
        {
            FBTmlPanBase fp = null;
            ITmlPanParameters panPar = (ITmlPanParameters)this.TmlPar;
            
            // Without Hall emulation, a single output-axis encoder with data packets enabled
            // drives FBTmlPanFull.
            if (TmlPar.HallEmulationPresent == false)
            {
                EncPar.Name = "Azimuth";
                EncPar.Channel = PanOutputAxisChannel;
                EncPar.EnableIndex = false;
                EncPar.DataPacketsP = true;
                XilBYEncoderAxis panMotor = new XilBYEncoderAxis(EncPar);
                fp = new FBTmlPanFull(gx, panMotor);
            }
            else
            {
                EncPar.Name = "AzimuthOutput";
                EncPar.Channel = PanOutputAxisChannel;
                // The communication module is saved here because the fresh CommonEncoderParameters
                // below does not carry it; it is restored before the Hall encoder is built.
                IMCBspModule mcBsp = EncPar.CommunicationModule;
                EncPar.EnableIndex = false;
                XilBYEncoderAxis panMotor = new XilBYEncoderAxis(EncPar);

                // Common Encoder Parameter need to be reset before 
                // configure Hall Emulation encoder
                EncPar = new CommonEncoderParameters();

                // The input encoder's circle comes only from InputAxisEncoderCount, so the count
                // must be specified.
                if (panPar.InputAxisEncoderCountSpecified == false)
                    throw new ApplicationException("No InputAxisEncoderCount specified for Hall Emulation in PAN");

                EncPar.EncCircle = (uint)panPar.InputAxisEncoderCount;

                EncPar.Channel = PanInputAxisChannel;
                EncPar.Name = "AzimuthInput";

                EncPar.SecondaryEncoderEnabled = false;
                EncPar.DataPacketsP = false;
                EncPar.EnableIndex = true;
                EncPar.GearBox = (uint)panPar.GearBox;
                EncPar.XilDivider = 0;
                EncPar.EncoderDivider = 1d;
                // GearBox times EncCircle is computed in uint arithmetic before the division. For
                // example, 50 × 2000 / 1 gives 100000.
                EncPar.TmlCircle = EncPar.GearBox * EncPar.EncCircle / EncPar.EncoderDivider;

                EncPar.CommunicationModule = mcBsp;
                XilBYEncoderAxisHE heEncoder = new XilBYEncoderAxisHE(EncPar);
                heEncoder.MagneticOffset = (ushort)TmlPar.HallEmulationOffset;
                heEncoder.SSEL_Code = (ushort)TmlPar.HallEmulationCode;

                // FBTmlPanHE gets the Hall input encoder plus the output encoder built earlier
                // from the TML parameters.
                fp = new FBTmlPanHE(gx, heEncoder, panMotor);
            }
            this.fb = fp;
            fp.Tml.TmlPort = TmlPar.TmlPort;
        }
    }

    public class FBTmlActivator_Builder : FunctionalBlockBuilder
    {
        public FBTmlActivator_Builder(ModuleManager mm, IFBlock descr) : base(mm, descr) { }
        /// <summary>
        /// The method is idempotent: if the manager already holds a TML activator, it returns
        /// without creating another.
        /// </summary>
        public override void InstantiateFB()
        {
            FunctionalBlock fb = manager.Fblocks[FBRole.FBTmlActivator];
            if (fb != null)
                return;
            FBCommunicationModule cm = manager.GetCommunicationModule();

            // The as-cast yields null when the module is not a BY7XModuleBase, and that null falls
            // through to the BY-73 activator.
            BY7XModuleBase mcBsp = cm.m_digital as BY7XModuleBase;

            PowerActivatorBase fa;

            if (mcBsp is BY74AModule)   // BY-74
                fa = new PowerActivatorBY74();
            else                        // BY-73 or others
                fa = new PowerActivatorBY73();

            // The block is registered first and then enabled.
            manager.Fblocks.AddFunctionalBlock(FBRole.FBTmlActivator, fa);
            fa.FBlockEnabled = true;
        }
    }

    /// <summary>
    /// Byte-level TML transport over one MCBsp UART channel, with polling loops that a shared event
    /// can cancel.
    /// </summary>
    public class MCBspTmlTransport : ITmlTransport
    {
        public uint rx;
        private int m_Channel;
        private string channel;
        private string id;
        public int debug;
        private MCBspRegistersBase m_MCBSP;
        private bool fDetailedLog;
        /// <summary>
        /// Both timeouts count 10 ms polls, so receive gives up after about 100 ms and transmit
        /// after about 400 ms.
        /// </summary>
        public int ReceiveTimeOut = 10;
        public int XmitTimeOut = 40;
        /// <summary>
        /// Set by Cancel and waited on by Sleep, so a cancel from another thread interrupts Write
        /// and Read loops.
        /// </summary>
        public System.Threading.AutoResetEvent eCancel = new System.Threading.AutoResetEvent(false);
        
        public MCBspTmlTransport(IMCBspModule mc, int _channel)
        {
            m_MCBSP = mc.Registers;
            m_Channel = _channel;
            // Port 0 maps to "A" and port 1 to "B"; the letter also forms the Id.
            if (_channel == 0)
                channel = "A";
            else if (_channel == 1)
                channel = "B";
            else
                throw new ApplicationException(String.Format("Invalid TML Channel Number {0}", _channel));

            id = "EMBDeflection." + channel;
        }
        public bool DetailedLog { get { return fDetailedLog; } set { fDetailedLog = value; } }
        /// <summary>
        /// Always returns true; the XIL version is not checked.
        /// </summary>
        public bool XilVersionCheck()
        {
            return true;
        }

        public void Cancel() { eCancel.Set(); }
        public void ResetCancel() { eCancel.Reset(); }
        /// <summary>
        /// Returns true when cancelled. The AutoResetEvent clears itself when a wait succeeds, so
        /// it is set again to keep the cancel in effect for later calls until ResetCancel.
        /// </summary>
        public bool Sleep(int ms)
        {
            bool res = eCancel.WaitOne(ms, false);
            if (res)
                eCancel.Set();
            return res;
        }

        /// <summary>
        /// Retries the transmit register up to XmitTimeOut times, throwing if cancelled or after
        /// the last attempt fails.
        /// </summary>
        public void Write(byte x)
        {
            for (int i = 0; i < this.XmitTimeOut; i++)
            {
                if (m_MCBSP.UARTXMT(m_Channel, x))
                    return;
                if (Sleep(10))
                    throw new Exception(" MCBsp UART Xmit cancel on channel " + channel);
            }
            throw new Exception(" MCBsp UART Xmit timeout on channel " + channel);
        }
        /// <summary>
        /// In emulation mode this returns true without updating rx, so Data repeats the previous
        /// byte. A negative register result means nothing was received, and false is returned after
        /// ReceiveTimeOut polls.
        /// </summary>
        public bool Read()
        {
            for (int i = 0; i < this.ReceiveTimeOut; i++)
            {
                if (m_MCBSP.EmulationMode)
                    return true;

                int res = m_MCBSP.UARTRCV(m_Channel);
                if (res >= 0)
                {
                    rx = (uint)res;
                    return true;
                }
                if (Sleep(10))
                    throw new Exception(" MCBsp UART Receive cancel on channel " + channel);
            }

            return false;
        }
        public byte Data
        {
            get
            {
                // Only the low byte of rx is returned.
                return (byte)rx;
            }
        }

        public bool Open()
        {
            return true;
        }

        public void Close()
        {
        }

        /// <summary>
        /// Resets the overflow flag, then reads until the receiver reports empty. It logs when
        /// draining took more than 1000 reads and throws after about 100000 reads without reaching
        /// empty.
        /// </summary>
        public void Clear()
        {
            m_MCBSP.UARTCSR[m_Channel].OVF.Reset();

            int i = 0;
            do
            {
                ++i;
                int res = m_MCBSP.UARTRCV(m_Channel);

                if (res < 0) // receive empty, leave
                {
                    if (i > 1000)
                        Env.WriteLine("ClearUART  successfull after {0}cycles", i);
                    return;
                }
            } while (i <= 100000);

            // should not reach here
            Env.WriteLine("Failed to flush receive buffer");
            throw new ApplicationException("Failed to flush receive buffer");
        }
        public string Id { get { return id; } }
        public int DebugMode { get { return debug; } set { debug = value; } }
    }
}
