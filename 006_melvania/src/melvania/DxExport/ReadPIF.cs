/*
 * Reads a PIF point grid. A 512-byte header gives the grid size, an illegal-value code and the
 * image byte count per point; then come 12-byte points of three floats and, at a header-given
 * offset, m_color image bytes per point. The constructor reads the whole grid once to count points
 * whose third float differs from the illegal code. ReadBuf then streams those points in windows of
 * up to m_bufpts points, seeking to each window itself.
 */
using System;
using System.IO;

namespace melvania.DxExport
{
    public class ReadPIF
    {
        private FileStream m_br;
        private int m_offData;
        private int m_offColor;
        private int m_npt;
        private int m_ncoil;
        private int m_npts;
        private float m_IllValue;
        private float m_scale;
        private int m_color;
        /// <summary>
        /// Points per read window; m_buf holds that many 12-byte points and m_colbuf that many
        /// image records.
        /// </summary>
        private int m_bufpts = 0x80000;
        private byte[] m_buf;
        private byte[] m_colbuf;

        /// <summary>
        /// m_curpt is the grid index of the next point, m_ptr its index inside the loaded window
        /// and m_lbuf the window's point count; ReadBuf refills when m_ptr reaches m_lbuf.
        /// </summary>
        private int m_curpt;
		private int m_ptr;
        private int m_lbuf;

        public int NCoils { get { return m_ncoil; } }
        public int LCoil { get { return m_npt; } }
        public int NPoints { get { return m_npts; } }

        public unsafe ReadPIF(string fn, double scale)
        {
            m_br = new FileStream(fn, FileMode.Open, FileAccess.Read);
            m_buf = new byte[m_bufpts*12];
            m_br.Read(m_buf, 0, 512);
            fixed (byte* pb = m_buf)
            {
                m_ncoil = ((int*)(pb+0xd8))[0];//scanLines
                m_npt = ((int*)(pb + 0xd4))[0];//pixPerLine
                m_offData = 512;//Signal data offset
                m_offColor = m_offData+((int*)(pb + 0xdc))[0];//Image data offset
                m_IllValue = ((float*)(pb + 0xd0))[0];//Illegal code
                m_color = ((int*)(pb + 0x170))[0];//image data
            }
            m_scale = (float)scale;
			m_colbuf = new byte[m_bufpts * m_color];
            {
                // Counting reads on from the end of the 512-byte header in chunks of m_bufpts
                // points. Only the third float is tested, so a point is valid whenever its z
                // differs from the illegal code.
                int np0 = m_ncoil * m_npt;
                m_npts = 0;
                while (np0 > 0)
                {
                    int np1 = Math.Min(np0, m_bufpts);
                    np0 -= np1;
                    m_br.Read(m_buf, 0, np1 * 12);
                    fixed (byte*pb=m_buf)
                    {
                        int* pi=(int*)pb;
                        for (int i = 0; i < np1; i++)
                        {
                            if (((float*)(pi + 3 * i + 2))[0] != m_IllValue) m_npts++;
                        }
                    }
                }

                // Resetting the cursors makes the first ReadBuf call load a window; because
                // ReadBuf seeks explicitly, where counting left the stream does not matter.
                m_curpt = m_ptr = m_lbuf = 0;
            }
        }

        /// <summary>
        /// Reads up to nn valid points into buf, going on from where the last call stopped; returns
        /// how many it read, fewer than nn at the end of the grid. A point's intensity is the mean of
        /// its m_color image bytes scaled to 0..20000 (10000 without image data), in the upper 16
        /// bits of A.
        /// </summary>
        public unsafe int ReadBuf(FPointA[] buf, int nn)
        {
            int total = m_ncoil * m_npt;
            int n = 0;
            while (n < nn && m_curpt < total)
            {
                if (m_ptr == m_lbuf)
                {
                    m_lbuf = Math.Min(total - m_curpt, m_bufpts);
                    // The coordinate and image windows are both positioned at the same grid index,
                    // keeping m_ptr valid for both arrays.
                    m_br.Seek(m_offData + (long)m_curpt * 12, SeekOrigin.Begin);
                    m_br.Read(m_buf, 0, m_lbuf * 12);
                    if (m_color > 0)
                    {
                        m_br.Seek(m_offColor + (long)m_curpt * m_color, SeekOrigin.Begin);
                        m_br.Read(m_colbuf, 0, m_lbuf * m_color);
                    }
                    m_ptr = 0;
                }
                fixed (byte* pb = m_buf)
                {
                    float* pf = (float*)pb + 3 * m_ptr;
                    if (pf[2] != m_IllValue)
                    {
                        int a = 10000;
                        if (m_color > 0)
                        {
                            int s = 0;
                            for (int k = 0; k < m_color; k++) s += m_colbuf[m_ptr * m_color + k];
                            // For example, three image bytes 255, 128 and 0 sum to 383, giving 383
                            // * 20000 / 765 = 10013.
                            a = s * 20000 / (255 * m_color);
                        }
                        // Coordinates are multiplied by the scale given to the constructor; buf
                        // must hold at least nn entries.
                        buf[n++] = new FPointA(pf[0] * m_scale, pf[1] * m_scale, pf[2] * m_scale, a << 16);
                    }
                }
                // Invalid points still advance both cursors but add nothing to buf.
                m_ptr++;
                m_curpt++;
            }
            return n;
        }

        public void Close()
        {
            m_br.Close();
            m_br = null;
        }
    }
}
