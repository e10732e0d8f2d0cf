/*
 * Each incoming line passes through up to four stages before its resolved points go to every
 * registered processor and, optionally, to the ITBProc diagnostics sink. With more than one
 * frequency, points whose ratio of the last two amplitude channels falls outside the histogram's
 * dominant band get flag 0x8000. With SmoothLF above 1, low-frequency phases are median-smoothed.
 * FillTrace then tracks candidate traces and backtracks through ImproveLine. Finally each point's
 * chosen phase is unwrapped near the central distance and corrected into a distance. The histogram
 * and the previous-point phases persist across lines. SetParam sizes the way arrays from NWays,
 * and m_prev and m_TLine take that width only when Process reallocates them, so parameters are set
 * before the first line.
 */
namespace melvania.processing.mflib.resolve
{
    using System;
    using norlania.lib.math;
    using melvania.CorrLib;
    using melvania.processing.mflib.common;
    using bs.task;

    /// <summary>
    /// Разрешение неоднозначности фаз многочастотного дальномера.
    /// Для каждой точки строки вычисляется синтетическая фаза, вдоль строки отслеживается
    /// несколько вариантов трассы с накопленной стоимостью, выбирается лучший из них,
    /// после чего вычисляются и корректируются дальности точек.
    /// </summary>
    public class MFResolve : MFProcessCheckedPoint
    {
        /// <summary>
        /// Number of bins in the amplitude-ratio histogram m_acnt.
        /// </summary>
        const int LACNT = 4097;
        /// <summary>
        /// Frequencies below this get their phases smoothed when SmoothLF is above 1.
        /// </summary>
        const double SmoothFrLimit = 100.0;

        // fileds
        RayInfoEx	            m_corr;
        int[]                   m_wl;
        int			            m_nf;
        int			            m_mainfr;
        int			            m_ddist;
        MFResolver	            m_mfr;

        /// <summary>
        /// The constructor replaces this default with the resolver's minimum error.
        /// </summary>
        double                  m_CStep = 0.25;             // CStep added for each cluster + remainder
        double                  m_CentralDistance;
        MF_RU_Algorithm         m_Algorithm = MF_RU_Algorithm.Heuristic1D;
        double                  m_MaxDisp = 0.5;            // in units of wavelength
        double                  m_CStepCF = 1.0;            // Hierarchical CStep coefficient - how much of CStep IS added for each cluster
        double                  m_MaxDist = 2.0;
        int                     m_SmoothLF = 1;
        int                     MAXNWAYS = 4;
        // code
		// spliting accumurator field
		int[]			        m_phx;		// phases at previouse point
		int[]		            m_dphx;		// phases at prev-prev point
		double[]	            m_acnt;		// acumulator for the split histogram
        int			            m_NPT;		// number of points currently used in analisys
        /// <summary>
        /// One accumulated cost per active way, sized by MAXNWAYS.
        /// </summary>
        double[]	            m_W;		// cumulative cost function

		// printing accumulator fields
		int[,]		            m_prev;		// previouse points in selected traces
        double[,]	            m_TLine;	// line phase in cycles – it can not, of cause be measured, but can bi computed
        double[]	            m_T0;		// result - the 'selected' line with ALL! frequency phases (double)

        ITBProc                 m_tbproc;
        MFProcessResolvedPoints[] m_proc;
        MFResolvedPtsLine       m_line;

        IRayCorrData            m_mcrMain;
        CorrectorVD             m_cvdMain;

        static int              m_pline;

        public MFResolve(RayInfoEx _corr, double _dcorr)
        {
            m_corr = _corr;

            m_nf = _corr.NFreqs();
            m_mfr = _corr.GetResolver();
            
            m_CStep = m_mfr.GetMinErr();
            m_ddist = (int)_dcorr;

            m_NPT = 0;
            
            m_wl = new int[m_nf];
            m_phx = new int[m_nf];
            m_dphx = new int[m_nf];
            m_acnt = new double[LACNT];
            m_W = new double[MAXNWAYS];

            // The main frequency is the one with the shortest wavelength; on ties the lowest index
            // wins.
            m_mainfr = 0;
            for (int i = 0; i < m_nf; i++)
            {
                m_wl[i] = m_corr.Corrector(i).WaveLength;
                if (m_wl[i] < m_wl[m_mainfr])
                    m_mainfr = i;
            }

            m_mcrMain = m_corr.Corrector(m_mainfr);
            m_cvdMain = new CorrectorVD(m_mcrMain, new CorrContext());

            m_proc = new MFProcessResolvedPoints[0];
        }

