namespace LedControls {
	/// <summary>
	/// This class represents the Font Parameters used to write a Line on a LedSign
	/// Styles and color are specified for this class.
	/// </summary>

	public class LedFont {
		/// <summary>
		/// Represents the Colour of the Text to be displayed.
		/// </summary>
		public LedColor Colour {
			get {
				return color;
			}
			set {
				color = value;
			}
		}

		/// <summary>
		/// Represents the Actual CharacterSet that will be used for displaying characters.
		/// </summary>
		public LedCharacterSet CharSet {
			get {
				return charset;
			}
			set {
				charset = value;
			}
		}

		/// Represents the width of the font that will be used to display text.
		/// This parameter is always set to single.
		public int Width {
			// Width is always 1, and the setter ignores its value.
			get {
				return 1;
			}
			set {
				;
			}
		}

		/// <summary>
		/// Represents the Height of the Font that will be used to display text.
		/// </summary>
		/// <returns>
		/// Small,
		/// Tall,
		/// </returns>
		public LedFontHeight Height {
			get {
				return height;
			}
			set {
				height = value;
			}
		}

		/// <summary>
		/// Represents if the Font will display text on a fancy methods like, Oppening on the middle, etc.
		/// </summary>
		/// 
		public bool Fancy {
			get {
				return fancy;
			}
			set {
				fancy = value;
			}
		}

		/// <summary>
		/// Represents if the Font will display text flashing or not.
		/// </summary>
		/// 
		public bool Flash {
			get {
				return flash;
			}
			set {
				flash = value; 
			}
		}

		public bool TrueDescender {
			get { 
				return truedescender;
			}
			set {
				truedescender = value;
			}
		}

		#region Constructors
		/// <summary>
		/// Flash, Fancy and TrueDescender start false. Colour, CharSet and Height start at their
		/// enum defaults.
		/// </summary>
		public LedFont() : base() {}
		#endregion
		#region Fields
		private LedColor color;
		private LedCharacterSet charset;
		private bool fancy;
		private bool flash;
		private bool truedescender;
		private LedFontHeight height;
		#endregion
	}
}
