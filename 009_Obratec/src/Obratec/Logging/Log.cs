using System;
using System.Diagnostics;

namespace Obratec.Logging
{
	/// <summary>
	/// A named log. Lines go to the trace listeners as "time level name: message".
	/// </summary>
	[Serializable]
	public class Log
	{
		private string _name;

		public Log(string name)
		{
			_name = name;
		}

		public void Info(string message)
		{
			Write("INFO", message);
		}

		public void Error(string message)
		{
			Write("ERROR", message);
		}

		public void Error(string message, Exception exception)
		{
			Write("ERROR", message + exception);
		}

		private void Write(string level, string message)
		{
			Trace.WriteLine(String.Format("{0:HH:mm:ss.fff} {1} {2}: {3}", DateTime.Now, level, _name, message));
		}
	}
}
