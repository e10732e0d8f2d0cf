/*
 * Provides the base for synchronizers that link a model binding source to a view binding source.
 * It subscribes to property changes on both sources, and to list changes on whichever side is a
 * binding list. Each event is routed to a virtual handler that derived classes override.
 * BindProperties creates a sync of a chosen type between two named properties and records it in a
 * shared list. Dispose unsubscribes from the events and then disposes and clears every sync in
 * that list.
 */
#region Using directives

using System;
using System.Collections;
using System.Reflection;

using Obratec.DataBinding;
#endregion

namespace Obratec.Presenter.ProjectionController.Synchronizers
{
	public abstract class SynchronizerBase : BindingSource, IDisposable
	{
		/// <summary>
		/// Slots 0 to 3 hold the model property, view property, model list and view list handlers;
		/// a list slot stays null when that side is not a binding list.
		/// </summary>
		private ChangedEventHandler[] _eventHandlerShims;
		private IBindingSource _model;
		private IBindingSource _view;
		private ArrayList _bindingSyncs;

		/// <param name="model">The model</param>
		/// <param name="view">The view</param>
		protected SynchronizerBase(IBindingSource model, IBindingSource view)
		{
			if (model == null)
			{
				throw new ArgumentNullException("model", "Model cannot be null");
			}

			if (view == null)
			{
				throw new ArgumentNullException("view", "View cannot be null");
			}

			_model = model;
			_view = view;
			_bindingSyncs = new ArrayList();

			_eventHandlerShims = new ChangedEventHandler[4];

			_eventHandlerShims[0] = (ChangedEventHandler)ChangedEventHandlerShim.Create(
				new ChangedEventHandler(Model_PropertyChanged));
			_model.PropertyChanged += _eventHandlerShims[0];

			_eventHandlerShims[1] = (ChangedEventHandler)ChangedEventHandlerShim.Create(
				new ChangedEventHandler(View_PropertyChanged));
			_view.PropertyChanged += _eventHandlerShims[1];

			if (model is IBindingList)
			{
				_eventHandlerShims[2] = (ChangedEventHandler)ChangedEventHandlerShim.Create(
					new ChangedEventHandler(Model_ListChanged));
				((IBindingList)_model).ListChanged += _eventHandlerShims[2];
			}

			if (view is IBindingList)
			{
				_eventHandlerShims[3] = (ChangedEventHandler)ChangedEventHandlerShim.Create(
					new ChangedEventHandler(View_ListChanged));
				((IBindingList)_view).ListChanged += _eventHandlerShims[3];
			}
		}

		protected IBindingSource Model
		{
			get { return _model; }
		}

		protected IBindingSource View
		{
			get { return _view; }
		}

		protected IList BindingSyncs
		{
			get { return _bindingSyncs; }
		}

		/// <summary>
		/// Uses the plain BindingSync type.
		/// </summary>
		protected BindingSync BindProperties(
			string modelPropertyName,
			string viewPropertyName,
			SyncDirection direction)
		{
			return BindProperties(modelPropertyName, viewPropertyName, direction, typeof(BindingSync));
		}

		protected BindingSync BindProperties(
			string modelPropertyName, 
			string viewPropertyName, 
			SyncDirection direction,
			Type syncType)
		{
			lock (BindingSyncs.SyncRoot)
			{
				BindingProperty modelProperty = Model.GetProperty(modelPropertyName);
				BindingProperty viewProperty = View.GetProperty(viewPropertyName);

				// Change notification is registered on whichever side a direction flag marks as a
				// source.
				if ((direction & SyncDirection.ModelToView) == SyncDirection.ModelToView)
				{
					modelProperty.Events.AddPropertyChanged(modelPropertyName);
				}

				if ((direction & SyncDirection.ViewToModel) == SyncDirection.ViewToModel)
				{
					viewProperty.Events.AddPropertyChanged(viewPropertyName);
				}

				object[] args;

				// The sync constructor receives the source property first, so only ViewToModel
				// passes the view property first; all other directions pass the model property
				// first.
				if (direction == SyncDirection.ViewToModel)
				{
					args = new object[] {viewProperty, modelProperty};
				}
				else
				{
					args = new object[] {modelProperty, viewProperty};
				}

				// The constructor is chosen by the runtime types of both properties; a sync type
				// without a matching two-argument constructor raises a NullReferenceException.
				ConstructorInfo syncConstructor = syncType.GetConstructor(Type.GetTypeArray(args));

				if (syncConstructor == null)
				{
					string message = string.Format("Constructor for {0} not found", syncType.Name);
					throw new NullReferenceException(message);
				}

				BindingSync bindingSync = syncConstructor.Invoke(args) as BindingSync;

				BindingSyncs.Add(bindingSync);

				return bindingSync;
			}
		}

		protected virtual void Model_PropertyChanged(IBindingSource sender, string propertyPath, EventArgs e) { }

		protected virtual void View_PropertyChanged(IBindingSource sender, string propertyPath, EventArgs e) { }

		protected virtual void Model_ListChanged(IBindingSource sender, string propertyPath, EventArgs e) { }

		protected virtual void View_ListChanged(IBindingSource sender, string propertyPath, EventArgs e) { }

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// When called from the finalizer, disposing is false and nothing is released.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposing)
			{
				return;
			}

			// The stored handlers are the same instances that were subscribed, which is what lets
			// the unsubscription succeed.
			_model.PropertyChanged -= _eventHandlerShims[0];
			_view.PropertyChanged -= _eventHandlerShims[1];

			if (_model is IBindingList)
			{
				((IBindingList)_model).ListChanged -= _eventHandlerShims[2];
			}

			if (_view is IBindingList)
			{
				((IBindingList)_view).ListChanged -= _eventHandlerShims[3];
			}

			lock(BindingSyncs.SyncRoot)
			{
				// Disposes every sync still in the list, including those that derived classes
				// added directly.
				foreach(IDisposable bindingSync in BindingSyncs)
				{
					bindingSync.Dispose();
				}

				BindingSyncs.Clear();
			}
		}

		~SynchronizerBase()
		{
			// The finalizer leaves the subscriptions and syncs alone, since those objects
			// may already have been finalized.
			Dispose(false);
		}

		#endregion
	}
}
