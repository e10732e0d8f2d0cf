namespace LedControls {
	using System;
	/// This class hold the results of a scanning
	[Serializable]
	public class ScanningEventArgs : EventArgs {
		#region Constructors
		public ScanningEventArgs(bool result) {
			myScanningResult = result;
		}
		#endregion
		#region Properties
		/// <summary>
		/// True when the scan found the sign.
		/// </summary>
		public bool Found {
			get {
				return myScanningResult;
			}
		}
		#endregion
#region Fields
		private bool myScanningResult;
        #endregion
    }
}
