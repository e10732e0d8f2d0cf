/*
 * Holds the tilt values that RayInfoEx.SetTiltData converts and fills in.
 */
namespace melvania.CorrLib
{
	public class RaysTiltData
	{
		public RaysTiltData()
		{
		}

		public double CoeffX;
		public double CoeffY;
		public double AngleX;
		public double AngleY;
		public double TDel;
		public double[]	TCorr;
	}
}
