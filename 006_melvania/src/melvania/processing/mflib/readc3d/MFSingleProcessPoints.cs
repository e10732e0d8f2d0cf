/*
 * Combines several MFProcessPoint areas into one and corrects points using marker readings.
 * MFSingleProcessPoint forwards section checks, angle queries and points to each area, tracks a
 * state per area, and ends once every area is complete. Marker angle ranges come from the
 * deflector. While the mirror angle is inside a range, RMarker accumulates each frequency's
 * amplitude and phase. On leaving the range, the smoothed readings are compared with the
 * corrector's marker data to give a per-frequency distance correction for later points.
 * MFDummyProcessPoints is a no-op area bounded by an optional maximum pan.
 */
using System;
using melvania.CorrLib;
using melvania.lib.Gen;
using melvania.lib.Interfaces;
using melvania.processing.mflib.common;
using norlania.lib.data;
using norlania.lib.math;
using System.Collections;

namespace melvania.processing.mflib.readc3d
{
	public class MFSingleProcessPoint : MFProcessPoint
	{
		/// <summary>
		/// Order matters: WantSect and NextAngle consult only areas below AREA_WRONGPASS, and only
		/// AREA_ACTIVE areas receive points.
		/// </summary>
		const int AREA_ACTIVE = 0;
		const int AREA_WRONGSECTION = 1;
		const int AREA_WRONGPASS = 2;
		const int AREA_COMPLETE = 3;

		RayInfoEx m_conf;
		int m_currpass;

		/// <summary>
		/// Global frequency indices for the current pass, with row k of m_Marker belonging to
		/// m_fidx[k]. SetNPass fills this and must run before points arrive.
		/// </summary>
		int[] m_fidx;
		int m_nfreq;

		MFProcessPoint[] m_Areas;
		int m_nAreas;
		int[] m_activeAreas;
		bool[] m_lastGood;

		RMarker[,] m_Marker;
		int[] m_MAngles;
		int m_nMark;
		int[] m_ActiveMarker;
		double[] m_AM_amp;
		double[] m_AmpCorr;
		double[] m_DistCorr;

		/// <summary>
		/// The same array is reused for every NextAngle result, so callers must copy it before the
		/// next call.
		/// </summary>
		int[] m_RetAngle;
		bool m_printStat;
		ArrayList m_scanPrinted = new ArrayList();

		public MFSingleProcessPoint(RayInfoEx conf, bool _printStat)
		{
			m_printStat = _printStat;
			m_conf = conf;
			m_currpass = -1;
			m_nfreq = conf.NFreqs();

			IRayDeflector defl = conf.Deflector;

			// Angles come in start/end pairs, scaled by a fixed factor and rounded. With no
			// angles, m_nMark stays 0 and no marker work is done.
			int[] ma = defl.GetMarkerAngles();
			if (ma != null)
			{
				ma = (int[])ma.Clone();
				for (int i = 0; i < ma.Length; i++)
				{
					ma[i] = MyMath.IRound(ma[i] * 3314.017975308642);
				}
				m_MAngles = ma;
				m_nMark = m_MAngles.Length / 2;
			}
			m_Marker = new RMarker[m_nfreq, m_nMark];

			for (int i = 0; i < m_nfreq; i++)
			{
				for (int k = 0; k < m_nMark; k++)
				{
					m_Marker[i, k] = new RMarker();
				}
			}

			m_Areas = new MFProcessPoint[0];
			m_nAreas = 0;
			m_ActiveMarker = new int[m_nfreq];
			m_AM_amp = new double[m_nfreq];
			m_AmpCorr = new double[m_nfreq];
			m_DistCorr = new double[m_nfreq];

			for (int i = 0; i < m_nfreq; i++)
			{
				m_AM_amp[i] = m_DistCorr[i] = 0;
				m_AmpCorr[i] = 1;
				m_ActiveMarker[i] = -1;
			}
			m_RetAngle = new int[3];
		}

		public void SetMarkerLog()
		{
			for (int i = 0; i < m_nfreq; i++)
			{
				for (int k = 0; k < m_nMark; k++)
				{
					m_Marker[i, k].SetSaveLog();
				}
			}
		}

