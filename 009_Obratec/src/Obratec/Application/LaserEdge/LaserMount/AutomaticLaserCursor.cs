using System;

using Obratec.CoreLaser.Projection.Projection2D.Controls;

namespace Obratec.Application.LaserEdge.LaserMount
{
	/// <summary>
	/// A cursor the laser pulses on its own; its size and distance are in Units.
	/// </summary>
	public class AutomaticLaserCursor : ParallelProjectorCursor2D, ILaserCursor
	{
		private Units _units = Units.Feet;

		public Units Units
		{
			get { return _units; }
			set
			{
				if (_units != value)
				{
					_units = value;
					RaiseChangedEvent("Units", EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// The cursor holds nothing to release.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
