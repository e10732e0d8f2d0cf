/*
 * Converts a point source into a PLD file in two passes over the points. The first pass records
 * the bounding box and fills a PointCount octree, whose Close splits space into numbered areas,
 * and consecutive area ids are then grouped into batches. The second pass writes each point to its
 * batch's SubFile temp file. Each batch in turn is then loaded into an OctSeq, sorted and saved
 * area by area through PLDFileSave.
 */
using System;
using System.Linq;
using System.IO;

namespace pts2pld
{
    public class PointsFrag
    {	protected const int LBuf = 1000000;
		protected const int LPoint = 12; 
		protected const int MaxCoord = (1<<23)-1; 
		/// <summary>
		/// Point data starts after the seven 4-byte header ints: 7 × 4 = 28 bytes.
		/// </summary>
		protected const int PTBStart = 28;
		protected string fname;
		private PDBFile br;
		private int ptbformat;

		protected int OutUnit; 
		protected int AmpBit;
		protected int PrioBit;
		protected int NAreas;
		protected PointCount PC;
		protected AmpPicture AP;

		public int NPoints;
		protected int[] BBox;
		protected byte[] RWBuf;

		protected PointsFrag()
		{}
        public PointsFrag(string fn, int ampBit, int prioBit)
        {	fname = fn;
			AmpBit = ampBit;
			PrioBit = prioBit;
			br = new PDBFile(fn);
			if(!br.Open())
				throw new Exception("ptb file not found");
			ReadHeader();
        }
		protected virtual void ReadHeader()
		{   var w = new int[7];
			br.ReadBuf(0,w,7);
			ptbformat = w[0] >> 24;
			w[0] &= 0xffffff;
			// The top byte of the first word is the format code used by PointFromBuf; the rest of
			// that word and words 1, 2 and 5 must hold fixed values.
			if(w[0] != 0x425450 || w[1] != 0 || w[2] != 8 || w[5]!=1)
				throw new Exception("ptb header corrupted");
			OutUnit = w[4];
			NPoints = w[3];
			if(NPoints == 0)
				throw new Exception(string.Format("Empty PTB file {0}", fname));
		}
		protected virtual void FillPC()
		{	int k = 0;
			while(k < NPoints)
			{	int m = Math.Min(NPoints - k, LBuf);
				br.ReadBuf(PTBStart+k*LPoint, RWBuf, m*LPoint);
				Console.Write(".");
				for(int i = 0; i < m; i++)
				{	var pt = PointFromBuf(i);
	            		BBox[0] = Math.Min(BBox[0], pt.X);
						BBox[1] = Math.Max(BBox[1], pt.X);
						BBox[2] = Math.Min(BBox[2], pt.Y);
						BBox[3] = Math.Max(BBox[3], pt.Y);
						BBox[4] = Math.Min(BBox[4], pt.Z);
						BBox[5] = Math.Max(BBox[5], pt.Z);
					PC.AddPoint(pt.X,pt.Y,pt.Z);
				}
				k += m;
			}
			Console.WriteLine("");
		}