		/// <summary>
		/// Adding an area resets every area's state to active and its last-good flag to false.
		/// </summary>
		public void AddArea(MFProcessPoint area)
		{
			MFProcessPoint[] a_areas = new MFProcessPoint[m_nAreas + 1];

			for (int i = 0; i < m_nAreas; i++)
				a_areas[i] = m_Areas[i];
			a_areas[m_nAreas] = area;
			m_Areas = a_areas;
			m_nAreas++;


			m_activeAreas = new int[m_nAreas];
			m_lastGood = new bool[m_nAreas];
			for (int i = 0; i < m_nAreas; i++)
			{
				m_activeAreas[i] = AREA_ACTIVE;
				m_lastGood[i] = false;
			}
		}

		public override void SetNPass(int np)
		{
			m_currpass = np;
			m_fidx = m_conf.FreqsForPass(np);
			foreach (MFProcessPoint area in m_Areas)
				area.SetNPass(np);
		}

		/// <summary>
		/// Test for a pointing to a marker and for markers.
		/// </summary>
		public bool TestMarkers(AmpDistPT[] pt, int mir)
		{
			bool ret = false;

			int n = Math.Min(m_fidx.Length, pt.Length);

			for (int i = 0; i < m_nMark; i++)
			{
				// Inside a marker range, points accumulate. Otherwise any open coil is closed, and
				// only frequency 0's result decides whether the sweep has just left the marker.
				if (AngleMath.AngleInside(mir, m_MAngles[i * 2], m_MAngles[i * 2 + 1]))
				{
					ret = true;
					for (int k = 0; k < n; k++)
						m_Marker[k, i].AddPoint(pt[k].Amp, pt[k].Dist);
				}

				else
				{
					bool just = m_Marker[0, i].CloseCoil();
					for (int k = 1; k < n; k++)
						m_Marker[k, i].CloseCoil();

					if (just)
						for (int k = 0; k < n; k++)
						{
							double amp, ph;
							amp = m_Marker[k, i].AmpAvg;
							ph = m_Marker[k, i].PhAvg;
							{
								// && binds first: keep updating the marker already in use, or
								// switch to a brighter marker whose amplitude stays below 20000.
								if (i == m_ActiveMarker[k]
									|| amp > m_AM_amp[k] && amp < 20000)
								{
									IRayCorrData data = m_conf.Corrector(m_fidx[k]);
									m_ActiveMarker[k] = i;
									m_AM_amp[k] = amp;
									double[] mdata = data.MarkerData;
									double wlen = data.WaveLength;
									if (mdata != null)
									{
										// mdata holds three values per marker. Example: a
										// reference amplitude of 1000 over a measured 800 gives a
										// factor of 1.25. The distance correction is the reference
										// phase plus ZPhase, times 2^32 over the wavelength, minus
										// the measured median phase.
										m_AmpCorr[k] = mdata[3 * i] / amp;
										m_DistCorr[k] = (mdata[3 * i + 1] + data.ZPhase)
											* 4.294967296E9 / wlen - ph;
									}
								}

							}
						}
				}
			}

			return ret;
		}

		public override bool WantSect(C3DSectHeader head)
		{
			bool flag = false;
			// Declining areas become AREA_WRONGSECTION and are asked again for the next section;
			// complete areas are never asked again.
			for (int i = 0; i < m_nAreas; i++)
			{
				if (m_activeAreas[i] < AREA_WRONGPASS)
				{
					if ((m_Areas[i].WantSect(head)))
					{
						m_activeAreas[i] = AREA_ACTIVE;
						flag = true;
					}
					else
						m_activeAreas[i] = AREA_WRONGSECTION;
				}
			}

			return flag;
		}

