using System;

using Obratec.DataBinding;

namespace Obratec.Application.LaserEdge.Tool
{
	/// <summary>
	/// The tool the lasers project onto: its units, its handedness and how closely its targets are
	/// watched for drift.
	/// </summary>
	public class Tool : BindingSource
	{
		private Units _units = Units.Feet;
		private CoordinateSystem _coordinateSystem = CoordinateSystem.RightHanded;
		private int _driftCheckInterval;
		private double _allowedTargetDrift;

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

		public CoordinateSystem CoordinateSystem
		{
			get { return _coordinateSystem; }
			set
			{
				if (_coordinateSystem != value)
				{
					_coordinateSystem = value;
					RaiseChangedEvent("CoordinateSystem", EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Milliseconds between drift checks.
		/// </summary>
		public int DriftCheckInterval
		{
			get { return _driftCheckInterval; }
			set
			{
				if (_driftCheckInterval != value)
				{
					_driftCheckInterval = value;
					RaiseChangedEvent("DriftCheckInterval", EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// How far a target may move, in Units, before it has drifted.
		/// </summary>
		public double AllowedTargetDrift
		{
			get { return _allowedTargetDrift; }
			set
			{
				if (_allowedTargetDrift != value)
				{
					_allowedTargetDrift = value;
					RaiseChangedEvent("AllowedTargetDrift", EventArgs.Empty);
				}
			}
		}
	}
}
