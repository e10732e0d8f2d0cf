using System;

using Obratec.DataBinding;

namespace Obratec.CoreLaser.Calibration
{
	/// <summary>
	/// The calibrated model that places a laser in the tool's space.
	/// </summary>
	public class LaserModel : BindingSource
	{
		private bool _leftHanded;
		private LaserParameterSet _laserParameters = new LaserParameterSet();

		public bool LeftHanded
		{
			get { return _leftHanded; }
			set
			{
				if (_leftHanded != value)
				{
					_leftHanded = value;
					RaiseChangedEvent("LeftHanded", EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Always raises a change, since the set is handed back after its items were changed.
		/// </summary>
		public LaserParameterSet LaserParameters
		{
			get { return _laserParameters; }
			set
			{
				_laserParameters = value;
				RaiseChangedEvent("LaserParameters", EventArgs.Empty);
			}
		}
	}
}
