using System.IO;

namespace pts2pld
{
	/// <summary>
	/// Writes a PLD file: the header (0x01444C50 "PLD" version 1, scale, number of areas, the
	/// bounding box min/max x, y, z in output units, the output unit, amplitude and priority bits,
	/// the level factor as a double and the top level), then one block per area saved: the area,
	/// its box relative to the file's minimum, the point count and the start (in ints) of each
	/// level 0..top, the length in ints and the packed points (see SmartPackOctree).
	/// </summary>
	public class PLDFileSave
	{
		public const int Signature = 0x01444C50;
		private BinaryWriter m_bw;
		private int m_maxlev;
		private double m_cf;

		public PLDFileSave(string fn, int scale, int nAreas, int[] bbox, int outUnit,
			int ampBit, int prioBit, double cf, int maxLev)
		{	m_maxlev = maxLev;
			m_cf = cf;
			m_bw = new BinaryWriter(new FileStream(fn, FileMode.Create));
			m_bw.Write(Signature);
			m_bw.Write(scale);
			m_bw.Write(nAreas);
			foreach(int v in bbox)
				m_bw.Write(v);
			m_bw.Write(outUnit);
			m_bw.Write(ampBit);
			m_bw.Write(prioBit);
			m_bw.Write(cf);
			m_bw.Write(maxLev);
		}

		public void SaveOS(int na, OctSeq os)
		{	int lres;
			int[] npts, offsets, box;
			int[] b = os.PackBits(na, m_maxlev, m_cf, out lres, out npts, out offsets, out box);
			m_bw.Write(na);
			foreach(int v in box)
				m_bw.Write(v);
			foreach(int v in npts)
				m_bw.Write(v);
			foreach(int v in offsets)
				m_bw.Write(v);
			m_bw.Write(lres);
			for(int i = 0; i < lres; i++)
				m_bw.Write(b[i]);
		}

		public void Close()
		{	m_bw.Close();
		}
	}
}
