using System.Collections;

namespace LedConnections
{
	/// <summary>
	/// Raised when a connection to a sign is lost ("Disconn") or back ("Reconn").
	/// </summary>
	public delegate void LedConnEventHandler(ILedConnection sender, LedConnEventArgs arguments);

	/// <summary>
	/// A link to a sign: packets are sent as lists of bytes; Read sends a query and returns the
	/// answer. Error holds the text of the last failure, empty when there was none.
	/// </summary>
	public interface ILedConnection
	{
		event LedConnEventHandler ConnectionChanged;
		bool Open();
		void Close();
		void Send(ArrayList message);
		ArrayList Read(ArrayList command);
		string Error { get; }
		SerialSettings SerialPortSettings { get; }
		NetworkSettings NetworkConnectionSettings { get; }
	}
}
