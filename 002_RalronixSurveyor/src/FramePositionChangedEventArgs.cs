using System;
using Ralronix.Surveyor.ObjectModel;

namespace Ralronix.Surveyor
{
    /// <summary>
    /// A frame's new position; the server writes it to the event port
    /// </summary>
    [Serializable]
    public class FramePositionChangedEventArgs : EventArgs, IFramePositionChangedEventArgs
    {
        public FramePositionChangedEventArgs( string frameName, double x, double y, double z )
        {
            FrameName = frameName;
            X = x;
            Y = y;
            Z = z;
        }

        public string FrameName { get; private set; }
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }
    }
}
