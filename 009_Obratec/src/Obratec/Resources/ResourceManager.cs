using System;
using System.Collections;
using System.Net;
using Obratec.DataBinding;

namespace Obratec.Resources
{
	/// <summary>
	/// Lends out resources by name. The names this host offers are its local resources; a name is
	/// available while it is not leased, or while its leased resource allows sharing. Each manager
	/// registers for the type of resource it creates (GetManager).
	/// </summary>
	public abstract class ResourceManager
	{
		private static Hashtable _managers = Hashtable.Synchronized(new Hashtable());

		private ArrayList _local = new ArrayList();
		private ArrayList _removed = new ArrayList();
		private Hashtable _leased = new Hashtable();
		private ResourceNames _resources;
		private BindingList _multicastConnections = new BindingList();
		private ChangedEventHandler _resourceHandler;

		protected ResourceManager(Type resourceType)
		{
			_resources = new ResourceNames(this);
			_resourceHandler = new ChangedEventHandler(Resource_PropertyChanged);
			_managers[resourceType] = this;
		}

		/// <summary>
		/// The manager that creates resources of <paramref name="resourceType"/>, or null.
		/// </summary>
		public static ResourceManager GetManager(Type resourceType)
		{
			return _managers[resourceType] as ResourceManager;
		}

		public string HostAddress
		{
			get { return Dns.GetHostName(); }
		}

		public ResourceNames Resources
		{
			get { return _resources; }
		}

		public IList MulticastConnections
		{
			get { return _multicastConnections; }
		}

		protected abstract IResource CreateResource(string name);

		protected void AddLocalResource(string name)
		{
			lock (_local)
			{
				if (!_local.Contains(name))
					_local.Add(name);
				_removed.Remove(name);
			}
		}

		protected void RemoveLocalResource(string name)
		{
			lock (_local)
			{
				_local.Remove(name);
				_leased.Remove(name);
				if (!_removed.Contains(name))
					_removed.Add(name);
			}
		}

		/// <summary>
		/// Creates the named resource on its first lease and shares it on later ones; null when
		/// the name is unknown or the resource is leased and not shared.
		/// </summary>
		public IResource Lease(string name)
		{
			IResource resource;
			lock (_local)
			{
				if (!_local.Contains(name))
					return null;
				resource = _leased[name] as IResource;
				if (resource != null)
					return resource.AllowSharing ? resource.ShareResource() : null;
				resource = CreateResource(name);
				_leased[name] = resource;
			}
			IBindingSource source = resource as IBindingSource;
			if (source != null)
				source.PropertyChanged += _resourceHandler;
			return resource;
		}

		private void Resource_PropertyChanged(IBindingSource sender, string path, EventArgs args)
		{
			if (path != "Disposed")
				return;
			sender.PropertyChanged -= _resourceHandler;
			lock (_local)
			{
				IResource resource = (IResource)sender;
				if (_leased[resource.Name] == resource)
					_leased.Remove(resource.Name);
			}
		}

		/// <summary>
		/// The available names and those removed since the last reading.
		/// </summary>
		protected virtual ConfigMessage ReadConfig()
		{
			lock (_local)
			{
				ConfigMessage message = new ConfigMessage(HostAddress, Resources.Available, (string[])_removed.ToArray(typeof(string)));
				_removed.Clear();
				return message;
			}
		}

		/// <summary>
		/// The names a manager holds: Local (all offered here) and Available (free to lease).
		/// </summary>
		public class ResourceNames
		{
			private ResourceManager _manager;

			internal ResourceNames(ResourceManager manager)
			{
				_manager = manager;
			}

			public string[] Local
			{
				get
				{
					lock (_manager._local)
						return (string[])_manager._local.ToArray(typeof(string));
				}
			}

			public string[] Available
			{
				get
				{
					ArrayList names = new ArrayList();
					lock (_manager._local)
					{
						foreach (string name in _manager._local)
						{
							IResource leased = _manager._leased[name] as IResource;
							if (leased == null || leased.AllowSharing)
								names.Add(name);
						}
					}
					return (string[])names.ToArray(typeof(string));
				}
			}
		}
	}
}
