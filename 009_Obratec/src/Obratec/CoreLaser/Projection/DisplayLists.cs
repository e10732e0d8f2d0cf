using System;
using System.Collections;

namespace Obratec.Coordinates
{
	/// <summary>
	/// Objects a laser draws in its galvo coordinates; updates between BeginUpdate and EndUpdate
	/// are drawn as one.
	/// </summary>
	public interface IDisplayList2D : IList, IDisposable
	{
		void BeginUpdate();
		void EndUpdate();
	}

	/// <summary>
	/// Objects a laser draws in the tool's space.
	/// </summary>
	public interface IDisplayList3D : IList
	{
		new IObject3D this[int index]
		{
			get;
		}

		void AddRange(IObject3D[] objects);
		void BeginUpdate();
		void EndUpdate();
	}
}