        /// <summary>
        /// Copies into an array one longer, so processors run in the order they were added.
        /// </summary>
        public void AddProcessor(MFProcessResolvedPoints _proc)
        {
            int n = m_proc.Length;
            MFProcessResolvedPoints[] t = new MFProcessResolvedPoints[n + 1];

            for (int i = 0; i < n; i++)
                t[i] = m_proc[i];

            t[n] = _proc;

            m_proc = t;
        }

        public void SetTBProc(ITBProc rsproc)
        {
            m_tbproc = rsproc;
        }

        public override void Process(MFPtsLine pts)
        {
            if (IsComplete)
                return;

            m_pline--;

            int lpt = pts.LPts;

            // Buffers grow only when a line is longer than any before; shorter lines reuse them
            // through Realloc.
            if (m_line == null || lpt > m_NPT)
            {
                m_line = new MFResolvedPtsLine(lpt, pts.X0, pts.DX);
                m_NPT = lpt;
                m_prev = new int[m_NPT, MAXNWAYS];
                m_TLine = new double[m_NPT, MAXNWAYS];
                m_T0 = new double[m_NPT];
            }
            else
                m_line.Realloc(lpt, pts.X0, pts.DX);

            int[,] gpts = pts.Points;

            // Column 0 is a flag, 1 and 2 are AX and AY, then amplitude and phase pairs follow
            // from column 3. For three frequencies hdrlen = 7, so a is the last frequency's
            // amplitude and b the one before it.
            int hdrlen = 2 * m_nf + 1; // <z,ax,ay><amp,phase>(0<f<n)
            // Subtracting dd0 makes the packed value of ratio 0.25 land in bin 0; smaller ratios
            // fall below the histogram and are skipped.
            int dd0 = MyMath.FPack15bitX(0.25);

            if (m_nf > 1)
            {
                // check amplitude variaton of the main ray
                for (int k = 0; k < lpt; k++)
                    if ((gpts[k, 0] & 2) != 0)
                    {
                        // Each pair adds a + b to its bin, and m_acnt is never cleared, so the
                        // histogram accumulates over all lines.
                        double a = gpts[k, hdrlen];
                        double b = gpts[k, hdrlen - 2];
                        if (a != 0.0 && b != 0.0)
                        {
                            int l = MyMath.FPack15bitX(a / b) - dd0;
                            if (l >= 0 && l < LACNT) m_acnt[l] += a + b;
                        }
                    }

                double s = 0.0;	// shoothing by box
                int kb = 0;
                int lb = 400;
                double t = 0;
                // kb keeps the bin where the running value t peaks. If t never rises above 0, kb
                // stays 0 and no point is flagged.
                for (int i = lb + 1; i < LACNT; i++)
                {
                    t += m_acnt[i] - m_acnt[i - lb - 1];
                    if (t > s) { kb = i; s = t; }
                }

                if (kb > 0)
                {
                    // Each valid point is first marked 0x8000, and the mark is removed only if its
                    // ratio, from the upper 16 bits summed over five neighbours, lands within the
                    // 400 bins ending at kb.
                    for (int m = 0; m < lpt; m++)
                        if ((gpts[m, 0] & 2) != 0)
                        {
                            int a = 0, b = 0;
                            // smoothing here
                            for (int r = m - 2; r <= m + 2; r++)
                                if (r >= 0 && r < lpt)
                                {
                                    a += gpts[r, hdrlen] >> 16;
                                    b += gpts[r, hdrlen - 2] >> 16;
                                }

                            gpts[m, 0] |= 0x8000;

                            if (a != 0 && b != 0)
                            {
                                int l = MyMath.FPack15bitX((double)a / b) - dd0;
                                if (l >= kb - lb && l <= kb) gpts[m, 0] &= ~0x8000;
                            }
                        }
                }
            }

			// smooth low-frequency phases for spacing exceptions handling
            if (m_SmoothLF > 1)
            {

                // For each run of valid points with nonzero phase, each point gets a window of up
                // to n-1 neighbours per side, narrowed near the run's ends. Neighbour phases
                // relative to the centre, weighted by amplitude, become cosine and sine parts
                // whose medians give a correction added back to the centre phase.
                int     n = m_SmoothLF;
                int[]   t = new int[pts.LPts];
                double[] u = new double[n];
                double[] v = new double[n];

                for (int j = 0; j < m_nf; j++)
                {
				    double frq = m_corr.Corrector(j).Freq;
                    if (frq < SmoothFrLimit)
                    {
				        for(int m=0;m<pts.LPts;) {
						if((gpts[m,0] & 2) == 0 || gpts[m,4+2*j] == 0)
							    { m++; continue; }
						int m1=m;
						for(;m1!=pts.LPts;m1++) if((gpts[m1,0] & 2) == 0 || gpts[m1,4+2*j] == 0) break;
						if(m1-m>1)
                            {
							    for(int i=m;i<m1;i++) t[i-m]=gpts[i,4+2*j];
							    int	k1=m1-m-1;
							    for(int k=0;k<=k1;k++) {
								    int kk=Math.Min(n-1, Math.Min(k,k1-k));
								    for (int kx = -kk; kx <= kk; kx++) {
									    int	tl=t[k+kx]-t[k];
									    int	v0=gpts[m+k+kx,3+2*j];
									    AddMed(MyMath.Cos32(tl)*v0, u, kk+1, -kx); 
									    AddMed(MyMath.Sin32(tl)*v0, v, kk+1, -kx); 
									    }
								    // The phase of the median vector is scaled by 2^32 into the
								    // same fixed-point cycle units as the stored phases.
								    int	tp=MyMath.IRound(MyMath.GetPhase(v[0],u[0])*4294967296.0);
								    gpts[k+m,4+2*j]=tp+t[k];
								    }
							    }
						m=m1;
                            }
                    }
                }
            }

            MFResolvedPoint[]   ResPts = m_line.Points;
            int zoff = 3;

            for (int r = 0; r < lpt; r++)
            {
                ResPts[r].Clear();
            }

            bool DoShowCosts = (m_tbproc != null && m_tbproc.WantLine());

            FillTrace(gpts, lpt);
            // T is shifted by whole cycles to lie within half a cycle of l45, then multiplied by
            // LAmb. Example: l45 = 3.4 and T = 0.7 gives round(2.7) = 3, so T = 3.7 cycles.
            double l45 = Math.Max(0.5, m_CentralDistance / m_mfr.LAmb);
			for(int k=0;k<lpt;k++) if((gpts[k,0] & 2) != 0) 
            {
                ResPts[k].Flag |= gpts[k,0];
                ResPts[k].AX = gpts[k, 1];
                ResPts[k].AY = gpts[k, 2];

                ResPts[k].Amp = gpts[k,zoff + 2*m_mainfr];

                double T = m_T0[k];
                T = (T + Math.Round(l45 - T)) * m_mfr.LAmb;

				if(DoShowCosts)
                {
                    m_tbproc.SetPointInfo(k, ResPts[k].AX, ResPts[k].AY, MyMath.Round(T), ResPts[k].Flag);
					for (int l=0; l < m_nf; l++) {
						int	a=gpts[k,zoff + 2*l];
						int p=gpts[k,zoff + 2*l + 1];
						// The residual of each frequency's measured phase against T, wrapped into
						// about plus or minus half a wavelength, is sent for display.
						double Q=p/4294967296.0*m_wl[l] - T;
						Q-=Math.Round(Q/m_wl[l])*m_wl[l];
						m_tbproc.SetPoint(k,l,a, p, (int)Q);
						}
                }

                AmpDistPT ADP = new AmpDistPT(ResPts[k].Amp, T);

                ADP = m_cvdMain.CorrectAD(ADP,
                    CorrectionOperation.CDistDist | CorrectionOperation.CAirRefraction);
                // The corrected distance is rounded and offset by the constant given to the
                // constructor.
                ResPts[k].Dist = MyMath.Round(ADP.Dist) + m_ddist;
                }
            
            bool DoNotSendNext = false;

            if (m_tbproc != null)
            {
                // The diagnostics sink can hold back completion by returning true from CloseLine.
                DoNotSendNext = m_tbproc.CloseLine();
            }

            foreach (MFProcessResolvedPoints p in m_proc)
            {
                p.Process(m_line);
            }

            if (MFProcess.IsArrayComplete(m_proc) && !DoNotSendNext)
            {
                EndProcess();
            }
        }

