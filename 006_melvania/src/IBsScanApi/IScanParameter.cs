namespace IBsScanApi
{
	/// <summary>
	/// Scan parameters as the scanner reads them from a parameter file
	/// (IScanner.GetZendenix), handed back to IScanner.InitHardwareX.
	/// </summary>
	public interface IScanParameter
	{
	}
}
