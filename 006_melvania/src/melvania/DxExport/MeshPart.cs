using System.Collections;
using norlania.lib.math;

namespace melvania.DxExport
{
	/// <summary>
	/// One part of a mesh: NV vertices V, NF triangles F, the vertex colours VC (0xRRGGBB, or null),
	/// the explicit normals Norm with ActiveNorm, and the part's texture Tex (null when it has
	/// none).
	/// </summary>
	public class MeshPart
	{
		public int NV;
		public MemFPT V;
		public int NF;
		public MemIF F;
		public MemI VC;
		public MemFPT Norm;
		public BitArray ActiveNorm;
		public MemI Tex;
	}
}
