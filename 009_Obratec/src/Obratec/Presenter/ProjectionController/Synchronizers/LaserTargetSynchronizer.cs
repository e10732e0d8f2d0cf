/*
 * Keeps a laser target model and its view target in step and ties the model's icon to a shared 2D
 * display list. Galvo location and state are bound both ways and image data flows from view to
 * model. For parallel projector views, location options are bound model to view, with distances
 * scaled to the tool target's units. These option syncs are tracked apart from the rest so they
 * can be torn down and rebuilt when the model's LocationOptions changes, and again on dispose. The
 * model's Locating event is forwarded to the view, and view error changes are copied back into the
 * model.
 */
using System;
using System.Collections;

using Obratec.Application.LaserEdge;
using Obratec.Application.LaserEdge.ToolPerspective;
using Obratec.Coordinates;
using Obratec.CoreLaser.Targets;
using Obratec.DataBinding;

namespace Obratec.Presenter.ProjectionController.Synchronizers
{
	public class LaserTargetSynchronizer : SynchronizerBase
	{
		/// <summary>
		/// Syncs created for location options, kept so they can be removed from BindingSyncs and
		/// disposed as a group when LocationOptions is replaced or the synchronizer is disposed.
		/// </summary>
		private ArrayList _locationOptionSyncs;
		/// <summary>
		/// Kept so the same delegate instance can be unsubscribed from Locating in Dispose.
		/// </summary>
		private EventHandler _locatingEventShim;
		private IDisplayList2D _displayList;
		/// <summary>
		/// The icon last placed in the display list, held so it can still be removed after the
		/// model's Icon has been replaced.
		/// </summary>
		private object _icon;

		/// <param name="modelTarget">The model target</param>
		/// <param name="viewTarget">The view target</param>
		public LaserTargetSynchronizer
			(LaserTarget modelTarget, ILaserTarget viewTarget, IDisplayList2D displayList)
			: base(modelTarget, viewTarget)
		{
			BindProperties("GalvoLocation", "GalvoLocation", SyncDirection.TwoWay);
			BindProperties("State", "State", SyncDirection.TwoWay);
			// Image data flows only from view to model, so model changes to ImageData are not
			// pushed to the view.
			BindProperties("ImageData", "Image", SyncDirection.ViewToModel);

			_displayList = displayList;
			// The icon is not added to the display list here; it is added only after a
			// DisplayLocation or Icon change arrives with DisplayLocation set.
			_icon = ModelLaserTarget.Icon;
			_locatingEventShim = EventHandlerShim.Create(new EventHandler(ModelTarget_Locating));

			ModelLaserTarget.Locating += _locatingEventShim;

			_locationOptionSyncs = new ArrayList();
			// The tracking list must exist before this call, because BindLocationOptions adds to
			// it.
			BindLocationOptions();
		}

		public LaserTarget ModelLaserTarget
		{
			get { return Model as LaserTarget; }
		}

		public ILaserTarget ViewLaserTarget
		{
			get { return View as ILaserTarget; }
		}

		protected virtual void BindLocationOptions()
		{
			lock (BindingSyncs)
			{
				// Only parallel projector view targets get location option bindings; for other
				// views the tracking list stays empty.
				if (ViewLaserTarget is ParallelProjectorTarget)
				{
					_locationOptionSyncs.Add(
						BindProperties("LocationOptions.FineScanBracketSize",
						"Locator.Scan.FineScanBracketSize",
						SyncDirection.ModelToView));

					_locationOptionSyncs.Add(
						BindProperties("LocationOptions.FineSearch",
						"Locator.Search.SlowScan",
						SyncDirection.ModelToView));

					_locationOptionSyncs.Add(
						BindProperties("LocationOptions.ScanGridSize",
						"Locator.Scan.GridSize",
						SyncDirection.ModelToView));

					BindingSync distanceSync = BindProperties("LocationOptions.SearchSize",
						"Locator.Search.SearchSize",
						SyncDirection.ModelToView,
						typeof(Obratec.Presenter.ProjectionController.PropertySyncs.ScalingBindingSync));

					BindingSync searchSync = BindProperties("LocationOptions.Distance",
						"Locator.Search.ProjectingDistance",
						SyncDirection.ModelToView,
						typeof(Obratec.Presenter.ProjectionController.PropertySyncs.ScalingBindingSync));

					// The tool target's Units drives the Units property of each scaling sync, so
					// the search values are rescaled when units change. These two syncs are built
					// directly rather than through BindProperties, so they sit only in the
					// tracking list and not in BindingSyncs.
					BindingProperty unitsProperty = ModelLaserTarget.ToolTarget.GetProperty("Units");
					unitsProperty.Events.AddPropertyChanged("Units");

					_locationOptionSyncs.Add(distanceSync);
					_locationOptionSyncs.Add(searchSync);
					_locationOptionSyncs.Add(
						new BindingSync(unitsProperty, distanceSync.GetProperty("Units")));

					_locationOptionSyncs.Add(
						new BindingSync(unitsProperty, searchSync.GetProperty("Units")));
				}
			}
		}

