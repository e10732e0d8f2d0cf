using System;

namespace Obratec.Application.LaserEdge.Tool
{
	/// <summary>
	/// Defines the coordinate system to use
	/// </summary>
	[Serializable()]
    [System.ComponentModel.TypeConverter(typeof(CoordSystemEnumLanguageConverter))]
	public enum CoordinateSystem
	{
		/// <summary>
		/// Left handed coordinate system
		/// </summary>
		LeftHanded,
		/// <summary>
		/// Right handed coordinate system
		/// </summary>
		RightHanded
	};
}
