/*
 * Ties a laser model to its 2D control. Parameters, dynamic timing, the dynamic-timing switch and
 * the manufacture date are copied from the control and then bound. A GalvoSynchronizer is created
 * for each axis and a MenuSynchronizer for the projected menu, and the control's display list is
 * held so the model's ShowCenter and ShowArea flags can draw a crosshair at the galvo center or a
 * rectangle just inside the galvo limits. BeginUpdate and EndUpdate pass through to that display
 * list. Dispose releases the child synchronizers, the menu and the display list.
 */
using System;
using System.Collections;
using System.Reflection;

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

namespace Obratec.Presenter.ProjectionController.Synchronizers
{
	public partial class LaserSynchronizer : SynchronizerBase
	{
        [NonSerialized] Log vtkLog;
		private IDisplayList2D _displayList;
		private IMenu2D _controlMenu;
		private ICursor2D _controlCursor;
		private ArrayList _galvoSyncs;
		private MenuSynchronizer _menuSync;
		private CursorSynchronizer _cursorSync;

		public LaserSynchronizer(Laser modelLaser, ILaser2D controlLaser) : base(modelLaser, controlLaser)
		{
			vtkLog = new Log(MethodBase.GetCurrentMethod().DeclaringType.ToString());
			
			// Each value is copied from the control before its binding is made, so the model
			// starts with the control's values and the view-to-model binding keeps it updated.
			modelLaser.Parameters = controlLaser.Parameters;
			BindProperties("Parameters", "Parameters", SyncDirection.ViewToModel);
			
			modelLaser.DynamicTimingData = controlLaser.DynTiming;
			BindProperties("DynamicTimingData", "DynTiming", SyncDirection.ViewToModel);
			
			// The switch is read through a string path on the control; if the read or the cast
			// fails, only this binding is skipped, the error is logged, and construction goes on.
			try
			{
				modelLaser.UseDynamicTiming = (bool)controlLaser["DisplayListBuilder.AdaptiveBuilder.UseDynamicTiming"];
				BindProperties("UseDynamicTiming", "DisplayListBuilder.AdaptiveBuilder.UseDynamicTiming", SyncDirection.TwoWay);
			}
			catch (Exception e)
			{
				vtkLog.Error("Cannot sync \"DisplayListBuilder.AdaptiveBuilder.UseDynamicTiming\": " + e.Message);
			}

			modelLaser.ManufactureDate = controlLaser.ManufactureDate;
			BindProperties("ManufactureDate", "ManufactureDate", SyncDirection.ViewToModel);
			
			_galvoSyncs = new ArrayList(2);
			// Serial numbers are copied here because GalvoSynchronizer binds SerialNumber without
			// copying it first.
			modelLaser.GalvoX.SerialNumber = controlLaser.GalvoX.SerialNumber;
			modelLaser.GalvoY.SerialNumber = controlLaser.GalvoY.SerialNumber;
			_galvoSyncs.Add(new GalvoSynchronizer(modelLaser.GalvoX, controlLaser.GalvoX));
			_galvoSyncs.Add(new GalvoSynchronizer(modelLaser.GalvoY, controlLaser.GalvoY));

			_displayList = ControlLaser.GetDisplayList();
			_controlMenu = ControlLaser.GetProjectedMenu();
			_menuSync = new MenuSynchronizer(ModelLaser.ProjectedMenu, _controlMenu);
		}

		/// <summary>
		/// Gets the laser object being synchronized.
		/// </summary>
		public Laser ModelLaser
		{
			get { return Model as Laser; }
		}

		/// <summary>
		/// Gets the laser object being synchronized.
		/// </summary>
		public ILaser2D ControlLaser
		{
			get { return View as ILaser2D; }
		}

		/// <summary>
		/// Gets the galvo syncrhonization objects.
		/// </summary>
		protected ICollection GalvoSyncs
		{
			get { return _galvoSyncs; }
		}

		protected override void Model_PropertyChanged(IBindingSource sender, string propertyPath, EventArgs e)
		{
			switch (propertyPath)
			{
				case "ShowCenter":
				case "ShowArea":
					((IList)_displayList).Clear();
					if (ModelLaser.ShowCenter) ((IList)_displayList).Add(GetCenterObject());
					if (ModelLaser.ShowArea) ((IList)_displayList).Add(GetAreaObject());
					break;

				case "ProjectedCursor":
					SetCursor();
					break;

				default: break;
			}
			base.Model_PropertyChanged (sender, propertyPath, e);
		}

