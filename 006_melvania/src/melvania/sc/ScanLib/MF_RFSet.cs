/*
 * Immutable set of synthesizer settings bound to a reference frequency. The high frequency is
 * derived as ref·Ms/R and the difference frequency as ref·(Ms−Mh)/R.
 */
using melvania.lib;
using melvania.lib.HWEnv;
using melvania.lib.Gen;

namespace melvania.sc.ScanLib
{
	internal class MF_RFSet
	{
		int		_R;
		int		_Ms;
		int		_Mh;
		int		_WP;
		int		_WW;
		int		_ChS; // attenuation control for S channel
		int		_ChB; // attenuation control for B channel
		double	_refFreq;

		public	MF_RFSet(double refFreq, int aR, int aMs, int aMh, int aWP, int aWW, int aChS, int aChB)
		{
			_refFreq = refFreq;
			_R = aR;
			_Ms = aMs;
			_Mh = aMh;
			_WP = aWP;
			_WW = aWW;
			_ChS = aChS;
			_ChB = aChB;
		}
		public int	R{
			get {
				return _R;
			}
		}
		public int	Ms{
			get { return _Ms; }
		}
		public int	Mh{
			get { return _Mh; }
		}
		public int	WP{
			get { return _WP; }
		}
		public int	WW{
			get { return _WW; }
		}
		public int ChS
		{
			get { return _ChS; }
		}
		public int ChB
		{
			get { return _ChB; }
		}

		public double GetHF()
		{
			// For example, with ref 10, Ms 100 and R 5, the result is 10·100/5 = 200.
			return _refFreq*_Ms/_R;
		}
		public double GetDF()
		{
			// The integer difference is taken first: with Ms 100, Mh 98, ref 10 and R 5, the
			// result is 10·2/5 = 4.
			return _refFreq*(_Ms - _Mh)/_R;
		}
	}
}
