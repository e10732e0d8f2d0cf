/*
 * Resolves the ambiguity of phases measured at several frequencies by combining them into one
 * phase of a lower synthetic frequency. The constructor first lets GetSyntFreq express every
 * frequency as an integer multiple m_coeff of that synthetic frequency. FindMatrix then builds and
 * reduces integer rows that cancel the synthetic phase, and the constructor logs them and sets
 * m_MinErr. Phases passed in are integers in units of 1/2^32 cycle, one per frequency in
 * constructor order. GetSyntPhase unwraps them, while GetErr and Disparity measure how well a
 * candidate synthetic phase fits them.
 */
using System;
using System.IO;

using melvania.lib.Gen;

namespace melvania.CorrLib
{
	public struct PhasePT {
		public double X;
		public double Y;
		public PhasePT(double _X, double _Y) {
			X = _X;
			Y = _Y;
		}
		public static PhasePT Zero { get { return new PhasePT(0, 0); } }
		public double	Ampl() { return Math.Sqrt(X*X+Y*Y); }
		public double	Phase() { return norlania.lib.math.MyMath.GetPhase(Y, X); }
	};
	public struct AmpDistPT {
		public double Amp;
		public double Dist;
		public AmpDistPT(double _Amp, double _Dist) {
			Amp = _Amp; Dist = _Dist;
		}
	};

	// Data for resolving discontinuous phase
	public class MFResolver : IMFResolver {
		/// <summary>
		/// Integer weights over the NF phases, one row each. Each row's product with m_coeff is
		/// zero, and the extra last column holds the multiplier GetSyntPhase applies to that row's
		/// rounded cycle count.
		/// </summary>
		int[,]		m_matr;
		int			m_D;
		double		m_LAmb;
		double		m_MinErr;
		double		m_MinFreq;
		int			m_NF;
		int[]		m_coeff;
		int[]		m_weight;

		public MFResolver(double[] freqs, double fmin, int[] ww) {
			m_NF = freqs.Length;
			m_weight = new int[m_NF];
			for (int i = 0; i < m_NF; i++)
				m_weight[i] = ww == null ? 1 : ww[i];
			FindMatrix(freqs, fmin);
			PrintResult(LogWin.Default.Log);
			SetMinErr();
		}
		
		public int		NF { get { return m_NF; } }
		public double	LAmb { get { return m_LAmb; } }
		public double	MinFreq { get { return m_MinFreq; } }
		
		/// <summary>
		/// The weighted sum phase*coeff*weight is corrected by each of the first NF-1 rows' rounded
		/// whole-cycle count times its last column, then divided by m_D. Finally it is moved by
		/// whole cycles to the value nearest ctr, so 3.2 with ctr 10 becomes 3.2 + round(6.8) =
		/// 10.2.
		/// </summary>
		public double GetSyntPhase(int[] phase, double ctr) {
			double res = 0.0;
			for (int i = 0; i < m_NF; i++)
				res += (double)phase[i]*(double)m_coeff[i]*m_weight[i];
			res /= 4294967296.0;
			for (int i = 0; i < m_NF - 1; i++) {
				double tmp = 0.0;
				for (int j = 0; j < m_NF; j++)
					tmp += (double)phase[j]*(double)m_matr[i, j];
				res += m_matr[i, m_NF] * Math.Round(tmp/4294967296.0);
			}
			res /= m_D;
			res += Math.Round(ctr-res);
			return res;
		}

		public double GetDPhase(int[] dphase) {
			double res = 0.0;
			for (int i = 0; i < m_NF; i++)
				res += (double)dphase[i]*(double)m_coeff[i]*m_weight[i];
			res /= (double)m_D * 4294967296.0;
			return res;
		}

		/// <summary>
		/// Sums over the frequencies the squared distance, in cycles, between each measured phase
		/// and sph*coeff once whole cycles are removed; 0 is a perfect fit.
		/// </summary>
		public double GetErr(int[] phase, double sph) {
			double res = 0.0;
			for (int i = 0; i < m_NF; i++) {
				double p = phase[i]/4294967296.0 - sph*m_coeff[i];
				res += norlania.lib.math.MyMath.sqr(p - Math.Round(p));
			}
			return res;
		}

		public double GetMinErr() { return m_MinErr; }
		
