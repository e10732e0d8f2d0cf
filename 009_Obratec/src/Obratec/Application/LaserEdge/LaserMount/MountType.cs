using System;
using System.ComponentModel;

namespace Obratec.Application.LaserEdge.LaserMount
{
	
	
	

	/// <summary>
	/// Defines the type of mount
	/// </summary>
	[Serializable()]
    [TypeConverter(typeof(MountTypeEnumLanguageConverter))]
	public enum MountType
	{
		/// <summary>
		/// Fixed Head
		/// </summary>
		Fixed,
		/// <summary>
		/// Adjustable Head
		/// </summary>
		Adjustable,
		/// <summary>
		/// AccuMark Fixed Head
		/// </summary>
		GpsFixed
		,
		/// <summary>
		/// AccuMark cart
		/// </summary>
		GpsCart
		,
		/// <summary>
		/// Motorized
		/// </summary>
		Motorized
	};
}
