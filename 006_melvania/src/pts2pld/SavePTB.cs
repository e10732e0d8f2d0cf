/*
 * Writes points in the 12-byte record layout that PointsFrag reads, after a seven-int header whose
 * point count starts at 0. Records are buffered a million at a time. CloseFile flushes them and
 * writes the final count into header word 3 and the data byte length into word 6.
 */
using System;
using System.Linq;
using System.IO;
using System.Drawing.Imaging;

using melvania.DxExport;

namespace pts2pld
{
	public class SavePTB
	{ private const int LBuf = 1000000;
		private const int LPoint = 12; 
		private const int MaxCoord = (1<<23)-1; 
		private string fname;
		private FileStream fs;
		private BinaryWriter bw;

		private int OutUnit; 
		private int NPoints;
		private int SPoint;
		private byte[] RWBuf;
		public SavePTB(string tempfile, int outUnit)
		{	fname = tempfile;
			OutUnit = outUnit;
			NPoints = SPoint = 0;
			fs = new FileStream(tempfile, FileMode.Create, FileAccess.ReadWrite);
			bw = new BinaryWriter(fs);
			SaveHeader();
			RWBuf = new byte[LPoint*LBuf];
		}
		private void SaveHeader()
		{	bw.Write(0x1425450);
			bw.Write(0); // pack
			bw.Write(8);
			bw.Write(0); // count
			bw.Write(OutUnit);
			bw.Write(1);
			bw.Write(0);
		}
		private void CloseFile()
		{	SaveBuf();
			// LPoint serves here as byte offset 12, the position of header word 3.
			bw.Seek(LPoint,SeekOrigin.Begin);
			bw.Write(NPoints);
			bw.Seek(24,SeekOrigin.Begin);
			bw.Write(NPoints*LPoint);
			bw.Seek(0,SeekOrigin.End);
			bw.Close();	
			fs.Close();
		}
		private void WritePoint(int x, int y, int z, int a) 
		{	if(NPoints - SPoint == LBuf) SaveBuf();
			int v = (NPoints - SPoint)*LPoint;
			RWBuf[v] = (byte)x;
			RWBuf[v+1] = (byte)(x>>8); 
			RWBuf[v+2] = (byte)(x>>16);
			RWBuf[v+3] = (byte)y;
			RWBuf[v+4] = (byte)(y>>8);
			RWBuf[v+5] = (byte)(y>>16);
			RWBuf[v+6] = (byte)z;
			RWBuf[v+7] = (byte)(z>>8);
			RWBuf[v+8] = (byte)(z>>16);
			RWBuf[v+9] = (byte)a;
			RWBuf[v+10] = (byte)(a>>8);
			RWBuf[v+11] = (byte)(a>>16);
			++NPoints;
		}
		private void SaveBuf()
		{	bw.Write(RWBuf,0, (NPoints - SPoint)*LPoint);
			SPoint = NPoints;
		}
		public void AddPoint(double x, double y, double z, int a)
		{	int ix = (int)Math.Round(x/OutUnit);
			int iy = (int)Math.Round(y/OutUnit);
			int iz = (int)Math.Round(z/OutUnit);
			// Coordinates are rounded in OutUnit steps and clamped to ±8388607 so they fit in 24
			// signed bits: x = 1234.6 with OutUnit 10 gives 123.
			ix = Math.Max(-MaxCoord, Math.Min(MaxCoord, ix));
			iy = Math.Max(-MaxCoord, Math.Min(MaxCoord, iy));
			iz = Math.Max(-MaxCoord, Math.Min(MaxCoord, iz));
			WritePoint(ix,iy,iz,a);
		}		


	}
}
