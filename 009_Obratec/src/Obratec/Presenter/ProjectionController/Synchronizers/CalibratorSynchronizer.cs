/*
 * Keeps a calibrator model and its calibration control in step. Three settings are bound both
 * ways, and the error and refinement tolerances go model-to-view through scaling syncs whose Units
 * follow the model's Units. The model's Calibrating event is forwarded as a Calibrate call on the
 * control, and changes to the model's RefinementLevel are turned into parameter locks on the
 * control's laser model. Dispose removes the event handler before the base class releases the
 * bindings.
 */
using System;
using System.Threading;

using Obratec;
using Obratec.Configuration;
using Obratec.CoreLaser.Calibration;
using Obratec.CoreLaser.HardwareAbstraction;
using Obratec.CoreLaser.Lasers;
using Obratec.CoreLaser.Tracking;
using Obratec.Coordinates;
using Obratec.Logging;
using Obratec.PropertyControls;
using Obratec.Coordinates.Collections;
using Obratec.Coordinates.PropertyControls;
using Obratec.CoreLaser.Projection.Projection2D;
using Obratec.CoreLaser.Projection.Projection2D.Controls;
using Obratec.CoreLaser;
using Obratec.Application.LaserEdge;
using Obratec.Application.LaserEdge.LaserMount;
using Obratec.DataBinding;
using Obratec.Presenter.ProjectionController.PropertySyncs;

namespace Obratec.Presenter.ProjectionController.Synchronizers
{
	public class CalibratorSynchronizer : SynchronizerBase
	{
		private EventHandler _calibrateShim;

		public CalibratorSynchronizer(Calibrator modelCalibrator, NormalCalibrator controlCalibrator) : base(modelCalibrator, controlCalibrator)
		{
			BindProperties("MinimumTargetCount", "MinimumTargetCount", SyncDirection.TwoWay);
			BindProperties("Timeout", "TimeOut", SyncDirection.TwoWay);
			BindProperties("ForceCalibrate", "ForceCalibrate", SyncDirection.TwoWay);
			// Both tolerances use ScalingBindingSync, so the view receives the model value divided
			// by the scale factor for the current unit.
			ScalingBindingSync errorSync = BindProperties("ErrorTolerance", "ErrorTolerance", SyncDirection.ModelToView, typeof(ScalingBindingSync)) as ScalingBindingSync;
			ScalingBindingSync refinementSync = BindProperties("RefinementTolerance", "RefinementTolerance", SyncDirection.ModelToView, typeof(ScalingBindingSync)) as ScalingBindingSync;
			// The shim is kept in a field so that exactly the same delegate can be removed again
			// in Dispose.
			_calibrateShim = EventHandlerShim.Create(new EventHandler(ModelCalibrator_Calibrate));
			ModelCalibrator.Calibrating += _calibrateShim;

			// The two extra syncs are added under the collection's SyncRoot lock, so other code
			// that takes the same lock sees the list either before or after both additions.
			lock (BindingSyncs.SyncRoot)
			{
				BindingProperty bpError = errorSync.GetProperty("Units");
				BindingProperty bpRefinement = refinementSync.GetProperty("Units");

				BindingProperty mUnits = ModelCalibrator.GetProperty("Units");
				// The Units property is registered for change notification so that the plain syncs
				// below see the model's unit changes.
				mUnits.Events.AddPropertyChanged("Units");

				// Each plain sync copies the model's Units into one scaling sync's Units, which
				// then re-converts that tolerance right away.
				BindingSyncs.Add(new BindingSync(mUnits, bpError));
				BindingSyncs.Add(new BindingSync(mUnits, bpRefinement));
			}
		}

		/// <summary>
		/// Gets the laser calibrator object being synchronized.
		/// </summary>
		public Calibrator ModelCalibrator
		{
			get { return Model as Calibrator; }
		}

		/// <summary>
		/// Gets the laser calibrator object being synchronized.
		/// </summary>
		public NormalCalibrator ControlCalibrator
		{
			get { return View as NormalCalibrator; }
		}
		protected virtual void ModelCalibrator_Calibrate(object sender, EventArgs e)
		{
			ControlCalibrator.Calibrate();
		}
		protected override void Model_PropertyChanged(IBindingSource sender, string propertyPath, EventArgs e)
		{
			if (propertyPath=="RefinementLevel")
			{
				LaserParameterSet lps = ControlCalibrator.LaserModel.LaserParameters;
				lps.Locked = false;
				// With RefinementLevel 3 and eight parameters, parameters 0 to 2 stay unlocked and
				// 3 to 7 are locked. Locked is cleared on the whole set first, and the set is then
				// assigned back so the control's laser model receives the new locks.
				for (int i=ModelCalibrator.RefinementLevel;i<lps.Count;i++) lps[i].Locked = true;
				ControlCalibrator.LaserModel.LaserParameters = lps;
			}
			base.Model_PropertyChanged(sender, propertyPath, e);
		}

		protected override void Dispose(bool disposing)
		{
			ModelCalibrator.Calibrating -= _calibrateShim;
			base.Dispose (disposing);
		}
	}
}
