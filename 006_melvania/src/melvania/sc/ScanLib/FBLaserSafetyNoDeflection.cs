/*
 * Checks a laser-safety station over CBUS at each stage of a scan: application start, before and
 * after the shutter opens, after it closes, after the scan and on abort. Each stage reads emission
 * power with GetLaserEmission and the flag word with GetFlags, logs both, and returns false when
 * any checked bit differs from what that stage expects; a mismatch is logged, not thrown. The
 * expected bits shift with the stage: F_LENB must be clear while OnAppStart has the station
 * deactivated and set once it activates it, and F_DET is expected set only after the shutter opens
 * and after a scan. Laser, shutter, synthesizer and frequency driver are reached through manager.
 */
using System;
using melvania.sc.HWCore;
using melvania.lib.Gen;
using melvania.lib.Interfaces;
using Trace = melvania.lib.HWEnv.HWDebugging.Trace;

namespace melvania.sc.ScanLib
{

    public class FBLaserSafetyNoDeflection : CBUSFunctionalBlock
    {
        /// <summary>
        /// Holds the three emission readings taken by GetLaserEmission; ToString labels each with
        /// the index it was read from.
        /// </summary>
        public struct LaserEmissions
        {
            public double m_Power;
            public double m_MinPower;
            public double m_MaxPower;

            public override string ToString()
            {
                return string.Format("Power(8) = {0}, Min (18) = {1}, Max (17) = {2}",
                    m_Power, m_MinPower, m_MaxPower);
            }
        }

        public FBLaserSafetyNoDeflection(CBUSStation st)
            : base(st)
        {
            FBlockSInitialized = true;
            InitOrder = 20;
        }
        private int DiagMode
        {
            get { return this.Station.Diag; }
        }

        /// <summary>
        /// Optional hooks: SetPowerParamsCall runs in OnAppStart just before the station is
        /// activated, and TurnMirrorDownCall runs in OnAbortScan, where a true result lets the
        /// laser be switched back on. A null hook is skipped.
        /// </summary>
        public TurnMirrorDown TurnMirrorDownCall = null;
        public SetPowerParams SetPowerParamsCall = null;

        /// <summary>
        /// Decodes the flag word bit by bit: 0x01 F_LALARM, 0x02 F_LSFTY, 0x04 F_LENB, 0x08 F_DET,
        /// 0x10 F_MOTOR. For 0x16 it prints F_LALARM=False F_LSFTY=True F_LENB=True F_DET=False
        /// F_MOTOR=True; higher bits show only in the hex value.
        /// </summary>
        public static string FormatSafetyFlags(int _f)
        {
            return  string.Format(
                "LSFT Flags 0x{0:X}: F_LALARM={1} F_LSFTY={2} F_LENB={3} "+
                "F_DET={4} F_MOTOR={5}",
                _f, (_f & 0x01) != 0, (_f & 0x02) != 0, (_f & 0x04) != 0,
                (_f & 0x08) != 0, (_f & 0x10) != 0);
        }
       

        public override string name()
        {
            return "FBLaserSafety";
        }

        public override string Id
        {
            get { return "BX61"; }
        }

        /// <summary>
        /// Changes the regime to Safety+Override (not safe)
        /// </summary>
        public void SafetyOverride()
        {
            Station.Deactivate();
            Station.SendCmd("", CBUS_CMD.WPRM11, 0, 0); // Safety - Override flag 0 (not safe)
            Station.Activate();
        }
        /// <summary>
        /// Changes the regime to Safety+Enable (safe)
        /// </summary>
        public void SafetyEnable()
        {
            Station.Deactivate();
            Station.SendCmd("", CBUS_CMD.WPRM11, 1, 0); // Safety - Enable flag 1 (safe)
            Station.Activate();
        }
        /// <summary>
        /// Only cycles the station through Deactivate and Activate; no parameter is written.
        /// </summary>
        public void SafetyCheck()
        {
            Station.Deactivate();
            Station.Activate();
        }

