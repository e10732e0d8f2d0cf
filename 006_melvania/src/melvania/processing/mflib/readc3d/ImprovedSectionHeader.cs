/*
 * Holds one section header of eight 32-bit integers, read in sequence from a byte buffer in the
 * machine's native byte order.
 */
using melvania.CorrLib; using melvania.lib.Interfaces;
using norlania.lib.math.geom;
using melvania.processing.mflib.common;
using Gen=melvania.lib.Gen;

namespace melvania.processing.mflib.readc3d
{
    internal struct ImprovedSectionHeader {
        public int NS, AMode, BaseAmp, NXErr, NYErr, BaseFrDecl, Unused0, Unused1;

        public unsafe void Read(byte[] b1)
        {
            // Pins the array and reads its first 32 bytes as eight ints.
            fixed (byte* b = b1) {
                int* i = (int*)b;
                NS = *i++; AMode = *i++; BaseAmp = *i++; NXErr = *i++;
                NYErr = *i++; BaseFrDecl = *i++; Unused0 = *i++; Unused1 = *i++;
            }
        }
    }
}
