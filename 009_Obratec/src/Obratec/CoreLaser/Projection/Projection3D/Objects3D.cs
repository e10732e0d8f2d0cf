/*
 * Describes drawings on the tool surface. Point3D pairs a location with its surface normal,
 * Polygon3D orders such points into a path, and Object3D groups paths into one drawing. All three
 * are serializable. Polygon3D and Object3D hold the arrays they are given, while Point3D builds
 * its own Coord3D values.
 */
using System;
using System.Collections;

using Obratec.Coordinates;

namespace Obratec.CoreLaser.Projection.Projection3D
{
	/// <summary>
	/// A point on the tool with the normal of the surface there.
	/// </summary>
	[Serializable]
	public class Point3D : INormalPoint3D
	{
		private Coord3D _location;
		private Coord3D _normal;

		/// <summary>
		/// Builds a new Coord3D from each argument, so the point does not hold the caller's
		/// objects.
		/// </summary>
		public Point3D(ICoord3D location, ICoord3D normal)
		{
			_location = new Coord3D(location);
			_normal = new Coord3D(normal);
		}

		public Point3D(INormalPoint3D point) : this(point.Location, point.Normal)
		{
		}

		public Coord3D Location
		{
			get { return _location; }
			set { _location = value; }
		}

		public Coord3D Normal
		{
			get { return _normal; }
		}

		/// <summary>
		/// These interface members return the same fields as the public ones, typed as ICoord3D.
		/// </summary>
		ICoord3D INormalPoint3D.Location
		{
			get { return _location; }
		}

		ICoord3D INormalPoint3D.Normal
		{
			get { return _normal; }
		}
	}

	/// <summary>
	/// A path of points on the tool drawn in order.
	/// </summary>
	[Serializable]
	public class Polygon3D : IPolygon3D
	{
		private INormalPoint3D[] _points;

		public Polygon3D(INormalPoint3D[] points)
		{
			_points = points;
		}

		public INormalPoint3D this[int index]
		{
			get { return _points[index]; }
		}

		public int Count
		{
			get { return _points.Length; }
		}

		public bool IsSynchronized
		{
			get { return false; }
		}

		public object SyncRoot
		{
			get { return _points; }
		}

		public void CopyTo(Array array, int index)
		{
			_points.CopyTo(array, index);
		}

		public IEnumerator GetEnumerator()
		{
			return _points.GetEnumerator();
		}
	}

	/// <summary>
	/// A drawing on the tool made of paths.
	/// </summary>
	[Serializable]
	public class Object3D : IObject3D
	{
		private IPolygon3D[] _polygons;

		public Object3D(IPolygon3D[] polygons)
		{
			_polygons = polygons;
		}

		public IPolygon3D this[int index]
		{
			get { return _polygons[index]; }
		}

		/// <summary>
		/// Ignores this object's own polygons and returns a new Object3D over the given array. A
		/// caller can therefore pass altered paths while this object stays unchanged.
		/// </summary>
		public object Clone(IPolygon3D[] polygons)
		{
			return new Object3D(polygons);
		}

		public int Count
		{
			get { return _polygons.Length; }
		}

		public bool IsSynchronized
		{
			get { return false; }
		}

		public object SyncRoot
		{
			get { return _polygons; }
		}

		public void CopyTo(Array array, int index)
		{
			_polygons.CopyTo(array, index);
		}

		public IEnumerator GetEnumerator()
		{
			return _polygons.GetEnumerator();
		}
	}
}
