/*
 * Keeps a laser cursor model and a 2D control cursor in step. Name, location and displaying state
 * are bound both ways. An automatic laser cursor shown by a parallel projector cursor also gets
 * timing bindings and two unit-scaled distances. The control's Dropped event is forwarded as Drop
 * on the model. When both cursors are lists, the model's icons are copied into the control, and
 * Model_ListChanged mirrors later additions, deletions and resets.
 */
using System;
using System.ComponentModel;
using System.Collections;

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
	public class CursorSynchronizer : SynchronizerBase
	{
		private EventHandler _droppedShim;

		public CursorSynchronizer(ILaserCursor modelCursor, ICursor2D controlCursor) : base(modelCursor, controlCursor as IBindingSource)
		{
			_droppedShim = EventHandlerShim.Create(new EventHandler(ControlCursor_Dropped));
			ControlCursor.Dropped += _droppedShim;
			BindProperties("Name", "Name", SyncDirection.TwoWay);
			BindProperties("Location", "Location", SyncDirection.TwoWay);
			BindProperties("Displaying", "Displaying", SyncDirection.TwoWay);

			// These extra bindings apply only to this pairing of model and control types; any
			// other pairing gets just the three common bindings.
			if (ModelCursor is AutomaticLaserCursor && ControlCursor is ParallelProjectorCursor2D)
			{
				BindProperties("TimeOut", "TimeOut", SyncDirection.TwoWay);
				BindProperties("PulseDelay", "PulseDelay", SyncDirection.TwoWay);
				BindingSync size = BindProperties("CursorSize", "CursorSize", SyncDirection.ModelToView, typeof(ScalingBindingSync));
				BindingSync pdis = BindProperties("ProjectingDistance", "ProjectingDistance", SyncDirection.ModelToView, typeof(ScalingBindingSync));

				// The model's Units drives the Units of both scaling syncs, so size and distance
				// are shown in the model's current unit.
				BindingProperty mUnits = ModelCursor.GetProperty("Units");
				mUnits.Events.AddPropertyChanged("Units");
				BindingSyncs.Add(new BindingSync(mUnits, size.GetProperty("Units")));
				BindingSyncs.Add(new BindingSync(mUnits, pdis.GetProperty("Units")));
			}

			// The same icon objects are added to the control, so both lists share the items; an
			// item that is not an Icon2D makes the cast in the foreach throw.
			if (ModelCursor is IList && ControlCursor is IList)
			{
				foreach (Icon2D iconModel in (IList) ModelCursor)
				{
					((IList)ControlCursor).Add(iconModel);
				}
			}
			
		}

		/// <summary>
		/// Gets the laser cursor being synchronized.
		/// </summary>
		public ILaserCursor ModelCursor
		{
			get { return Model as ILaserCursor; }
		}

		/// <summary>
		/// Gets the cursor being synchronized.
		/// </summary>
		public ICursor2D ControlCursor
		{
			get { return View as ICursor2D; }
		}
		protected virtual void ControlCursor_Dropped(object sender, EventArgs e)
		{
			ModelCursor.Drop();
		}

		/// <summary>
		/// The control list follows the model by position: an added item is inserted at the same
		/// index, a deleted item is removed from the index in NewIndex, and a reset rebuilds the
		/// whole list. Any other change type is ignored here.
		/// </summary>
		protected override void Model_ListChanged(IBindingSource sender, string propertyPath, EventArgs e)
		{
			BindingListChangedEventArgs args = e as BindingListChangedEventArgs;
			if (args != null)
			{
				IList cursorList = ControlCursor as IList;
				IList cursorSource = ModelCursor as IList;
				if (cursorList != null && cursorSource != null)
				{
					switch (args.ListChangedType)
					{
						case BindingListChangedType.ItemAdded:
							cursorList.Insert(args.NewIndex, cursorSource[args.NewIndex]);
							break;

						case BindingListChangedType.ItemDeleted:
							cursorList.RemoveAt(args.NewIndex);
							break;

						case BindingListChangedType.Reset:
							cursorList.Clear();
							foreach (Icon2D icon in cursorSource)
							{
								cursorList.Add(icon);
							}
							break;
					}
				}
			}
			base.Model_ListChanged(sender, propertyPath, e);
		}

		protected override void Dispose(bool disposing)
		{
			// The handler is removed before the base class disposes, so a Dropped event raised
			// after disposal no longer reaches the model.
			if (_droppedShim!=null) ControlCursor.Dropped -= _droppedShim;

			base.Dispose (disposing);
		}
	}
}
