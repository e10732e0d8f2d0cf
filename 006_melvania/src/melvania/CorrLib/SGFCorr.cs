/*
 * Provides correction helpers: the air refractive index from weather data, and an
 * amplitude-indexed table over 0..32768. It also holds angle- and distance-dependent distance
 * tables, the CorrData parameter container, and AmpCorrector, which scales a raw amplitude by a
 * distance-dependent correction and a gain. Tables are filled by constructors with linear
 * interpolation or assigned through the parameterless constructors.
 */
using System;

namespace melvania.CorrLib
{
	public class AirRefraction {
		public static double GetRefractionIndexByAbsHumidity(double TCel, double P, double PWater) {
			double k1 = 0.645;
			double k2 = .0472326 / (173.3 - 1/k1/k1);
			double nminus1 = k2*P*(1 + P*(60.1-0.972*TCel)*1e-10)/96095.43/(1 + 3.661e-3*TCel);
			double nmw = nminus1 - PWater*(3.7345-0.0401/k1/k1)*1e-10;
			return 1+nmw;

		}

		/// <summary>
		/// The vapour pressure passed on is Hum times a Magnus-type saturation pressure in pascals
		/// at TCel.
		/// </summary>
		public static double GetRefractionIndexByRelHumidity(double TCel, double P, double Hum)
		{
			return GetRefractionIndexByAbsHumidity(TCel, P, 611.2*Math.Exp(17.62*TCel/(243.12+TCel))*Hum);
		}
	}

	// Corrections parameters
	// 1. Correction for fixed channel or directly counted distant channel
	public class ACorrStruct {
		public int[]	ACorr;

		// Usages:
		// ACorr = new ACorrStruct(1024, new int[] {<1024/2 counts>, <512/2 counts>, ..., <0 count>});
		// eg range = {8191, 8190, 8185, 8181, 8173, 8166, 8149, 8133, 8103, 8075, 8019, 7963, 7851, 7739, 7508, 7272, 6812, 6332, 5412, 4571, 3164, 2031, -22, -2091, -22, 2031, 3164, 4571, 5412, 6332, 6812, 7272, 7508, 7739, 7851, 7963, 8019, 8075, 8103, 8133, 8149, 8166, 8173, 8181, 8185, 8190}
		public ACorrStruct(int _AStep, int[] _ACorr) {
			// Each input value starts a block of _AStep entries rising linearly toward the next,
			// and later entries repeat the last interpolated value. Step 2 with {0, 10, 20} gives
			// 0, 5, 10, 15, 15, and so on; N*_AStep must not exceed 32769.
			ACorr = new int[32768+1];
			int N = _ACorr.Length-1;
			for (int i = 0; i < N; i++) {
				double dA = (double)(_ACorr[i+1] - _ACorr[i])/(double)_AStep;
				for (int j = 0; j < _AStep; j++)
					ACorr[i*_AStep+j] = _ACorr[i] + (int)(dA*j);
			}
			for (int i = N * _AStep; i <= 32768; i++)
				ACorr[i] = ACorr[i-1];
		}

		public ACorrStruct() {
		}
		
		// Pairs of (amplitude, correction), interpolated linearly
		public ACorrStruct(int[] _ACorr) {
			// Pairs start from an implicit (0, 0), each segment up to the next amplitude is
			// interpolated, and a repeated amplitude just replaces the correction. The last value
			// fills the rest, so {100, 50} gives j/2 below 100 and 50 from there.
			ACorr = new int[32768+1];
			int prevAmp = 0;
			int prevCorr = 0;
			for (int i = 0; i < _ACorr.Length-1; i += 2) {
				int amp = _ACorr[i];
				int corr = _ACorr[i+1];
				if (amp != prevAmp) {
					double dA = (double)(corr - prevCorr)/(double)(amp - prevAmp);
					for (int j = prevAmp; j < amp; j++)
						ACorr[j] = prevCorr + (int)(dA*(j - prevAmp));
				}
				prevCorr = corr;
				prevAmp = amp;
			}
			while (prevAmp <= 32768)
				ACorr[prevAmp++] = prevCorr;
		}

