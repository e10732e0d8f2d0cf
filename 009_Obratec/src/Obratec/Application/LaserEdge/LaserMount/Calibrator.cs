/*
 * Holds the calibration parameters as bindable properties; each raises a change event named after
 * itself only when an assignment changes the stored value, so assigning the same value again is
 * silent. Calibrate does no work of its own and only raises Calibrating for whatever handler
 * performs the calibration.
 */
using System;

using Obratec.DataBinding;

namespace Obratec.Application.LaserEdge.LaserMount
{
	/// <summary>
	/// How a laser is calibrated on the tool's targets; tolerances in Units.
	/// </summary>
	public class Calibrator : BindingSource
	{
		private int _minimumTargetCount;
		private int _timeout;
		private bool _forceCalibrate;
		private double _errorTolerance;
		private double _refinementTolerance;
		private int _refinementLevel;
		/// <summary>
		/// Starts at Feet; the other fields start at zero or false until set.
		/// </summary>
		private Units _units = Units.Feet;

		/// <summary>
		/// Raised by Calibrate; the laser's synchronizer has the laser calibrate.
		/// </summary>
		public event EventHandler Calibrating;

		public int MinimumTargetCount
		{
			get { return _minimumTargetCount; }
			set
			{
				if (_minimumTargetCount != value)
				{
					_minimumTargetCount = value;
					RaiseChangedEvent("MinimumTargetCount", EventArgs.Empty);
				}
			}
		}

		public int Timeout
		{
			get { return _timeout; }
			set
			{
				if (_timeout != value)
				{
					_timeout = value;
					RaiseChangedEvent("Timeout", EventArgs.Empty);
				}
			}
		}

		public bool ForceCalibrate
		{
			get { return _forceCalibrate; }
			set
			{
				if (_forceCalibrate != value)
				{
					_forceCalibrate = value;
					RaiseChangedEvent("ForceCalibrate", EventArgs.Empty);
				}
			}
		}

		public double ErrorTolerance
		{
			get { return _errorTolerance; }
			set
			{
				// The comparison is exact; NaN never equals itself, so assigning NaN raises the
				// event every time.
				if (_errorTolerance != value)
				{
					_errorTolerance = value;
					RaiseChangedEvent("ErrorTolerance", EventArgs.Empty);
				}
			}
		}

		public double RefinementTolerance
		{
			get { return _refinementTolerance; }
			set
			{
				if (_refinementTolerance != value)
				{
					_refinementTolerance = value;
					RaiseChangedEvent("RefinementTolerance", EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// How many of the laser's parameters calibration may change; the rest stay locked.
		/// </summary>
		public int RefinementLevel
		{
			get { return _refinementLevel; }
			set
			{
				if (_refinementLevel != value)
				{
					_refinementLevel = value;
					RaiseChangedEvent("RefinementLevel", EventArgs.Empty);
				}
			}
		}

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

		public void Calibrate()
		{
			// With no subscriber the call does nothing; with several, they run in subscription
			// order on the calling thread before Calibrate returns.
			if (Calibrating != null)
			{
				Calibrating(this, EventArgs.Empty);
			}
		}
	}
}