		/// <summary>
		/// Rebuilds the model's position error from the view's current error. The three laser error
		/// axes are each passed through FromFeet for the tool target's units, while the galvo error
		/// is copied without conversion. Runs when the view's Error changes and when the tool
		/// target's units change.
		/// </summary>
		protected virtual void SyncPositionError()
		{
			Coord3D laserError = new Coord3D(ViewLaserTarget.Error.LaserError);
			Coord2D galvoError = new Coord2D(ViewLaserTarget.Error.GalvoError);
			UnitConverter converter = new UnitConverter(ModelLaserTarget.ToolTarget.Units);

			laserError.X = converter.FromFeet(laserError.X);
			laserError.Y = converter.FromFeet(laserError.Y);
			laserError.Z = converter.FromFeet(laserError.Z);

			ModelLaserTarget.PositionError = new TargetPositionError(galvoError, laserError);
		}

		private void ModelTarget_Locating(object sender, EventArgs e)
		{
			// Forwards a locate request on the model to the view target.
			ViewLaserTarget.Locate();
		}

		#region BindingSource Overrides
		protected override void Model_PropertyChanged(IBindingSource sender, string propertyPath, EventArgs e)
		{
			switch (propertyPath)
			{
				case "DisplayLocation":
				case "Icon":
					// Removing the icon added last and adding only when DisplayLocation is set means
					// the display list holds the icon at most once, and a replaced icon does not
					// leave the old one behind.
					_displayList.Remove(_icon);
					_icon = ModelLaserTarget.Icon;

					if (ModelLaserTarget.DisplayLocation)
					{
						_displayList.Add(_icon);
					}
					break;
				case "ToolTarget.Units":
					SyncPositionError();
					break;
				// The options object was replaced, so each old sync is removed from BindingSyncs,
				// keeping the base Dispose from disposing it twice, then disposed, and the
				// bindings are rebuilt against the new object.
				case "LocationOptions":
					lock (BindingSyncs)
					{
						foreach (IDisposable item in _locationOptionSyncs)
						{
							BindingSyncs.Remove(item);

							item.Dispose();
						}

						_locationOptionSyncs.Clear();
					}

					BindLocationOptions();
					break;
			}

			base.Model_PropertyChanged(sender, propertyPath, e);
		}

		protected override void View_PropertyChanged(IBindingSource sender, string propertyPath, EventArgs e)
		{
			if (propertyPath == "Error")
			{
				SyncPositionError();
			}

			base.View_PropertyChanged(sender, propertyPath, e);
		}

		/// <summary>
		/// The location option syncs are removed and disposed first, so the base Dispose only
		/// disposes the syncs that remain in BindingSyncs.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			lock (BindingSyncs)
			{
				foreach (IDisposable item in _locationOptionSyncs)
				{
					BindingSyncs.Remove(item);

					item.Dispose();
				}

				_locationOptionSyncs.Clear();
			}

			ModelLaserTarget.Locating -= _locatingEventShim;

			// Takes the model's current icon off the shared display list.
			_displayList.Remove(ModelLaserTarget.Icon);

			base.Dispose(disposing);
		}
		#endregion
	}
}
