using System;
using Obratec.Translation;

namespace Obratec.SimpleGraphics3D.Helper
{
	/// <summary>
	/// Shows the mouse actions in the user's language.
	/// </summary>
	public class MouseActionEnumLanguageConverter : EnumLanguageConverter
	{
		public MouseActionEnumLanguageConverter(Type type) : base(type)
		{
		}
	}
}
