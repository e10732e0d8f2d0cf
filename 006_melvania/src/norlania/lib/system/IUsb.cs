namespace norlania.lib.system
  {
	/// <summary>
	/// A presence check only; a true result says nothing about scan state.
	/// </summary>
	public interface IUsb
    {
    /// <summary>
    /// Is wodg levice connected and runned?
    /// </summary>
    /// <returns>True - wodg levice found</returns>
		bool IsScannerPresent();
    }
  }
