using System;
using Ralronix.Surveyor.ObjectModel;

namespace Ralronix.Surveyor
{
    /// <summary>
    /// The state of a frame: its name and the position of its probe tip
    /// </summary>
    [Serializable]
    public class FrameData : IFrameData
    {
        public FrameData( string name, double x, double y, double z )
        {
            Name = name;
            X = x;
            Y = y;
            Z = z;
        }

        public string Name { get; private set; }
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }
    }
}
