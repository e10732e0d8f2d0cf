/*
 * Mirrors a projected-data model list into a view list of 3D objects, storing a converted clone of
 * each model object rather than the object itself. Coordinates pass through ToFeet for the model's
 * units. Projection and focus settings are bound model to view only when both sides implement the
 * interface and the view property is writable, and HasFocus flows from view to model. The whole
 * view list is rebuilt on construction, on a Units change and on a list reset, while single adds
 * and deletes are mirrored by index. BeginDisplayUpdate and EndDisplayUpdate bracket batched
 * changes on both lists.
 */
#region Using directives

using System;

using Obratec.DataBinding;
using Obratec.Coordinates;
using Obratec.Coordinates.Locators;
using Obratec.Application.LaserEdge;
using Obratec.Application.LaserEdge.ProjectedData;
using Obratec.CoreLaser.Projection;
using Obratec.CoreLaser.Projection.FocusMonitoring;
using Obratec.CoreLaser.Projection.Projection3D;
using Obratec.CoreLaser.Projection.Projection3D.Controls;
using Obratec.CoreLaser.Projection.Text;

#endregion

namespace Obratec.Presenter.ProjectionController.Synchronizers
{
	public class ProjectionSynchronizer : SynchronizerBase
	{
		/// <param name="modelList">The model</param>
		/// <param name="viewList">The view</param>
		public ProjectionSynchronizer(IProjectedData modelList, IBindingList viewList)
			: base(modelList, viewList)
		{
			// Displaying is bound both ways only when the view can be displayed.
			if (ViewList is IDisplayable)
			{
				BindProperties("Displaying", "Displaying", SyncDirection.TwoWay);
			}

			if (
				(ModelList is IProjectable) &&
				(ViewList is IProjectable)
				)
			{
				// Each setting is bound only when the view property can be written; otherwise the
				// view keeps its own value.
				if (ViewList.GetProperty("JumpToleranceFactor").CanWrite)
				{
					BindProperties("JumpToleranceFactor", "JumpToleranceFactor", SyncDirection.ModelToView);
				}

				if (ViewList.GetProperty("ProjectionMode").CanWrite)
				{
					BindProperties("ProjectionMode", "ProjectionMode", SyncDirection.ModelToView);
				}

				if (ViewList.GetProperty("ErrorTolerance").CanWrite)
				{
					// The model's Units feeds the Units property of the scaling sync, so
					// ErrorTolerance is rescaled when units change. This sync is added to
					// BindingSyncs directly, so the base Dispose also disposes it.
					BindingProperty unitsProperty = ModelList.GetProperty("Units");
					unitsProperty.Events.AddPropertyChanged("Units");

					Obratec.Presenter.ProjectionController.PropertySyncs.ScalingBindingSync toleranceSync =
						BindProperties("ErrorTolerance", "ErrorTolerance", SyncDirection.ModelToView,
						typeof(Obratec.Presenter.ProjectionController.PropertySyncs.ScalingBindingSync))
						as Obratec.Presenter.ProjectionController.PropertySyncs.ScalingBindingSync;

					lock (BindingSyncs.SyncRoot)
					{
						BindingProperty viewUnitsProperty = toleranceSync.GetProperty("Units");
						BindingSyncs.Add(new BindingSync(unitsProperty, viewUnitsProperty));
					}
				}
			}

			if (
				(ModelList is IFocusable) &&
				(ViewList is IFocusable)
				)
			{
				if (ViewList.GetProperty("MonitorFocus").CanWrite)
				{
					BindProperties("MonitorFocus", "MonitorFocus", SyncDirection.ModelToView);
				}

				if (ViewList.GetProperty("FocusToleranceFactor").CanWrite)
				{
					BindProperties("FocusToleranceFactor", "FocusToleranceFactor", SyncDirection.ModelToView);
				}

				// HasFocus is reported by the view and is bound only if the model property can
				// accept it.
				if (ModelList.GetProperty("HasFocus").CanWrite)
				{
					BindProperties("HasFocus", "HasFocus", SyncDirection.ViewToModel);
				}
			}

			// The view list is filled only after all bindings exist.
			ResetList();
		}