        /// <summary>
        /// Returns the flag word that the stage checks below test bit by bit.
        /// </summary>
        public int GetFlags()
        {
            return Station.SendCmd("", CBUS_CMD.RSIGS, 2, 0);
        }
        /// <summary>
        /// Returns 0 here; LogSpeed prints whatever an override reports.
        /// </summary>
        public virtual int GetSpeed()
        {
            return 0;
        }
        
        
        /// <summary>
        /// The CBUS trace flag is switched to the LSFT setting for this exchange and restored
        /// before returning. Readings are taken 2 ms after the CMEAS command.
        /// </summary>
        public LaserEmissions GetLaserEmission()
        {
            bool bTrace = Trace.CBUSTrace;
            Trace.CBUSTrace = Trace.LSFTTrace;
            Station.SendCmd("", CBUS_CMD.CMEAS, 0, 0);
            System.Threading.Thread.Sleep(2);
            LaserEmissions le = new LaserEmissions();
            le.m_Power = Cygnal.GetVal("LSFTY", 8);
            le.m_MinPower = Cygnal.GetVal("LSFTY", 18);
            le.m_MaxPower = Cygnal.GetVal("LSFTY", 17);
            Trace.CBUSTrace = bTrace;

            return le;
        }

        public int GetSpeedLimit()
        {
            return Station.RPRM(3);
        }

        /// <summary>
        /// Period is (65536 - PRM2) * 12 / 24500000 seconds and F is (65536 - PRM3) * 256 / (180000
        /// * Period) Hz. Example: PRM2 = 41036 gives Period 0.012 s, and PRM3 = 63376 gives F =
        /// 2160 * 256 / 2160 = 256 Hz. Nothing is returned; the values are only logged.
        /// </summary>
        public void LogSpeed()
        {
            System.Threading.Thread.Sleep(2);
            int sl = GetSpeedLimit();
            int ts = Station.RPRM(2);
            int f = 24500000;
            int tick = 180000;
            double Period = (65536 - ts) * 12.0 / f;
            double F = 0;

            Env.WriteLine("BX62 SpeedLimit PRM3={0}; TimeSlice (prm2)= {1}; Speed {2}",
                sl, ts, GetSpeed());
            if (f != 0 && tick != 0)
                F = (65536 - sl) * 256.0 / (tick * Period);
            Env.WriteLine("BX62 SpeedLimit F={0:F2}Hz TimeSlice {1:F6}", F, Period);
        }


        public int ClearF_LALARM()
        {
            return Station.SendCmd("", CBUS_CMD.WSIGS, 2, 0); // Clear Alarm flag
        }

        /// <summary>
        /// Acts only when the manager's laser is an FBLaser_2G. A TRIG of zero or less is always
        /// logged as a hardware warning and shown as an error message only if bMsg; bAct turns the
        /// laser on, also only for that laser type.
        /// </summary>
        protected void TraceTrig(bool bMsg, bool bAct, string sOn)
        {
            ILaser l = manager.GetLaser();
            if (l is FBLaser_2G)
            {
                FBLaser_2G l2G = (l as FBLaser_2G);
                int trig = l2G.GetTrig();
                if (trig <= 0)
                {
                    if ( bMsg  )
                        Env.ErrMessage("BX62 Mismatch: TRIG != 1. The scan is corrupted");
                    melvania.lib.HWEnv.HWEnv.WriteErrorLine(" ---HW_WARNING--- {0} TRIG = {1}", sOn, trig);
                }
                if (bAct)
                    l.On();
            }
        }
        
        protected virtual void StopMotor()
        {
        }

        /// <summary>
        /// With Diag 0 no check is made and the result is true. Open needs power above 5 and closed
        /// needs power below 2, so a reading between them fails either way. A failed first reading
        /// makes the shutter move and wait at the wanted position, then one new reading decides and
        /// is logged. Callers here do not use the result.
        /// </summary>
        private bool ChkShutter(bool _open, LaserEmissions _le )
        {
            if (DiagMode == 0) return true;
            bool bRes = (_open) ? (_le.m_Power > 5) : (_le.m_Power < 2);
            if ( bRes ) return true;
            IShutter sh = manager.GetLaserShutter();
            if (_open)
                sh.OpenWait();
            else
                sh.CloseWait();
            _le = GetLaserEmission();
            bRes = (_open) ? (_le.m_Power > 5) : (_le.m_Power < 2);
            if (!bRes)
                Env.WriteLine("ChkShutter failed: open={0}, Power={1}", _open, _le.m_Power);
            else
                Env.WriteLine("ChkShutter succeeded: open={0}, Power={1}", _open, _le.m_Power);
            return bRes;
        }

