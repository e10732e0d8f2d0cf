/*
 * Collects per-ray settings pushed in through the setter methods: frequency channels named
 * "pass.freq" with one corrector each, the deflector, tilt, delays, and conversion and
 * ambiguity-resolution parameters. SetNFreq or AddPassNFreq sizes the arrays, and MakeFreqSetter
 * must fill every slot before Close copies each corrector's Freq into m_freqs. MinFreq and the
 * GetResolver methods read m_freqs, so they need Close first. The reading methods then map channel
 * indices to names, passes and correctors.
 */
using System;
using System.Collections;

using melvania.lib.Interfaces;
using melvania.lib.RelPRV;

namespace melvania.CorrLib
{
	public class RayInfoEx : IRayInfoExSetter
	{
		public static double MaxFreqErr = 1e-3;
		double m_MaxResolveDist = 2000000000;

		private string[]  m_FreqPasses;
		private string    m_FreqSet;
		private string[]  m_OpModes;
		private int       m_NPasses = 0;
		private int       m_NFreqs  = 0;
		private double[]  m_freqs;
		private IRayCorrData[]  m_Correctors;
		private IRayDeflector m_Defl;

		private int    m_WWidth;
		private int    m_WWidth2;
		private double m_QFreq;
		private double m_GainValue;
		private double m_CentralDistance;
		private double m_AmbResMinFreq;
		private int[]  m_AmbResWeights;
		RaysTiltData m_tilt = null;
		bool m_delaySet = false;
		double m_delayAbs;
		double m_delayCf;

		public RayInfoEx()
		{
		}

		public RayInfoEx(IPrvConfiguration conf) : this()
		{
			conf.PushInformation(this);
		}

		/// <summary>
		/// Shallow copy: arrays, correctors, deflector and tilt data are shared with the original,
		/// and only the weight array is cloned. m_MaxResolveDist keeps its initial value in the
		/// copy.
		/// </summary>
		public RayInfoEx Copy() {
			RayInfoEx res = new RayInfoEx();
			res.m_FreqPasses = this.m_FreqPasses;
			res.m_FreqSet    = this.m_FreqSet;
			res.m_OpModes    = this.m_OpModes;
			res.m_NPasses    = this.m_NPasses;
			res.m_NFreqs     = this.m_NFreqs;
			res.m_freqs      = this.m_freqs;
			res.m_Correctors = this.m_Correctors;
			res.m_Defl       = this.Deflector;
			res.m_GainValue       = this.m_GainValue;
			res.m_CentralDistance = this.m_CentralDistance;
			res.m_tilt = this.m_tilt;
			res.m_delayAbs = this.m_delayAbs;
			res.m_delayCf  = this.m_delayCf;
			res.m_delaySet = this.m_delaySet;
			res.m_AmbResMinFreq  = this.m_AmbResMinFreq;
			res.m_AmbResWeights  = this.m_AmbResWeights == null ? null : (int[])this.m_AmbResWeights.Clone();
			res.m_WWidth  = this.m_WWidth;
			res.m_WWidth2 = this.m_WWidth2;
			res.m_QFreq   = this.m_QFreq;
			return res;
		}

		/// <summary>
		/// Needs a SphericalRayDeflector, otherwise the cast throws; the zero phase and marker come
		/// from the channel with the shortest wavelength.
		/// </summary>
		public GeomRepr GetGeomParameters() {
			GeomRepr gr = ((SphericalRayDeflector)Deflector).GetGeomParameters();
			int hf = GetHighFreq();
			IRayCorrData icd = this.m_Correctors[hf];
			gr.AddZPh(icd.ZPhase);
			if (icd.MarkerData != null && icd.MarkerData.Length > 0)
				gr.SetMarkerPos(icd.MarkerData[1]);
			return gr;
		}

		#region Reading methods
		public int GetFreqNumber(string path) {
			for (int i = 0; i < m_NFreqs; i++) {
				if (m_FreqPasses[i] == path)
					return i;
			}
			return -1;
		}

		public double Freq(int nf) {
			return m_Correctors[nf].Freq;
		}
		/// <summary>
		/// Unknown names yield 0 instead of throwing.
		/// </summary>
		public double Freq(string path) {
			int nf = GetFreqNumber(path);
			if (nf < 0)
				return 0;
			return m_Correctors[nf].Freq;
		}
		public string[] FreqPasses() { return m_FreqPasses; }
		public string[] OpModes() { return m_OpModes; }
		public string FreqSet() { return m_FreqSet; }

		public RaysTiltData TiltData {
			get { return m_tilt; }
		}