		protected virtual void FillFrag(SubFile[] flies, int[] aref)
		{	int k = 0;
			while(k < NPoints)
			{	int m = Math.Min(NPoints - k, LBuf);
				br.ReadBuf(PTBStart+k*LPoint, RWBuf, m*LPoint);
				Console.Write(".");
				for(int i = 0; i<m; i++)
				{	var pt = PointFromBuf(i);
					int na = PC.GetArea(pt.X,pt.Y,pt.Z);
					int j = 0;
					while(na >= aref[j]) j++;
					// The raw record is passed so its coordinate bytes are copied as they are,
					// while the amplitude is replaced by the converted value.
					flies[j].AddPoint(RWBuf, i*LPoint, pt.A, na);
				}
				k += m;
			}
			Console.WriteLine("");
		}
		protected virtual IntPt PointFromBuf(int p)
		{	p *= LPoint;
			// Each field is 24-bit little-endian with its sign taken from the top byte: bytes 00
			// 00 FF read as -65536.
			int x = RWBuf[p] + (RWBuf[p+1] << 8) + ((sbyte)RWBuf[p+2] << 16);
			int y = RWBuf[p+3] + (RWBuf[p+4] << 8) + ((sbyte)RWBuf[p+5] << 16);
			int z = RWBuf[p+6] + (RWBuf[p+7] << 8) + ((sbyte)RWBuf[p+8] << 16);
			int a = RWBuf[p+9] + (RWBuf[p+10] << 8) + ((sbyte)RWBuf[p+11] << 16);
			// convert to new format

			if(ptbformat == 0)
				a = (a+2048)*5;
			// Format 2 keeps the raw amplitude and format 4 adds 1024 to nonzero values. Other
			// formats turn nonzero values into (log2 a + 17) × 1024, so 1024 becomes 27648, and
			// format 0 is shifted and scaled before that.
			if(ptbformat != 2)
				if(ptbformat == 4)	// sdpack	a+1024
					a = (a==0)? 0: a+1024;
				else
					a = (a==0)? 0: (int)((Math.Log(a,2)+17)*1024);

			return new IntPt(x,y,z,a);
		}
		protected void ImproveBBox(int scale)
		{	int off = 1 << scale;
			BBox[0] = PowDiv(BBox[1]-off, BBox[0]);
			BBox[2] = PowDiv(BBox[3]-off,BBox[2]);
			BBox[4] = PowDiv(BBox[5]-off,BBox[4]);
		}
		/// <summary>
		/// Clears bits of b from the lowest upward while the result stays at least a, and returns 0
		/// when a ≤ 0 ≤ b. ImproveBBox uses it to pull each minimum down, but no lower than max -
		/// 2^scale: min 1000, max 1100 and scale 7 give 992.
		/// </summary>
		protected int PowDiv(int a, int b) 
		{	if(a<=0 && b>=0) return 0;
			if(a == b) return a;
			int x = 1;
			while(true)
			{ int k = b&~x;
				if(k<a) return b;
				b = k;
				x <<= 1;
			}
		}
	
