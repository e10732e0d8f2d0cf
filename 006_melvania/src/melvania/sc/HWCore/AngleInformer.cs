/*
 * Provides one process-wide object that routes angle events to optional mirror and pan callbacks.
 * It also records up to 100 performance-counter time marks and can print them later.
 */
using System;
using melvania.sc.HWCore;
using melvania.lib.HWEnv;

namespace melvania.sc.HWCore
{
	public class AngleInformer
	{
        public bool NeedMirror
        {
            get
            {
                return (OnMirrorAngle != null);
            }
        }
        public bool NeedPan
        {
            get
            {
                return (OnPanAngle != null);
            }
        }
		public long[] tstat = new long[100];

		/// <summary>
		/// Creates the shared instance on first use and returns the same object on later calls.
		/// </summary>
		public static AngleInformer Instance()
		{
			if ( inst == null )
			{
				inst = new AngleInformer();
			}
			return inst;
		}

		protected static AngleInformer inst;
		public AngleCallback OnMirrorAngle;
		public AngleCallback OnPanAngle;
		
		public int tstati = 0;

		/// <summary>
		/// Dispatches to the mirror callback when fMirr is set and to the pan callback otherwise.
		/// If the matching callback is null it returns true, even when the other callback is set.
		/// </summary>
		public bool AngleFound(int ctr, int time, bool fMirr)
		{
			if ( fMirr )
			{
				if ( OnMirrorAngle != null )
				{
					return OnMirrorAngle(ctr, time);
				}
			}
			else if ( OnPanAngle != null )
			{
				return OnPanAngle(ctr, time);
			}
			return true;
		}

		/// <summary>
		/// Marks after the 100th are dropped, because tstati stops at tstat.Length.
		/// </summary>
		public void MarkTime()
		{
			if ( tstati < tstat.Length )
			{
				tstat[tstati++] = KernelTime.Counter();
			}
		}

		public void PrintStatistics(System.IO.TextWriter log)
		{
			log.WriteLine(String.Format("  Time marks ({0}):", tstati));
			for ( int i = 0; i < tstati; ++i )
			{
				log.WriteLine(String.Format("    [{0}]: {1}", i, tstat[i]));
			}
		}
	}
}
