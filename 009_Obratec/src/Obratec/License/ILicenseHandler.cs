using System;
using System.Collections;

namespace Obratec.License
{
	/// <summary>
	/// Triggered when number of licenses changed
	/// </summary>
	public delegate void LicensesChangedEventHandler(object sender, EventArgs e);

	/// <summary>
	/// Interface for handling licenses
	/// </summary>
	public interface ILicenseHandler: IDisposable
	{
        /// <summary>
        /// Read only, so callers cannot replace the source address list through this interface.
        /// </summary>
        string[] SourceAddresses
        {
            get;
        }
        
		/// <summary>
		/// Triggered when number of licenses changed.
		/// </summary>
		event LicensesChangedEventHandler Changed;

		/// <summary>
		/// Password for the device (e.g. Hardware key)
		/// </summary>
		string Password{set;}

		/// <summary>
		/// Name of the driver
		/// </summary>
		string Name{get;}
		/// <summary>
		/// Available licenses
		/// </summary>
		ArrayList Available{get; set;}

		/// <summary>
		/// Returns the changes made in the licenses, and clears the list
		/// </summary>
		ArrayList Changes{get;}
	}

	/// <summary>
	/// Defines status of the licenses
	/// </summary>
	public enum LicenseStatus
	{
		/// <summary>
		/// Add licenses
		/// </summary>
		Add=0x0000,

		/// <summary>
		/// Remove licenses
		/// </summary>
		Remove,

		/// <summary>
		/// Licences are still available
		/// </summary>
		Available,

		/// <summary>
		/// Licences have been changed and are not valid any more
		/// </summary>
		Invalid
	}
}
