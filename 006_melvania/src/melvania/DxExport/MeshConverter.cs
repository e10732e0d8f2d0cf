/*
 * Converts a stored mesh file into one of several export formats (Open Inventor binary, DXF, OBJ,
 * plain binary mesh, XYZ point lists or STL). Save reads the first mesh part through ReadMeshFile,
 * divides every vertex by the scale factor, and hands the vertices, triangle list and optional
 * per-vertex colours to the writer for the chosen MeshType. ExportMeshFromFile chooses that
 * MeshType from the output file's extension. The binary Inventor writer builds its output from
 * small helpers that reverse each int's and float's in-memory byte order and pad strings to
 * four-byte boundaries.
 */
using System;

using System.IO;
using norlania.lib.math.geom;
using norlania.lib.math;


namespace melvania.DxExport {
	public partial class MeshConverter {

		public static float GetScale(MeshType mt) {
			return mt==MeshType.PLAIN ? 1F : 1000; 
		}		
		/// <summary>
		/// Returns false only when the mesh read fails; once the data is loaded every branch
		/// returns true. Only the first part's vertices, triangles and colours are exported, and
		/// the colour read from the file is not passed to any writer.
		/// </summary>
		public static bool Save(string fnIn, string fnOut, MeshType mt, double scale, bool usecolor) {
			float kScale       = (float)scale;
				
			int NV             = 0;
			int LFC            = 0;
			MemFPT         X   = null;
			MemIF       FC     = null;
			MemI           VC = null;
			int RGB            = 0x808080;
			bool bOk           = false;
			
			MeshPart[] MPs     = null;
			// The input is fully read and closed before any output file is opened, so fnIn and
			// fnOut may name the same file.
			Stream MyStream    = File.OpenRead(fnIn);
			BinaryReader fs    = new BinaryReader(MyStream);
			
			bOk = ReadMeshFile.ReadMesh(fs,out MPs,out RGB);
			fs.Close();
			MyStream.Close();

			// bOk is checked before the first part is dereferenced, so a failed read returns false.
			if(!bOk)
				return bOk;
			NV                 = MPs[0].NV;
			X                  = MPs[0].V;
			VC                 = MPs[0].VC;
			LFC                = MPs[0].NF;
			FC                 = MPs[0].F;
			
			// Scaling divides rather than multiplies: with scale 1000, a vertex at (1500, 0, -250)
			// is written as (1.5, 0, -0.25). The points are replaced in the container taken from
			// the first part.
			for(int i=0; i<NV; i++)
					X[i] = new FPoint(X[i].X/kScale,X[i].Y/kScale,X[i].Z/kScale);
			// Any MeshType without its own case, including IV, falls to the binary Inventor writer
			// with a fixed grey material.
			switch(mt){
				case MeshType.PLAIN:
					SaveMesh(fnOut,NV,X,LFC,FC);
					return true;
				case MeshType.XYZ:
					SaveXYZ	(fnOut,NV,X,LFC,FC);
					return true;
				case MeshType.XYZA:
					SaveXYZA(fnOut,NV,X,LFC,FC,VC);
					return true;
				case MeshType.OBJ:
					SaveOBJ(fnOut, NV, X, LFC, FC,usecolor ? VC : null);
					return true;
				case MeshType.DXF:
					SaveDXF (fnOut, NV, X, LFC, FC);
					return true;
				case MeshType.STL:
					SaveBinSTL(fnOut,NV,X,LFC,FC,VC);
					return true;

				default:
					SaveBinaryIV(fnOut,NV,X,LFC,FC,0x00C6C6C6,VC);
					return true;
			}	
		}
		/// <summary>
		/// Each char is cut to its low byte, so only single-byte characters come through unchanged.
		/// </summary>
		private static void WriteString(BinaryWriter bw,string str) {
			for(int i = 0; i < str.Length; i++) 
				bw.Write((byte)str[i]);
		}
        /// <summary>
        /// The node tree is a Separator with ShapeHints, a single-colour Material, then an inner
        /// Separator holding one IndexedFaceSet. Each nested value is written through the
        /// IVBinPrint helpers, so every int and float comes out byte-reversed and every string is
        /// padded to a multiple of four bytes.
        /// </summary>
        public static void SaveBinaryIV(string name, int NV, MemFPT X, int LFC, MemIF FC, int rgb, MemI VC) {
            FileStream pFile = File.Open(name, FileMode.Create);
			BinaryWriter bw  = new BinaryWriter(pFile);
			WriteString(bw,"#Inventor V2.1 binary  \n");
			IVBinPrintString(bw,"Separator");
			IVBinPrintInt(bw,2);
				IVBinPrintInt(bw,00); //  int field_num = 0
				IVBinPrintInt(bw,3);  //  int field_num = 3
				IVBinPrintString(bw,"ShapeHints");  //  char* name; len=10;
				IVBinPrintInt(bw,00);	//	int field_num = 0;
				IVBinPrintInt(bw,3);	//  int field_num = 3
					IVBinPrintString(bw,"vertexOrdering"); //SFEnum vertexOrdering = CLOCKWISE;
					IVBinPrintString(bw,"CLOCKWISE");// char* val; len=9
					IVBinPrintInt(bw,00);
					IVBinPrintString(bw,"shapeType"); // SFEnum shapeType = SOLID;
					IVBinPrintString(bw,"SOLID");     //char* val; len=5
					IVBinPrintInt(bw,00);
					IVBinPrintString(bw,"faceType");  //SFEnum faceType = CONVEX;
					IVBinPrintString(bw,"CONVEX");    // char* val len = 6
					IVBinPrintInt(bw,00);
			IVBinPrintString(bw,"Material");
			IVBinPrintInt(bw,00); // 0
			IVBinPrintInt(bw,01); // 1
				IVBinPrintString(bw,"diffuseColor");   //MFColor diffuseColor;
				IVBinPrintInt(bw,01);    //int num=1;
				    IVBinPrintRGB(bw,rgb); //float[3]
				IVBinPrintInt(bw,00); // 0
			
			IVBinPrintString(bw,"Separator");
		    IVBinPrintInt(bw,2); // NONE-READ FLAG = 2;
				IVBinPrintInt(bw,00); // 0x00000000
				IVBinPrintInt(bw,01); // 1
			
				IVBinPrintString(bw,"IndexedFaceSet");
			    IVBinPrintInt(bw,00); // 0x00000000
				IVBinPrintInt(bw,02); // 2
                IVBinPrintString(bw, "vertexProperty");
                IVBinPrintString(bw, "VertexProperty");
                IVBinPrintInt(bw, 00);//0
                // The VertexProperty node has one field (vertex) without colours, or three
                // (vertex, orderedRGBA, materialBinding) with them.
                IVBinPrintInt(bw, (VC == null) ? 1 : 3);//number of entries

                IVBinPrintString(bw, "vertex");
                IVBinPrintInt(bw, NV); //size
                // The count is the number of floats, 3 per vertex, written as X, Y, Z in order.
                IVBinPrintFloatArray(bw, X, 3 * NV);
                IVBinPrintInt(bw, 0);
                if (VC != null) {
                    IVBinPrintString(bw, "orderedRGBA");
                    IVBinPrintInt(bw, NV);//size
                    // A colour of 0x112233 becomes 0x112233FF. It is shifted up one byte, and 0xFF
                    // fills the lowest byte.
                    for (int i = 0; i < NV; i++)
                        IVBinPrintInt(bw, (VC[i] << 8) | 0xFF);//ABGR
                    IVBinPrintInt(bw, 0);

                    IVBinPrintString(bw, "materialBinding");
                    IVBinPrintString(bw, "PER_VERTEX_INDEXED");
                    IVBinPrintInt(bw, 0);
                }

                IVBinPrintInt(bw, 0);
                IVBinPrintString(bw, "coordIndex");
                // Each triangle takes four entries, its three indices plus the -1 that ends a
                // face, so 10 triangles give a size of 40.
                IVBinPrintInt(bw, LFC * 4);//size

                for (int fi=0; fi<LFC; ++fi) { 
                    IVBinPrintInt(bw, FC[fi].v1);
                    IVBinPrintInt(bw, FC[fi].v2);
                    IVBinPrintInt(bw, FC[fi].v3);
                    IVBinPrintInt(bw, (-1));
                }
                IVBinPrintInt(bw,0);
				  
			bw.Close();
			pFile.Close();
		}
		private static byte GetRValue(int rgb) {
			return (byte)(rgb);
		}
		private static byte GetGValue(int rgb) {
			return (byte)(rgb>>8);
		}
		private static byte GetBValue(int rgb) {
			return (byte)(rgb>>16);
		}
		/// <summary>
		/// Each channel maps from 0–255 to 0–1. The low byte is written first, then bits 8–15, then
		/// bits 16–23. For the default 0x00C6C6C6 each channel is 198/255, about 0.776.
		/// </summary>
		private static void IVBinPrintRGB(BinaryWriter f, int rgb) {
			IVBinPrintFloat(f,((float)(GetRValue(rgb) & 0xFF)) / 255.0F);
			IVBinPrintFloat(f,((float)(GetGValue(rgb) & 0xFF)) / 255.0F);
			IVBinPrintFloat(f,((float)(GetBValue(rgb) & 0xFF)) / 255.0F);
		}
		/// <summary>
		/// Writes the float's four bytes in reverse of their memory order, which on a little-endian
		/// host puts them in big-endian order.
		/// </summary>
		private unsafe static void IVBinPrintFloat(BinaryWriter f, float x) {
			byte[] bytes = new byte[4];
			
			byte[] bytef = new byte[4];
			fixed(byte* ptr = bytef) {
				*((float*)ptr) = x;
			
				bytes[0] = ptr[3];
				bytes[1] = ptr[2];
				bytes[2] = ptr[1];
				bytes[3] = ptr[0];
			}
			f.Write(bytes);
		
		}