		public double GetCorr(double Amp) {
			// Rounds to the nearest index; a missing table or an index outside 0..32768 gives 0.
			int iAmp = (int)(Amp + 0.5);
			if (ACorr == null || iAmp < 0 || iAmp > 32768)
				return 0;
			return ACorr[iAmp];
		}
	}

	// 2. Correction of distance due to pulse compression
	// Case of detecting center of gravity of pulse
	public class AngDistCorrStruct {
		public int AnStart;		// twenths of degree
		public int AnStep;		// twenths of degree
		public int AnNPoints;	// count of points
		public int	AnWidth;		// Width of Quad correction in MASec
		public int[] AnTbl;		// table

		//	Internal dimension structure
		public static readonly int[,] DCorrInd = {
// From center	
	{1, 0}, {0, 1},
	{2, 0}, {1, 1}, {0, 2},
	{-1, 1}, {-2, 2},
	{3, 0}, {2, 1}, {1, 2}, {0, 3},
	{-1, 2}, {-2, 1},
	{4, 0}, {3, 1}, {2, 2}, {1, 3}, {0, 4},
	{-1, 3}, {-3, 1}
		};

		public AngDistCorrStruct(int _AnStart, int _AnStep, int _AnWidth, int[] _AnTbl) {
			AnStart = _AnStart;
			AnStep = _AnStep;
			AnWidth = _AnWidth;
			AnTbl = _AnTbl;
			AnNPoints = AnWidth == 0 ? 0 : AnTbl.Length / AnWidth;
		}

		public AngDistCorrStruct() {
		}
	}

	// 3. Tabular correction for distance (e.g. result of converting using
	//	 1 and 2 corrections)
	public class DistDistCorrStruct {
		public int		CStart;
		public int		CStep;
		public int		NPoints;
		public int[]	Tbl;

		public DistDistCorrStruct(int _CStart, int _CStep, int[] _Tbl) {
			CStart = _CStart;
			CStep = _CStep;
			Tbl = _Tbl;
			NPoints = Tbl.Length;
		}

		/// <summary>
		/// Interpolates linearly between table points and clamps beyond the last one. With CStart
		/// 1000, CStep 100 and Tbl {0, 10, 30}, r=1150 gives 20 and r=2000 gives 30. The cast
		/// truncates toward zero, so r just below CStart uses index 0 and extrapolates.
		/// </summary>
		public double GetCorr(double r) {
			if (Tbl == null || CStep == 0)
				return 0;
			double p = (r-CStart)/CStep;
			int idx = (int)p;
			p -= idx;
			if (idx < 0)
				return Tbl[0];
			if (idx >= NPoints-1)
				return Tbl[NPoints-1];
			return p*Tbl[idx+1]+(1-p)*Tbl[idx];
		}
		
		public DistDistCorrStruct() {
		}

		public DistDistCorrStruct(DistDistCorrStruct ddc) : this(ddc.CStart, ddc.CStep, (int[])ddc.Tbl.Clone()) {
		}

		/// <summary>
		/// Tables are added index by index, so both must share CStart and CStep. The shorter one is
		/// padded with its own last value, and the result keeps the longer length.
		/// </summary>
		public void AddCorr(DistDistCorrStruct ddc) {
			if (ddc.Tbl == null)
				return;
			if (Tbl == null) {
				Tbl = (int[])ddc.Tbl.Clone();
				CStart = ddc.CStart;
				CStep = ddc.CStep;
				NPoints = ddc.NPoints;
				return;
			}
			if (NPoints < ddc.NPoints) {
				//	enlarge by copy of last value
				int[] ArgRes = (int[])ddc.Tbl.Clone();
				_addarr(ArgRes, Tbl);
				Tbl = ArgRes;
				NPoints = ArgRes.Length;
			}
			else {
				_addarr(Tbl, ddc.Tbl);
			}
		}

