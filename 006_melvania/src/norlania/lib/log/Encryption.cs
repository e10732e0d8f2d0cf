/*
 * Routes log lines of chosen severities to files. LogToFile builds a LogWriter for a path and, for
 * each severity set in the flag mask, subscribes the writer's WriteLine to the matching static
 * event of NORLANIALogOrigin. GetLogger hands out one NORLANIALogOrigin per name from a shared
 * dictionary. LogWriter opens its file on the first line and switches to a null writer once any
 * write fails, after which lines are dropped.
 */
#define USE_STREAMINFO
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace norlania.lib.log
{
	public class LogWriter
	{
		private string logDirectory = ".";
		private string logName = "noname.log";
		private bool useDate = true;
		private string mLogPath = "";

		private TextWriter Log;

		public string LogDirectory
		{
			get { return logDirectory; }
			set { logDirectory = value; updateLogPath(); }
		}

		public string LogName
		{
			get { return logName; }
			set { logName = value; updateLogPath(); }
		}

		public bool UseDate
		{
			get { return useDate; }
			set { useDate = value; updateLogPath(); }
		}

		public string LogPath
		{
			get { return mLogPath; }
		}

		private void updateLogPath()
		{
            // Rebuilt by every setter, so the timestamp is taken when the last property is set;
            // with useDate, directory logs and name run.log give logs, a separator, then
            // yyMMdd_HHmm_ss_run.log.
            mLogPath = LogDirectory + Path.DirectorySeparatorChar + (UseDate ? (DateTime.Now.ToString(@"yyMMdd_HHmm_ss") + "_") : "") + LogName;
		}

		public void WriteLine(string line)
		{
			try
			{
				if (Log == null)
				{
                    // Appends in code page 1251, and the synchronized wrapper serializes calls
                    // coming from several threads.
                    Log = TextWriter.Synchronized(new StreamWriter(mLogPath, true, Encoding.GetEncoding(1251)));
				}
				// Each line gets a timestamp prefix and is flushed at once, so it reaches disk
				// even if Close is never called.
				Log.WriteLine(string.Format("---{0:dd-MM-yyyy HH:mm:ss.ffff}---$\t{1}", DateTime.Now, line));
				Log.Flush();
			}
			catch (Exception) {
				// After a failure Log stays a null writer, and no later line reopens the file.
				Log = TextWriter.Null;
			}
		}

		public void Close()
		{
			try
			{
				if(Log != null)
					Log.Close();
			}
			catch (Exception) {
			}
			// Leaving a null writer rather than null keeps later WriteLine calls from reopening
			// the file.
			Log = TextWriter.Null;
		}
	}

	public class NORLANIALog
	{
		public static Dictionary<string, NORLANIALogOrigin> Loggers = new Dictionary<string, NORLANIALogOrigin>();

		private static bool useNorlaniaLog =	GetBool("norlania.lib.log.use", false);

		// Log types
		public static IBSILog GetLogger(System.Type _type)
		{
			// Keyed by the type's short name, so types with the same name in different namespaces
			// share one logger.
			return GetLogger(_type.Name);
		}

		public static IBSILog GetLogger(string _str)
		{
			NORLANIALogOrigin v = null;
			// A repeated name returns the logger made first.
			if (! Loggers.TryGetValue(_str, out v))
			{
				v = new NORLANIALogOrigin(_str);
				Loggers.Add(_str, v);	// key may be duplicate in general, but this is for main log only
			}
			return v;
		}

		public static void LogAllToFile(string path, bool useDate)
		{
			LogToFile(LogMessageType.ALL, path, useDate);
		}

		public static void LogToFile(LogMessageType messageTypes, string path, bool useDate)
		{
			string logDirectory = System.IO.Path.GetDirectoryName(path);
			// A bare file name gives an empty directory, which is replaced by the full path of the
			// current directory.
			if (logDirectory == "") logDirectory = System.IO.Path.GetFullPath(".");
			LogWriter logWriter = new LogWriter
						  {
							  LogDirectory = logDirectory,
							  LogName = System.IO.Path.GetFileName(path),
							  UseDate = useDate
						  }; // New log
            // The LogWriter stays alive only through these subscriptions; nothing here closes it.
            LogToWriteLine(messageTypes, logWriter.WriteLine);
		}

		public static void LogToWriteLine(LogMessageType messageTypes, LogWriteLine proc)
		{
			// Each set flag adds the same writer to one event, so a mask can send several
			// severities to one file.
			if ((messageTypes & LogMessageType.FATAL) != 0)
				NORLANIALogOrigin.FatalWriteLine += proc;
			if ((messageTypes & LogMessageType.ERROR) != 0)
				NORLANIALogOrigin.ErrorWriteLine += proc;
			if ((messageTypes & LogMessageType.WARN) != 0)
				NORLANIALogOrigin.WarnWriteLine += proc;
			if ((messageTypes & LogMessageType.INFO) != 0)
				NORLANIALogOrigin.InfoWriteLine += proc;
			if ((messageTypes & LogMessageType.TRACE) != 0)
				NORLANIALogOrigin.TraceWriteLine += proc;
			if((messageTypes & LogMessageType.DEBUG) != 0)
				NORLANIALogOrigin.DebugWriteLine += proc;
		}

		// 0. Configure
		private static bool GetBool(string key, bool defVal)
		{
			try
			{
				// Any value other than a case-insensitive TRUE reads as false; a missing key or a
				// read error gives defVal.
				string s = System.Configuration.ConfigurationManager.AppSettings[key];
				if (null == s)
					return defVal;
				else
					return s.ToUpper() == "TRUE";
			}
			catch (System.Exception)
			{
				return defVal;
			}
		}

		public static void Configure()
		{
            // Turns the flag on whatever the app setting read at startup said.
            useNorlaniaLog = true;
		}

		public static void EmptyWriteLine(string str) { }

        public static bool UseNorlaniaLog
        {
            get { return useNorlaniaLog; }
            set { useNorlaniaLog = value; }
        }
	}
}
