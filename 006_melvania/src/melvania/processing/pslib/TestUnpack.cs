/*
 * Test consumer that only decodes sections and counts them. Each thread object tallies sections,
 * points and tilt records. EndPass logs the counts of every thread object and resets them, and
 * Close does the same through EndPass.
 */
namespace melvania.processing.pslib
{
    //================================================
    class TestUnpackTh : IPSProcSectTh
    {
        PSUnpackSection m_pus = new PSUnpackSection();
        int ns, npt, ntilt, lastpass = -1;
        SectData sd;
        public void ProcSect(int ord, long _pos, int tag, int len, byte[] buf) {
            sd = m_pus.Unpack(sd, tag, len, buf);
            // Tilt records are counted as seven ints each of Extra.
            ns++; npt += sd.NPts; ntilt += sd.LExtra/7;
            // tag % 100 keeps the pass and type digits.
            lastpass = tag % 100;
        }
        internal void PrintStat() {
            melvania.lib.Gen.LogWin.Default.LogEx.WriteLine("lp={0}: nsect={1}, npt={2}, ntilt={3}",
                                            lastpass,ns,npt,ntilt);
            ns = npt = ntilt = 0;
            lastpass = -1;
        }
    }
    class TestUnpack : IPSProcSectMT
    {
        TestUnpackTh[] m_th;
        internal TestUnpack(int _n) {
            m_th = new TestUnpackTh[_n];
            for(int i=0; i<_n; i++)
                m_th[i] = new TestUnpackTh();
        }
        #region IPSProcSectMT Members

        public int NThread {
            get { return m_th.Length; }
        }

        public IPSProcSectTh GetThread(int _n) {
            return m_th[_n];
        }

        public void EndPass(int tag) {
            foreach(var m in m_th) {
                m.PrintStat();
            }
        }

        #endregion

        #region IPSProcSect Members

        public void Close(int tag) {
            EndPass(tag);
        }

        #endregion

        public void Abort() {
            melvania.lib.Gen.LogWin.Default.LogEx.WriteLine("TestUnpack -- Aborted");
        }
    }
}
