using System.Drawing;

namespace Obratec.SimpleGraphics3D
{
	/// <summary>
	/// Summary description for TextObject.
	/// </summary>
	public interface ITextObject
	{
		/// <summary>
		/// Name of the object
		/// </summary>
		string Name
		{
			// Shares the Name shape of the other object interfaces.
			get; set;
		}

		/// <summary>
		/// Text of the object
		/// </summary>
		string Text
		{
			get; set;
		}

		/// <summary>
		/// Font for the object
		/// </summary>
		Font TextFont
		{
			// A Font holds GDI resources, so whoever creates the Font has to dispose it.
			get; set;
		}
	}
}
