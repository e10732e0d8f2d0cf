using System;
using System.Collections.Generic;
using System.Reflection;

namespace melvania.lib.HWEnv
{
	/// <summary>
	/// Debugging switches of the hardware layer. With EmulationMode on, the USB, register and
	/// motor paths return without the device. Trace holds the trace flags; PushTrace saves them
	/// and PopTrace brings the saved ones back, so a block can silence traces for a while.
	/// </summary>
	public static class HWDebugging
	{
		public static bool EmulationMode = false;

		public static class Trace
		{
			public static bool trace, ResetTrace, CBUSTrace, SPItrace, EMBtrace, BBUStrace, LSFTTrace;
			public static bool CheckSPIOP, CheckCBUSXMT, IgnoreCBUSErrors, DumpSPIRegisters, DumpHexPacket;
			public static bool ForcedReadMode, ForcedWriteMode, TraceConvolutionTable, VerifyConvolutionTable;
			public static bool PrintStreamStatistics;
		}

		private static readonly FieldInfo[] m_flags = typeof(Trace).GetFields(BindingFlags.Public | BindingFlags.Static);
		private static readonly Stack<bool[]> m_saved = new Stack<bool[]>();

		public static void PushTrace()
		{
			lock (m_saved)
				m_saved.Push(Array.ConvertAll(m_flags, f => (bool)f.GetValue(null)));
		}

		public static void PopTrace()
		{
			lock (m_saved)
			{
				bool[] v = m_saved.Pop();
				for (int i = 0; i < m_flags.Length; i++) m_flags[i].SetValue(null, v[i]);
			}
		}

		/// <summary>A message for the one who debugs the hardware: to the log and the error log.</summary>
		public static void DiagnosticMessage(string msg)
		{
			HWEnv.WriteErrorLine(msg);
		}
	}
}
