/*
 * Estimates scan speeds and per-degree data size for a spherical scan from the clock frequency,
 * window length, conversion mode and point densities. UpdateCfg and SetDens fill the state that
 * every property reads. The densities start at zero, so SetDens must run first or the speed
 * properties divide by zero and yield infinities. The properties chain: DataRate feeds VSpeed,
 * VSpeed feeds HSpeed, and HSpeed feeds T0 and the bit estimate behind Size0PerDeg.
 */
namespace melvania.sc.ScanDeflection
{
	public class SphPointStreamCalculator
	{
		public const double EncPeriodMin = 51.440329218106996;
		public const double EncPeriodMax = 565.8436213991769;
		private double m_fc = 80;
		private double VDens, HDens;
		private int m_WindowLength = 392;
		private int m_WindowLength2;
		private int m_PEnc, m_MEnc;
		private melvania.lib.Interfaces.CONVMODE m_cm;

		public SphPointStreamCalculator(double quartz, int penc, int menc)
		{
			m_fc = quartz;
			m_PEnc = penc;
			m_MEnc = menc;
		}

		public void UpdateCfg(melvania.lib.Interfaces.CONVMODE cm, int wl, int wl2)
		{
			m_cm = cm;
			m_WindowLength = wl;
			m_WindowLength2 = wl2;
		}

		public void SetDens(double _HDens, double _VDens)
		{
			HDens = _HDens;
			VDens = _VDens;
		}

		public double DataRate
		{
			get {
				// Example: quartz 80 and window length 392 give 80 / 392 ≈ 0.204.
				return m_fc / (double)m_WindowLength;
			}
		}

		public double T0
		{
			get {
				return 1.0 / HSpeed / 360.0;
			}
		}

		public double VPoints
		{
			get {
				return 360.0 * VDens;
			}
		}

		public double VSpeed
		{
			get {
				// Example with DataRate 0.204 and VDens 1: 1e6 * 0.204 / 360 ≈ 567; with HDens 1,
				// HSpeed is then 567 / 360 ≈ 1.575.
				return 1000000.0 * DataRate / VPoints;
			}
		}

		public double HSpeed
		{
			get {
				return VSpeed / (HDens * 360.0);
			}
		}

		public long Size0PerDeg
		{
			get {
				return (long)(HDens * VDens * 360.0 * MFBPP(HSpeed));
			}
		}

		public double FileAvgCompression
		{
			get {
				switch(m_cm)
				{
					case lib.Interfaces.CONVMODE.A0:
					case lib.Interfaces.CONVMODE.C2:
					case lib.Interfaces.CONVMODE.C4: return 5.0 / 19.0;
					case lib.Interfaces.CONVMODE.C5: return 11.0 / 16.0;
					case lib.Interfaces.CONVMODE.C7: return 5.0 / 7.0;
					default: return 1;
				}
			}
		}

        // mean fpix bits per pixel - биты на пиксел в потоке с энкодера для частоты m_fc
		private double MFBPP(double hspeed)
		{
			double add = 48;
			melvania.lib.Interfaces.CONVMODE cm = m_cm;
			switch(cm)
			{
				// C2 and C4 return fixed values and skip both window-dependent terms below; every
				// other mode adds them to its base.
				case lib.Interfaces.CONVMODE.C2: return 32;
				case lib.Interfaces.CONVMODE.C4: return 40;
				case lib.Interfaces.CONVMODE.C5: add = 16; break;
				case lib.Interfaces.CONVMODE.C7: add = 21; break;
			}

			// Example for a mode that keeps 48, with quartz 80 and window 392: 48 + 4704 / (51.44
			// * 80) ≈ 49.14.
			add += 12 * m_WindowLength / (EncPeriodMin * m_fc);

			double penc = 1000000.0 / (hspeed * m_PEnc);
			// Clamping bounds the second term. With HSpeed 1.575 and m_PEnc 1000, the raw 635 is
			// cut to 565.84, adding about 0.10 for a total near 49.25.
			penc = System.Math.Max(EncPeriodMin, System.Math.Min(EncPeriodMax, penc));
			add += 12 * m_WindowLength / (penc * m_fc);
			return add;
		}
	};
}
