using melvania.lib.Interfaces;
using norlania.lib.math.geom;
using norlania.lib.math;

namespace melvania.processing.mflib.common
{
	/// describe
	public class SubPicture
	{
		public GridRect Part;
		public int X0;					// shift of part  in matrix  - to make sparse
		public int Y0;

		public bool RevDir;
		public bool InvPan;
	}
}
