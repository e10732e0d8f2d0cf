/*
 * Mirrors a tool station into a display context. It keeps one ToolPerspectiveSynchronizer per
 * perspective in _toolPerspectiveSyncs, plus a ToolSynchronizer for the station's tool. Building
 * the context connects each perspective on its own thread and waits for all of them. Clearing
 * disconnects each perspective, disposes any leftover synchronizers and empties the display
 * context. Station list and property events add, remove, reconnect or rebuild perspectives, and a
 * Tool change replaces the tool synchronizer. Display updates are nested, with the context's batch
 * enclosing every perspective's batch.
 */
#define TRACE

using System;
using System.Diagnostics;
using System.Collections;
using System.Threading;

using Obratec.Application;
using Obratec.Application.LaserEdge;
using Obratec.Application.LaserEdge.ToolStation;
using Obratec.Application.LaserEdge.ToolPerspective;
using Obratec.Resources;

using Obratec.Coordinates;
using Obratec.Collections;
using Obratec.CoreLaser.Configuration;
using Obratec.CoreLaser.Lasers;
using Obratec.CoreLaser.Calibration;
using Obratec.CoreLaser.Controls;
using Obratec.CoreLaser.Calibration.Calculations;
using Obratec.CoreLaser.Calibration.Calculations.MultiCamera;
using Obratec.CoreLaser.Exceptions;
using Obratec.CoreLaser.Projection;
using Obratec.CoreLaser.Projection.Projection3D;
using Obratec.CoreLaser.Projection.Clipping;
using Obratec.DataBinding;
using Obratec.Logging;
using Obratec.Coordinates.Matrix;

namespace Obratec.Presenter.ProjectionController.Synchronizers
{
	public partial class ToolStationSynchronizer : SynchronizerBase
	{
		[NonSerializedAttribute]
		private Log vtkLog;

		public static event LoadedHandler EventLoaded;

		/// <summary>
		/// Used by the connect threads and by the event handlers. DisconnectPerspective,
		/// ClearContext and GetDeletedPerspective lock its SyncRoot.
		/// </summary>
		private System.Collections.ArrayList _toolPerspectiveSyncs;

		private Obratec.Resources.ResourceManager _laserManager;
		private ToolSynchronizer _toolSync;
		public ToolStation ToolStation
		{
			get
			{
				return Model as ToolStation;
			}
		}

		public DisplayContext DisplayContext
		{
			get
			{
				return View as DisplayContext;
			}
		}


		/// <summary>
		/// The context batch opens before the perspectives' batches, and EndDisplayUpdate closes it
		/// after them, so the perspective updates nest inside it.
		/// </summary>
		public void BeginDisplayUpdate()
		{
			DisplayContext.BeginUpdate();
			foreach (ToolPerspectiveSynchronizer tps in this.ToolPerspectiveSynchronizers)
			{
				tps.BeginDisplayUpdate();
			}
		}

