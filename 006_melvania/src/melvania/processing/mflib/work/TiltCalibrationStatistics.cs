/*
 * Plain holder, with no behavior, for average and maximum X and Y errors and an X/Y direction.
 */
namespace melvania.processing.mflib.work
{
public class TiltCalibrationStatistics
{
	public double AvErrX,AvErrY;
	public double MaxErrX,MaxErrY;
	public double VDirX,VDirY;
	public TiltCalibrationStatistics()
	{
	}
}
}
