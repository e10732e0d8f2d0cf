using System;
using Ralronix.Surveyor.ObjectModel;

namespace Ralronix.Surveyor
{
    /// <summary>
    /// A change of a digital I/O line of a probe
    /// </summary>
    [Serializable]
    public class DigitalIoEventArgs : EventArgs, IDigitalIoEventArgs
    {
        public DigitalIoEventArgs( string frameName, int line, bool on )
        {
            FrameName = frameName;
            Line = line;
            On = on;
        }

        public string FrameName { get; private set; }
        public int Line { get; private set; }
        public bool On { get; private set; }
    }
}
