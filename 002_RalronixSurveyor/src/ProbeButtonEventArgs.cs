/*
 * Carries the frame name and button number of a probe button press, fixed at construction.
 */
using System;
using Ralronix.Surveyor.ObjectModel;

namespace Ralronix.Surveyor
{
    /// <summary>
    /// A press of a probe button
    /// </summary>
    [Serializable]
    public class ProbeButtonEventArgs : EventArgs, IProbeButtonEventArgs
    {
        public ProbeButtonEventArgs( string frameName, int button )
        {
            FrameName = frameName;
            Button = button;
        }

        public string FrameName { get; private set; }
        /// <summary>
        /// Unchecked: holds whatever number the raiser passed.
        /// </summary>
        public int Button { get; private set; }
    }
}
