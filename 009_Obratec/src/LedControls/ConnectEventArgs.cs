using System;

namespace LedControls
{
    /// <summary>
    /// Connect event arguments
    /// </summary>
    [Serializable]
    public class ConnectEventArgs : EventArgs
    {
        /// <summary>
        /// Stored as given, null included. The raiser decides what type subscribers cast it to.
        /// </summary>
        private Object _value;

        /// <summary>
        /// Constructor for result passing to the subscriber
        /// </summary>
        /// <param name="value">passed value</param>
        public ConnectEventArgs(Object value)
        {
            _value = value;
        }

        /// <summary>
        /// Passed value filed
        /// </summary>
        public Object Value
        {
            get
            {
                return _value;
            }
        }
    }
}