		public override int[] NextAngle(int[] val)
		{
			// resind starts at 2 as a sentinel. The lowest component index returned by any area
			// wins, and a negative index stops the search at once.
			int resind = AREA_WRONGPASS;
			uint mn = 0;
			uint mx = 0;

			for (int i = 0; i < m_nAreas; i++)
			{
				if (m_activeAreas[i] < AREA_WRONGPASS)
				{
					int[] vax = m_Areas[i].NextAngle(val);
					if (vax != null)
					{
						if (vax[0] < resind)
						{
							resind = vax[0];
							if (resind < 0)
								break;
							// Bounds are kept as unsigned offsets ahead of the current value, so
							// min and max work across wrap-around. A bound just behind the current
							// value becomes a huge offset.
							mn = (uint)(vax[1] - val[resind]);
							mx = (uint)(vax[2] - val[resind]);
						}
						else if (vax[0] == resind)
						{
							mn = Math.Min(mn, (uint)(vax[1] - val[resind]));
							mx = Math.Max(mx, (uint)(vax[2] - val[resind]));
						}
					}
				}
			}
			// Compares the component index with 0. A component-0 range is widened to cover the
			// markers, or becomes -1 if val[0] is already inside one. Example: val[0] 1000 with
			// areas returning [0,1500,1800] and [0,1200,2000] gives offsets 200 to 1000, and a
			// marker at 3000 to 3100 widens the result to [0,1200,3100].
			if (resind == AREA_ACTIVE)
			{
				for (int i = 0; i < m_nMark; i++)
				{
					if (AngleMath.AngleInside(val[0], m_MAngles[2 * i], m_MAngles[2 * i + 1]))
					{
						resind = -1;
						break;
					}
					mn = Math.Min(mn, (uint)(m_MAngles[2 * i] - val[resind]));
					mx = Math.Max(mx, (uint)(m_MAngles[2 * i + 1] - val[resind]));
				}
			}

			if (resind == AREA_WRONGPASS)
				return null;

			// For a negative index only slot 0 is written, so slots 1 and 2 keep the previous
			// call's values.
			m_RetAngle[0] = resind;

			if (resind >= 0)
			{
				m_RetAngle[1] = (int)(mn + val[resind]);
				m_RetAngle[2] = (int)(mx + val[resind]);
			}

			return m_RetAngle;
		}

		public override void Process(AmpDistPT[] pt, int ax, int ay, bool qjmp, out bool wantIt)
		{
			wantIt = false;

			// Markers are tested on uncorrected distances, because the correction itself comes
			// from raw marker phase.
			if (m_nMark != 0)
				wantIt = TestMarkers(pt, ax);

			for (int i = 0; i < pt.Length; i++)
			{
				if (pt[i].Amp < 0)
					throw new Exception("Negative amplitude in MFProcessPoint");
				// Changes the caller's points in place, indexed by position in the array.
				pt[i].Dist += m_DistCorr[i];
			}

			for (int i = 0; i < m_nAreas; i++)
			{
				if (m_activeAreas[i] == AREA_ACTIVE)
				{
					// The flag is forced on after a call that did not report good, or after the
					// area was inactive.
					bool flg = qjmp || !m_lastGood[i];
					bool good;
					m_Areas[i].Process(pt, ax, ay, flg, out good);

					m_lastGood[i] = good;
					if (good)
						wantIt = true;
					if (m_Areas[i].IsComplete)
						m_activeAreas[i] = AREA_COMPLETE;
				}
				else
					m_lastGood[i] = false;
			}

			// With no areas, this ends on the first call.
			if (IsArrayComplete(m_Areas))
				EndProcess();
		}

		public override void DoClose()
		{
			if (m_Areas != null)
				foreach (MFProcessPoint p in m_Areas)
					p.EndProcess();
			if (m_printStat)
			{
				// cf is the wavelength divided by 2^32. Missing marker data prints zero
				// references.
				for (int i = 0; i < m_fidx.Length; i++)
					for (int k = 0; k < m_nMark; k++)
					{
						IRayCorrData data = m_conf.Corrector(m_fidx[i]);
						double[] mdata = data.MarkerData;
						LogWin.Default.Log.WriteLine("Frequency {0} Marker {1}:", i, k);
						m_Marker[i, k].PrintStatistics(data.WaveLength / 4.294967296E9,
							mdata == null ? 0 : mdata[3 * k], mdata == null ? 0 : mdata[3 * k + 1],
							data.ZPhase);
					}
			}
        }

        public double[,] GetMarkerInfo()
        {
            if(m_nMark == 0)
                return null;

            // Rows cover m_nfreq, but only the current pass's frequencies are filled. Each marker
            // gets three columns: average amplitude, average phase less ZPhase, and a third left
            // at zero.
            double [,] mrk = new double [m_nfreq,3*m_nMark];

			for (int i = 0; i < m_fidx.Length; i++)
				for (int k = 0; k < m_nMark; k++)
				{
					IRayCorrData data = m_conf.Corrector(m_fidx[i]);
                    m_Marker[i, k].GetAverage(data.WaveLength / 4.294967296E9, out mrk[i, 3 * k], out mrk[i, 3 * k + 1]);
                    mrk[i, 3 * k + 1] -= data.ZPhase;
				}
            return mrk;
        }

		public void SetParam(MFMakeScanParams msParm)
		{
		}

		public override void Abort()
		{
			if (m_Areas != null)
			{
				foreach (MFProcessPoint p in m_Areas)
					p.Abort();
				m_Areas = null;
			}
		}

