using System.IO;
using norlania.lib.math;

namespace melvania.DxExport
{
	/// <summary>
	/// Reads a mesh file: either a separated mesh (SEP_MESH_TAG, the mesh colour 0xRRGGBB, then
	/// what ReadSepMesh reads; a part's texture gives its vertex colours), or the plain mesh that
	/// MeshConverter.SaveMesh writes (NV, 4*NF, the vertices, and per triangle v3 v2 v1 and the
	/// float -1).
	/// </summary>
	public class ReadMeshFile
	{
		public static bool ReadMesh(BinaryReader fp, out MeshPart[] parts, out int RGB)
		{	parts = null;
			RGB = 0;
			int tag = fp.ReadInt32();
			if(tag == (int)SepMeshTags.SEP_MESH_TAG)
			{	RGB = fp.ReadInt32();
				parts = ReadSepMeshDX.Read(fp);
				if(parts == null)
					return false;
				foreach(MeshPart mp in parts)
					mp.VC = mp.Tex;
				return true;
			}
			MeshPart p = new MeshPart();
			p.NV = tag;
			p.NF = fp.ReadInt32() >> 2;
			p.V = new MemFPT(p.NV);
			for(int i = 0; i < p.NV; i++)
				p.V[i] = new FPoint(fp.ReadSingle(), fp.ReadSingle(), fp.ReadSingle());
			p.F = new MemIF(p.NF);
			for(int i = 0; i < p.NF; i++)
			{	int v3 = fp.ReadInt32(), v2 = fp.ReadInt32(), v1 = fp.ReadInt32();
				fp.ReadSingle();
				p.F[i] = new IntFace { v1 = v1, v2 = v2, v3 = v3 };
			}
			parts = new MeshPart[] { p };
			return true;
		}
	}
}
