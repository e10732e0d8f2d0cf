using System;
using Ralronix.Surveyor.ObjectModel;

namespace Ralronix.Surveyor
{
    /// <summary>
    /// A datum point of a frame, labeled "A", "B" or "C"
    /// </summary>
    [Serializable]
    public class DatumPoint : IDatumPoint
    {
        public DatumPoint( string name, double x, double y, double z )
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
