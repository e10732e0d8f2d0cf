/*
 * Thins another enumerator by passing on only every m_p-th point, where m_p is 100 divided by the
 * requested percentage; the other members forward to the wrapped enumerator.
 */
using System;
using System.Collections;
using POINTCLOUDIOLib;    // Include the Point Cloud Import Export library from Brimeto

namespace melvania.DxExport
{
     public class Vert3EnumP : IVertexEnumerator
    {
        IVertexEnumerator m_iv;
        int m_cnt; // counter for next - every m_p point
         int m_p = 100;
         public double Percent
         {
             get { return 100.0 / m_p; }
             set
             {
                 // Percent 10 gives m_p = 10, every tenth point; the int cast truncates, so 30
                 // gives 3 and the getter then reports 33.3.
                 m_p = (int)(100.0 / value);
                 Reset();
             }
         }
         public Vert3EnumP(IVertexEnumerator _iv, double _p)
         {
             Percent = _p;
             m_iv = _iv;
         }

        #region IVertexEnumerator Members
        public int Count
        {
            // Integer division: 1005 source points with m_p = 10 give 100.
            get { return m_iv.Count / m_p; }
        }
        public int Segments { get { return m_iv.Segments; } }  // записи делятся на divs сегментов

        public bool IsFirst { get { return m_iv.IsFirst; } }

        public virtual bool HasA
        {
            get { return m_iv.HasA; }
        }

        public virtual bool HasRGB
        {
            get { return m_iv.HasRGB; }
        }

        public int GetCount(int s) { return m_iv.GetCount(s); }
        #endregion

        #region IDisposable Members
        public void Free()
        {
            m_iv.Free();
        }
        #endregion

        #region IEnumerator Members
        public object Current
        {
            get
            {
                return m_iv.Current;
            }
        }

        public void Reset()
        {
            // The null check is needed because the constructor sets Percent, which calls Reset,
            // before m_iv is assigned.
            if (m_iv != null)
                m_iv.Reset();
            m_cnt = 0;
           
        }

        /// <summary>
        /// Advances the source until the counter reaches a multiple of m_p, so with m_p = 10 the
        /// 10th, 20th and later points are yielded; if fewer than m_p points remain, it returns
        /// false.
        /// </summary>
        public bool MoveNext()
        {
            do
            {
                bool b = m_iv.MoveNext();
                if (!b)
                    return b;
                m_cnt++;
            } while ((m_cnt % m_p) != 0);
            return true;
        }
        #endregion
    }
}
