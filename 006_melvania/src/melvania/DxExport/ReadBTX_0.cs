/*
 * Reads a versioned binary scan file section by section and returns its points one coil (a row of
 * points) at a time, with a per-mode value in each point's extra columns. The constructor reads
 * the 256-byte header: the version, record length, field offsets and a 4×4 matrix. Callers then
 * call StartNewSect to move to each non-empty section and ReadCoil repeatedly until it returns
 * null. ReadCoil fills a large buffer with many coils at once and reports progress each time it
 * refills it. GetYSegm scans every section and calls Restart before and after, so the read
 * position is reset when it returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using melvania.lib.Gen;
using norlania.lib.math.geom;
using melvania.processing.markers.io;

namespace melvania.DxExport {
	public class ReadBTX_0 {
		/// <summary>
		/// The first section header starts at byte 256, which equals the 64 ints read into the
		/// header array.
		/// </summary>
		private const int HeadLength     = 256;
		private const int SectHeadLength = 64;

		private BinaryReader m_br;
		
		private int m_version = 0x0;
		private int m_mode    = 0x0;
		private int m_lpt     = 0x0;

		private int m_offAmp  = 0x0;
		private int m_offAdj  = 0x0;
		private int m_offRGB  = 0x0;
		private int m_offHDR  = 0x0;

		private int m_NAreas = 0x0;
		private int m_NPts   = 0x0;
		
		private double[,] m_matr = null;
		public double[,]  Matr { get { return m_matr; }}
		
		private int m_nextArea    = 0x0;
		private int m_npt         = 0x0;
		private int m_ncoil       = 0x0;
		private int m_YBC         = 0x0;
		private int m_DY          = 0x0;
		private int[,] m_pts      = null;
		
		//===============================
		public const int READBTX_AMP=0x0;
		public const int READBTX_ADJ=0x1;
		public const int READBTX_RGB=0x2;
		public const int READBTX_HDR=0x3;
		//===============================
		
		private int m_buflen   = 8*1024*1024;
		/// <summary>
		/// The coil cache. ReadCoil refills it with as many whole coils as fit.
		/// </summary>
		private byte[] m_buf   = null;
		private long m_FileLength;
		private long m_startPts = 0;

		private int m_cl0 = 0; // кеширование
		private int m_cl1 = 0;
		private int m_CurCoil = 0;
		
		public  int NCoils { get { return m_ncoil; } }
		public	int LCoil  { get { return m_npt; } }

		private int m_lastPercent = -1;

		/// <summary>
		/// Throws for version 1 files. Version 2 uses a fixed 16-byte record layout, while later
		/// versions read the record length and field offsets from the header.
		/// </summary>
		public ReadBTX_0(string fn, int _mode) {
			m_br     = new BinaryReader(new FileStream(fn, FileMode.Open, FileAccess.Read));
			m_FileLength = m_br.BaseStream.Length;
			
			m_buf    = new byte[m_buflen];

			m_mode   = _mode;
			
			//------ Head ---------
			int id2 = m_br.ReadInt32();
			// The version is the top byte of the first int.
			m_version    = id2 >> 24;
			if(m_version<2) 
				throw new Exception("BTX v1 not supported");
			
			StartReadV3();
		}
		//=========================================================
		// Для отдельных холстов
		//=========================================================
		private unsafe void StartReadV3() {
			int l = SectHeadLength;
			int[] ip = new int[l];

			// Считываем Первый Sect
			for(int c=1; c<l; c++) {
				ip[c]= m_br.ReadInt32();
			}
			m_startPts 	 = m_br.BaseStream.Position;
			m_matr       = new double[4,4];
			m_NAreas     = ip[1];
			m_NPts       = ip[2];
			
			fixed(int* sect =  ip) {
				if(m_version == 2) { 
					m_lpt = 16;
					m_offAmp = m_offAdj = 14;
					m_offRGB = m_offHDR = 0;
				} else {
					// Byte 48 of the header (int 12) holds five one-byte values: record length,
					// then the amplitude, adjusted, RGB and HDR offsets. An adjusted offset of 0
					// falls back to the amplitude offset.
					byte* sc8 = ((byte*)sect)+48;
					m_lpt    = *(sc8+0);
					m_offAmp = *(sc8+1);
					m_offAdj = *(sc8+2);
					if(m_offAdj == 0)
						m_offAdj = m_offAmp;
					m_offRGB = *(sc8+3);
					m_offHDR = *(sc8+4);
				}
			
				// The 16 doubles at header byte 64 (ints 16–47) fill the matrix row by row.
				double* d   =(double*)(((byte*)sect)+SectHeadLength);
				for(int c=0; c<16; c++)
					m_matr[c / 4, c % 4] = d[c];
			}			
			m_nextArea = 0;
		}
		public void GetYSegm(out int _MaxNY, out int _y0, out int _y1) {
			_MaxNY = _y1 = 0;
			_y0    = int.MaxValue;
			
			Restart();
			while(StartNewSect()) {
				// The last row's Y is the start plus (count − 1) steps. For YBC = 100, npt = 5 and
				// DY = 2 this gives 108. With no sections, _y0 stays int.MaxValue.
				int y1		= m_YBC + (m_npt - 1) * m_DY;
				_MaxNY		= Math.Max(_MaxNY, m_npt);
				_y0			= Math.Min(_y0,m_YBC);
				_y1			= Math.Max(_y1,y1);
			}
			Restart();
		}
		public int GetYBC(out int _dy) {
			_dy = m_DY;
			return m_YBC;
		}
		public void Restart() { 
			// Clearing npt and ncoil makes the next StartNewSect read the first section header
			// directly at byte 256.
			m_startPts = HeadLength;
			m_npt      = m_ncoil = 0x0;
			m_nextArea = 0x0;
		}
		
		public bool StartNewSect() {
			long L;
			int etal;
			int[] ip;
			
			do { 
				if(m_nextArea == m_NAreas)
					return false;
				// Следующий сектор
				L	= m_startPts + (long)m_npt * m_ncoil * m_lpt;
				etal = 16;
				if(L + etal * 4 >= m_FileLength)
					return false;

				ip  = new int[etal];
				m_br.BaseStream.Seek(L,SeekOrigin.Begin);
				{ for(int i=0; i<etal; i++)
					ip[i] = m_br.ReadInt32();
				}
				
				// Header ints: [5] is the Y step, [6] the coil count, [7] the points per coil and
				// [9] the first Y. Sections whose int [2] is 0 are skipped but still counted as
				// areas.
				m_ncoil     = ip[6];
				m_npt       = ip[7];
				m_YBC       = ip[9];
				m_DY        = ip[5];

				m_startPts  = m_br.BaseStream.Position;
				m_nextArea++;
			} while(ip[2] == 0);
			
			// Each point row holds 6 ints: the first four raw record ints, then two mode-dependent
			// values.
			m_pts   = new int[m_npt,6];
			m_cl0 = m_cl1 = m_CurCoil = 0;
			
			return true;
		}
		/// <summary>
		/// Returns the same m_pts array on every call, so its contents are overwritten by the next
		/// call. Returns null after the section's last coil.
		/// </summary>
		public unsafe int[,] ReadCoil() {
			int mln;
			
			if(m_CurCoil >= m_ncoil) 
				return null;
			if(m_CurCoil >= m_cl1) {
				int currentPercent = m_CurCoil*100 / m_ncoil;
				if(currentPercent != m_lastPercent) { 
					LogWin.Default.SetProgress(currentPercent);
					LogWin.Default.SetText("Converting PTX ("+currentPercent+"%)");
					m_lastPercent = currentPercent;
				}
				int ld    = m_lpt * m_npt; // длина строки в блоке
				// With lpt = 16 and npt = 1000, one coil is 16000 bytes and the 8 MiB buffer holds
				// 524 coils.
				int mCoil = Math.Min(m_buflen / ld, m_ncoil);
				
				m_cl0 = m_CurCoil;
				m_cl1 = Math.Min(m_cl0 + mCoil, m_ncoil);
				
				long p0    = m_startPts + (long)ld * m_cl0;
				m_br.BaseStream.Seek(p0,SeekOrigin.Begin);
				m_br.Read(m_buf,0,(m_cl1 - m_cl0) * ld);
			}
			if(m_npt > 0) {
				// Checks that the bytes this mode reads from the last point of the coil lie inside
				// the buffer, and throws otherwise.
				long first = (long)(m_CurCoil - m_cl0) * m_lpt * m_npt;
				long last  = first + (long)(m_npt - 1) * m_lpt + PointReadLength();
				if(first < 0 || last > m_buf.Length)
					throw new Exception("BTX section does not fit the read buffer");
			}
			
			fixed(byte* bp = m_buf) {
				int p0 = (m_CurCoil - m_cl0) * m_lpt * m_npt;
				for(int ip=0; ip < m_npt; ip++, p0 += m_lpt) {
					int* lp = (int*)(bp + p0);
					for(int inp = 0; inp < 4; inp++)
						m_pts[ip, inp] = lp[inp];
					// Version 2 keeps only the low 16 bits of the fourth int, since its amplitude
					// sits at byte 14 inside that int.
					if(m_version == 2)
						m_pts[ip, 3] &= 0xFFFF;

					switch(m_mode) {
						case READBTX_AMP:
							mln    = *(short*)(bp + p0 + m_offAmp);
							// Squares the 16-bit amplitude and divides by 0.8192, rounding. An
							// amplitude of 100 gives 10000 / 0.8192 + 0.5, which truncates to
							// 12207.
							m_pts[ip, 4] = (int)(mln * mln / 0.8192 + 0.5);
							break;
						case READBTX_ADJ:
							mln    = *(short*)(bp + p0 + m_offAdj);
							m_pts[ip, 4] = (int)(mln * mln / 0.8192 + 0.5);
							break;
						case READBTX_RGB:
							if(m_offRGB!=0)
								m_pts[ip, 4] = (*(int*)(bp + p0+m_offRGB)) & 0xFFFFFF;
							else if(m_offHDR!=0) {
								ushort*	RGB= (ushort*)(bp + p0+m_offHDR);
								// Packs the high byte of each of three 16-bit channels into bits
								// 0–7, 8–15 and 16–23. Without RGB or HDR fields, amplitude / 128
								// is repeated in all three bytes.
								m_pts[ip, 4] = ((*(RGB+0)) >> 8) + ((*(RGB+1)) & 0xFF00) + ((*(RGB+2)) & 0xFF00) * 256;
							} else {
								int c		= (*(short*)(bp + p0+m_offAmp)) / 128;
								m_pts[ip, 4] = c * 0x010101;
							}
							int R1	= (*(short*)(bp + p0+m_offAmp));
							// Column 5 always carries the raw amplitude in its upper 16 bits.
							m_pts[ip, 5] = R1 << 16;
							break;
						case READBTX_HDR:
							if(m_offHDR!=0) {
								m_pts[ip, 4] = *(int*)(bp + p0+m_offHDR);
								m_pts[ip, 5] = (*(int*)(bp + p0+m_offHDR+4))&0xFFFF;
							}
							else if(m_offRGB!=0) {
								m_pts[ip, 4] = (bp[p0+m_offRGB+0]<<8)|(bp[p0+m_offRGB+1]<<24);
								m_pts[ip, 5] = bp[p0+m_offRGB+2]<<8;
							} else {
								int c		= (*(short*)(bp + p0+m_offAmp)) *2;
								m_pts[ip, 4] = c * 0x10001;
								m_pts[ip, 5] = c;
							}
							int R		= (*(short*)(bp + p0+m_offAmp));
							m_pts[ip, 5] |= R << 16;
							break;
					}
				}
			}
			m_CurCoil++;
			return m_pts;
		}
		/// <summary>
		/// The bytes a record must have for this mode: at least 16, or more when a mode's field
		/// offset plus its field size reaches further.
		/// </summary>
		private int PointReadLength() {
			int n = 16;
			switch(m_mode) {
				case READBTX_AMP:
					n = Math.Max(n, m_offAmp + 2);
					break;
				case READBTX_ADJ:
					n = Math.Max(n, m_offAdj + 2);
					break;
				case READBTX_RGB:
					n = Math.Max(n, m_offAmp + 2);
					n = Math.Max(n, m_offRGB + 4);
					n = Math.Max(n, m_offHDR + 6);
					break;
				case READBTX_HDR:
					n = Math.Max(n, m_offAmp + 2);
					n = Math.Max(n, m_offRGB + 3);
					n = Math.Max(n, m_offHDR + 8);
					break;
			}
			return n;
		}
		internal void Close() {
			m_br.Close();
			m_br=null;
		}

		public static List<MarkerAA> ReadMarkersFromBTX(string fn) {
			FileStream	fs				= new FileStream(fn,FileMode.Open,FileAccess.Read);
			long total						= fs.Length;
			BinaryReader br				= new BinaryReader(fs);
			fs.Seek(56,SeekOrigin.Begin);
			// Byte 56 of the header holds a 64-bit offset to the marker block. The method returns
			// null when the offset or the record count at that offset is outside the file.
			// MarkerIO reads from just after the count.
			long pos						= br.ReadInt64();
			if(pos <= 0 || pos >= total-4) {
				fs.Close();
				return null;
			}
			fs.Seek(pos,SeekOrigin.Begin);
			int numRecords					=br.ReadInt32();
			if(numRecords<=0 || (pos+numRecords)>total) {
				fs.Close();
				return null;
			}
			
			List<MarkerAA> mas				= MarkerIO.ReadFileBin(fs);
			fs.Close();
			
			return mas;
		}
	}
}
