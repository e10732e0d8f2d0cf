using System.Drawing;

namespace Obratec.SimpleGraphics3D
{
	/// <summary>
	/// Use to realize a colorable object
	/// </summary>
	public interface IColorable
	{
		/// <summary>
		/// Color of the object
		/// </summary>
		Color ObjectColor{get; set;}
	}
}
