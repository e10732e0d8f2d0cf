using System;
using System.Collections;
using System.IO;

namespace melvania.processing.pslib
{
    /// <summary>
    /// Makes the object that a connector pool hands out.
    /// </summary>
    public delegate object PSGenerate();

    /// <summary>
    /// Turns one source item into one result; a false return drops the result.
    /// </summary>
    public delegate bool PSProcess(object _src, object _dst);

    /// <summary>
    /// Joins two stages: the writing stage fills a source item (GetSrcSpace, SetSrc), the
    /// connector processes it into a result, the reading stage takes the results in order
    /// (GetResult, ReleaseResult). Source items are pooled (at most n); results are made afresh.
    /// </summary>
    public class PSConnector
    {
        private readonly int m_n;
        private readonly PSProcess m_proc;
        private readonly PSGenerate m_genSrc, m_genRes;
        private readonly Stack m_free = new Stack();
        private readonly Queue m_results = new Queue();
        private object m_src;
        private int m_made;
        private bool m_closed;

        public PSConnector(int _n, PSProcess _proc, PSGenerate _genSrc, PSGenerate _genRes)
        {
            m_n = _n;
            m_proc = _proc;
            m_genSrc = _genSrc;
            m_genRes = _genRes;
        }

        public bool HasSpace { get { return m_free.Count > 0 || m_made < m_n; } }
        public bool HasResult { get { return m_results.Count > 0; } }
        /// <summary>The writing stage is closed and every result has been taken.</summary>
        public bool IsDrained { get { return m_closed && m_results.Count == 0; } }

        public object GetSrcSpace()
        {
            if (m_free.Count > 0)
                m_src = m_free.Pop();
            else
            {
                m_made++;
                m_src = m_genSrc();
            }
            return m_src;
        }

        public void SetSrc()
        {
            object res = m_genRes();
            if (m_proc(m_src, res))
                m_results.Enqueue(res);
            m_free.Push(m_src);
            m_src = null;
        }

        public object GetResult()
        {
            return m_results.Count > 0 ? m_results.Dequeue() : null;
        }

        public void ReleaseResult()
        {
        }

        internal void CloseSrc()
        {
            m_closed = true;
        }
    }

    /// <summary>
    /// One stage of a chain: takes results from its sources (QSrc) and feeds its results (QRes).
    /// Closing a stage closes the connectors it feeds.
    /// </summary>
    public abstract class PSSyncPoint
    {
        protected PSConnector[] QRes = new PSConnector[0];
        protected PSConnector[] QSrc = new PSConnector[0];
        private bool m_closed;

        public bool IsClosed { get { return m_closed; } }

        protected void CloseSP()
        {
            if (m_closed) return;
            m_closed = true;
            foreach (PSConnector c in QRes)
                c.CloseSrc();
        }

        /// <summary>
        /// True when a source holds a result; once every source is drained the stage is closed.
        /// </summary>
        public virtual bool TestSources()
        {
            bool drained = true;
            foreach (PSConnector c in QSrc)
            {
                if (c.HasResult) return true;
                drained &= c.IsDrained;
            }
            if (drained) Close();
            return false;
        }

        public virtual bool TestResults()
        {
            foreach (PSConnector c in QRes)
                if (!c.HasSpace) return false;
            return true;
        }

        public abstract void Work(int prId);

        public virtual void Close()
        {
            CloseSP();
        }

        public virtual void Abort()
        {
            CloseSP();
        }
    }

    /// <summary>
    /// Runs its stages in turn until all are closed; SetAbortFlag aborts them.
    /// </summary>
    public class PSChain
    {
        private readonly ArrayList m_points = new ArrayList();
        private readonly ArrayList m_connectors = new ArrayList();
        private volatile bool m_abort;

        public void AddSPoint(PSSyncPoint _sp) { m_points.Add(_sp); }

        public void AddConnector(PSConnector _cnt) { m_connectors.Add(_cnt); }

        public void SetAbortFlag() { m_abort = true; }

        /// <summary>
        /// Gives false when aborted or when no stage can go on while some are still open.
        /// </summary>
        public bool Work(int _nThread)
        {
            for (;;)
            {
                if (m_abort)
                {
                    foreach (PSSyncPoint sp in m_points) sp.Abort();
                    return false;
                }
                bool open = false, worked = false;
                foreach (PSSyncPoint sp in m_points)
                {
                    if (sp.IsClosed) continue;
                    if (sp.TestSources() && sp.TestResults())
                    {
                        sp.Work(0);
                        worked = true;
                    }
                    open |= !sp.IsClosed;
                }
                if (!open) return true;
                if (!worked) return false;
            }
        }
    }

    /// <summary>
    /// Writes charts as text: a line with the x units, the step and the number of points, then
    /// for each section a line "#section n name units" followed by one value a line.
    /// </summary>
    public class ChartWriter
    {
        private readonly StreamWriter m_sw;

        public ChartWriter(string _fname, string _xunits, float _step, int _npoints)
        {
            m_sw = new StreamWriter(_fname);
            m_sw.WriteLine("#chart {0} {1} {2}", _xunits, _step.ToString(System.Globalization.CultureInfo.InvariantCulture), _npoints);
        }

        public void AddSection(int _n, string _name, string _units)
        {
            m_sw.WriteLine("#section {0} {1} {2}", _n, _name, _units);
        }

        public void Write(float _v)
        {
            m_sw.WriteLine(_v.ToString("R", System.Globalization.CultureInfo.InvariantCulture));
        }

        public void Close()
        {
            m_sw.Close();
        }
    }
}