		public int NPasses() { return m_NPasses; }
		public int NFreqs() { return m_NFreqs; }
		/// <summary>
		/// A negative pass selects every channel. Otherwise names are matched on "np.", so pass 1
		/// picks "1.0" but not "10.0", and a pass at or past NPasses gives null.
		/// </summary>
		public int[] FreqsForPass(int np) {
			if (np < 0) {
				int[] res = new int[m_NFreqs];
				for (int i = 0; i < m_NFreqs; i++)
					res[i] = i;
				return res;
			}
			if (np < 0 || np >= m_NPasses)
				return null;
			ArrayList al = new ArrayList();
			string prefix = np.ToString()+".";
			for (int i = 0; i < m_NFreqs; i++)
				if (m_FreqPasses[i].StartsWith(prefix))
					al.Add(i);
			return (int[])al.ToArray(typeof(int));
		}

		public IRayCorrData Corrector(int nfr) {
			return m_Correctors[nfr];
		}

		public int GetWaveLength(int nfr) {
			return m_Correctors[nfr].WaveLength;
		}

		/// <summary>
		/// Divides c/2 by the synthetic frequency, matching MFResolver.LAmb.
		/// </summary>
		public double GetAmbiguityLength() {
			return 149896229.0/MinFreq();
		}
		
		public double CentralDistance { get {return m_CentralDistance;} }

		public IRayDeflector Deflector {
			set {
				m_Defl = value;
			}
			get {
				return m_Defl;
			}
		}
		
		public IAmpCorrector GetAmpCorrector() {
			return new CorrectorVD(Corrector(GetMainFreq()), new CorrContext()).GetAmpCorrector();
		}
		
		public bool GetDelayInfo(out double _abs, out double _cf) {
			_abs = _cf = 0;
			if (!m_delaySet)
				return false;
			_abs = this.m_delayAbs;
			_cf  = this.m_delayCf;
			return true;
		}

		public int GetMainFreq() {
			//	at this moment - simply first
			return 0;
		}
		
		/// <summary>
		/// Returns the index of the smallest WaveLength; on ties the first wins.
		/// </summary>
		int GetHighFreq() {
			int result = 0;
			double wl = Double.MaxValue;
			for (int i = 0; i < m_NFreqs; i++) {
				double wli = m_Correctors[i].WaveLength;
				if (wli < wl) {
					wl = wli;
					result = i;
				}
			}
			return result;
		}
		
		/// <summary>
		/// The scratch arrays only receive GetSyntFreq's coefficients; the result depends on
		/// m_freqs, which Close fills.
		/// </summary>
		public double MinFreq() {
			int[] rc = new int[m_NFreqs];
			int[] mc = new int[m_NFreqs];
			return MFResolver.GetSyntFreq(m_freqs, m_AmbResMinFreq, rc, mc);
		}

		public MFResolver GetResolver() {
			return new MFResolver(m_freqs, m_AmbResMinFreq, m_AmbResWeights);
		}
			
		/// <summary>
		/// Builds a resolver for one pass's channels in index order, with their weights or 1 when
		/// none are set. The pass must exist, since FreqsForPass returns null otherwise.
		/// </summary>
		public MFResolver GetResolver(int pass) {
			if (pass < 0)
				return GetResolver();
			int[] idxs = FreqsForPass(pass);
			int NF = idxs.Length;
			double[] freqs = new double[NF];
			int[] weigths = new int[NF];
			for (int i = 0; i < NF; i++) {
				freqs[i] = m_freqs[idxs[i]];
				weigths[i] = m_AmbResWeights == null ? 1 : m_AmbResWeights[idxs[i]];
			}
			return new MFResolver(freqs, m_AmbResMinFreq, weigths);
		}

		/// <summary>
		/// Returns the position within idxs, not the global channel index, of the channel named p,
		/// or -1.
		/// </summary>
		private int getidx(string p, int[] idxs) {
			for (int ii = 0; ii < idxs.Length; ii++)
				if (m_FreqPasses[idxs[ii]] == p)
					return ii;
			return -1;
		}

		/// <summary>
		/// The text before the first dot is the pass number, and freqinpass counts earlier channels
		/// of that pass. With names "0.a", "0.b", "1.a", channel 2 gives pass 1, position 0.
		/// </summary>
		public void GetFreqAndPass(int nfreq, out int npass, out int freqinpass) {
			string path = m_FreqPasses[nfreq];
			int idx = path.IndexOf('.');
			string spass = path.Substring(0, idx);
			npass = Int32.Parse(spass);
			spass += ".";
			freqinpass = 0;
			for (int i = 0; i < nfreq; i++)
				if (m_FreqPasses[i].StartsWith(spass))
					freqinpass ++;
		}

