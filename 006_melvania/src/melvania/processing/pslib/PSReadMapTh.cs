/*
 * Handles unpacked sections for one thread. Each ProcSect call decodes the section into a reused
 * SectData. It then dispatches on the pass digit (tag/10%10) and the type digit (tag%10), together
 * with the constructor flags. With map-making on, type-3 sections add crosstalk sums to XT. Type-4
 * sections are summarised into a PSSectItem given to the parent, and they also feed second-head
 * segment statistics into SHStat. With EV-making on, pass-0 type-4 sections are turned into
 * per-row amplitude lines sent through the parent's AddEVLine. XT and SHStat build up across
 * calls; only ClearXT resets XT.
 */
using System;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.processing.pslib
{
    class PSReadMapTh : IPSProcSectTh
    {
        // events are defined in a v-place
        PSReadMapEv m_parent;
        PSUnpackSection m_pus = new PSUnpackSection();
        internal PSSecondHead SHStat = new PSSecondHead();

        internal PSReadMapTh(PSReadMapEv _parent, int _ntr, bool _makeMap, bool _makeEV) {
            m_parent = _parent;
            m_ntr = _ntr;
            m_MakeEV = _makeEV; m_MakeMap = _makeMap;

            int vstep = m_parent.VRes;
            // The final 2 matches the pair of ints per frequency that AddMapItem and MakeEV index
            // as 2*f and 2*f+1.
            m_pus.SetReadParams(vstep,
                m_parent.Rays.Defl.APan, m_parent.Rays.Defl.AMirr, 2);
            if(m_MakeEV) {
                m_evCS = _parent.EVPars;
                m_NY = m_evCS.GridRect.NY;
                // One row per grid line: column 0 holds an X coordinate and column 1 an amplitude,
                // both written by MakeEV.
                m_line = new int[m_NY,2];
            }
            if(m_MakeMap) {
                // Per global frequency: sum of X, sum of Y, sum of X²+Y², and the point count.
                m_xt = new double[m_parent.Rays.NFreq,4];
            }
        }
        internal double[,] XT { get { return m_xt; } }

        bool m_MakeMap, m_MakeEV;
        int m_ntr;      // number of the track (read from file if -1);
        
        // for EV
        IScanPicCS m_evCS;  // get this via event!
        int m_NY;
        int[,] m_line;       // result of make ev
        double[,] m_xt;
        SectData sd;

        public void ProcSect(int ord, long _pos, int tag, int len, byte[] buf) {
            // sd is reused between calls; Unpack only allocates it the first time.
            sd = m_pus.Unpack(sd, tag, len, buf);

            if(sd.NPts == 0) { // No data in the section, continue
                return;
            }

            // Tag digits, e.g. tag=1234: format 12 (used by the unpacker), pass ip=3, section type
            // it=4.
            int ip = tag / 10 % 10, it = tag % 10;
            int nf = sd.NF;
            PSRayInfo rays = m_parent.Rays;
            if(ip >= rays.NPass) { // if we skip this pass
                return;
            }

            // df is added to the section's local frequency index to reach the row in m_xt and the
            // argument to GetFCorr.
            int df, nfpass = rays.FreqsForPass(ip, out df);
            // A mismatch between the pass setup and the section aborts processing with an
            // exception.
            if(nfpass != nf)
                throw new Exception(String.Format(
                    "Wrong number of freqs: pass={0}, zendenix: {1}, c3d: {2}",
                     ip, nfpass, nf));

            // update XT
            if(m_MakeMap) {
                if(it == 3) {
                    AddXTalk(df, sd);
                } else if(it == 4) {
                    AddMapItem(rays, df, sd, ord, _pos, tag, len);
                }
            }
            if(m_MakeEV && it == 4 && ip == 0)
                MakeEV(rays, df, sd);
        }
        // Xtalk section must never exceed SeValidAmpl/2 !!!
        private void AddXTalk(int df, SectData sd) {
            int nf = sd.NF, np = sd.NPts, lpt = sd.LPt, lfr = sd.LFr;
            int ilp1 = np * lpt;
            int iffs = nf * lfr;
            int xg = (1 << 29), za;
            for(int ip = 0; ip < ilp1; ip += lpt) {
                za = sd.Pts[ip + iffs];    // ZA bit
                if(za >= -xg && za <= xg) { // Use point for statistics
                    for(int jj = 0; jj < nf; jj++) {
                        double px = sd.Pts[ip + lfr * jj];
                        double py = sd.Pts[ip + lfr * jj + 1];
                        m_xt[jj + df, 0] += px;
                        m_xt[jj + df, 1] += py;
                        m_xt[jj + df, 2] += px * px + py * py;
                        m_xt[jj + df, 3] += 1; // count points
                    }
                }
            }
        }
        /// <summary>
        /// The map holds six ints per entry and has lmp+1 entries. Offset 1 is a point count, 2 a
        /// mirror position, 3 a pan position, and 4 and 5 the values used for second-head segments;
        /// 6*i+8 is the next entry's mirror position.
        /// </summary>
        private void AddMapItem(PSRayInfo rays, int df, SectData sd, 
                                int ord, long _pos, int tag, int len) {
            int nf = sd.NF, np = sd.NPts, lpt = sd.LPt;
            int[] pts = sd.Pts;
            int[] map = sd.Map;
            int lmp = sd.LMap;
            PSSectItem sm = new PSSectItem();
            sm.Pos = _pos;
            sm.Len = len;
            sm.Tag = tag;
            sm.NPts = np;
            sm.WLen = sd.WL;
            sm.MirrStart = map[2];
            sm.MirrEnd = map[6 * lmp + 2];
            int mrkst = rays.Defl.MarkerStart, mrk1 = rays.Defl.MarkerEnd;
            // The unsigned difference tests mrkst <= map[2] < mrk1 with wraparound; with mrkst=100
            // and mrk1=200, 150 gives 50<100 (inside), while 50 gives a huge unsigned value
            // (outside).
            if((uint)(map[2] - mrkst) < (uint)(mrk1 - mrkst))
                sm.StartInsideMarker = true;
            sm.MarkerInfo = new int[0];
            
            // Z pass?
            int i0 = map[3], z0 = i0, j1 = map[2];
            int iz = 0;
            for(int i = 0; i < lmp; i++) {
                int j = map[6 * i + 8];
                // Counts entries whose mirror position falls below the previous one (unsigned),
                // i.e. how many times it wrapped past zero.
                if((uint)j < (uint)j1) iz += 1;
                j1 = j;
                int i1 = map[6 * i + 3];
                if(i1 - i0 < 0) i0 = i1;
                if(i1 - z0 > 0) z0 = i1;
            }
            // Get info about markers on this section
            double[] sumamp = new double[nf];
            double[] sumph = new double[nf];
            if(mrkst != mrk1) {
                int ncm = 0, nsc = 0;
                j1 = map[2];
                for(int i=0; i<lmp; i++) {
                    int j = map[6*i +8],
                        nj = map[6*i +1];
                    // A segment is sampled if either endpoint lies in the marker range. Its nj
                    // points step linearly from j1 by dj, and ncm counts the points of earlier
                    // segments, so (ncm+m)*lpt addresses the point.
                    if((uint)(j1-mrkst) < (uint)(mrk1-mrkst) || (uint)(j-mrkst) < (uint)(mrk1-mrkst)) {
                        int dj = (j - j1) / nj,
                            k= j1;
                        for(int m=0; m<nj; m++, k+=dj) {
                            bool inmark = (uint)(k - mrkst) < (uint)(mrk1-mrkst);
                            if(inmark) {
                                int icx = (ncm + m) * lpt, fj, fr;
                                for(int f = 0; f < nf; f++) {
                                    rays.GetFCorr(f + df).GetAmpDist(pts[icx+2*f], pts[icx+2*f+1],
                                                        out fj, out fr);
                                    sumamp[f] += fj;
                                    double fph = fr;
                                    // Before a phase is summed, it is passed to RFraction with the
                                    // running mean of earlier phases (0 for the first) and
                                    // 4294967296.0, the full 32-bit range.
                                    double avg = nsc == 0 ? 0 : sumph[f] / nsc;
                                    fph = MyMath.RFraction(fph, avg, 4294967296.0);
                                    sumph[f] += fph;
                                }
                                nsc++;
                            }
                        }
                    }
                    j1 = j;
                    ncm += nj;
                }
                if(nsc != 0)
                    SetMrk(sm, sumamp, sumph, nsc, nf);
            }
            sm.NZPass = iz;
            sm.PanMax = z0;
            sm.PanMin = i0;
            
            // Put tilt info into these atoms
            sm.TiltInfo = new int[0];
            // Extra is a chain of records whose length is at [iex] and type at [iex+1]. Each
            // EX_TILT record appends four ints to TiltInfo: the pan position of map entry [iex+2],
            // then [iex+4], [iex+5] and [iex+6].
            for(int iex=0; iex < sd.LExtra; ) {
                if(sd.Extra[iex+1] == SectData.EX_TILT) {
                    int nt = sm.TiltInfo.Length;
                    int jj;
                    int[] nex = new int[nt+4];
                    for(jj=0; jj<nt; jj++) nex[jj] = sm.TiltInfo[jj];
                    int kz = sd.Extra[iex+2];
                    nex[nt] = map[kz*6 + 3];
                    nex[nt+1] = sd.Extra[iex+4];
                    nex[nt+2] = sd.Extra[iex+5];
                    nex[nt+3] = sd.Extra[iex+6];
                    sm.TiltInfo = nex;
                }
                iex += sd.Extra[iex];
            }

            m_parent.AddSectItem(ord, sm);
            // Update 2-nd head statistics
            for(int mir = 0; mir<2; mir++) {
                int mirst = map[mir+2], pstart = map[mir+4];
                for(int i = 1; i<=lmp; i++) {
                    int j = i*6 + 2;
                    int mircur = map[j+mir];
                    int pend = map[j+mir+2];
                    if(pstart != 0 && pend != 0)
                        SHStat.AddSeg(mir, mirst, pstart, mircur, pend);
                    mirst = mircur;
                    pstart = pend;
                }
            }
        }
        /// <summary>
        /// MarkerInfo holds the point count, then a rounded mean amplitude and mean phase per
        /// frequency; nf=2 gives 5 ints.
        /// </summary>
        private void SetMrk(PSSectItem sm, double[] samp, double[] sph, int nmpt, int nf) {
            if(nmpt == 0) return;
            int[] mark = new int[1 + 2 * nf];
            mark[0] = nmpt;
            for(int i=0; i<nf; i++) {
                mark[1+i*2] = MyMath.IRound(samp[i]/nmpt);
                mark[2+i*2] = MyMath.IRound(sph[i] / nmpt);
            }
            sm.MarkerInfo = mark;
        }
        // Functions for external line info
        internal void ClearXT() {
            // Only usable when built with makeMap, since m_xt is null otherwise.
            for(int i=0; i<m_xt.GetLength(0); i++) {
                for(int j=0; j<m_xt.GetLength(1); j++)
                    m_xt[i,j] = 0;
            }
        }
        internal double[] GetHFStat() {
            // Returns null until a format-12 section has been unpacked, and whenever the current
            // reader is another format.
            PSReadSectV12 reader = m_pus.Reader as PSReadSectV12;
            if(reader == null) return null;
            return reader.HFStat;
        }

        // Add amplitude line calculated from sect to the
        // event
        private void MakeEV(PSRayInfo rays, int df, SectData sd) {
            int nf = sd.NF, np = sd.NPts, lpt = sd.LPt;
            int[] pts = sd.Pts;
            PSFCorr fc = rays.GetFCorr(df + nf - 1);    // use amplitude of the last freq
            double lastypp = 0;
            double lastfrn = 0;
            int lastamp = 0;
            int lasti = 0;
            bool lasttd = false;
            int iopen = 0, ilast = 0;
            int[] map = sd.Map;
            int lmp = sd.LMap * 6;
            for(int i = 0, nn = 0; i < lmp; i += 6) {
                int mst = map[i + 2];
                int p0 = map[i + 3];
                int ap = map[i + 1];
                // Per-point steps in mirror and pan, from this entry toward the next, using
                // integer division by the point count.
                int dx = (map[i + 8] - mst) / ap;
                int dy = (map[i + 9] - p0) / ap;
                for(int ja = 0; ja < ap; ja++) {
                    double px, py;
                    bool isok = m_evCS.GetXYF(p0, mst, out px, out py);
                    p0 += dy;
                    mst += dx;
                    if(!isok) {             // error in xy
                        if(ilast > iopen)
                            m_parent.AddEVLine(m_line, iopen, ilast);
                        iopen = ilast = 0;
                        lasttd = false;
                        nn += lpt;
                        continue;
                    }
                    int i1 = (int)py;
                    // The last frequency's pair sits at offsets 2*nf-2 and 2*nf-1 in the point.
                    int curamp = fc.GetPtAmp(pts[nn + 2 * nf - 2], pts[nn + 2 * nf - 1]);
                    if(curamp < 0)
                        throw new Exception("Negative amplitude in ReadMap");
                    if(lasttd) {                // have previous data?
                        if(Math.Abs(px - lastypp) >= 6) { // if X-cut, new line
                            if(ilast != iopen)
                                m_parent.AddEVLine(m_line, iopen,ilast);
                            iopen = ilast = 0;
                        } else {                //interpolate
                            if(lasti != i1) { // use lastypp/lastfrn for interpolate
                                int i2 = Math.Min(lasti, i1) + 1;
                                int i3 = Math.Max(lasti, i1);
                                for(int jj = i2; jj <= i3; jj++) {
                                    double py2 = lastamp + (curamp - lastamp) * (jj - lastfrn) / (py - lastfrn);
                                    m_line[jj,0] = (int)lastypp;
                                    m_line[jj,1] = (int)py2;
                                    if(m_line[jj,1] < 0)
                                        throw new Exception("Negative amplitude in ReadMap");
                                }
                                // An empty range (iopen == ilast) is restarted at the newly filled
                                // rows; otherwise it is widened.
                                if(iopen == ilast) {
                                    iopen = i2; ilast = i3 + 1;
                                } else {
                                    iopen = Math.Min(iopen, i2);
                                    ilast = Math.Max(ilast, i3 + 1);
                                }
                            }
                        }
                    }
                    lasttd = true;
                    lastamp = curamp;
                    lastypp = px;
                    lastfrn = py;
                    lasti = i1;
                    nn += lpt;
                }
            }
            // Flushes the line still open after the last point.
            if(ilast != iopen)
                m_parent.AddEVLine(m_line, iopen, ilast);
        }
    }
}
