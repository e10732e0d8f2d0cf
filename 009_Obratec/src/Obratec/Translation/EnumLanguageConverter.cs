/*
 * Extends EnumConverter so enum values go out as text passed through Translator.Instance and come
 * back by matching that text against the translation of every value of EnumType. Input matching no
 * translation is left to the base EnumConverter. With the shown Translator, which returns text
 * unchanged, both directions work on the plain value names.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Obratec.Translation
{
	/// <summary>
	/// Shows the names of an enum's values through the Translator and reads them back.
	/// </summary>
	public class EnumLanguageConverter : EnumConverter
	{
		public EnumLanguageConverter(Type type) : base(type)
		{
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			object converted = base.ConvertTo(context, culture, value, destinationType);
			if (destinationType == typeof(string) && converted is string)
				return Translator.Instance.Translate((string)converted);
			return converted;
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (value is string)
			{
				// This is a linear scan in Enum.GetValues order, so if two values translate to the
				// same text, the first one wins.
				foreach (object item in Enum.GetValues(EnumType))
				{
					if (Translator.Instance.Translate(item.ToString()) == (string)value)
						return item;
				}
			}
			return base.ConvertFrom(context, culture, value);
		}
	}
}
