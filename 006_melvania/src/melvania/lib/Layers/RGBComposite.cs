using System;
using System.Drawing;
using melvania.lib.Gen;
using norlania.lib.math;

namespace melvania.lib.Layers
{
	/// <summary>
	/// Pictures of an image layer: the named layer's values as grey levels, from black at 0 (no
	/// point) to white at the largest, so a layer of one value shows. Row 0 is drawn at the
	/// bottom, as the scan pictures are.
	/// </summary>
	public static class RGBComposite
	{
		public static Bitmap MakeBitmap(Mem arr, string layer)
		{
			double max = 0;
			for (int x = 0; x < arr.NX; x++)
				for (int y = 0; y < arr.NY; y++)
					max = Math.Max(max, arr.GetDouble(x, y));
			Val2ColorBase v2c = new Val2ColorBase(0, max, Color.Black, Color.White);
			Bitmap bmp = new Bitmap(Math.Max(1, arr.NX), Math.Max(1, arr.NY));
			for (int x = 0; x < arr.NX; x++)
				for (int y = 0; y < arr.NY; y++)
					bmp.SetPixel(x, arr.NY - 1 - y, v2c.Val2Col(arr.GetDouble(x, y)));
			return bmp;
		}
	}
}
