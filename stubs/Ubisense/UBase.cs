// Stand-in for the location server's base types: object references, their dynamic types, points.
using System;

namespace Ubisense.UBase
{
    /// <summary>A reference to an object held by the server, with its id and dynamic type.</summary>
    public class UObject
    {
        internal readonly UInt64 Id;
        public UType DynamicType { get; private set; }

        internal UObject(UInt64 id, UType type)
        {
            Id = id;
            DynamicType = type;
        }
    }

    public class UType
    {
        public string Name { get; private set; }

        internal UType(string name)
        {
            Name = name;
        }
    }

    public struct Point
    {
        public double X, Y, Z;

        public Point(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
