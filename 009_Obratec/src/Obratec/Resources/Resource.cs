using System;
using Obratec.DataBinding;

namespace Obratec.Resources
{
	public interface IResource : IDisposable
	{
		string Name { get; }
		string Host { get; }
		bool AllowSharing { get; }
		IResource ShareResource();
	}

	/// <summary>
	/// Something that a ResourceManager lends out by name. Disposing it ends the lease.
	/// </summary>
	public class Resource : BindingSource, IResource
	{
		private string _name;
		private string _host;

		public Resource(string name, string host)
		{
			_name = name;
			_host = host;
		}

		public string Name
		{
			get { return _name; }
		}

		public string Host
		{
			get { return _host; }
		}

		/// <summary>
		/// Whether a leased resource may be leased again; not by default.
		/// </summary>
		public virtual bool AllowSharing
		{
			get { return false; }
		}

		/// <summary>
		/// Hands the same instance to one more user.
		/// </summary>
		public virtual IResource ShareResource()
		{
			if (!AllowSharing)
				throw new InvalidOperationException(String.Format("Resource {0} can not be shared", _name));
			return this;
		}

		public virtual void Dispose()
		{
			RaiseChangedEvent("Disposed", EventArgs.Empty);
		}
	}

	/// <summary>
	/// What a manager offers: the host, the names it has available and those removed since the
	/// last reading.
	/// </summary>
	[Serializable]
	public class ConfigMessage
	{
		private string _hostURI;
		private string[] _availableNames;
		private string[] _removedNames;

		public ConfigMessage(string hostURI, string[] availableNames, string[] removedNames)
		{
			_hostURI = hostURI;
			_availableNames = availableNames;
			_removedNames = removedNames;
		}

		public string HostURI
		{
			get { return _hostURI; }
		}

		public string[] AvailableNames
		{
			get { return _availableNames; }
		}

		public string[] RemovedNames
		{
			get { return _removedNames; }
		}
	}
}