		/// <summary>
		/// Writes the length as an int, the characters, then zero bytes up to a four-byte boundary.
		/// "SOLID" takes 4 + 5 + 3 = 12 bytes, and "Separator" takes 4 + 9 + 3 = 16.
		/// </summary>
		private static void IVBinPrintString(BinaryWriter f, string s) {
			int l  = s.Length;
			int al = l % 4;
			
			IVBinPrintInt(f,l);
			WriteString(f,s);
			if(al>0) { 
				byte[] ns = new byte[4 - al];
				f.Write(ns);
			}
		}
		/// <summary>
		/// Float i is the component i % 3 of vertex i / 3, so l must be 3 * NV. All bytes are
		/// reversed into one buffer and written in a single call.
		/// </summary>
		private unsafe static void IVBinPrintFloatArray(BinaryWriter f, MemFPT x, int l) {
			byte[] bytef = new byte[4];
			byte[] bytes = new byte[4 * l];
			
			fixed(byte* ptr = bytef,ptr2 = bytes) {
				for(int i=0; i<l; i++) {
					int comp = i % 3;
					int num  = i / 3;
					switch(comp) {
						case 0:*((float*)ptr) = x[num].X; break;
						case 1:*((float*)ptr) = x[num].Y; break;
						default:*((float*)ptr) = x[num].Z; break;
					}
					ptr2[4*i+0] = ptr[3];
					ptr2[4*i+1] = ptr[2];
					ptr2[4*i+2] = ptr[1];
					ptr2[4*i+3] = ptr[0];
				}
			}
			
			f.Write(bytes);

		}
		/// <summary>
		/// Same byte reversal as IVBinPrintFloat, applied to an int.
		/// </summary>
		private unsafe static void IVBinPrintInt(BinaryWriter f, int x) {
			byte[] bytes = new byte[4];
			
			byte[] bytei = new byte[4];
			fixed(byte* ptr = bytei) {
				*((int*)ptr)=x;
			}
			bytes[0] = bytei[3];
			bytes[1] = bytei[2];
			bytes[2] = bytei[1];
			bytes[3] = bytei[0];
			f.Write(bytes);
		}
		
