using System;
using Microsoft.DirectX.Direct3D;

namespace Obratec.SimpleGraphics3D
{
	/// <summary>
	/// Realize an object containing several objects
	/// </summary>
	public interface IObjectFamily: IViewObject, System.IDisposable
	{
		/// <summary>
		/// Returns the array of children
		/// </summary>
		IObjectFamily[] Children
		{
			// Children are themselves families, so the objects form a tree that a caller has to
			// walk recursively.
			get;
		}
	}
}
