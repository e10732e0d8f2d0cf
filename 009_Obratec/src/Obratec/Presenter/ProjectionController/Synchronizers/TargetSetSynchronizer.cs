/*
 * Keeps a tool perspective's model target set and a laser's view target set in step, with one
 * LaserTargetSynchronizer per connected target pair held in _targetSyncs. The constructor adds to
 * the view set each supplied laser target whose type passes the TargetTypes filter, sets
 * parallel-projector locators from the model's location options, and hooks the drift event when
 * the view set is a DriftTargetSet. Model list events add, remove or rebuild pairs. A view Reset
 * copies location, image, state and position error back into the model. Lengths coming from the
 * view are in feet and are converted to each target's own units before they reach the model.
 */
#define TRACE
using System;
using System.Collections;
using System.Collections.Generic;

using Obratec.Application;
using Obratec.Application.LaserEdge.ToolPerspective;
using Obratec.Application.LaserEdge;
using Obratec.Presenter.ProjectionController.Synchronizers;

using Obratec.Coordinates;
using Obratec.CoreLaser.Lasers;
using Obratec.CoreLaser.Targets;
using Obratec.CoreLaser.Targets.ParallelProjectorLocators;
using Obratec.DataBinding;
using Obratec.Resources;
using Obratec.Logging;

using LaserTargetSet = Obratec.Application.LaserEdge.ToolPerspective.LaserTargetSet;

namespace Obratec.Presenter.ProjectionController.Synchronizers
{
	public class TargetSetSynchronizer : SynchronizerBase
	{
		/// <summary>
		/// Holds one IDisposable LaserTargetSynchronizer per connected target. ClearTargetSet
		/// disposes every entry before emptying the list.
		/// </summary>
		private System.Collections.ArrayList _targetSyncs;
		/// <summary>
		/// Acts as a filter: a target is connected only if its type flags include all of these
		/// bits.
		/// </summary>
		private TargetTypes _targetTypes;
		private ILaser2D _viewLaser;
		private DriftedEventHandler _targetDriftedBridge;
		private IDisplayList2D _displayList;
		/// <summary>
		/// Laser targets created by the caller. ConnectTargets builds the view set from these, not
		/// from the model set.
		/// </summary>
		private ILaserTarget[] _clTargets;
		private System.EventHandler _locatingEventShim;
        private LaserTargetSet _modelTargets;
        /// <summary>
        /// True while the constructor builds the set. During that time View_ListChanged ignores any
        /// view list events raised by the building, so they are not written back into the model.
        /// </summary>
        private bool disableViewChange;
        #region Construction/Destruction
        public TargetSetSynchronizer(LaserTargetSet modelTargets, ILaserTarget[] clTargets, CoreLaser.Targets.LaserTargetSet viewTargets, TargetTypes targetTypes, ILaser2D viewLaser) :
			base(modelTargets,	viewTargets)
		{
            disableViewChange = true;
			_targetTypes = targetTypes;
			_viewLaser = viewLaser;
			_clTargets = clTargets;
			_modelTargets = modelTargets;
			// This display list is shared by the pairs made in ConnectTarget. It is used by
			// BeginUpdate and EndUpdate and is disposed in Dispose.
			_displayList = _viewLaser.GetDisplayList();
			_locatingEventShim = EventHandlerShim.Create(new System.EventHandler(this.ModelTarget_Locating));
			
			_targetSyncs = new System.Collections.ArrayList();

			BuildTargetSet();

			// Only a DriftTargetSet raises TargetDrifted. For any other view set no handler is
			// attached, and Dispose has nothing to unhook.
			DriftTargetSet driftSet = viewTargets as DriftTargetSet;
			if(driftSet != null)
			{
				_targetDriftedBridge = Obratec.CoreLaser.Targets.DriftedEventHandlerShim.Create(new DriftedEventHandler( this.ViewLaserTargetSet_TargetDrifted));
                driftSet.TargetDrifted += _targetDriftedBridge;
			}
            disableViewChange = false;
		}
		#endregion

		#region Target Set Properties		
	
		public LaserTargetSet ModelLaserTargetSet
		{
			get
			{
				return Model as LaserTargetSet;
			}
		}
		public Obratec.CoreLaser.Targets.LaserTargetSet ViewLaserTargetSet
		{
			get
			{
				return View as Obratec.CoreLaser.Targets.LaserTargetSet;
			}
		}
		public TargetTypes TargetTypes
		{
			get
			{
				return _targetTypes;
			}
			set
			{
				// Changing the filter tears down every pair and rebuilds them under the new value.
				// Assigning the current value does nothing.
				if (_targetTypes != value)
				{
					_targetTypes = value ;
					ClearTargetSet();
					BuildTargetSet();
				}
			}
		}
		
		#endregion