		/// <summary>
		/// Heap-based median helper. With k &gt;= 0 it places a at slot k and sifts it down a
		/// max-heap of n slots; with k &lt; 0 it replaces the root only if a is smaller. Feeding
		/// 2n-1 values this way leaves the largest of the n smallest, the median, in A[0]. Example:
		/// 5, 3, 9 with n = 2 builds [5, 3], rejects 9, and leaves 5.
		/// </summary>
		void AddMed(int a, int[] A, int n, int k)
		{
			if(k<0) { 
				if(a >= A[0]) return; 
				k=0;
				}
			while (k < n/2) {
				int kk=2*k+1;
				if (kk<n-1 && A[kk+1] > A[kk]) kk++;
				if (a >= A[kk]) break;
				A[k]=A[kk]; k=kk;
				}
			A[k]=a;
		}

		/// <summary>
		/// Same median heap as the integer overload, used for the amplitude-weighted cosine and
		/// sine parts.
		/// </summary>
		void AddMed(double a, double[] A, int n, int k)
		{
			if(k<0) { 
				if(a >= A[0]) return; 
				k=0;
				}
			while (k < n/2) {
				int kk=2*k+1;
				if (kk<n-1 && A[kk+1] > A[kk]) kk++;
				if (a >= A[kk]) break;
				A[k]=A[kk]; k=kk;
				}
			A[k]=a;
		}

