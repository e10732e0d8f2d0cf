/*
 * Shared types for Direct3D mesh export: a coloured vertex layout, an enumerator over vertices
 * grouped in segments with an optional matrix, mesh type names and tag constants.
 */
using System.Collections;
using System.Drawing;
using Microsoft.DirectX.Direct3D;

using norlania.lib.math.geom;
using melvania.GB.Ray;

#pragma warning disable 472
#pragma warning disable 1591
#pragma warning disable 252

namespace melvania.DxExport
{
	public delegate void NewSegment(ArrayList avd3);

	struct PositionColored
	{
		public float X, Y, Z;
		public int Color;
		/// <summary>
		/// Position | Diffuse tells Direct3D to read three floats and then one colour, which
		/// matches the field order above, so the fields must stay in this order.
		/// </summary>
		public const VertexFormats Format = VertexFormats.Position | VertexFormats.Diffuse;
	}

	public interface IVertexEnumerator : IEnumerator
	{
		int GetCount(int s);
		int Segments { get; }
		bool IsFirst { get; }
		bool HasA { get; }
		bool HasRGB { get; }
		int Count { get; }
		void Free();
	}
	public interface IVertexEnumeratorEx : IVertexEnumerator  //IEnumerator with matrix trans
	{
		Matr Matrix { get; }
	}

	public enum MeshType { PLAIN, STL, OBJ, DXF, XYZ, XYZA, IV, PTB, PTS }

	public enum SepMeshTags
	{
		SEP_MESH_TAG = 0x348534D,
		TEXTURE_PART_TAG = 1,
		MESH_PART_TAG = 2,
		SPHERICAL_TEXTURE = 0x485053
	}
}
