/*
 * Reads points one after another from a PTB file. The file has a 7-int header checked for fixed
 * values, then 12-byte records holding three little-endian signed 24-bit coordinates, each scaled
 * by the header's unit.
 */
using System;
using System.IO;
using norlania.lib.math.geom;

namespace melvania.processing.mflib.work
{
public class PTBFileRead
{
	string m_FileName;
	BinaryReader m_br;
	public PTBFileRead(string fn)
	{
		m_FileName = fn;
		m_br = new BinaryReader(new FileStream(fn,FileMode.Open,FileAccess.Read));
		int[] x = new int[7];
		for (int i=0;i<7;i++)
			x[i] = m_br.ReadInt32();
		// The top byte of the first header int is kept apart, and the low 24 bits must match the
		// signature.
		ptbformat = x[0]>>24;
		x[0] &= 0xffffff;
		if (x[0] != 0x425450 || x[1] != 0 || x[2] != 8 || x[5] != 1)
			throw new Exception("PTB header corrupted");
		OutUnit = x[4];
		NPoints = x[3];
		buf = new byte[12];
		CurPt = 0;
	}
	public void Seek(int npt)
	{
		// The header is 28 bytes and each point 12, so point 10 starts at byte 148.
		long loc = npt * 12L + 28;
		m_br.BaseStream.Seek(loc,SeekOrigin.Begin);
		CurPt = npt;
	}
	public bool GetPoint(ref VD3 res)
	{
		// Returns false once NPoints points have been read.
		if (CurPt == NPoints) return false;
		m_br.Read(buf, 0, 12);
		// The third byte is cast to sbyte to sign-extend the value; bytes 9 to 11 are not used.
		int xr = buf[0] + (buf[1] << 8) + ((sbyte)(buf[2]) << 16);
		int yr = buf[3] + (buf[4] << 8) + ((sbyte)(buf[5]) << 16);
		int zr = buf[6] + (buf[7] << 8) + ((sbyte)(buf[8]) << 16);
		res.X = xr*OutUnit;
		res.Y = yr*OutUnit;
		res.Z = zr*OutUnit;
		CurPt ++;
		return true;
	}
	public void Close()
	{
		m_br.Close();
		m_br = null;
	}
	double OutUnit;
	int ptbformat;
	public int NPoints;
	public int CurPt;
	byte[] buf;
}
}
