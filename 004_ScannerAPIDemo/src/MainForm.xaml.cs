/*
 * Declares two parameterless, void-returning delegate types and the State enumeration.
 */
using System.Windows;

namespace ScannerAPIDemo
{
    public delegate void SendTargetsHandler();
    public delegate void SendCloudHandler();

    public enum State
    {
        /// <summary>
        /// Ready is 0 and Connecting 1; InitProject is set to 3, so no member is 2, and StartScan
        /// through Exporting follow as 4 to 9.
        /// </summary>
        Ready, Connecting, InitProject = 3, StartScan, Stop, Pause, Resume, GetPreview, Exporting
    };
}
