/*
 * Disposable source that writes an RGB colour into three ref integers, given a point's integer
 * coordinates plus two further integer values.
 */
using System;
using melvania.lib.Gen;
using melvania.lib.SDK.Params;
using melvania.lib.Util;
using norlania.lib.icc;
using norlania.ptsdk;
using norlania.lib.math;
using norlania.lib.math.geom;
using norlania.lib.str;

namespace melvania.DxExport
{
	public interface GetColorFromPoint : IDisposable
	{
		void GetHDRColor(int x, int y, int z, int or, int am, ref int r, ref int g, ref int b);
	}
}
