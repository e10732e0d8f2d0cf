/*
 * Feeds a processing chain with file sections. A sequential reader and a list reader each take a
 * PSC3DBuf from the connector's free space, fill it with one section and pass it on with SetSrc.
 * The sequential reader skips comment and marker sections and stops at the first malformed header.
 * PSC3DReadPoints_CT then walks an unpacked section's map records and groups consecutive records
 * that touch cells set in an area bitmap into segments of a PSPtsLine.
 */
using System;
using melvania.lib.Gen;
using norlania.lib.math.geom;
using System.Collections;

namespace melvania.processing.pslib
{
    /// <summary>
    /// Reads sections one after another, starting at the stream's position at construction and
    /// tracking that position in m_pos.
    /// </summary>
    internal class PSReadC3D_SP : PSSyncPoint
    {
        private System.IO.FileStream m_file;
        private long m_pos;
        private long m_len;

        private bool m_talk;
        private long m_len100 = 0;
        private int m_qp = 0;

        public PSReadC3D_SP(System.IO.FileStream _file, bool _talk, PSConnector _cnt)
        {
            m_file = _file;
            m_talk = _talk;
            m_pos = _file.Position;
            m_len = _file.Length;
            // Bytes per progress step; the + 1 keeps the divisor above zero for short files.
            m_len100 = m_len / LogWin.Default.ProgressMax + 1;
            QRes = new PSConnector[] { _cnt };
            QSrc = new PSConnector[0];
        }
        private byte[] m_head = new byte[8];


        // IPSSyncPoint:
        public override void Close()
        {
            CloseSP();
        }
        public override bool TestSources()
        {
            // More sections can follow only while more than 8 bytes remain; otherwise the point
            // closes itself.
            if (m_pos < m_len - 8)
                return true;
            else
            {
                Close();
                return false;
            }
        }
        public override unsafe void Work(int _prId)
        {
            if (m_pos >= m_len - 8)
            {
                Close();
                return;
            }
            m_file.Read(m_head, 0, 8);
            int Tag, Length;
            fixed (byte* h = m_head)
            {
                Tag = *(int*)h;
                Length = *(int*)(h + 4);
            }
            m_pos += 8;
            // A zero, negative or over-0x400000 length, or a section past the end, ends the whole
            // read here rather than throwing.
            if (Length <= 0 || Length > 0x400000 || (m_pos + Length) > m_len)
            {
                Close();
                return;
            }
            // Comment sections (tag 0) and tags ending in 5 are skipped by seeking forward,
            // without taking a buffer.
            if (Tag == 0 || (Tag % 10) == 5)  // comment section or marker
            {
                m_pos += Length;
                m_file.Seek(Length, System.IO.SeekOrigin.Current);
                return;
            }
            PSC3DBuf buf;
            {
                // A buffer is taken only for a section that will be passed on, and it must be
                // filled before SetSrc publishes it.
                buf = (PSC3DBuf)QRes[0].GetSrcSpace();

                if (buf.LBuf < Length)
                    buf.Alloc(Length);
                buf.LSect = Length;
                buf.Pos = m_pos;
                buf.Tag = Tag;
                m_file.Read(buf.Buf, 0, Length);
                QRes[0].SetSrc();
                m_pos += Length;

                // Only worker 0 updates the progress display.
                if (m_talk && _prId == 0)
                {
                    int q = (int)(m_pos / m_len100);
                    if (q != m_qp)
                    {
                        LogWin.Default.SetProgress(q);
                        m_qp = q;
                    }
                    LogWin.Default.DoEvents();
                }
            }
            return;
        }

        public override void Abort()
        {
            CloseSP();
        }
    }

    internal class PSC3DBuf
    {
        // memory buffer for one section = Comment or 8 lines of points
        public Byte[] Buf;      // content
        public int LBuf;        // buffer length
        public int LSect;       // data size in Buf
        public int Tag;
        public long Pos;        // file position
        public PSUnpackSection PUS = null;
        public SectData       SD   = null;

