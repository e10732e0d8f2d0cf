/*
 * Reads a BTX binary point file of version 2 or later, section by section and coil by coil. The
 * constructor opens the file, takes the version from the top byte of the first int and parses the
 * 64-int file header into a point-record layout and a 4x4 matrix. A caller then calls StartNewSect
 * to move to each flagged section and ReadCoil until it returns null. Every returned row holds the
 * record's first four ints and, in columns 4 and 5, a value chosen by the current mode. CvPt
 * applies the header matrix to a point and Close releases the file.
 */
using System;
using System.IO;

namespace melvania.DxExport
{
    public class ReadBTX
    {
        /// <summary>
        /// Modes for ReadCoil that choose what goes into columns 4 and 5: squared amplitude,
        /// squared adjusted amplitude, packed RGB, or HDR values.
        /// </summary>
        public const int READBTX_AMP = 0;
        public const int READBTX_ADJ = 1;
        public const int READBTX_RGB = 2;
        public const int READBTX_HDR = 3;

        private BinaryReader m_br;
        private int m_version;

        private int m_mode;
        /// <summary>
        /// Bytes per point record; the m_off fields are byte offsets of fields inside one record,
        /// and a zero RGB or HDR offset marks that field as absent.
        /// </summary>
        private int m_lpt;
        private int m_offAmp;
        private int m_offAdj;
        private int m_offRGB;
        private int m_offHDR;
        private int m_DX;
        private int m_DY;
        private int m_XB0;
        private int m_XE0;
        private int m_XB1;
        private int m_XE1;
        private int m_YB;
        private int m_YE;
        private int m_NAreas;
        private int m_NPts;
        private int m_Orient;
        private double[,] m_matr;

        private int m_npt;
        private int m_ncoil;
        private int[,] m_pts;
        /// <summary>
        /// Size in bytes (8 MiB) of the read buffer; ReadCoil loads as many whole coils as fit, and
        /// a section whose single coil is larger is rejected.
        /// </summary>
        private int m_buflen = 0x800000;
        private byte[] m_buf;
        private long m_FileLength;
        /// <summary>
        /// File position where the current section's point data begins: just after the file header
        /// at first, then just after each section header.
        /// </summary>
        private long m_startPts;

        public double[,] Matr { get { return m_matr; } }
        public int NCoils { get { return m_ncoil; } }
        public int LCoil { get { return m_npt; } }
        public int NPoints { get { return m_NPts; } }

        int m_lastPercent = -1;

        public ReadBTX(string fn, int _mode)
        {
            m_br = new BinaryReader(new FileStream(fn, FileMode.Open, FileAccess.Read));
            m_FileLength = m_br.BaseStream.Length;
            m_buf = new byte[m_buflen];
            m_mode = _mode;

            // The version is the top byte of the first int, shifted arithmetically, so 0x03000000
            // gives 3, while a top byte of 0x80 or more gives a negative version that is rejected
            // like v1.
            int signature = m_br.ReadInt32();
            m_version = (signature >> 24);
            if (m_version < 2)
                throw new Exception("BTX v1 not supported");
            StartReadV3();
        }

        public void SetMode(int _mode)
        {
            m_mode = _mode;
        }

        public bool HaveAdj { get { return m_offAdj != 0; } }
        public bool HaveRGB { get { return m_offRGB != 0; } }
        public bool HaveHDR { get { return m_offHDR != 0; } }

