using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Obratec.SimpleGraphics3D
{
	/// <summary>
	/// Realize a moveable object
	/// </summary>
	public interface IMoveable
	{
		/// <summary>
		/// Move object to absolute position
		/// </summary>
		/// <param name="position">New position of the object</param>
		void MoveTo(Vector3 position);

		/// <summary>
		/// Move object relatively
		/// </summary>
		/// <param name="deltaPosition">
		/// Offset to the actual position of the object</param>
		void Move(Vector3 deltaPosition);
	}
}