        public double[,] GetMarkerLog(int j)
        {
            // Rows are the longest marker log for frequency j, and shorter logs leave zeros.
            // Without SetMarkerLog the result has no rows.
            int pl = 0;

            for (int i = 0; i < m_nMark; i++)
            {
                pl = Math.Max(pl, m_Marker[j, i].PLog);
            }

            double[,] logs = new double[pl, 2*m_nMark];

            for (int i = 0; i < m_nMark; i++)
            {
                RMarker mk = m_Marker[j, i];
                for (int k = 0; k < mk.PLog; k++)
                {
                    logs[k, 2 * i] = mk.AmpArr[k];
                    logs[k, 2 * i + 1] = mk.PhArr[k];
                }
            }

            return logs;
        }
    }

	/// <summary>
	/// Accumulates one marker's amplitude and phase for one frequency over successive coils. It
	/// keeps per-coil averages, a median over the last nine, an optional log, and weighted sums for
	/// a linear fit across coils.
	/// </summary>
	internal class RMarker
	{
		const int LARR = 9;

		int NPoints;
		double AmpSum, PhSum;
		public double AmpAvg, PhAvg;
		private double[] AmpAvgArr, PhAvgArr;
		int LArr;
		int NCoil;
		double RWeight0, RWeight1, RWeight2;
		double RAmpSum, RAmpCf, RPhSum, RPhCf;
		double RPhSqr;
		public double[] AmpArr, PhArr;
		int LLog;
		public int PLog;
		int m_nPhErr;
		double lastPh;

		internal RMarker()
		{
			NPoints = NCoil = 0;
			RWeight0 = RWeight1 = RWeight2 = 0;
			AmpSum = PhSum = RAmpSum = RAmpCf = RPhSum = RPhCf = 0;
			AmpAvgArr = new double[LARR];
			PhAvgArr = new double[LARR];
		}

		internal void SetSaveLog()
		{
			LLog = 10000;
			AmpArr = new double[LLog];
			PhArr = new double[LLog];
		}

		internal void AddPoint(double amp, double ph)
		{
			// Each coil's first point sets the reference, and later points move it an eighth of
			// the way; example: reference 1000 and phase 1800 give 1100. A jump of more than
			// 1000000000 is counted as an error and dropped, though the reference has already
			// moved.
			ph = MyMath.RFraction(ph, lastPh, 4.294967296E9);
			double dph = ph - lastPh;
			if (NPoints == 0)
				lastPh = ph;
			else
			{
				lastPh += dph / 8;

				if (Math.Abs(dph) > 1000000000)
				{
					m_nPhErr++;
					return;
				}
			}
			NPoints++;
			AmpSum += amp;
			PhSum += ph;
		}

		internal bool CloseCoil()
		{
			if (NPoints == 0)
				return false;

			AmpAvg = AmpSum / NPoints;
			PhAvg = PhSum / NPoints;
			// Sliding window of the last nine coil averages; when it is full, the oldest entry is
			// shifted out.
			if (LArr == LARR)
			{
				for (int i = 1; i < LARR; i++)
				{
					AmpAvgArr[i - 1] = AmpAvgArr[i];
					PhAvgArr[i - 1] = PhAvgArr[i];
				}
				LArr--;
			}
			AmpAvgArr[LArr] = AmpAvg;
			PhAvgArr[LArr] = PhAvg;
			LArr++;

			if (PLog < LLog)
			{
				AmpArr[PLog] = AmpAvg;
				PhArr[PLog] = PhAvg / 4.294967296E9;
				PLog++;
			}

			// Weighted sums for fitting value = c0 + c1 * coil index, with each coil weighted by
			// its point count. PhAvg * PhSum equals the point count times the squared average,
			// which the variance needs.
			RAmpSum += AmpSum;
			RAmpCf += AmpSum * NCoil;
			RPhSum += PhSum;
			RPhCf += PhSum * NCoil;
			RPhSqr += PhAvg * PhSum;
			RWeight0 += NPoints;
			RWeight1 += NPoints * NCoil;
			RWeight2 += NPoints * MyMath.sqr(NCoil);

			// The public averages become window medians, which TestMarkers reads after closing.
			AmpAvg = Median(AmpAvgArr, LArr);
			PhAvg = Median(PhAvgArr, LArr);
			NCoil++;
			AmpSum = PhSum = 0;
			NPoints = 0;
			return true;
		}

