using System;
using System.Collections;

namespace Obratec.Coordinates
{
	public interface ICoord2D
	{
		double X { get; }
		double Y { get; }
	}

	public interface ICoord3D
	{
		double X { get; }
		double Y { get; }
		double Z { get; }
	}

	/// <summary>
	/// Something that can be shown or hidden.
	/// </summary>
	public interface IDisplayable
	{
		bool Displaying { get; set; }
	}

	/// <summary>
	/// A point with the normal of its surface.
	/// </summary>
	public interface INormalPoint3D
	{
		ICoord3D Location { get; }
		ICoord3D Normal { get; }
	}

	/// <summary>
	/// A polyline of 2D points.
	/// </summary>
	public interface IPolygon2D : ICollection
	{
		ICoord2D this[int index] { get; }
	}

	/// <summary>
	/// A polyline of 3D points with normals.
	/// </summary>
	public interface IPolygon3D : ICollection
	{
		INormalPoint3D this[int index] { get; }
	}

	/// <summary>
	/// A drawing made of 2D polygons.
	/// </summary>
	public interface IObject2D : ICollection
	{
		IPolygon2D this[int index] { get; }
	}

	/// <summary>
	/// A drawing made of 3D polygons; Clone makes the same kind of object with other polygons.
	/// </summary>
	public interface IObject3D : ICollection
	{
		IPolygon3D this[int index] { get; }
		object Clone(IPolygon3D[] polygons);
	}
}