		/// <summary>
		/// Smallest error of the GetErr kind over the candidate synthetic phases m_matr[i, NF]/m_D,
		/// taking the measured phases as zero.
		/// </summary>
		void SetMinErr() {
			m_MinErr = Double.MaxValue;
			for (int i = 0; i < m_NF - 1; i++) {
				double ph = m_matr[i, m_NF] / (double)m_D;
				double e = 0.0;
				for (int j = 0; j < m_NF; j++) {
					double t = ph*m_coeff[j];
					e += norlania.lib.math.MyMath.sqr(t - Math.Round(t));
				}
				if (e < m_MinErr)
					m_MinErr = e;
			}
		}

		/// <summary>
		/// Gives each frequency's residual in cycles divided by its coefficient, so entries are in
		/// synthetic cycles; disp needs at least NF elements.
		/// </summary>
		public void Disparity(int[] phase, double sph, double[] disp) {
			for (int i = 0; i < m_NF; i++) {
				double p = phase[i]/4294967296.0 - sph*m_coeff[i];
				disp[i] = (p - Math.Round(p)) / m_coeff[i];
			}
		}

		//	Get syntetic freq (for info outpit) and syntetic corr coeffs
		public static double GetSyntFreq(double[] freqs, double fmin, int[] rcoeff, int[] mcoeff) {
			// With fmin 0 the base is the smallest frequency or nonzero pairwise difference, and
			// each frequency is rounded to a multiple of it. Row swaps and subtractions in Euclid
			// fashion leave the common divisor n in row 0 with integer weights beside it. mcoeff
			// is divided by n and rcoeff set to minus the weights. Example: 10 and 15 MHz give
			// fmin 5, mcoeff 2 and 3, n 1, rcoeff 1 and -1, and return sqrt(325/13) = 5.
			int NF = freqs.Length;
			if (fmin == 0) {
				fmin = freqs[0];
				for (int i = 1; i < NF; i++) {
					fmin = Math.Min(freqs[i], fmin);
					for (int j = 0; j < i; j++) {
						double df = freqs[i]-freqs[j];
						if (df != 0)
							fmin = Math.Min(fmin, Math.Abs(df));
					}
				}
			}
			for (int i = 0; i < NF; i++)
				mcoeff[i] = norlania.lib.math.MyMath.IRound(freqs[i]/fmin);

			int[,] fm = new int[NF, NF+1];
			for (int i = 0; i < NF; i++) {
				fm[i,i] = 1;
				fm[i,NF] = mcoeff[i];
			} 

			int D = NF;
			while (D > 1) {
				for (int i = 0; i < D; i++)
					for (int j = 0; j < i; j++)
						if (fm[i,NF] != 0)
							if (fm[j,NF] == 0 || fm[j,NF] > fm[i,NF])
								for (int k = 0; k <= NF; k++) {
									int tmp = fm[i,k];
									fm[i,k] = fm[j,k];
									fm[j,k] = tmp;
								}
				for (int i = D-1; i > 0; i--) {
					if (fm[i,NF] == 0)
						D = i;
					else {
						for (int j = 0; j < i; j++)
							if (fm[i,NF] % fm[j,NF] == 0) {
								fm[i,NF] = 0;
								break;
							}
						if (fm[i,NF] != 0) {
							int rat = fm[i,NF] / fm[i-1,NF];
							for (int j = 0; j <= NF; j++)
								fm[i,j] -= fm[i-1,j]*rat;
						}
					}
				}
			}
			int n = fm[0,NF];
			double s = 0;
			double l = 0;
			for (int j = 0; j < NF; j++) {
				mcoeff[j] /= n;
				rcoeff[j] = -fm[0,j];
				s += freqs[j]*freqs[j];
				l += mcoeff[j]*mcoeff[j];
			}
			return Math.Sqrt(s/l);
		}
		
