/*
 * Adapts a ProcessRawC3DPoint callback to the MFProcessPoint interface for one chosen pass.
 * SetNPass decides whether the sections that follow are wanted, and Process hands each batch of
 * points to the callback. Abort and DoClose do nothing.
 */
using melvania.CorrLib;
using melvania.processing.mflib.common;
using melvania.processing.mflib.readc3d;

namespace melvania.processing.mflib.project
{
    class MFProcRawPoint : MFProcessPoint
    {
        ProcessRawC3DPoint m_proc;
        int m_npass;
        bool m_goodPass;

        internal MFProcRawPoint(ProcessRawC3DPoint _proc, int _npass)
        {
            m_proc = _proc;
            m_npass = _npass;
        }

        public override void SetNPass(int np)
        {
            // Only sections of the pass given to the constructor are accepted; WantSect reports
            // this flag for every header.
            m_goodPass = np == m_npass;
        }

        public override bool WantSect(C3DSectHeader head)
        {
            return m_goodPass;
        }

        /// <summary>
        /// The same static array is returned for every input value and by every instance.
        /// </summary>
        static int[] m_nextang = new int[] { -1, 0, 0 };

        public override int[] NextAngle(int[] val)
        {
            return m_nextang;
        }

        public override void Process(AmpDistPT[] pt, int ax, int ay, bool qjmp, out bool wantIt)
        {
            // The callback's return value becomes wantIt, so the callback decides whether the
            // caller keeps the points.
            wantIt = m_proc(pt, ax, ay, qjmp);
        }

        public override void Abort() { }
        public override void DoClose() { }
    }
}
