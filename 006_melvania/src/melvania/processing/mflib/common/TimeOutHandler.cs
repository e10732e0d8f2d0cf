/*
 * Runs a one-shot timer from Start until Stop. A second Start before Stop only logs and returns,
 * and the logged text is the message from the earlier Start. When the timer fires, the handler
 * just stops it; the running flag stays set until Stop clears it.
 */
using melvania.lib.Gen;
using System;
using System.Timers;

namespace melvania.processing.mflib.common
{
    public class TimeoutHandler
    {
        /// <summary>
        /// Created on the first Start and reused by later ones, so the Elapsed handler is attached
        /// only once.
        /// </summary>
        Timer m_timer;
        string m_msg;
        bool m_qrun;

        public TimeoutHandler()
        {
        }
        public void Start(int time, string msg)
        {
            if (m_qrun)
            {
                LogWin.Default.LogEx.WriteLine("Recursive start of Timeout: " + m_msg);
                return;
            }
            if (m_timer == null)
            {
                m_timer = new Timer();
                m_timer.Elapsed += new ElapsedEventHandler(TimerEventProcessor);
            }
            m_msg = msg;
            m_timer.Interval = time;
            m_timer.Start();
            m_qrun = true;
        }
        /// <summary>
        /// Stopping the timer here makes each Start fire at most once, even though the timer
        /// repeats by default.
        /// </summary>
        void TimerEventProcessor(Object myObject, ElapsedEventArgs myEventArgs)
        {
            if (m_timer == null || !m_timer.Enabled) return;
            m_timer.Stop();
        }
        public void Stop()
        {
            if (m_timer != null) m_timer.Stop();
            m_qrun = false;
        }
    }

}
