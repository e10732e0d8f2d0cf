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
        private int m_bufpts = 0x80000;
        private byte[] m_buf;
        private byte[] m_colbuf;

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

                m_curpt = m_ptr = m_lbuf = 0;
            }
        }

        public void Close()
        {
            m_br.Close();
            m_br = null;
        }
    }
}
