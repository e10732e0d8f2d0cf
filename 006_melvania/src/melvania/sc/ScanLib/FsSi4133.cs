/*
 * Drives a Si4133-type synthesizer station: SetFSynthState turns a FSynthStateSi4133 into divider,
 * multiplier and output-divider values, lets Si4133Calc compute code words, activates the station
 * and writes each word over CBUS. It then runs DiagnosticReadBack on the first enabled oscillator
 * and only logs a result outside 0..2047. In station emulation mode no CBUS traffic happens and
 * the readback reports 1024. The remaining generic synthesizer members throw ApplicationException.
 */
using System;
using melvania.sc.HWCore;
using melvania.lib.Gen;

namespace melvania.sc.ScanLib
{
    public class FsSi4133 : FBFSynth
    {
        Si4133Calc m_Calc;
        protected FOscState[] m_Osc;
        public FsSi4133(CBUSStation st, FSynthRole _rl, lib.Interfaces.IOscillator[] _ios) 
            : base(st, _rl)
        {
            m_Calc = new Si4133Calc();
            m_Osc = new FOscState[2];
            m_DOsc = _ios;
        }
        public override FSynthType GetFSynthType()
        {
            return FSynthType.Si4133;
        }
        public override string Id
        {
            get { return "FsSi4133" + Station.StationName; }
        }

        /// <summary>
        /// Throws if the argument is not FSynthStateSi4133. A disabled oscillator gets multiplier 0
        /// while its divider is still copied.
        /// </summary>
        public override void SetFSynthState(object _obj)
        {
            if (!(_obj is FSynthStateSi4133))
                throw new System.ApplicationException(
                    "Bad argument type in FsSi4133.SetFSynthState");
            FSynthStateSi4133 fss = _obj as FSynthStateSi4133;
            m_Calc.m_R0 = fss.m_Osc[0].m_Divider;
            if (fss.m_Osc[0].m_Enabled)
                m_Calc.m_N0 = fss.m_Osc[0].m_Multiplier;
            else
                m_Calc.m_N0 = 0;
           int od = fss.m_Osc[0].m_OutputDivider;
            // The output divider is stored as its base-2 exponent, rounded: 4 gives 2, 8 gives 3,
            // 1 gives 0, and 6 rounds 2.58 up to 3.
            m_Calc.m_D0 = (int) Math.Round(Math.Log(od, 2));
            m_Calc.m_R1 = fss.m_Osc[1].m_Divider;
            if (fss.m_Osc[1].m_Enabled)
                m_Calc.m_N1 = fss.m_Osc[1].m_Multiplier;
            else
                m_Calc.m_N1 = 0;
            // Compute runs after every m_Calc field is filled; its m_C words are then written in
            // array order.
            m_Calc.Compute();
            Station.Activate(0, 0);
            SetFCbus(name(), m_Calc.m_C);

            // osci 2 means no enabled oscillator; oscillator 0 wins when both are enabled, and
            // with neither the method returns without a readback.
            int osci = 2;
            int readBack = 0;
            if (fss.m_Osc[0].m_Enabled)
                osci = 0;
            else if (fss.m_Osc[1].m_Enabled)
                osci = 1;
            if (osci == 2)
                return;
            readBack  = DiagnosticReadBack(osci);
            if (!manager.EmulationMode)
                if (readBack < 0 || readBack > 2047)
                {
                    melvania.lib.HWEnv.HWEnv.WriteLine("Si4133 DiagnosticReadBack returned {0} for oscillator {1}",
                        readBack, osci);
                }
        }

        /// <summary>
        /// Writes every code word in order; any failure is logged and rethrown as
        /// ApplicationException holding the original, and words already written stay written.
        /// </summary>
        private void SetFCbus(string name, int[] c)
        {
            // !! For Si4133, we need CBUSWrite22 (no return)
            if (Station.EmulationMode)
                return;
            int length = c.Length;
            try
            {
                for (int n = 0; n < length; n++)
                {
                    Station.m_helper.CBUSWrite22(name, (ushort)Station.StationAddress, c[n]);
                }
                melvania.lib.HWEnv.HWEnv.WriteLine("Frequency synthesizer code download for {0}",
                    Station.StationName);
            }
            catch (Exception e)
            {
                melvania.lib.HWEnv.HWEnv.WriteLine("Frequency synthesizer code download failed for {0}",
                    Station.StationName);
                throw new ApplicationException("Set frequency sequence failed", e);
            }
        }

        // Run diagnostic for oscillator i; returns -1 if failed; 
        // return 0 to 2047 depending on the oscillator speed
        public int DiagnosticReadBack(int i)
        {
            if (Station.EmulationMode)
                return 1024;
            // d holds one command word per oscillator, selected by i.
            int[] d = new int[] { 0x1DE, 0xDE };
            int count = 0;
            int res = -1;
            if (i < 0)
                return -1;
            // Write-then-read is retried until a non-negative result or eight attempts, so the
            // result stays negative after eight failed reads.
            while (res < 0 && count < 8)
            {
                Station.m_helper.CBUSWrite22(Station.Name, (ushort)Station.StationAddress, d[i]);
                res = Station.m_helper.CBUSRead18(Station.Name, (ushort)Station.StationAddress);
                count++;
            }
            if (res < 0)
            {
                melvania.lib.HWEnv.HWEnv.WriteLine("Frequency synthesizer readback failed");
            }
            // Whatever the outcome, the first computed code word is written again, so m_C must
            // already be filled by SetFSynthState.
            Station.m_helper.CBUSWrite22(Station.Name, (ushort)Station.StationAddress, m_Calc.m_C[0]);
            return res;
        }
        public override int[] Data(int N)
        {
            throw new System.ApplicationException(
                "Data() function not supported for Si4133");
        }
        public override int[] CBUSconv(int[] D)
        {
            throw new System.ApplicationException(
                "CBUSconv() function not supported for Si4133");
        }
        public override bool SetMulti(int multi)
        {
            throw new System.ApplicationException(
                "SetMulti() function not supported for Si4133");
        }
        public override int Divider
        {
            get
            {
                throw new System.ApplicationException(
                    "Divider accessor not supported for Si4133");
            }
            set
            {
                throw new System.ApplicationException(
                    "Divider accessor not supported for Si4133");
            }
        }
        public void SetFreqState(FreqStateLHH fs)
        {
            throw new System.ApplicationException(
                "SetFreqState() function not supported for Si4133");
        }
        public override void SetCbus(string name, int[] c)
        {
            throw new System.ApplicationException(
                "SetCbus() function not supported for Si4133");
        }
    }
}