		#endregion

		#region Set methods
		public void SetOpModes(string[] oms) {
			m_OpModes = oms;
		}
		
		/// <summary>
		/// Grows both arrays by nfreqs and keeps existing entries; new slots stay null until
		/// MakeFreqSetter fills them.
		/// </summary>
		public void AddPassNFreq(int nfreqs) {
			m_NFreqs += nfreqs;
			m_NPasses ++;
			if (m_Correctors == null) {
				m_Correctors = new IRayCorrData[m_NFreqs];
			}
			else {
				Array.Resize(ref m_Correctors, m_Correctors.Length + nfreqs);
			}
			if (m_FreqPasses == null) {
				m_FreqPasses = new string[m_NFreqs];
			}
			else {
				Array.Resize(ref m_FreqPasses, m_FreqPasses.Length + nfreqs);
			}
		}

		/// <summary>
		/// Replaces both arrays, discarding any channels set before.
		/// </summary>
		public void SetNFreq(int npasses, int nfreqs) {
			m_NFreqs = nfreqs;
			m_NPasses = npasses;
			m_Correctors = new IRayCorrData[m_NFreqs];
			m_FreqPasses = new string[m_NFreqs];
		}
		
		public void SetAmbResolveMinFreq(double val) { m_AmbResMinFreq = val; }
		/// <summary>
		/// Cloned so later changes to the caller's array do not leak in.
		/// </summary>
		public void SetAmbResolveWeight(int[] wght) { m_AmbResWeights = (int[])wght.Clone(); }
		public void SetFreqSet(string freqset) { m_FreqSet = freqset; }
		public void SetCentralDistance(double val) { m_CentralDistance = val; }
		
		public void SetGainValue(double val) { m_GainValue = val; }
		public void SetConvParams(int _ww, int _ww2, double _qfr) {
			m_WWidth = _ww;
			m_WWidth2 = _ww2;
			m_QFreq = _qfr;
		}
		public void GetConvParams(out int _ww, out int _ww2, out double _qfr) {
			_ww = m_WWidth;
			_ww2 = m_WWidth2;
			_qfr = m_QFreq;
		}

		public void SetMaxDistance(double val) { m_MaxResolveDist = val; }
		
		/// <summary>
		/// Every corrector slot must be filled before this, otherwise reading Freq throws.
		/// </summary>
		public void Close() {
			//	create primary data
			m_freqs = new double[m_NFreqs];
			for (int i = 0; i < m_NFreqs; i++)
				m_freqs[i] = m_Correctors[i].Freq;
		}
		#endregion

		#region Setters construction
		/// <summary>
		/// Records the channel name at nf and installs a fresh corrector there, which the caller
		/// fills through the returned setter.
		/// </summary>
		public IRayCorrSetter MakeFreqSetter(int nf, string passfreqname) {
			m_FreqPasses[nf] = passfreqname;
			OParCorrData freqData = new OParCorrData();
			this.m_Correctors[nf] = freqData;
			return freqData;
		}

		public ISphericalRayDeflectorSetter MakeSphericalDeflectorSetter()
		{
			SphericalRayDeflector res = new SphericalRayDeflector();
			this.Deflector = res;
			return res;
		}

		public IFixedRayDeflectorSetter MakeFixedDeflectorSetter() {
			FixedRayDeflector res = new FixedRayDeflector();
			this.Deflector = res;
			return res;
		}

		/// <summary>
		/// secToRad holds the number of arc-seconds per radian, about 206265. AnX and AnY are
		/// divided by it, turning arc-seconds into radians, and CfX and CfY are multiplied by it.
		/// </summary>
		public void SetTiltData(double CfX, double CfY, double AnX, double AnY, double Delay, double[] tCorr) {
			double secToRad = (3600.0*180)/Math.PI;
			m_tilt = new RaysTiltData();
			m_tilt.CoeffX = CfX * secToRad;
			m_tilt.CoeffY = CfY * secToRad;
			m_tilt.AngleX = AnX / secToRad;
			m_tilt.AngleY = AnY / secToRad;
			m_tilt.TDel = Delay;
			m_tilt.TCorr = tCorr;
		}

		/// <summary>
		/// Marks the delays as present so GetDelayInfo returns them instead of false.
		/// </summary>
		public void SetDelays(double _abs, double _cf) {
			this.m_delayAbs = _abs;
			this.m_delayCf = _cf;
			this.m_delaySet = true;
		}
		#endregion

	}
}
