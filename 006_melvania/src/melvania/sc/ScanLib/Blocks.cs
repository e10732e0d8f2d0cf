/*
 * Defines functional blocks tied to one CBUS station: a common base that asks the station whether
 * hardware is present, shutter blocks that open and close through station commands, and a loopback
 * block. The shutter blocks record the state they last commanded rather than reading it back, and
 * their wait variants poll the station's status after each command. The laser shutter variants
 * change how open and close are sent, and how long and how often completion is polled. ScannerInfo
 * only carries a module manager reference.
 */
using System;
using melvania.lib.Interfaces;
using melvania.sc.HWCore;
using System.Threading;
using melvania.lib;
using melvania.lib.Gen;
using melvania.lib.HWEnv;

namespace melvania.sc.ScanLib
{
    /// <summary>
    /// Base for blocks bound to a single CBUSStation. The block is registered under the station's
    /// parent, while Station stays available to subclasses for commands.
    /// </summary>
    public abstract class CBUSFunctionalBlock:ModuleFunctionalBlock
    {
        public CBUSStation Station;

        public CBUSFunctionalBlock(CBUSStation st)
            : base(st.parent)
        {
            Station = st;
        }

        /// <summary>
        /// In emulation mode presence is always reported and FBHardwarePresent is left untouched.
        /// Otherwise the station's answer is cached in FBHardwarePresent and returned.
        /// </summary>
        public override bool CheckHardwarePresence()
        {
            if (HWDebugging.EmulationMode)
                return true;
            FBHardwarePresent = Station.CheckHardwarePresence();
            return FBHardwarePresent;
        }
    }

    public abstract class FB_Shutter : CBUSFunctionalBlock, IShutter
    {
        /// <summary>
        /// Default polling interval in milliseconds, reached through Delay, which subclasses may
        /// override.
        /// </summary>
        protected const int m_Delay = 500;

        public abstract string ShutterType();
        public virtual int Delay { get { return m_Delay; } }
        /// <summary>
        /// Last state set by a successful Open or Close. It starts unknown, so IsOpen and IsClosed
        /// are both false until the first command succeeds.
        /// </summary>
        protected ShutterState State = ShutterState.XBUnknown;

        public FB_Shutter(CBUSStation st) : base(st) { }

        public override string Id { get { return Station.Name + "_Shutter"; } }

        /// <summary>
        /// Opening is a Deactivate(0, 0) on the station. A failed command is reported and returns
        /// false with State unchanged. CheckEnabled runs outside the try, so anything it throws
        /// reaches the caller.
        /// </summary>
        public virtual  bool Open()
        {
            CheckEnabled();
            Env.WriteLine("Opening " + ShutterType() + " shutter");
            try
            {
                Station.Deactivate(0, 0);
                State = ShutterState.XBOpen;
                return true;
            }
            catch (Exception e)
            {
                ModuleManager.ErrHandler.NotifyError("Failed to Open Shutter", e, ErrorLevel.Error, ErrorLocation.Hardware, Station.StationAddress);
                return false;
            }
        }

        /// <summary>
        /// Mirror of Open: closing is an Activate(0, 0), and State changes only after the call
        /// returns.
        /// </summary>
        public virtual bool Close()
        {
            CheckEnabled();
            Env.WriteLine("Closing " + ShutterType() + " shutter");
            try
            {
                Station.Activate(0, 0);
                State = ShutterState.XBClose;
                return true;
            }
            catch (Exception e)
            {
                ModuleManager.ErrHandler.NotifyError("Can't close " + ShutterType() + " shutter", e, ErrorLevel.Error, ErrorLocation.Hardware, Station.StationAddress);
                return false;
            }
        }
        /// <summary>
        /// Queries station status with QSTAT and takes bit 4 (mask 0x10) as the completion flag; a
        /// status of 0x13 counts as done, 0x03 does not.
        /// </summary>
        protected virtual bool ActionDone()
        {
            int qstat = Station.SendCmd(Station.Name, CBUS_CMD.QSTAT, 0, 0);
            return ((qstat & 0x10) != 0);
        }

        /// <summary>
        /// Sleeps Delay milliseconds before each ActionDone check with no timeout, so it blocks
        /// until the station reports completion. The first check comes only after one full Delay.
        /// </summary>
        public bool OpenWait()
        {
            if (!Open()) return false;
            do { Thread.Sleep(Delay); }
            while (!ActionDone());
            return true;
        }

