/*
 * Holds a scan angle as an int in fixed-point units where a full circle is 2^28 units, and
 * converts it to and from degrees, arc seconds and radians. Setters and the From* factories scale
 * the input and round it to the nearest unit with MyMath.IRound.
 */
using System;

namespace melvania.lib.Interfaces
{
	///Scan angle in fixed point units (full circle = 2^28 units)
	public struct ScAngle
	{
		private const int UNITS_PER_360 = 268435456;
		/// <summary>
		/// Derived from 2^28 / 360 per degree and 2^28 / 1296000 per arc second; e.g. 90 degrees
		/// gives 90 * 745654.044... = 67108864, a quarter of 268435456.
		/// </summary>
		private const double UNITS_PER_DEG = 745654.0444444445;
		private const double UNITS_PER_SEC = 207.1261234567901;
		private int val;
		public ScAngle (int _val) {
			val=_val; }
		public double Deg {
			get { return val / UNITS_PER_DEG; }
			set { val = norlania.lib.math.MyMath.IRound(value * UNITS_PER_DEG); }
			}
		public double Sec {
			get { return val / UNITS_PER_SEC; }
			set { val = norlania.lib.math.MyMath.IRound(value * UNITS_PER_SEC); }
			}
		public double Rad {
			// An int spans about 8 full circles in each direction, since 2^31 / 2^28 = 8.
			get { return val * (2 * Math.PI / UNITS_PER_360); }
			set { val = norlania.lib.math.MyMath.IRound(value * UNITS_PER_360 / 2 / Math.PI); }
			}
		public int Value {
			get { return val; }
			set { val = value; }
			}
		public static ScAngle FromDeg (double v) {
			return new ScAngle(norlania.lib.math.MyMath.IRound(v * UNITS_PER_DEG)); }
		public static ScAngle FromSec (double v) {
			return new ScAngle(norlania.lib.math.MyMath.IRound(v * UNITS_PER_SEC)); }
		};
}//namespace
