/*
 * Holds one decoded section: points as a flat int array of LPt ints each, extra records, and map
 * entries of six ints. The allocators reuse an array that is large enough, zeroing it, and
 * otherwise replace it with a larger one.
 */
using System;

namespace melvania.processing.pslib
{
    class SectData
    {
        // Extra data marker values
        internal const int EX_TILT = 341;

        internal int TStart;
        internal int NPts;
        internal int[] Pts;
        internal int NF;
        internal int NE;
        internal int WL;
        internal int LPt;
        internal int LFr;

        internal int LExtra;
        internal int[] Extra;

        internal int LMap;
        internal int[] Map;

        internal int LostTime;

        internal int[] AllocPts(int _np) {
            // Uses LPt, so SetPointProperty must run first. E.g. LPt=4 and np=100 with no array
            // gives (100+256)*4=1424 ints.
            if(Pts == null || _np * LPt >= Pts.Length) {
                Pts = new int[(_np + 256) * LPt];
            } else { // zero data for next read
                for(int i=0; i<Pts.Length; i++) Pts[i] = 0;
            }
            return Pts;
        }
        // Make sure extra is at least new length.
        internal void AppendExtra(int _le) {
            // Keeps the first LExtra ints and adds 32 spare; LExtra itself is not changed here,
            // and the copy counts bytes, hence the factor 4.
            if(Extra != null && LExtra + _le <= Extra.Length) return;
            int[] _ex = new int[LExtra + _le + 32];
            if(LExtra > 0)
                Buffer.BlockCopy(Extra, 0, _ex, 0 /*dest*/, LExtra*4);
            Extra = _ex;
        }
        internal void SetPointProperty(int _nf, int _ne, int _wl, int _LFr) {
            NF = _nf; NE = _ne; WL=_wl; LFr = _LFr;
            LPt = LFr * NF;
        }

        // Make sure map array is at least _ns+1 elements.
        internal void AllocMap(int _ns) {
            // E.g. _ns=10 needs 66 ints; a reused array has only those first 66 zeroed.
            int lmp = (_ns + 1) * 6;
            if(Map != null && Map.Length >= lmp) {
                for(int i=0; i<lmp; i++) Map[i] = 0;
            } else {
                Map = new int[lmp + 96];
            }
        }
    }
}
