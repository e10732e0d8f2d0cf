using System;

namespace norlania.lib.math
{
	/// <summary>
	/// Математические константы
	/// </summary>
	public sealed class Const
	{
        /// <summary>
        /// 2^32, so one full circle spans the whole uint range.
        /// </summary>
        public const double POW32 = 4294967296.0;   //1l << 32 
        public const double AMP32_COEFF = 65536.0;   //Глубина амплитуды в одном измерении, бит
        public const int AMP32_SHIFT = 16;

        /// <summary>
        ///2^32 Number of SphericalAngle units per unit circle.
        /// AKA, a period.
        /// </summary>
        public const double UNITS_PER_CIRCLE = POW32;

        /// <summary>
        /// angular mask
        /// </summary>
        public const int ANGULAR_MASK = -1;

        /// <summary>
        /// Number of arcsecs (seconds-of-arc) in a circle.
        /// </summary>
        public const int ARCSEC_PER_CIRCLE = 1296000;
        /// <summary>
        /// Number of radians per circle, also number of radians in 2 pi.
        /// </summary>
        public const double RADIANS_PER_CIRCLE = 2.0 * Math.PI;
        /// <summary>
        /// Number of units per arcsec.
        /// </summary>
        public const double UNITS_PER_ARCSEC = UNITS_PER_CIRCLE / ARCSEC_PER_CIRCLE;
        /// <summary>
        /// Number of units per degree.
        /// </summary>
        public const double UNITS_PER_DEGREE = UNITS_PER_CIRCLE / 360.0;
        /// <summary>
        /// Number of units per radian.
        /// </summary>
        public const double UNITS_PER_RADIAN = UNITS_PER_CIRCLE / RADIANS_PER_CIRCLE;

        public const double PHASE16_PER_PERIOD = 65536;
        public const double PHASE32_PER_PERIOD = POW32;

        private Const() { }
	}
}
