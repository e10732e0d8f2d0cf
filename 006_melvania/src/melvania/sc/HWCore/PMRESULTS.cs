/*
 * Collects phase-shift measurements and picks the best phase. StoreMeasurement appends a result
 * with its error count and saturation flag. ProcessMeasurements sorts the results by coarse and
 * then fine shift, and gives each clean result a distance to the nearest failing or saturated
 * result within the same coarse step. FindTheBest then returns the phase with the fewest errors
 * that lies farthest from a failure. The calls must run in this order, because FindTheBest assumes
 * sorted, scored data.
 */
using melvania.sc.HWCore;
using melvania.lib.HWEnv;

namespace melvania.sc.HWCore
{
    public class PMRESULT
    {
        public int errcnt;
        public int dist;
        public int errcntX;
        public bool saturation;
        public DCM_PSHIFT pshift;
        public PMRESULT(DCM_PSHIFT _pshift)
        {
            pshift = _pshift;
            errcnt = 0;
            dist = 0;
            errcntX = 0;
            saturation = false;
        }
        /// <returns>negative if this precedes r, 0 if equal, positive if this follows r</returns>
        public int CompareP(PMRESULT r)
        {
            // Orders by shiftI first and then by shiftS, so (1,5) comes before (2,0) and (2,3)
            // comes before (2,7).
            int cmpres = 0;
            if (pshift.shiftI != r.pshift.shiftI)
            {
                cmpres = pshift.shiftI - r.pshift.shiftI;
            }
            else
            {
                cmpres = pshift.shiftS - r.pshift.shiftS;
            }
            return cmpres;
        }
        /// <summary>
        /// A positive result means this is better than r. Fewer errors win first, then a larger
        /// dist, then a smaller errcntX. For example, errcnt 0 against 2 gives +2, and equal errors
        /// with dist 7 against 4 gives +3.
        /// </summary>
        public int CompareQ(PMRESULT r)
        {
            int cmpres = 0;
            if (errcnt != r.errcnt)
            {
                cmpres = r.errcnt - errcnt;
            }
            else if (dist != r.dist)
            {
                cmpres = dist - r.dist;
            }
            else if (errcntX != r.errcntX)
            {
                cmpres = r.errcntX - errcntX;
            }
            return cmpres;
        }
    }
    public class PMRESULTS
    {
        const int maxLength = 2048;
        PMRESULT[] m_measured;
        int m_length;

        public PMRESULTS()
        {
            m_measured = new PMRESULT[maxLength];
        }
        public bool StoreMeasurement(int errcnt, bool saturation, DCM_PSHIFT phase)
        {
            // Accepts a new result only while m_length < 2047, so index 2047 is never filled. When
            // full it discards the measurement and returns false.
            bool fOk = m_length < (maxLength - 1);
            if (fOk)
            {
                m_measured[m_length] = new PMRESULT(phase);
                m_measured[m_length].errcnt = errcnt;
                m_measured[m_length].saturation = saturation;
                ++m_length;
            }
            return fOk;
        }
        public void ProcessMeasurements()
        {
            // Sort must come before AssignQuality, because AssignQuality scans neighbours in phase
            // order.
            Sort();
            AssignQuality();
        }
        // to be called after ProcessMeasurements
        public DCM_PSHIFT FindTheBest()
        {
            // Returns null when there are no measurements.
            DCM_PSHIFT r = null;
            if (m_length > 0)
            {
                int iBest = FindBestQuality();
                r = m_measured[iBest].pshift;
            }
            return r;
        }
        public void PrintMeasurements()
        {
            HWEnv.WriteLine("N :I:phase:S:err");
            for (int i = 0; i < m_length; ++i)
            {
                PMRESULT r = m_measured[i];

                HWEnv.WriteLine("{0,2}:{1,1}:{2,5}:{3,1}:{4,6}", i,
                    r.pshift.shiftI,
                    r.pshift.shiftS,
                    r.saturation ? 1 : 0,
                    r.errcnt);
            }

        }

        protected void Sort()
        {
            if (m_length > 0)
            {
                qsort(0, m_length - 1);
            }
        }
        /// <summary>
        /// Makes two passes over the sorted list. A failing result (errcnt &gt; 0 or saturated), or
        /// a result whose shiftI differs from the anchor, becomes the new anchor and keeps dist 0.
        /// Each later clean result in the same shiftI gets its shiftS minus the anchor's shiftS.
        /// The backward pass measures to the next anchor on the right and keeps the smaller
        /// distance; for example, with failures at shiftS 0 and 10, a clean result at 3 ends with
        /// dist min(3, 7) = 3.
        /// </summary>
        protected void AssignQuality()
        {
            if (m_length <= 0)
            {
                return;
            }
            PMRESULT begin = m_measured[0];
            int i = 0;
            for (; i < m_length; ++i)
            {
                if ((m_measured[i].errcnt > 0) || (m_measured[i].saturation))
                {
                    begin = m_measured[i];
                }
                else if (m_measured[i].pshift.shiftI != begin.pshift.shiftI)
                {
                    begin = m_measured[i];
                }
                else
                {
                    m_measured[i].dist = m_measured[i].pshift.shiftS - begin.pshift.shiftS;
                    m_measured[i].errcntX = begin.errcntX;
                }
            }
            PMRESULT end = m_measured[m_length - 1];
            i = m_length - 1;
            for (; i >= 0; --i)
            {
                if ((m_measured[i].errcnt > 0) || (m_measured[i].saturation))
                {
                    end = m_measured[i];
                }
                else if (m_measured[i].pshift.shiftI != end.pshift.shiftI)
                {
                    end = m_measured[i];
                }
                else
                {
                    int shdist = end.pshift.shiftS - m_measured[i].pshift.shiftS;
                    if (m_measured[i].dist > shdist)
                    {
                        m_measured[i].dist = shdist;
                        m_measured[i].errcntX = end.errcntX;
                    }
                }
            }
        }
        /// <summary>
        /// A linear scan that switches only when CompareQ ranks a result strictly higher. Ties
        /// therefore keep the earlier, lower phase, and an empty list returns 0.
        /// </summary>
        protected int FindBestQuality()
        { // assume the sorted array
            int bestIdx = 0;
            if (m_length <= 0)
            {
                return bestIdx;
            }
            PMRESULT r = m_measured[0];
            for (int i = 0; i < m_length; ++i)
            {
                if (m_measured[i].CompareQ(r) > 0)
                {
                    r = m_measured[i];
                    bestIdx = i;
                }
            }
            return bestIdx;
        }
        #region sorting
        /// <summary>
        /// A Hoare-style quicksort over the inclusive range [left, right], using CompareP with the
        /// middle element as pivot. x holds the pivot object rather than its slot, so the swaps
        /// below do not change it. The bound checks keep i and j inside the range.
        /// </summary>
        protected void qsort(int left, int right)
        {
            int i, j;
            PMRESULT x = m_measured[(left + right) / 2];

            i = left;
            j = right;

            do
            {
                while (m_measured[i].CompareP(x) < 0 && i < right)
                {
                    ++i;
                }

                while ((x.CompareP(m_measured[j]) < 0) && (j > left))
                {
                    --j;
                }

                if (i <= j)
                {
                    PMRESULT temp = m_measured[i];
                    m_measured[i] = m_measured[j];
                    m_measured[j] = temp;
                    ++i;
                    --j;
                }
            } while (i <= j);

            if (left < j)
                qsort(left, j);

            if (i < right)
                qsort(i, right);
        }
        #endregion
    }
}
