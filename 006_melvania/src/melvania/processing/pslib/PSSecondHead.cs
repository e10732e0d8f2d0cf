/*
 * Keeps a circular histogram of 21000 bins covering the whole 32-bit mirror angle. For each of two
 * heads, a bin holds a running mean of an offset (second value minus angle) and a count. AddSeg
 * spreads a segment's interpolated offset over the bins it crosses, and Add merges another
 * instance with count-weighted means. PrintStat can build a derived table, and it logs sine/cosine
 * coefficients of orders 0 to 6 for each head.
 */
using System;

namespace melvania.processing.pslib
{
    class PSSecondHead
    {
        internal const int LSHStat = 21000; // X/Y 2nd head histogram

        // contains whole-pass statistics of first & second head position
        private int[,] SHStat = new int[LSHStat, 4];

        internal void AddSeg(int id, int c0, int d0, int c1, int d1) {
            d0 -= c0;
            d1 -= c1;
            // c0 is signed, so negative angles map below zero and are wrapped; e.g. c0=-2^30 gives
            // -5250, which becomes 15750.
            double i0 = (double)c0 / 4294967296.0 * LSHStat;
            double i1 = (double)c1 / 4294967296.0 * LSHStat;
            while(i0 < 0) i0 += LSHStat;
            while(i1 < i0) i1 += LSHStat;
            int ist = (int)i0 + 1;
            double di = i1 - i0;
            // Segments spanning more than half the circle, or crossing no whole bin, are ignored.
            if(di > LSHStat/2 || i1 < ist) return;
            while(ist < i1) {
                double rfr = (ist - i0) / di;
                int offs = d0 + (int)((d1 - d0) * rfr); // rounding can cause min diff ~0.25
                int fi = ist % LSHStat;
                int nold = SHStat[fi, 2 * id + 1];
                if(nold == 0) {
                    SHStat[fi, 2 * id] = offs;
                } else {
                    // Incremental mean update, done in integer arithmetic.
                    SHStat[fi, 2 * id] += (offs - SHStat[fi, 2 * id]) / (nold+1);
                }
                SHStat[fi, 2 * id + 1]++;
                ist++;
            }
        }

        internal void Add(PSSecondHead par) {
            for(int i = 0; i < LSHStat; i++) {
                for(int j = 0; j < 4; j += 2) {
                    int old0 = SHStat[i,j], n0 = SHStat[i,j+1],
                        new0 = par.SHStat[i,j], n1 = par.SHStat[i,j+1];
                    if(n1 != 0) {
                        // The product is computed in long so large offsets times counts cannot
                        // overflow int.
                        SHStat[i,j] = old0 + (int)((long)(new0 - old0) * n1 / (n0 + n1));
                        SHStat[i,j + 1] = n0 + n1;
                    }
                }
            }
        }
        internal int[,] PrintStat(bool qret) {
            int[,] tab = null;
            if(qret) {
                tab = new int[LSHStat, 4];
                double sum1 = 0;
                for(int i = 0; i < LSHStat; i++) {
                    tab[i, 0] = SHStat[i, 0];
                    sum1 += tab[i, 0];
                    tab[i, 3] = SHStat[i, 2];
                }
                // For each i0 below 3000, seven bins notch apart (mod 21000) are combined; with
                // notch 9000 and i0=0 these are bins 0, 9000, 18000, 6000, 15000, 3000 and 12000.
                // mn1 is their mean, and mn2 comes from weights 6 down to 0.
                int lwid = 3000, /* divisible by 5 */
                    notch = sum1 > 0 ? 3 * lwid : 4 * lwid; // shortest period in slm table
                for(int i0 = 0; i0 < lwid; i0++) {
                    double mn1 = 0, mn2 = 0;
                    for(int j = 0; j < 7; j++) {
                        double kk = tab[(i0 + j * notch) % LSHStat, 0];
                        mn1 += kk;
                        mn2 += kk * (6 - j);
                    }
                    mn2 = -(mn2 - 3 * mn1) / 7;                // this is true beam coordinate (in samples)
                    mn1 /= 7;                                  // this is trecker lsm's value
                    // Column 2 is filled cumulatively from mn2, and column 1 from mn1 with the
                    // constant's sign chosen by the sign of sum1.
                    for(int j = 0; j < 7; j++) {     // put back!!
                        int il = (i0 + j * notch) % LSHStat;
                        tab[il, 2] = (int)mn2;             // true coordinate
                        mn2 += tab[il, 0] - mn1;           // diff, must be tiny
                        tab[il, 1] = sum1 > 0 ? (int)(mn1 - 5113056.304761904) : (int)(mn1 + 5113056.304761904);   // along or against spin
                    }
                }
            }
            // And now test it
            const double BEAM_K = 0.00030174851417541504;
            // Only bins with a non-zero count are projected, with each coefficient normalised by
            // its sum of squares. For order 0 the sine sum stays 0, so that printed value is 0.
            for(int i0 = 0; i0 < 4; i0+=2) {
                string str = "Head " + (i0 / 2) + ": ";
                for(int i = 0; i <= 6; i++) {
                    double cs = 0, es = 0;
                    double sinkf = 0, coskf = 0;
                    for(int j = 0; j < LSHStat; j++) {
                        if(SHStat[j, i0 + 1] != 0) {
                            double kx = 2 * Math.PI * j / 21000.0;
                            double kk = Math.Sin(kx * i);
                            cs += SHStat[j, i0] * kk;
                            sinkf += kk * kk;
                            kk = Math.Cos(kx * i);
                            es += SHStat[j, i0] * kk;
                            coskf += kk * kk;
                        }
                    }
                    if(sinkf != 0) cs /= sinkf;
                    if(coskf != 0) es /= coskf;
                    str += String.Format("[{0:F2},{1:F2}]", es*BEAM_K, cs*BEAM_K);
                }
                melvania.lib.Gen.LogWin.Default.LogMaint.WriteLine(str);
            }
            return tab;
        }
    }
}
