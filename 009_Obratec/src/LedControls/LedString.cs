namespace LedControls {
	
	using System.Threading;
	/// <summary>
	/// This class represents a String Field within a Led Line.
	/// </summary>
	public class LedString : LedField {
		#region Constructors
		public LedString(string text)  : base() {
			_syncMutex = new System.Threading.Mutex(false);
			myText = text;
			// Size is taken from the initial text length, so a null text throws here.
			mySize = myText.Length;
		}
		#endregion
		#region Properties
		/// <summary>
		/// Contains the string displayed.
		/// </summary>
		public string Text {
			get {
				return myText;
			}
			set {
				_syncMutex.WaitOne();
				try {
					// Changing Text does not update Size.
					myText = value;

					RaiseChangedEvent("Text",new System.EventArgs());
				}
				finally {
					_syncMutex.ReleaseMutex();
				}
			}
		}
		
		/// <summary>
		/// Overrides the base class Size property
		/// </summary>
		public override int Size {	
			get {
				return mySize;
			}	
			set {
				// Unlike the base class, this raises the change even when the value is the same.
				_syncMutex.WaitOne();
				try {
					mySize = value;

					RaiseChangedEvent("Size",new System.EventArgs());
				}
				finally {
					_syncMutex.ReleaseMutex();
				}
			}
		}
		#endregion

		#region Fields
		protected Mutex _syncMutex;
		private string myText;
		#endregion
	}
}
