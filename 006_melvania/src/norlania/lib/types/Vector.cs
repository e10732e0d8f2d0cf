namespace norlania.lib.types
{
	/// <summary>
	/// A vector of values of type T (SavePTX names Vector&lt;double&gt; DVec).
	/// </summary>
	public class Vector<T>
	{
		public T[] V;

		public Vector(int n) { V = new T[n]; }
	}
}
