namespace LedInternal
{
	public partial class AlphaString
	{
		/// <summary>
		/// Each string field is a string file of its own on the sign, under a free label.
		/// </summary>
		public AlphaString(ref AlphaProtocol protocol, ref LedConnections.ILedConnection connection, LedControls.LedString stringcontrol)
			: base(ref connection, stringcontrol)
		{
			myProtocol = protocol;
			myFileLabel = myProtocol.GetFreeLabel();
			myColor = myProtocol.Code(stringcontrol.Color);
		}
	}
}
