/*
 * Writes scan sections read from a BTX file either as a text point grid (SavePTX) or as a
 * BWPointFile scene (SaveTZS), both behind IMFSavePTX. A caller opens a section with SetSize, adds
 * one coil per AddCoil, then calls CloseSect where present and Close. Abort deletes a partly
 * written file. FillFromBTX drives this order and, in merged mode, places all sections in one
 * grid, padded with filler points and separated by empty coils. Both writers count real and filler
 * points and log the totals at the end.
 */
using System;
using System.IO;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.lib.Gen;
using Brimeto.BWPointFile;

namespace melvania.DxExport {
	public class SavePTX
		: IMFSavePTX {

		string m_fn;
		StreamWriter m_sw = null;

		/// <summary>
		/// Byte offset of the current section's coil count, kept so that CloseSect can overwrite
		/// it.
		/// </summary>
		long m_ncpos = 0;
		int m_ncoil;
		int m_npt;
		bool m_writing;
		int m_nc;
		double m_scale;
		int m_MaxAmp;
		double[,] m_matr;
		string m_form;
		bool m_append;
		/// <summary>
		/// True when the previous coil had no nonzero intensity; used to drop repeated empty coils.
		/// </summary>
		bool m_lastEmpty;

		int m_OutPts = 0;
		int m_OutFillers = 0;

		string m_ff1 = "F4";

		public SavePTX(string fn, double scale, int _maxAmp, double[,] matr, bool append) {
			m_fn = fn;
			m_writing = false;
			m_nc = 0;

			m_scale = scale;
			m_MaxAmp = _maxAmp;
			m_matr = matr;
			m_append = append;

			// Decimal places grow as the scale gets finer: scale 0.001 gives log10(400) = 2.6, so
			// F2; scale 1e-5 gives F4; scales of 0.4 or more give F0.
			m_ff1 = "F" + Math.Max(0, (int)Math.Log10(0.4/scale));
			m_form = "{0:" + m_ff1 + "} {1:" + m_ff1 + "} {2:" + m_ff1 + "} {3:F4}";
		}

		/// <summary>
		/// Deletes the file if Close was never reached.
		/// </summary>
		~SavePTX() {
			Abort();
		}

		/// <summary>
		/// Picks SaveTZS when the output name ends in "tzs" in any letter case, and SavePTX
		/// otherwise; it always runs in merged mode.
		/// </summary>
		static public void ConvertFromBTX(string outname, string fname, 
			double[,] matr, double scale, int _maxAmp, int mode
			) {
			IMFSavePTX tgt = null;
			if(outname.ToLower().EndsWith("tzs"))
				tgt = new SaveTZS(outname, scale, _maxAmp, matr);
			else {
				tgt = new SavePTX(outname, scale, _maxAmp, matr, false);
			}
			tgt.FillFromBTX(fname, mode, false);
		}

		/// <summary>
		/// The writer is opened on the first call only, and it is flushed before the offset is read
		/// so that m_ncpos is the true file position. The coil count is padded to six characters so
		/// that CloseSect can overwrite it in place.
		/// </summary>
		public void SetSize(int ncoil, int npt, double[,] M) {
			double[,] matrOut = MMul(M, m_matr);

			m_ncoil = ncoil;
			m_npt = npt;
			if(!m_writing) {
				m_sw = new StreamWriter(m_fn, m_append);
				m_sw.NewLine = "\r\n";
				m_writing = true;
			}
			m_sw.Flush ();
			m_ncpos = m_sw.BaseStream.Position;

			string ss = (m_ncoil + "      ").Substring(0, 6);
			m_sw.WriteLine(ss);
			m_sw.WriteLine(m_npt);

			// With no matrix at all, an identity header is written.
			if (matrOut == null) {
				m_sw.WriteLine("0 0 0");
				m_sw.WriteLine("1 0 0");
				m_sw.WriteLine("0 1 0");
				m_sw.WriteLine("0 0 1");
				m_sw.WriteLine("1 0 0 0");
				m_sw.WriteLine("0 1 0 0");
				m_sw.WriteLine("0 0 1 0");
				m_sw.WriteLine("0 0 0 1");
			}
			else {
				string[,] ss4 = new string[4, 4];
				for (int n = 0; n < 4; n++) {
					for (int i = 0; i < 4; i++) {
						// Only the translation row (row 3, columns 0-2) is multiplied by m_scale,
						// in line with the point scaling. Example: with m_scale 0.001 a
						// translation of 5000 is written as 5.000000.
						double k = n	== 3	&& i != 3	? m_scale : 1;
						ss4[n, i] = InvDouble.toString(matrOut[n, i]*k, "F6");
					}
				}
				// Translation first, then the three rotation rows, then the full 4x4 matrix row by
				// row.
				m_sw.WriteLine("{0} {1} {2}", ss4[3, 0], ss4[3, 1], ss4[3, 2]);
				m_sw.WriteLine("{0} {1} {2}", ss4[0, 0], ss4[0, 1], ss4[0, 2]);
				m_sw.WriteLine("{0} {1} {2}", ss4[1, 0], ss4[1, 1], ss4[1, 2]);
				m_sw.WriteLine("{0} {1} {2}", ss4[2, 0], ss4[2, 1], ss4[2, 2]);

				m_sw.WriteLine("{0} {1} {2} {3}", ss4[0, 0], ss4[0, 1], ss4[0, 2], ss4[0, 3]);
				m_sw.WriteLine("{0} {1} {2} {3}", ss4[1, 0], ss4[1, 1], ss4[1, 2], ss4[1, 3]);
				m_sw.WriteLine("{0} {1} {2} {3}", ss4[2, 0], ss4[2, 1], ss4[2, 2], ss4[2, 3]);
				m_sw.WriteLine("{0} {1} {2} {3}", ss4[3, 0], ss4[3, 1], ss4[3, 2], ss4[3, 3]);
			}
			m_nc = 0;
			m_lastEmpty = false;
		}

		/// <summary>
		/// A null factor leaves the other unchanged, so the product is null only when both are
		/// null.
		/// </summary>
		double[,] MMul(double[,] M1, double[,] M2) {
			if(M1 == null)
				return M2;
			if(M2 == null)
				return M1;
			return (new Matr(M1) * new Matr(M2)).ToDouble();
		}

		/// <summary>
		/// A coil is empty when the low 16 bits of column 3 are zero for every point; a null pts
		/// with _len 0 is always empty. An empty coil right after another is dropped, so runs of
		/// separator coils collapse to one.
		/// </summary>
		public void AddCoil(int[,] pts, int mode, int _before, int _len) {
			bool bEmp = true;
			for(int i = 0; i < _len; i++)
				if((pts[i, 3] & 0xFFFF) != 0) {
					bEmp = false;
					break;
				}
			string filler = "";
			switch(mode) {
				case 0:
				case 1:
					filler = "0 0 0 0";
					break;
				case 2:
				case 3:
					filler = "0 0 0 0 0 0 0";
					break;
			}

			if(bEmp && m_lastEmpty)
				return;
			m_lastEmpty = bEmp;

			// Slots outside [_before, _before + _len) get the filler line. Example: m_npt 10,
			// _before 3, _len 5 writes fillers at slots 0-2 and 8-9, and points 0-4 at slots 3-7.
			for(int i = 0; i < m_npt; i++) {
				int j = i - _before;
				if(j < 0 || j >= _len) {
					m_sw.WriteLine(filler);
					continue;
				}
				double x = pts[j, 0];
				double y = pts[j, 1];
				double z = pts[j, 2];

				string s1 = "0";
				switch(mode) {
					case 0:
					case 1:
						// Column 4 has 16 fraction bits; it is normalised by m_MaxAmp and capped
						// at 1. Example: 50*65536 with m_MaxAmp 100 gives 0.5000.
						double d = pts[j, 4]/65536.0;
						d = d >= m_MaxAmp	
							? 1	
							: d/m_MaxAmp;
						if(d != 0)
							s1 = InvDouble.toString(d, "F4");
						break;
					// Column 5's upper 16 bits over 0x7FFF are written first, then three bytes of
					// column 4; mode 3 takes bits 8-15 and 24-31 of column 4 and bits 8-15 of
					// column 5.
					case 2:
						int a = pts[j, 4];
						int b = pts[j, 5] >> 16;
						s1 = string.Format("{3:F4} {0} {1} {2}", a & 0xFF, (a >> 8) & 0xFF, (a >> 16) & 0xFF,
							b/(double)0x7FFF);
						break;
					case 3:
						int p = pts[j, 4];
						int q = pts[j, 5];
						s1 = string.Format("{3:F4} {0} {1} {2}", (p >> 8) & 0xFF, (p >> 24) & 0xFF, (q >> 8) & 0xFF,
							(q >> 16)/(double)0x7FFF);
						break;
				}
				// A point at the origin keeps literal zero coordinates and counts as a filler;
				// other points are scaled by m_scale.
				if(x == 0 && y == 0 && z == 0) {	// filler
					s1 = "0 0 0 " + s1;
					if(s1 != "0")
						m_OutFillers++;
				} else {
					m_OutPts++;
					x *= m_scale;
					y *= m_scale;
					z *= m_scale;
					s1 = x.ToString(m_ff1) + ' ' + y.ToString(m_ff1) + ' ' + z.ToString(m_ff1) + ' ' + s1;
				}
				// Formatting follows the current culture, so commas become dots.
				m_sw.WriteLine(s1.Replace(',', '.'));
			}
			m_nc ++;
		}

		/// <summary>
		/// The count is patched only when the number of coils written differs from the count given
		/// to SetSize. In merged mode SetSize gets 0, so any written coil triggers the patch.
		/// </summary>
		public void CloseSect() {
			// Only the six-byte count field is rewritten. The StreamWriter was flushed before the
			// header, so the base stream position matches the recorded offset; it is flushed again
			// so that no buffered line lands after the rewrite.
			if(m_nc != m_ncoil) {				
				m_sw.Flush();
				string ss = (m_nc + "      ").Substring(0, 6);
				byte [] b = new byte[6];
				for(int i=0; i<6;i++)
					b[i] = (byte)ss[i];
				m_sw.BaseStream.Seek(m_ncpos, SeekOrigin.Begin);
				m_sw.BaseStream.Write(b, 0, 6);
				m_sw.BaseStream.Seek(0, SeekOrigin.End);
			}
		}

		/// <summary>
		/// m_sw is cleared before closing so that Abort, or the finalizer, does not delete the
		/// finished file.
		/// </summary>
		public void Close() {
			StreamWriter tmp = m_sw;
			m_sw = null;
			tmp.Close();
		}

		/// <summary>
		/// With qsep, each BTX section gets its own header and CloseSect. Otherwise one header with
		/// mc points per coil, taken from GetYSegm, covers every section, and the count is patched
		/// once at the end.
		/// </summary>
		public void FillFromBTX(string fn, int mode, bool qsep) {
			var btx = new ReadBTX_0(fn, mode);
			if(qsep) {
				while(btx.StartNewSect()) {
					int ncoil = btx.NCoils;
					int lcoil = btx.LCoil;
					SetSize(ncoil, lcoil, btx.Matr);
					for(int j = 0; j < ncoil; j++) {
						int[,] pts = btx.ReadCoil();
						AddCoil(pts, mode, 0, lcoil);
					}
					CloseSect();
				}
			} else {
				int mc, xmin, xmax;
				btx.GetYSegm(out mc, out xmin, out xmax);
				SetSize(0, mc, btx.Matr);
				bool sem = false;
				while(btx.StartNewSect()) {
					if(sem)
						for(int i = 0; i < 8; i++)
							AddCoil(null, mode, 0, 0);
					sem = true;

					int ncoil = btx.NCoils;
					int lcoil = btx.LCoil;
					int ybc, n2;
					int n1 = btx.GetYBC(out ybc);
					n2 = n1 + ybc*(lcoil - 1);
					n1 = Math.Max(n1 - xmin, 0);
					n2 = Math.Max(xmax - n2, 0);
					// nb shares the mc - lcoil spare slots in proportion to the gap before this
					// section's span. Example: mc 100, lcoil 80, a leading gap of 30 and a
					// trailing gap of 10 give nb = 30/40*20 = 15.
					int nb = lcoil == mc || n1+n2 == 0
						? 0
						: (int)(n1/(double)(n1+n2)*(mc-lcoil));
					for(int j = 0; j < ncoil; j++) {
						int[,] pts = btx.ReadCoil();
						AddCoil(pts, mode, nb, lcoil);
					}
				}
				CloseSect();
			}
			btx.Close();
			Close();

			LogWin.Default.LogEx.WriteLine("Output: {0} Points, {1} Fillers", m_OutPts, m_OutFillers);
		}

		public void Abort() {
			if(m_sw != null) {
				m_sw.Close();
				File.Delete(m_fn);
			}
		}

	}