        private unsafe void StartReadV3()
        {
            // The signature already read counts as h[0], so the loop reads ints 1..63 and the
            // whole file header is 64 ints (256 bytes); h[0] stays 0.
            int n0 = (64);
            int[] h = new int[n0];
            for (int i = 1; i < n0; i++) h[i] = m_br.ReadInt32();
            m_startPts = m_br.BaseStream.Position;

            m_matr = new double[4, 4];

            m_NAreas = h[1];
            m_NPts = h[2];
            m_Orient = h[3];
            m_DX = h[4];
            m_DY = h[5];
            m_XB0 = h[6];
            m_XE0 = h[7];
            m_XB1 = h[8];
            m_XE1 = h[9];
            m_YB = h[10];
            m_YE = h[11];
            fixed (int* ph = h)
            {
                if (m_version == 2)
                {
                    // Version 2 has a fixed 16-byte record with amplitude and adjusted amplitude
                    // sharing offset 14 and no colour fields.
                    m_lpt = 16;
                    m_offAdj = m_offAmp = 14;
                    m_offHDR = m_offRGB = 0;
                }
                else
                {
                    // Later versions keep five layout bytes at the start of header int 12: record
                    // length, then the amplitude, adjusted, RGB and HDR offsets.
                    byte* pb = (byte*)(ph + 12);
                    m_lpt = *pb;
                    m_offAmp = *(pb + 1);
                    m_offAdj = *(pb + 2);
                    m_offRGB = *(pb + 3);
                    m_offHDR = *(pb + 4);
                }
                // A missing adjusted amplitude falls back to the plain one, so READBTX_ADJ still
                // reads a value.
                if (m_offAdj == 0) m_offAdj = m_offAmp;
                // Each field must end inside the record (2 bytes per amplitude, 3 for RGB, 6 for
                // HDR), and at least 16 bytes are needed for the four ints ReadCoil copies. For
                // example, length 16 with amplitude at 14 passes because 14 + 2 = 16; absent
                // fields at offset 0 also pass.
                if (m_lpt < 16 || m_offAmp + 2 > m_lpt || m_offAdj + 2 > m_lpt
                    || m_offRGB + 3 > m_lpt || m_offHDR + 6 > m_lpt)
                    throw new Exception("BTX point layout not supported");
                {
                    // Header ints 16..47 hold 16 doubles, stored row by row into m_matr.
                    double* pd = (double*)(ph + 16);
                    for (int i = 0; i < 16; i++) m_matr[i / 4, i % 4] = pd[i];
                }
            }
            m_curArea = 0;
        }

        private int m_curArea;
        private int m_cl0 = 0;
        private int m_cl1 = 0;
        private int m_CurCoil = 0;

        public bool StartNewSect()
        {
            long nextSectPos;
            int n0,n1;
            int[] h;
            do
            {
                if (m_curArea == m_NAreas) return false;
                // Skips the previous section's point data. On the first call m_npt and m_ncoil are
                // still 0, so this is m_startPts itself; 100 coils of 500 points at 16 bytes move
                // 800000 bytes forward.
                nextSectPos = m_startPts + ((long)m_npt * m_ncoil) * m_lpt;
                int nb = 16;
                // Stops unless the 16-int (64-byte) section header ends before the end of the
                // file.
                if (nextSectPos + nb * 4 >= m_FileLength) return false;
                h = new int[nb];
                m_br.BaseStream.Seek(nextSectPos, SeekOrigin.Begin);
                for (int i = 0; i < nb; i++)
                    h[i] = m_br.ReadInt32();
                m_ncoil = h[6];
                m_npt = h[7];
                // One coil must fit in the read buffer, so with 16-byte records a coil can hold at
                // most 524288 points.
                if (m_ncoil < 0 || m_npt < 0 || m_npt > m_buflen / m_lpt)
                    throw new Exception("BTX section size not supported");
                m_startPts = m_br.BaseStream.Position;
                // Sections whose header int 2 is 0 are passed over, but they still count toward
                // m_NAreas, and the next iteration skips their data using their own sizes.
                m_curArea++;
            } while (h[2] == 0);
            // Each section gets a fresh array, but within one section every ReadCoil call refills
            // and returns this same array, so callers must copy rows they keep before the next
            // call.
            m_pts = new int[m_npt, 6];
            m_cl0 = m_cl1 = m_CurCoil = 0;
            return true;
        }

