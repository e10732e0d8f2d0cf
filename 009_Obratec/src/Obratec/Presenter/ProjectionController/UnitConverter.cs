using System;

using Obratec.Application.LaserEdge;

namespace Obratec.Presenter.ProjectionController
{
	/// <summary>
	/// Converts lengths between the model's units and the feet the lasers work in.
	/// </summary>
	public class UnitConverter
	{
		private Units _units;

		public UnitConverter(Units units)
		{
			_units = units;
		}

		/// <summary>
		/// How many of the units make one foot.
		/// </summary>
		public static double GetScaleFactor(Units units)
		{
			switch (units)
			{
				case Units.Meters:
					return 0.3048;
				case Units.Centimeters:
					return 30.48;
				case Units.Millimeters:
					return 304.8;
				case Units.Yards:
					return 1.0 / 3.0;
				case Units.Inches:
					return 12;
				default:
					return 1;
			}
		}

		public double ToFeet(double value)
		{
			return value / GetScaleFactor(_units);
		}

		public double FromFeet(double value)
		{
			return value * GetScaleFactor(_units);
		}
	}
}