        protected System.Collections.IList TargetSyncs
        {
            get
            {
                return _targetSyncs;
            }
        }

		#region Build/Clear Target Set
		protected virtual void BuildTargetSet()
		{
			try
			{
				ConnectTargets(ModelLaserTargetSet);
			}
			catch(Exception ex)
			{
				// If connecting fails partway, the pairs made so far are cleared before the
				// exception is passed on, so the view set is not left half built.
				ClearTargetSet();
				throw ex ;
			}
		}
		protected virtual void ClearTargetSet()
		{
			// The view set is emptied before the synchronizers are disposed. The model set itself
			// is not touched.
			ViewLaserTargetSet.Clear();
			foreach(IDisposable sync in _targetSyncs)
			{
				sync.Dispose();
			}
			_targetSyncs.Clear();
		}
		#endregion

		#region Target Events
		/// <summary>
		/// Handles a model target's Locating event. It matches the sender by ToolTarget.UniqueID in
		/// the model set, finds the view target with the same name and exactly the current
		/// TargetTypes value, and calls Locate on it. On a TargetLocationException the view
		/// target's state is copied to the sender before the exception is rethrown, so the model
		/// shows the failed state. Senders that are not a LaserTarget, or that have no match, are
		/// ignored.
		/// </summary>
		private void ModelTarget_Locating(object sender, System.EventArgs e)
		{
			LaserTarget talTarg = sender as LaserTarget;
			if (talTarg != null)
			{
                string guiTargetID = ((LaserTarget)sender).ToolTarget.UniqueID;
                Obratec.CoreLaser.Targets.ILaserTarget viewTarg = null;
                LaserTarget targetToMoveTo = null;
                foreach (LaserTarget modelTarg in _modelTargets)
                {
                    if (modelTarg.ToolTarget.UniqueID == guiTargetID)
                    {
                        targetToMoveTo = modelTarg;
                        break;
                    }
                }
				if (targetToMoveTo != null)
				{
                    viewTarg = GetViewTarget(targetToMoveTo, this.TargetTypes);
					if (viewTarg != null)
					{
						try
						{
							viewTarg.Locate();
						}
						catch (TargetLocationException)
						{
							talTarg.State = viewTarg.State;
							throw;
						} 
					}
				}
			}
		}
		#endregion
		#region Connect/Disconnect
		/// <summary>
		/// Searches the view set in order for the first target whose type equals type and whose
		/// name equals the model target's ToolTarget.Name (case-sensitive), or returns null. On
		/// each miss result is reset to null, so a failed search never returns the last target
		/// checked. Example: with view targets A of type X and B of type Y, looking up a model
		/// target named B with type X returns null.
		/// </summary>
		private Obratec.CoreLaser.Targets.ILaserTarget GetViewTarget(LaserTarget modelTarget, Obratec.CoreLaser.Targets.TargetTypes type)
		{
			Obratec.CoreLaser.Targets.ILaserTarget result = null;
			
			string targetName = modelTarget.ToolTarget.Name;
			bool found = false ;
			for(int targetIndex = 0; (found != true) && (targetIndex < ViewLaserTargetSet.Count) ; ++targetIndex)
			{
				result = ViewLaserTargetSet[targetIndex] ;
				if(result.TargetType == type && string.Compare(result.Name, targetName) == 0)
				{
					found = true;
				}
				else
				{
					result = null ;
				}
			}
			return result;
		}
		/// <summary>
		/// Finds the model target whose ToolTarget.Name equals the view target's name, or returns
		/// null. Unlike GetViewTarget, this search does not check the type.
		/// </summary>
		private LaserTarget GetModelTarget( Obratec.CoreLaser.Targets.ILaserTarget lasTarg)
		{
			LaserTarget result = null;
			
			bool found = false;
			for(int targetIndex = 0; (found != true) && (targetIndex < _modelTargets.Count); ++targetIndex)
			{
				result = _modelTargets[targetIndex]; 
				if(string.Compare(lasTarg.Name, result.ToolTarget.Name) == 0)
				{
					found = true;
				}
				else
				{
					result = null;
				}
			}
			return result;
		}
		/// <summary>
		/// Connects one newly added model target: a view target is created from a Target wrapping
		/// its ToolTarget and paired with a new synchronizer that shares _displayList.
		/// </summary>
		protected virtual void ConnectTarget(LaserTarget target)
		{
			// The target must carry every bit of the filter. For example, with a filter of A|B, a
			// target flagged only A gives A & (A|B) = A, which is not A|B, so the target is
			// skipped.
			if((target.TargetTypes & TargetTypes) == TargetTypes)
			{

				Target workTarget;
				Obratec.CoreLaser.Targets.ILaserTarget viewTarget;

				// Adding to the pair list and to the view set happens under the same lock that
				// DisconnectTarget and GetDeletedModelTarget take.
				lock(TargetSyncs.SyncRoot)
				{
					// Adds the target to the laser's target set
					workTarget = new Target(target.ToolTarget);
					viewTarget = _viewLaser.CreateLaserTarget( workTarget.ToolTarget);
					_targetSyncs.Add(new LaserTargetSynchronizer(target, viewTarget, _displayList));
					ViewLaserTargetSet.Add(viewTarget);
				}
			}
		}
		/// <summary>
		/// Builds pairs from _clTargets rather than from the model set. Each view target's model
		/// partner is looked up by name in targetSet.
		/// </summary>
		protected virtual void ConnectTargets(LaserTargetSet targetSet)
		{

			IDisplayList2D targetSetDisplayList = _viewLaser.GetDisplayList();
			
			foreach (ILaserTarget laserTarget in _clTargets)
			{
				if((laserTarget.TargetType & TargetTypes) == TargetTypes)
				{
					// Build Targets from Target Set
					ViewLaserTargetSet.Add(laserTarget);
					LaserTarget modelTarget = targetSet[laserTarget.Name];
                    ParallelProjectorTarget ppTarget = laserTarget as ParallelProjectorTarget;
                    // A parallel-projector target takes its locator settings from its model
                    // target's location options. Search size and projecting distance are converted
                    // from the target's units to feet.
                    if (ppTarget != null)
                    {
                        TargetLocator locator = ppTarget.Locator;
                        locator.Scan.FineScanBracketSize = modelTarget.LocationOptions.FineScanBracketSize;
                        locator.Search.SlowScan = modelTarget.LocationOptions.FineSearch;
                        locator.Scan.GridSize = modelTarget.LocationOptions.ScanGridSize;
                        UnitConverter convert = new UnitConverter(modelTarget.ToolTarget.Units);
                        locator.Search.SearchSize = convert.ToFeet(modelTarget.LocationOptions.SearchSize);
                        locator.Search.ProjectingDistance = convert.ToFeet(modelTarget.LocationOptions.Distance);
                        ppTarget.Locator = locator;
                    }
            
					_targetSyncs.Add( new LaserTargetSynchronizer(modelTarget, laserTarget, targetSetDisplayList));
				}
			}
		}

