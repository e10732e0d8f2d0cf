using System;

using Obratec.DataBinding;
using Obratec.Application.LaserEdge.Tool;
using Obratec.Presenter.ProjectionController.PropertySyncs;
using Obratec.CoreLaser.Projection;
using Obratec.CoreLaser.Projection.Projection3D;

namespace Obratec.Presenter.ProjectionController.Synchronizers
{
    /// <summary>
    /// Synchronizes Tool and View objects.
    /// </summary>
    /// <remarks>
    /// <see cref="ToolSynchronizer"/> implements additional property binding synchronization requirements
    /// specific to its constituent classes, over and above the default behavior provided by its base.
    /// </remarks>
    public class ToolSynchronizer : SynchronizerBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new <see cref="ToolSynchronizer"/>.
        /// </summary>
        /// <param name="tool"><see cref="Model"/>.</param>
        /// <param name="displayContext"><see cref="DisplayContext"/>.</param>
        public ToolSynchronizer(Tool tool, DisplayContext displayContext)
            : base(tool, displayContext)
        {
            // Bind DriftCheckInterval with one-way mode
            BindProperties("DriftCheckInterval", "DriftChecker.Interval", SyncDirection.ModelToView);

            // Runs once at construction so lasers already in the view match the tool's coordinate
            // system; lasers added later are handled in View_ListChanged.
            UpdateCoordinateSystem();

            // Bind AllowedTargetDrift with one-way mode, using the custom unit conversion sync.
            ScalingBindingSync driftSync = BindProperties("AllowedTargetDrift",
                "DriftChecker.AllowedTargetDrift",
                SyncDirection.ModelToView,
                typeof(ScalingBindingSync)) as ScalingBindingSync;

            // Synchronize Tool.Units with the units of the conversion sync.
            lock (BindingSyncs.SyncRoot)
            {
                // Tool.Units is bound by hand to the conversion sync's Units so the drift value is
                // scaled in the tool's current units, and a later unit change rescales it.
                BindingProperty toolUnit = tool.GetProperty("Units", new object[] { });
                // The tool's Units property is registered for change notification here so that the
                // manual BindingSync is notified when it changes.
                toolUnit.Events.AddPropertyChanged("Units");
                BindingProperty scalingUnit = driftSync.GetProperty("Units", new object[] { });
                // Added under the BindingSyncs lock so the list is not modified while the base
                // class may be iterating it.
                BindingSyncs.Add(new BindingSync(toolUnit, scalingUnit));
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Refreshes the coordinate system (left-handed vs. right-handed) for <see cref="SynchronizerBase.View"/>.
        /// </summary>
        protected virtual void UpdateCoordinateSystem()
        {
            // Set left-hand / right-hand on each Laser3D
            foreach (ILaser3D laser in (IBindingList)View)
            {
                // Every laser in the view gets the same handedness, taken from the tool.
                laser.Model.LeftHanded = ((Tool)Model).CoordinateSystem == CoordinateSystem.LeftHanded;
            }
        }

        /// <summary>
        /// Handles PropertyChanged events coming from <see cref="SynchronizerBase.Model"/>.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="propertyPath">Property path that triggered the event.</param>
        /// <param name="e">Event parameters.</param>
        protected override void Model_PropertyChanged(IBindingSource sender, string propertyPath, EventArgs e)
        {
            // A coordinate system change must be pushed to every laser, because handedness is not
            // carried by a property binding.
            if (propertyPath == "CoordinateSystem")
            {
                UpdateCoordinateSystem();
            }
            // The base handler still runs for every path, including CoordinateSystem.
            base.Model_PropertyChanged(sender, propertyPath, e);
        }

        /// <summary>
        /// Handles ListChanged events coming from <see cref="SynchronizerBase.View"/>.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="propertyPath">Property path that triggered the event.</param>
        /// <param name="e">Event parameters.</param>
        protected override void View_ListChanged(IBindingSource sender, string propertyPath, EventArgs e)
        {
            BindingListChangedEventArgs args = e as BindingListChangedEventArgs;
            // Only an item added to the view list itself (empty path) is a new laser; changes
            // inside a nested property path are passed straight to the base.
            if (args != null && args.ListChangedType == BindingListChangedType.ItemAdded && propertyPath == String.Empty)
            {
                ILaser3D laser = (sender as IBindingList)[args.NewIndex] as ILaser3D;
                // A newly added laser gets the current handedness, since UpdateCoordinateSystem
                // only covered lasers present at that time.
                laser.Model.LeftHanded = ((Tool)Model).CoordinateSystem == CoordinateSystem.LeftHanded;
            }
            base.View_ListChanged(sender, propertyPath, e);
        }

        #endregion
    }
}
