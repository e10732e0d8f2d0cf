/*
 * Exposes the Windows high-resolution performance counter and its frequency through Kernel32
 * P/Invoke. A zero return from either call becomes an ApplicationException. The difference between
 * two Counter values divided by Frequency gives elapsed seconds; for example, 3,000,000 ticks at
 * 10,000,000 per second is 0.3 s.
 */
using System;
using melvania.lib.HWEnv;
using System.Runtime.InteropServices;
using melvania.sc.HWCore;

namespace melvania.sc.HWCore
{
    public class KernelTime
    {
        [DllImport("Kernel32.dll")]
        public static extern int QueryPerformanceCounter(
            ref long PerformanceCount
            );
        [DllImport("Kernel32.dll")]
        public static extern int QueryPerformanceFrequency(
            ref long PerformanceCount
            );
        public static long Counter()
        {
            long counter = 0;
            if (QueryPerformanceCounter(ref counter) == 0)
            {
                throw new System.ApplicationException("QueryPerformanceCounter error");
            }
            return counter;
        }
        public static long Frequency()
        {
            long frequency = 0;
            if (QueryPerformanceFrequency(ref frequency) == 0)
            {
                throw new System.ApplicationException("QueryPerformanceFrequency error");
            }
            return frequency;
        }
    }

}