		private IObject2D GetCenterObject()
		{
			// With center (2000, 3000) the path goes through the center, (1900, 3000), (2100,
			// 3000), the center, (2000, 2900), (2000, 3100) and the center again, drawing a
			// horizontal and a vertical stroke 200 units long.
			double inc = 100;

			ICoord2D[] target = new ICoord2D[]
			{
				new Coord2D(
					ModelLaser.GalvoX.CenterPosition,
					ModelLaser.GalvoY.CenterPosition),
				new Coord2D(
					ModelLaser.GalvoX.CenterPosition - inc,
					ModelLaser.GalvoY.CenterPosition),
				new Coord2D(
					ModelLaser.GalvoX.CenterPosition + inc,
					ModelLaser.GalvoY.CenterPosition),
				new Coord2D(
					ModelLaser.GalvoX.CenterPosition,
					ModelLaser.GalvoY.CenterPosition),
				new Coord2D(
					ModelLaser.GalvoX.CenterPosition,
					ModelLaser.GalvoY.CenterPosition  - inc),
				new Coord2D(
					ModelLaser.GalvoX.CenterPosition,
					ModelLaser.GalvoY.CenterPosition  + inc),
				new Coord2D(
					ModelLaser.GalvoX.CenterPosition,
					ModelLaser.GalvoY.CenterPosition)
			};

			Obratec.CoreLaser.Projection.Projection2D.Object2D o = new Object2D(new IPolygon2D[]{new Polygon2D(target)});
			o.MonitorFocus = false;
			// Both helper objects turn focus monitoring off and use an error tolerance of 5.
			o.ErrorTolerance = 5;
			
			return o;
		}

		private IObject2D GetAreaObject()
		{
			// The outline is inset 100 from every limit: with X limits 0 to 4000 its corners lie
			// at x = 100 and x = 3900. The fifth point repeats the first to close the rectangle.
			int inc = 100;

			ICoord2D[] area = new ICoord2D[]
			{
				new Coord2D(
					ModelLaser.GalvoX.MinimumPosition + inc,
					ModelLaser.GalvoY.MinimumPosition + inc),
				new Coord2D(
					ModelLaser.GalvoX.MinimumPosition + inc,
					ModelLaser.GalvoY.MaximumPosition - inc),
				new Coord2D(
					ModelLaser.GalvoX.MaximumPosition - inc,
					ModelLaser.GalvoY.MaximumPosition - inc),
				new Coord2D(
					ModelLaser.GalvoX.MaximumPosition - inc,
					ModelLaser.GalvoY.MinimumPosition + inc),
				new Coord2D(
					ModelLaser.GalvoX.MinimumPosition + inc,
					ModelLaser.GalvoY.MinimumPosition + inc)
			};
			
			Obratec.CoreLaser.Projection.Projection2D.Object2D o = new Object2D(new IPolygon2D[]{new Polygon2D(area)});
			o.MonitorFocus = false;
			o.ErrorTolerance = 5;
			
			return o;
		}

		public void BeginUpdate()
		{
			// Has an effect only when the display list is a DisplayList2D; for any other
			// implementation the call does nothing.
			Obratec.CoreLaser.Projection.Projection2D.DisplayList2D dl = _displayList as Obratec.CoreLaser.Projection.Projection2D.DisplayList2D;
			if (dl != null) dl.BeginUpdate();
		}

		public void EndUpdate()
		{
			Obratec.CoreLaser.Projection.Projection2D.DisplayList2D dl = _displayList as Obratec.CoreLaser.Projection.Projection2D.DisplayList2D;
			if (dl != null) dl.EndUpdate();
		}

		protected override void Dispose(bool disposing)
		{
			// The galvo synchronizers are disposed and the list is cleared before the menu and
			// display list are released; the cursor sync and control cursor are disposed only if
			// they have been set.
			foreach (IDisposable gs in _galvoSyncs)
			{
				gs.Dispose();
			}
			_galvoSyncs.Clear();

			_menuSync.Dispose();
			if (_cursorSync!=null) _cursorSync.Dispose();
			if (_controlCursor!=null && _controlCursor is IDisposable) ((IDisposable) _controlCursor).Dispose();
			_controlMenu.Dispose();
			_displayList.Dispose();

			base.Dispose (disposing);
		}
	}
}