		/// <summary>
		/// Picks the element with exactly LArr/2 elements ranked above it, breaking ties by index
		/// and narrowing a bracket to skip candidates. Example: [3,1,2] gives 2, and [1,2,3,4]
		/// gives 2, the lower middle.
		/// </summary>
		private double Median(double[] Arr, int LArr)
		{
			int ihalf = LArr / 2;
			double mn = double.MinValue;
			double mx = double.MaxValue;

			for (int i = 0; i < LArr; i++)
			{
				double val = Arr[i];
				if (val < mn || val > mx)
					continue;

				// now counts
				int count = 0;
				for (int k = 0; k < LArr; k++)
				{
					double value2 = Arr[k];
					if (k <= i ? (value2 > val) : (value2 >= val))
						count++;
				}
				if (count == ihalf)
					return val;

				if (count < ihalf)
					mx = val;
				else
					mn = val;
			}
			return (mn + mx) / 2;
		}

		internal void PrintStatistics(double cf,
			double a0, double p0, double zp)
		{
			// Solves the 2x2 normal equations. With fewer than two distinct coil indices, det is
			// zero and the double results are infinite or NaN.
			double det = RWeight0 * RWeight2 - RWeight1 * RWeight1;

			double c00 = (RAmpSum * RWeight2 - RAmpCf * RWeight1) / det;
			double c01 = (RWeight0 * RAmpCf - RWeight1 * RAmpSum) / det;
			double c10 = (RPhSum * RWeight2 - RPhCf * RWeight1) / det;
			double c11 = (RWeight0 * RPhCf - RWeight1 * RPhSum) / det;

			// Scales the slope to the change over all coils and moves the intercept to the middle
			// coil. Example: with 5 coils, drift is 4 times the slope and the average is the value
			// at coil 2.
			c01 *= NCoil - 1;
			c00 += c01 / 2;

			c11 *= NCoil - 1;
			c10 += c11 / 2;

			double var = RPhSqr / RWeight0 - MyMath.sqr(RPhSum / RWeight0);

			LogWin.Default.Log.WriteLine("Average: ({0:F1} {1:F0}) ", c00, c10 * cf - zp);
			LogWin.Default.Log.WriteLine("Drift: ({0:F1} {1:F0}) ", c01, c11 * cf);
			LogWin.Default.Log.WriteLine("Intercoil Phase Variation: ({0:F2}) ",
				Math.Sqrt(Math.Max(var, 0)) * cf);

			if (a0 != 0)
			{
				LogWin.Default.Log.WriteLine("ZENDENIX: ({0:F1} {1:F0}) ", a0, p0);
				LogWin.Default.Log.WriteLine("Correction: acf={0:F4} dph={1:F0}",
					a0 / c00, MyMath.IRound((p0 + zp) / cf - c10) * cf);
			}

			if (m_nPhErr != 0)
			{
				// Share of errors among all points seen, accepted plus rejected.
				double prerror = ((double)m_nPhErr) / (m_nPhErr + RWeight0);
				LogWin.Default.LogEx.WriteLine("*** Marker Errors: {0} phase errors ({1:F4}%)",
					m_nPhErr, prerror * 100);
			}
		}

		internal void GetAverage(double cf, out double amp, out double ph)
		{
			amp = RAmpSum / RWeight0;
			ph = (RPhSum / RWeight0) * cf;
		}
	}

	public class MFDummyProcessPoints : MFProcessPoint
	{
		uint AMax = uint.MaxValue;

		public MFDummyProcessPoints()
		{
		}

		public MFDummyProcessPoints(uint amax)
		{
			this.AMax = amax;
		}

		public override void SetNPass(int np)
		{
		}

		public override bool WantSect(C3DSectHeader head)
		{
			// Unsigned compare, so the default uint.MaxValue accepts every section.
			if ((uint)head.PanStart > AMax)
				return false;
			return true;
		}

		/// <summary>
		/// Past AMax on component 1, it asks for component 1 up to AMax; otherwise it returns a
		/// component-0 range ending just before val[0].
		/// </summary>
		public override int[] NextAngle(int[] val)
		{
			if ((uint)val[1] > AMax)
				return new int[3] { 1, 0, (int)AMax };
			return new int[3] { 0, val[0] - 0x1000000, val[0] - 1 };
		}

		public override void Process(AmpDistPT[] pt, int ax, int ay,
			bool qjmp, out bool wantIt)
		{
			wantIt = false;
		}

		public override void DoClose()
		{
		}

		public override void Abort()
		{
		}
	}
}