        /// <summary>
        /// Puts the hardware into a known state: deactivates the station, turns the laser off,
        /// closes the shutter and stops the motor, then expects F_LALARM, F_LENB and F_DET clear
        /// and F_LSFTY set. After the power hook and Activate it turns the laser on and expects the
        /// same except F_LENB set. A firmware version below 28 is only logged and does not affect
        /// the result.
        /// </summary>
        public  bool OnAppStart()
        {
            bool bRes = true;
            bool bTrace = Trace.CBUSTrace;
            Trace.CBUSTrace = Trace.LSFTTrace;
            ILaser l = manager.GetLaser();
            
            Env.WriteLine("LSFY Microcode Version {0}", Station.CheckMicrocodeVersion());
            int FW_VER = Station.GetVER();
            if ( FW_VER < 28 )
                Env.WriteLine("Wrong BX FIRMWARE Version, Expected >= 28, Observing {0}", FW_VER);
            else
                Env.WriteLine("BX Firmware Version  {0}", FW_VER);
            LaserEmissions le = GetLaserEmission();
            Env.WriteLine("BS60 Emission OnAppStart {0}", le);

            Station.Deactivate();
            l.Off();
            LogSpeed();

            manager.GetLaserShutter().CloseWait();
            le = GetLaserEmission();
            ChkShutter(false, le);
            Env.WriteLine("Laser current on StartApp = {0}",
                Cygnal.GetVal("CPU0", 3));
            StopMotor();

            le = GetLaserEmission();
            Env.WriteLine("BS60  Emission OnAppStart after disable/close laser {0}",
                le);
            int flags = GetFlags();
            Trace.CBUSTrace = bTrace;
            Env.WriteLine("OnAppStart {0} ", FormatSafetyFlags(flags));
            if ((flags & 1) > 0)
            {
                Env.WriteLine("BX62 Mismatch: F_LALARM");
                bRes = false;
            }
            if ((flags & 2) == 0)
            {
                Env.WriteLine("BX62 Mismatch: F_LSFTY");
                bRes = false;
            }
            if ((flags & 4) > 0)
            {
                Env.WriteLine("BX62 Mismatch: F_LENB");
                bRes = false;
            }
            if ((flags & 8) > 0)
            {
                Env.WriteLine("BX62 Mismatch: F_DET");
                bRes = false;
            }
            // LSFT tracing covers the power hook and activation and is restored after the second
            // flag read.
            Trace.CBUSTrace = Trace.LSFTTrace;
            if ( SetPowerParamsCall != null )
                SetPowerParamsCall();
            Station.Activate();

            l.On();
            flags = GetFlags();
            Trace.CBUSTrace = bTrace;
            Env.WriteLine("OnAppStart after Activate BL93 {0} ", FormatSafetyFlags(flags));
            if ((flags & 1) > 0)
            {
                Env.WriteLine("BX62 Mismatch: F_LALARM");
                bRes = false;
            }
            if ((flags & 2) == 0)
            {
                Env.WriteLine("BX62 Mismatch: F_LSFTY");
                bRes = false;
            }
            if ((flags & 4) == 0)
            {
                Env.WriteLine("BX62 Mismatch: F_LENB");
                bRes = false;
            }
            if ((flags & 8) > 0)
            {
                Env.WriteLine("BX62 Mismatch: F_DET");
                bRes = false;
            }
            // Passing bAct true turns a 2G laser on again after the TRIG check.
            TraceTrig(false, true, "OnAppStart");
            return bRes;
        }

