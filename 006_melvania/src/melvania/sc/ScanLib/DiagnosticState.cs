/*
 * Holds a single verbosity level shared process-wide as a static field, starting at the maximum.
 */
using melvania.lib.HWEnv;
using melvania.lib.Gen;

namespace melvania.sc.ScanLib
{
	public class DiagnosticState
	{
		public DiagnosticState()
		{
		}

		public static Verbosity VerbosityLevel = Verbosity.VerbosityMax;
	}
}