		private void _addarr(int[] _res, int[] _src) {
			int rlen = _res.Length;
			int slen = _src.Length;
			for (int i = 0; i < slen && i < rlen; i++)
				_res[i] += _src[i];
			for (int i = slen; i < rlen; i++)
				_res[i] += _src[slen-1];
		}
	};

	public class CorrData {
		private const int MaxNFour = 20;

		// OpdXAngle data
		public double	OXTX;
		public double	OXTY;

		// Amplitude polynom for Boardcast channel 0, amp ~ f(Amp)
		public double[] BAmpPol;

		// Temperature polynoms for all three sensors, poly(t, Temp=6500 => 100)
		// Note that TempPol in XML writing betwen 1 and -1,
		//	here values are approximately=100
		public double[] LTempLaser;
		public double[] LTempReceiver;
		public double[] LTempBoard;
		public double[] LTempPol {
			get { return LTempLaser; }
			set {LTempLaser = value;}
		}

		// flag for normal use
		public int	IFCorr;

		//	Frequency value @ single frequency
		public double m_Freq;
		public double[]	m_MarkerData;
		public double[]	m_DACorr;

		public double m_GainValue;
		public int		XorFlag;
		public int		m_L0;
		public int		m_Ph0;

		/// <summary>
		/// m_L0 is c/2 divided by F, truncated to an integer.
		/// </summary>
		public void SetFreqValue(double F) {
			m_Freq = F;
			m_L0 = (int)(149896229.0/F);
		}

		/// <summary>
		/// coef[0] is the centre and coef[1..] are ascending coefficients in (x - coef[0]); {10, 1,
		/// 2} at x=13 gives 1 + 2*3 = 7.
		/// </summary>
		public static double PolynomVal(double[] coef, double x) {
			double res = 0.0;
			double deg = 1.0;
			x -= coef[0];
			for (int i = 1; i < coef.Length; i++) {
				res += deg*coef[i];
				deg *= x;
			}
			return res;
		}

		public double MaxXTValue = 100.0;
	};

	public class AmpCorrector : IAmpCorrector {
		double m_dgain;
		double[] m_dacorr;

		public AmpCorrector(double gain, double[] dacorr) {
			m_dgain = gain;
			m_dacorr = dacorr;
		}

		public int GetAdjustedAmplitude(int Z, int A) {
			return GetAdjustedAmplitude(Z, A, m_dgain, m_dacorr);
		}

		/// <summary>
		/// da holds (Z, correction) pairs from index 2. Below da[2] the correction rises linearly
		/// from 0, between pairs it is interpolated, and past the last pair it falls as
		/// (Zprev/Z)^2. With pairs (100, 0.5) and (200, 0.8), Z=50 gives 0.25, Z=150 gives 0.65 and
		/// Z=400 gives 0.2. A is then divided by corr*dg and capped at Int32.MaxValue.
		/// </summary>
		internal static int GetAdjustedAmplitude(int Z, int A, double dg, double[] da) {
			double fA = A;
			double corr = 0.0;
			if (da != null && Z > 0) {
				if (Z < da[2]) {
					double p = Z/da[2];
					corr = da[3]*p;
				}
				else {
					int len = da.Length/2;
					bool sucess = false;
					double Zprev = 0, corrprev = 0;
					for (int i = 1; i < len; i++) {
						double Zi = da[2*i];
						double corri = da[2*i+1];
						if (Z < Zi) {
							corr = corrprev + (corri-corrprev)*(Z-Zprev)/(Zi-Zprev);
							sucess = true;
							break;
						}
						Zprev = Zi;
						corrprev = corri;
					}
					if (!sucess) {
						double p = Zprev/Z;
						corr = corrprev*p*p;
					}
				}
			}
			fA /= (corr * dg);
			int rc = (int)Math.Min(fA, (double)Int32.MaxValue);
			return rc;
		}
	}
}
