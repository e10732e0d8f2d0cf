namespace norlania.lib.math.geom
{
	/// <summary>
	/// A point or vector in 2-D.
	/// </summary>
	public struct VD2
	{
		public double X, Y;

		public VD2(double x, double y) { X = x; Y = y; }
	}
}