	/// <summary>
	/// SetSize ignores M; the constructor's matrix is applied to each point in AddCoil.
	/// </summary>
	public class SaveTZS : IMFSavePTX {
		string m_fn;
		BWPointFile m_sw = null;

		int m_ncoil;
		int m_npt;
		ushort m_nc;
		double m_scale;
		int m_MaxAmp;
		double[,] m_matr;

		IntensityPoint[] aPoint;
		int m_OutPts = 0;
		int m_OutFillers = 0;
		public SaveTZS(string fn, double _scale, int _MaxAmp, double[,] _matr) {
			m_fn = fn;
			m_scale = _scale;
			m_MaxAmp = _MaxAmp;
			m_matr = _matr;
		}

		public void SetSize(int ncoil, int npt, double[,] M) {
			m_ncoil = ncoil;
			m_npt = npt;
			aPoint = new IntensityPoint[m_npt];
			m_sw = new BWPointFile();
			// A scale below 2e-6 sets the dense flag of CreateScene.
			bool dense = m_scale < 2e-6;

			m_sw.CreateScene(m_fn, m_ncoil, m_npt, dense, true);
			
			m_nc = 0;
		}

		public void AddCoil(int[,] pts, int mode, int _before, int _len) {
			// Slots are stored in reverse order (k = m_npt - 1 - i). Coordinates are scaled and
			// then multiplied as a row vector by the matrix, whose translation row is scaled as
			// well.
			for(ushort i = 0; i < m_npt; i++) {
				int k = m_npt - 1 - i;
				int j = i - _before;
				if(j < 0 || j >= _len) {
					aPoint[k].x = 0;
					aPoint[k].y = 0;
					aPoint[k].z = 0;
					aPoint[k].intensity = 0;
					continue;
				}
				double x = pts[j, 0]*m_scale;
				double y = pts[j, 1]*m_scale;
				double z = pts[j, 2]*m_scale;
				double xc, yc, zc;
				if(m_matr != null) {
					xc = x*m_matr[0, 0] + y*m_matr[1, 0] + z*m_matr[2, 0] + m_matr[3, 0]*m_scale;
					yc = x*m_matr[0, 1] + y*m_matr[1, 1] + z*m_matr[2, 1] + m_matr[3, 1]*m_scale;
					zc = x*m_matr[0, 2] + y*m_matr[1, 2] + z*m_matr[2, 2] + m_matr[3, 2]*m_scale;
					x = xc;
					y = yc;
					z = zc;
				}

				aPoint[k].x = x;
				aPoint[k].y = y;
				aPoint[k].z = z;

				int ampl = pts[j, 4];
				// Intensity is the integer quotient ampl / m_MaxAmp capped at 65535. A point at
				// the origin with nonzero amplitude counts as a filler.
				aPoint[k].intensity = (ushort)Math.Min(ushort.MaxValue, ampl/m_MaxAmp);
				if(ampl != 0) {
					if(x == 0 && y == 0 && z == 0)
						m_OutFillers++;
					else
						m_OutPts++;
				}
			}
			m_sw.PutColumn(m_nc, aPoint);
			m_nc ++;
		}