		/// <summary>
		/// Starts the model update and then the display list update; EndDisplayUpdate ends them in
		/// reverse order, so the two calls are meant to be paired.
		/// </summary>
		public void BeginDisplayUpdate()
		{
			ModelList.BeginUpdate();

			if (ViewList is IDisplayList3D)
			{
				((IDisplayList3D)ViewList).BeginUpdate();
			}
		}

		public void EndDisplayUpdate()
		{
			if (ViewList is IDisplayList3D)
			{
				((IDisplayList3D)ViewList).EndUpdate();
			}

			ModelList.EndUpdate();
		}

		public IProjectedData ModelList
		{
			get { return Model as IProjectedData; }
		}

		public IBindingList ViewList
		{
			get { return View as IBindingList; }
		}

		/// <summary>
		/// Builds a view-ready clone of a model object with its coordinates passed through ToFeet
		/// for the model's units. It then copies display, projection and focus settings from the
		/// view list onto the clone.
		/// </summary>
		protected virtual IObject3D ScaleObject(IObject3D sourceObject)
		{
			IPolygon3D[] clonePolygons = new IPolygon3D[sourceObject.Count];
			UnitConverter unitConverter = new UnitConverter(ModelList.Units);
			IObject3D clonedObject = null;
			TextIcon3D sourceIcon = sourceObject as TextIcon3D;

			if (sourceIcon != (TextIcon3D)null)
			{
				if (sourceIcon.Converter != null)
				{
					//handle things special since we are dealing with an icon3D
					TextBase sourceBase = sourceIcon.Converter.TextBase;

					Coord3D origin = new Coord3D();
					origin.X = unitConverter.ToFeet(sourceBase.Origin.X);
					origin.Y = unitConverter.ToFeet(sourceBase.Origin.Y);
					origin.Z = unitConverter.ToFeet(sourceBase.Origin.Z);

					Coord3D xStroke = new Coord3D();
					xStroke.X = unitConverter.ToFeet(sourceBase.Origin.X + sourceBase.XStroke.X);
					xStroke.Y = unitConverter.ToFeet(sourceBase.Origin.Y + sourceBase.XStroke.Y);
					xStroke.Z = unitConverter.ToFeet(sourceBase.Origin.Z + sourceBase.XStroke.Z);

					Coord3D yStroke = new Coord3D();
					yStroke.X = unitConverter.ToFeet(sourceBase.Origin.X + sourceBase.YStroke.X);
					yStroke.Y = unitConverter.ToFeet(sourceBase.Origin.Y + sourceBase.YStroke.Y);
					yStroke.Z = unitConverter.ToFeet(sourceBase.Origin.Z + sourceBase.YStroke.Z);

					TextBase scaledBase = new TextBase(origin, xStroke, yStroke);
					scaledBase.WrapLength = sourceBase.WrapLength;
					scaledBase.UseSquare = sourceBase.UseSquare;

					clonedObject = new TextIcon3D(sourceIcon.Name, scaledBase);
				}
			}
			else
			{
				// Any other object is rebuilt polygon by polygon, converting every point's
				// location on each axis.
				for(int i = 0; i < sourceObject.Count; i++)
				{
					INormalPoint3D[] clonePoints = new INormalPoint3D[sourceObject[i].Count];

					sourceObject[i].CopyTo(clonePoints, 0);
					
					for(int j = 0; j < clonePoints.Length; j++)
					{
						Point3D newPoint = new Point3D(clonePoints[j]);
						Coord3D newCoord = newPoint.Location;

						newCoord.X = unitConverter.ToFeet(newCoord.X);
						newCoord.Y = unitConverter.ToFeet(newCoord.Y);
						newCoord.Z = unitConverter.ToFeet(newCoord.Z);

						newPoint.Location = newCoord;

						clonePoints[j] = newPoint;
					}

					clonePolygons[i] = new Polygon3D(clonePoints);
				}
			}

			if (clonedObject == null)
			{
				// Objects other than converted text icons are cloned from the source using the
				// converted polygons.
				clonedObject = sourceObject.Clone(clonePolygons) as IObject3D;
			}

			// These settings come from the view list rather than the source object, so each clone
			// takes the list-level values bound from the model.
			if ((clonedObject is IProjectable) && (ViewList is IProjectable))
			{
				IProjectable scaledObject = (IProjectable)clonedObject;
				IProjectable viewObject = (IProjectable)ViewList;

				scaledObject.Displaying = viewObject.Displaying;
				scaledObject.ErrorTolerance = viewObject.ErrorTolerance;
				scaledObject.JumpToleranceFactor = viewObject.JumpToleranceFactor;
				scaledObject.ProjectionMode = viewObject.ProjectionMode;
			}

			if ((clonedObject is IFocusable) && (ViewList is IFocusable))
			{
				IFocusable scaledObject = (IFocusable)clonedObject;
				IFocusable viewObject = (IFocusable)ViewList;

				scaledObject.MonitorFocus = viewObject.MonitorFocus;
				scaledObject.FocusToleranceFactor = viewObject.FocusToleranceFactor;
			}

			// Text icon display flags are taken from the source icon.
			if (sourceIcon != (TextIcon3D)null)
			{
				//show icon still needs to be set.
				((TextIcon3D)clonedObject).ShowIconWithText = sourceIcon.ShowIconWithText;
				((TextIcon3D)clonedObject).TextIconMode = sourceIcon.TextIconMode;
				((TextIcon3D)clonedObject).ShowText = sourceIcon.ShowText;
			}

			return clonedObject;
		}

