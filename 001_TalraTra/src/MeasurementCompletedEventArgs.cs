using System;

namespace TalraTra
{
    /// <summary>
    /// Event argument class used to communicate completion of an observation
    /// </summary>
    class MeasurementCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// A measurement record
        /// </summary>
        public Measurement Measurement { get; private set; }

        /// <summary>
        /// Constructor - defines custom arguments
        /// </summary>
        /// <param name="measurement">The completed measurement</param>
        public MeasurementCompletedEventArgs(Measurement measurement)
        {
            // The record is stored as given; a null measurement is not rejected here.
            Measurement = measurement;
        }
    }
}
