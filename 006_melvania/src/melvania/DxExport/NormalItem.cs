using System;

namespace melvania.DxExport
{
	/// <summary>
	/// A normal packed in one int: three signed 10-bit components, x in bits 0..9, y in 10..19 and z
	/// in 20..29, each in units of 1/511.
	/// </summary>
	public static class NormalItem
	{
		public static void GetNormal(int code, out double x, out double y, out double z)
		{	x = ((code << 22) >> 22) / 511.0;
			y = ((code << 12) >> 22) / 511.0;
			z = ((code << 2) >> 22) / 511.0;
			double l = Math.Sqrt(x * x + y * y + z * z);
			if(l > 0)
			{	x /= l; y /= l; z /= l;
			}
		}
	}
}
