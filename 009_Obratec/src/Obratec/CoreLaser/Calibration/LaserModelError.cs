using System;

using Obratec.Coordinates;
using Obratec.CoreLaser.Targets;

namespace Obratec.CoreLaser.Calibration
{
	/// <summary>
	/// How far a laser model misses a set of located targets: the largest laser error among them.
	/// </summary>
	public class LaserModelError
	{
		private double _maximumError;

		public LaserModelError(LaserTargetSet targets, LaserModel model, bool located)
		{
			foreach (ILaserTarget target in targets)
			{
				// With located set, only targets that were found count.
				if (located && target.State != TargetState.Located)
				{
					continue;
				}
				Coord3D error = new Coord3D(target.Error.LaserError);
				double length = Math.Sqrt(error.X * error.X + error.Y * error.Y + error.Z * error.Z);
				_maximumError = Math.Max(_maximumError, length);
			}
		}

		public double MaximumError
		{
			get { return _maximumError; }
		}
	}
}