        /// <summary>
        /// Walks the line keeping up to MAXNWAYS candidate traces with accumulated costs. A point
        /// without flag bit 2 ends the current run: the cheapest trace is backtracked and the run's
        /// ways reset. The previous-point phases carry over gaps and lines, but the slope is used
        /// only while ways exist.
        /// </summary>
        void FillTrace(int[,] gpts, int lpt)
        {
			int		zoff = 3;
			int		nw=0;	// number of ways actualy used
			for(int c=0;c<lpt;c++)
            {
                if ((gpts[c, 0] & 2) == 0)
                {
                    // this will prevent from trace draw, but let's leave the data -
                    // it's still in prev points 
                    if (nw > 0)
					    ImproveLine(c-1, nw);

					nw=0;
				    continue;
				    }
		        // slope
				for(int i=0; i < m_nf; i++) {
					int p=gpts[c,zoff + 2*i + 1];
					m_dphx[i]=p-(m_phx[i]);
					m_phx[i]=p;
					}
				// m_T0 keeps the point's own synthetic phase until ImproveLine replaces it with
				// the chosen trace's value.
				double T = m_mfr.GetSyntPhase(m_phx, 0.5);
				m_T0[c] = T;

                if (m_Algorithm != MF_RU_Algorithm.Direct)
                {
                    bool DoCloseLoop = false;
                    double WM0 = double.MaxValue;
                    int wm0 = -1;

                    // update active ways in N-dim array of variants
                    // the dp will be almost the same for all the cases, but may be different
                    // if the assotated late is too distant and link was lost - this means
                    // that one particle emitted two waves in two reasonably Different directions
                    if (nw > 0)
                    {
                        // Each way is extended by the phase step from the slopes and charged
                        // GetErr at its new value. WM0 takes the cheapest cost from before this
                        // point's charge.
                        double t0 = m_mfr.GetDPhase(m_dphx);
                        for (int w = 0; w < nw; w++)
                        {
                            if (m_W[w] < WM0)
                            {
                                WM0 = m_W[w];
                                wm0 = w;
                            }

                            double TL = t0 + m_TLine[c - 1, w];
                            double werr = m_mfr.GetErr(m_phx, TL);
                            m_W[w] += werr;
                            m_prev[c, w] = w;
                            m_TLine[c, w] = TL;

                            if(TClose(TL,T))
                                DoCloseLoop = true;
                        }
                    }

                    // With no earlier way, a new trace starts from zero cost, and its m_prev of -1
                    // later stops backtracking.
                    if (wm0 < 0)
                        WM0 = 0.0;

                    // add closed loop way
                    if (!DoCloseLoop)
                    {
                        WM0 += m_mfr.GetErr(m_phx, T) + m_CStepCF * m_CStep;

                        // When every slot is in use, the new trace replaces the costliest way, but
                        // only if it is not more expensive.
                        if (nw == MAXNWAYS)
                        {
                            int W0 = 0;

                            for (int k = 1; k < nw; k++)
                                if (m_W[k] > m_W[W0])
                                    W0 = k;

                            if (m_W[W0] >= WM0)
                            {
                                m_W[W0] = WM0;
                                m_TLine[c, W0] = T;
                                m_prev[c, W0] = wm0;
                            }
                        }
                        else
                        {
                            m_W[nw] = WM0;
                            m_TLine[c, nw] = T;
                            m_prev[c, nw] = wm0;

                            nw++;
                        }
                    }

                    // delete all ways that have m_W higher than the best + CStep
                    double wm = m_W[0];
                    for (int k = 1; k < nw; k++)
                        wm = Math.Min(wm, m_W[k]);

                    wm += m_CStepCF * m_CStep;

                    // Ways costing more than the best plus the CStep penalty are removed by moving
                    // the last way into their slot; k-- rechecks the moved way.
                    for (int k = 0; k < nw; k++)
                    {
                        if (m_W[k] > wm)
                        {
                            nw--;
                            m_W[k] = m_W[nw];
                            m_TLine[c, k] = m_TLine[c, nw];
                            m_prev[c, k] = m_prev[c, nw];
                            k--;
                        }
                    }
                }
            }
			if (nw > 0)
				ImproveLine(lpt-1, nw);
		}

