/*
 * Keeps the settings a laser calibrates with, raising a named change for each setting that
 * actually changes, and leaves Calibrate to a subclass. The LaserModel is fixed at construction
 * and has no setter, so the calibrator keeps the same model object while that model's contents
 * change.
 */
using System;

using Obratec.DataBinding;

namespace Obratec.CoreLaser.Calibration
{
	/// <summary>
	/// The settings a laser calibrates with; the laser itself carries out Calibrate.
	/// </summary>
	public abstract class NormalCalibrator : BindingSource
	{
		private int _minimumTargetCount;
		private int _timeOut;
		private bool _forceCalibrate;
		private double _errorTolerance;
		private double _refinementTolerance;
		/// <summary>
		/// Set only by the constructor; a null passed there is kept as it is.
		/// </summary>
		private LaserModel _laserModel;

		protected NormalCalibrator(LaserModel laserModel)
		{
			_laserModel = laserModel;
		}

		public LaserModel LaserModel
		{
			get { return _laserModel; }
		}

		public int MinimumTargetCount
		{
			get { return _minimumTargetCount; }
			set
			{
				// Setting 4 on a new calibrator raises MinimumTargetCount once; setting 4 again
				// raises nothing.
				if (_minimumTargetCount != value)
				{
					_minimumTargetCount = value;
					RaiseChangedEvent("MinimumTargetCount", EventArgs.Empty);
				}
			}
		}

		public int TimeOut
		{
			get { return _timeOut; }
			set
			{
				if (_timeOut != value)
				{
					_timeOut = value;
					RaiseChangedEvent("TimeOut", EventArgs.Empty);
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

		/// <summary>
		/// In feet.
		/// </summary>
		public double ErrorTolerance
		{
			get { return _errorTolerance; }
			set
			{
				if (_errorTolerance != value)
				{
					_errorTolerance = value;
					RaiseChangedEvent("ErrorTolerance", EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// In feet.
		/// </summary>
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
		/// Has no body here, so every concrete calibrator must supply one.
		/// </summary>
		public abstract void Calibrate();
	}
}
