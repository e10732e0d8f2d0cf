using System;
using System.ComponentModel;
namespace Obratec.Application.LaserEdge
{
	/// <summary>
	/// Distance units
	/// </summary>
	[Serializable()]
    [TypeConverter(typeof(UnitsEnumLanguageConverter))]
	public enum Units 
	{
		/// <summary>
		/// Meters
		/// </summary>
		Meters,
		/// <summary>
		/// Centimeters
		/// </summary>
		Centimeters,
		/// <summary>
		/// Millimeters
		/// </summary>
		Millimeters,
		/// <summary>
		/// Yards
		/// </summary>
		Yards,
		/// <summary>
		/// Feet
		/// </summary>
		Feet,
		/// <summary>
		/// Inches
		/// </summary>
		Inches
	}
}
