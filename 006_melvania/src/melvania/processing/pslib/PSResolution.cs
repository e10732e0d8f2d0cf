/*
 * Value types for angles and angular resolution on a scale where one full turn is 2^32 units, plus
 * a TypeConverter that lets property grids create and expand PSSphericalResolution. The resolution
 * stores units per point and derives points per degree and radians per point. The angle stores a
 * unit count and converts to degrees, radians and fractions of a turn.
 */
using System;
using System.ComponentModel;

namespace melvania.processing.pslib
{
	public class PSSphericalResolutionConverter : TypeConverter
	{
		public PSSphericalResolutionConverter()
		{
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType )
		{
			// Any type is accepted; ConvertFrom and ConvertTo cast the value to
			// PSSphericalResolution.
			return true;
		}

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			return true;
		}

		public override object ConvertFrom(ITypeDescriptorContext context,
			System.Globalization.CultureInfo culture, object value) 
		{
			return new PSSphericalResolution {UnitsPerPoint = ((PSSphericalResolution)value).UnitsPerPoint};
		}

		public override object ConvertTo( ITypeDescriptorContext context, System.Globalization.CultureInfo culture,object value, Type destinationType)
		{
			if (destinationType == typeof(string))
				return base.ConvertTo(context, culture, value, destinationType);
			return new PSSphericalResolution {UnitsPerPoint = ((PSSphericalResolution)value).UnitsPerPoint};
		}

		public override object CreateInstance(ITypeDescriptorContext context, System.Collections.IDictionary propertyValues)
		{
			PSSphericalResolution lret;
			lret = new PSSphericalResolution();
			// The grid supplies UnitsPerPoint as a boxed double, and only that property is read.
			object oo = propertyValues["UnitsPerPoint"];
			lret.UnitsPerPoint = (double)oo;
			return lret;
		}

		public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
		{
			return true;
		}

		public override System.ComponentModel.PropertyDescriptorCollection
			GetProperties(ITypeDescriptorContext context, Object value, Attribute[] attributes) 
		{
			// Exposes the struct's own public properties as expandable sub-items.
			return TypeDescriptor.GetProperties(value ,attributes);
		}

		public override bool GetPropertiesSupported(ITypeDescriptorContext context)
		{
			return true;
		}
	}

	[Serializable]
	[TypeConverterAttribute(typeof(PSSphericalResolutionConverter))]
	public struct PSSphericalResolution
	{
		public PSSphericalResolution(double v)
		{
			m_res = v;
		}

		public double PPD
		{
			// Points per degree; a resolution of 2^32/3600 units per point gives
			// (2^32/360)/(2^32/3600) = 10.
			get { return UNITS_PER_DEGREE / m_res; }
			// Zero maps to zero instead of dividing by it.
			set { m_res = value == 0 ? 0 : UNITS_PER_DEGREE / value; }
		}

		public double UnitsPerPoint
		{
			get { return m_res; }
			set { m_res = value; }
		}

		public int IUnits
		{
			get { return norlania.lib.math.MyMath.IRound(m_res); }
		}

		public double RadiansPerPoint
		{
			get { return m_res* RADIANS_PER_UNIT; }
			set { m_res = value / RADIANS_PER_UNIT; }
		}


		public static PSSphericalResolution operator* (PSSphericalResolution arg, double cf)
		{
			return new PSSphericalResolution(arg.m_res*cf);
		}

		public static double PPDtoUnits(double pres)
		{
			// Same conversion as the PPD setter, without the zero check.
			return UNITS_PER_DEGREE / pres;
		}

		// privates
		const double UNITS_PER_DEGREE = 4294967296.0/360;
		const double RADIANS_PER_UNIT = 2*Math.PI/4294967296.0;
		double m_res;
	}

	public struct PSSphericalAngle
	{
		public PSSphericalAngle(double v) { m_val = v; }

		public double Deg
		{
			get { return m_val / UNITS_PER_DEGREE; }
			set { m_val = value*UNITS_PER_DEGREE; }
		}

		public int IUnits { get { return norlania.lib.math.MyMath.IRound(m_val); } }
		public double Units { get { return m_val; } set { m_val = value; } }
		public double Radians
		{
			get { return m_val * RADIANS_PER_UNIT; }
			set { m_val = value/RADIANS_PER_UNIT; }
		}
		public double FOV
		{
			// Fraction of a full turn; 0.5 corresponds to 2^31 units.
			get { return m_val/4294967296.0; }
			set { m_val = value*4294967296.0; }
		}

		public static PSSphericalAngle operator + (PSSphericalAngle arg1, PSSphericalAngle arg2)
		{
			return new PSSphericalAngle{m_val = arg1.m_val+arg2.m_val};
		}
	
		public static PSSphericalAngle operator - (PSSphericalAngle arg1, PSSphericalAngle arg2)
		{
			return new PSSphericalAngle{m_val = arg1.m_val-arg2.m_val};
		}

		public static int DegToUnits(double p)
		{
			return norlania.lib.math.MyMath.IRound(p*UNITS_PER_DEGREE);
		}

		public static double UnitsToDeg(int p)
		{
			return p/UNITS_PER_DEGREE;
		}

		public static bool Ordered(int a, int b, int c)
		{
			// Treats the ints as positions on a circle of 2^32 units and is true when b lies on
			// the forward arc from a to c, ends included. Unsigned differences let the arc cross
			// the int wrap, e.g. a near int.MaxValue and c just past int.MinValue.
			return (uint)(b-a) <= (uint)(c-a);
		}


		const double UNITS_PER_DEGREE = 4294967296.0/360;
		const double RADIANS_PER_UNIT = 2*Math.PI/4294967296.0;
		double m_val;
	}

} // namespace