		public void EndDisplayUpdate()
		{
			foreach (ToolPerspectiveSynchronizer tps in this.ToolPerspectiveSynchronizers)
			{
				tps.EndDisplayUpdate();
			}
			DisplayContext.EndUpdate();
		}
		/// <summary>
		/// Returns a new typed array, so callers iterate a snapshot rather than the live list.
		/// </summary>
		public ToolPerspectiveSynchronizer[] ToolPerspectiveSynchronizers
		{
			get
			{
				return this._toolPerspectiveSyncs.ToArray(typeof(ToolPerspectiveSynchronizer)) as ToolPerspectiveSynchronizer[]; 	 
			}
		}
		protected System.Collections.IList ToolPerspectiveSyncs
		{
			get
			{
				return this._toolPerspectiveSyncs;
			}
		}
		protected ToolSynchronizer ToolSynchronizer
		{
			get
			{
				return _toolSync;
			}
		}
		#region Build/Clear DisplayContext
		/// <summary>
		/// Connects every perspective in parallel, one named thread each, and joins all the threads
		/// before checking for errors. A thread's failure is stored in connectError; if several
		/// threads fail, only the exception written last is kept and rethrown. On any failure the
		/// error is logged, whatever was connected is cleared, and the exception is rethrown.
		/// </summary>
		protected virtual void BuildContext()
		{
			vtkLog.Info("Build Display Context Started ");
			try
			{
				ArrayList threads = new ArrayList();
				Exception connectError = null;
				foreach (ToolPerspective toolPerspective in this.ToolStation)
				{
					Thread thread = new Thread(new ParameterizedThreadStart(delegate(object o)
					{
						try
						{
							this.DoConnectPerspective(o);
						}
						catch (Exception connectEx)
						{
							connectError = connectEx;
						}
					}));
					// The thread name carries the perspective's ToString text, which shows up in
					// logs and the debugger.
					thread.Name = "ConnectPerspective:" + toolPerspective.ToString();
					threads.Add(thread);
					thread.Start(toolPerspective);
				}
				foreach (Thread thread in threads)
				{
					if (thread != null)
					{
						thread.Join();
					}
				}
				if (connectError != null)
				{
					throw connectError;
				}

				vtkLog.Info("Build Display Context Complete ");
			}
			catch (Exception ex)
			{
				vtkLog.Error("Failed to BuildContext - ", ex);
				ClearContext();
				throw ex;
			}
		}

		/// <summary>
		/// Entry point for ParameterizedThreadStart, which passes an object. Anything other than a
		/// ToolPerspective is ignored.
		/// </summary>
		public void DoConnectPerspective(object o)
		{
			ToolPerspective tp = o as ToolPerspective;
			if (tp != null)
			{
				ConnectPerspective(tp);
			}
		}

		/// <summary>
		/// Disconnects by station membership first. Synchronizers whose perspectives are no longer
		/// in the station are left behind, so the sweep below disposes them before the display
		/// context is cleared.
		/// </summary>
		protected virtual void ClearContext()
		{
			DebugWriteLine("Clear Display Context Started");

			foreach (ToolPerspective toolPerspective in this.ToolStation) 
			{
				DisconnectPerspective(toolPerspective);
			}
			if(this.ToolPerspectiveSyncs.Count > 0)
			{
				DebugWriteLine("Error: there are still {0} tool perspective syncs - removing." ,
					this.ToolPerspectiveSyncs.Count);
				lock(this.ToolPerspectiveSyncs.SyncRoot)
				{
					foreach(System.IDisposable sync in this.ToolPerspectiveSyncs)
					{
						sync.Dispose();
					}
					this.ToolPerspectiveSyncs.Clear();
				}
			}
			this.DisplayContext.Clear();

			DebugWriteLine("Clear Display Context Complete");
		}
		/// <summary>
		/// Removes the first synchronizer whose perspective is the given one, takes its laser out
		/// of the display context, and disposes it. The finally makes disposal happen even if
		/// reading the serial number for the log throws. The loop breaks at once because the list
		/// being enumerated has changed. A perspective with no synchronizer matches nothing.
		/// </summary>
		protected virtual void DisconnectPerspective(ToolPerspective toolPerspective)
		{
			lock(this.ToolPerspectiveSyncs.SyncRoot)
			{
				foreach(ToolPerspectiveSynchronizer tps in this.ToolPerspectiveSyncs)
				{
					if(tps.ToolPerspective == toolPerspective)
					{
						this.ToolPerspectiveSyncs.Remove(tps);
						this.DisplayContext.Remove(tps.Laser3D);
						try
						{
							string laserSN = tps.ToolPerspective.LaserMount.ActiveLaser.SerialNumber;
							DebugWriteLine("Tool perspective for laser {0} removed.", laserSN);
						}
						finally
						{
							tps.Dispose();
						}
						break;
					}
				}
			}
		}
		#endregion
		#region Event Handling
		/// <summary>
		/// ItemAdded connects the perspective at NewIndex. ItemDeleted disconnects the one whose
		/// synchronizer lost its perspective. Reset rebuilds the whole context. The base handler is
		/// not called.
		/// </summary>
		protected override void Model_ListChanged(Obratec.DataBinding.IBindingSource sender, string propertyPath, EventArgs e)
		{
			BindingListChangedEventArgs listEvents = e as BindingListChangedEventArgs;
			
			if(listEvents != null)
			{
				switch(listEvents.ListChangedType)
				{
					case Obratec.DataBinding.BindingListChangedType.ItemAdded:
						ConnectPerspective(this.ToolStation[listEvents.NewIndex]);
						break;
					case Obratec.DataBinding.BindingListChangedType.ItemDeleted:
						DisconnectPerspective(this.GetDeletedPerspective());
						break;
					case Obratec.DataBinding.BindingListChangedType.Reset:
						ClearContext();
						BuildContext();
						break;
				}
			}
		}