        public bool CloseWait()
        {
            if (!Close()) return false;
            do { Thread.Sleep(Delay); }
            while (!ActionDone());
            return true;
        }

        /// <summary>
        /// Starts opening without waiting and returns a TimeStamp built from Delay*10000 (500 ms
        /// gives 5,000,000). Null means the open command failed.
        /// </summary>
        public TimeStamp tsOpen()
        {
            if (Open()) return new TimeStamp((long)Delay * 10000);
            return null;
        }

        public TimeStamp tsClose()
        {
            if (Close()) return new TimeStamp((long)Delay * 10000);
            return null;
        }
        public bool IsOpen { get { return State == ShutterState.XBOpen; } }
        public bool IsClosed { get { return State == ShutterState.XBClose; } }

    }

    public class FB_APD_Shutter : FB_Shutter
    {
        public FB_APD_Shutter(CBUSStation st)
            : base(st)
        {
        }
        public override string ShutterType() { return "Receiver"; }

        public override string name()
        {
            return "ReceiverShutter";
        }
    }

    public class FB_LaserShutter : FB_Shutter
    {
        /// <summary>
        /// Shares the base open/close and polling, and sets InitOrder to 10.
        /// </summary>
        public FB_LaserShutter(CBUSStation st)
            : base(st)
        {
            InitOrder = 10;
        }

        public override string ShutterType() { return "Laser"; }

        /// <summary>
        /// Hardware initialization leaves the laser shutter closed, blocking until the station
        /// reports completion.
        /// </summary>
        public override void InitializeHardware()
        {
            CloseWait();
        }
 
        public override string name()
        {
            return "LaserShutter";
        }

    }

    /// <summary>
    /// Opens and closes with ENB and DSB commands sent with an empty station name, and polls every
    /// 50 ms. Because ActionDone is always true, OpenWait and CloseWait return after one 50 ms
    /// sleep.
    /// </summary>
    public class FB_LaserShutterSol : FB_LaserShutter
    {
        public FB_LaserShutterSol(CBUSStation st) : base(st)
        {
        }

        public override int Delay
        {
            get 
            { return 50; }
        }

        protected override bool ActionDone()
        {
            return true;
        }

        /// <summary>
        /// Same flow and error reporting as the base Open, but the command is ENB instead of
        /// Deactivate.
        /// </summary>
        public override bool Open()
        {
            CheckEnabled();
            Env.WriteLine("Opening " + ShutterType() + " shutter");
            try
            {
                // for some strange reason interproc to 0 fails
                // don't know why -- it should work !!
                Station.SendCmd("",CBUS_CMD.ENB,0,0);
                State = ShutterState.XBOpen;
                return true;
            }
            catch (Exception e)
            {
                ModuleManager.ErrHandler.NotifyError("Failed to Open Shutter", e, ErrorLevel.Error, ErrorLocation.Hardware, Station.StationAddress);
                return false;
            }
        }

        /// <summary>
        /// Same flow as the base Close, with a DSB command in place of Activate.
        /// </summary>
        public override bool Close()
        {
            CheckEnabled();
            Env.WriteLine("Closing " + ShutterType() + " shutter");
            try
            {
                Station.SendCmd("", CBUS_CMD.DSB, 0, 0);
                State = ShutterState.XBClose;
                return true;
            }
            catch (Exception e)
            {
                ModuleManager.ErrHandler.NotifyError("Can't close " + ShutterType() + " shutter", e, ErrorLevel.Error, ErrorLocation.Hardware, Station.StationAddress);
                return false;
            }
        }
    }

    /// <summary>
    /// Carries the module manager handed to it and nothing else.
    /// </summary>
    public class ScannerInfo
    {
        public ModuleManager modules;

        public ScannerInfo(ModuleManager _modules)
        {
            modules = _modules ;
        }
    }

    /// <summary>
    /// Adds no behaviour beyond the base presence check. Its Id is the fixed string "Loopback",
    /// whatever the station is.
    /// </summary>
    public class FBLoopback : CBUSFunctionalBlock
    {
        public FBLoopback(CBUSStation stn) : base(stn) { }

        public override string name()
        {
            return "FBLoopback";
        }

        public override string Id
        {
            get { return "Loopback"; }
        }
    }

}