		public virtual void ConvertAndSave(string s, double cf, double maxdist)
		{	if(cf <= 1)
				cf = 2;
			if(br != null)
				RWBuf = new byte[LPoint*LBuf];
			BBox = new int[6];
			BBox[0] = BBox[2] = BBox[4] = Int32.MaxValue;
			BBox[1] = BBox[3] = BBox[5] = Int32.MinValue;
			PC = new PointCount(10, 23);
			Console.WriteLine("Collect points. NP={0}",NPoints);
			FillPC();
			AP = null;
			// The volume limit is 1% of the points, capped at 100000: 5,000,000 points give
			// 50,000.
			PC.Close(Math.Min(NPoints/100, 100000));
			Console.WriteLine("PointCount: {0} items filled",PC.NItems);
			NAreas = PC.NAreas;
			var lim = PC.ASize;
			int MAX_LP = 6000000;
			// This is computed in long so NPoints × 3 cannot overflow int.
			int MAX_LPP = (int)(NPoints*3L/MAX_LP+1);
			int[] art = new int[MAX_LPP];
			int i0 = 0, j = 0;
			// Groups consecutive areas so each batch sums to at most MAX_LP points, or holds one
			// larger area alone; art[j] is the batch's exclusive end. Sizes {4M, 3M, 7M, 1M} give
			// ends 1, 2, 3 and 4.
			for(int i = 0; i < NAreas; )
			{	if(lim[i] > MAX_LP)
				{	art[j++] = ++i;
					continue;
				}
				int s1 = 0;
				int k;
				for(k=i; k < NAreas; k++)
				{	s1 += lim[k];
					if(s1 > MAX_LP)
						break;
				}
				art[j++] = k;
				i = k;
			}
			SubFile[] flies = new SubFile[j];
			for(int i = 0; i < j; i++)
				flies[i] = new SubFile(fname+"!"+i+".tmp");
			FillFrag(flies, art);
			// ORing the extents keeps the highest bit of the largest one, so 2^oS covers every
			// axis: extents 300 and 700 give 956 and oS = 10.
			int x = (BBox[1]-BBox[0]) | (BBox[3]-BBox[2]) | (BBox[5]-BBox[4]);
			int oS = 0;
			while((1<<oS) < x)
				oS++;
			ImproveBBox(oS);
			Console.WriteLine("Scale={0}", oS);
			OctSeq os = new OctSeq(MAX_LP+LBuf, oS, AmpBit+PrioBit);
			// The result is truncated: maxdist 10000, OutUnit 100 and cf 2 give log2 100 ≈ 6.64,
			// so D0 = 6.
			int D0 = (int)(Math.Log(maxdist/OutUnit, cf));
			PLDFileSave PS = new PLDFileSave(s, oS, NAreas, BBox, OutUnit, AmpBit, PrioBit, cf, D0);
			i0 = 0;
			for(int ii = 0; ii < j; ii++)
			{	int i1 = art[ii];
				Console.WriteLine("K={0}, M={1}",i0,i1);
				os.Init();
				flies[ii].Rewind();
				IntPt pt;
				for(;;)
				{	pt = default(IntPt);
					int na = flies[ii].NextPoint(ref pt);
					if(na < 0)
						break;
					else if(na < i0 || na >= i1)
					{	Console.WriteLine("na={0},ii={1}", na, ii);
						continue;
					}
					int x1 = pt.X;
					int y1 = pt.Y;
					int z1 = pt.Z;
					int am = pt.A;
					try
					{
						// Subtracting the box minimum makes coordinates nonnegative, and a point
						// whose Add throws is logged and dropped.
						os.Add(x1-BBox[0], y1-BBox[2], z1-BBox[4], (short)am, (short)na);
					}
					catch(Exception err)
					{	Console.WriteLine("{0}",err.Message);
					}
				}
				flies[ii].Close();
				DateTime d = DateTime.Now;
				long t0 = d.Ticks;
				os.Sort();
				Console.WriteLine("Sort:{0:0.000}sec",(DateTime.Now.Ticks-t0)/1e7);
				for(int na=i0; na < i1; na++)
					PS.SaveOS(na,os);
				i0 = i1;
			}
			PS.Close();
			if(br != null)
				br.Close();
		}
	}
	class PDBFile
	{	string m_fn;
		FileStream m_fs;
		int m_offset;
		public PDBFile(string fn)
		{	m_fn = fn;
		}
		public bool qExists() { return File.Exists(m_fn); }
		public void Close() { m_fs.Close(); }
		public bool Open()
		{	if(!qExists()) return false;
			m_fs  = new FileStream(m_fn, FileMode.Open, FileAccess.Read);
			m_offset = 0;
			return true;
		}
		/// <summary>
		/// m_offset tracks the stream position, so back-to-back reads need no seek, and any seek is
		/// taken relative to it.
		/// </summary>
		public bool ReadBuf(int offset, int[] buf, int len)
		{	if(offset != m_offset)
			{	m_fs.Seek(offset-m_offset,SeekOrigin.Current);
				m_offset = offset;
			}
			BinaryReader br = new BinaryReader(m_fs);
			try {
				for(int i = 0; i < len; i++)
				{	buf[i] = br.ReadInt32(); m_offset += 4;
				}
			}
            catch(Exception err)
            {	melvania.lib.Gen.LogWin.TraceError(err); 
				       return false;              
            }
			return true;
		}
		public bool ReadBuf(int offset, byte[] buf, int len)	// ptb: len == x*12
		{	if(offset != m_offset)
			{	m_fs.Seek(offset-m_offset,SeekOrigin.Current);
				m_offset = offset;
			}
			int t = m_fs.Read(buf, 0, len);
			m_offset += t;
			return t == len;
		}
	}
	public class SubFile
	{	const int LBuf = 100000;	
		const int LPoint = 12;
		string name;
		int NPoints;
		int SPoint;
		int ptr;
		AreaMap map;
		FileStream fs;
		byte[] rwBuf;
		public SubFile(string _name)
		{	name = _name;
			fs = new FileStream(name, FileMode.Create, FileAccess.ReadWrite);
			NPoints = 0;
			map = new AreaMap(10000);
			rwBuf = new byte[LPoint*LBuf];
		}
		public void AddPoint(byte[] RWBuf, int ind, int amp, int area)
		{	if(NPoints == SPoint+LBuf) SaveBuf();
			int p = (NPoints-SPoint)*LPoint;
			// Copies the nine coordinate bytes and writes the amplitude into the last three.
			for(int k=0; k < 9; k++)
				rwBuf[p+k] = RWBuf[ind+k];
			rwBuf[p+LPoint-3] = (byte)amp;
			rwBuf[p+LPoint-2] = (byte)(amp>>8);
			rwBuf[p+LPoint-1] = (byte)(amp>>16);
			map.AddPoint(area);
			++NPoints;
		}
		public void AddPoint(IntPt P, int area)
		{	if(NPoints == SPoint+LBuf) SaveBuf();
			int p = (NPoints-SPoint)*LPoint;
			int v = 0;
			rwBuf[p+v++] = (byte)P.X;
			rwBuf[p+v++] = (byte)(P.X>>8);
			rwBuf[p+v++] = (byte)(P.X>>16);
			rwBuf[p+v++] = (byte)P.Y;
			rwBuf[p+v++] = (byte)(P.Y>>8);
			rwBuf[p+v++] = (byte)(P.Y>>16);
			rwBuf[p+v++] = (byte)P.Z;
			rwBuf[p+v++] = (byte)(P.Z>>8);
			rwBuf[p+v++] = (byte)(P.Z>>16);
			rwBuf[p+v++] = (byte)P.A;
			rwBuf[p+v++] = (byte)(P.A>>8);
			rwBuf[p+v++] = (byte)(P.A>>16);
			map.AddPoint(area);
			++NPoints;
		}
		private void SaveBuf()
		{	fs.Write(rwBuf,0,(NPoints - SPoint)*LPoint);
			SPoint = NPoints;
		}
		public void Rewind()
		{	SaveBuf();
			fs.Seek(0,SeekOrigin.Begin);
			SPoint = ptr = 0;
			map.Rewind();
			fs.Read(rwBuf, 0, Math.Min(LBuf,NPoints)*LPoint);
		}
		public int NextPoint(ref IntPt res)
		{	if(ptr+SPoint == NPoints)
				return -1;
			if(ptr == LBuf)
			{	SPoint += ptr;
				fs.Read(rwBuf, 0, Math.Min(LBuf,NPoints-SPoint)*LPoint);
				ptr = 0;
			}
			int p = ptr*LPoint;
			++ptr;
			int x = rwBuf[p] + (rwBuf[p+1] << 8) + ((sbyte)rwBuf[p+2] << 16);
			int y = rwBuf[p+3] + (rwBuf[p+4] << 8) + ((sbyte)rwBuf[p+5] << 16);
			int z = rwBuf[p+6] + (rwBuf[p+7] << 8) + ((sbyte)rwBuf[p+8] << 16);
			int a = rwBuf[p+9] + (rwBuf[p+10] << 8) + ((sbyte)rwBuf[p+11] << 16);
			res = new IntPt(x,y,z,a);
			// The AreaMap was filled in the same order as the records, so NextArea gives this
			// point's area.
			return map.NextArea();
		}

		public void Close()
		{	fs.Close();
			File.Delete(name);
		}
	}
}
