using System;
using System.Drawing;

namespace melvania.lib.Gen
{
	/// <summary>
	/// Colour scale: values from MinValue to MaxValue run from MinColor to MaxColor; values
	/// outside get the end colours.
	/// </summary>
	public class Val2ColorBase : IVal2Color
	{
		protected double m_min, m_max;
		protected Color m_cmin, m_cmax;

		public Val2ColorBase(double minValue, double maxValue, Color minColor, Color maxColor)
		{ m_min = minValue; m_max = maxValue; m_cmin = minColor; m_cmax = maxColor; }

		public static Color Mix(Color a, Color b, double f)
		{
			f = Math.Max(0, Math.Min(1, f));
			return Color.FromArgb((int)(a.A + (b.A - a.A) * f), (int)(a.R + (b.R - a.R) * f),
			                      (int)(a.G + (b.G - a.G) * f), (int)(a.B + (b.B - a.B) * f));
		}

		public virtual Color Val2Col(double val)
		{
			return Mix(m_cmin, m_cmax, m_max == m_min ? 0 : (val - m_min) / (m_max - m_min));
		}
	}

	/// <summary>
	/// Periodic colour scale: within each step of Step the colour runs again from the first
	/// colour of a pair to the second, one pair for positive and one for negative values. The
	/// saturated form gives values below MinValue or above MaxValue (negative ones by magnitude
	/// when negSaturated) the end colours of the positive pair.
	/// </summary>
	public class Val2ColorPeriodic : Val2ColorBase
	{
		private readonly double m_step;
		private readonly Color m_nmin, m_nmax;
		private readonly bool m_saturated, m_negSaturated;

		public Val2ColorPeriodic(double step, Color negMin, Color negMax, Color posMin, Color posMax)
			: base(0, 0, posMin, posMax)
		{ m_step = step; m_nmin = negMin; m_nmax = negMax; }

		public Val2ColorPeriodic(double step, double minValue, double maxValue, Color negMin, Color negMax,
		                         Color satMin, Color satMax, bool negSaturated)
			: base(minValue, maxValue, satMin, satMax)
		{ m_step = step; m_nmin = negMin; m_nmax = negMax; m_saturated = true; m_negSaturated = negSaturated; }

		public override Color Val2Col(double val)
		{
			double a = (val < 0 && m_negSaturated) ? -val : val;
			if (m_saturated && (val >= 0 || m_negSaturated))
			{
				if (a < m_min) return m_cmin;
				if (a > m_max) return m_cmax;
			}
			double f = norlania.lib.math.MyMath.Fraction(Math.Abs(val), m_step) / m_step;
			return val < 0 ? Mix(m_nmin, m_nmax, f) : Mix(m_cmin, m_cmax, f);
		}
	}

	/// <summary>The GetSystemMetrics indices that the library asks for.</summary>
	public enum SystemMetric
	{
		SM_CXSCREEN = 0,
		SM_CYSCREEN = 1,
	}
}
