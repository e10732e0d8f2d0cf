/*
 * Estimates crosstalk and amplitude-dependent phase corrections from per-pixel bed arrays of one
 * or more pads. It builds least-squares rows with SQMatr and reads the solution back with GetBest.
 * FindHFXTalk, FindLFXTalk and FindBR18XTalk only log their estimates. FindAmpDependency first
 * runs FindAreas, which stores region maps and plane ids in shared fields; FindPlanes and
 * GetFreqStat then read those fields, and the maps are dropped at the end. FindAmpDependency
 * returns an AmpDepCorr and rewrites the phase arrays with corrected residuals.
 */
using System;
using System.Collections.Generic;
using melvania.CorrLib;
using melvania.lib.Gen;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.processing.mflib.work
{
	public class MFFindOptXTalk
	{
		RSPadM[] rspArr;
		int nrsp;
		RayInfoEx rays;

		public MFFindOptXTalk (RSPadCS _rsp, RayInfoEx _rays)
		{
			rspArr = new RSPadM[]{_rsp.RSP};
			nrsp = 1;
			rays = _rays;
		}

		public MFFindOptXTalk (RSPadCS[] _rsp, RayInfoEx _rays)
		{
			nrsp = _rsp.Length;
			rspArr = new RSPadM[nrsp];
			for (int i=0; i<nrsp; i++)
				rspArr[i] = _rsp[i].RSP;
			rays = _rays;
		}

		public void FindHFXTalk ()
		{
			// Only the first pad is used, and only pixels inside its user mask contribute.
			RSPadM rsp = rspArr[0];
			BitMask bp = rsp.GetBedBitMask ("bUserMask");
			int nFq = rays.NFreqs ();
			double[] ch = new double[4];
			for (int kFq=0; kFq<nFq; kFq++) {
				MemS A = (MemS) rsp.GetBedArray ("A"+kFq);
				MemS Ph = (MemS) rsp.GetBedArray ("Ph"+kFq);
				SQMatr sqmatr = new SQMatr (3);
				int ix = rsp.Grid.NX;
				int iy = rsp.Grid.NY;
				int i, j;
				double fb, am, cos, sin;
				for (i = 0; i<ix; i++)
					for (j = 0; j<iy; j++)
						if (bp[i,j]) {
							// Phase is stored in 1/65536 of a turn, so 16384 becomes π/2 radians.
							// Amplitude and phase together give a point (cos, sin).
							fb = Ph[i,j]*1.0/(1<<16)*2*Math.PI;
							am = A[i,j];
							cos = am*Math.Cos(fb);
							sin = am*Math.Sin(fb);
							// Each row states x²+y² = 2·cx·x + 2·cy·y + c, so the solution is the
							// circle fitted through the points: center (cx, cy), with radius
							// sqrt(c+cx²+cy²), which sum computes below.
							ch[0] = cos*2;
							ch[1] = sin*2;
							ch[2] = 1;
							ch[3] = cos*cos+sin*sin;
							sqmatr.AddLine (ch, 1);
						}
				sqmatr.GetBest (ch);
				double cx = ch[0];
				double cy = ch[1];
				// ZPhase/WaveLength is the zero phase in turns. The first log line shows the
				// center rotated by minus that angle; the second shows it unrotated.
				double zpr = 2*Math.PI*rays.Corrector(kFq).ZPhase/rays.Corrector(kFq).WaveLength;
				double zpc = Math.Cos(zpr);
				double zps = Math.Sin(zpr);
				double sum = Math.Sqrt(ch[2]+cx*cx+cy*cy);
				LogWin.Default.LogEx.WriteLine("For {0}: cx={1:F2}, cy={2:F2}, am={3:F0}", rays.FreqPasses()[kFq], cx*zpc+cy*zps, -cx*zps+cy*zpc, sum); 
				LogWin.Default.LogEx.WriteLine("Abs Pt: cx={0:F2}, cy={1:F2}", cx, cy); 
				LogWin.Default.LogEx.WriteLine("ZPhase=({0:F4},{1:F4})", zpc, zps); 
			}
		}
		public void FindLFXTalk ()
		{
			RSPadM rsp = rspArr[0];
			BitMask bp = rsp.GetBedBitMask ("bUserMask");
			int mx;
			// SplitMap labels the mask's regions, and npl counts pixels per label. Label 0 is
			// never fitted, because the region loop starts at 1.
			MemI mi = bp.SplitMap (out mx);
			int[] npl = new int[mx+1];
			int ix = rsp.Grid.NX;
			int iy = rsp.Grid.NY;
			int i, j;
			for (i = 0; i<ix; i++)
				for (j = 0; j<iy; j++)
					npl[mi[i,j]]++;
			int nFq = rays.NFreqs ();
			double[] ch = new double[3];
			for (int kFq=0; kFq<nFq; kFq++) {
				MemS A = (MemS) rsp.GetBedArray ("A"+kFq);
				MemS Ph = (MemS) rsp.GetBedArray ("Ph"+kFq);
				SQMatr sqmatr = new SQMatr (2);
				int k;
				double n, x, y, xy, x2, y2, fb, am, xp, yp, a2, x0, x1, sum;
				for (k = 1; k<=mx; k++)
					if (npl[k]>=100) {
						n = x = y = x2 = xy = y2 = 0;
						for (i = 0; i<ix; i++)
							for (j = 0; j<iy; j++)
								if (mi[i,j]==k) {
									fb = Ph[i,j]*1.0/(1<<16)*2*Math.PI;
									am = A[i,j];
									xp = am*Math.Cos(fb);
									yp = am*Math.Sin(fb);
									n++;
									x += xp;
									y += yp;
									x2 += xp*xp;
									xy += xp*yp;
									y2 += yp*yp;
								}
						// After this division, x2, xy and y2 are the region's covariance terms,
						// and a2 is the difference between the two eigenvalues.
						x /= n;
						y /= n;
						x2 = x2/n-x*x;
						xy = xy/n-x*y;
						y2 = y2/n-y*y;
						a2 = Math.Sqrt((x2-y2)*(x2-y2)+4*xy*xy);
						// (x0, x1) is the eigenvector of the smaller eigenvalue. Once normalized,
						// it is the unit normal to the direction along which the region's points
						// spread. The row x0·cx + x1·cy = x0·x̄ + x1·ȳ therefore places (cx, cy)
						// on the line through the region's mean.
						x0 = (x2-y2-a2)/2;
						x1 = xy;
						sum = MyMath.pyth (x0, x1);
						x0 /= sum;
						x1 /= sum;
						ch[0] = x0;
						ch[1] = x1;
						ch[2] = x*x0+y*x1;
						sqmatr.AddLine (ch, 1);
					}
				// The least-squares point closest to all the region lines is taken as the
				// crosstalk point.
				sqmatr.GetBest (ch);
				double cx = ch[0];
				double cy = ch[1];
				double zpr = 2*Math.PI*rays.Corrector(kFq).ZPhase/rays.Corrector(kFq).WaveLength;
				double zpc = Math.Cos(zpr);
				double zps = Math.Sin(zpr);
				sum = Math.Sqrt(ch[2]+cx*cx+cy*cy);
				LogWin.Default.LogEx.WriteLine("For {0}: cx={1:F2}, cy={2:F2}, am={3:F0}", rays.FreqPasses()[kFq], cx*zpc+cy*zps, -cx*zps+cy*zpc, sum); 
				LogWin.Default.LogEx.WriteLine("Abs Pt: cx={0:F2}, cy={1:F2}", cx, cy); 
				LogWin.Default.LogEx.WriteLine("ZPhase=({0:F4},{1:F4})", zpc, zps); 
			}
		}

		public void FindBR18XTalk ()
		{
			int nFq = rays.NFreqs ();
			// The unknowns are ch[0] and ch[1] for frequency 0, then for each frequency k ≥ 1 an
			// offset ch[3k-1] and a pair ch[3k], ch[3k+1]. With three frequencies, vars is 8 and
			// frequency 2 uses indices 5, 6 and 7.
			int vars = 3*nFq-1;
			SQMatr q = new SQMatr (vars);
			double[] ch = new double[vars+1];
			double fb2l = 2*Math.PI/65536;
			// w0l is the wavelength per radian, so pw0/w0l converts ZPhase to radians; w1l and pw1
			// work the same way.
			double w0l = rays.Corrector(0).WaveLength/2/Math.PI;
			double pw0 = rays.Corrector(0).ZPhase;
			foreach (RSPadM rsp in rspArr) {
				int ix = rsp.Grid.NX;
				int iy = rsp.Grid.NY;
				BitMask bp = rsp.GetBedBitMask ("bUserMask");
				MemS A0 = (MemS) rsp.GetBedArray ("A0");
				MemI E0 = (MemI) rsp.GetBedArray ("E0");
				MemS Ph0 = (MemS) rsp.GetBedArray ("Ph0");
				for (int kFq=1; kFq<nFq; kFq++) {
					MemS A1 = (MemS) rsp.GetBedArray ("A"+kFq);
					MemI E1 = (MemI) rsp.GetBedArray ("E"+kFq);
					MemS Ph1 = (MemS) rsp.GetBedArray ("Ph"+kFq);
					double w1l = rays.Corrector(kFq).WaveLength/2/Math.PI;
					double pw1 = rays.Corrector(kFq).ZPhase;
					for (int ii=0; ii<ix; ii++)
						for (int jj=0; jj<iy; jj++) {
							// Both amplitudes must exceed 50, because the row divides by them.
							if (bp[ii,jj]) if (A0[ii,jj]>50) if (A1[ii,jj]>50) {
								// Clearing ch[2..vars-1] and overwriting ch[0] and ch[1] leaves
								// only frequency 0 and the current frequency's three entries
								// non-zero in each row.
								for (int i1=2; i1<vars; i1++)
									ch[i1] = 0;
								// E1 - E0 is modelled as the frequency offset plus each side's
								// crosstalk projected on its phasor, divided by amplitude and
								// scaled by wavelength per radian. Frequency 0 enters with a
								// negative sign.
								ch[0] = -Math.Cos(Ph0[ii,jj]*fb2l-pw0/w0l)/A0[ii,jj]*w0l;
								ch[1] = -Math.Sin(Ph0[ii,jj]*fb2l-pw0/w0l)/A0[ii,jj]*w0l;
								ch[3*kFq-1] = 1;
								ch[3*kFq] = Math.Cos(Ph1[ii,jj]*fb2l-pw1/w1l)/A1[ii,jj]*w1l;
								ch[3*kFq+1] = Math.Sin(Ph1[ii,jj]*fb2l-pw1/w1l)/A1[ii,jj]*w1l;
								ch[vars] = E1[ii,jj] - E0[ii,jj];
								q.AddLine (ch, 1);
							}
						}
				}
			}
			// A single solve covers all pads and all frequency pairs.
			q.GetBest (ch);
			string[] mode = rays.OpModes();
			for (int kFq=0; kFq<nFq; kFq++) {
				// The first character of each FreqPasses entry is a digit that indexes OpModes,
				// and the first two characters are removed from the key. The new X subtracts
				// ch[3k+1] and the new Y adds ch[3k], which for k = 0 are ch[1] and ch[0].
				LogWin.Default.LogEx.WriteLine("      <corr:C.OptXT FreqTypeKey=\"{0}\" OpModeKey=\"{1}\" OptXTX=\"{2:F2}\" OptXTY=\"{3:F2}\"/>", 
				                               rays.FreqPasses()[kFq].Remove(0,2)
				                               , mode[rays.FreqPasses()[kFq][0]-'0']
				                               , rays.Corrector(kFq).OptXTX-ch[3*kFq+1], rays.Corrector(kFq).OptXTY+ch[3*kFq+0]);
				// Frequency 0 has no offset unknown, so no PhZ line is written for it.
				if (kFq > 0)
					LogWin.Default.LogEx.WriteLine("PhZ({0})+={1:F0}", kFq, -ch[3*kFq-1]);
			}
		}

		public AmpDepCorr FindAmpDependency (bool sqrt, bool _UseDist)
		{
			// FindAreas must run first, because GetFreqStat, FindPlanes and the loop below all
			// index m_aMaps and m_aPlnID.
			FindAreas ();
			double step = 200;
			int nap = 5;
			// Amplitude nodes every 200 from 0 to 20000 give nel = 101 unknowns, followed by five
			// surface coefficients per plane. With two planes, vars1 is 111.
			int nel = (int)(20000/step)+1;
			int vars1 = nel+nap*m_aNPln;
			int nfr = rays.NFreqs ();
			double[,] planes = null;
			double[] zph = null;
			if (_UseDist)
				planes = FindPlanes (out zph);
			AmpDepCorr adc = new AmpDepCorr (nfr, (int)step, nel, sqrt);
			double[] axav = new double[nrsp];
			double[] ayav = new double[nrsp];
			for (int kFq=0; kFq<nfr; kFq++) {
				double wl = rays.Corrector(kFq).WaveLength;
				int amin, amax;
				// amin and amax bound the central 98% of amplitudes. axav and ayav receive each
				// pad's mean AX and AY, which are used to center the surface terms.
				GetFreqStat (kFq, out amin, out amax, axav, ayav);
				int[,] errArr = null;
				double[] ch1 = new double[vars1+1];
				double[] ch = new double[vars1+1];
				double[] ssqr = new double[nel];
				int[] nSpt = new int[nel];
				int nsav = 0;
				double minsph = Double.MaxValue;
				 // Stage 0 fits all points, since minsph starts huge. Stage 1 measures the mean
				 // squared residual of that fit. Stage 2 refits only points within twice that rms.
				 // Stage 3 applies the stage 2 solution, records errors and rewrites Ph.
				 for (int stage=0; stage<4; stage++) {
				 	if (stage==1)
						minsph = 0;
				 	if (stage==3)
						errArr = new int[nsav,3];
					SQMatr matr = new SQMatr (vars1);
					int np0 = 0;
					int np1 = 0;
					for (int ir=0; ir<nrsp; ir++) {
						RSPadM rsp = rspArr[ir];
						MemS A = (MemS) rsp.GetBedArray ("A"+kFq);
						MemS Ph = (MemS) rsp.GetBedArray ("Ph"+kFq);
						MemF AX = (MemF) rsp.GetBedArray ("AX");
						MemF AY = (MemF) rsp.GetBedArray ("AY");
						MemI D = (MemI) rsp.GetBedArray ("D");
						int ix = rsp.Grid.NX;
						int iy = rsp.Grid.NY;
						int nav = 0;
						double av = 0;
						for (int i = 0; i<ix; i++) {
							double h = 0;
							for (int j = 0; j<iy; j++) {
								// Pixels with plane id -1, and pixels with D equal to 0 when
								// distances are used, skip the fit; in stage 3 their phase is set
								// to 0.
								int nl = m_aPlnID[ir][m_aMaps[ir][i,j]];
								double am = A[i,j];
								if (nl>=0)
									if (!_UseDist || D[i,j]!=0) {
										// nl now indexes this plane's first surface coefficient.
										nl = nel+nl*nap;
										bool goodam = (am>=amin) && (am<=amax);
										// goodam is judged on the raw amplitude. The square-root
										// mapping keeps 20000 at 20000 but spreads out low values,
										// so 200 becomes 2000, matching AmpDepCorr.GetCorr.
										if (sqrt && am>=0)
											am = Math.Sqrt(am*20000);
										double sp = Ph[i,j]*1.0/(1<<16);
										// The phase, in turns, is shifted by whole turns to lie
										// nearest the running average av, which unwraps it along
										// j.
										sp += Math.Round (av-sp);
										nav++;
										if (goodam) {
											// For the first 8 points, av is a plain running mean;
											// after that it moves 1/8 of the way toward each good
											// point. h keeps the value after the first good point
											// for this i, and the next i restarts from it.
											av += (sp-av)/Math.Min(nav,8);
											if (h == 0)
												h = av;
										}
										double fc = 0, gc;
										double py = sp;
										if (_UseDist) {
											double kf = 1<<17;
											double dm = D[i,j];
											// AX and AY are scaled by 2^17 to integers. D is
											// divided by the plane value of the 3D point (1 on the
											// plane) and converted to turns. That expected phase
											// is removed and the zero phase from FindPlanes is
											// added, and the result is wrapped to [-0.5, 0.5].
											VD3 v3pt = rays.Deflector.GetPointByFS(MyMath.IRound(AX[i,j]*kf), MyMath.IRound(AY[i,j]*kf), D[i,j]);
											int pid = m_aPlnID[ir][m_aMaps[ir][i,j]];
											double kt = planes[pid,0]*v3pt.X+planes[pid,1]*v3pt.Y+planes[pid,2]*v3pt.Z;
											dm /= kt;
											py += zph[kFq]-dm/wl;
											py -= Math.Round(py);
											sp = py;
											double px = AX[i,j]-axav[ir];
											double py2 = AY[i,j]-ayav[ir];
											// Later stages remove the previous surface fc and add
											// the amplitude correction gc, both expressed in
											// turns. gc interpolates between nodes it and it+1: am
											// = 550 gives 0.25·ch[2] + 0.75·ch[3], and amplitudes
											// past 20000 use ch[100].
											if (stage != 0) {
												fc = (ch[nl]*px+ch[nl+1]*py2+ch[nl+2]*px*px+ch[nl+3]*px*py2+ch[nl+4]*py2*py2)/wl;
												double c0 = Math.Min(am/step, nel-1);
												int it = Math.Min((int)c0, nel-2);
												c0 -= it;
												gc = (ch[it]*(1-c0)+ch[it+1]*c0)/wl;
												py -= fc;
												py -= Math.Round(py);
												if (stage==3) {
													if (np0 < nsav) {
														errArr[np0,0] = (int)am;
														// Amplitude, residual before gc and residual after
														// gc are stored, the residuals in 1/65536 turns.
														errArr[np0,1] = MyMath.IRound(py*65536);
														errArr[np0,2] = MyMath.IRound((py+gc)*65536);
													}
													if (it < nel) {
														nSpt[it]++;
														ssqr[it] += MyMath.sqr((py+gc)*wl);
													}
													Ph[i,j] = (short)((py+gc)*65536);
												}
												py += gc;
												if (stage==1)
													minsph += py*py;
											}
											// The threshold is infinite in stage 0; in stage 2 it
											// keeps residuals below twice the stage 1 rms.
											if ((stage==0 || stage == 2) && goodam && py*py<4*minsph) {
												for (int k=0; k<vars1; k++)
													ch1[k] = 0;
												ch1[nl+0] = px;
												ch1[nl+1] = py2;
												ch1[nl+2] = px*px;
												ch1[nl+3] = px*py2;
												ch1[nl+4] = py2*py2;
												// Each row ties the point to its nearest amplitude
												// node only, with coefficient -1, and its target is
												// the phase in length units.
												int jm = MyMath.IRound(am/step);
												jm = Math.Min(nel-1, Math.Max(0, jm));
												ch1[jm] = -1;
												ch1[vars1] = sp*wl;
												matr.AddLine (ch1, 1);
												np1++;
											}
										} else {
											double py2 = AY[i,j]-ayav[ir];
											if (stage != 0) {
												// Without distances, the surface is a constant plus
												// terms in centered AY and the column index j,
												// including their squares, with j² scaled by 1/iy.
												fc = (ch[nl+0]+ch[nl+1]*py2+ch[nl+2]*j+ch[nl+3]*py2*py2+ch[nl+4]*j*j/iy)/wl;
												double c0 = Math.Min(am/step, nel-1);
												int it = Math.Min((int)c0, nel-2);
												c0 -= it;
												gc = (ch[it]*(1-c0)+ch[it+1]*c0)/wl;
												py -= fc;
												py -= Math.Round(py);
												if (stage==3) {
													if (np0 < nsav) {
														errArr[np0,0] = (int)am;
														errArr[np0,1] = MyMath.IRound(py*65536);
														errArr[np0,2] = MyMath.IRound((py+gc)*65536);
													}
													if (it < nel) {
														nSpt[it]++;
														ssqr[it] += MyMath.sqr((py+gc)*wl);
													}
													Ph[i,j] = (short)((py+gc)*65536);
												}
												py += gc;
												if (stage==1)
													minsph += py*py;
											}
											if (stage==0 || stage == 2)
											if (goodam && py*py<4*minsph) {
												for (int k=0; k<vars1; k++)
													ch1[k] = 0;
												ch1[nl+0] = 1;
												ch1[nl+1] = py2;
												ch1[nl+2] = j;
												ch1[nl+3] = py2*py2;
												ch1[nl+4] = (double)j*j/iy;
												int jm = MyMath.IRound(am/step);
												jm = Math.Min(nel-1, Math.Max(0, jm));
												ch1[jm] = -1;
												ch1[vars1] = sp*wl;
												matr.AddLine (ch1, 1);
												np1++;
											}
										}
										np0++;
										continue;
									}
								if (stage == 3) //Delete
									Ph[i,j] = 0;

							}
							if (h != 0)
								av = h;
						}
					}
					if (stage==0 || stage == 2) {
						LogWin.Default.Log.WriteLine ("AmpDep: f={0},K={1},{2} points", kFq, stage, np1);
						nsav = np0;
						// Each pair of neighbouring nodes is pulled toward equal values with
						// weight np0/10/nel, and the node sum is pulled toward 0 with weight
						// np0/10. For example, 50500 points with 101 nodes give weights of 50 and
						// 5050.
						for (int i=1; i<nel; i++) {
							for (int j=0; j<=vars1; j++)
								ch1[j] = 0;
							ch1[i-1] = -1;
							ch1[i] = 1;
							matr.AddLine (ch1, np0/10.0/nel);
						}
						for (int i=0; i<nel; i++)
							ch1[i] = 1;
						for (int i=nel; i<nel+5; i++)
							ch1[i] = 0;
						matr.AddLine (ch1, np0/10.0);
						matr.GetBest (ch);
					} else if (stage == 3) {
						// SetArray copies only the first nel entries, which are the amplitude
						// nodes.
						adc.SetArray (kFq, ch);
						adc.SetError (kFq, errArr);
						adc.SetSigma (kFq, ssqr, nSpt);
					} else {
						// minsph becomes the mean squared residual in turns² over all plane
						// points; its square root times wl is what gets logged.
						minsph /= np0;
						LogWin.Default.Log.WriteLine ("AmpDep: f={0},K=1,sigma={1:F0} mcm", kFq, Math.Sqrt(minsph)*wl);
					}
				}
			}
			EraseAMaps ();
			return adc;
		}

		int [][] m_aPlnID;
		MemI[] m_aMaps;
		int m_aNPln;

		/// <summary>
		/// Drops the region maps once fitting is finished; m_aPlnID and m_aNPln stay set.
		/// </summary>
		void EraseAMaps ()
		{
			if (m_aMaps != null)
				m_aMaps = null;
		}
		/// <summary>
		/// Stage 0 fits, for each plane, a vector p with p·v = 1 over its 3D points. Stage 1
		/// measures the rms of the signed distances (p·v - 1)/|p| and sums, per frequency, the
		/// wrapped difference between D/wavelength and the phase. Stage 2 refits using only points
		/// within twice that rms. No matrices are built in stage 1.
		/// </summary>
		double[,] FindPlanes (out double[] zph)
		{
			double[,] planes = new double[m_aNPln,3];
			double[] ch = new double[4];
			int nfr = rays.NFreqs ();
			zph = new double[nfr];
			int[] wls = new int[nfr];
			MemS[] pha = new MemS[nfr];
			int kFq;
			for (kFq=0; kFq<nfr; kFq++)
				wls[kFq] = rays.Corrector(kFq).WaveLength;
			double deltac2 = 0;
			int ndist = 0;
			int nzer = 0;
			for (int stage=0; stage<3; stage++) {
				SQMatr[] matr = new SQMatr[m_aNPln];
				if (stage != 1)
					for (int i=0; i<m_aNPln; i++)
						matr[i] = new SQMatr (3);
				else {
					deltac2 = 0;
					ndist = 0;
				}
				for (int ir=0; ir<nrsp; ir++) {
					RSPadM rsp = rspArr[ir];
					MemI D = (MemI) rsp.GetBedArray ("D");
					MemF AX = (MemF) rsp.GetBedArray ("AX");
					MemF AY = (MemF) rsp.GetBedArray ("AY");
					for (kFq=0; kFq<nfr; kFq++)
						pha[kFq] = (MemS) rsp.GetBedArray ("Ph"+kFq);
					int ix = rsp.Grid.NX;
					int iy = rsp.Grid.NY;

					double kf = 1<<17;
					for (int i = 0; i<ix; i++)
						for (int j = 0; j<iy; j++) {
							int nl = m_aPlnID[ir][m_aMaps[ir][i,j]];
							int kd = D[i,j];
							if (nl>=0 && kd!=0) {
								VD3 v3pt = rays.Deflector.GetPointByFS(MyMath.IRound(AX[i,j]*kf), MyMath.IRound(AY[i,j]*kf), kd);
								double delta = 0;
								if (stage != 0) {
									delta = (planes[nl,0]*v3pt.X+planes[nl,1]*v3pt.Y+planes[nl,2]*v3pt.Z-1)/MyMath.pyth(planes[nl,0],planes[nl,1],planes[nl,2]);
								}
								if (stage == 1) {
									deltac2 += delta*delta;
									ndist++;
									for (kFq=0; kFq<nfr; kFq++) {
										int wph = pha[kFq][i,j];
										double deltaphi = (double)kd/wls[kFq]-wph*1.0/(1<<16);
										deltaphi -= Math.Round(deltaphi);
										// Each difference is shifted by whole turns toward the
										// running mean, so values near ±0.5 do not cancel out:
										// with a mean of 0.45, -0.48 becomes 0.52.
										if (nzer != 0)
											deltaphi += Math.Round(zph[kFq]/nzer-deltaphi);
										zph[kFq] += deltaphi;
									}
									nzer++;
								} else if (stage == 0 || Math.Abs(delta) <= 2*deltac2) {
									ch[0] = v3pt.X;
									ch[1] = v3pt.Y;
									ch[2] = v3pt.Z;
									ch[3] = 1;
									matr[nl].AddLine (ch, 1);
								}
							}
						}
				}
				if (stage == 1) {
					deltac2 = Math.Sqrt(deltac2/ndist);
				} else {
					for (int i=0; i<m_aNPln; i++) {
						matr[i].GetBest (ch);
						for (int j=0; j<3; j++)
							planes[i,j] = ch[j];
					}
				}
			}
			for (kFq=0; kFq<nfr; kFq++) {
				// zph is summed only in stage 1, and here it becomes the mean offset in turns.
				zph[kFq] /= nzer;
			}
			return planes;
		}

		/// <summary>
		/// Builds a histogram of amplitudes 1 to 31999 over plane pixels of all pads. amin is the
		/// last amplitude whose cumulative count is still below 1% of the total, and amax is the
		/// first that reaches 99%. With 1000 points, those thresholds are counts of 10 and 990.
		/// </summary>
		void GetFreqStat (int c, out int amin, out int amax, double[] axav, double[] ayav)
		{
			int npts = 32000;
			int[] amps = new int[npts];
			int nav = 0;
			int i;
			for (i=0; i<npts; i++)
				amps[i] = 0;
			for (int ir=0; ir<nrsp; ir++) {
				RSPadM rsp = rspArr[ir];
				MemS A = (MemS) rsp.GetBedArray ("A"+c);
				MemF AY = (MemF) rsp.GetBedArray ("AY");
				MemF AX = (MemF) rsp.GetBedArray ("AX");
				int ix = rsp.Grid.NX;
				int iy = rsp.Grid.NY;
				double axav0 = 0;
				double ayav0 = 0;
				int nav0 = 0;
				for (int j = 0; j<ix; j++)
					for (int k = 0; k<iy; k++) {
						int nl = m_aPlnID[ir][m_aMaps[ir][j,k]];
						if (nl>=0) {
							int am = A[j,k];
							if (am>0 && am<32000) {
								amps[am]++;
								nav++;
								ayav0 += AY[j,k];
								axav0 += AX[j,k];
								nav0++;
							}
							
						}
					}
				// The means cover only the same plane pixels that went into the histogram.
				axav[ir] = axav0/nav0;
				ayav[ir] = ayav0/nav0;
			}

			amin = 0;
			amax = npts;
			int sum = 0;
			for (int i1=0; i1<npts; i1++) {
				sum += amps[i1];
				if (sum < nav*0.01)
					amin = i1;
				if (sum >= nav*0.99) {
					amax = i1;
					break;
				}
			}
		}

		/// <summary>
		/// Labels each pad's mask into regions, and if SplitMap finds none, the whole grid becomes
		/// region 1. Regions with more than 100 pixels get consecutive plane ids shared across all
		/// pads; label 0 and smaller regions get -1.
		/// </summary>
		void FindAreas ()
		{
			m_aMaps = new MemI[nrsp];
			m_aPlnID = new int[nrsp][];
			m_aNPln = 0;
			for (int ir=0; ir<nrsp; ir++) {
				BitMask bp = rspArr[ir].GetBedBitMask ("bUserMask");
				int mx;
				m_aMaps[ir] = bp.SplitMap (out mx);
				if (mx == 0) {
					for (int i=0; i<bp.NX; i++)
						for (int j=0; j<bp.NY; j++)
							m_aMaps[ir][i,j] = 1;
					mx = 1;
				}
				// m_aPlnID first counts pixels per label, then the same array is reused to hold
				// the plane ids.
				m_aPlnID[ir] = new int[mx+1];
				for (int i=0; i<bp.NX; i++)
					for (int j=0; j<bp.NY; j++)
						m_aPlnID[ir][m_aMaps[ir][i,j]]++;
				m_aPlnID[ir][0] = -1;
				for (int i=1; i<=mx; i++)
					if (m_aPlnID[ir][i]>100)
						m_aPlnID[ir][i] = m_aNPln++;
					else
						m_aPlnID[ir][i] = -1;
			}
		}
	}
}
