using System;
using norlania.lib.math;
using melvania.CorrLib;

namespace melvania.processing.pslib
{
    /// <summary>
    /// Represents a single scan frequency for a laser scanner
    /// </summary>
    /// <remarks>
    /// <para>Normally assembled by PSRayInfo.GetFCorr</para>
    /// </remarks>
    public class PSFCorr
    {

        #region PUBLIC Properties

        /// <summary>
        /// Gets a string giving the name of this frequency.
        /// </summary>
        /// <value>
        /// The name of this frequency, as given by the frequency index
        /// of the corrector.
        /// </value>
        public string Name { get { return m_FName; } }

        /// <summary>
        /// Half the wavelength in micrometers (the range of one phase cycle) for this frequency
        /// </summary>
        public int WaveLength { get { return m_WLen; } }

        /// <summary>
        /// The frequency in MHz
        /// </summary>
        public double Freq { get { return m_FVal; } }

        /// <summary>
        /// The (uncorrected) phase at zero deflector angle.
        /// </summary>
        public int OrigZPh { get { return m_OrigZPh; } }

        /// <summary>
        /// The normalized (64K max) reflectivity of the marker
        /// </summary>
        public int MarkerAmp { get { return m_MAmp; } }

        /// <summary>
        /// The relative (2^32=2PI) phase of the marker
        /// </summary>
        public int MarkerPhase { get { return m_MPh; } }

        #endregion

        #region INTERNAL Constructor and Private Methods

        IRayCorrData m_corr;

        string m_FName;
        double m_FVal;
        int m_WLen;

        int m_OrigZPh;
        int[] m_ACorr;
        int m_XTX;
        int m_XTY;
        int m_PhZ;
        int m_MAmp;
        int m_MPh;


        internal PSFCorr(RayInfoEx _RI, int _nf, PSCorrContext _cs)
        {
            m_corr = _RI.Corrector(_nf);
            m_FName = m_corr.FIdx;
            m_FVal = m_corr.Freq;
            // 1.49896229e8 is half the speed of light in micrometres per microsecond, so with the
            // frequency in MHz this gives half a wavelength in micrometres; a 10 MHz frequency
            // gives 14989590.
            m_WLen = MyMath.Round(1.49896229e8 / m_FVal);
            // The phase unit is 2PI/2^32 per wavelength.
            double Norm = 4294967296.0 / m_WLen;

            ACorrStruct p = m_corr.ACorr;
            // The table always has 32768 entries, one per amplitude step of am >> 16, and stays
            // all zero when there is no amplitude correction.
            m_ACorr = new int[32768];
            if (p != null)
            {
                for (int k = 0; k < 32768; k++)
                {
                    m_ACorr[k] = MyMath.Round(p.GetCorr(k) * Norm);
                }
            }
            m_XTX = MyMath.IRound(m_corr.OptXTX);
            m_XTY = MyMath.IRound(m_corr.OptXTY);

            double pz = m_corr.ZPhase;

            // OrigZPh keeps the zero phase before any temperature terms are added.
            m_OrigZPh = MyMath.IRound(pz * Norm);
            // A reading of -100 or below counts as no reading; the context defaults every
            // temperature to -300, so no drift term is added unless a caller sets one.
            if (m_corr.LTempLaser != null && _cs.T[0] > -100)
            {
                pz += CorrData.PolynomVal(m_corr.LTempLaser, _cs.T[0]);
            }
            if (m_corr.LTempReceiver != null && _cs.T[1] > -100)
            {
                pz += CorrData.PolynomVal(m_corr.LTempReceiver, _cs.T[1]);
            }
            if (m_corr.LTempBoard != null && _cs.T[2] > -100)
            {
                pz += CorrData.PolynomVal(m_corr.LTempBoard, _cs.T[2]);
            }
            // PhZ is the zero phase with all drift terms applied, in the same 2^32-per-wavelength
            // unit as the amplitude table.
            m_PhZ = MyMath.IRound(pz * Norm);

            if (m_corr.MarkerData != null && m_corr.MarkerData.Length > 0)
            {
                m_MAmp = MyMath.IRound(m_corr.MarkerData[0] * 65536);
                // This reads MarkerData[1], so a marker array with only one element would throw
                // here.
                m_MPh = MyMath.IRound(m_corr.MarkerData[1] * 4294967296.0 / m_WLen);
            }
        }


        #region INTERNAL Methods

        /// <summary>
        /// The measured offset is added to the optical crosstalk from the corrector rather than
        /// replacing it, so calling this again does not accumulate.
        /// </summary>
        internal void SetXT(int x, int y)
        {
            m_XTX = x + MyMath.IRound(m_corr.OptXTX);
            m_XTY = y + MyMath.IRound(m_corr.OptXTY);
        }
        #endregion

        #endregion

        #region PUBLIC Methods

        /// <summary>
        /// Calculate the amplitude on the focal plane in packed format
        /// </summary>
        /// <param name="x">Relative position on orthogonal X-axis on the focal plane</param>
        /// <param name="y">Relative position on orthogonal Y-axis on the focal plane</param>
        /// <returns> Packed Amplitude (16.16, max value 0x7fff0000)</returns>
        public int GetPtAmp(int x, int y)
        {
            // The cap 2147418112 is 0x7fff0000, which keeps am >> 16 below 32768 and inside the
            // amplitude table.
            return MyMath.IRound(Math.Min(2147418112L, MyMath.pyth(x - m_XTX, y - m_XTY)));
        }

        /// <summary>
        /// Calculate the Amplitude and Phase for  a position on the focal plane
        /// </summary>
        /// <param name="x">Relative position on orthogonal X-axis on the focal plane</param>
        /// <param name="y">Relative position on orthogonal Y-axis on the focal plane</param>
        /// <param name="am">Packed Amplitude output (16.16, max value 0x7fff0000)</param>
        /// <param name="ph">Full range Phase output, corrected for amplitude and zero phase.</param>
        public void GetAmpDist(int x, int y, out int am, out int ph)
        {
            // Coordinates are taken relative to the crosstalk centre before both amplitude and
            // phase are computed.
            x -= m_XTX; y -= m_XTY;
            am = MyMath.IRound(Math.Min(2147418112L, MyMath.pyth(x, y)));
            // The phase sums wrap modulo 2^32 in unchecked int arithmetic, which matches the
            // full-range phase unit.
            ph = MyMath.IRound(MyMath.GetPhase(y, x) * 4294967296.0) + m_ACorr[am >> 16] + m_PhZ;
        }

        #endregion
    }
}
