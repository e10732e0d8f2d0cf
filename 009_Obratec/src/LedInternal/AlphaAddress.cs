namespace LedInternal {
	using System;
	using System.Text;
	using System.Collections;
	using LedControls;
	using LedConnections;
	/// Represents Address Field within an Alpha Line.
	public class AlphaAddress : IintField {

		#region Constructors
        public AlphaAddress(ref AlphaProtocol protocol, ref ILedConnection connection)
        {
            this.myProtocol = protocol;
            this.myConnection = connection;
        }
        #endregion

		public void SetConnection(ref ILedConnection connection) {
			myConnection = connection;
		}

		#region Properties
		/// <summary>
		/// Gets and sets the Address Value as an integer.
		/// </summary>
		public int Address {
			get {
				// The lock covers the whole send-and-read round trip, so concurrent reads and sets
				// on this field do not interleave.
				lock (this) {
					ArrayList code = this.ReadCode;
					ArrayList result = this.myConnection.Read(code);
					string ad = this.DecodeAnswer(result);
					// Convert.ToInt32 throws FormatException if the two decoded characters are not
					// a hexadecimal number.
					myAddress = Convert.ToInt32(ad, 16);
					return myAddress;
				}
			}
			set {
				lock (this) {
					myAddress = value;
					Set();
				}
			}
		}

		public byte FileLabel {
			get {
				return new byte();
			}
		}

		/// <summary>
		/// Sends the Set Command to the sign with the field information.
		/// </summary>
		public void Set() {
			this.myConnection.Send(SetCode);
			// Any non-empty connection error text is turned into an ApplicationException.
			if (!(this.myConnection.Error == "")) {
				throw new ApplicationException(this.myConnection.Error);
			}
		}

		public void SetSize(int Size) {}

		public ArrayList SetCode {
			get {
				ArrayList result = myProtocol.Header;
				result.Add(myProtocol.Code("STX"));
				result.Add(myProtocol.Code("WriteSpecial"));
				result.Add(myProtocol.Code("SetSerialAddress"));
				// The address is sent as uppercase hex padded to two characters. For example, 10
				// becomes "0A", sent as two ASCII bytes. Values above 255 produce three or more
				// characters.
				string ad = String.Format("{0:X}",myAddress);
				ad = ad.PadLeft(2,'0');
				ASCIIEncoding enc = new ASCIIEncoding();
				byte[] value = enc.GetBytes(ad);
				for (int i = 0;i <= value.GetUpperBound(0); i++) {
					result.Add(value[i]);
				}
                
				result.Add(myProtocol.End());
				return result;
			}
		}

		/// <summary>
		/// Gets the Read Command for the object
		/// </summary>
		public ArrayList ReadCode {
			get {
				ArrayList result = myProtocol.Header;
				result.Add(myProtocol.Code("STX"));
				result.Add(myProtocol.Code("ReadSpecial"));
				result.Add(myProtocol.Code("NetworkQuery"));                
				result.Add(myProtocol.End());
				return result;
			}
		}

		/// <summary>
		/// Decodes the answer of the sign.
		/// </summary>
		public string DecodeAnswer(ArrayList answer) {
			int Position = answer.IndexOf(myProtocol.Code("STX"));
			// The two address bytes start four positions after STX. If STX is not found, IndexOf
			// returns -1 and copying starts at index 3.
			Position += 3;
			Position++;
			byte[] value = new byte[2];
			answer.CopyTo(Position,value,0,2);
			ASCIIEncoding enc = new ASCIIEncoding();;
			string Address = enc.GetString(value);
			// Formatting a string with {0:D} returns it unchanged.
			Address = String.Format("{0:D}",Address);
			return Address;
		}

		public ArrayList SetMemoryConfigCode {
			get {
				throw new NotSupportedException("No memory configuration for address fields");
			}
		}

		public ArrayList CallCode {
			get {
				throw new NotSupportedException("No Call code for address fields");
			}
		}

		/// <summary>
		/// Returns the size of the field.
		/// </summary>
		public int Size {
			get {
				// The size is fixed at 2, and the setter ignores its value.
				return 2;
			}
			set {}
		}

		/// <summary>
		/// Returns the visibility of the object.
		/// </summary>
		public bool Visible {
			get {
				return true;
			}
			set {}
		}
		#endregion
		#region Fields
		private int myAddress;

		private ILedProtocol myProtocol;

		private ILedConnection myConnection;
        #endregion
    }
}
