using System;
using System.ComponentModel;
using System.Globalization;

namespace Obratec.Translation
{
	/// <summary>
	/// Shows an enum's values in the user's language (through the Translator) and reads them back.
	/// </summary>
	public class EnumLanguageConverter : EnumConverter
	{
		public EnumLanguageConverter(Type type) : base(type)
		{
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if (destinationType == typeof(string) && value != null && EnumType.IsInstanceOfType(value))
			{
				return Translator.Instance.Translate(value.ToString());
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			string text = value as string;
			if (text != null)
			{
				foreach (object item in Enum.GetValues(EnumType))
				{
					if (Translator.Instance.Translate(item.ToString()) == text)
					{
						return item;
					}
				}
			}
			return base.ConvertFrom(context, culture, value);
		}
	}
}

namespace Obratec.Application.LaserEdge
{
	public class UnitsEnumLanguageConverter : Obratec.Translation.EnumLanguageConverter
	{
		public UnitsEnumLanguageConverter(Type type) : base(type)
		{
		}
	}
}

namespace Obratec.Application.LaserEdge.LaserMount
{
	public class MountTypeEnumLanguageConverter : Obratec.Translation.EnumLanguageConverter
	{
		public MountTypeEnumLanguageConverter(Type type) : base(type)
		{
		}
	}
}

namespace Obratec.Application.LaserEdge.Tool
{
	public class CoordSystemEnumLanguageConverter : Obratec.Translation.EnumLanguageConverter
	{
		public CoordSystemEnumLanguageConverter(Type type) : base(type)
		{
		}
	}
}
