/*
 * State values are single-bit flags, so several can be set together and combined or tested
 * bitwise.
 */
using System;
using System.Windows.Forms;

using surphasersdk;

namespace TestSDK
{
    /// <summary>
    /// State enumeration. n.b. these are flags 
    /// </summary>
    [Flags]
    public enum State
    {
        /// <summary>
        /// Zero means no flag is set.
        /// </summary>
        Unknown = 0,
        Connected = 0x0001,
        Id = 0x0002,
        Zendenix = 0x0004,
        HardwareInitialized = 0x0008,
        Scanning = 0x0010,
        Processing = 0x0020,
        Processed = 0x0040,
        /// <summary>
        /// Bit 0x0080 is left unassigned.
        /// </summary>
        ThreadActive = 0x0100
    }
}
