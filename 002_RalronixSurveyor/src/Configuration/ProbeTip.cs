using System;

namespace Ralronix.Surveyor.Configuration
{
    /// <summary>
    /// A probe tip: its offset from the frame's origin
    /// </summary>
    [Serializable]
    public class ProbeTip
    {
        public ProbeTip( string name, double x, double y, double z )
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
