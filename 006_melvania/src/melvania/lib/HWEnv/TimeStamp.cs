using System;
using System.Diagnostics;
using System.Threading;

namespace melvania.lib.HWEnv
{
	/// <summary>
	/// A duration (in 100 ns ticks) that hardware needs, and a timer over it: Start notes the
	/// time, Wait sleeps until the duration has passed since Start (all of it when not started),
	/// Stop notes the end for ToStringmSec. Max keeps the longer of two durations.
	/// </summary>
	public class TimeStamp
	{
		private long m_ticks;
		private readonly Stopwatch m_sw = new Stopwatch();

		public TimeStamp(long ticks) { m_ticks = ticks; }
		public TimeStamp(TimeSpan ts) : this(ts.Ticks) { }

		public static TimeStamp Zero { get { return new TimeStamp(0); } }

		public TimeSpan Duration { get { return new TimeSpan(m_ticks); } }

		public void Start() { m_sw.Reset(); m_sw.Start(); }
		public void Stop() { m_sw.Stop(); }

		public void Wait()
		{
			TimeSpan left = Duration - m_sw.Elapsed;
			if (left > TimeSpan.Zero) Thread.Sleep(left);
		}

		public void Max(TimeStamp ts) { m_ticks = Math.Max(m_ticks, ts.m_ticks); }

		/// <summary>Time from Start to Stop (or to now), milliseconds.</summary>
		public string ToStringmSec() { return m_sw.Elapsed.TotalMilliseconds.ToString("F1", System.Globalization.CultureInfo.InvariantCulture); }
	}
}
