/*
 * Binds one tool perspective to a 3D laser through child synchronizers: one for the active laser,
 * one for the calibrator, and one TargetSetSynchronizer that pairs the perspective's targets with
 * the laser's certification target set. Clippers are not bound live. Instead they are rebuilt into
 * a new ClipperSet whenever the clipper list or the calibrator units change, with lengths
 * converted to feet. The perspective's AutoCalibrating and EvaluatingCertificationTargets events
 * are forwarded to the laser, and disposal tears down the children, the event hooks and the laser
 * itself.
 */
#define TRACE

using System;
using System.Collections;
using System.Windows.Forms;

using Obratec.Application;
using Obratec.Application.LaserEdge.ToolPerspective;
using Obratec.Application.LaserEdge;

using Obratec.Coordinates;
using Obratec.Collections;
using Obratec.Resources ;
using Obratec.CoreLaser.Lasers;
using Obratec.CoreLaser.Calibration;
using Obratec.CoreLaser.Configuration ;
using Obratec.CoreLaser.Controls;
using Obratec.CoreLaser.Targets;
using Obratec.CoreLaser.Projection;
using Obratec.CoreLaser.Projection.Clipping;
using Obratec.CoreLaser.Projection.Projection3D;
using Obratec.DataBinding;
using Obratec.Logging;
using System.Runtime.Remoting;

namespace Obratec.Presenter.ProjectionController.Synchronizers
{
	public class ToolPerspectiveSynchronizer : SynchronizerBase
	{
		[NonSerializedAttribute]
		private Log vtkLog;
		
		private EventHandler _calibrateShim;
		private EventHandler _evaluateShim;
		/// <summary>
		/// Holds the single TargetSetSynchronizer made in the constructor; display updates and
		/// disposal walk the whole list.
		/// </summary>
		private System.Collections.ArrayList _targetSetSyncs;
		private LaserSynchronizer _laserSync;
		private CalibratorSynchronizer _calibratorSync;
		private Obratec.CoreLaser.Targets.LaserTargetSet _certificationTargets;

		/// <summary>
		/// Binds the perspective's laser, calibrator, targets and clippers to the 3D laser, whose
		/// targets are created for the perspective's targets and certify its model.
		/// </summary>
		public ToolPerspectiveSynchronizer(ToolPerspective toolPerspective, ILaser3D laser3D)
			: base(toolPerspective, laser3D)
		{
			vtkLog = new Log(typeof(ToolPerspectiveSynchronizer).ToString());
			_laserSync = new LaserSynchronizer(toolPerspective.LaserMount.ActiveLaser, laser3D.Laser2D);
			_calibratorSync = new CalibratorSynchronizer(toolPerspective.Calibrator, laser3D.Calibrator);

			// Creates one view target per perspective target through the laser's 2D interface, in
			// the perspective's target order.
			ArrayList clTargets = new ArrayList();
			foreach (LaserTarget target in toolPerspective.Targets)
			{
				clTargets.Add(laser3D.Laser2D.CreateLaserTarget(target.ToolTarget));
			}
			_certificationTargets = laser3D.Targets;
			_targetSetSyncs = new ArrayList();
			// The laser's own Targets collection becomes the view set. It is also kept in
			// _certificationTargets for certification evaluation.
			_targetSetSyncs.Add(new TargetSetSynchronizer(toolPerspective.Targets,
				(ILaserTarget[])clTargets.ToArray(typeof(ILaserTarget)), _certificationTargets,
				TargetTypes.NONE, laser3D.Laser2D));

			// The shim instances are stored so that Dispose can unsubscribe exactly the delegates
			// added here.
			_calibrateShim = EventHandlerShim.Create(new EventHandler(ToolPerspective_AutoCalibrate));
			_evaluateShim = EventHandlerShim.Create(new EventHandler(ToolPerspective_EvaluatingCertificationTargets));
			toolPerspective.AutoCalibrating += _calibrateShim;
			toolPerspective.EvaluatingCertificationTargets += _evaluateShim;

			// Clippers are pushed once here; later changes arrive through Model_PropertyChanged.
			SynchronizeClippers();
		}

		#region Perspective Properties

		public ToolPerspective ToolPerspective
		{
			get
			{
				return Model as ToolPerspective ;
			}
		}

		public ILaser3D Laser3D
		{
			get
			{
				return View as ILaser3D ;
			}
		}
		protected System.Collections.IList TargetSetSyncs
		{
			get
			{
				return this._targetSetSyncs;
			}
		}

		protected LaserSynchronizer LaserSync
		{
			get
			{
				return _laserSync;
			}
		}
		#endregion 

		/// <summary>
		/// Opens a display batch on the laser synchronizer and on each target set synchronizer.
		/// Pair it with EndDisplayUpdate.
		/// </summary>
		public void BeginDisplayUpdate()
		{
			LaserSync.BeginUpdate();
			foreach(TargetSetSynchronizer tss in this.TargetSetSyncs )
			{
				tss.BeginUpdate();
			}
		}

