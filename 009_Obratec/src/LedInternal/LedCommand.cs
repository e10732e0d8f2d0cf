/*
 * Immutable record of one queued command: its name, such as a property path or list change type,
 * the object that raised it, and the event data.
 */
namespace LedInternal
{
	/// <summary>
	/// Summary description for LedCommand.
	/// </summary>
	public class LedCommand
	{
		private string _command;
		private object _sender;
		private object _args;

		public LedCommand(string command, object sender, object args)
		{
			_command = command;
			_sender = sender;
			_args = args;
		}

		public string Command
		{
			get { return _command; }
		}

		public object Sender
		{
			get { return _sender; }
		}

		public object Argument
		{
			get { return _args; }
		}
	}
}
