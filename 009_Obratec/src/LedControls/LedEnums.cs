namespace LedControls
{
	/// <summary>
	/// Raised when a scan of the sign finishes.
	/// </summary>
	public delegate void LedScanningHandler(object sender, ScanningEventArgs arg);

	/// <summary>
	/// Raised when the connection to the sign changes.
	/// </summary>
	public delegate void ConnectedHandler(object sender, ConnectEventArgs arg);

	/// <summary>
	/// Text colours; each name is a code of the sign protocol.
	/// </summary>
	public enum LedColor {Red, Green, Amber, DimRed, DimGreen, Brown, Orange, Yellow, Rainbow1, Rainbow2, Mix, Auto}

	/// <summary>
	/// How the sign shows a line; each name is a code of the sign protocol. Hold, the mode a line
	/// starts in, comes first.
	/// </summary>
	public enum LedDisplayMode {Hold, Rotate, Flash, RollUp, RollDown, RollLeft, RollRight, WipeUp, WipeDown, WipeLeft, WipeRight, Scroll,
		AutoMode, RollIn, RollOut, WipeIn, WipeOut, Compressed, Twinkle, Sparkle, Snow, Interlock, Switch, Slide, Spray, StartBurst}

	public enum LedFontHeight {Small, Tall}

	public enum LedCharacterSet {FiveHigh, SevenHigh, TenHigh, FullHeight}
}