		//===========================================================
		public static void SaveDXF(string fn, int NV, MemFPT X, int LFC, MemIF FC) {
			// Each triangle becomes one 3DFACE entity between the fixed header and footer.
			StreamWriter fdxf = new StreamWriter(fn,false);
			
			SaveDXFHeader(fdxf);
			for(int i= 0; i < LFC; i++) {
				int p1	= FC[i].v1;
				int p2	= FC[i].v2;
				int p3	= FC[i].v3;
				// Swapping the first two indices reverses the triangle's winding. The third corner
				// is repeated as the fourth, because a 3DFACE always carries four corners.
				SaveDXF3DFace(fdxf,X,p2,p1,p3,p3); // на сцене ось Y вниз - отражаем относительно ZOX			
			}
			SaveDXFFooter(fdxf);
			
			fdxf.Close();
		}
		//================= DXF ====================
		private static void SaveDXFHeader(StreamWriter f) {
			// Writes the DXF group-code/value pairs for the header variables and one table each
			// for line type, layer L1, text style and UCS, then opens the ENTITIES section that
			// the faces go into.
			f.Write("999\n");
			f.Write("Generated by SurphModeller 1.10.19\n");

			f.Write("0\n");
			f.Write("SECTION\n");
			f.Write("2\n");
			f.Write("HEADER\n");		  
			f.Write("9\n");
			f.Write("$ACADVER\n");
			f.Write("1\n");
			f.Write("AC1008\n");
			
			f.Write("9\n");
			f.Write("$UCSORG\n");
			f.Write("10\n");
			f.Write("0.0\n");
			f.Write("20\n");
			f.Write("0.0\n");
			f.Write("30\n");
			f.Write("0.0\n");
			
			f.Write("9\n");
			f.Write("$UCSXDIR\n");
			f.Write("10\n");
			f.Write("1.0\n");
			f.Write("20\n");
			f.Write("0.0\n");
			f.Write("30\n");
			f.Write("0.0\n");
			
			f.Write("9\n");
			f.Write("$TILEMODE\n");
			f.Write("70\n");
			f.Write("1\n");
			
			f.Write("9\n");
			f.Write("$UCSYDIR\n");
			f.Write("10\n");
			f.Write("0.0\n");
			f.Write("20\n");
			f.Write("1.0\n");
			f.Write("30\n");
			f.Write("0.0\n");
			
			f.Write("9\n");
			f.Write("$EXTMIN\n");
			f.Write("10\n");
			f.Write("0.000000\n");
			f.Write("20\n");
			f.Write("0.000000\n");
			f.Write("30\n");
			f.Write("0.000000\n");

			f.Write("9\n");
			f.Write("$EXTMAX\n");
			f.Write("10\n");
			f.Write("1.000000\n");
			f.Write("20\n");
			f.Write("1.000000\n");
			f.Write("30\n");
			f.Write("1.000000\n");
			
			f.Write("0\n");
			f.Write("ENDSEC\n");

			f.Write("0\n");
			f.Write("SECTION\n");
			f.Write("2\n");
			f.Write("TABLES\n");
			f.Write("0\n");
			f.Write("TABLE\n");
			f.Write("2\n");
			f.Write("LTYPE\n");
			f.Write("70\n");
			f.Write("1\n");
			f.Write("0\n");
			f.Write("LTYPE\n");
			f.Write("2\n");
			f.Write("CONTINUOUS\n");
			f.Write("70\n");
			f.Write("64\n");
			f.Write("3\n");
			f.Write("Solid line\n");
			f.Write("72\n");
			f.Write("65\n");
			f.Write("73\n");
			f.Write("0\n");
			f.Write("40\n");
			f.Write("0.0\n");
			f.Write("0\n");
			f.Write("ENDTAB\n");

			f.Write("0\n");
			f.Write("TABLE\n");
			f.Write("2\n");
			f.Write("LAYER\n");
			f.Write("70\n");
			f.Write("1\n");
			f.Write("0\n");
			f.Write("LAYER\n");
			f.Write("2\n");
			f.Write("L1\n");
			f.Write("70\n");
			f.Write("0\n");
			f.Write("62\n");
			f.Write("7\n");
			f.Write("6\n");
			f.Write("CONTINUOUS\n");
			f.Write("0\n");
			f.Write("ENDTAB\n");

			f.Write("0\n");
			f.Write("TABLE\n");
			f.Write("2\n");
			f.Write("STYLE\n");
			f.Write("70\n");
			f.Write("1\n");
			f.Write("0\n");
			f.Write("STYLE\n");
			f.Write("2\n");
			f.Write("STANDARD\n");
			f.Write("70\n");
			f.Write("0\n");
			f.Write("40\n");
			f.Write("0.0\n");
			f.Write("41\n");
			f.Write("1.0\n");
			f.Write("50\n");
			f.Write("0.0\n");
			f.Write("71\n");
			f.Write("0\n");
			f.Write("42\n");
			f.Write("0.2\n");
			f.Write("3\n");
			f.Write("txt\n");
			f.Write("4\n");
			f.Write("1\n");
			f.Write("0\n");
			f.Write("ENDTAB\n");

			f.Write("0\n");
			f.Write("TABLE\n");
			f.Write("2\n");
			f.Write("UCS\n");
			f.Write("70\n");
			f.Write("0\n");
			f.Write("0\n");
			f.Write("ENDTAB\n");

			f.Write("0\n");
			f.Write("ENDSEC\n");

			f.Write("0\n");
			f.Write("SECTION\n");
			f.Write("2\n");
			f.Write("ENTITIES\n");
		}
		/// <summary>
		/// Axes are remapped per corner. Group codes 1x get the point's Z, 2x get X and 3x get Y,
		/// for corners 0–3 (codes 10–13, 20–23, 30–33).
		/// </summary>
		private static void SaveDXF3DFace(StreamWriter f,MemFPT X, int p1, int p2, int p3, int p4) {
			f.Write("0\n3DFACE\n");
			f.Write("10\n{0:r}\n",X[p1].Z);
			f.Write("20\n{0:r}\n",X[p1].X);
			f.Write("30\n{0:r}\n",X[p1].Y);
			f.Write("11\n{0:r}\n",X[p2].Z);
			f.Write("21\n{0:r}\n",X[p2].X);
			f.Write("31\n{0:r}\n",X[p2].Y);			
			f.Write("12\n{0:r}\n",X[p3].Z);
			f.Write("22\n{0:r}\n",X[p3].X);
			f.Write("32\n{0:r}\n",X[p3].Y);
			f.Write("13\n{0:r}\n",X[p4].Z);
			f.Write("23\n{0:r}\n",X[p4].X);
			f.Write("33\n{0:r}\n",X[p4].Y);
			f.Write("8\nL1\n");

			f.Write("70\n8\n");
		}
		private static void SaveDXFFooter(StreamWriter f) {
			f.Write("0\nENDSEC\n");
			f.Write("0\nEOF\n");
		}

