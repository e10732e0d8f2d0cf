namespace Obratec.SimpleGraphics3D
{
	/// <summary>
	/// Realize a planar object
	/// </summary>
	public interface IPlaneObject
	{
		/// <summary>
		/// Name of the plane.
		/// </summary>
		string Name
		{
			get; set;
		}

		/// <summary>
		/// Plane Location.
		/// </summary>
		Obratec.Coordinates.ICoord3D Location
		{
			// Location and Normal together fix the plane in space.
			get; set;
		}

		/// <summary>
		/// Plane Normal.
		/// </summary>
		Obratec.Coordinates.ICoord3D Normal
		{
			get; set;
		}

		/// <summary>
		/// Side Size of the plane.
		/// </summary>
		float SideSize
		{
			// Length of one side, so the plane is drawn as a square.
			get; set;
		}


	}
}
