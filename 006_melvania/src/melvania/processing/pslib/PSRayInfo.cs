/*
 * Bundles the per-ray calibration objects built from a RayInfoEx: pass and frequency counts, a
 * copy of the operating-mode names, one PSFCorr per frequency index, a deflector, a resolver and
 * an amplitude corrector built from the main frequency's gain data. Everything is built once in
 * the constructor. SetXT later adjusts one frequency corrector, and FreqsForPass finds a run of
 * frequencies by name prefix.
 */
namespace melvania.processing.pslib
{
/// <summary>
///  Extended interface for RayInfo for internal usage
/// </summary>	
	public class PSRayInfo
	{
		public PSRayInfo(melvania.CorrLib.RayInfoEx _RI, PSCorrContext _cs)
		{
			m_RI = _RI;
			m_npass = m_RI.NPasses();
			m_nfreq = m_RI.NFreqs();
			m_confName = "HQ";
			// The array is cloned, so later changes to the source array do not alter the modes
			// held here.
			m_opModes = (string[])m_RI.OpModes().Clone();
			m_freqCorrs = new PSFCorr[m_nfreq];
			for (int i=0; i < m_nfreq; i++) m_freqCorrs[i] = new PSFCorr(_RI, i, _cs);
			m_defl = new PSDeflector(_RI, _cs);
			m_resolver = new PSResolver(_RI, _cs);
			melvania.CorrLib.IRayCorrData ird = m_RI.Corrector(m_RI.GetMainFreq());
			m_ampcorr = new melvania.CorrLib.AmpCorrector(ird.GainValue, ird.DACorr);
		}

		public void SetXT(int _nf, int _xtx, int _xty)
		{
			melvania.CorrLib.IRayCorrData ird = m_RI.Corrector(_nf);
			// Adds the stored optical offsets, scaled by 65536 and rounded, to the caller's
			// values; e.g. an OptXTX of 0.5 adds 32768 to _xtx.
			m_freqCorrs[_nf].SetXT(_xtx + norlania.lib.math.MyMath.IRound(ird.OptXTX*65536),
				_xty + norlania.lib.math.MyMath.IRound(ird.OptXTY*65536));
		}

		public PSFCorr GetFCorr(int _nf) { return m_freqCorrs[_nf]; }
		public int NPass { get { return m_npass; } }
		public int NFreq { get { return m_nfreq; } }
		public string ConfName { get { return m_confName; } }
		public string OpMode(int _np) { return m_opModes[_np]; }
		/// <summary>
		/// Counts consecutive frequency correctors whose Name starts with the pass's mode name plus
		/// '#'. _first is the first match; with no match it is NFreq and the result is 0. Only the
		/// first run of matches is counted.
		/// </summary>
		public int FreqsForPass(int _np, out int _first)
		{
			int np = 0;
			string ss = m_opModes[_np]+"#";
			for(_first=0; _first < m_nfreq; _first++)
			{
				if (m_freqCorrs[_first].Name.StartsWith(ss)) break;
			}
			if (_first == m_nfreq) return 0;
			while(_first+np < m_nfreq && m_freqCorrs[_first+np].Name.StartsWith(ss)) np++;
			return np;
		}

		public PSDeflector Defl { get { return m_defl; } }
		public PSResolver Resolver { get { return m_resolver; } }
		public melvania.CorrLib.RayInfoEx RayInfo { get { return m_RI; } }


		#region Private members
		melvania.CorrLib.RayInfoEx m_RI;
		int m_npass;
		int m_nfreq;
		string m_confName;
		string[] m_opModes;
		PSFCorr[] m_freqCorrs;
		PSDeflector m_defl;
		PSResolver m_resolver;
		melvania.CorrLib.IAmpCorrector m_ampcorr;
		#endregion
	}
}