		//========================================	
		public static void SaveMesh(string fn, int NV, MemFPT X, int LFC, MemIF FC) {
			// The layout is the vertex count, the face-entry count, X/Y/Z floats for every element
			// of X, then four values per triangle with the indices in reverse order (v3, v2, v1)
			// followed by a -1.
			FileStream pFile = File.Open(fn, FileMode.Create);
			BinaryWriter bw  = new BinaryWriter(pFile);
			bw.Write(NV);
			// LFC << 2 is LFC * 4, matching the four values written per triangle.
			bw.Write(LFC<<2);
			
			for(int i=0; i<X.Length; i++) {
				bw.Write(X[i].X);
				bw.Write(X[i].Y);
				bw.Write(X[i].Z);
			}
			for(int i=0; i<LFC; i++) {
				bw.Write(FC[i].v3);
				bw.Write(FC[i].v2);
				bw.Write(FC[i].v1);
				bw.Write(-1F);
			}
			bw.Close();
			pFile.Close();

		}
		/// <summary>
		/// Writes the round-trip form of val. A trailing fraction of zeros and a bare dot are
		/// dropped only when the text has a dot and no exponent. "1.50" becomes "1.5", while "100"
		/// keeps its zeros.
		/// </summary>
		private static void SaveNumber(StreamWriter sw,float val, string str) {
			string st = val.ToString("r");
			if(st.ToUpper().IndexOf("E") < 0 && st.IndexOf(".")>=0) {
				st = st.TrimEnd('0');
				st = st.TrimEnd('.');
			}
			sw.Write(st);
			sw.Write(str);
		}		
		/// <summary>
		/// Takes R from bits 16–23, G from 8–15 and B from 0–7, each as a decimal followed by a
		/// space. 0x808080 gives "128 128 128 ".
		/// </summary>
		private static void SaveRGB(StreamWriter sw,int val, string str) {
			int R = (val & 0xFF0000) >> 16;
			int G = (val	& 0x00FF00) >> 8;
			int B = (val	& 0x0000FF);
			sw.Write(R.ToString());
			sw.Write(' ');
			sw.Write(G.ToString());
			sw.Write(' ');
			sw.Write(B.ToString());
			sw.Write(' ');
			sw.Write(str);
		}		
		