		/// <summary>
		/// The old synchronizer is removed and disposed before ConnectPerspective runs for the same
		/// perspective.
		/// </summary>
		public void ReconnectPerspective(ToolPerspective perspective)
		{
			DisconnectPerspective(perspective);
			ConnectPerspective(perspective);
		}
		
		/// <summary>
		/// A path ending in LaserMount or ActiveLaser is read as starting with the key of the
		/// changed perspective. The text before the first dot indexes sender, and that perspective
		/// is reconnected; for p.LaserMount the key is p. A path with no dot gives -1 and one
		/// starting with a dot gives 0, and both are skipped. A Tool change disposes and replaces
		/// the tool synchronizer. Neither case calls the base handler.
		/// </summary>
		protected override void Model_PropertyChanged(Obratec.DataBinding.IBindingSource sender, string propertyPath, System.EventArgs e)
		{
			if(propertyPath.EndsWith("LaserMount") || propertyPath.EndsWith("ActiveLaser"))
			{
				int indexStart = propertyPath.IndexOf(".");
				if(indexStart > 0)
				{
					string lastPart = propertyPath.Substring(0, indexStart) ;
					DisconnectPerspective(sender[lastPart] as ToolPerspective);
					ConnectPerspective(sender[lastPart] as ToolPerspective);
				}
			}
			if(propertyPath == "Tool")
			{
				_toolSync.Dispose();
				_toolSync = new ToolSynchronizer(this.ToolStation.Tool, this.DisplayContext);
			}
		}
		#endregion
		#region Debug Support
		/// <summary>
		/// Appends the station name, or (No Name) when the name is empty, directly after the
		/// formatted message.
		/// </summary>
		protected virtual void DebugWriteLine(string message, params object[] args)
		{
			vtkLog.Info(string.Format(message, args) + string.Format("ToolStation {0}", this.ToolStation.Name.Length > 0 ? this.ToolStation.Name : "(No Name)"));
		}
		#endregion

		/// <summary>
		/// The deleted perspective is taken to be the first one that still has a synchronizer but
		/// is no longer in the station. Returns null when there is none.
		/// </summary>
		protected ToolPerspective GetDeletedPerspective()
		{
			ToolPerspective result;
			lock(this.ToolPerspectiveSyncs.SyncRoot)
			{
				foreach(ToolPerspectiveSynchronizer sync in this.ToolPerspectiveSyncs)
				{
					if(this.ToolStation.Contains(sync.ToolPerspective) == false)
					{
						result = sync.ToolPerspective;
						return result;
					}
				}
			}
			return null;
		}

		#region Disposal
		/// <summary>
		/// Clears the context first so every perspective synchronizer is disposed, then disposes
		/// the tool synchronizer and the display context before the base disposal.
		/// </summary>
		protected override void Dispose(bool disposing)
		{

			this.ClearContext();
			ToolSynchronizer.Dispose();
			this.DisplayContext.Dispose();

			base.Dispose (disposing);
		}
		#endregion
	}
}
