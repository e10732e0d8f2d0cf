namespace LedInternal
{
	public partial class AlphaTextFrame
	{
		/// <summary>
		/// The frame starts with the blank filler at index 0, sized to the whole line; the line's
		/// fields follow it.
		/// </summary>
		public AlphaTextFrame(ref LedControls.LedLine linecontrol, ref AlphaProtocol protocol, ref LedConnections.ILedConnection connection)
			: base(ref linecontrol, ref connection)
		{
			myProtocol = protocol;
			Add(CreateBlankField(linecontrol.Size, ref myConnection));
		}
	}
}