		#region BindingSource Overrides
		protected override void Model_PropertyChanged(IBindingSource sender, string propertyPath, EventArgs e)
		{
			// A unit change rebuilds the whole view list so every object is converted again.
			if(propertyPath == "Units")
			{
				ResetList();
			}

			base.Model_PropertyChanged(sender, propertyPath, e);
		}

		protected override void Model_ListChanged(IBindingSource sender, string propertyPath, EventArgs e)
		{
			BindingListChangedEventArgs listArgs = e as BindingListChangedEventArgs;

			if (listArgs != null)
			{
				switch (listArgs.ListChangedType)
				{
					case BindingListChangedType.ItemAdded:
						// The added model object is converted and inserted at the same index,
						// keeping the two lists aligned.
						ViewList.Insert(listArgs.NewIndex, ScaleObject(ModelList[listArgs.NewIndex]));
						break;
					case BindingListChangedType.ItemDeleted:
						ViewList.RemoveAt(listArgs.NewIndex);
						break;
					case BindingListChangedType.Reset:
						ResetList();
						break;
				}
			}
			
			base.Model_ListChanged(sender, propertyPath, e);
		}

		/// <summary>
		/// Clears the view and converts every model object in order. A 3D display list receives the
		/// clones in a single AddRange inside BeginUpdate and EndUpdate, and the finally block ends
		/// the update even if a conversion throws. Any other list receives them one at a time. An
		/// empty model leaves the view empty.
		/// </summary>
		private void ResetList()
		{
			IDisplayList3D displayList = ViewList as IDisplayList3D;

			try
			{
				if(displayList != null)
				{
					displayList.BeginUpdate();
				}

				ViewList.Clear();
          
				IObject3D[] cloneArray = new IObject3D[ModelList.Count];

				for(int i = 0; i < ModelList.Count; i++)
				{
					cloneArray[i] = ScaleObject(ModelList[i]);
          
					if(displayList == null)
					{
						ViewList.Add(cloneArray[i]);
					}
				}
          
				if(displayList != null)
				{
					displayList.AddRange(cloneArray);
				}
			}
			finally
			{
				if(displayList != null)
				{
					displayList.EndUpdate();
				}
			}
		}

		protected override void Dispose(bool disposing)
		{
			// The view list is cleared before the base Dispose unsubscribes from events and
			// disposes the syncs.
			ViewList.Clear();

			base.Dispose(disposing);
		}
		#endregion
	}
}
