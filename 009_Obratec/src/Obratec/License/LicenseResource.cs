/*
 * Models one license unit as a resource that cannot be shared and allows one user; LicenseManager
 * sets Expired when the license disappears while the resource is leased.
 */
using Obratec.Resources;

namespace Obratec.License
{
	/// <summary>
	/// Summary description for LicenseResource.
	/// </summary>
	public class LicenseResource : Obratec.Resources.Resource
	{
		private int users;
		private int maxusers;

		private bool expired;

		public LicenseResource(string name, string host) : base(name, host)
		{
			maxusers = 1;
		}

		public override bool AllowSharing 
		{ 
			get { return false; }
		}
		public int UserCount
		{
			get{ return users; }
		}
		public int MaxUsers
		{
			get{ return maxusers; }
		}

		public bool Expired
		{
			get{ return expired; }
			set
			{
				expired = value;
			}
		}

		public void Dispose()
		{
			base.Dispose();
			// Raising LicenseDisposedEventArgs after disposal is how LicenseManager learns the
			// lease ended and may delete an expired resource.
			RaiseChangedEvent("", new LicenseDisposedEventArgs());
		}
	}
}
