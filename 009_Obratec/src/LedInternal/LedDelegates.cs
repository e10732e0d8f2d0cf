namespace LedInternal
{
	/// <summary>
	/// Runs one queued command of a MessageQueue.
	/// </summary>
	public delegate void ExecutionMethod(LedCommand ledCommand);

	/// <summary>
	/// Raised by a line frame when a scan of the sign finishes.
	/// </summary>
	public delegate void IntScanningHandler(LineFrame sender, IntScanEventArgs arg);
}
