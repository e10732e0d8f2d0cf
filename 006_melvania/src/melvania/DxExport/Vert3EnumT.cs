/*
 * Chains the point files of a scene into one enumerator, each file with its own world matrix. The
 * constructor opens one enumerator per file with no input matrix and scale 1. MoveNext walks the
 * sources in the Hashtable's enumeration order, which is not defined. Current applies the file's
 * world matrix and then this object's input scale and matrix, and is valid only after MoveNext
 * returns true.
 */
using System;
using System.Collections;
using POINTCLOUDIOLib;    // Include the Point Cloud Import Export library from Brimeto

namespace melvania.DxExport
{
     public class Vert3EnumT : IVertexEnumerator
    {
        double[,] m_inpMatr; // mat point transformation
        /// <summary>
        /// Source enumerators and their world matrices, kept in parallel at the same index.
        /// </summary>
        ArrayList m_ivs = new ArrayList();
        ArrayList m_wms = new ArrayList();
        double m_inpScale = 1.0;
        IVertexEnumerator m_iv;
        /// <summary>
        /// Counts yielded points from -1, so IsFirst is true right after the first successful
        /// MoveNext.
        /// </summary>
        int m_num = -1; // count processed points
        int m_it = -1; // count segments
        int m_cnt = -1; // count all points
        norlania.lib.math.geom.Matr m_wm = norlania.lib.math.geom.Matr.Identity;
        /// <summary>
        /// True when the current source's world matrix is not identity; set together with m_wm.
        /// </summary>
        bool bTr;
        public Vert3EnumT(Hashtable ht, double[,] matr, double scale)
        {
            m_inpMatr = matr;
            m_inpScale = scale;
            foreach (DictionaryEntry en in ht)
            {
                string fn = (string)en.Key;
                norlania.lib.math.geom.Matr wm = (norlania.lib.math.geom.Matr)en.Value;
                // Sources read raw coordinates (null matrix, scale 1) so that the world matrix
                // applies first and this object's scale and matrix last. CreateInstance returns
                // null for a format it does not handle.
                IVertexEnumerator v = Ver3AEnum.CreateInstance(fn, PtbExporter.FormatFromFileName(fn), null, 1);
                m_ivs.Add(v);
                m_wms.Add(wm);
            }
        }

        #region IVertexEnumerator Members
        public int Count
        {
            get
            {
                // The sum over all sources is computed on the first call and cached in m_cnt.
                if (m_cnt != -1)return m_cnt;
                m_cnt = 0;
                foreach (IVertexEnumerator v in m_ivs)
                {
                    m_cnt += v.Count;
                }
                return m_cnt;
            }
        }
        public int Segments { get { return 1; } }  // записи делятся на divs сегментов

        public bool IsFirst
        {
            get { return m_num == 0; }
        }

        public virtual bool HasA
        {
            get 
            {
                // Reports the current source's flag, or, before the first MoveNext, the flag of
                // the first source in Hashtable order; false with no sources.
                if (m_iv != null)
                    return m_iv.HasA;
                foreach (IVertexEnumerator v in m_ivs)
                {
                    return v.HasA;
                }
                return false; }
        }

        public virtual bool HasRGB
        {
            get
            {
                if (m_iv != null)
                    return m_iv.HasRGB;

                foreach (IVertexEnumerator v in m_ivs)
                {
                    return v.HasRGB;
                }
                return false;
            }
        }

        public int GetCount(int s) { if (s > 1)return -1; return Count; }
        #endregion

        #region IDisposable Members
        public void Free()
        {
            foreach (IVertexEnumerator v in m_ivs)
            {
                v.Free();
            }
        }
        #endregion

        #region IEnumerator Members
        public int Length() { return Count; }

        public object Current
        {
            get 
            {
                object _ob = m_iv.Current;
                FPointA p;
                if (_ob is FPointA)
                {
                    p = (FPointA)_ob;
                    // Points with intensity skip the world matrix when it is identity; the input
                    // transform is always applied, as for plain points.
                    if (bTr)
                    {
                        var v = new norlania.lib.math.geom.VD3(p.X, p.Y, p.Z);
                        v = m_wm.Apply(ref v);
                        p.X = (float)v.X;
                        p.Y = (float)v.Y;
                        p.Z = (float)v.Z;
                    }
                    Trform(ref p);
                }
                else
                {
                    // Plain points always go through the world matrix and get a fixed A of 10000
                    // << 16.
                    FPoint iw = (FPoint)_ob;
                    var v = new norlania.lib.math.geom.VD3(iw.X, iw.Y, iw.Z);
                    v = m_wm.Apply(ref v);
                    p = new FPointA((float)v.X, (float)v.Y, (float)v.Z, 10000 << 16);
                    Trform(ref p);
                }
                return p;
            }
        }

        public void Reset()
        {
            m_num = -1;
            m_it = -1;
            // Clearing m_iv makes the next MoveNext start again from the first source.
            m_iv = null;
            foreach (IVertexEnumerator v in m_ivs)
            {
                v.Reset();
            }
        }

        public bool MoveNext()
        {
            // The first call picks source 0. When the current source runs out, MoveNext moves to
            // the next source and recurses, so empty sources are passed over; it returns false
            // after the last.
            if (m_iv == null)
            {
                if (m_ivs.Count > (m_it += 1))
                {
                    m_iv = (IVertexEnumerator)m_ivs[m_it];
                    m_wm = (norlania.lib.math.geom.Matr)m_wms[m_it];
                    bTr = !m_wm.Equals(norlania.lib.math.geom.Matr.Identity);
                }
                else
                    return false;
            }

            while (true)
            {
                if (m_iv.MoveNext())
                {
                    m_num++;
                    return true;
                }
                if ((m_it += 1) < m_ivs.Count)
                {
                    m_iv = (IVertexEnumerator)m_ivs[m_it];
                    m_wm = (norlania.lib.math.geom.Matr)m_wms[m_it];
                    bTr = !m_wm.Equals(norlania.lib.math.geom.Matr.Identity);
                    return MoveNext();
                }
                else
                    return false;
            }
        }
        #endregion
        /// <summary>
        /// Same transform as Ver3AEnum.Trform: divide by m_inpScale, subtract the row-3
        /// translation, then apply the upper 3x3 block.
        /// </summary>
        private void Trform(ref FPointA pt)
        {
            double ptx = pt.X / m_inpScale;
            double pty = pt.Y / m_inpScale;
            double ptz = pt.Z / m_inpScale;
            if (m_inpMatr != null)
            {
                ptx = ptx - m_inpMatr[3, 0];
                pty = pty - m_inpMatr[3, 1];
                ptz = ptz - m_inpMatr[3, 2];
                double ptx1 = ptx * m_inpMatr[0, 0] + pty * m_inpMatr[0, 1] + ptz * m_inpMatr[0, 2];
                double pty1 = ptx * m_inpMatr[1, 0] + pty * m_inpMatr[1, 1] + ptz * m_inpMatr[1, 2];
                double ptz1 = ptx * m_inpMatr[2, 0] + pty * m_inpMatr[2, 1] + ptz * m_inpMatr[2, 2];
                ptx = ptx1;
                pty = pty1;
                ptz = ptz1;
            }
            pt.X = (float)ptx;
            pt.Y = (float)pty;
            pt.Z = (float)ptz;
        }

    }
}
