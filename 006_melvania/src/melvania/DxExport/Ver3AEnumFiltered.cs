using System;
using System.Collections;
using POINTCLOUDIOLib;    // Include the Point Cloud Import Export library from Brimeto



namespace melvania.DxExport
{
    /// <summary>
    /// Copies the points of another enumerator that pass a region test into fixed-size blocks of
    /// MAXSEG points.
    /// </summary>
    public class Ver3AEnumFiltered : IVertexEnumerator
    {
        private const int MAXSEG = 1000000;  // максиманльное число точек в одном сегменте массива
        private ITestPoint m_tp; // условие, которому должна удовлетворять  точка
        private int m_seg = -1; // число сегментов, для которых получится массив FPoint[]

        private System.Collections.ArrayList m_vi; // массив сегментов массивов, число
        private int m_num;  // текущий индекс
        int m_tot; // count total filtered points
        private bool m_HasRGB; // первоначальное условие на наличие/отсутствие RGB
        private bool m_HasA = false; // первоначальное условие на наличие/отсутствие интенсивности
        protected void ChkPt(ref FPointA p)
        {
            if (p.A < this.MinA) MinA = p.A;
            if (p.A > this.MaxA) MaxA = p.A;
        }
        public int MinA = Int32.MaxValue;
        public int MaxA = Int32.MinValue;
        private int NPoints()
        {
            return m_tot;
        }

        /// <summary>
        /// collects the points of the source enumerator that pass the test
        /// </summary>
        public Ver3AEnumFiltered(IVertexEnumerator ve, ITestPoint tp)
        {
            m_vi = new ArrayList();
            m_tp = tp;
            m_HasRGB = ve.HasRGB;
            m_HasA = true;
            ve.Reset();
            Init(ve);
            Reset();
        }
 
        #region IVertexEnumerator Members

        public int Count
        {
            get
            {
                return NPoints();
            } 
        }

        public int Segments { get { return m_seg; } } // должно быть известно заранее
        public bool IsFirst
        {
            get { return m_num == 0; }
        }


        public virtual bool HasA
        {
            get { return m_HasA; }
        }

        public virtual bool HasRGB
        {
            get { return m_HasRGB; }
        }

        public int GetCount(int s)
        {
            if (s >= m_seg) { return -1; }
            if (s == m_seg - 1) { return m_tot - s * MAXSEG; }
            return ((FPointA[])m_vi[s]).Length;
        }
        #endregion

        #region IDisposable Members
        public void Free()
        {
        }
        #endregion

        #region IEnumerator Members

        public int Length()
        {
            return NPoints();
        }

        public object Current
        {
            get
            {
                // Block index and offset; e.g. point 2500000 is block 2, offset 500000.
                int i = m_num / MAXSEG;
                int j = m_num % MAXSEG;

                return ((FPointA[])m_vi[i])[j];


            }
        }

        public void Reset()
        {
            m_num = -1;
        }

        public bool MoveNext()
        {
            m_num++;
            return m_num < m_tot;
        }

        
        private void Init(IVertexEnumerator ve)
        {
            // Sources without intensity or colour yield plain points; those get A = 10000.
            bool HasA = ve.HasA || ve.HasRGB;



            FPointA[] mass = null;
            m_tot = 0;
            m_seg = 0;
            int prev = -1;
            while (ve.MoveNext())
            {
                object o = ve.Current;
                FPointA iv;
                FPoint p;
                if (HasA)
                {
                    iv = (FPointA)o;
                    p = iv.Point;
                }
                else
                {
                    p = (FPoint)o;
                    iv = new FPointA();
                    iv.Point = p;
                    iv.A = 10000;
                }
                if (m_tp.PointInside(p))
                {
                    int j = m_tot / MAXSEG;
                    int k = m_tot % MAXSEG;
                    // A new block is allocated only when the count crosses a MAXSEG boundary, so
                    // the last block may be partly empty; GetCount returns only its filled length.
                    if (prev < j)
                    {
                        mass = new FPointA[MAXSEG];
                        m_vi.Add(mass);
                        m_seg++;
                        prev++;
                    }
                    m_tot++;
                    ChkPt(ref iv);
                    mass[k] = iv; // set new point
                }
            }
        }
        #endregion
    }
}
