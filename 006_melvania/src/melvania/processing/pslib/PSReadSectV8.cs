/*
 * Fills a SectData from one format-8 section. The point words carry the decoded phases in their
 * upper 16 bits, and the per-point encoder angles are kept in a temporary array. The map gets one
 * record for every 32 points, each holding that record's count and the angles of its first point.
 * An extra record after the last one holds the end angles that readers of the map take as the
 * final record's end.
 */
using System;
using melvania.lib.Gen;
using norlania.lib.math;

namespace melvania.processing.pslib
{
        /// <summary>
        /// Reads format-8 sections: an 8-word header (route point count first), the read
        /// parameters of the encoders, the phases, the base phase and the motors in words 8 to
        /// 11 (word 15 holds the new-format code), then a bit stream of route points, each
        /// spread over 14 points with angles interpolated between route points.
        /// </summary>
        class PSReadSectV8 : PSReadSect
        {
            const int POINTS_PER_SECT = 14;
            const int NCFIRSTWORDS = 16;
            const int NCFORMATCODE1 = 0x12345678;
            const double AMP_CF = 1.6, PH0_CF = .025;

            /// <summary>
            /// These are defaults until SetReadParams runs; m_vstep is added to the last point's
            /// first angle to form the end record.
            /// </summary>
            int m_vstep = 397682;
            int m_lFr = 2;
            int[] m_dp = new int[2];

            internal override void SetReadParams(int _vstep, int _apan, int _amirr, int _lFr)
            {
                m_vstep = _vstep;
                m_dp[0] = _amirr;
                m_dp[1] = _apan;
                // A point has at least two words, and words 2 and 3, when present, take the base
                // phase.
                m_lFr = Math.Max(_lFr, 2);
            }

            internal unsafe override void Unpack(byte[] _pts, int _len, SectData _data, bool _checkAngles)
            {
                // A section must hold at least the 16 header words, which is 64 bytes.
                if (_pts == null || _len < 64 || _len > _pts.Length)
                    throw new Exception(string.Format("Wrong section length in format 8 section: len={0}", _len));
                // Upper bound on the route point count: the word count minus 7. For example, _len
                // 100 gives 25 words and so 18; NS is clamped to the range 0 to that bound.
                int lSect = (_len + 3) / 4 - 8 + 1;
                int NS, skip = 8;
                BinRead An, Ph0, BasePh, Motors;
                fixed (byte* pb = _pts)
                {
                    int* pi = (int*)pb;
                    NS = Math.Max(0, Math.Min(pi[0], lSect));
                    bool qnewform = pi[15] == NCFORMATCODE1;
                    // Without the format code, the bit stream starts at word 10 instead of word 16
                    // once 8 is added below.
                    if (!qnewform) skip = 2;
                    An = new BinRead(pi[8]);
                    Ph0 = new BinRead(pi[9]);
                    BasePh = new BinRead(qnewform ? pi[10] : 0);
                    Motors = new BinRead(qnewform ? pi[11] : 0);
                }
                skip += 8;
                BitStream Inp = new BitStream(_pts, skip * 4, _len - skip * 4);
                // dpb is how many bits the phase falls short of 16; dab shifts a decoded angle up
                // to the top of a 32-bit word.
                int PhaseBits = Ph0.NB, dpb = NCFIRSTWORDS - PhaseBits, dab = 32 - An.NB;

                _data.SetPointProperty(1, 2, 0, m_lFr);
                _data.Extra = null; _data.LExtra = 0;
                int[] pts = _data.AllocPts(NS * POINTS_PER_SECT);
                int[] encv = new int[2 * NS * POINTS_PER_SECT + 2];
                int np = 0;
                bool fbrk = true;
                int ax = 0, ay = 0, dax = 0, day = 0, phx = 0, phy = 0, ph0x = 0, ph0y = 0;
                for (int i = 0; i < NS; i++)
                {
                    int qt;
                    for (;;)
                    {
                        // After a break, absolute angles are read; otherwise the running deltas
                        // move the angles forward. Int32.MinValue as the next value marks a break,
                        // and a break right after absolute angles ends the section.
                        if (fbrk)
                        {
                            ax = An.Cvt(Inp) << dab;
                            ay = An.Cvt(Inp) << dab;
                        }
                        else
                        {
                            ax += dax;
                            ay += day;
                        }
                        qt = An.Cvt(Inp);
                        if (qt != Int32.MinValue) break;
                        if (fbrk) { i = NS; break; }
                        fbrk = true;
                    }
                    if (i == NS) break;
                    fbrk = false;
                    dax += qt << dab;
                    day += An.Cvt(Inp) << dab;
                    // The motor values are read only to move past them in the bit stream.
                    Motors.Cvt(Inp);
                    Motors.Cvt(Inp);
                    int p0 = np;
                    for (int j = 0; j < POINTS_PER_SECT; j++, np++)
                    {
                        // The phases arrive as differences, are accumulated, and are wrapped to
                        // PhaseBits signed low bits.
                        phx = BinRead.SLowBits(phx + Ph0.Cvt(Inp), PhaseBits);
                        phy = BinRead.SLowBits(phy + Ph0.Cvt(Inp), PhaseBits);
                        int a0 = dpb == 0 ? (Int16)phx : (Int16)MyMath.Round((phx << dpb) / AMP_CF);
                        int a1 = dpb == 0 ? (Int16)phy : (Int16)MyMath.Round((phy << dpb) / AMP_CF);
                        pts[np * m_lFr] = a0 << NCFIRSTWORDS;
                        pts[np * m_lFr + 1] = a1 << NCFIRSTWORDS;
                        // The angles are interpolated linearly across the 14 points; for example,
                        // dax 1400 at j 7 adds 700 to ax, plus the offset from SetReadParams.
                        encv[2 * np] = ax + MyMath.IRound(dax * (double)j / POINTS_PER_SECT) + m_dp[0];
                        encv[2 * np + 1] = ay + MyMath.IRound(day * (double)j / POINTS_PER_SECT) + m_dp[1];
                    }
                    ph0x = BinRead.SLowBits(ph0x + BasePh.Cvt(Inp), BasePh.NB);
                    ph0y = BinRead.SLowBits(ph0y + BasePh.Cvt(Inp), BasePh.NB);
                    if (m_lFr > 2)
                        for (int k = p0; k < np; k++)
                        {
                            pts[k * m_lFr + 2] = (Int16)(ph0x / PH0_CF) << NCFIRSTWORDS;
                            pts[k * m_lFr + 3] = (Int16)(ph0y / PH0_CF) << NCFIRSTWORDS;
                        }
                }

                _data.NPts = np;
                // There is one map record per 32 points; for example, np 70 gives 3 records with
                // counts 32, 32 and 6, each starting at its first point's angles.
                int rmlen = (np + 31) / 32;
                _data.AllocMap(rmlen);
                _data.LMap = rmlen;
                for (int i = 0; i < rmlen; i++)
                {
                    _data.Map[i * 6 + 1] = Math.Min(np - i * 32, 32);
                    for (int j = 0; j < 2; j++) _data.Map[i * 6 + 2 + j] = encv[i * 32 * 2 + j];
                }
                if (np > 0)
                    for (int j = 0; j < 2; j++)
                        _data.Map[rmlen * 6 + 2 + j] = encv[(np - 1) * 2 + j] + (j == 0 ? m_vstep : 0);
            }
        }

}