        /// <summary>
        /// Reads and checks flags before clearing the alarm, so an alarm present now still fails
        /// this stage; F_MOTOR must also be set. It then activates this station and the signal
        /// synthesizer's station and restores the driver frequency with normal tracing.
        /// </summary>
        public bool OnBeforeShutterOpen()
        {
            bool bRes = true;
            bool bTrace = Trace.CBUSTrace;
            Trace.CBUSTrace = Trace.LSFTTrace;
            LogSpeed();
            int flags = GetFlags();
            Trace.CBUSTrace = bTrace;
            LaserEmissions le = GetLaserEmission();
            Env.WriteLine("BS60 Emission OnBeforeShutterOpen {0}", le);

            Env.WriteLine("OnBeforeShutterOpen {0} ", FormatSafetyFlags(flags));
            if ((flags & 1) > 0)
            {
                Env.WriteLine("BX62 Mismatch: F_LALARM");
                bRes = false;
            }
            if ((flags & 2) == 0)
            {
                Env.WriteLine("BX62 Mismatch: F_LSFTY");
                bRes = false;
            }
            if ((flags & 4) == 0)
            {
                Env.WriteLine("BX62 Mismatch: F_LENB");
                bRes = false;
            }
            if ((flags & 8) > 0)
            {
                Env.WriteLine("BX62 Mismatch: F_DET");
                bRes = false;
            }
            if ((flags & 0x10) == 0)
            {
                Env.WriteLine("BX62 Mismatch: F_MOTOR");
                bRes = false;
            }
            Trace.CBUSTrace = Trace.LSFTTrace;
            ClearF_LALARM();
            Station.Activate();
            CBUSFunctionalBlock sfs = manager.GetSignalSynthesizer() as CBUSFunctionalBlock;
            sfs.Station.Activate();
            Trace.CBUSTrace = bTrace;
            manager.GetFrequencyDriver().RestoreFrequency();
            Trace.CBUSTrace = Trace.LSFTTrace;
            TraceTrig(false, false, "OnBeforeShutterOpen");
            Trace.CBUSTrace = bTrace;

            return bRes;
        }

        /// <summary>
        /// Unlike the earlier stages, F_DET must now be set along with F_LSFTY, F_LENB and F_MOTOR.
        /// The shutter is re-driven open if emission power is not above 5.
        /// </summary>
        public bool OnAfterShutterOpen()
        {
            bool bRes = true;
            int flags = GetFlags();
            LaserEmissions le = GetLaserEmission();
            Env.WriteLine("BS60  Emission OnAfterShutterOpen {0}", le);
            Env.WriteLine("OnAfterShutterOpen {0} ", FormatSafetyFlags(flags));
            ChkShutter(true, le);
  
            if ((flags & 1) > 0)
            {
                Env.WriteLine("BX62 Mismatch: F_LALARM {0:X}", flags);
                bRes = false;
            }
            if ((flags & 2) == 0)
            {
                Env.WriteLine("BX62 Mismatch: F_LSFTY {0:X}", flags);
                bRes = false;
            }
            if ((flags & 4) == 0)
            {
                Env.WriteLine("BX62 Mismatch: F_LENB {0:X}", flags);
                bRes = false;
            }
            if ((flags & 8) == 0)
            {
                Env.WriteLine("BX62 Mismatch: F_DET {0:X}", flags);
                bRes = false;
            }
            if ((flags & 0x10) == 0)
            {
                Env.WriteLine("BX62 Mismatch: F_MOTOR {0:X}", flags);
                bRes = false;
            }
            return bRes;
        }

