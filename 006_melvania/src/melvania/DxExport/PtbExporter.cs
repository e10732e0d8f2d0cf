/*
 * Chooses point-cloud files through file dialogs and converts point streams into text, DXF, binary
 * PTB/SPT/GPD, PTC or PLD output, picking the format from the file extension. ExportScaled opens a
 * reader for an input file and hands it to ExportTransformed. That method writes a header for the
 * format, then for each point applies the matrix and scale, adjusts intensity or colour and calls
 * the matching vertex writer, and finally writes a footer. The shared progress bar's maximum is
 * saved at the start and restored at the end, and ExportWithRGB follows the same pattern for
 * colour PTB output.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using melvania.lib.Gen;
using norlania.lib.math;
using norlania.lib.math.geom;
using norlania.lib.math.io;

namespace melvania.DxExport {
	public class PtbExporter {
		static string m_sptc=".ptc";
		static string m_smns=".mns";
		static string m_sptb=".ptb";
		static string m_sspt=".spt";
		static string m_sxyz=".xyz";
		static string m_sxyzt=".xyzt";
		static string m_sdxf=".dxf";
		static string m_spts=".pts";
		static string m_spld=".pld";
		static string m_sptx=".ptx";
		static string m_sbtx=".btx";
		static string m_sbtxv2=".btxv2";
		static string m_spif=".piff";
		static string m_sxyzrgb=".xya";
		static string m_sgpd=".gpd";
		static string m_svx=".vx";

		protected const float MK2MM=1e-3f; // millimeters to meters
		protected const float MK2M=1e-6f; // micrometers to meters

		static string m_exportPTSEx="Cyra text files(*.ptx)|*.ptx|Binary PTX files(*.btx)|*.btx";
		/// <summary>
		/// The dialogs turn the chosen filter position into a format by subtracting one, so entry
		/// n+1 in a list stands for PtsExportFormat value n.
		/// </summary>
		static string m_exportPTS=
			"Surphaser LOD binary files(*.pld)|*.pld|"+
			"Surphaser binary files(*.ptb)|*.ptb|"+
			"XYZ text files(*.xyz)|*.xyz|"+
			"XYZ RGB text files(*.xya)|*.xya|"+
			"Treemetrics text files(*.xyzt)|*.xyzt|"+
			"Geomagic text files(*.vx)|*.vx|"+
			"Geomagic Point Data binary files(*.gpd)|*.gpd|"+
			"Kubit ptc files(*.ptc)|*.ptc|"+
			"Mensi text 3D files(*.mns)|*.mns|"+
			"Cyra text files(*.pts)|*.pts|"+
			"Spherical binary files(*.spt)|*.spt|"+
			"AutoCAD Points(*.dxf)|*.dxf";		   

		static string m_importPTS=
			"Surphaser LOD binary files(*.pld)|*.pld|"+
			"Surphaser binary files(*.ptb)|*.ptb|"+
			"XYZ text files(*.xyz)|*.xyz|"+
			"XYZ RGB text files(*.xya)|*.xya|"+
			"Geomagic text files(*.vx)|*.vx|"+
			"Geomagic Point Data binary files(*.gpd)|*.gpd|"+
			"Kubit ptc files(*.ptc)|*.ptc|"+
			"Mensi text 3D files(*.mns)|*.mns|"+
			"Cyra text files(*.pts)|*.pts|"+
			"Cyra text files(*.ptx)|*.ptx|"+
			"Binary PTX files(*.btx)|*.btx|"+
			"AutoCAD Points(*.dxf)|*.dxf|"+
			"AutoCAD Lines(*.dxf)|*.dxf|"+
			"Scene Files(*.sc)|*.sc|"+
			"Treemetrics text files(*.xyzt)|*.xyzt|"+
			"Spherical binary files(*.spt)|*.spt|"+
			"Polyworks image files(*.piff)|*.piff";

		// to export
		static public string ExportFilterString() {
			return m_exportPTS;
		}

		// to import
		static public string ImportFilterString() {
			return m_importPTS;
		}

		static public string ChooseOutputFile(string fwe,ref PtsExportFormat _default) {
			return ChooseOutputFile(fwe,false,ref _default);
		}
		static public string ChooseOutputFile(string fwe,bool w_btx,ref PtsExportFormat _default) {
			using(SaveFileDialog fgl=new SaveFileDialog()) {
				fgl.AddExtension=true; fgl.Title="Choose file to export in"; fgl.Filter=m_exportPTS;
				// The twelve standard entries come first, so the PTX entry becomes filter index
				// 13, that is format value 12.
				if(w_btx) fgl.Filter+="|"+m_exportPTSEx;
				if(fwe!=null) fgl.FileName=fwe; else fgl.FileName="Cloud";
				fgl.CheckPathExists=true; fgl.OverwritePrompt=true;
				fgl.FilterIndex=(int)_default+1; fgl.RestoreDirectory=true; fgl.AddExtension=true;
				// On cancel null is returned and _default keeps its value.
				if (fgl.ShowDialog()!=System.Windows.Forms.DialogResult.OK) return null;
				_default=(PtsExportFormat)(fgl.FilterIndex-1);
				return fgl.FileName;
			}
		}

		static public string ChooseInputFile(string fwe,ref PtsExportFormat _default) {
			OpenFileDialog pF=new OpenFileDialog();
			pF.Filter=ImportFilterString();
			pF.RestoreDirectory=true;
			pF.FilterIndex=(int)_default+1;
			if(fwe!=null) pF.FileName=fwe;
			pF.AddExtension=true;
			if(pF.ShowDialog()!=System.Windows.Forms.DialogResult.OK) return null;
			_default=(PtsExportFormat)(pF.FilterIndex-1);
			return pF.FileName;
		}

		/// <summary>
		/// Coordinates are written with six fixed decimals, separated by spaces; this variant ends
		/// the line with a bare newline, while XYZTVertex uses CR LF.
		/// </summary>
		public static void XYZVertex(StreamWriter tw,ref FPoint p) {
			tw.Write(InvDouble.toString(p.X,"F6")); tw.Write(' ');
			tw.Write(InvDouble.toString(p.Y,"F6")); tw.Write(' ');
			tw.Write(InvDouble.toString(p.Z,"F6")); tw.Write('\n');
		}
		public static void XYZTVertex(StreamWriter tw,ref FPoint p) {
			tw.Write(InvDouble.toString(p.X,"F6")); tw.Write(' ');
			tw.Write(InvDouble.toString(p.Y,"F6")); tw.Write(' ');
			tw.Write(InvDouble.toString(p.Z,"F6")); tw.Write("\r\n");
		}
		public static void XYZAVertex(StreamWriter tw,ref FPointA pA) {
			FPoint p=pA.Point;
			tw.Write(InvDouble.toString(p.X,"F6")); tw.Write(' ');
			tw.Write(InvDouble.toString(p.Y,"F6")); tw.Write(' ');
			tw.Write(InvDouble.toString(p.Z,"F6")); tw.Write(' ');
			// Intensity is divided by 5 and moved down by 2048, then clamped to -2048..2047;
			// A=20000 gives 1952 and A=0 gives -2048.
			short a=(short)((short)(pA.A/5)-2048);
			if(a>2047) a=2047; else if(a<-2048) a=-2048;
			tw.Write(a.ToString());
			tw.Write("\r\n");
		}

		public static void MNSVertex(StreamWriter tw,ref FPointA pA,int _maxA) {
			FPoint p=pA.Point;
			tw.Write(InvDouble.toString(p.X,"F6")); tw.Write(' ');
			tw.Write(InvDouble.toString(p.Y,"F6")); tw.Write(' ');
			tw.Write(InvDouble.toString(p.Z,"F6")); tw.Write(' ');
			float v = pA.A; 
			if(v>_maxA) v=_maxA;
			// Intensity is clamped to _maxA and scaled to 0..255; with _maxA 20000, A=10000 gives
			// 127.5, truncated to 127.
			byte vb=(byte)(255f*((float)(v)/_maxA));
            string b = vb.ToString();
			tw.Write(b);
			tw.Write("\r\n");
		}
		public static void XYZRGBVertex(StreamWriter tw,ref FPointA pA,int _maxA) {
			FPoint p=pA.Point;
			tw.Write(InvDouble.toString(p.X,"F6")); tw.Write(' ');
			tw.Write(InvDouble.toString(p.Y,"F6")); tw.Write(' ');
			tw.Write(InvDouble.toString(p.Z,"F6")); tw.Write(' ');
			// Each channel uses the point's own colour when present, otherwise the same grey as
			// MNSVertex, written three times.
			if(pA.HasRGB) tw.Write((int)pA.R); else {
				float v=pA.A; if(v>_maxA) v=_maxA;
				byte vb=(byte)(255f*((float)(v)/_maxA));
				string b=vb.ToString();
				tw.Write(b);
			}
			tw.Write(' ');
			if(pA.HasRGB) tw.Write((int)pA.G); else {
				float v=pA.A; if(v>_maxA) v=_maxA;
				byte vb=(byte)(255f*((float)(v)/_maxA));
				string b=vb.ToString();
				tw.Write(b);
			}
			tw.Write(' ');
			if(pA.HasRGB) tw.Write((int)pA.B); else {
				float v=pA.A; if(v>_maxA) v=_maxA;
				byte vb=(byte)(255f*((float)(v)/_maxA));
				string b=vb.ToString();
				tw.Write(b);
			}
			tw.Write("\r\n");
		}

		public static void VXVertex(StreamWriter tw,ref FPointA pA,int _maxA) {
			FPoint p=pA.Point;
			tw.Write(InvDouble.toString(p.X,"F6")); tw.Write(' ');
			tw.Write(InvDouble.toString(p.Y,"F6")); tw.Write(' ');
			tw.Write(InvDouble.toString(p.Z,"F6")); tw.Write(' ');
			float v=pA.A; if(v>_maxA) v=_maxA;
			// The grey fraction 0..1 is written three times as R G B; like the coordinates, it
			// uses the invariant culture's float format.
			float vf=(float)(v/_maxA);
			string b=vf.ToString(System.Globalization.CultureInfo.InvariantCulture);
			tw.Write(b);
			tw.Write(' ');
			tw.Write(b);
			tw.Write(' ');
			tw.Write(b);
			tw.Write("\r\n");
		}

		// DXF parts
		public static void plineStart(StreamWriter tw) {
			// Group 66 set to 1 announces that vertices follow, and flag 70 set to 8 marks a 3D
			// polyline.
			tw.Write("0\nPOLYLINE\n");
			tw.Write("8\n0\n");
			tw.Write("66\n1\n");
			tw.Write("10\n0.0\n");
			tw.Write("20\n0.0\n");
			tw.Write("30\n0.0\n");
			tw.Write("70\n8\n");
		}
		public static void plineEnd(StreamWriter tw) {
			tw.Write("0\nSEQEND\n");
			tw.Write("8\n0\n");
		}
		public static void pointsEnd(StreamWriter tw) {
			tw.Write("0\nSEQEND\n");
		}
		public static void plineVertex(StreamWriter tw,ref FPoint pt) {
			tw.Write("0\nVERTEX\n");
			tw.Write("8\n0\n");
			tw.Write("10\n{0}\n",InvDouble.toString(pt.X,"F6"));
			tw.Write("20\n{0}\n",InvDouble.toString(pt.Y,"F6"));
			tw.Write("30\n{0}\n",InvDouble.toString(pt.Z,"F6"));
			// Flag 32 marks a vertex of a 3D polyline; plineEnd closes the sequence.
			tw.Write("70\n32\n");
		}
		public static void pointVertex(StreamWriter tw,ref FPoint pt) {
			tw.Write("0\nPOINT\n");
			// Points are placed on layer "1" and carry no closing SEQEND of their own.
			tw.Write("8\n1\n");
			tw.Write("10\n{0}\n",InvDouble.toString(pt.X,"F6"));
			tw.Write("20\n{0}\n",InvDouble.toString(pt.Y,"F6"));
			tw.Write("30\n{0}\n",InvDouble.toString(pt.Z,"F6"));
		}
		public static void GPDVertex(BinaryWriter bw,ref FPointA pA,int _maxA) {
			bw.Write(pA.X);
			bw.Write(pA.Y);
			bw.Write(pA.Z);
			// The grey fraction is capped at 1 and written as R, G and B after the three
			// coordinates.
			float a=(float)Math.Min((double)pA.A/_maxA,1.0);
			bw.Write(a);
			bw.Write(a);
			bw.Write(a);
		}

		public static int NumPts(string sPTB) {
			FileStream file=new System.IO.FileStream(sPTB,System.IO.FileMode.Open,System.IO.FileAccess.Read);
			BinaryReader br=new BinaryReader(file);
			int[] x=new int[7];
			// The header is seven 32-bit words; the low 24 bits of the first must match a fixed
			// signature and words 1, 2 and 5 must hold 0, 8 and 1, otherwise an exception is
			// thrown.
			for(int i=0;i<7;i++) x[i]=br.ReadInt32();
			x[0]&=0xffffff;
			if(x[0]!=0x00425350 || x[1]!=0 || x[2]!=8 || x[5]!=1)
				throw new Exception("PTB header corrupted");
			// Word 3 holds the point count.
			int np=x[3];
			br.Close(); file.Close();
			return np;
		}

		public static PtsExportFormat FormatFromFileName(string fileName) {
			// Matching is case-insensitive; ".xya" maps to XYZRGB, and any other extension is
			// logged and yields UNKNOWN.
			string ext=Path.GetExtension(fileName).ToLower();
			PtsExportFormat f=PtsExportFormat.UNKNOWN;
			if(ext==m_sptb) f=PtsExportFormat.PTB; 
			else if(ext==m_sxyz) f=PtsExportFormat.XYZ; 
			else if(ext==m_sxyzt) f=PtsExportFormat.XYZT; 
			else if(ext==m_smns) f=PtsExportFormat.MNS; 
			else if(ext==m_sxyzrgb) f=PtsExportFormat.XYZRGB; 
			else if(ext==m_svx) f=PtsExportFormat.VX; 
			else if(ext==m_sdxf) f=PtsExportFormat.DXF; 
			else if(ext==m_spts) f=PtsExportFormat.PTS; 
			else if(ext==m_spld) f=PtsExportFormat.PLD; 
			else if(ext==m_sptx) f=PtsExportFormat.PTX; 
			else if(ext==m_sbtx) f=PtsExportFormat.BTX; 
			else if(ext==m_sbtxv2) f=PtsExportFormat.BTXV2; 
			else if(ext==m_spif) f=PtsExportFormat.PIF;
			else if(ext==m_sspt) f=PtsExportFormat.SPT;
			else if(ext==m_sgpd) f=PtsExportFormat.GPD;
			else if(ext==m_sptc) f=PtsExportFormat.PTC;
			else { LogWin.Default.Log.WriteLine("Bad export format: "+ext); }
			return f;
		}

		/// <summary>
		/// converts a PTB into another format
		/// </summary>
		/// <param name="sPTB"> input file</param>
		/// <param name="sExp">file to create</param>
		/// <returns>true if all is cool</returns>
		public static bool Export(string sPTB,string sExp) { return Export(sPTB,sExp,20000); }
		public static bool Export(string sPTB,string sExp,int _maxA) { return ExportScaled(sPTB,sExp,_maxA,1); }
		public static bool ExportScaled(string sPTB,string sExp,int _maxA,double scale) {
			ILogWin pg=LogWin.Default;
			if(!File.Exists(sPTB)) { pg.Log.WriteLine("Wrong input file: "+sPTB); return false; }
			PtsExportFormat oF=FormatFromFileName(sExp);
			if(oF==PtsExportFormat.UNKNOWN) { pg.Log.WriteLine("Unknown ouput file: "+sExp); return false; }
			PtsExportFormat inF=FormatFromFileName(sPTB);
			if(inF==PtsExportFormat.UNKNOWN) { pg.Log.WriteLine("Unknown input file: "+sPTB); return false; }
			// A PTB to PTB request simply copies the file, overwriting the target, without going
			// through a reader or the scale.
			if(inF==PtsExportFormat.PTB && oF==PtsExportFormat.PTB) { File.Copy(sPTB,sExp,true); return true; }
			IVertexEnumerator ive=null;
			ive=Ver3AEnum.CreateInstance(sPTB,inF,null,1);
			if(ive==null) { pg.Log.WriteLine("Input file reader not implemented: "+sPTB); return false; }
			return Export(ive,sExp,_maxA,null,scale);
		}

		public static bool Export(IVertexEnumerator ive,string sExp) { return Export(ive,sExp,20000,(double[,])null,1); }
		public static bool Export(IVertexEnumerator ive,string sExp,Matr mtr,double scl,Bitmap _bmp,bool _bUseG) { return ExportTransformed(ive,sExp,20000,mtr,scl,_bmp,_bUseG); }
		public static bool Export(IVertexEnumerator ive,string sExp,int _maxA,double [,] _matr,double scl) { return ExportTransformed(ive,sExp,_maxA,new Matr(_matr),scl,null,false); }

		/// <summary>
		/// Picks the pixel of an equirectangular panorama that matches the point's direction;
		/// azimuth atan2(-x,-y) covers the full width and elevation maps +90°, 0° and -90° to rows
		/// 0, w/4 and w/2, clamped to the bitmap height.
		/// </summary>
		public static void SetColor(ref FPointA _pta,Bitmap _bmp,bool _useA,int _MaxA ) {
			int w=_bmp.Width,h=_bmp.Height;
			float x=_pta.X,y=_pta.Y,z=_pta.Z;
			int px=(int)(Math.Atan2(-x,-y)*w/2/Math.PI);
			int py=(int)(w/4*(1-Math.Atan(z/Math.Sqrt(x*x+y*y))*2/Math.PI));
			// With width 4000, point (1,0,0) has azimuth -π/2, so px is -1000, wrapped to 3000,
			// and py is 1000.
			if(px<0) px+=w; if(py<0) py=0; if(py>=h) py=h-1;
			Color c=_bmp.GetPixel(px,py);
			if(_useA) {
				// With _useA, red comes from the image, green from the intensity scaled to 0..255,
				// and blue is 0.
				int v=_pta.A*255/_MaxA; if(v>255) v=255; else if(v<0) v=0;
				_pta.SetRGB(c.R,(byte)v,0);
			} else  _pta.SetRGB(c.R,c.G,c.B);
		}

		public static bool ExportTransformed(IVertexEnumerator ive,string sExp,
			int _maxA,Matr mtr,double scale,Bitmap _bmp,bool _bUseG) {

			bool bTransform=!mtr.IsIdentity();

			string ext=Path.GetExtension(sExp).ToLower();
			ILogWin pg=LogWin.Default;

			PtsExportFormat oF=FormatFromFileName(sExp);
			if(oF==PtsExportFormat.UNKNOWN) return false;
			if(oF==PtsExportFormat.PTX) return true;
			// BTX, BTXV2 and PIF are read, but no writer here makes them.
			if(oF==PtsExportFormat.BTX || oF==PtsExportFormat.BTXV2 || oF==PtsExportFormat.PIF) return false;
			// PLD output is passed whole to the PLD converter and returns before the progress bar
			// is touched; the second argument is 15 for colour sources and 12 otherwise.
			if(oF==PtsExportFormat.PLD) {
				double minscale=2;
				double mindist=1e6;
				pts2pld.PointsFragI pld=new pts2pld.PointsFragI(ive,ive.HasRGB?15:12,0);

				pld.ConvertAndSave(sExp,minscale,mindist);
				return true;
			}

			StreamWriter tw=null;
			BinaryWriter bw=null;

			bool result=true;

			// The previous maximum is restored once the export finishes, whether it succeeded or
			// failed.
			int oldMax=pg.ProgressMax;
			int PROGMAX=ive.Count;
			pg.ProgressMax=ive.Count;
			pg.SetProgress(0);

			PTBFileSave pSave=null;
			POINTCLOUDIOLib.PCWritePTC pWriteA=null;
			POINTCLOUDIOLib.PCPoint pPtc=null;

			// Colour is stored in PTB output when the source has RGB or a bitmap supplies it.
			bool useC=ive.HasRGB || (_bmp!=null);
			
			try {

				// PTB, SPT and PTC have their own writers; every other format opens a text writer
				// that overwrites the target.
				switch(oF) {
					case PtsExportFormat.PTB: break;
					case PtsExportFormat.PTC: break;
					case PtsExportFormat.SPT: break;
					default: tw=new StreamWriter(sExp,false); break;
				}

				switch(oF) {
					case PtsExportFormat.PTB: pSave=new PTBFileSave(sExp,100,useC); break;
					case PtsExportFormat.SPT: pSave=new PTBFileSave(sExp,true); break;
					case PtsExportFormat.MNS: case PtsExportFormat.PTS:
						// The point count is taken from ive.Count before the loop and written as
						// the first line.
						tw.Write(PROGMAX.ToString()); tw.Write("\r\n");
						break;
					case PtsExportFormat.XYZT: tw.NewLine="\r\n"; break;
					case PtsExportFormat.DXF:
						tw.Write("999\nCreated by "+Path.GetFileNameWithoutExtension(Application.ExecutablePath)+"\n");
						tw.Write("0\nSECTION\n");
						tw.Write("2\nENTITIES\n");
						break;
					case PtsExportFormat.VX:
						tw.WriteLine("# Geomagic Studio format");
						tw.WriteLine("# New Model");
						break;
					case PtsExportFormat.PTC: {
						pWriteA=new POINTCLOUDIOLib.PCWritePTCClass(); pWriteA.OpenPTC(sExp);
						pPtc=new POINTCLOUDIOLib.PCPointClass(); pPtc.Color=POINTCLOUDIOLib.ColorMode.rgb;
						break;
					}
					case PtsExportFormat.GPD:
						// GPD is binary, so the text writer opened above is closed and the file is
						// reopened as a binary stream.
						tw.Close(); tw=null;
						bw=new BinaryWriter(new FileStream(sExp,FileMode.Create));
						bw.Write(0x445047); // "GPD\0"
						bw.Write((short)1);bw.Write(PROGMAX);bw.Write((byte)1);
						bw.Write((byte)0);bw.Write((byte)0);
						// Signature (4 bytes), version (2), count (4) and three flag bytes fill 13
						// bytes, and zeros pad the header to 32 bytes.
						for(int i=13;i<32;i++) bw.Write((byte)0);
						break;
				}

				int count=0;

				// can't use foreach (IEnumerator thing) becouse it calls things we don't have
				ive.Reset();
				while(ive.MoveNext()) {
					count++;

					FPointA pA; Object o=ive.Current;
					if(o is FPointA) {
						pA=(FPointA)o;
						// With a matrix, the point is transformed first and then scaled; otherwise
						// only the scale is applied.
						if(bTransform) {
							VD3 v=new VD3(pA.X,pA.Y,pA.Z);
							v=mtr.Apply(ref v);
							pA.X=(float)(v.X*scale);
							pA.Y=(float)(v.Y*scale);
							pA.Z=(float)(v.Z*scale);
						} else {
							pA.X*=(float)scale;
							pA.Y*=(float)scale;
							pA.Z*=(float)scale;
						}
					} else {
						FPoint p=(FPoint)o;
						VD3 v=new VD3(p.X,p.Y,p.Z);
						if(bTransform) v=mtr.Apply(ref v);
						// Plain points get intensity 10000 in the upper 16 bits (655360000), which
						// becomes 10000 after the shift below, half the default maximum.
						pA=new FPointA(
							(float)(v.X*scale),
							(float)(v.Y*scale),
							(float)(v.Z*scale),
							655360000
							);
					}
					
					// A PTB target without a bitmap keeps the shifted form, which PTBFileSave
					// receives unchanged.
					if(_bmp!=null || (oF!=PtsExportFormat.PTB && !ive.HasRGB))
						pA.A>>=16; // meaning we don't care about a

					// Runs after the shift so that _useA sees intensity on the 0.._maxA scale.
					if(_bmp!=null) SetColor(ref pA,_bmp,_bUseG,_maxA);

					switch(oF) {
						case PtsExportFormat.PTB:
						case PtsExportFormat.SPT:
							pSave.AddPoint(pA.X,pA.Y,pA.Z,useC?pA.RGB:pA.A); break;
						case PtsExportFormat.MNS: MNSVertex(tw,ref pA,_maxA); break;
						case PtsExportFormat.XYZRGB: XYZRGBVertex(tw,ref pA,_maxA); break;
						case PtsExportFormat.VX: VXVertex(tw,ref pA,_maxA); break;
						case PtsExportFormat.PTS: XYZAVertex(tw,ref pA); break;
						case PtsExportFormat.XYZ: XYZVertex(tw,ref pA.Point); break;
						case PtsExportFormat.XYZT: XYZTVertex(tw,ref pA.Point); break;
						case PtsExportFormat.DXF: pointVertex(tw,ref pA.Point); break;
						case PtsExportFormat.GPD: GPDVertex(bw,ref pA,_maxA); break;
						case PtsExportFormat.PTC: {
							pPtc.X=pA.X;pPtc.Y=pA.Y;pPtc.Z=pA.Z;
							if(ive.HasRGB) {
								pPtc.Red=pA.R;pPtc.Green=pA.G;pPtc.Blue=pA.B;
							} else {
								// Without colour, grey is 255*A/_maxA, set on all three channels.
								byte v=(byte)(255.0*pA.A/_maxA);
									pPtc.Red=pPtc.Green=pPtc.Blue=v;
							}
							pWriteA.Append(pPtc);
							break;
						}
					}
					// The progress bar is updated every 1000 points.
					if(count%1000==0) pg.SetProgress(count);
				}
				switch(oF) {
					case PtsExportFormat.PTB:
					case PtsExportFormat.SPT:
						pSave.Close();
						break;
					case PtsExportFormat.DXF:
						// Closes the ENTITIES section opened in the header and ends the DXF file.
						tw.Write("0\nENDSEC\n");
						tw.Write("0\nEOF\n");
						break;
					case PtsExportFormat.PTC: {
						pWriteA.ClosePTC(); break;
					}
				}
			} catch(Exception e) {
				result=false;
				LogWin.TraceErrorEx(e);
			}
			// The bar is pushed to full, cleared, and given its old maximum back; open writers are
			// then flushed and closed.
			pg.SetProgress(PROGMAX); pg.SetProgress(0); pg.ProgressMax=oldMax;
			if(tw!=null) { tw.Flush(); tw.Close(); }
			if(bw!=null) { bw.Flush(); bw.Close(); }
			return result;
		}

		/// <summary>
		/// Always writes a colour PTB, taking each point's colour from i2 for its unscaled,
		/// untransformed position.
		/// </summary>
		public static bool ExportWithRGB(IVertexEnumerator ive,string sExp,IPoint2ARGB i2) {
			ILogWin pg=LogWin.Default;
			bool result=true;
			int oldMax=pg.ProgressMax;
			int PROGMAX=ive.Count;
			pg.ProgressMax=ive.Count;
			pg.SetProgress(0);

			PTBFileSave pSave=null;

			try {
				pSave=new PTBFileSave(sExp,100,true);
				int count=0;
				ive.Reset();
				VD3 v=new VD3();
				while(ive.MoveNext()) {
					count++;
					FPointA pA; Object o=ive.Current;
					int a;
					if(o is FPointA) {
						pA=(FPointA)o;
						v.X=pA.X; v.Y=pA.Y; v.Z=pA.Z;
						a=i2.GetARGB(ref v);
						// The ARGB value replaces any intensity the source point carried; only its
						// RGB part is stored.
						pA=new FPointA(pA.X,pA.Y,pA.Z,a);
					} else {
						FPoint p=(FPoint)o;
						v.X=p.X; v.Y=p.Y; v.Z=p.Z;
						a=i2.GetARGB(ref v);
						pA=new FPointA(p.X,p.Y,p.Z,a);
					}
					pSave.AddPoint(pA.X,pA.Y,pA.Z,pA.RGB);
					if(count%1000==0) pg.SetProgress(count);
				}
			} catch(Exception e) {
				result=false;
				LogWin.TraceErrorEx(e);
			}
			pg.SetProgress(PROGMAX); pg.SetProgress(0); pg.ProgressMax=oldMax;
			// Closed after the try block, so a partial file is still closed when a point fails.
			if(pSave!=null) pSave.Close();
			return result;
		}
	}
}
