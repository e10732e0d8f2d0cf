/*
 * Event data pairing a changed value with the object that raised it, as used for field Size, Text,
 * Color and Visible changes.
 */
using System;

namespace LedInternal
{
	/// <summary>
	/// Summary description for IntEventArgs.
	/// </summary>
	[Serializable]
	public class IntEventArgs: EventArgs
	{
		private object _value;
		private object _sender;

		/// <summary>
		/// Constructor
		/// </summary>
		public IntEventArgs(object value, object sender)
		{
			_value = value;
			_sender = sender;
		}

		public object Value
		{
			get
			{
				return _value;
			}
		}

		public object Sender
		{
			get
			{
				return _sender;
			}
		}
	}
}