		/// <summary>
		/// Removes the target's synchronizer and its laser target; null is ignored.
		/// </summary>
		protected virtual void DisconnectTarget(LaserTarget target)
		{
			lock(TargetSyncs.SyncRoot)
			{
				// The loop breaks right after removing from the list it is enumerating, because
				// moving an ArrayList enumerator on after the list has changed throws.
				foreach(LaserTargetSynchronizer sync in TargetSyncs)
				{
					if(sync.ModelLaserTarget == target)
					{
						TargetSyncs.Remove(sync);
						ViewLaserTargetSet.Remove(sync.ViewLaserTarget);
						sync.Dispose();
						break;
					}
				}
			}
		}

		/// <summary>
		/// ItemDeleted supplies no object, so the deleted target is taken to be the first paired
		/// model target that is no longer in the model set. Returns null when every pair is still
		/// present.
		/// </summary>
		protected LaserTarget GetDeletedModelTarget()
		{
			LaserTarget result;
			lock(TargetSyncs.SyncRoot)
			{
				foreach(LaserTargetSynchronizer sync in TargetSyncs)
				{
					// check if target is in set
					if(this.ModelLaserTargetSet.Contains(sync.ModelLaserTarget) == false)
					{
						result = sync.ModelLaserTarget ;
						return result ;
					}
				}
			}
			return null;
		}
		#endregion
		#region Event Handling
		/// <summary>
		/// ItemAdded connects the item at NewIndex. ItemDeleted disconnects whichever pair lost its
		/// model target. Reset rebuilds all pairs. The base handler runs after the switch for every
		/// change type.
		/// </summary>
		protected override void Model_ListChanged(Obratec.DataBinding.IBindingSource sender, string propertyPath, EventArgs e)
		{
			BindingListChangedEventArgs listEvents = e as BindingListChangedEventArgs;

			if(listEvents != null)
			{
				switch(listEvents.ListChangedType)
				{
					case Obratec.DataBinding.BindingListChangedType.ItemAdded:
						ConnectTarget(this.ModelLaserTargetSet[listEvents.NewIndex]);
						break;
					case Obratec.DataBinding.BindingListChangedType.ItemDeleted:
						DisconnectTarget(GetDeletedModelTarget());
						break;
					case Obratec.DataBinding.BindingListChangedType.Reset:
						ClearTargetSet();
						BuildTargetSet();
						break;
				}
			}
			base.Model_ListChanged (sender, propertyPath, e);
		}
		/// <summary>
		/// On a view Reset, copies laser results back into the model, then calls base for any
		/// change type. Nothing happens, base included, while the constructor is running or when
		/// the filter is GADGETS.
		/// </summary>
		protected override void View_ListChanged(Obratec.DataBinding.IBindingSource sender, string propertyPath, System.EventArgs e)
		{
            if (disableViewChange == false)
            {
                // we ignore calibration target sets
                if (this.TargetTypes != TargetTypes.GADGETS)
                {
                    BindingListChangedEventArgs listChangedArgs = e as BindingListChangedEventArgs;
                    if (listChangedArgs != null)
                    {
                        switch (listChangedArgs.ListChangedType)
                        {
                            case BindingListChangedType.Reset:
                                foreach (Obratec.CoreLaser.Targets.ILaserTarget viewTarg in this.ViewLaserTargetSet)
                                {
                                    // View targets with no model target of the same name are
                                    // skipped.
                                    LaserTarget modelTarget = GetModelTarget(viewTarg);
                                    if (modelTarget != null)
                                    {
                                        Coord2D galvoLocation = (Coord2D)viewTarg.GalvoLocation;
                                        if (modelTarget.GalvoLocation != galvoLocation)
                                        {
                                            // This set can cause a helluva spurious event issue if not checked.  
                                            modelTarget.GalvoLocation = galvoLocation;
                                        }
                                        modelTarget.ImageData = viewTarg.Image;
                                        Obratec.CoreLaser.Targets.TargetState state = viewTarg.State;
                                        if (modelTarget.State != state)
                                        {
                                            // This set can cause a helluva spurious event issue if not checked.  
                                            modelTarget.State = viewTarg.State;
                                        }

                                        // Convert error to user units
                                        TargetPositionError error = viewTarg.Error;
                                        Coord3D laserError = new Coord3D(error.LaserError);
                                        Coord2D galvoError = new Coord2D(error.GalvoError);
                                        UnitConverter convert = new UnitConverter(modelTarget.ToolTarget.Units);
                                        // Only the laser error is converted from feet; the galvo
                                        // error is copied as it is.
                                        laserError.X = convert.FromFeet(laserError.X);
                                        laserError.Y = convert.FromFeet(laserError.Y);
                                        laserError.Z = convert.FromFeet(laserError.Z);
                                        // A new PositionError is assigned only when either part
                                        // differs, matching the checked sets of location and state
                                        // above.
                                        if (modelTarget.PositionError.GalvoError != galvoError || modelTarget.PositionError.LaserError != laserError)
                                        {
                                            modelTarget.PositionError = new TargetPositionError(galvoError, laserError);
                                        }
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    base.View_ListChanged(sender, propertyPath, e);
                }
            }
		}
		/// <summary>
		/// Re-raises a drift from the view set on the model set. The shift is converted from feet
		/// to the named target's units, wrapped together with the view target of that name, and
		/// handed to the model set's RaiseDriftedEvent through the binding-method lookup. The
		/// event's target name is used to index both sets.
		/// </summary>
		protected virtual void ViewLaserTargetSet_TargetDrifted(object sender, DriftedEventArgs e)
		{
			Coord3D workCoord = new Coord3D(e.PositionShift);
			string targetName = e.TargetName;
			Units targetUnits = this.ModelLaserTargetSet[targetName].ToolTarget.Units;
			UnitConverter converter = new UnitConverter(targetUnits);
			
			// Convert to display units
			workCoord.X = converter.FromFeet(workCoord.X);
			workCoord.Y = converter.FromFeet(workCoord.Y);
			workCoord.Z = converter.FromFeet(workCoord.Z);

			DriftedEventArgs modifiedArgs = new DriftedEventArgs(this.ViewLaserTargetSet[targetName], workCoord);

			BindingMethod method = this.ModelLaserTargetSet.GetMethod("RaiseDriftedEvent", modifiedArgs.GetType());
			method.Invoke(modifiedArgs);
		}
		#endregion

		/// <summary>
		/// BeginUpdate and EndUpdate bracket a batch of changes on the shared display list, so
		/// calls should come in Begin-then-End pairs.
		/// </summary>
		public void BeginUpdate()
		{
			_displayList.BeginUpdate();
		}

		public void EndUpdate()
		{
			_displayList.EndUpdate();
		}

		/// <summary>
		/// The drift handler is unhooked first. Then every pair is cleared and disposed, then the
		/// display list, and finally the base disposal runs.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if(ViewLaserTargetSet is Obratec.CoreLaser.Targets.DriftTargetSet)
			{

                ((Obratec.CoreLaser.Targets.DriftTargetSet)ViewLaserTargetSet).TargetDrifted -= _targetDriftedBridge;
			}

			ClearTargetSet();

			_displayList.Dispose();

			base.Dispose (disposing);
		}
	}
}
