/*
 * Reads a separated mesh stream part by part into MeshPart objects holding vertices, faces,
 * optional normals and texture. Each part's texture index is kept while reading and resolved once
 * every part has been read; a part that fails to read makes the whole result null.
 */
using System.IO;
using norlania.lib.math;

namespace melvania.DxExport
{
	public class ReadSepMeshDX
	{
		public static MeshPart [] Read(BinaryReader fp) {
			MeshPart[] meshparts; int i;
			ReadSepMesh rd=new ReadSepMesh(fp);

			int [] argtexlod=new int[rd.NParts];
			meshparts=new MeshPart[rd.NParts];
			for(i=0;i<rd.NParts;i++) {
				int ne=0; MemI nr=null;
				meshparts[i]=new MeshPart();
				// Fills vertex and face arrays directly through out parameters, along with the
				// normal count, the normal pairs and the texture index.
				if(!rd.GetNextMeshPart(out meshparts[i].NV,out meshparts[i].V,
						out meshparts[i].NF,out meshparts[i].F,
						out ne,out nr,
						out argtexlod[i])) return null;
				if(nr!=null) {
					meshparts[i].Norm=new MemFPT(meshparts[i].NV);
					meshparts[i].ActiveNorm=new System.Collections.BitArray(meshparts[i].NV);
					// Vertices with no stored normal stay active; the stored pairs below switch
					// theirs off.
					for(int j=0;j<meshparts[i].NV;j++) meshparts[i].ActiveNorm[j]=true;
					for(int j=0;j<ne;j++) {
						double x,y,z;
						// Each pair in nr holds a vertex index followed by an encoded normal,
						// decoded by NormalItem.GetNormal.
						NormalItem.GetNormal(nr[2*j+1],out x,out y,out z);
						int n=nr[2*j];
						FPoint f=new FPoint(x,y,z);
						meshparts[i].Norm[n]=f;
						// but not active!
						meshparts[i].ActiveNorm[n]=false;
					}
				}

			}

			for(i=0;i<meshparts.Length;i++) {
				// A texture index of 0 or below means the part has no texture.
				meshparts[i].Tex=argtexlod[i]>0?rd.GetTexturePart(argtexlod[i]):null;
			}

			return meshparts;
		}
	}
}
