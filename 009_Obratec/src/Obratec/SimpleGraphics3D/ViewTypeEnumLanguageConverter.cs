using System;
using Obratec.Translation;

namespace Obratec.SimpleGraphics3D
{
	/// <summary>
	/// Shows the view types in the user's language.
	/// </summary>
	public class ViewTypeEnumLanguageConverter : EnumLanguageConverter
	{
		public ViewTypeEnumLanguageConverter(Type type) : base(type)
		{
		}
	}
}
