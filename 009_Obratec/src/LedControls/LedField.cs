namespace LedControls {
	using Obratec.DataBinding;
	
	/// <summary>
	/// This class is the base class that will be used by all field types
	/// </summary>
	public abstract class LedField : BindingSource {
		#region Constructors
		/// <summary>
		/// Fields are visible by default. Color and size keep their type defaults.
		/// </summary>
		protected LedField() : base()  {
			myVisible = true;
		}
		#endregion

		#region Virtual Properties
		/// <summary>
		/// Size of the field
		/// </summary>
		public virtual int Size {	
            get {
				return mySize;
			}	
			set {
				// A change event is raised only when the value actually changes.
				if (mySize != value)
				{
					mySize = value;

					RaiseChangedEvent("Size",new System.EventArgs());
				}
			}
		}

		/// <summary>
		/// Indicates the color of the Field.
		/// </summary>
		public virtual LedColor Color {
			get {
				return myColor;
			}
			set {
				if (myColor != value) {
					myColor = value;

					RaiseChangedEvent("Color",new System.EventArgs());
				}
			}
		}

		/// <summary>
		/// Gets and Sets if the field is visible on the line
		/// </summary>
		public virtual bool Visible {
			get {
				return myVisible;
			}
			set {
				if (myVisible != value) {
					myVisible = value;

					RaiseChangedEvent("Visible", new System.EventArgs());
				}
			}
		}
		#endregion

		#region Fields
		protected LedColor myColor;

		protected int mySize;

		protected bool myVisible;
		#endregion
	}
}