		public void Close() {
			m_sw.CloseScene();
		}

		public void Abort() {
			if(m_sw != null) {
				m_sw.CloseScene();
				File.Delete(m_fn);
			}
		}

		public void FillFromBTX(string fn, int mode, bool qsep) {
			var btx = new ReadBTX_0(fn, mode);

			// A first pass sizes the scene: each section adds its coils plus eight separators, and
			// the start value of -8 removes the separator before the first section. Example:
			// sections of 10 and 20 coils give -8 + 18 + 28 = 38 columns. Restart rewinds the
			// reader, and every separator call writes a column here.
			int ncol = -8;
			while(btx.StartNewSect()) {
				ncol += btx.NCoils + 8;
			}
			btx.Restart();
			int mc, xmin, xmax;
			btx.GetYSegm(out mc, out xmin, out xmax);
			SetSize(ncol, mc, null);
			bool sem = false;
			while(btx.StartNewSect()) {
				if(sem)
					for(int i = 0; i < 8; i++)
						AddCoil(null, mode, 0, 0);
				sem = true;

				int ncoil = btx.NCoils;
				int lcoil = btx.LCoil;
				int ybc, n2;
				int n1 = btx.GetYBC(out ybc);
				n2 = n1 + ybc*(lcoil - 1);
				n1 = Math.Max(n1 - xmin, 0);
				n2 = Math.Max(xmax - n2, 0);
				int nb = lcoil == mc || n1+n2 == 0
					? 0
					: (int)(n1/(double)(n1+n2)*(mc-lcoil));
				for(int j = 0; j < ncoil; j++) {
					int[,] pts = btx.ReadCoil();
					AddCoil(pts, mode, nb, lcoil);
				}
			}
			btx.Close();
			Close();

			LogWin.Default.LogEx.WriteLine("Output: {0} Points, {1} Fillers", m_OutPts, m_OutFillers);
		}