        PSC3DBuf()
        {
            // The constructor is private, so buffers are created only through Generate, which is
            // handed to PSConnector as a factory.
            LBuf = 0x100100;
            Buf = new Byte[LBuf];
        }

        public void Alloc(int L)
        {
            // The buffer grows only for a larger section, adding 0x10000 spare bytes; old contents
            // are dropped, not copied.
            if (L > LBuf)
            {
                LBuf = L + 0x10000;
                Buf = new Byte[LBuf];
            }
        }

        public static object Generate()
        {
            return new PSC3DBuf();
        }
             
} // class PSC3DBuf
    /// <summary>
    /// Reads only the sections given in a list, seeking to each entry's offset and using its stored
    /// length and tag.
    /// </summary>
    internal class PSReadC3DByList_SP: PSSyncPoint
    {
        private System.IO.FileStream m_file;
        private bool m_talk;
        private PSSectList [] m_list;
        private int m_ss;
        private int m_NS;
        private int m_qp;

        public PSReadC3DByList_SP(System.IO.FileStream _file, PSSectList[] _list, bool _talk, PSConnector _cnt)
        {
            m_file = _file;
            m_talk = _talk;
            m_list = _list;
            m_NS = _list.Length;
            m_ss = 0;
            QRes = new PSConnector[] { _cnt };
            QSrc = new PSConnector[0];

        }

        // IPSSyncPoint:
        public override void Close()
        {
            CloseSP();
        }
        public override bool TestSources()
        {
            if (m_ss < m_NS)
                return true;
            else
            {
                Close();
                return false;
            }
        }
        public override void Work(int prId)
        {
                if (m_ss == m_NS)
                {
                    Close();
                    return;
                }
                long pos = m_list[m_ss].Offset;
                int Len = m_list[m_ss].Len;
                int Tag = m_list[m_ss].Tag;

                PSC3DBuf buf = (PSC3DBuf)QRes[0].GetSrcSpace();
                if (buf.LBuf < Len)
                    buf.Alloc(Len);
                buf.LSect = Len;
                buf.Pos = pos;
                buf.Tag = Tag;
                m_file.Seek(pos, System.IO.SeekOrigin.Begin);
                m_file.Read(buf.Buf, 0, Len);
                QRes[0].SetSrc();
                m_ss++;

                if (m_talk && prId == 0)
                {
                    // Progress is the share of entries done; for example, 3 of 12 entries with
                    // ProgressMax 100 gives 25. The long cast keeps the product from overflowing.
                    int q = (int)((long)m_ss * LogWin.Default.ProgressMax / m_NS);
                    if (q != m_qp)
                    {
                        LogWin.Default.SetProgress(q);
                        m_qp = q;
                    }
                    LogWin.Default.DoEvents();
                }
            }

        public override void Abort()
        {
            CloseSP();
        }
    }

    /// <summary>
    /// Splits a section's points into segments whose records touch set cells of AreaMap, which is
    /// indexed first by the cell of the record's second value and then by the cell of its first.
    /// </summary>
    internal class PSC3DReadPoints_CT
    {
        private BitArray [] AreaMap;
        private int ArrSH;
        private int NM;
        private PSRayInfo m_rays;
        private int m_DV;

        private PSUnpackSection m_pus = new PSUnpackSection();

        internal PSC3DReadPoints_CT(PSRayInfo rays, PSC3DHeader head, BitArray[] map, int nm)
        {
            AreaMap = map;
            NM = nm;
            // The shift ends up as 1 plus the number of doublings it takes NM to overflow to zero
            // or negative; the doubling runs on a copy, so NM itself keeps its value.
            ArrSH = 1;
            // For NM a power of two, such as 256, ArrSH becomes 24, so (a >> ArrSH) & (NM - 1)
            // takes the top 8 bits of an angle as its cell.
            int nmd = NM;
            while (nmd > 0)
            {
                ArrSH++;
                nmd <<= 1;
            }

            m_DV = head.GetVRes().IUnits;
            int apan0 = rays.Defl.APan;
            int amirr0 = rays.Defl.AMirr;
            m_pus.SetReadParams(m_DV, apan0, amirr0, 2);
            m_rays = rays;
        }



