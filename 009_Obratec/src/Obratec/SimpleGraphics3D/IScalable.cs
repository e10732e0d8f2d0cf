namespace Obratec.SimpleGraphics3D
{
	/// <summary>
	/// Realize a scalable object
	/// </summary>
	public interface IScalable
	{
		/// <summary>
		/// Scale of the object
		/// </summary>
		float Scale{get; set;}
	}
}
