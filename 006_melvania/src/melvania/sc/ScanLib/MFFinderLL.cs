/*
 * Chooses up to two low frequencies, A and B, as m_FCr divided by integers that must divide the
 * window length, and copies them into a FreqStateLL.
 */
using norlania.lib.math;

namespace melvania.sc.ScanLib
{
	public class MFFinderLL
	{
		double m_FCr;

		int m_WP;
		int m_RDA;
		int m_RDB;
		int m_ADC_A;
		int m_ADC_B;
		bool m_UseA;
		bool m_UseB;

		public MFFinderLL(double _FCr)
		{
			m_FCr = _FCr;
		}

		/// <summary>
		/// A new window drops both frequencies, since their dividers were checked against the old
		/// WP.
		/// </summary>
		public void SetWP(int wp)
		{
			m_WP = wp;
			m_UseA = m_UseB = false;
		}

		/// <summary>
		/// Returns m_FCr/n for n from floor(m_FCr/FMin) down to 4; m_FCr=80 and FMin=10 give 80/8
		/// through 80/4.
		/// </summary>
		public double[] GetFreqList(double FMin)
		{
			int im2 = (int)(m_FCr/FMin);
			int ln = im2 - 3;
			double[] ret = new double[ln];
			for (int i=0; i<ln; i++)
				ret[i] = m_FCr/(im2-i);
			return ret;
		}

		/// <summary>
		/// Rounds wp to the nearest multiple of the LCM of both dividers, where a zero frequency
		/// counts as divider 1. Dividers 8 and 6 give 24, so wp=50 becomes 48.
		/// </summary>
		public int GetClosestWP(int wp, double FrA, double FrB)
		{
			int rda = 1;
			int rdb = 1;
			if (FrA != 0)
				rda = MyMath.Round(m_FCr/FrA);
			if (FrB != 0)
				rdb = MyMath.Round(m_FCr/FrB);
			rda = GCD.Lcm(rda, rdb);
			return MyMath.Round(((double)wp)/rda)*rda;
		}

		public bool SetFreqA(double val, int adc)
		{
			int rda = MyMath.Round(m_FCr/val);
			if (m_WP%rda != 0)
				return false;
			m_UseA = true;
			m_RDA = rda;
			m_ADC_A = adc;
			return true;
		}

		public bool SetFreqB(double val, int adc)
		{
			int rdb = MyMath.Round(m_FCr/val);
			if (m_WP%rdb != 0)
				return false;
			m_UseB = true;
			m_RDB = rdb;
			m_ADC_B = adc;
			return true;
		}

		public void SetNoFreqA()
		{
			m_UseA = false;
		}

		public void SetNoFreqB()
		{
			m_UseB = false;
		}

		public void GetFreqStateLL(FreqStateLL res)
		{
			res.SetLowFreqAParams(m_RDA , m_UseA);
			res.SetLowFreqBParams(m_RDB , m_UseB);
			if (m_UseA)
				res.SetLFAConvParams(0, m_WP,  m_WP/m_RDA, m_ADC_A);
			if (m_UseB)
				res.SetLFBConvParams(1, m_WP, m_WP/m_RDB, m_ADC_B);
		}
	}
}
