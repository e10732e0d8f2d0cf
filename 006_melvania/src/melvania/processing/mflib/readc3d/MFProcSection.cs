/*
 * Section consumer for MFC3DFile: WorkSect true makes the reader pause, and lastPan becomes that
 * reader's LastPan.
 */
using melvania.CorrLib;
using norlania.lib.data;
using melvania.lib.Gen;

namespace melvania.processing.mflib.readc3d {
    public abstract class MFProcSection : melvania.processing.mflib.common.MFProcess {
        public abstract void ProcessSection(int tag, int len, MFC3DFile src, out bool WorkSect, out int lastPan);

        public abstract void Abort();
    }
}
