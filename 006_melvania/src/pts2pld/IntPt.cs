namespace pts2pld
{
	/// <summary>
	/// A point in whole output units with its amplitude code.
	/// </summary>
	public struct IntPt
	{
		public int X, Y, Z, A;

		public IntPt(int x, int y, int z, int a)
		{	X = x; Y = y; Z = z; A = a;
		}
	}
}
