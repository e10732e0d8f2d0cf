/*
 * Finds the ADC data-clock phase that gives zero pattern-checker errors. It sweeps the DCM phase
 * shifter through four direction/inversion option pairs. For each pair it resets the shifter and
 * pulses it up to 256 times, reading the summed error count every 10th step and at the step where
 * stepping stops. The measurements go to PMRESULTS, which analyses them and picks a setting. That
 * setting is loaded through SetPhaseShift and checked once more. IncPhase's expected-count check
 * relies on two shared fields: m_phaseCnt, which ResetPhase zeroes, and m_phaseDir, which
 * SetPhaseOptions sets.
 */
using System;
using melvania.lib.HWEnv;

namespace melvania.sc.HWCore
{
    ///<summary>
    ///
    /// Determination of optimal clock phase for ADC data strobe.
    /// Ideal clock phase should produces zero undetected data errors
    /// Good value is in the middle of stable phases section.
    ///
    /// </summary>
    public class ADCPHASE
    {

        #region Phase measurements and clock adjustments

        // number of u402 phase increments per measurement

        private const int phaseStep = 10;
        private const int phaseMax = 256;

        // wait for operation complete - max
        private const int maxWait = 1000;

        #region Phase measurements and adjustment support

        protected BA87_CX_Module m_LVDSModule ;

        ///<summary>
        ///Default constructor
        ///</summary>
        public ADCPHASE(BA87_CX_Module _LVDSModule)
        {
            m_LVDSModule = _LVDSModule ;
        }

        #region ***  Public and static methods

        /// <summary>
        /// performs primary measurements and interprets results for best value
        /// </summary>
        public DCM_PSHIFT FindTheBest()
        {
            // Static counter shared by all instances; it only labels the failure message with how
            // many searches have run.
            ++phaseAttempt;
            PMRESULTS pm = new PMRESULTS();
            DCM_PSHIFT best = null;

            HWEnv.WriteLine("BA87 -- ADC data clock phase measurements: begin" ) ;

            int err = 0;
            try
            {

                // search for the optimal phase

                for (int vx = 0; vx < 2; ++vx)
                    for (int ix = 0; ix < 2; ++ix)
                    {
                        // The options are written first so that the reset which follows starts
                        // this sweep's count from zero in the new direction.
                        SetPhaseOptions(ix, vx);
                        ResetPhase();
                        bool overflowed = false;
                        for (int ph = 0; ph < phaseMax && !overflowed; ++ph)
                        {
                            // IncPhase returns false on a timeout as well as on overflow, so
                            // either one ends this sweep after one last measurement.
                            overflowed = !IncPhase();
                            // The measurement follows this pass's increment. With phaseStep 10,
                            // samples land at ph = 0, 10, …, 250, which is 26 per option pair. An
                            // early stop at, say, ph = 137 adds a sample there.
                            if (overflowed || (ph % phaseStep) == 0)
                            {
                                int e = MeasureErrors();

                                pm.StoreMeasurement(e, overflowed, new DCM_PSHIFT(ph, ix, vx));
                            }
                        }

                    }

                // analyze the measurements, normalize DCM direction

                pm.ProcessMeasurements();

                // print measurement report

                pm.PrintMeasurements();

                // find the best phase shift and load it up into the phase shifter

                best = pm.FindTheBest();
                // Any false return here is ignored. The error count read next decides success
                // instead.
                SetPhaseShift(best);
                err = MeasureErrors();

            }
            catch (Exception xe)
            {
                HWEnv.WriteLine("BA87 -- choosing ADC clock phase failure attempt = {0}, err = {1}", phaseAttempt, xe);
                HWEnv.WriteErrorLine("BA87 -- choosing ADC clock phase failure attempt = {0}, err = {1}", phaseAttempt, xe);
                return null;
            }

            HWEnv.WriteLine("BA87 -- choosing ADC clock phase = {0}, errcnt = {1}", best.txt(), err);

            // Even one residual error rejects the chosen setting: the caller gets null, not a
            // partly working phase.
            if ( err > 0 )
            {
                HWEnv.WriteLine("BA87 -*ERROR*- failed to find error-free clock phase shift");
                HWEnv.WriteErrorLine("BA87 -*ERROR*- failed to find error-free clock phase shift");
                return null ;
            }

            HWEnv.WriteLine( "BA87 -- ADC data clock phase measurements: end" ) ;
            return best;
        }

        /// <summary>
        /// configured the DCM phase shifter and dir/inv options
        /// clears the error flags
        /// </summary>
        public bool SetPhaseShift(DCM_PSHIFT phase)
        {
            bool v = true;
            v = v && ResetPhase();
            v = v && SetPhaseOptions(phase.shiftD, phase.shiftI);
            // Re-applies the chosen setting by pulsing the shifter shiftV times after the reset.
            // The loop stops at the first failed pulse, and that failure becomes the return value.
            for (int ix = 0; v && ix < phase.shiftV; v = v && IncPhase(), ++ix) ;
            return v;
        }

        #endregion

        #region DCM phase shifter primitives

