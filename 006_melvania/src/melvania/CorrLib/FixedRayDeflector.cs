/*
 * Serves as the deflector for a ray that does not move. Every angle pair and every (aF, aS) pair
 * map to the point (0, 0, -d) on the negative Z axis, and projection in both directions is the
 * identity. The angle, aspect and pan queries return fixed neutral values.
 * RayInfoEx.MakeFixedDeflectorSetter creates it and installs it as the current deflector.
 */
using melvania.lib.Interfaces;
using norlania.lib.math.geom;

namespace melvania.CorrLib {
	public class FixedRayDeflector : IRayDeflector, IProjPoint, IFixedRayDeflectorSetter, IRayDeflectorSetter
	{
		public FixedRayDeflector()
		{
		}
		public void GetSinglePoint(int ax, int ay, double d, out VD3 Pts) {
			Pts = new VD3(0, 0, -d);
		}

		public void ToProj(ref VD3 pt, out VD3 res) { res = pt; }
		public void FromProj(ref VD3 prj, out VD3 pt) { pt = prj; }
		public bool QWedgesOrder(int ax, int ay, out bool unk) {
			unk = false;
			return true;
		}
		public void ToAngRI(int ax, int ay, out int dax, out int day) {
			dax = day = 0;
		}
		public void GetCanonAngles(int ax, int ay, out int dax, out int day) {
			dax = ax;
			day = ay;
		}
		public VD3  GetNorm(double z, double x, double y, double dx, double dy, out double dq) {
			dq = 0;
			return new VD3(0, 0, 1);
		}
		public VD3 BackCalc1(VD3 pt, int medpan) {
			return default(VD3);
		}
		/// <summary>
		/// Back-calculation always fails here: all outputs are zeroed and false is returned.
		/// </summary>
		public bool BackCalc(bool pass, double u, double v, double z, out double ap, out double am, out double _d) {
			ap = am = _d = 0.0;
			return false;
		}
		/// <summary>
		/// A point is valid only in front of the origin along negative Z, which is the direction
		/// the point methods produce.
		/// </summary>
		public bool GoodPoint(ref VD3 pt) {
			return pt.Z < 0;
		}
		public void Close() { }
		public int[] GetMarkerAngles() { return null; }
		public bool IsPanInverted() { return false; }
		public bool IsMirrorInverted() { return false; }

		public double VAspect() { return 1.0; }
		public double HAspect() { return 1.0; }

		public VD3 GetPointByFS(int aF, int aS, double d) {
			return new VD3(0, 0, -d);
		}
		public double GetAX() { return 0; }
		public bool HavePanZero() { return false; }
		public double GetAY() { return 0; }
		public IRayDeflector Primary() { return this; }
	}
}
