/*
 * Gives a rounded 3D point with an int value a a 63-bit Morton sort key so that sorting TGPoints
 * groups spatially close points; CompareTo orders only by that key.
 */
using norlania.lib.math;
using System;

namespace melvania.processing.mflib.work
{
  internal struct TGPoint : IComparable<TGPoint>
  {
    internal long tag;

    internal int x;

    internal int y;

    internal int z;

    internal int a;

    internal void Set(double _x, double _y, double _z, int _a)
    {
      x = MyMath.IRound(_x);
      y = MyMath.IRound(_y);
      z = MyMath.IRound(_z);
      a = _a;
      tag = 0L;
      // Offsetting by 2^27 makes coordinates from -2^27 up non-negative; the shift keeps 128-unit
      // cells, and 21 bits per axis are interleaved x, y, z.
      uint bx = (uint)(x + 134217728) >> 7;
      uint by = (uint)(y + 134217728) >> 7;
      uint bz = (uint)(z + 134217728) >> 7;
      tag = 0L;
      long bit = 1L;
      for (int i = 1; i < 2097152; i <<= 1)
      {
        if ((bx & i) != 0)
        {
          tag |= bit;
        }
        if ((by & i) != 0)
        {
          tag |= bit << 1;
        }
        if ((bz & i) != 0)
        {
          tag |= bit << 2;
        }
        bit <<= 3;
      }
    }

    public int CompareTo(TGPoint other)
    {
      if (tag < other.tag)
      {
        return -1;
      }
      if (tag > other.tag)
      {
        return 1;
      }
      return 0;
    }
  }
}
