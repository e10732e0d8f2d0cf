using System;

namespace norlania.lib.log
{
	/// <summary>
	/// A named logger: one method a message level.
	/// </summary>
	public interface IBSILog
	{
		void Fatal(string msg);
		void Error(string msg);
		void Warn(string msg);
		void Info(string msg);
		void Trace(string msg);
		void Debug(string msg);
	}

	/// <summary>
	/// The logger NORLANIALog.GetLogger hands out: while NORLANIALog.UseNorlaniaLog is on, each
	/// message goes, as "name: message", to the writers subscribed to its level
	/// (NORLANIALog.LogToWriteLine, LogToFile).
	/// </summary>
	public class NORLANIALogOrigin : IBSILog
	{
		public static event LogWriteLine FatalWriteLine, ErrorWriteLine, WarnWriteLine, InfoWriteLine, TraceWriteLine, DebugWriteLine;

		private readonly string m_name;

		public NORLANIALogOrigin(string name) { m_name = name; }

		private void Send(LogWriteLine ev, string msg)
		{
			if (ev != null && NORLANIALog.UseNorlaniaLog) ev(m_name + ": " + msg);
		}

		public void Fatal(string msg) { Send(FatalWriteLine, msg); }
		public void Error(string msg) { Send(ErrorWriteLine, msg); }
		public void Warn(string msg) { Send(WarnWriteLine, msg); }
		public void Info(string msg) { Send(InfoWriteLine, msg); }
		public void Trace(string msg) { Send(TraceWriteLine, msg); }
		public void Debug(string msg) { Send(DebugWriteLine, msg); }
	}
}