		/// <summary>
		/// Builds a synthetic grid, with x from -10 to 10 over nWidth columns and y from -5 to 5
		/// over nHeight coils; points are written only when bVertical is true.
		/// </summary>
		void GenerateFakeData(int nWidth, int nHeight,
			bool bNormalized, bool bVertical
			) {
			BWPointFile fake = new BWPointFile();

			IntensityPoint ptrf;
			ptrf = new IntensityPoint();
			double z;
			double x, y;
			z = 0.0;
			ushort usIntensity = 0;
			// init sample parameters
			int nCoilPts = nWidth;
			int nCoil = nHeight;

			double dMinX = -10.0;
			double dMinY = -5.0;
			double dMaxX = 10.0;
			double dMaxY = 5.0;

			double dColPts = (double)nCoilPts;
			double dCoilPts = (double)nCoil;

			double dDeltaX = (dMaxX - dMinX) / (dColPts-1);
			double dDeltaY = (dMaxY - dMinY) / (dCoilPts-1);
			
			// create test file
			fake.CreateScene("c:\\temp\\tr.tzs", nCoilPts, nCoil, bVertical);
			ushort usRow = 0;
			if (bVertical == true)
			{			
				for (ushort usCol = 0; usCol < nCoilPts; ++usCol)
				{
					double dCol = (double)usCol;
					x = dMinX + dDeltaX * dCol;
					if (usRow == 100)
					{			
						usRow = 0;
					}

					++usRow;
					for (ushort usCoil = 0; usCoil < nCoil; ++usCoil)
					{							
						// create data for file
						double dTemp = (double)usCoil;
						y = dMinY + dDeltaY * dTemp;
						GenFunction(x, y, ref z, ref usIntensity);

						// create record
						ptrf.x = x;
						ptrf.y = y;
						ptrf.z = z;
						ptrf.intensity = usIntensity;

					// write it out to the point file
						fake.PutPoint(ref usCol, ref usCoil, ref ptrf);
					}
				}
			}
			if (bNormalized == true)
			{
				fake.NormalizeIntensities();
			}
			fake.CloseScene();
		}
		// generate the function val = f(x, y)
		void GenFunction(double x, double y, ref double z, ref ushort usIntensity)
		{

			double a = 10.0;
			double b = -0.25;
			double c = -0.25;
			double xx = x * x;
			double yy = y * y;

			double dMaxIntensity = (double)0xEFFF;

			// First-quadrant points lie on a plateau at z = 7, the rest on 10*exp(-0.25(x²+y²));
			// intensity is z/10 of 0xEFFF. Example: the origin gives z = 10 and intensity 61439.
			if ((x > 0.0) && (y > 0.0))
			{			
				z = 7.0;
			}
			else
			{
				z = a * Math.Exp(b * xx + c * yy);
			}
			double dShaded = (z/a) * dMaxIntensity;
			usIntensity	= (ushort) dShaded;
		}
	}
}
