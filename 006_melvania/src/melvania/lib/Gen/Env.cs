using System;
using System.IO;
using System.Globalization;

namespace melvania.lib.Gen
{
	/// <summary>
	/// Process-wide log of the scanner library. Everything goes to log, which is TextWriter.Null
	/// until SetStream names a writer. ErrMessage reports errors to the user; without a handler
	/// the message goes to the log.
	/// </summary>
	public class Env
	{
		public static TextWriter log = TextWriter.Null;
		public static bool Trace = false;

		private static ErrMessageCallBack m_ErrMessage;
		public static ErrMessageCallBack ErrMessage
		{	get { return m_ErrMessage ?? WriteLine; }
			set { m_ErrMessage = value; }
		}

		public static void SetStream(TextWriter txt)
		{	log = TextWriter.Synchronized(txt);
		}

		public static void WriteLine(string fmt)
		{	lock (log)
			{	log.WriteLine(fmt);
				log.Flush();
			}
		}

		public static void WriteLine(string fmt, params object[] objs)
		{	WriteLine(string.Format(CultureInfo.InvariantCulture, fmt, objs));
		}
	}
}
