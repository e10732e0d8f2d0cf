using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace Obratec.SimpleGraphics3D
{
	/// <summary>
	/// Describe a viewable object that is able to remove its contents
	/// </summary>
	public interface IViewObject
		: IColorable
		, IMoveable
		, IRotatable
		, IScalable
		, System.IDisposable
	{
		/// <summary>
		/// Name of the object
		/// </summary>
		string Name
		{
			// Declared again here although IMeshObject, IPlaneObject and ITextObject each have a
			// Name of their own; a class implementing more than one of them shares one property
			// unless it implements them explicitly.
			get; set;
		}

		/// <summary>
		/// LabelObject of the object
		/// </summary>
		Obratec.SimpleGraphics3D.LabelObject LabelObj
		{
			get;
		}

		/// <summary>
		/// Is object visible?
		/// </summary>
		bool Visible
		{
			get; set;
		}

		/// <summary>
		/// Is object Selected?
		/// </summary>
		bool Selected
		{
			get; set;
		}


		/// <summary>
		/// Position of the object
		/// </summary>
		Microsoft.DirectX.Vector3 Position
		{
			// Absolute position, while Move from IMoveable applies an offset to it.
			get; set;
		}

		/// <summary>
		/// Orientation in Euler angles
		/// </summary>
		Microsoft.DirectX.Vector3 Orientation
		{
			// Euler angles, matching the Vector3 overload of Rotate in IRotatable.
			get; set;
		}


		/// <summary>
		/// Return original assigned object
		/// </summary>
		object OriginalObject
		{
			// The model object this view was created from, returned as a plain object so callers
			// have to cast it.
			get;
		}

		/// <summary>
		/// For Right Handed Coordinate system.
		/// </summary>
		Vector3 RightHand
		{
			get; set;
		}

		/// <summary>
		/// Renders the object
		/// </summary>
		void Render(Microsoft.DirectX.Direct3D.Device device);
	}
}
