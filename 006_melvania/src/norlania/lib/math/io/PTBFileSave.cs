using System;
using System.IO;

namespace norlania.lib.math.io
{
	/// <summary>
	/// Writes a PTB point file as the PTB readers read it: seven header ints (signature 0x425450
	/// with the version in the top byte, 0, 8, the point count, the unit, 1, 0), then 12 bytes a
	/// point. Version 4: x, y, z in units, the intensity (amplitude * 65536) packed as
	/// MyMath.FUnpack15bit reads it; version 3: the colour in place of the intensity; version 70
	/// (spherical, .spt): the distance, azimuth and elevation in 32-bit angle units, and the
	/// square root of the amplitude.
	/// </summary>
	public class PTBFileSave
	{
		private readonly BinaryWriter m_bw;
		private readonly int m_unit, m_ver;
		private int m_count;

		public PTBFileSave(string fname, int unit) : this(fname, unit, false, false) { }
		public PTBFileSave(string fname, int unit, bool color) : this(fname, unit, color, false) { }
		public PTBFileSave(string fname, bool spherical) : this(fname, 1, false, spherical) { }

		private PTBFileSave(string fname, int unit, bool color, bool spherical)
		{
			m_unit = unit;
			m_ver = spherical ? 70 : color ? 3 : 4;
			m_bw = new BinaryWriter(new FileStream(fname, FileMode.Create, FileAccess.Write));
			WriteHeader();
		}

		private void WriteHeader()
		{
			foreach (int h in new int[] { 0x425450 | (m_ver << 24), 0, 8, m_count, m_unit, 1, 0 })
				m_bw.Write(h);
		}

		private void Write24(int v) { m_bw.Write((byte)v); m_bw.Write((byte)(v >> 8)); m_bw.Write((byte)(v >> 16)); }

		public void AddPoint(double x, double y, double z, int a)
		{
			if (m_ver == 70)
			{
				double r, az, el;
				MyMath.ToSphere(z, x, y, out r, out az, out el);
				m_bw.Write(MyMath.Round(r));
				Write24(MyMath.IRound(az * Const.UNITS_PER_RADIAN) >> 8);
				Write24(MyMath.IRound(el * Const.UNITS_PER_RADIAN) >> 8);
				m_bw.Write((ushort)MyMath.Round(Math.Sqrt(Math.Max(0, a) * 0.8192)));
			}
			else
			{
				Write24(MyMath.Round(x / m_unit));
				Write24(MyMath.Round(y / m_unit));
				Write24(MyMath.Round(z / m_unit));
				Write24(m_ver == 3 ? a : a < 1 ? 0 : MyMath.FPack15bitX(a));
			}
			m_count++;
		}

		/// <summary>Puts the point count into the header and closes the file.</summary>
		public void Close()
		{
			m_bw.Seek(0, SeekOrigin.Begin);
			WriteHeader();
			m_bw.Close();
		}
	}
}
