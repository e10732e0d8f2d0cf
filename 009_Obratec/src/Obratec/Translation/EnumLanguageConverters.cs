/*
 * Declares three converters, each in its own namespace, that only pass their enum type on to
 * EnumLanguageConverter and inherit its translated conversions to and from text unchanged.
 */
using System;
using System.ComponentModel;
using System.Globalization;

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
