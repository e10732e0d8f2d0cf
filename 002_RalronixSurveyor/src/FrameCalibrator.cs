/*
 * Names the frame to calibrate; the name is set once in the constructor and never changes.
 */
using System;

namespace Ralronix.Surveyor
{
    /// <summary>
    /// Calibrates a frame
    /// </summary>
    [Serializable]
    public class FrameCalibrator
    {
        public FrameCalibrator( string frameName )
        {
            FrameName = frameName;
        }

        public string FrameName { get; private set; }
    }
}
