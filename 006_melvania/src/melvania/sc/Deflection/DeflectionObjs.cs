/*
 * Runs the startup power sequence for two module variants. PowerActivatorBase reads the power,
 * mirror and pan blocks from the manager's registry when it is built. It also provides shared
 * steps for switching off the laser and reloading microcode. PowerActivatorBY73 and
 * PowerActivatorBY74 each order those steps differently in PowerDownOnStart.
 */
using System;
using melvania.sc.ScanLib;
using melvania.sc.HWCore;
using melvania.sc.MelraVex;
using melvania.lib.Gen;
using melvania.lib.HWEnv;

namespace melvania.sc.Deflection
{
    public abstract class PowerActivatorBase
      : AggregateFunctionalBlock,IPowerActivator
    {
        protected FBPower pwrFB;
        protected FBTmlMirrorBase mirror;
        protected FBTmlPanBase azimuth;

        /// <summary>
        /// The blocks are looked up only once, here, so they must already be registered. A block
        /// that is missing or of another type leaves its field null.
        /// </summary>
        public PowerActivatorBase()
        {
            pwrFB = manager.Fblocks[FBRole.Power] as FBPower;
            mirror = manager.Fblocks[FBRole.MirrorAxis] as FBTmlMirrorBase;
            azimuth = manager.Fblocks[FBRole.PanAxis] as FBTmlPanBase;
            InitOrder = 40;
        }
        public override string name()
        {
            return "PowerActivator";
        }
        public override string Id
        {
            // Throws NullReferenceException if no FBPower block was found at construction.
            get { return string.Format("PowerActivator.{0}", pwrFB.Id); }
        }
        public override bool CheckHardwarePresence()
        {
            return true;
        }
        public bool CheckBYLoaded()
        {
           return  manager.GetCommunicationModule().CheckMicrocodeLoaded();
        }

        protected void DeactivateLaser()
        {
            FBLaser tl = manager.Fblocks[FBRole.Laser] as FBLaser;
            if (tl != null)
            {
                tl.Station.Deactivate(0, 0);
                Env.WriteLine("Laser now off");
            }
        }
        /// <summary>
        /// Throws when the communication module's digital module is not a BY7XModuleBase. In
        /// emulation mode the check still runs, but no reload happens.
        /// </summary>
        protected void ReloadBYMicrocode()
        {
            FBCommunicationModule fbm = manager.GetCommunicationModule();
            BY7XModuleBase bas = fbm.m_digital as BY7XModuleBase;
            if (bas == null)
            {
                throw new ApplicationException("***** ERROR null CommunicationModuleHelper Module");
            }
            if (!HWDebugging.EmulationMode)
            {
                bas.ReloadMicrocodeLoop();
            }
        }
        public abstract void PowerDownOnStart();
        public abstract bool IsTMLActive();
    }
    public class PowerActivatorBY73 : PowerActivatorBase
    {
        public PowerActivatorBY73()
        { }
        public override bool IsTMLActive()
        {
            return true;
        }

        public override void PowerDownOnStart()
        {
            FBCommunicationModule fbm = manager.GetCommunicationModule();
            BY7XModuleBase bas = fbm.m_digital as BY7XModuleBase;

            Env.WriteLine("Testing XilinxLoaded");
            // When the scanner is not ready the method returns at once, so the laser is not
            // switched off on this path.
            if (!ScannerLibBase.ScannerReady)
            {
                Env.WriteLine("Scanner is off");
                return;
            }
            // A missing module, or one that reports not loaded, triggers a reload; otherwise the
            // mirror is powered down and synced.
            if (bas == null || !bas.XilinxLoaded())
            {
                Env.WriteLine("XilinxLoaded not loaded");
                ReloadBYMicrocode();
            }
            else
            {
                IMotorAxis m = manager.Fblocks[FBRole.MirrorAxis] as IMotorAxis;
                if (m != null)
                {
                    m.PowerDown();
                    Env.WriteLine("Mirror now off");
                    m.Sync();
                }
            }
            Env.WriteLine("SkipSpeedUp: XilinxLoaded loaded");
            DeactivateLaser();
        }
    }

    public class PowerActivatorBY74 : PowerActivatorBase
    {
        public PowerActivatorBY74()
        { }

        public override bool IsTMLActive()
        {
            return pwrFB.IsActive();
        }

        public override void PowerDownOnStart()
        {
            ReloadBYMicrocode();
            DeactivateLaser();
            // This is only a warning: the shutdown and reactivation below run either way.
            if (IsTMLActive())
            {
                Env.WriteLine("PowerActivator -*WARNING*- Motor Controllers were active before startup");
            }
            // PreTmlActivate runs on each axis between switching the Tml supply off and switching
            // it back on.
            pwrFB.DeActivateTml();
            if (mirror != null)
            {
                mirror.PreTmlActivate();
            }
            if (azimuth != null)
            {
                azimuth.PreTmlActivate();
            }
            pwrFB.ActivateTml();
        }
    }
}
