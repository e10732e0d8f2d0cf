namespace Obratec.SimpleGraphics3D.Helper
{ 
	/// <summary>
	/// Mouse actions
	/// </summary>
	[System.ComponentModel.TypeConverter(typeof(MouseActionEnumLanguageConverter))]
	public enum MouseAction:int
	{
		/// <summary>
		/// Manipulate projected objects
		/// </summary>
		Object=0,

		/// <summary>
		/// Manipulate viewer
		/// </summary>
		Viewer=1,

		/// <summary>
		/// Zoom the viewer
		/// </summary>
		Zooming=2

	};
}