        /// <summary>
        /// True when the two phases differ by a whole number of cycles within 1e-6, e.g. 2.3 and
        /// 0.3.
        /// </summary>
        bool TClose(double a, double b)
        {
            return Math.Abs(a - b - Math.Round(a - b)) < 1e-6;
        }

        /// <summary>
        /// Starting from the cheapest way at point c, follows m_prev backwards until it reaches -1.
        /// Along the way it writes each trace phase into m_T0 and flags 0x4000 where it differs
        /// from the point's own synthetic phase by more than whole cycles.
        /// </summary>
        void ImproveLine(int c, int nw)
        {
            if (m_Algorithm == MF_RU_Algorithm.Direct)
                return;

            int h = 0; // have wm0

            for (int i = 1; i < nw; i++)
            {
                if (m_W[i] < m_W[h])
                    h = i;
            }
            
            while (h >= 0)
            {
                double TL = m_TLine[c, h];
                if (!TClose(TL, m_T0[c]))
                {
                    m_line.Points[c].Flag |= 0x4000;
                }
                
                m_T0[c] = TL;
                h = m_prev[c, h];

                c--;
            }
        }

        /// <summary>
        /// Ends every processor, then closes the diagnostics sink with the main frequency's index.
        /// </summary>
        public override void  DoClose()
        {
            foreach (MFProcessResolvedPoints p in m_proc)
            {
                p.EndProcess();
            }

            if (m_tbproc != null)
                m_tbproc.Close(m_mainfr);
        }

        public void SetParam(MFMakeScanParams msParm)
        {
            m_Algorithm = msParm.Algorithm;
            m_CStepCF = msParm.CStepCoeff;
            m_MaxDisp = msParm.DisparityLimit;
            m_CentralDistance = msParm.CentralDistance;
            m_SmoothLF = msParm.SmoothLF;
            m_MaxDist = msParm.CMaxCost;
            MAXNWAYS = msParm.NWays;
            // m_W is resized here, while m_prev and m_TLine keep their width until Process next
            // reallocates them.
            m_W = new double[MAXNWAYS];
        }

        public override void Abort()
        {
            // Aborts every processor and the diagnostics sink, passing the main frequency's index.
            if(m_proc != null)
            {
                foreach (MFProcessResolvedPoints p in m_proc)
                {
                    p.Abort();
                }
            }

            if (m_tbproc != null)
                m_tbproc.Abort(m_mainfr);
		}
    }
}
