using System;
using System.IO;
using melvania.lib.math;
using norlania.lib.math;

namespace melvania.DxExport
{
	/// <summary>
	/// Reads a PLD file as pts2pld.PLDFileSave writes it: every level of every area, in output
	/// units times the file's unit. With 15 amplitude bits the points carry 5-bit R, G, B;
	/// otherwise the amplitude code is MyMath.FPack15bitX of the intensity (in the upper 16 bits) plus
	/// 0x400, as pts2pld.PointsFragI packs it.
	/// </summary>
	public class PLDFile : FPointAFEnumerator, IVertexEnumerator
	{
		private bool m_rgb;

		public PLDFile(string fn, double[,] matr, double scale)
		{	using(BinaryReader br = new BinaryReader(File.OpenRead(fn)))
			{	if(br.ReadInt32() != pts2pld.PLDFileSave.Signature)
					throw new Exception("PLD header corrupted");
				int sc = br.ReadInt32();
				br.ReadInt32();
				int[] bb = new int[6];
				for(int i = 0; i < 6; i++)
					bb[i] = br.ReadInt32();
				int unit = br.ReadInt32();
				int ampBit = br.ReadInt32();
				int nb = ampBit + br.ReadInt32();
				br.ReadDouble();
				int nlev = br.ReadInt32() + 1;
				m_rgb = ampBit == 15;
				while(br.BaseStream.Position < br.BaseStream.Length)
				{	for(int i = 0; i < 7; i++)
						br.ReadInt32();
					int[] npts = new int[nlev], offs = new int[nlev];
					for(int k = 0; k < nlev; k++)
						npts[k] = br.ReadInt32();
					for(int k = 0; k < nlev; k++)
						offs[k] = br.ReadInt32();
					int[] b = new int[br.ReadInt32()];
					for(int i = 0; i < b.Length; i++)
						b[i] = br.ReadInt32();
					for(int k = nlev - 1; k >= 0; k--)
					{	int[,] p = SmartPackOctree.Unpack(b, offs[k], npts[k], sc, nb);
						for(int i = 0; i < npts[k]; i++)
						{	FPointA pt = new FPointA((double)(p[i, 0] + bb[0]) * unit / scale,
								(double)(p[i, 1] + bb[2]) * unit / scale, (double)(p[i, 2] + bb[4]) * unit / scale, 0);
							int am = p[i, 3] << (15 - nb);
							if(m_rgb)
								pt.SetRGB((byte)(((am >> 10) & 31) << 3), (byte)(((am >> 5) & 31) << 3), (byte)((am & 31) << 3));
							else if(am >= 0x400)
								pt.A = (int)MyMath.FUnpack15bit(am - 0x400);
							Transform(ref pt, matr);
							AddPoint(pt);
						}
					}
				}
			}
		}

		/// <summary>
		/// Subtracts row 3 of the matrix and turns the point by its upper 3x3, as Ver3AEnum does.
		/// </summary>
		private static void Transform(ref FPointA pt, double[,] m)
		{	if(m == null)
				return;
			double x = pt.X - m[3, 0], y = pt.Y - m[3, 1], z = pt.Z - m[3, 2];
			pt.X = (float)(x * m[0, 0] + y * m[0, 1] + z * m[0, 2]);
			pt.Y = (float)(x * m[1, 0] + y * m[1, 1] + z * m[1, 2]);
			pt.Z = (float)(x * m[2, 0] + y * m[2, 1] + z * m[2, 2]);
		}

		public int Segments { get { return 1; } }
		public bool IsFirst { get { return Curr == 0; } }
		public bool HasA { get { return true; } }
		public bool HasRGB { get { return m_rgb; } }
		public int GetCount(int s) { return Count; }
		public void Free() { }
	}
}
