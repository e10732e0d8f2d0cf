/*
 * Shared base for processing steps. MFProcess holds a one-way completion flag that EndProcess sets
 * before calling the subclass's DoClose. ComputeChain runs a list of heads through
 * MFProcHead.Loop, with log and status-text updates before and after. MFProcessPoint declares the
 * per-point interface that section processors hand sample points to.
 */
using System;
using System.Collections;
using melvania.lib.Gen;
using melvania.CorrLib;
using norlania.lib;
using norlania.lib.data;
using melvania.processing.mflib.common;

namespace melvania.processing.mflib.common {
	public abstract class MFProcess
	{
		private bool m_Complete = false;

		public abstract void DoClose();

        /// <summary>
        /// Idempotent: the flag is set before DoClose runs, so DoClose runs at most once, even if
        /// it leads back here.
        /// </summary>
        public void EndProcess()
        {
            if (m_Complete) return;
            m_Complete = true;
            DoClose();                
        }

		public bool IsComplete
		{
			get { return m_Complete; }
		}

        /// <summary>
        /// An empty array counts as complete.
        /// </summary>
        public static bool IsArrayComplete(Array arr)
        {
            foreach (MFProcess p in arr)
            {
                if (!p.IsComplete)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Run the given process heads until all of them are complete
        /// </summary>
        public static void ComputeChain(ArrayList heads, string str)
        {
            // Every element must be an MFProcHead, or the cast in Loop throws.
            Array val = heads.ToArray();

            DateTime start = DateTime.Now;

            LogWin.Default.Log.WriteLine("{0}:  Start {1}", start, str);
            LogWin.Default.SetText("Processing...");

            MFProcHead.Loop(val);

            LogWin.Default.SetText("Ready");
            LogWin.Default.Log.WriteLine("{1}: done. Time={0}", DateTime.Now - start, str);
        }

    }

	public abstract class MFProcessPoint : MFProcess
	{
		public abstract void SetNPass(int np);
		public abstract bool WantSect(C3DSectHeader head);
		public abstract int[] NextAngle(int[] val);
		public abstract void Process(AmpDistPT[] pt, int ax, int ay, 
			bool qjmp, out bool wantIt);
        public abstract void Abort();
	}
}
