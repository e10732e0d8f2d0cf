/*
 * Collects, for each point that passes the angle and amplitude checks, every frequency's error
 * relative to the last frequency as a fraction of its wavelength, and adds that vector to a
 * FindDensePoint. GetResult turns the densest area back into per-frequency offsets. SetPointInfo
 * opens a point, and SetPoint must then be called for frequencies 0 to nf-1 in order.
 */
using System;
using norlania.lib.math;
using melvania.CorrLib;
using norlania.lib.math.geom;

namespace melvania.processing.mflib.resolve
{
	public class MFCollectDisparities: ITBProc
	{
		const int MIN_ANGLE = 33554432;
		const int MIN_AMP = 13107200;
		const int MAX_AMP = 1245184000;

		int m_nf;
		int[] m_wl;
		bool m_goodpoint = false;
		int m_nextfr;
		int[] m_errs;
		double[] m_ferrs;
		FindDensePoint m_fdp;

		public MFCollectDisparities (RayInfoEx _corr)
		{
			m_nf = _corr.NFreqs ();
			m_wl = new int[m_nf];
			for (int i=0; i<m_nf; i++)
				m_wl[i] = _corr.Corrector(i).WaveLength;
			m_errs = new int[m_nf];
			m_ferrs = new double[m_nf-1];
			m_fdp = new FindDensePoint (m_nf-1);
		}

		public void SetPointInfo (int n, int ax, int ay, int dist, int flag)
		{
			// A point is rejected from the start when the collector is full or when ay lies within
			// ±MIN_ANGLE.
			m_goodpoint = !m_fdp.IsFull() && ((ay>MIN_ANGLE) || (ay < -MIN_ANGLE));
			m_nextfr = 0;
		}

		public void SetPoint (int n, int _nfr, int am, int ph, int err)
		{
			if (_nfr != m_nextfr || am<MIN_AMP || am>MAX_AMP)
				m_goodpoint = false;
			m_errs[_nfr] = err;
			m_nextfr++;
			if (m_nextfr == m_nf && m_goodpoint) {
				int base1 = m_errs[m_nf-1];
				for (int i=0; i<m_nf-1; i++) {
					// Adding 0.5 before taking the fraction centers the value. For example, an
					// offset of 300 with wavelength 1000 gives 0.8, and GetResult maps that back
					// to (0.8-0.5)·1000 = 300.
					double fv = (m_errs[i]-base1)*1.0/m_wl[i]+0.5;
					m_ferrs[i] = fv-Math.Floor(fv);
				}
				m_fdp.AddPoint (m_ferrs);
			}
		}


		#region ITBProc implementation

		public bool WantLine ()
		{
			return true;
		}

		public bool CloseLine ()
		{
			return true;
		}

		public void Close (int mnf)
		{
		}

		public void Abort (int mnf)
		{
		}

		#endregion

		public int[] GetResult ()
		{
			int[] Res = new int[m_nf];
			double best;
			double[] dbest = m_fdp.GetBestArea (out best);
			for (int i=0; i<m_nf-1; i++) {
				// Res[nf-1] stays 0, since the last frequency is the reference.
				Res[i] = (int)((dbest[i]-0.5)*m_wl[i]);
			}
			return Res;
		}
	}
}