		public void EndDisplayUpdate()
		{
			LaserSync.EndUpdate();
			foreach(TargetSetSynchronizer tss in this.TargetSetSyncs)
			{
				tss.EndUpdate() ;
			}
		}                                            

		
		protected virtual void ToolPerspective_AutoCalibrate(object sender, System.EventArgs e)
		{
			// loadNominal is true only when Laser3D is a remoting transparent proxy.
			bool loadNominal = RemotingServices.IsTransparentProxy(this.Laser3D);
			this.Laser3D.AutoCalibrate(loadNominal);
		}


		/// <summary>
		/// Rebuilds every clipper into a fresh ClipperSet keyed by the laser serial number,
		/// converting user-unit lengths to feet, and replaces Laser3D.Clippers in a single
		/// assignment. Non-manual clippers are cloned, and a GalvoLimitClipper also has its
		/// tolerance converted. A manual clipper is rebuilt plane by plane: each origin is
		/// converted and each normal is kept as it is, since a direction has no length unit. A
		/// manual clipper with a null or empty boundary becomes an empty new ManualClipper.
		/// </summary>
		protected virtual void SynchronizeClippers()
		{
			UnitConverter converter = new UnitConverter(this.ToolPerspective.Calibrator.Units);
			ClipperSet viewClippers = new ClipperSet(this.Laser3D.Laser2D.SerialNumber);
			
			foreach(IClipper iClipper in this.ToolPerspective.Clippers)
			{
				IClipper toAdd = null;
				if(!(iClipper is ManualClipper))
				{
					// Cloning leaves the perspective's own clipper in user units while the copy is
					// converted.
					toAdd = iClipper.Clone() as IClipper;
					if (toAdd is GalvoLimitClipper)
					{
						GalvoLimitClipper glCliper = toAdd as GalvoLimitClipper ;
						glCliper.Tolerance = converter.ToFeet(glCliper.Tolerance);
					}
				}
				if(iClipper is ManualClipper)
				{
					vtkLog.Info("Creating new manual clipper...");
					ManualClipper manualClipper = iClipper as ManualClipper;
					ManualClipper clonedClipper = new ManualClipper()			;
					toAdd = clonedClipper;
					if (manualClipper.Boundary != null && 
						manualClipper.Boundary.Count > 0)
					{
						foreach ( ClippingPlane usrClipPlane in manualClipper.Boundary)
						{
							Coord3D workOrigin = new Coord3D(
								                     converter.ToFeet (usrClipPlane.Origin.X),
								                     converter.ToFeet (usrClipPlane.Origin.Y),
								                     converter.ToFeet (usrClipPlane.Origin.Z)
											     );
							clonedClipper.Boundary.Add(new ClippingPlane(
								                            workOrigin, 
							                                usrClipPlane.Normal));
									                     
						}
					}
				}
				viewClippers.Add(toAdd);
			}

			Laser3D.Clippers = viewClippers;
			vtkLog.Info ("Clippers synchronized...");
		}


		#region ToString Override
		public override string ToString()
		{
			return "Tool Perspective: " + this.ToolPerspective.LaserMount.ActiveLaser.SerialNumber;
		}

		#endregion

		#region Disposal
		/// <summary>
		/// Dispose of display list, clippers, etc...
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{ 
			// Target set synchronizers are disposed first, while the laser they draw on has not
			// yet been disposed.
			foreach(System.IDisposable disposable in _targetSetSyncs)
			{
				disposable.Dispose ();
			}
			_targetSetSyncs.Clear();

			// ToolPerspective is read from Model, so unsubscribing has to run before base
			// disposal.
			ToolPerspective.EvaluatingCertificationTargets -= _evaluateShim;
			ToolPerspective.AutoCalibrating -= _calibrateShim;
			if(_calibratorSync != null)
			{
				_calibratorSync.Dispose();
			}
			if(_laserSync != null)
			{
				_laserSync.Dispose();
			}
			// This synchronizer disposes the Laser3D it was given, along with its children.
			if(this.Laser3D != null)
			{
				Laser3D.Dispose();
			}
			
			base.Dispose (disposing);
		}
		#endregion
		/// <summary>
		/// Changes to the clipper list or the calibrator units rebuild the clippers and are not
		/// passed to base. Every other path goes to the base handler.
		/// </summary>
		protected override void Model_PropertyChanged(Obratec.DataBinding.IBindingSource sender, string propertyPath, System.EventArgs e)
		{
			if(propertyPath == "Clippers" || propertyPath == "Calibrator.Units")
			{
				SynchronizeClippers();
			}
			else
			{
				base.Model_PropertyChanged(sender, propertyPath, e);
			}
		}
		/// <summary>
		/// Builds a LaserModelError from the certification targets and the laser's current model,
		/// with its flag set to true.
		/// </summary>
		private void ToolPerspective_EvaluatingCertificationTargets(object sender, System.EventArgs e)
		{
			new LaserModelError(_certificationTargets, this.Laser3D.Model, true);
		}
	}
}
