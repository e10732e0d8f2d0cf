/*
 * Read-only mirror, ray, pan encoder and marker values for a spherical deflector; it extends
 * IDeflectionData, and PushInformation hands these values to an ISphericalRayDeflectorSetter.
 */
using melvania.lib.Util;

namespace melvania.CorrLib
{
	public interface ISphericalCorrData : IDeflectionData
	{
		double AX { get; }
		double AY { get; }
		double MirrorAxisAngle { get; }
		double MirrorAxisShift { get; }
		double MirrorAngle { get; }
		double MirrorPos { get; }
		double RayDirX { get; }
		double RayDirY { get; }
		double RayShiftX { get; }
		double RayShiftY { get; }
		double PanEncoderCoeff { get; }
		bool PanInverted { get; }
		int[] MarkerAngles { get; }
		void PushInformation(melvania.lib.Interfaces.ISphericalRayDeflectorSetter irs);
	}
}
