/*
 * Converts between Vector3 values and text of the form "x, y, z" for property editing, using the
 * invariant culture in both directions so the text produced by ConvertTo parses back in
 * ConvertFrom.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Microsoft.DirectX;

namespace Obratec.SimpleGraphics3D
{
	public class Vector3TypeConverter : TypeConverter
	{
		public Vector3TypeConverter()
		{
		}
		
		public override bool CanConvertFrom( ITypeDescriptorContext context, Type sourceType )
		{
			return sourceType == typeof(string);
		}
		
		public override bool CanConvertTo( ITypeDescriptorContext context, Type sourceType )
		{
			return sourceType == typeof( Vector3 );
		}
		
		public override object ConvertFrom( ITypeDescriptorContext context, CultureInfo info, object value )
		{
			Vector3 vector = new Vector3();
			string strValue = value as string;

			if ( strValue != null )
			{
				string[] nums = strValue.Split(',');

				// Anything other than exactly three comma-separated parts, such as "1,2", leaves
				// the zero vector. The spaces after each comma in "1.5, -2, 3" are accepted by the
				// parser.
				if (nums.Length == 3)
				{

					// Parsing uses the invariant culture so that the decimal separator never
					// collides with the comma separator.
					vector.X = Convert.ToSingle( nums[0], CultureInfo.InvariantCulture );
					vector.Y = Convert.ToSingle( nums[1], CultureInfo.InvariantCulture );
					vector.Z = Convert.ToSingle( nums[2], CultureInfo.InvariantCulture );
                }
			}

			return vector;
		}
		
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo info, object value, Type destType)
		{
			string strValue = "";
            // A value that is not a boxed Vector3 throws InvalidCastException on this unboxing
            // cast.
            Vector3 vector = (Vector3)value;

            strValue = string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}", vector.X, vector.Y, vector.Z);
			
			return strValue;
		}
	}
}
