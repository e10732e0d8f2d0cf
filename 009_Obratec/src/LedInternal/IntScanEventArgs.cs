using System;

namespace LedInternal
{
	/// <summary>
	/// Base EventArgs object for events causing scanning.
	/// </summary>
	public class IntScanEventArgs : EventArgs
	{
		/// <summary>
		/// Result of a scan, exposed through Found.
		/// </summary>
		private bool myScanningResult;

		public IntScanEventArgs(bool result)
		{
			myScanningResult = result;
		}

		public bool Found
		{
			get {return myScanningResult;}
		}
	}
}