        /// <summary>
        /// Expects F_DET clear again after the shutter closes; F_MOTOR is not checked here.
        /// </summary>
        public  bool OnAfterShutterClose()
        {
            bool bRes = true;
            LaserEmissions le = GetLaserEmission();
            Env.WriteLine("BS60  Emission OnAfterShutterClose {0}", le);
            ChkShutter(false, le);
            int flags = GetFlags();
            Env.WriteLine("OnAfterShutterClose {0} ", FormatSafetyFlags(flags));

            if ((flags & 1) > 0) // F_LALARM
            {
                Env.WriteLine("BX62 Mismatch: F_LALARM{0:X}", flags);
                bRes = false;
            }
            if ((flags & 2) == 0) // F_LSFTY
            {
                Env.WriteLine("BX62 Mismatch: F_LSFTY{0:X}", flags);
                bRes = false;
            }
            if ((flags & 4) == 0) // F_LENB
            {
                Env.WriteLine("BX62 Mismatch: F_LENB{0:X}", flags);
                bRes = false;
            }
            if ((flags & 8) > 0)
            {
                Env.WriteLine("BX62 Mismatch: F_DET{0:X}", flags);
                bRes = false;
            }
            return bRes;
        }

        /// <summary>
        /// Expects F_LSFTY, F_LENB, F_DET and F_MOTOR set and F_LALARM clear; an alarm also raises
        /// an error message saying the scan is corrupted, and TraceTrig reports a bad TRIG the same
        /// way.
        /// </summary>
        public bool OnAfterScan()
        {
            bool bRes = true;
            LaserEmissions le = GetLaserEmission();
            Env.WriteLine("BS60  Emission OnAfterScan {0}", le);
            int flags = GetFlags();
            Env.WriteLine("OnAfterScan {0} ", FormatSafetyFlags(flags));
            if ((flags & 1) > 0) // F_LALARM
            {
                Env.WriteLine("BX62 Mismatch: F_LALARM");
                Env.ErrMessage("BX62 Mismatch: F_LALARM. The scan is corrupted");
                bRes = false;
            }
            if ((flags & 2) == 0) // F_LSFTY
            {
                Env.WriteLine("BX62 Mismatch: F_LSFTY");
                bRes = false;
            }
            if ((flags & 4) == 0) // F_LENB
            {
                Env.WriteLine("BX62 Mismatch: F_LENB");
                bRes = false;
            }
            if ((flags & 8) == 0)
            {
                Env.WriteLine("BX62 Mismatch: F_DET");
                bRes = false;
            }
            if ((flags & 0x10) == 0)
            {
                Env.WriteLine("BX62 Mismatch: F_MOTOR");
                bRes = false;
            }
            TraceTrig(true, false, "OnAfterScan");
            return bRes;
        }

        /// <summary>
        /// Same checks as OnAfterShutterClose but without reading the shutter: F_DET must be clear
        /// and F_MOTOR is not tested.
        /// </summary>
        public  bool OnAfterScan2()
        {
            bool bRes = true;
            LaserEmissions le = GetLaserEmission();
            Env.WriteLine("BS60  Emission OnAfterScan2 {0}", le);
            int flags = GetFlags();
            Env.WriteLine("OnAfterScan2 {0} ", FormatSafetyFlags(flags));
            if ((flags & 1) > 0) // F_LALARM
            {
                Env.WriteLine("BX62 Mismatch: F_LALARM");
                bRes = false;
            }
            if ((flags & 2) == 0) // F_LSFTY
            {
                Env.WriteLine("BX62 Mismatch: F_LSFTY");
                bRes = false;
            }
            if ((flags & 4) == 0) // F_LENB
            {
                Env.WriteLine("BX62 Mismatch: F_LENB");
                bRes = false;
            }
            if ((flags & 8) > 0)
            {
                Env.WriteLine("BX62 Mismatch: F_DET");
                bRes = false;
            }
            return bRes;
        }

        /// <summary>
        /// Turns the laser off and closes the shutter without waiting. The laser comes back on only
        /// if the shutter close returned true and the mirror hook exists and returned true. The
        /// result is true whatever those calls report.
        /// </summary>
        public  bool OnAbortScan()
        {
            ILaser l = manager.GetLaser();
            l.Off();
            IShutter sh = manager.GetLaserShutter();
            bool bRes = sh.Close();
            bool bDown = false;
            if ( TurnMirrorDownCall != null )
                bDown = TurnMirrorDownCall();
            if (bRes)
            {
                if (bDown)
                    l.On();
            }
            return true;
        }
    }
}
