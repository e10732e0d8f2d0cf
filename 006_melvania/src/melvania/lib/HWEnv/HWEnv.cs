/*
 * Keeps global logging state for the library: a main log writer with a formatting culture and an
 * error log file. Formatted writes build the text with the en-US culture and funnel into one
 * WriteLine that honours SkipLog, locks the writer and flushes after each line. Error writes add a
 * time stamp, go to both the error log and the main log, and may first invoke a user callback; a
 * static flag keeps that callback from running again while it is already running. SetStream should
 * be called before the formatted overloads so FormatProvider is set.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;
using System.Globalization;

namespace melvania.lib.HWEnv
{
public class HWEnv
  {
  /// <summary>
  /// When true, WriteLine(string) and WriteErrorLine(string) write nothing; Write and
  /// TraceCurrentPosition ignore it.
  /// </summary>
  public static bool SkipLog = false;
  /// <summary>
  /// Starts as a writer that discards all output, so logging before SetStream is silent.
  /// </summary>
  public static TextWriter Log = TextWriter.Null;

  public static CultureInfo FormatProvider;

  /// <summary>
  /// Wraps txt in a synchronized writer, which also becomes the lock object used by the WriteLine
  /// overloads, and fixes the number and date culture to en-US.
  /// </summary>
  public static void SetStream(TextWriter txt) {
    Log = TextWriter.Synchronized(txt);
    FormatProvider = new CultureInfo("en-US", false);
    return;
    }

  public static void ExeDetails() {
    Assembly xx = Assembly.GetEntryAssembly();
    AssemblyName name =xx.GetName();
    WriteLine("--- Executable details ---");
    WriteLine(" Command line: " + Environment.CommandLine);
    WriteLine(" Executable: " + name.Name + ", " + name.Version);
    Assembly[] all = AppDomain.CurrentDomain.GetAssemblies();
    WriteLine("-- List of assemblies:");
    SortedDictionary<string, Assembly> sorted = new SortedDictionary<string, Assembly>();
    foreach (Assembly a in all) {
      AssemblyName aname = a.GetName();
      // The entry assembly was already printed as the executable line above, so it is left out of
      // the list.
      if (aname.Name == name.Name && aname.Version == name.Version) continue;  //avoid duplications
      sorted.Add(aname.Name + ", " + aname.Version, a);
      }
    // SortedDictionary yields keys in order, so assemblies print sorted by "name, version".
    foreach (KeyValuePair<string, Assembly> pair in sorted) {
      WriteLine(pair.Key); 
      }
    WriteLine("------------------");
    return;
    }

  public static void TraceError(Exception  e) {
    WriteLine("--EXCEPTION--: {0}", e.Message);
    WriteLine(e.StackTrace);
    return;
    }

  public static void TraceCurrentPosition(string _tr) {
    // Writes straight to Log with no SkipLog check and no lock.
    Log.WriteLine(" ------------------------Tracing Calls");
    Log.WriteLine(_tr);
    Log.WriteLine("\n");
    Log.Flush();
    return;
    }

  public static void WriteLine(string fmt) {
    if (SkipLog) return;
    lock (Log) {
      Log.WriteLine(fmt);
      Log.Flush();
      }
    return;
    }
  /// <summary>
  /// Monitor locks are reentrant, so taking the lock here and again inside WriteLine(string) keeps
  /// formatting and writing under one hold.
  /// </summary>
  public static void WriteLine(string fmt, object obj) {
    lock (Log)
      WriteLine(string.Format(FormatProvider, fmt, obj));
    return;
    }
  public static void WriteLine(string fmt, params object[] objs) {
    lock (Log)
      WriteLine(string.Format(FormatProvider, fmt, objs));
    return;
    }

  public static void Write(string fmt) {
    lock (Log)
      Log.Write(fmt);
    return;
    }

  public delegate void ErrorCallBack ();

  public static ErrorCallBack ErrCall = null;
  /// <summary>
  /// True only while ErrCall is running; error lines written from inside the callback skip the
  /// callback and are logged directly.
  /// </summary>
  private static bool bErrCalled = false;

  public static TextWriter ErrorLog = TextWriter.Null;

  /// <summary>
  /// Opens fn for appending only if its directory exists; otherwise, or if opening throws, ErrorLog
  /// keeps its previous writer.
  /// </summary>
  public static void SetErrorLog(string fn) {
    string dir = Path.GetDirectoryName (fn);
    try
    {
      if (Directory.Exists (dir))
        ErrorLog = TextWriter.Synchronized (new StreamWriter (fn, true));
    }
    catch { }
  }

  public static void WriteErrorLine(string fmt) {
    if (SkipLog) return;
    if (bErrCalled) {
      lock (ErrorLog) {
        // The prefix stamps local time as hours, minutes, seconds and milliseconds, e.g.
        // "---14:05.09.123---$ ".
        ErrorLog.WriteLine(string.Format("---{0:HH:mm.ss.fff}---$ {1}", DateTime.Now, fmt));
        ErrorLog.Flush();
        WriteLine(fmt);
        }
      return;
      }
    // The callback runs before the line is logged; its exceptions are discarded and the flag is
    // cleared in finally, so a throwing callback still lets the line be written.
    if (ErrCall != null) {
      try {
        bErrCalled = true;
        ErrCall();
        }
      catch (Exception) { }
      finally {
        bErrCalled = false;
        }
      }
    lock (ErrorLog) {
      ErrorLog.WriteLine(string.Format("---{0:HH:mm.ss.fff}---$ {1}", DateTime.Now, fmt));
      ErrorLog.Flush();
      WriteLine(fmt);
      }
    return;
    }
  public static void WriteErrorLine(string fmt, object obj) {
    lock (ErrorLog) {
      // The overloads format with the current culture, not FormatProvider, and mark the line with
      // a "***** " prefix before passing it on.
      string msg = string.Format(fmt, obj);
      msg = string.Format("***** {0}", msg);
      WriteErrorLine(msg);
      }
    return;
    }
  public static void WriteErrorLine(string fmt, params object[] objs) {
    lock (ErrorLog) {
      string msg = string.Format(fmt, objs);
      msg = string.Format("***** {0}", msg);
      WriteErrorLine(msg);
      }
    return;
    }
  };
}
