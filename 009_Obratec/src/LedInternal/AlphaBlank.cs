namespace LedInternal {
	using System.Text;
	using System.Collections;
	using LedControls;
	/// The AlphaBlank is the representation of a Blank Field in an Alpha Line.

	public class AlphaBlank : IntBlank {
		#region Fields
		private AlphaProtocol myProtocol;
		#endregion

		#region Constructors
		/// A blank is a string file of spaces under a free label.
		public AlphaBlank(ref AlphaProtocol protocol, ref LedConnections.ILedConnection connection, int size) : base(ref connection, size) {
			myProtocol = protocol;
			myFileLabel = myProtocol.GetFreeLabel();
		}
		#endregion

		#region Properties
		/// Gets the command used to write a blank to the signs.
		public override ArrayList SetCode {
			get {
				ArrayList result = myProtocol.Header;
				result.Add( myProtocol.Code("STX") );
				result.Add( myProtocol.Code("WriteString") );
				result.Add( myFileLabel );
				ASCIIEncoding enc = new ASCIIEncoding();
				byte[] value = enc.GetBytes(myText);
				for (int i = 0; i <= value.GetUpperBound(0); i++) {
					result.Add(value[i]);
				}

				result.Add( myProtocol.End() );
				return result;
			}
		}

		public override ArrayList ReadCode {
			get {
				// A blank has nothing to read back, so the read command is empty.
				return new ArrayList();
			}
		}

		public override ArrayList SetMemoryConfigCode {
			get {
				ArrayList result = new ArrayList();
				result.Add(myFileLabel);
				result.Add( myProtocol.Code("StringFile") );
				result.Add( myProtocol.Code("Locked") );
				// The length field is mySize + 3 in uppercase hex, padded to four characters. For
				// example, mySize 10 gives "000D".
				string len = (mySize + 3).ToString("X");
				len = len.PadLeft(4,'0');
				ASCIIEncoding enc = new ASCIIEncoding();;
				byte[] value = enc.GetBytes(len);
				for (int i = 0; i <= value.GetUpperBound(0); i++) {
					result.Add(value[i]);
				}

				// Four fixed bytes close the memory configuration entry.
				result.Add((byte)0x46);
				result.Add((byte)0x46);
				result.Add((byte)0x30);
				result.Add((byte)0x30);
				return result;
			}
		}

		public override ArrayList CallCode {
			get {
				ArrayList result = new ArrayList();
				result.Add(myProtocol.Code("CallString"));
				result.Add(myFileLabel);
				return result;
			}
		}

		/// <summary>
		/// Does nothing
		/// </summary>
		public override string DecodeAnswer(ArrayList answer) {
			// Always returns an empty string, because blanks are never read back.
			return "";
		}
		#endregion

	}
}