		public static void SaveXYZ(string fn, int NV, MemFPT X, int LFC,MemIF FC) {
			StreamWriter fobj = new StreamWriter(fn,false);
			
			// Writes one "x y z" line per vertex. The face arguments are not used.
			for(int i= 0; i < NV; i++) {
				SaveNumber(fobj,X[i].X," ");
				SaveNumber(fobj,X[i].Y," ");
				SaveNumber(fobj,X[i].Z,"\n");
			}
			fobj.Close();
		}

		public static void SaveXYZA(string fn, int NV, MemFPT X, int LFC, MemIF FC, MemI VC) {
			StreamWriter fobj = new StreamWriter(fn,false);
			
			for(int i= 0; i < NV; i++) {
				SaveNumber(fobj,X[i].X," ");
				SaveNumber(fobj,X[i].Y," ");
				SaveNumber(fobj,X[i].Z," ");
				// Vertices without a colour array get mid-grey 0x808080.
				SaveRGB(fobj,VC != null ? VC[i] : 0x808080,"\n");
			}
			fobj.Close();
		}
		//========================================	
		public static void SaveOBJ(string fn, int NV, MemFPT X, int LFC, MemIF FC, MemI VC) {
			// The group line includes the output path as given. Each vertex line carries three
			// coordinates, or six numbers when colours are given.
			StreamWriter fobj = new StreamWriter(fn,false);
			
			fobj.Write("g "+fn+" Generated by SurphModeller 1.00\n");
			if (VC == null) {
				for (int i = 0; i < NV; i++) {
					fobj.Write("v ");
					SaveNumber(fobj, X[i].X, " ");
					SaveNumber(fobj, X[i].Y, " ");
					SaveNumber(fobj, X[i].Z, "\n");
				}
			} else {
				for (int i = 0; i < NV; i++) {
					fobj.Write("v ");
					SaveNumber(fobj, X[i].X, " ");
					SaveNumber(fobj, X[i].Y, " ");
					SaveNumber(fobj, X[i].Z, " ");
					// Colour channels are written as whole numbers 0–255 (R from bits 16–23, then
					// G, then B), not scaled to 0–1.
					SaveNumber(fobj, (((VC[i]) >> 16) & 0xFF), " ");
					SaveNumber(fobj, (((VC[i]) >> 8) & 0xFF), " ");
					SaveNumber(fobj, ((VC[i]) & 0xFF), "\n");
				}
			}
			fobj.Write("# {0} verticies\n",NV);
			for(int i= 0; i < LFC; i++) {
				int p1	= FC[i].v1;
				int p2	= FC[i].v2;
				int p3	= FC[i].v3;
				// Indices are shifted by one because OBJ faces count vertices from 1, and writing
				// v1, v3, v2 reverses the triangle's winding.
				fobj.Write("f {0} {1} {2}\n",p1+1,p3+1,p2+1);
			}
			fobj.Close();
		}
		#region nested classes + consts
		/// <summary>
		/// Picks the output format from the target's extension and forwards to MeshConverter.Save.
		/// Unmatched extensions export as Inventor binary.
		/// </summary>
		public sealed class ExportMeshFromFile	{
			public static void Save(string fnFrom, string fnTo,double scale) {
				Save(fnFrom,fnTo,scale,false);
			}

			public static void Save(string fnFrom, string fnTo,double scale,bool usecolor) {
				MeshType mt = MeshType.IV;
				// The extension keeps its dot and is lower-cased, so ".STL" and ".stl" both match
				// "stl". "xya" selects the coloured point list.
				string fntoLWR		= Path.GetExtension(fnTo).ToLower();
				if(fntoLWR.EndsWith("stl"))
					mt = MeshType.STL;
				else if(fntoLWR.EndsWith("obj"))
					mt = MeshType.OBJ;
				else if(fntoLWR.EndsWith("dxf"))
					mt = MeshType.DXF;
				else if(fntoLWR.EndsWith("xyz"))
					mt = MeshType.XYZ;
				else if(fntoLWR.EndsWith("xya"))
					mt = MeshType.XYZA;

				MeshConverter.Save(fnFrom,fnTo,mt,scale,usecolor);
			}
		}

		
		#endregion
	}
}
