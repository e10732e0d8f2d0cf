using System;
using norlania.lib.math.geom;
namespace melvania.processing.markers.align{
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
	public class MarkerCorr{
		public const int STATUS_NOTFOUND=0;
		public const int STATUS_REJECTED=1;
		public const int STATUS_BADNORMAL=2;
		public const int STATUS_FARDIST=3;
		public const int STATUS_ACCEPTED=4;
		// Alignment states: a far marker is only given a new position (ACCEPTED), an accepted one
		// waits (NEW) until it lies close enough to be used in the fit (USED).
		public const int ACCEPTED=STATUS_FARDIST;
		public const int NEW=STATUS_ACCEPTED;
		public const int USED=5;

		public MarkerAA MBase, MGiven, MFound;	// MGiven corr to MFound
		public double dist;
		public int status;

		public void SetDist() {
			// Distance is relative to the given point's distance from origin, so a given point at
			// the origin divides by zero.
			dist=Math.Sqrt(MFound.Point3D.Dist2(MGiven.Point3D)/MGiven.Point3D.Dist2(VD3.Zero));
		}

		/// <summary>
		/// Deep-copies all three markers so names can be suffixed without touching the originals;
		/// null names stay null.
		/// </summary>
		internal MarkerCorr AddSuff(string suff) {
			var mc = new MarkerCorr();
			mc.MBase = new MarkerAA(MBase);
			mc.MBase.Name += suff;
			mc.MGiven = new MarkerAA(MGiven);
			if (MGiven.Name != null)
				mc.MGiven.Name += suff;
			mc.MFound = new MarkerAA(MFound);
			if (MFound.Name != null)
				mc.MFound.Name += suff;
			mc.dist = dist;
			mc.status = status;
			return mc;
		}
	}
}
