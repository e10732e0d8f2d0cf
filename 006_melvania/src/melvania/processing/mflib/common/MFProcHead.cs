/*
 * Base for heads that drive themselves: Loop keeps calling Process on each unfinished head until
 * every head in the array reports complete.
 */
using System;

namespace melvania.processing.mflib.common {
    public abstract class MFProcHead : MFProcess {
        public abstract void Process();

        public static void Loop(Array arr) {
            do {
                foreach (MFProcHead head in arr) {
                    if (!head.IsComplete)
                        head.Process();
                }
            } while (!IsArrayComplete(arr));
        }
    }
}
