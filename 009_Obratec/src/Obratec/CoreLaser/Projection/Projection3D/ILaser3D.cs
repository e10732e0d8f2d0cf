using System;

using Obratec.Coordinates;
using Obratec.CoreLaser.Calibration;
using Obratec.CoreLaser.Lasers;
using Obratec.CoreLaser.Projection.Clipping;
using Obratec.DataBinding;

namespace Obratec.CoreLaser.Projection.Projection3D
{
	/// <summary>
	/// A laser projector placed in the tool's space through its calibrated laser model.
	/// </summary>
	public interface ILaser3D : IBindingSource, IDisposable
	{
		ILaser2D Laser2D
		{
			get;
		}

		LaserModel Model
		{
			get;
		}

		NormalCalibrator Calibrator
		{
			get;
		}

		ClipperSet Clippers
		{
			get;
			set;
		}

		/// <summary>
		/// The laser's targets in the tool.
		/// </summary>
		Obratec.CoreLaser.Targets.LaserTargetSet Targets
		{
			get;
		}

		/// <summary>
		/// Returns a display list whose 3D objects, in feet, the laser draws.
		/// </summary>
		IDisplayList3D GetDisplayList();

		void AutoCalibrate(bool loadNominal);
	}
}