        /// <summary>
        /// buf.SD must already hold the unpacked section. Map records are 6 ints each: [6i+1] is
        /// the point count, [6i+2] the start angle and [6i+3] the second value. The record's end is
        /// read from the next record's start at [6i+8], so the map holds one record more than LMap.
        /// </summary>
        public bool Process(object _src, object _res)
        {
            PSC3DBuf buf = (PSC3DBuf)_src;
            PSPtsLine pLine = (PSPtsLine)_res;

            SectData pSD = buf.SD;
            int pNF = pSD.NF;
            int ProcNum = 0;
            bool Start = false;
            int ax = 0, ax0 = 0, is0 = 0;
            pLine.Realloc(pNF, 5000, m_DV);
            PSPtsLineItem item = new PSPtsLineItem();
            // is0 is the index of record i's first point; each record holds Map[6 * i + 1] points.
            for (int i = 0; i < pSD.LMap; is0 += pSD.Map[6 * i + 1], i++)
            {
                int aI0 = pSD.Map[6 * i + 2];
                int aI1 = pSD.Map[6 * i + 8];
                int aqx0 = pSD.Map[6 * i + 3];
                int qxx = (aqx0 >> ArrSH) & NM - 1;
                int axx0 = (aI0 >> ArrSH) & NM - 1;
                // axx1 is one past the end cell, and adding NM handles wraparound. Example with NM
                // 256: cells 250 to 3 give j from 250 to 259, which index 250–255 and then 0–3.
                int axx1 = ((aI1 >> ArrSH) + 1) & NM - 1;
                if (axx1 < axx0)
                    axx1 += NM;
                bool test = false;
                for (int j = axx0; (uint)j < (uint)axx1; j++)
                {
                    if (AreaMap[qxx][j & (NM - 1)])
                    {
                        test = true;
                        break;
                    }
                }
                if (!test)
                {
                    // A record that misses the area closes the open segment just before the
                    // record's first point.
                    if (Start)
                    {
                        item.NPts = is0 - item.Ind0;
                        item.X1 = ax;
                        pLine.Segs[ProcNum] = item;
                        Start = false;
                    }
                    continue;
                }

                if (Start)
                {
                    // nn is the record's angle step per point.
                    int nn = (aI1 - aI0) / pSD.Map[6 * i + 1];
                    // A record whose span is implausible ends one m_DV a point after its start.
                    if (nn < m_DV / 2 || nn > 2 * m_DV)
                        aI1 = aI0 + pSD.Map[6 * i + 1] * m_DV;
                    // A start more than one m_DV before the segment's start cell, or more than 4
                    // m_DV past it, closes the segment so the record begins a new one.
                    nn = aI0 - ax0;
                    if (nn < -m_DV || nn > 4 * m_DV)
                    {
                        item.NPts = is0 - item.Ind0;
                        item.X1 = ax;
                        pLine.Segs[ProcNum] = item;
                        Start = false;
                    }
                }

                if (!Start)
                {
                    ProcNum = pLine.NewSeg();
                    item.X0 = ax = aI0;
                    item.Y0 = aqx0;
                    item.Ind0 = is0;
                    // ax0 is aI0 rounded down, as unsigned, to a multiple of m_DV; for example,
                    // m_DV 100 and aI0 1234 give 1200.
                    ax0 = aI0 - (int)((uint)aI0 % m_DV);
                    Start = true;
                }
                // The segment now ends where this record ends.
                ax = aI1;
            }
            // A segment still open at the end of the map is stored too.
            if (Start)
            {
                item.NPts = is0 - item.Ind0;
                item.X1 = ax;
                pLine.Segs[ProcNum] = item;
            }
            return true;
        }
    }
}
