/*
 * Defines an application exception built from a message or from a wrapped exception.
 */
using System;

namespace LedConnections
{
	/// <summary>
    /// Exception for CommPort
	/// </summary>
	public class CommPortException: System.ApplicationException
	{
		public CommPortException(string desc):base (desc)
		{
		}

		/// <summary>
		/// Keeps e as the inner exception under a fixed message.
		/// </summary>
		public CommPortException(Exception e):base("Receive Thread Exception",e)
		{
		}
	}
}
