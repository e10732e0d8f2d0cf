using System;

namespace Obratec.SimpleGraphics3D
{
	/// <summary>
	/// Realize a mesh object
	/// </summary>
	public interface IMeshObject
	{
		/// <summary>
		/// Name of the object
		/// </summary>
		string Name
		{
			// Same Name shape as IPlaneObject and ITextObject, so one class can implement all
			// three with a single property.
			get; set;
		}

		/// <summary>
		/// Type of mesh
		/// </summary>
		MeshType Type
		{
			get; set;
		}

		/// <summary>
		/// Dimention of the mesh
		/// </summary>
		Obratec.Coordinates.ICoord3D Dimension
		{
			// Size of the mesh along each of the three axes.
			get; set;
		}

		/// <summary>
		/// Name of the file in the ObjectRepository
		/// </summary>
		string FileName
		{
			get; set;
		}
	}
}
