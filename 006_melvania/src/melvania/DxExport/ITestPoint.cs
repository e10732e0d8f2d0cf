/*
 * Lets callers ask an implementer whether a given FPoint lies inside it.
 */
using norlania.lib.math.geom;
using melvania.lib.SDK.Params;

namespace melvania.DxExport
{
	public interface ITestPoint
	{	bool PointInside(FPoint pt);
	}
}
