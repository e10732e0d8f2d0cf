/*
 * Filters resolved scan points line by line, setting rejection bits in each point's Flag for
 * amplitude, distance, masks, steep neighbour slopes, wide gaps and small connected areas, then
 * passes finished lines to downstream processors. Process trims each incoming line to the Angles
 * window, copies it into the m_pts buffer and runs the amplitude/distance and neighbour filters.
 * SetSmallAreas labels connected points through a union-find table (AreaMap, SArea, NpArea) with a
 * free list. When the buffer fills, FlushLine tests the oldest line's area, shifts the buffer,
 * counts Stat and hands the line to every added processor; DoClose drains the rest. SetParams must
 * come before SetSRes, which derives the gap sizes from it, and SetSRes and SetAngles must come
 * before Process.
 */
using System;

using melvania.processing.mflib.common;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.processing.mflib.resolve
{
    public class MFFiltering: MFProcessResolvedPoints
    {
        /// <summary>
        /// Buffer of the most recent lines: index 0 is the oldest, and m_curline is the number of
        /// lines held.
        /// </summary>
        MFResolvedPtsLine[] m_pts;
        MFFiltersParams m_parm;

        double m_sres;	// square of linear resolution
        double m_hres;	// pixel size on horizontal angle axis
        double m_vres;	// pixel size on vertical angle axis
        double m_wgap;	// maximum "wide crak" gat in mm
        double m_hgap;	// m_wgap in pixels (horiz.)
        double m_vgap;	// m_wgap in pixels (vertical)

        MFProcessResolvedPoints[] m_proc;
        /// <summary>
        /// Defaults to 20 lines; SetSRes raises it to m_hgap + 10 when the gap window needs more
        /// lines to look back over.
        /// </summary>
        int m_nline = 20;

        BitMask m_userMask;
        IScanPicCS m_userCS;
        BitMask m_expressMask;
        IScanPicCS m_expressCS;

        int[] Angles;
        int m_curline = 0;				// current line number

        /// <summary>
        /// One row per buffered line, parallel to m_pts: for each point, the area id it was
        /// labelled with, or -1 if it is export-rejected.
        /// </summary>
        int[][] map;				// map small areas
        double[] SArea;			// square of areas
        int[] AreaMap;			// Area id map. id>=0 -reference for id
        // id<0 - pointer to next free id (~id)
        int[] NpArea;			// number of points in area = -nppix for free id
        int _freearea;			// first area in free list (-1 if free list is empty)
        int _narea;				// total number of areas.

        /// <summary>
        /// Shifted down by one in FlushLine as the buffer moves, so it keeps indexing the same
        /// line.
        /// </summary>
        int m_lastsmall = -1;			// last line, where small areas are marked
        bool WideCracks = true;
        int MinStep;			// minimum line (frame) for WideCracks =0
        // m_hgap for WideCracks=0 in frames

        int[] Stat;			// statistics by masks

        /// <summary>
        /// A Dist difference above this between neighbours is treated as a break: the neighbours
        /// get FL_WCRACK, and FL_JUMP or FL_BRANCH is set.
        /// </summary>
        const double DL_Max = 80000;	// maximum jump in height for branch (mcm);

        //*********************** Constructors *****************************
        public
            MFFiltering()
        {
            // Default parameters let the filters run even if SetParams is never called.
            m_parm = new MFFiltersParams();
            m_proc = new MFProcessResolvedPoints[0];
            m_pts = new MFResolvedPtsLine[m_nline];
            map = new int[m_nline][];
            m_curline = 0;
            m_lastsmall = -1;

            // Initialize
            _narea = 5000;
            SArea = new double[_narea];
            NpArea = new int[_narea];
            AreaMap = new int[_narea];
            // Builds the free list: slot i stores ~(i+1), so the chain runs 0, 1, 2 and so on; the
            // last slot stores 0, and ~0 = -1 ends the list.
            _freearea = 0;
            for (int i = 0; i < _narea; ++i)
                AreaMap[i] = ~(i + 1);
            AreaMap[_narea - 1] = 0;

            // One counter per flag bit, filled in FlushLine.
            Stat = new int[MFMakePictureParams.BitMasks.Length];
        }
        //********************** expand **********************************
        // Expand area containers
        public void
            expand()
        {
            // Grows by half: 5000 slots become 7500.
            int newsize = (int)(_narea * 1.5);
            double[] newsarea = new double[newsize];
            int[] newnparea = new int[newsize];
            int[] newareamap = new int[newsize];
            for (int i = 0; i < _narea; i++)
            {
                newsarea[i] = SArea[i];
                newnparea[i] = NpArea[i];
                newareamap[i] = AreaMap[i];
            }
            // GetNewArea calls this only when the free list is empty, so all old slots are in use
            // and the new slots _narea..newsize-1 form the whole new free list.
            for (int i = _narea; i < newsize; i++)
            {
                newareamap[i] = ~(i + 1);
            }
            newareamap[newsize - 1] = 0;
            _freearea = _narea;
            SArea = newsarea;
            NpArea = newnparea;
            AreaMap = newareamap;
            _narea = newsize;
        }
        //************************ AddProcessor *****************************
        public void
            AddProcessor(MFProcessResolvedPoints _proc)
        {
            int i;
            int nproc = m_proc.Length;
            // The array is copied into one that is one slot longer, so processors keep the order
            // in which they were added; FlushLine feeds them in that order.
            MFProcessResolvedPoints[] newproc = new MFProcessResolvedPoints[nproc + 1];
            for (i = 0; i < nproc; i++) newproc[i] = m_proc[i];
            newproc[nproc] = _proc;
            m_proc = newproc;
        }
        //************************ SetParams *****************************
        public void
            SetParams(MFFiltersParams parm)
        {
            // A null argument resets to defaults.
            m_parm = parm == null ? new MFFiltersParams() : parm.Copy();
            // Converts GapWidth to 32-bit angle units, where 2^32 units span 360*60 of GapWidth's
            // unit. For example, GapWidth 1 gives 2^32/21600, about 198841.
            m_wgap = m_parm.GapWidth * Math.Pow(2, 32) / (360 * 60);
            //  main square always 1 - all conversions created in MFTimeParam
            m_sres = 1;
        }
        //****************************** SetMask ***************************************
        public void
            SetUserMask(BitMask _mask, IScanPicCS _cs)
        {
            m_userCS = _cs;
            m_userMask = _mask;
        }
        //******************************* SetExpressMask ********************************
        public void
            SetExpressMask(BitMask _mask, IScanPicCS _cs)
        {
            m_expressCS = _cs;
            m_expressMask = _mask;
        }
        //****************************** SetSRes **********************************
        public void
            SetSRes(double hres, double vres)
        {
            m_hres = hres;
            m_vres = vres;
            // Pixel area in squared units of 360*60/2^32 per angle unit. FlushLine divides MinArea
            // by it to compare against SArea sums.
            m_sres = hres * vres * MyMath.sqr(360.0 * 60 / Math.Pow(2, 32));
            // A zero gap turns the gap logic off. A gap narrower than one pixel zeroes m_wgap, so
            // SetAngleFilters skips SetGap. Otherwise half-gap radii in pixels are set, e.g.
            // m_wgap 198841 with hres 19884 gives m_hgap of about 5.
            if (m_wgap == 0)
                WideCracks = false;
            else if (m_wgap < Math.Max(hres, vres))
            {
                WideCracks = true;
                m_wgap = 0;
            }
            else
            {
                m_hgap = m_wgap / hres / 2;
                m_vgap = m_wgap / vres / 2;
            }
            // Rebuilding the buffers discards any buffered lines, so this must happen before
            // Process. For example, m_hgap 12.7 gives m_nline 22.
            if (m_hgap > 10)
            {
                m_nline = (int)m_hgap + 10;
                m_pts = new MFResolvedPtsLine[m_nline];
                map = new int[m_nline][];
            }
        }
        //***************************** Process **************************
        public override void
            Process(MFResolvedPtsLine pts)
        {
            // Once every downstream processor reports complete, input is ignored.
            if (IsComplete)
                return;
            int lpts = pts.LPts;
            MFResolvedPoint[] ppts = pts.Points;

            // The cast to uint gives the unsigned span of Angles[2]..Angles[3], so a window that
            // wraps past the 32-bit limit still has a positive width.
            double d = (uint)(Angles[3] - Angles[2]);
            double d1 = Angles[2] - pts.X0;

            // Column range covering the window, widened by one point before and two after, then
            // clamped. Example: X0 0, DX 10, Angles[2] 100, Angles[3] 200 gives d1 100, b 9, e 22.
            int b = MyMath.IRound(d1 / pts.DX) - 1;
            int e = MyMath.IRound((d1 + d) / pts.DX) + 2;

            if (b < 0) b = 0;
            if (e > lpts) e = lpts;

            bool valid = false;
            bool inscan = true;
            // phi is AY minus Angles[0] taken as unsigned, so points below Angles[0] wrap to large
            // values and fail phi < dphi.
            uint dphi = (uint)(Angles[1] - Angles[0]);
            int i;
            uint phi;

            for (i = b; i < e; i++)
            {
                // Points with zero Amp or zero AY take no part in either test.
                if (ppts[i].Amp == 0) continue;
                if (ppts[i].AY == 0) continue;
                phi = (uint)(ppts[i].AY - Angles[0]);
                if (phi < dphi)
                    valid = true;
                // inscan stays true only if every nonzero point lies at least 1000000 units past
                // the window end and no more than about half a turn beyond it.
                if (phi < dphi + 1000000 || phi > dphi / 2 + 2147483648)
                    inscan = false;
            }
            // A line with no point in the AY window is dropped. If lines are already buffered and
            // this line lies past the window, the scan is treated as finished.
            if (!valid)
            {
                if (m_curline > 0 && inscan)
                    EndProcess();
                return;
            }

            lpts = e - b;
            // The map row and the line object are reused when they are large enough, which avoids
            // reallocating for each line.
            if (map[m_curline] == null || map[m_curline].Length < lpts)
                map[m_curline] = new int[lpts];

            if (m_pts[m_curline] == null)
                m_pts[m_curline] = new MFResolvedPtsLine(lpts, pts.X0, pts.DX);
            else
                m_pts[m_curline].Realloc(lpts, pts.X0, pts.DX);

            MFResolvedPoint[] newppts = m_pts[m_curline].Points;

            for (i = 0; i < lpts; i++)
                newppts[i] = ppts[i + b];

            // Amplitude/distance flags are set on the new line first, because SetAngleFilters then
            // judges the previous line against it; the neighbour test for a line therefore runs
            // one line late.
            SetAmpDistFilters();
            SetAngleFilters();

            // When the buffer is full, the oldest line is flushed; EndProcess follows if the
            // downstream processors are all complete.
            m_curline++;
            if (m_curline == m_nline && FlushLine())
                EndProcess();
        }
        //***************************** SetAmpDistFilters **********************************
        void
            SetAmpDistFilters()
        {
            MFResolvedPtsLine pts = m_pts[m_curline];
            MFResolvedPoint[] ppts = pts.Points;
            int lpts = pts.LPts;

            for (int i = 0; i < lpts; i++)
            {
                int f = ppts[i].Flag;
                // Bit 2 marks a valid point. Only valid points are filtered.
                if ((f & 2) != 0)
                {	// Valid point
                    // Amp is scaled by 65536 before it is compared with AMin/AMax.
                    double amp = ppts[i].Amp / 65536.0;
                    double dist = ppts[i].Dist;
                    // Bits set: 128 below AMin, 256 above AMax, 512 below DMin, 1024 above DMax,
                    // and 32 inside the user mask.
                    if (amp < m_parm.AMin)
                        f |= 128;
                    if (amp > m_parm.AMax)
                        f |= 256;
                    if (dist < m_parm.DMin)
                        f |= 512;
                    if (dist > m_parm.DMax)
                        f |= 1024;
                    if (m_userMask != null)
                    {
                        int x, y;
                        bool inscan = m_userCS.GetXY(ppts[i].AY, ppts[i].AX, out x, out y);
                        if (inscan && m_userMask[x, y])
                            f |= 32;
                    }
                    if (m_expressMask != null)
                    {
                        int x, y;
                        bool inscan = m_expressCS.GetXY(ppts[i].AY, ppts[i].AX, out x, out y);
                        // A point outside the express coordinate system, or masked there, is
                        // zeroed with flag 0, so every later step treats it as invalid.
                        if (!inscan || m_expressMask[x, y])
                        {
                            ppts[i].Amp = ppts[i].Dist = 0;
                            f = 0;
                        }
                    }
                    // Recomputes FL_SMALLREJ from the flags set so far.
                    f = AddExportMask(f, m_parm);
                    ppts[i].Flag = f;
                }
            }
        }
        //******************************* SetAngleFilters **********************************
        void
            SetAngleFilters()
        {
            // Needs the next line, so it works on the previous line (ptsc), using the new line
            // (ptsn) and the one before (ptsp, absent for the first).
            if (m_curline == 0)
                return;
            MFResolvedPtsLine ptsp = (m_curline == 1) ? null : m_pts[m_curline - 2];
            MFResolvedPtsLine ptsc = m_pts[m_curline - 1];
            MFResolvedPtsLine ptsn = m_pts[m_curline];

            MFResolvedPoint[] pptsp = (ptsp == null) ? null : ptsp.Points;
            MFResolvedPoint[] pptsc = ptsc.Points;
            MFResolvedPoint[] pptsn = ptsn.Points;

            int LPts = ptsc.LPts;
            const double RAD32 = Math.PI / (1L << 31);
            // RAD32 turns 32-bit angle units into radians (2^31 units = pi). tandd is the largest
            // Dist change allowed per angle unit: at IncidenceAngle 45, Dist 10000000 and a step
            // of 100000 units, it allows about 1463.
            double tand = Math.Tan((90 - m_parm.IncidenceAngle) * Math.PI / 180) * RAD32;

            for (int i = 0; i < LPts; i++)
                if ((pptsc[i].Flag & 2) != 0)
                {
                    double dc = pptsc[i].Dist;
                    double tandd = dc * tand;	// Maximum Delta 
                    bool jump = false;
                    int cx = pptsc[i].AX;
                    int cy = pptsc[i].AY;

                    // Left neighbour in the same line. With WideCracks, both points of a break get
                    // FL_WCRACK; otherwise only the weaker-amplitude one does. FL_JUMP marks the
                    // horizontal break that SetSmallAreas and SetGap read.
                    if (i > 0 && (pptsc[i - 1].Flag & 2) != 0)
                    {
                        double dl = Math.Abs(pptsc[i - 1].Dist - dc);
                        if (dl > DL_Max)
                        {	// This is a branch
                            if (WideCracks)
                            {
                                pptsc[i].Flag |= MFResolvedPoint.FL_WCRACK;
                                pptsc[i - 1].Flag |= MFResolvedPoint.FL_WCRACK;
                            }
                            else if (pptsc[i].Amp < pptsc[i - 1].Amp)
                                pptsc[i].Flag |= MFResolvedPoint.FL_WCRACK;
                            else
                                pptsc[i - 1].Flag |= MFResolvedPoint.FL_WCRACK;
                            pptsc[i].Flag |= MFResolvedPoint.FL_JUMP;
                        }
                        // Slope test against the AX step. Later neighbour tests are skipped once a
                        // jump is found.
                        int d1 = MyMath.IAbs(pptsc[i - 1].AX - cx);
                        if (d1 > MinStep && dl > tandd * d1)
                            jump = true;
                    }

                    // Same column in the next line. The break is recorded as FL_BRANCH on the
                    // next-line point, and the slope uses the AY step.
                    if ((pptsn[i].Flag & 2) != 0)
                    {
                        double dl = Math.Abs(pptsn[i].Dist - dc);
                        if (dl > DL_Max)
                        {	// This is a branch
                            if (WideCracks)
                            {
                                pptsc[i].Flag |= MFResolvedPoint.FL_WCRACK;
                                pptsn[i].Flag |= MFResolvedPoint.FL_WCRACK;
                            }
                            else if (pptsc[i].Amp < pptsn[i].Amp)
                                pptsc[i].Flag |= MFResolvedPoint.FL_WCRACK;
                            else
                                pptsn[i].Flag |= MFResolvedPoint.FL_WCRACK;
                            pptsn[i].Flag |= MFResolvedPoint.FL_BRANCH;
                        }
                        if (!jump)
                        {
                            int d1 = MyMath.IAbs(pptsn[i].AY - cy);
                            if (d1 > MinStep && dl > tandd * d1)
                                jump = true;
                        }
                    }

                    if (!jump && i < LPts - 1 && (pptsc[i + 1].Flag & 2) != 0)
                    {
                        double dl = Math.Abs(pptsc[i + 1].Dist - dc);
                        int d1 = MyMath.IAbs(pptsc[i + 1].AX - cx);
                        if (d1 > MinStep && dl > tandd * d1)
                            jump = true;
                    }

                    if (!jump && pptsp != null && (pptsp[i].Flag & 2) != 0)
                    {
                        double dl = Math.Abs(pptsp[i].Dist - dc);
                        if (!jump)
                        {
                            int d1 = MyMath.IAbs(pptsp[i].AY - cy);
                            if (d1 > MinStep && dl > tandd * d1)
                                jump = true;
                        }
                    }

                    // A slope above the incidence limit towards any checked neighbour sets
                    // FL_CIRRUS.
                    if (jump)
                        pptsc[i].Flag |= MFResolvedPoint.FL_CIRRUS;
                }

            // With a gap in use, the newest line gets gap marks, and area labelling waits about
            // m_hgap lines so later gap marks reach a line before it is labelled. For example,
            // m_hgap 5.3 labels line m_curline-5.
            if (m_wgap != 0)
            {
                SetGap(m_curline);
                SetSmallAreas(m_curline - (int)(m_hgap + 0.5));
                return;
            }
            SetSmallAreas(m_curline - 1);
        }
        //************************ SetSmallAreas ***************************
        void
            SetSmallAreas(int p)
        {
            // Each line is labelled at most once, in order; m_lastsmall records the last labelled
            // line.
            if (p < 0 || p <= m_lastsmall)
                return;
            m_lastsmall = p;

            int[] map = this.map[p];
            int[] mapp = (p == 0) ? null : this.map[p - 1];
            MFResolvedPoint[] pptsp = (p == 0) ? null : m_pts[p - 1].Points;
            MFResolvedPoint[] ppts = m_pts[p].Points;
            int lpts = m_pts[p].LPts;
            for (int i = 0; i < lpts; i++)
            {
                int f = ppts[i].Flag;
                // Rechecks export rejection with flags added since SetAmpDistFilters, such as
                // FL_CIRRUS and FL_WCRACK.
                f = AddExportMask(f, m_parm);
                ppts[i].Flag = f;
                if ((f & MFResolvedPoint.FL_SMALLREJ) != 0)
                    map[i] = -1;
                else
                {
                    int aold = -1;
                    // A point joins its left neighbour's area unless FL_JUMP separates them, and
                    // the upper neighbour's area unless FL_BRANCH does.
                    if (i > 0 && ((f & MFResolvedPoint.FL_JUMP) == 0))
                    {
                        int left = map[i - 1];
                        if (left >= 0)
                            aold = RefArea(left);
                    }
                    int aoldp = -1;
                    if (mapp != null && (f & MFResolvedPoint.FL_BRANCH) == 0)
                    {
                        int upper = mapp[i];
                        if (upper >= 0)
                            aoldp = RefArea(upper);
                    }
                    // When both neighbours have different root areas, the upper root is linked
                    // under the left one.
                    if (aold < 0)
                        aold = aoldp;
                    else if (aoldp >= 0 && aold != aoldp)
                        CombineAreas(aold, aoldp);

                    if (aold < 0)
                        aold = GetNewArea();
                    map[i] = aold;
                    // Each point adds the absolute sine of its AX angle, through MyMath.Sin32, to
                    // the area's weighted size. NpArea counts points labelled with this exact id,
                    // not with its root.
                    AddPointToArea(aold, Math.Abs(MyMath.Sin32(ppts[i].AX)));
                }
            }
        }
        //******************************** SetGap ***********************************
        void
            SetGap(int p)	// Line 
        {
            MFResolvedPoint[] ppts = m_pts[p].Points;
            int lpts = m_pts[p].LPts;

            // For each valid point, two half-elliptic windows with radii m_hgap lines by m_vgap
            // columns are scanned back over earlier lines.
            for (int i = 0; i < lpts; i++)
            {
                int f = ppts[i].Flag;
                if ((f & 2) != 0)
                {
                    bool path = (f & MFResolvedPoint.FL_BRANCH) != 0;
                    // Branch window: a point with FL_BRANCH spreads FL_WCRACK over valid points in
                    // the window, and a point with a branch point just below it in the window gets
                    // FL_WCRACK itself. Example: m_hgap 4, m_vgap 2, j 1 gives dj 1.
                    for (int j = 0; j <= p && j < m_hgap + 0.5; j++)
                    {
                        int jl = p - j;
                        int dj = (int)(Math.Sqrt(m_hgap * m_hgap - (j - 0.5) * (j - 0.5)) / m_hgap * m_vgap);
                        for (int k = i - dj; k <= i + dj; k++)
                        {
                            if (k < 0 || k >= lpts) continue;
                            if (path && (m_pts[jl].Points[k].Flag & 2) != 0)
                                m_pts[jl].Points[k].Flag |= MFResolvedPoint.FL_WCRACK;
                            if (j != 0 && (m_pts[jl + 1].Points[k].Flag & 2) != 0 &&
                                (m_pts[jl + 1].Points[k].Flag & MFResolvedPoint.FL_BRANCH) != 0)
                                f |= MFResolvedPoint.FL_WCRACK;
                        }
                    }

                    path = (f & MFResolvedPoint.FL_JUMP) != 0;
                    // Jump window: the same, but using FL_JUMP on the column to the right (k+1),
                    // with rounded widths, e.g. dj 2 at j 0 for the numbers above.
                    for (int j = 0; j < p && j < m_hgap; j++)
                    {
                        int jl = p - j;
                        int dj = (int)(Math.Sqrt(m_hgap * m_hgap - j * j) / m_hgap * m_vgap + 0.5);
                        for (int k = i - dj; k < i + dj; k++)
                        {
                            if (k < 0 || k >= lpts) continue;
                            if (path && k != i + dj && (m_pts[jl].Points[k].Flag & 2) != 0)
                                m_pts[jl].Points[k].Flag |= MFResolvedPoint.FL_WCRACK;
                            if (k != lpts - 1 && (m_pts[jl].Points[k + 1].Flag & 2) != 0 &&
                                (m_pts[jl].Points[k + 1].Flag & MFResolvedPoint.FL_JUMP) != 0)
                                f |= MFResolvedPoint.FL_WCRACK;
                        }
                    }
                    ppts[i].Flag = f;
                }
            }
        }
        //********************************** GetNewArea **************************************
        int GetNewArea()
        {
            // Pops the head of the free list, expanding first when it is empty. A self-reference
            // marks the new id as a root with zeroed counters.
            if (_freearea < 0)
                expand();
            int rc = _freearea;
            _freearea = ~AreaMap[rc];
            AreaMap[rc] = rc;
            NpArea[rc] = 0;
            SArea[rc] = 0.0;
            return rc;
        }
        //********************************* AddPointToArea **********************************
        void
            AddPointToArea(int ar, double cf)
        {
            NpArea[ar]++;
            SArea[ar] += cf;
        }

        //*********************************** RefArea **************************************
        int
            RefArea(int x)
        {
            // Returns reference for area x
            int ax = AreaMap[x];
            // A negative entry is a free-list link, so reaching it means the id has already been
            // released.
            if (ax < 0)
                throw new Exception("Reference to free block");
            if (ax == x)
                return x;
            // Path compression: for a chain 3→5→7 with 7 as the root, RefArea(3) relinks 3
            // straight to 7, and any SArea still held on 3 moves to 7.
            int ay = RefArea(ax);
            if (ay == ax)
                return ax;
            if (SArea[x] != 0)
            {	// Removing link
                SArea[ay] += SArea[x];
                SArea[x] = 0;
            }
            return AreaMap[x] = ay;
        }
        //********************************* CombineAreas *************************************
        void
            CombineAreas(int m, int s)
        {
            // Both arguments are roots returned by RefArea, so the size moves wholly into m, and s
            // becomes a link to m.
            SArea[m] += SArea[s];
            SArea[s] = 0;
            AreaMap[s] = m;
        }
        //******************************** RemovePointFromArea *******************************
        void
            RemovePointFromArea(int s)
        {
            // When the last point labelled with this id leaves, the id is pushed onto the free
            // list as ~_freearea.
            if ((--NpArea[s]) != 0)
                return;
            AreaMap[s] = ~_freearea;
            _freearea = s;
        }
        //************************** DoClose *********************************
        public override void
            DoClose()
        {
            // Labels any lines still held back by the gap delay before flushing.
            for (; m_lastsmall < m_curline - 1; )
                SetSmallAreas(m_lastsmall + 1);

            // Flushing runs until no line is left. FlushLine skips area testing when only one line
            // remains.
            for (; m_curline > 0; )
            {
                if (FlushLine())
                    break;
            }
            // Downstream processors are closed only after every remaining line has been sent.
            foreach (MFProcessResolvedPoints proc in m_proc)
                proc.EndProcess();
        }
        //*************************** FlushLine **********************************
        public bool
            FlushLine()
        {
            // Emits the oldest buffered line, index 0.
            if (m_curline == 0)
                return false;
            MFResolvedPtsLine ln = m_pts[0];
            int lpts = ln.LPts;
            MFResolvedPoint[] lppts = ln.Points;
            int[] lmap = map[0];

            if (m_curline != 1)
            {
                // MinArea is converted to the units of SArea.
                double minsqm = m_parm.MinArea / m_sres;
                for (int i = 0; i < lpts; i++)
                {
                    // Points already marked small, and points with no area, are skipped.
                    if ((lppts[i].Flag & MFResolvedPoint.FL_TESTED) != 0)
                        continue;
                    int x = lmap[i];
                    if (x < 0)
                        continue;
                    if ((lppts[i].Flag & MFResolvedPoint.FL_SMALLREJ) != 0)
                        throw new Exception("Attempt to set SmallArea to Non-export point");
                    // Reads the whole area total before removing the point, so the size includes
                    // every line labelled so far. A small area gets FL_TESTED, and FL_SMALLREJ
                    // only if bUseMinArea is set.
                    double a = SArea[RefArea(x)];
                    RemovePointFromArea(x);
                    if (a < minsqm)
                    {
                        lppts[i].Flag |= MFResolvedPoint.FL_TESTED;
                        if (m_parm.bUseMinArea)
                            lppts[i].Flag |= MFResolvedPoint.FL_SMALLREJ;
                    }
                }
            }

            // Shifts the buffer down and puts the emitted line's objects in the freed last slot,
            // where Process reuses them.
            int j;
            for (j = 1; j < m_curline; j++)
            {
                m_pts[j - 1] = m_pts[j];
                map[j - 1] = map[j];
            }
            m_pts[m_curline - 1] = ln;
            map[m_curline - 1] = lmap;


            m_lastsmall--;

            // calculate statistic
            int nf = Stat.Length;
            // Adds each flag bit j of every point, for bits below Stat.Length, to Stat[j].
            for (int i = 0; i < ln.LPts; i++)
            {
                int f = ln.Points[i].Flag;
                for (j = 0; j < nf; j++)
                {
                    if ((f & 1) != 0) Stat[j]++;
                    f >>= 1;
                }
            }
            foreach (MFProcessResolvedPoints proc in m_proc)
                proc.Process(ln);
            m_curline--;
            // True once MFProcess.IsArrayComplete reports the downstream processors complete.
            return MFProcess.IsArrayComplete(m_proc);

        }
        //************************ AddExportMask ***********************************
        public static int AddExportMask(int f, MFFiltersParams parm)
        {
            // rc is the rejected result. FL_SMALLREJ is cleared first, so it is recomputed fresh
            // each time: it is set if the point is not accepted, if any enabled rejection flag is
            // present, or if FL_MARGIN is present.
            int rc = f | MFResolvedPoint.FL_SMALLREJ;
            f &= ~MFResolvedPoint.FL_SMALLREJ;
            if ((f & MFResolvedPoint.FL_ACEPTED) == 0)
                return rc;
            if (parm.bUseAMax && ((f & MFResolvedPoint.FL_AMP1) != 0))
                return rc;
            if (parm.bUseAMin && ((f & MFResolvedPoint.FL_AMP0) != 0))
                return rc;
            if (parm.bUseCtrData && ((f & MFResolvedPoint.FL_CUSTOMREJ) != 0))
                return rc;
            if (parm.bUseDMax && ((f & MFResolvedPoint.FL_DIST1) != 0))
                return rc;
            if (parm.bUseDMin && ((f & MFResolvedPoint.FL_DIST0) != 0))
                return rc;
            if (parm.bUseGaps && ((f & MFResolvedPoint.FL_WCRACK) != 0))
                return rc;
            if (parm.bUseIncAngle && ((f & MFResolvedPoint.FL_CIRRUS) != 0))
                return rc;
            if (parm.bUseMinArea && ((f & MFResolvedPoint.FL_TESTED) != 0))
                return rc;
            if (parm.bUseUserMask && ((f & MFResolvedPoint.FL_USERREJ) != 0))
                return rc;
            if (parm.bUseContrAmp && ((f & MFResolvedPoint.FL_REAMPREJ) != 0))
                return rc;
            if ((f & MFResolvedPoint.FL_MARGIN) != 0)
                return rc;

            return f;
        }
        //**************************** SetAngles ******************************
        public void
            SetAngles(int p0, int p1, int p2, int p3)
        {
            // p0 and p1 bound the AY window that Process tests; p2 and p3 bound the column window
            // it keeps.
            Angles = new int[4] { p0, p1, p2, p3 };
        }
        //************************************ Abort ***********************************
        public override void
            Abort()
        {
            // Forwards the abort and drops the processor list.
            if (m_proc != null)
            {
                foreach (MFProcessResolvedPoints proc in m_proc)
                    proc.Abort();
                m_proc = null;
            }
        }
    }
}
