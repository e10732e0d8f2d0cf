/*
 * Holds, for each frequency, an amplitude correction curve sampled every m_step, along with error
 * tables and per-cell sigma values filled in by the fitting code.
 */
using System;

namespace melvania.processing.mflib.work
{
	public class AmpDepCorr
	{
		int m_nfr;
		int m_step;
		int m_len;
		int[,] m_arr;
		int[][,] m_error;
		bool m_sqrt;
		double[,] m_sigma;

		public AmpDepCorr (int _nfr, int _step, int _len, bool _sqrt)
		{
			m_nfr = _nfr;
			m_len = _len;
			m_step = _step;
			m_arr = new int[_nfr,_len];
			m_error = new int[_nfr][,];
			m_sigma = new double[_nfr,_len];
			m_sqrt = _sqrt;
		}

		public int GetStep ()
		{
			return m_step;
		}

		public int GetCorr (int f, int am)
		{
			if (am < 0)
				return m_arr[f,0];
			// With m_sqrt set, am is first mapped to sqrt(am·20000). Between nodes the value is
			// interpolated: with step 200 and am 500, the result is 0.5·m_arr[f,2] +
			// 0.5·m_arr[f,3]. A negative am uses the first node, and positions past the last node
			// use the last node.
			double dam = m_sqrt? Math.Sqrt(am*20000.0): am;
			double pos = dam*1.0/m_step;
			if (pos >= m_len-1)
				return m_arr[f,m_len-1];
			int cell = (int)pos;
			pos -= cell;
			return (int)(m_arr[f,cell]*(1-pos)+m_arr[f,cell+1]*pos);
		}

		public void SetArray (int f, double[] arr)
		{
			for (int i=0; i<m_len; i++)
				m_arr[f,i] = (int)arr[i];
		}
		public void SetError (int f, int[,] err)
		{
			m_error[f] = err;
		}
		public int NFr {
			get{ return m_nfr; }
		}
		public int[,] GetError (int f)
		{
			return m_error[f];
		}

		internal void SetSigma (int c, double[] ssqr, int[] nspt)
		{
			for (int i=0; i<m_len; i++) {
				// Cells that have no points keep their previous sigma.
				if (nspt[i] != 0)
					m_sigma[c,i] = Math.Sqrt(ssqr[i]/nspt[i]);
			}
		}
		public object GetSigma (int c, int u)
		{
			return m_sigma[c,u];
		}
	}
}
