namespace norlania.lib.math.geom
{
	/// <summary>
	/// A vector of doubles of any length (ScanPic's VectorArray holds them).
	/// </summary>
	public class VD
	{
		public double[] V;

		public VD(int n) { V = new double[n]; }
	}
}
