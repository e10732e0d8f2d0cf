using System.Collections.Generic;
using System.IO;
using norlania.lib.math;

namespace melvania.DxExport
{
	/// <summary>
	/// Reads the parts of a separated mesh from the stream's current position: the part count,
	/// then NParts mesh parts, then the texture parts. A mesh part is MESH_PART_TAG, NV, NV
	/// vertices (three floats), NF, NF triangles (three ints), NE, NE pairs (vertex index, packed
	/// normal, see NormalItem) and the id of its texture (0 for none). A texture part is
	/// TEXTURE_PART_TAG, its id, a count and that many vertex colours 0xRRGGBB.
	/// </summary>
	public class ReadSepMesh
	{
		private BinaryReader m_fp;
		private int m_nparts;
		private Dictionary<int, MemI> m_tex = new Dictionary<int, MemI>();

		public int NParts { get { return m_nparts; } }

		public ReadSepMesh(BinaryReader fp)
		{	m_fp = fp;
			m_nparts = fp.ReadInt32();
		}

		public bool GetNextMeshPart(out int NV, out MemFPT V, out int NF, out MemIF F,
			out int NE, out MemI NR, out int texlod)
		{	NV = NF = NE = texlod = 0;
			V = null; F = null; NR = null;
			if(m_fp.ReadInt32() != (int)SepMeshTags.MESH_PART_TAG)
				return false;
			NV = m_fp.ReadInt32();
			V = new MemFPT(NV);
			for(int i = 0; i < NV; i++)
				V[i] = new FPoint(m_fp.ReadSingle(), m_fp.ReadSingle(), m_fp.ReadSingle());
			NF = m_fp.ReadInt32();
			F = new MemIF(NF);
			for(int i = 0; i < NF; i++)
				F[i] = new IntFace { v1 = m_fp.ReadInt32(), v2 = m_fp.ReadInt32(), v3 = m_fp.ReadInt32() };
			NE = m_fp.ReadInt32();
			if(NE > 0)
			{	NR = new MemI(2 * NE);
				for(int i = 0; i < 2 * NE; i++)
					NR[i] = m_fp.ReadInt32();
			}
			texlod = m_fp.ReadInt32();
			return true;
		}

		/// <summary>
		/// Reads texture parts until the one with the given id; null when the stream has no such part.
		/// </summary>
		public MemI GetTexturePart(int id)
		{	MemI t;
			while(!m_tex.TryGetValue(id, out t))
			{	if(m_fp.BaseStream.Position >= m_fp.BaseStream.Length
					|| m_fp.ReadInt32() != (int)SepMeshTags.TEXTURE_PART_TAG)
					return null;
				int tid = m_fp.ReadInt32();
				int n = m_fp.ReadInt32();
				t = new MemI(n);
				for(int i = 0; i < n; i++)
					t[i] = m_fp.ReadInt32();
				m_tex[tid] = t;
			}
			return t;
		}
	}
}