        public unsafe int[,] ReadCoil()
        {
            if (m_CurCoil >= m_ncoil) return null;
            // The current coil lies outside the loaded batch [m_cl0, m_cl1), so progress is
            // reported (only when the percentage changes) and the next batch is read; zeroed
            // window bounds force this on a section's first call.
            if(m_CurCoil>=m_cl1)
            {
                int n_percent = m_CurCoil * 100 / m_ncoil;
                if (n_percent != m_lastPercent)
                {
                    melvania.lib.Gen.LogWin.Default.SetProgress(n_percent);
                    melvania.lib.Gen.LogWin.Default.SetText("Converting PTX (" + n_percent + "%)");
                    m_lastPercent = n_percent;
                }
                int cll = m_lpt * m_npt;
                // Whole coils per batch: with 16-byte records and 10000 points a coil takes 160000
                // bytes, so 52 coils are read at once.
                int nc = m_buflen / cll;
                m_cl0 = m_CurCoil;
                m_cl1 = Math.Min(m_cl0 + nc, m_ncoil);
                long pc0 = m_startPts + ((long)cll) * m_cl0;
                m_br.BaseStream.Seek(pc0, SeekOrigin.Begin);
                m_br.Read(m_buf, 0, (m_cl1 - m_cl0) * cll);
            }

            fixed (byte*pp=m_buf)
            {
                int ppos = (m_CurCoil - m_cl0)*(m_lpt * m_npt);
                for (int j = 0; j < m_npt; ppos += m_lpt,j++)
                {
                    int* pi = (int*)(pp + ppos);
                    // The first 16 bytes of each record are copied as four ints into columns 0..3.
                    for (int i = 0; i < 4; i++) m_pts[j, i] = pi[i];
                    switch (m_mode)
                    {
                        case READBTX_AMP:
                            int am0 = *(short*)(pp + ppos + m_offAmp);
                            // The amplitude is squared, divided by 0.8192 and rounded by + 0.5 on
                            // a non-negative value: amplitude 100 gives 10000 / 0.8192 = 12207.03,
                            // stored as 12207. Even -32768 squares to 2^30, which still fits in
                            // int after the division.
                            m_pts[j, 4] = (int)(am0 * am0 / 0.8192 + 0.5);
                            break;
                        case READBTX_ADJ:
                            int am1=*(short*)(pp+ppos+m_offAdj); 
                            m_pts[j, 4] = (int)(am1 * am1 / 0.8192 + 0.5);
                            break;
                        case READBTX_RGB:
                            // The three colour bytes are packed lowest first, so bytes 10, 20, 30
                            // give 0x1E140A.
                            if (m_offRGB != 0)
                                m_pts[j, 4] = pp[ppos + m_offRGB]
                                    + (pp[ppos + m_offRGB + 1] << 8)
                                    + (pp[ppos + m_offRGB + 2] << 16);
                            else if (m_offHDR != 0)
                            {
                                ushort* ph=(ushort*)(pp+ppos+m_offHDR);
                                m_pts[j, 4] =
                                    HDRColorConvertor.HDR2RGB(ph[0])
                                    + (HDRColorConvertor.HDR2RGB(ph[1]) << 8)
                                    + (HDRColorConvertor.HDR2RGB(ph[2]) << 16);
                            }
                            else
                            {
                                // Without colour data the adjusted amplitude is divided by 128
                                // (truncating) and repeated in all three bytes: 12800 gives 100,
                                // stored as 0x646464.
                                int av = (*(short*)(pp + ppos + m_offAdj))/0x80;
                                m_pts[j, 4] =av*0x010101;
                            }
                            break;
                        case READBTX_HDR:
                            // Column 4 gets the first 4 HDR bytes as an int and column 5 the
                            // following ushort. The fallbacks pack three 16-bit values the same
                            // way: two in column 4 (low and high halves) and one in column 5.
                            if (m_offHDR != 0)
                            {
                                m_pts[j, 4] = *(int*)(pp + ppos + m_offHDR);
                                m_pts[j, 5] = *(ushort*)(pp + ppos + m_offHDR + 4);
                            }
                            else if (m_offRGB != 0)
                            {
                                m_pts[j, 4] = HDRColorConvertor.RGB2HDR(*(pp + ppos + m_offRGB)) + (HDRColorConvertor.RGB2HDR(*(pp + ppos + m_offRGB + 1)) << 16);
                                m_pts[j, 5] = HDRColorConvertor.RGB2HDR(*(pp + ppos + m_offRGB + 2));  
                            }
                            else
                            {
                                int av=HDRColorConvertor.Amp2HDR(*(short*)(pp+ppos+m_offAdj));
                                // The single amplitude-derived value is multiplied by 0x10001 to
                                // fill both halves of column 4, so 5 becomes 0x00050005.
                                m_pts[j, 4] =av*0x10001;
                                m_pts[j, 5] = av;
                            }
                            break;
                    }
                }
            }
            m_CurCoil++;
            return  m_pts;
        }

        public void CvPt(ref FPointA pt)
        {
            // A point exactly at the origin is left unchanged. Otherwise the point is treated as a
            // row vector (x, y, z, 1) times m_matr, so row 3 holds the translation; column 3 is
            // not used and there is no division by w.
            if (m_matr == null || (pt.X == 0f && pt.Y == 0f && pt.Z == 0f)) return;
            double nx = pt.X * m_matr[0, 0] + pt.Y * m_matr[1, 0] + pt.Z * m_matr[2, 0] + m_matr[3, 0];
            double ny = pt.X * m_matr[0, 1] + pt.Y * m_matr[1, 1] + pt.Z * m_matr[2, 1] + m_matr[3, 1];
            double nz = pt.X * m_matr[0, 2] + pt.Y * m_matr[1, 2] + pt.Z * m_matr[2, 2] + m_matr[3, 2];
            pt.X = (float)nx;
            pt.Y = (float)ny;
            pt.Z = (float)nz;
        }

        public void Close()
        {
            m_br.Close();
            m_br = null;
        }
    }
}
