/*
 * Loads a mesh file, flattens every part's vertices into one integer table of x, y, z and an
 * intensity derived from the vertex colour, and serves the rows as FPointA values through its
 * enumerator members. Init fills the table; when there is more than one part, SortVert orders the
 * rows by x, then y, then z and drops repeated positions. The position starts at -1, so MoveNext
 * must run before Current returns a point.
 */
using System;

namespace melvania.DxExport
{
	/// <summary>
	/// Creates a set of points from the mesh parts. Basically sorts the
	/// points, removes the duplicates and outputs them as FPointA objects.
	/// </summary>
	public class MshPoints : IVertexEnumerator, System.Collections.IEnumerator {
		/// <summary>
		/// One row per vertex: columns 0 to 2 hold the truncated coordinates and column 3 holds the
		/// intensity on a 0..20000 scale.
		/// </summary>
		private int [,] pts;
		private int npts;
		private int ptr;

		/// <summary>
		/// Weighted sum of the low byte (0.11), middle byte (0.3) and bits from 16 up (0.59); for
		/// 0xffffff it gives 255*(0.11+0.3+0.59)=255.
		/// </summary>
		private static double RGBVal(int rgb) { return (rgb&0xff)*0.11+((rgb>>8)&0xff)*0.3+(rgb>>16)*0.59; }
		double m_scale=1;
		public MshPoints(string fn) { Init(fn,1); }
		public MshPoints(string fn,double scale) { Init(fn,scale); }
		private void Init(string fn,double scale) {
			m_scale=scale;
			System.IO.FileStream fs=new System.IO.FileStream(fn,System.IO.FileMode.Open,System.IO.FileAccess.Read);
			System.IO.BinaryReader fp=new System.IO.BinaryReader(fs);
	
			MeshPart [] mp; int totalVColor;
			ReadMeshFile.ReadMesh(fp,out mp,out totalVColor);
			fp.Close(); fs.Close();

			// A zero total colour would make the divisor below zero, so white is used in its
			// place.
			if(totalVColor==0) totalVColor=0xffffff;
			double totalVCVal=RGBVal(totalVColor);

			int totalPt=0;
			foreach(MeshPart mpart in mp) totalPt+=mpart.NV;

			pts=new int[totalPt,4];
			{
				int cNV=0;
				foreach(MeshPart mpart in mp) {
					for(int i=0;i<mpart.NV;i++) {
						// Coordinates are truncated to integers here; m_scale is applied only when
						// Current builds a point.
						pts[cNV,0]=(int)mpart.V[i].X;
						pts[cNV,1]=(int)mpart.V[i].Y;
						pts[cNV,2]=(int)mpart.V[i].Z;
                        // Without vertex colours every point gets 20000; for colour 0x808080
                        // against a white total, RGBVal is 128 and the intensity is 20000*128/255,
                        // which truncates to 10039.
                        pts[cNV,3]=mpart.VC==null?20000:(int)(20000.0*RGBVal(mpart.VC[i])/totalVCVal);
						cNV++; 
					}
				}
				// A single part keeps its file order and any repeated positions.
				if(mp.Length>1) cNV=SortVert(pts,cNV);
				npts=cNV;
				ptr=-1;
			}
		}
		/// <summary>
		/// Bottom-up merge sort on the first three columns, with run width i doubling each pass,
		/// followed by an in-place removal of duplicates; returns the number of rows kept.
		/// </summary>
		private int SortVert(int [,] pts,int np) {
			if(np<=1) return np;
			// Holds the upper run of a merge; that run is never longer than np/2 rows.
			int [,] lv=new int[np/2+1,4];
			int i,j,k,l,m,n,o,p,q;
			for(i=2;i/2<np;i*=2) {
				j=i/2; k=0;
				while(k<np) {
					l=k+j; m=k+i;
					if(l<np) {
						m=System.Math.Min(m,np);
						// save the upper half
						n=m-l;
						for(o=0;o<n;o++) for(p=0;p<4;p++)
							lv[o,p]=pts[l+o,p];
						// merge back into the pts
						q=j-1; n--; 
						// Fills from the end of the merged range, each time taking the larger tail
						// of the two runs, so the lower run can stay in place in pts.
						for(m--; n>=0; m--) {
							// The lower run is used up, so the rest of lv goes to the front; if lv
							// runs out first, the remaining lower rows are already where they
							// belong.
							if(q<0) {
								for(o=0;o<=n;o++) for(p=0;p<4;p++)
									pts[k+o,p]=lv[o,p];
								break;
							}
							if(
								pts[k+q,0]<lv[n,0]
								||
								pts[k+q,0]==lv[n,0]
								&&(pts[k+q,1]<lv[n,1]
								||pts[k+q,1]==lv[n,1]
								&&pts[k+q,2]<lv[n,2]
								)) {
								for(o=0;o<4;o++) pts[m,o]=lv[n,o];
								n--;
							} else {
								for(p=0;p<4;p++) pts[m,p]=pts[k+q,p];
								q--;
							}
						}
					}
					k+=i;
				}
			}
			// remove the duplicates
			j=1;
			// Keeps the first row of each group of equal x, y, z, including its intensity; rows
			// (1,1,1),(1,1,1),(2,0,0) compact to 2 rows.
			for(i=1;i<np;i++) {
				if(	pts[i,0]!=pts[j-1,0] ||
					pts[i,1]!=pts[j-1,1] ||
					pts[i,2]!=pts[j-1,2]) {
					if(i!=j) {
						for(int of=0;of<4;of++) pts[j,of]=pts[i,of];
					}
					j++;
				}
			}
			return j;
		}
	
		// IPointEnumerator
		new public int Count { get { return npts; } }
		new public bool HasRGB { get { return false; } }
		new public bool HasA { get { return true; } }
		new public bool IsFirst { get { return ptr==0; } }
		new public int Segments { get { return 1; } }
		new public void Free() { pts=null; }
		/// <summary>
		/// Only segment 0 exists; any s above 0 gives -1.
		/// </summary>
		public int GetCount(int s) { return s>0?-1:this.Count; }
		new public void Reset() { ptr=-1; }
		new public Object Current {
			get {
				if(ptr<0 || ptr>=npts) return null;
				// The intensity is shifted into the upper 16 bits of A, so 20000 becomes
				// 1310720000.
				return new FPointA(pts[ptr,0]*m_scale,pts[ptr,1]*m_scale,pts[ptr,2]*m_scale,pts[ptr,3]<<16);
			}
		}
		new public bool MoveNext() { ptr++; return ptr<npts; }
	}
}
