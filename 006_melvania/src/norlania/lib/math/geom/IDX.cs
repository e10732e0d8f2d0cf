namespace norlania.lib.math.geom
{
	/// <summary>
	/// A cell of a BitMask (X, Y), or an offset of a morphology kernel. Null marks "no cell".
	/// </summary>
	public struct IDX
	{
		public int X, Y;

		public IDX(int x, int y) { X = x; Y = y; }

		public static readonly IDX Null = new IDX(int.MinValue, int.MinValue);

		public static bool operator ==(IDX a, IDX b) { return a.X == b.X && a.Y == b.Y; }
		public static bool operator !=(IDX a, IDX b) { return !(a == b); }
		public override bool Equals(object o) { return o is IDX && (IDX)o == this; }
		public override int GetHashCode() { return X * 65599 + Y; }
		public override string ToString() { return string.Format("[{0},{1}]", X, Y); }
	}
}
