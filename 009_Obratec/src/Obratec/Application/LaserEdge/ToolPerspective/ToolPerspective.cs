using System;
using System.Collections;

using Obratec.DataBinding;

namespace Obratec.Application.LaserEdge.ToolPerspective
{
	/// <summary>
	/// The tool as one laser mount sees it: the mount, its calibration, its clippers and its
	/// targets.
	/// </summary>
	public class ToolPerspective : BindingSource
	{
		private Obratec.Application.LaserEdge.LaserMount.LaserMount _laserMount;
		private Obratec.Application.LaserEdge.LaserMount.Calibrator _calibrator = new Obratec.Application.LaserEdge.LaserMount.Calibrator();
		private IList _clippers = new ArrayList();
		private LaserTargetSet _targets = new LaserTargetSet();

		/// <summary>
		/// Raised by AutoCalibrate.
		/// </summary>
		public event EventHandler AutoCalibrating;

		/// <summary>
		/// Raised by EvaluateCertificationTargets.
		/// </summary>
		public event EventHandler EvaluatingCertificationTargets;

		public ToolPerspective(Obratec.Application.LaserEdge.LaserMount.LaserMount laserMount)
		{
			_laserMount = laserMount;
		}

		public Obratec.Application.LaserEdge.LaserMount.LaserMount LaserMount
		{
			get { return _laserMount; }
			set
			{
				if (_laserMount != value)
				{
					_laserMount = value;
					RaiseChangedEvent("LaserMount", EventArgs.Empty);
				}
			}
		}

		public Obratec.Application.LaserEdge.LaserMount.Calibrator Calibrator
		{
			get { return _calibrator; }
		}

		/// <summary>
		/// The IClipper items that limit where the laser draws; lengths in the calibrator's units.
		/// </summary>
		public IList Clippers
		{
			get { return _clippers; }
			set
			{
				_clippers = value;
				RaiseChangedEvent("Clippers", EventArgs.Empty);
			}
		}

		public LaserTargetSet Targets
		{
			get { return _targets; }
		}

		/// <summary>
		/// Has the laser calibrate itself on the targets.
		/// </summary>
		public void AutoCalibrate()
		{
			if (AutoCalibrating != null)
			{
				AutoCalibrating(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Has the laser's model checked against the located targets.
		/// </summary>
		public void EvaluateCertificationTargets()
		{
			if (EvaluatingCertificationTargets != null)
			{
				EvaluatingCertificationTargets(this, EventArgs.Empty);
			}
		}

		public override string ToString()
		{
			return _laserMount.ActiveLaser.SerialNumber;
		}
	}
}