        protected bool ResetPhase()
        {
            // Holds reset, then polls LOCK up to maxWait times. The loop has no delay, so the
            // timeout is a count of register reads, not a time.
            m_LVDSModule.CommonRegisters.dcm_adc.RST.ForcedValue = 1;
            // the waiting loop here is a necessary step
            int wt = maxWait;
            bool ack = false;
            while (wt-- > 0 && !ack)
                ack = !(this.m_LVDSModule.CommonRegisters.dcm_adc.LOCK.HValue == 0);
            // Zeroed whether or not the lock was seen, so later increments are counted from this
            // point.
            m_phaseCnt = 0;
            m_LVDSModule.CommonRegisters.dcm_adc.RST.SValue = 0;
            if (!ack)
                HWEnv.WriteLine("BA87.ADCPHASE --*ERROR*-- phase shift reset operation timed out");
            return ack;
        }

        protected bool SetPhaseOptions(int dir, int inv)
        {
            try
            {
                m_LVDSModule.CommonRegisters.dcm_adc.INV.SValue = (uint)inv;
                m_LVDSModule.CommonRegisters.dcm_adc.DIR.SValue = (uint)dir;
                // The RST field is cleared here as well, so the Sync below writes the options with
                // reset released.
                m_LVDSModule.CommonRegisters.dcm_adc.RST.SValue = 0;
                m_LVDSModule.CommonRegisters.dcm_adc.Sync();
                m_phaseDir = dir;
                return true;
            }
            catch (Exception ex)
            {
                melvania.lib.HWEnv.HWEnv.WriteLine("Exception in SetPhaseOptions: {0}", ex.Message);
                throw ex;
            }
        }

        protected bool IncPhase()
        {

            m_LVDSModule.CommonRegisters.dcm_adc.PULSE.ForcedValue = 1;

            // the waiting loop here is a necessary step
            int wt = maxWait;
            bool ack = false;
            while (wt-- > 0 && !ack)
            {
                // u402 phase control bits
                uint done = m_LVDSModule.CommonRegisters.dcm_adc.DONE.HValue;
                uint ovf = m_LVDSModule.CommonRegisters.dcm_adc.OVF.PValue;

                // Either flag counts as completion. An overflowed step still ends the wait, and
                // the OVF check on the return stops further stepping.
                ack = (done != 0) || (ovf != 0);
            }

            if (!ack)
                HWEnv.WriteLine("BA87.ADCPHASE --*ERROR*-- phase shift increment timed out");
            else
            {
                // Mirrors the hardware counter. Direction 0 counts down, so one step from zero
                // gives -1.
                if (m_phaseDir == 0)
                    --m_phaseCnt;
                else
                    ++m_phaseCnt;


                uint ph = m_LVDSModule.CommonRegisters.dcm_adc.PHCNT.PValue & 0x1ff;
                // Masking to 9 bits matches the PHCNT width. For example, m_phaseCnt = -1 gives
                // 0x1ff = 511. A mismatch is only logged and does not fail the step.
                uint dph = (uint)((m_phaseCnt) & 0x1ff);

                if (ph != dph)
                    HWEnv.WriteLine("BA87.ADCPHASE --*ERROR*-- phase shift value mismatch: expected = {0}, detected = {1}", dph, ph);
            }

            // True only when the step was acknowledged and OVF is still clear. FindTheBest uses
            // this result to end a sweep.
            bool moreIncCan = ack && m_LVDSModule.CommonRegisters.dcm_adc.OVF.PValue == 0;
            m_LVDSModule.CommonRegisters.dcm_adc.PULSE.SValue = 0;
            return moreIncCan;
        }

        #endregion

        #region QEP framing and error checking and data collection

        protected int MeasureErrors()
        {
            int totalerrcnt = 0;

            // Clears all four pattern checkers together, then waits until none reports busy before
            // reading any count.
            for (int pp = 0; pp < 4; ++pp)
                m_LVDSModule.CommonRegisters.ptrnchk[pp].CLR.ForcedValue = 1;

            int wt = maxWait;
            bool ack = false;
            while (wt-- > 0 && !ack)
            {
                ack = true;
                for (int pp = 0; pp < 4; ++pp)
                    ack = ack && (m_LVDSModule.CommonRegisters.ptrnchk[pp].BSY.HValue == 0);
            }

            // Sums the four counts. For example, counts 0, 2, 0 and 1 give 3.
            if (ack)
                for (int pp = 0; pp < 4; ++pp)
                    totalerrcnt += (int)m_LVDSModule.CommonRegisters.ptrnchk[pp].CNT.PValue;
            else
                totalerrcnt = 65535;

            return totalerrcnt;
        }

        #endregion

        #endregion

        #region Private data members and types

        /// <summary>
        /// A static field, so it keeps counting across every ADCPHASE instance.
        /// </summary>
        static int phaseAttempt = 0;
        // keeps track of the current number of phase increments
        // positive and negative
        int m_phaseCnt = 0;
        // flag to increment/decrement the phase shift value in emulation mode
        int m_phaseDir = 0;

        #endregion

        #endregion
    }

}
