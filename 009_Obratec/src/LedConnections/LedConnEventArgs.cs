/*
 * Holds an event type string that is set at construction and is read-only afterwards.
 */
namespace LedConnections
{
	/// <summary>
	/// Summary description for LedConnEventArgs.
	/// </summary>
	public class LedConnEventArgs
	{
        private string _eventType;

		public LedConnEventArgs(string eventType)
		{
			// A null eventType still yields a null EventType.
			_eventType="";
            _eventType = eventType;
		}

        public string EventType
        {
            get { return _eventType; }
        }
	}
}
