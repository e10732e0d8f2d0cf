using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

namespace melvania.lib.Gen
{
	/// <summary>
	/// The host's log window: its logs and its progress bar. Default is the one instance the
	/// library writes to; its writers are TextWriter.Null until the host sets them. LogMaint is
	/// the log while Maint (maintenance output) is on.
	/// </summary>
	public class LogWin : ILogWin
	{
		public static readonly LogWin Default = new LogWin();

		private TextWriter m_log = TextWriter.Null;
		private TextWriter m_logEx = TextWriter.Null;
		private int m_progress, m_progressMax = 100;
		private bool m_computing;

		public TextWriter Log { get { return m_log; } set { m_log = value ?? TextWriter.Null; } }
		public TextWriter LogEx { get { return m_logEx; } set { m_logEx = value ?? TextWriter.Null; } }
		public TextWriter LogMaint { get { return Maint ? m_log : TextWriter.Null; } }
		public bool Maint { get; set; }
		public string Text { get; private set; }
		public bool Computing { get { return m_computing; } }

		public int ProgressMax { get { return m_progressMax; } set { m_progressMax = value; SetProgress(m_progress); } }
		public int Progress { get { return m_progress; } }
		public void SetProgress(int val) { m_progress = Math.Max(0, Math.Min(val, m_progressMax)); }
		public void Increment(int val) { SetProgress(m_progress + val); }
		public void SetText(string txt) { Text = txt; }

		/// <summary>
		/// No user break: there is no Break button outside the host's window.
		/// </summary>
		public bool CheckUB(bool clear) { return false; }
		public void StartCompute() { m_computing = true; }
		public void StopCompute() { m_computing = false; }
		public void DoEvents() { Application.DoEvents(); }
		public void OutText(string x, Color forecolor, bool bToScreen) { m_log.WriteLine(x); }

		public static void TraceError(Exception e)
		{	Default.Log.WriteLine("--EXCEPTION--: {0}", e.Message);
			Default.Log.WriteLine(e.StackTrace);
		}

		/// <summary>
		/// As TraceError, and the whole exception (inner ones included) to LogEx.
		/// </summary>
		public static void TraceErrorEx(Exception e)
		{	TraceError(e);
			Default.LogEx.WriteLine(e.ToString());
		}
	}
}
