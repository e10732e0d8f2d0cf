namespace Obratec.SimpleGraphics3D
{
	/// <summary>
	/// Drawing type
	/// </summary>
	public enum DrawMode
	{
		/// <summary>
		/// Solid view
		/// </summary>
		Solid,
		/// <summary>
		/// Wire Frame view
		/// </summary>
		WireFrame,
		/// <summary>
		/// Point view
		/// </summary>
		Point
	}


	/// <summary>
	/// Viewer type
	/// </summary>
	[System.ComponentModel.TypeConverter(typeof(ViewTypeEnumLanguageConverter))]
	public enum ViewType
	{

		/// <summary>
		/// Default View
		/// </summary>
		Default,
		/// <summary>
		/// Top view
		/// </summary>
		Top,
		/// <summary>
		/// Bottom view
		/// </summary>
		Bottom,
		/// <summary>
		/// Front view
		/// </summary>
		Front,
		/// <summary>
		/// Back view
		/// </summary>
		Back,
		/// <summary>
		/// Left view
		/// </summary>
		Left,
		/// <summary>
		/// Right view
		/// </summary>
		Right

	}
}
