namespace Obratec.SimpleGraphics3D
{
	/// <summary>
	/// Defines the possible mesh types
	/// </summary>
	public enum MeshType
	{
		/// <summary>
		/// A box mesh type
		/// </summary>
		Box,
		/// <summary>
		/// A sphere mesh type
		/// </summary>
		Sphere,
		/// <summary>
		/// A cylinder mesh type
		/// </summary>
		Cylinder,
		/// <summary>
		/// A tool mesh type
		/// </summary>
		Tool
	}
}
