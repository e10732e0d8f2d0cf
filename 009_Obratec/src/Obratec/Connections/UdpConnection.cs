using System;

namespace Obratec.Connections
{
	public delegate void AsyncExceptionHandler(object sender, AsyncExceptionEventArgs args);

	/// <summary>
	/// Carries an exception that a connection met on its own thread.
	/// </summary>
	public class AsyncExceptionEventArgs : EventArgs
	{
		private Exception _exception;

		public AsyncExceptionEventArgs(Exception exception)
		{
			_exception = exception;
		}

		public Exception Exception
		{
			get { return _exception; }
		}
	}

	/// <summary>
	/// A UDP link; failures on its own thread are reported through CausedException.
	/// </summary>
	public class UdpConnection
	{
		public event AsyncExceptionHandler CausedException;

		protected void OnCausedException(Exception exception)
		{
			AsyncExceptionHandler handler = CausedException;
			if (handler != null)
				handler(this, new AsyncExceptionEventArgs(exception));
		}
	}
}

namespace Obratec.Connections.Multicast
{
	/// <summary>
	/// A UDP link shared by the members of a multicast group.
	/// </summary>
	public class MulticastConnection : UdpConnection
	{
	}
}
