using System;

namespace norlania.lib.log
  {
  /// <summary>
  /// Type of log message was write
  /// </summary>
  [System.Flags]  
	public enum LogMessageType 
    {
		/// <summary>
		/// Fatal error message.
		/// </summary>
		FATAL      = (1 <<  0),
		/// <summary>
		/// Error message.
		/// </summary>
		ERROR      = (1 <<  1),
		/// <summary>
		/// Warning message.
		/// </summary>
		WARN       = (1 <<  2),
		/// <summary>
		/// Informational message.
		/// </summary>
		INFO       = (1 <<  3),
		/// <summary>
		/// TRACE message.
		/// </summary>
		TRACE      = (1 <<  4),
		/// <summary>
		/// Debug message.
		/// </summary>
		DEBUG      = (1 <<  5),
		/// <summary>
		/// all messages
		/// </summary>
		ALL        = (1 <<  6) - 1,
		/// <summary>
		/// all error messages
		/// </summary>
		ALLERRORS  = (1 <<  0) | (1 <<  1) | (1 <<  2),
    }

  /// <summary>
  /// LogWriteLine - delegate
  /// </summary>
  public delegate void LogWriteLine(String str);

  }
