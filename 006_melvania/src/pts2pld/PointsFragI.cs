/*
 * Feeds PointsFrag from an IVertexEnumerator instead of a file. Header values come from the
 * enumerator, each pass restarts it with Reset, and every vertex becomes integer coordinates plus
 * a packed amplitude. fname is the local application data folder, which serves as the prefix for
 * temp file names.
 */
using System;
using melvania.DxExport;

namespace pts2pld
{	public class PointsFragI: PointsFrag
	{	IVertexEnumerator m_ve;
		bool m_rgb;
		public PointsFragI(IVertexEnumerator ve, int ampBit, int prioBit)
		{	fname = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			m_ve = ve;
			AmpBit = ampBit;
			PrioBit = prioBit;
			ReadHeader();
		}
		protected override void ReadHeader()
		{	OutUnit = 100;
			NPoints = m_ve.Count;
			m_rgb = AmpBit == 15 && m_ve.HasRGB;
			if(NPoints == 0)
				throw new Exception("Empty iterator");
		}
		protected override void FillPC()
		{	int k = 0;
			m_ve.Reset();
			while(m_ve.MoveNext())
			{	if((++k)%LBuf == 0)
					Console.Write(".");
				IntPt pt = PointFromBuf();
				BBox[0] = Math.Min(BBox[0], pt.X);
				BBox[1] = Math.Max(BBox[1], pt.X);
				BBox[2] = Math.Min(BBox[2], pt.Y);
				BBox[3] = Math.Max(BBox[3], pt.Y);
				BBox[4] = Math.Min(BBox[4], pt.Z);
				BBox[5] = Math.Max(BBox[5], pt.Z);
				PC.AddPoint(pt.X,pt.Y,pt.Z);
			}
			Console.WriteLine("");
		}
		protected override void FillFrag(SubFile[] flies, int[] aref)
		{	m_ve.Reset();
			int k = 0;
			while(m_ve.MoveNext())
			{	if((++k)%LBuf == 0)
					Console.Write(".");
				IntPt pt = PointFromBuf();
				int na = PC.GetArea(pt.X,pt.Y,pt.Z);
				int j = 0;
				while(na >= aref[j]) j++;
				flies[j].AddPoint(pt, na);
			}
			Console.WriteLine("");
		}
		/// <summary>
		/// Reads the high 32 bits of the double (the +1 assumes little-endian), keeps the sign,
		/// exponent and top 10 mantissa bits, and removes the exponent bias. This gives about 1024
		/// × log2 v, so 2.0 gives 1024, with the result capped below 0x7c00.
		/// </summary>
		private unsafe static int FPack15bit(double v)
		{	if(v < 1.0)
				return 0;
			int* u = ((int *)&v)+1;
			return Math.Min((*u>>10)-0xffc00, 0x7c00-1);
		}

		private IntPt PointFromBuf()
		{	if(m_rgb) {
				melvania.DxExport.FPointA pa = (melvania.DxExport.FPointA)m_ve.Current;
				// The cast truncates before the integer division by 100, matching OutUnit 100.
				int x = (int)pa.X/100;
				int y = (int)pa.Y/100;
				int z = (int)pa.Z/100;
				// Packs 5 bits per channel as R<<10 | G<<5 | B: 255, 128, 0 gives 31744 + 512 =
				// 32256.
				int a = (pa.R/8)<<5;
				a = (a+pa.G/8)<<5;
				a = (a+pa.B/8);
				return new IntPt(x,y,z,a);
			} else if(m_ve.HasA) {
				melvania.DxExport.FPointA pa = (melvania.DxExport.FPointA)m_ve.Current;
				int x = (int)pa.X/100;
				int y = (int)pa.Y/100;
				int z = (int)pa.Z/100;
				int a = FPack15bit(pa.A) + 0x400;
				return new IntPt(x,y,z,a);
			} else {
				melvania.DxExport.FPoint p = (melvania.DxExport.FPoint)m_ve.Current;
				int x = (int)p.X/100;
				int y = (int)p.Y/100;
				int z = (int)p.Z/100;
				int a = FPack15bit(10000.0) + 0x400;
				return new IntPt(x,y,z,a);
			}
		}


	}
}
