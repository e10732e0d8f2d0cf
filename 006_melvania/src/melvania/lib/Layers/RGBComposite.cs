using System;
using System.Drawing;
using melvania.lib.Gen;
using norlania.lib.math;

namespace melvania.lib.Layers
{
	/// <summary>
	/// Pictures of an image layer: the named layer's values as grey levels, from black at the
	/// smallest to white at the largest; cells of value 0 (no point) stay black. Row 0 is drawn
	/// at the bottom, as the scan pictures are.
	/// </summary>
	public static class RGBComposite
	{
		public static Bitmap MakeBitmap(Mem arr, string layer)
		{
			double min = double.MaxValue, max = double.MinValue;
			for (int x = 0; x < arr.NX; x++)
				for (int y = 0; y < arr.NY; y++)
				{
					double v = arr.GetDouble(x, y);
					if (v == 0) continue;
					min = Math.Min(min, v);
					max = Math.Max(max, v);
				}
			Val2ColorBase v2c = new Val2ColorBase(min, max, Color.Black, Color.White);
			Bitmap bmp = new Bitmap(Math.Max(1, arr.NX), Math.Max(1, arr.NY));
			for (int x = 0; x < arr.NX; x++)
				for (int y = 0; y < arr.NY; y++)
				{
					double v = arr.GetDouble(x, y);
					bmp.SetPixel(x, arr.NY - 1 - y, v == 0 ? Color.Black : v2c.Val2Col(v));
				}
			return bmp;
		}
	}
}
