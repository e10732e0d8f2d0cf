using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Obratec.SimpleGraphics3D
{
	/// <summary>
	/// Realize a rotatablle object
	/// </summary>
	public interface IRotatable
	{
		/// <summary>
		/// Rotate the object acoording to the quaternion
		/// </summary>
		/// <param name="quaternion">Quaternion by which the object is rotated</param>
		void Rotate(Quaternion quaternion);

		/// <summary>
		/// Rotate the object
		/// </summary>
		/// <param name="deltaOrientation">Delta orientation by which the
		/// object is rotated. The orientation is represented with three euler
		/// angles.
		/// </param>
		void Rotate(Vector3 deltaOrientation);
	}
}
