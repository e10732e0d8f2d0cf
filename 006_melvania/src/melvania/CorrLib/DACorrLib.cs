/*
 * Two small read-only contracts: one gives a gain value with its DA correction table, the other an
 * integer DAngErr.
 */
using Autodeflector;
using melvania.lib.SDK.Params;
using melvania.lib.Util;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.CorrLib
{
	public interface IDACorrData
	{
		double GainValue { get; }
		double[] DACorrTable { get; }
	}
	public interface IDeflectionData
	{
		int DAngErr { get; }
	}
}
