namespace LedControls {
	/// <summary>
	/// This class represents a Time Field within a Led Line.
	/// </summary>
	public class LedTime : LedField {
		#region Constructors
		public LedTime() : base() {}
		#endregion

		#region Properties
		/// <summary>
		/// Gets and sets the Hour value used to display the time.
		/// </summary>
        public int Hour
        {
            get
            {
                return hour;
            }

            set
            {
                // Hour, Minutes and Format have no range checks and raise no change events.
                hour = value;
            }
        }

		/// <summary>
		/// Gets and sets the Minutes value used to display the time.
		/// </summary>
        public int Minutes
        {
            get
            {
                return minutes;
            }

            set
            {
                minutes = value;
            }
        }

		/// <summary>
		/// Gets and sets the format used to display the time.
		/// </summary>
        public LedTimeFormat Format
        {
            get
            {
                return format;
            }

            set
            {
                format = value;
            }
        }
		#endregion

		#region Fields
		private int hour;

		private int minutes;

		private LedTimeFormat format;
		#endregion
	}
}
