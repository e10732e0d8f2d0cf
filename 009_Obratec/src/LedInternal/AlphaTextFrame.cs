/*
 * Alpha variant of a text frame: both field factories pass this frame's myProtocol by reference,
 * so every field of the frame encodes with the same protocol object.
 */
using System.Windows.Forms;

namespace LedInternal
{
	/// <summary>
	/// Summary description for AlphaTextFrame.
	/// </summary>
	public partial class AlphaTextFrame : TextFrame
	{
		private AlphaProtocol myProtocol;

		public AlphaProtocol Protocol
		{
			get {
					return myProtocol;
				}
		}

		public override IntString CreateStringField(LedControls.LedString stringcontrol, ref LedConnections.ILedConnection connection)
		{
			return new AlphaString(ref myProtocol,ref connection, stringcontrol);
		}

		public override IntBlank CreateBlankField(int size, ref LedConnections.ILedConnection connection)
		{
			return new AlphaBlank(ref myProtocol,ref connection, size);
		}
	}
}