		/// <summary>
		/// Since rcoeff·m_coeff is -1, each initial row coeff[i]*rcoeff plus the unit vector e_i
		/// has zero product with m_coeff. The loop then subtracts rounded multiples of shorter
		/// rows, by weighted norm, from longer ones until no pair changes, dropping rows that reach
		/// zero.
		/// </summary>
		void FindMatrix(double[] freqs, double fmin) {
			int[] rcoeff = new int[m_NF];
			m_coeff = new int[m_NF];
			m_MinFreq = GetSyntFreq(freqs, fmin, rcoeff, m_coeff);
			// Half the wavelength of the synthetic frequency, in metres when frequencies are in
			// hertz.
			m_LAmb = 299792458.0/m_MinFreq/2;
			
			m_matr = new int[m_NF, m_NF+1];
			double[] err2 = new double[m_NF];
			m_D = 0;
			for (int i = 0; i < m_NF; i++)
				m_D += m_coeff[i]*m_coeff[i]*m_weight[i]; // COST WEIGHTS!
			int nrows = 0;
			for (int i = 0; i < m_NF; i++) {
				double err = 0.0;
				for (int k = 0; k < m_NF; k++) {
					m_matr[nrows, k] = m_coeff[i]*rcoeff[k];
					if (i == k)
						m_matr[nrows, k]++;
					err += m_matr[nrows, k]*m_matr[nrows, k]/(double)m_weight[k]; // COST WEIGHTS!
				}
				m_matr[nrows, m_NF] = -m_coeff[i]*m_weight[i]; // COST WEIGHTS!
				err2[nrows] = err;
				bool zero = true;
				for (int k = 0; k < m_NF; k++)
					if (m_matr[nrows, k] != 0) {
						zero = false;
						break;
					}
				if (!zero)
					nrows++;
			}
			for(;;) {
				bool trans = false;
				for (int i = 0; i < nrows; i++) {
					for (int j = 0; j < nrows; j++) 
						if (i != j && err2[j] >= err2[i]) {
							double err = 0.0;
							for (int k = 0; k < m_NF; k++)
								err += (double)(m_matr[i, k]*m_matr[j, k])/(double)m_weight[k]; // COST WEIGHTS!
							if (Math.Abs(err) > err2[i]/2) {
								int n = norlania.lib.math.MyMath.Round(1.0 * err / err2[i]);
								int k;
								for (k = 0; k < m_NF; k++)
									m_matr[j, k] -= n*m_matr[i, k];
								m_matr[i, m_NF] += n*m_matr[j, m_NF];
								double e = 0.0;
								for (k = 0; k < m_NF; k++)
									e += (double)(m_matr[j, k]*m_matr[j, k])/(double)m_weight[k]; // COST WEIGHTS!
								err2[j] = e;
								if (e == 0.0) {
									nrows--;
									for (k = 0; k <= m_NF; k++)
										m_matr[j, k] = m_matr[nrows, k];
									err2[j] = err2[nrows];
									j--;
								}
								trans = true;
							}
						}
				}
				if (!trans)
					break;
			}
		}
		
		/// <summary>
		/// Row products with m_coeff must be zero (error 1), each column sum must divide by m_D
		/// (error 2), and the quotients must combine with m_coeff to exactly 1 (error 3).
		/// </summary>
		public void PrintResult(TextWriter tw) {
			tw.WriteLine("NF={0}, LAmb={1:F0}, D={2}", m_NF, m_LAmb, m_D);
			string str = "Coeffs:";
			int i;
			for (i = 0; i < m_NF; i++)
				str += " " + m_coeff[i];
			tw.WriteLine(str);
			tw.WriteLine("Matrix:");
			for (i = 0; i < m_NF-1; i++) {
				str = "";
				for (int j = 0; j <= m_NF; j++)
					str += m_matr[i, j] + " ";
				tw.WriteLine(str);
			}
			bool badmatr = false;
			for (i = 0; i < m_NF-1; i++) {
				int c = 0;
				for (int j = 0; j < m_NF; j++)
					c += m_coeff[j]*m_matr[i, j];
				if (c != 0) {
					tw.WriteLine("Error 1 in line {0}: p={1}", i, c);
					badmatr = true;
				}
			}
			int sc = 0;
			for (int j = 0; j < m_NF; j++) {
				int d = m_coeff[j];
				for (int i1 = 0; i1 < m_NF-1; i1++)
					d += m_matr[i1, j]*m_matr[i1, m_NF];
				if (d % m_D != 0) {
					tw.WriteLine("Error 2 in column {0}: d={1}", j, d);
					badmatr = true;
				}
				sc += m_coeff[j]*(d/m_D);
			}
			if (sc != 1) {
				tw.WriteLine("Error 3: SC={0}", sc);
				badmatr = true;
			}
			if (!badmatr)
				tw.WriteLine("Matrix is OK");
		}
	}
}
