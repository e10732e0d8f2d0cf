/*
 * Enums for LED sign options: clock format, display times, tone modes and line placement.
 */
using System.Windows.Forms;


namespace LedControls
{
#region Enums

	public enum LedTimeFormat{Standard, Military}
	public enum LedTimes{AllDay, Never, Always}
	public enum LedTones{Continuos, Beeps, Programable}
	public enum LedLineNumber {Top, Bottom, Middle, Fill}
#endregion
}
