/*
 * Advances several MFC3DFile readers, one per added pass, in step. Each reader first runs until
 * its first wanted section. After that, the incomplete reader with the lowest LastPan advances by
 * one wanted section at a time until all readers finish.
 */
using melvania.processing.mflib.common;
using melvania.lib.Gen;

namespace melvania.processing.mflib.readc3d {
    public class MFC3DFileMP : MFProcHead {
        string m_FileName;
        int npass;
        MFC3DFile[] m_Readers;

        public MFC3DFileMP(string fn) {
            m_FileName = fn;
            npass = 0;
            m_Readers = null;
            MFReadStatistics.InitStatistics();
        }

        public void AddPass(MFC3DFile rd) {
            MFC3DFile[] readers = new MFC3DFile[npass + 1];
            for (int i = 0; i < npass; ++i)
                readers[i] = m_Readers[i];

            readers[npass++] = rd;
            m_Readers = readers;
        }

        /// <summary>
        /// Does not return until every reader is complete.
        /// </summary>
        public override void Process() {

            while (true) {
                int minpass = -1;

                int minpan = 0;
                for (int i = 0; i < npass; i++) {
                    MFC3DFile rd = m_Readers[i];
                    if (!rd.Started)
                        rd.Process();
                    if (!rd.IsComplete) {
                        int cpan = rd.LastPan;
                        // Compares by difference, so with default unchecked arithmetic the pans
                        // wrap around, and ties keep the lower index. Example: LastPan values 500,
                        // 200 and 800 advance reader 1.
                        if (minpass < 0 || (cpan - minpan) < 0) {
                            minpan = cpan;
                            minpass = i;
                        }
                    }
                }
                if (minpass < 0) {
                    EndProcess();
                    return;
                }
                m_Readers[minpass].Process();
            }
        }

        /// <summary>
        /// Ending each reader also ends its section processor.
        /// </summary>
        public override void DoClose() {
            if (m_Readers != null) {
                foreach (MFC3DFile f in m_Readers)
                    f.EndProcess();
            }
            MFReadStatistics.PrintStatistics();
        }

        public void Abort() {
            if (m_Readers != null) {
                foreach (MFC3DFile f in m_Readers)
                    f.Abort();
            }
            m_Readers = null;
        }
    }
}
