/*
 * Reads 3D points from an XYZ text file or a DXF file into memory and enumerates them, possibly
 * split into several segments. The constructors choose a loader by format or by file extension,
 * and each loader fills m_arr, m_seg and m_cnt. Most loaders pass every point through Trform,
 * which divides by the input scale and optionally applies a matrix. Enumeration walks the segments
 * in order via MoveNext and Current; Reset must run before the first MoveNext, since m_pli starts
 * at -1.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace melvania.DxExport {
	public class Ver3Enum : IVertexEnumerator, IEnumerator {
		/// <summary>
		/// Number of segments in m_arr; -1 until a loader has run.
		/// </summary>
		private int m_seg = -1;
		/// <summary>
		/// Total point count set by the loaders.
		/// </summary>
		private int m_cnt = -1;
		/// <summary>
		/// Index of the current point inside segment m_pli; -1 means before the first point.
		/// </summary>
		private int m_num = -1;

		/// <summary>
		/// One point array per segment; every loader except the polyline one puts all points into
		/// m_arr[0].
		/// </summary>
		private FPoint[][] m_arr;
		private int m_pli = -1;
		protected double m_inpScale = 1.0;
		/// <summary>
		/// Rows 0-2 form the linear part and row 3 is an offset subtracted before multiplying; null
		/// means only scaling is applied.
		/// </summary>
		protected double[,] m_inpMatr;

		/// <summary>
		/// Any format other than DXF or DXFLINE is read as XYZ text.
		/// </summary>
		public Ver3Enum(string fn, PtsExportFormat fmt, double[,] matr, double scale) {
			m_inpMatr = matr;
			m_inpScale = scale;
			if (fmt == PtsExportFormat.DXF) {
				InitFromDXFPOINTS(fn);
			}
			else if (fmt == PtsExportFormat.DXFLINE) {
				InitFromDXFPOLYLINE(fn);
			}
			else {
				InitFromXYZ(fn);
			}
		}
		public Ver3Enum(string fn, double scale) {
			m_inpMatr = null;
			m_inpScale = scale;
			// The name is lowered so ".DXF" also matches; a DXF file here is always read as
			// points, never as polylines, and no matrix is applied.
			if (Path.GetExtension(fn.ToLower()) == ".dxf") {
					InitFromDXFPOINTS(fn);
			}
			else {
				InitFromXYZ(fn);
			}
		}

		public bool HasRGB {
			get { return false; }
		}

		public bool HasA {
			get { return false; }
		}

		/// <summary>
		/// Recomputed on every call by summing the segment lengths.
		/// </summary>
		public int Count {
			get {
				int cnt = 0;
				for (int i = 0; i < Segments; i++) {
					cnt += GetCount(i);
				}
				return cnt;
			}
		}

		public int Segments {
			get {
				return m_seg;
			}
		}

		/// <summary>
		/// True at index 0 of any segment, not just the first one.
		/// </summary>
		public bool IsFirst {
			get { return m_num == 0; }
		}

		/// <summary>
		/// Returns -1 when s is at or past the segment count.
		/// </summary>
		public int GetCount(int s) {
			if (s >= m_seg)
				return -1;
			return m_arr[s].Length;
		}

		#region создание

		public static int NumPts(string fn) {
			StreamReader sr = new StreamReader(fn);
			int cnt = 0;
			try {
				string ln;
				// Skips leading '#' comment lines and empty lines.
				do {
					ln = sr.ReadLine();
					if (ln == null) break;
				} while (ln.Length == 0 || ln[0] == '#');

				// Counts every non-comment line of at least three characters, the same lines
				// that InitFromXYZ reads.
				while (ln != null) {
					if (ln.Length >= 3 && ln[0] != '#')
						cnt++;
					ln = sr.ReadLine();
				}
			} finally {
				sr.Close();
			}
			return cnt;
		}

		/// <summary>
		/// Example: (1, 2, 3) becomes (1, -3, 2).
		/// </summary>
		public static void SwapZ(ref FPoint pt) {
			float y = pt.Y;
			pt.Y = -pt.Z;
			pt.Z = y;
		}

		/// <summary>
		/// Example: with scale 2 and no matrix, (4, 6, 8) becomes (2, 3, 4); with an offset row of
		/// (1, 1, 1) it first becomes (1, 2, 3) and is then multiplied by rows 0-2.
		/// </summary>
		private void Trform(ref FPoint pt) {
			double x = ((double)pt.X)/m_inpScale,
				y = ((double)pt.Y)/m_inpScale,
				z = ((double)pt.Z)/m_inpScale;
			if (m_inpMatr != null) {
				x -= m_inpMatr[3, 0];
				y -= m_inpMatr[3, 1];
				z -= m_inpMatr[3, 2];
				double
					nx = x*m_inpMatr[0, 0] + y*m_inpMatr[0, 1] + z*m_inpMatr[0, 2],
					ny = x*m_inpMatr[1, 0] + y*m_inpMatr[1, 1] + z*m_inpMatr[1, 2],
					nz = x*m_inpMatr[2, 0] + y*m_inpMatr[2, 1] + z*m_inpMatr[2, 2];
				x = nx;
				y = ny;
				z = nz;
			}
			pt.X = (float)x; pt.Y = (float)y; pt.Z = (float)z;
		}

		/// <summary>
		/// Adds one count per SEQEND: the number of VERTEX lines since the last POLYLINE. Names are
		/// matched exactly, so padded lines are not counted.
		/// </summary>
		private ArrayList SegmentsList(string fn) {
			StreamReader sr = new StreamReader(fn);
			ArrayList seg = new ArrayList();
			string ln;
			int cp = 0;
			for (ln = sr.ReadLine(); ln != null; ln = sr.ReadLine()) {
				switch (ln) {
					case "POLYLINE":
						cp = 0;
						break;
					case "VERTEX":
						cp++;
						break;
					case "SEQEND":
						seg.Add(cp);
						break;
				}
			}
			sr.Close();
			return seg;
		}

		/* формат r12 */
		private int DxfPtsCnt(string fn) {
			StreamReader sr = new StreamReader(fn);
			int cnt = 0;
			string ln = sr.ReadLine();
			while (ln != null) {
				if (ln == "POINT") cnt++;
				ln = sr.ReadLine();
			}
			sr.Close();
			return cnt;
		}

		/// <summary>
		/// Loads all POINT, LINE and VERTEX coordinates into a single segment, multiplying by scale
		/// instead of calling Trform.
		/// </summary>
		public void FromDxfR12(string fn, double scale) {
			ArrayList point = new ArrayList();

			StreamReader sr = new StreamReader(fn);
			int i = 0, num;
			FPoint pt = new FPoint();
			string ln = sr.ReadLine();
			while (ln != null) {
				switch(ln) {
					case "POINT":
						// Stops at a line ending in "10" (the X group code) or at "1F", which
						// abandons the point.
						while ((ln = sr.ReadLine()) != "1F") {
							if (ln.EndsWith("10"))
								break;
						}
						if (ln == "1F") break;
						ln = sr.ReadLine();
							pt.X = float.Parse(ln)*(float)scale;
							// A value above 1.0e8 drops the point; continue skips the read at the
							// loop end, so the current line is checked again by the switch.
							if (pt.X > 1.0e8) continue;
						sr.ReadLine();
						ln = sr.ReadLine();
							pt.Y = float.Parse(ln)*(float)scale;
							if (pt.Y > 1.0e8) continue;
						sr.ReadLine();
						ln = sr.ReadLine();
							pt.Z = float.Parse(ln)*(float)scale;
							if (pt.Z > 1.0e8) continue;
						i++;
						point.Add(pt);
						break;
					case "LINE":
						num = 0;
						while (true) {
							ln = sr.ReadLine();
							if (ln.Trim() == "10")
								break;
							sr.ReadLine();
						}
						for (; ; ) {
							ln = sr.ReadLine();
							pt.X = float.Parse(ln) * (float)scale;
							sr.ReadLine();
							ln = sr.ReadLine();
							pt.Y = float.Parse(ln) * (float)scale;
							sr.ReadLine();
							ln = sr.ReadLine();
							pt.Z = float.Parse(ln) * (float)scale;
							i++;
							num++;
							point.Add(pt);
							if (num == 2) break;
							// Reads the end point's group code so the next pass reads the 11/21/31
							// values; two points are added per LINE.
							ln = sr.ReadLine();
						}
						break;
					case "VERTEX":
						while (true) {
							ln = sr.ReadLine();
							if (ln.Trim() == "10")
								break;
							sr.ReadLine();
						}
						ln = sr.ReadLine();
							pt.X = float.Parse(ln) * (float)scale;
						sr.ReadLine();
						ln = sr.ReadLine();
							pt.Y = float.Parse(ln) * (float)scale;
						sr.ReadLine();
						ln = sr.ReadLine();
							pt.Z = float.Parse(ln) * (float)scale;
						i++;
						point.Add(pt);
						break;
				}
				ln = sr.ReadLine();
			}
			sr.Close();

			// Copies the collected points into one segment.
			m_cnt = point.Count;
			m_seg = 1;
			m_arr = new FPoint[m_seg][];
			m_arr[0] = new FPoint[m_cnt];
			int li = 0;
			foreach (FPoint p in point) {
				m_arr[0][li++] = p;
			}
		}

		/// <summary>
		/// Works in two passes: SegmentsList sizes each segment, then the file is read again to
		/// fill them. num starts at -1 so the first POLYLINE selects segment 0.
		/// </summary>
		private void InitFromDXFPOLYLINE(string fn) {
			FPoint pt = new FPoint();
			ArrayList seg = SegmentsList(fn);
			m_cnt = 0;
			m_seg = seg.Count;
			m_arr = new FPoint[m_seg][];
			for (int ind = 0; ind < m_seg; ind++) {
				int cnt = (int)seg[ind];
				m_cnt += cnt;
				m_arr[ind] = new FPoint[cnt];
			}
			StreamReader sr = new StreamReader(fn);
			int i = 0;
			int num = -1;
			string ln;
			for (ln = sr.ReadLine(); ln != null; ln = sr.ReadLine()) {
				switch (ln) {
					case "POLYLINE": num++; i = 0; break;
					// Skips group code/value pairs after VERTEX up to the X group code 10, so the
					// next line is X. Points are taken as written.
					case "VERTEX":
						while ((ln = sr.ReadLine()) != null && ln.Trim() != "10")
							sr.ReadLine();
						ln = sr.ReadLine();
							pt.X = float.Parse(ln);
						sr.ReadLine();
						ln = sr.ReadLine();
							pt.Y = float.Parse(ln);
						sr.ReadLine();
						ln = sr.ReadLine();
							pt.Z = float.Parse(ln);
						Trform(ref pt);
						m_arr[num][i++] = pt;
						break;
				}
			}
			sr.Close();
		}

		/// <summary>
		/// Handles R12 entities (LINE, POINT) and the subclass markers AcDbPoint and AcDbLine, then
		/// transforms all points at the end.
		/// </summary>
		private void InitFromDXFPOINTS(string fn) {
			ArrayList point = new ArrayList();

			StreamReader sr = new StreamReader(fn);
			string ln = sr.ReadLine();
			int num;
			FPoint start, p, end;
			while (ln != null) {
				if (ln == "LINE") {
					num = 0;
					start = new FPoint();
					while (true) {
						ln = sr.ReadLine();
						if (ln.Trim() == "10")
							break;
						sr.ReadLine();
					}
					for (; ; ) {
						ln = sr.ReadLine();
						start.X = float.Parse(ln);
						sr.ReadLine();
						ln = sr.ReadLine();
						start.Y = float.Parse(ln);
						sr.ReadLine();
						ln = sr.ReadLine();
						start.Z = float.Parse(ln);
						num++;
						point.Add(start);
						if (num == 2) break;
						ln = sr.ReadLine();
					}
				}
				else if (ln == "POINT") {
					p = new FPoint();
					ln = sr.ReadLine();
					for (; ;) {
						// Only a line that parses as the integer 10 ends the scan; Int32.Parse
						// accepts surrounding spaces, so " 10" matches, while "110" does not.
						if (ln.EndsWith("10")) {
							try {
								int pval = Int32.Parse(ln);
								if (pval == 10)
									break;
							} catch (Exception) {
							}
						}
						ln = sr.ReadLine();
						if (ln == null) break;
					}
					// End of file during the scan ends the whole read loop.
					if (ln == null) break;
						ln = sr.ReadLine();
							p.X = float.Parse(ln);
						sr.ReadLine();
						ln = sr.ReadLine();
							p.Y = float.Parse(ln);
						sr.ReadLine();
						ln = sr.ReadLine();
							p.Z = float.Parse(ln);
						point.Add(p);
				}
				else if (ln == "AcDbPoint") {
					// Skips the group code that follows the marker, so the next line is X.
					sr.ReadLine();
					ln = sr.ReadLine();
					p = new FPoint();
						p.X = float.Parse(ln);
						// Values above 1.0e8 drop the point; continue re-checks the current line
						// instead of reading a new one.
						if (p.X > 1.0e8) continue;
					sr.ReadLine();
					ln = sr.ReadLine();
						p.Y = float.Parse(ln);
						if (p.Y > 1.0e8) continue;
					sr.ReadLine();
					ln = sr.ReadLine();
						p.Z = float.Parse(ln);
						if (p.Z > 1.0e8) continue;
					point.Add(p);
				}
				else if (ln == "AcDbLine") {
					// Reads the start point and then the end point, each as three code/value
					// pairs.
					start = new FPoint();
					sr.ReadLine();
					ln = sr.ReadLine();
						start.X = float.Parse(ln);
					sr.ReadLine();
					ln = sr.ReadLine();
						start.Y = float.Parse(ln);
					sr.ReadLine();
					ln = sr.ReadLine();
						start.Z = float.Parse(ln);
					point.Add(start);

					end = new FPoint();
					sr.ReadLine();
					ln = sr.ReadLine();
						end.X = float.Parse(ln);
					sr.ReadLine();
					ln = sr.ReadLine();
						end.Y = float.Parse(ln);
					sr.ReadLine();
					ln = sr.ReadLine();
						end.Z = float.Parse(ln);
					point.Add(end);
				}
				ln = sr.ReadLine();
			}
			sr.Close();

			m_cnt = point.Count;
			m_seg = 1;
			m_arr = new FPoint[m_seg][];
			m_arr[0] = new FPoint[m_cnt];
			int li = 0;
			foreach (FPoint q in point) {
				FPoint pt = q;
				Trform(ref pt);
				m_arr[0][li++] = pt;
			}
		}

		/// <summary>
		/// NumPts sizes the array first, using the same line filter as the loop below.
		/// </summary>
		private void InitFromXYZ(string fn) {
			FPoint pt = new FPoint();

			m_cnt = NumPts(fn);
			m_seg = 1;
			m_arr = new FPoint[m_seg][];
			m_arr[0] = new FPoint[m_cnt];

			StreamReader sr = new StreamReader(fn);
			int li = 0;
			for (string ln = sr.ReadLine(); ln != null; ln = sr.ReadLine()) {
				if (ln.Length < 3 || ln[0] == '#') continue;
				// The first three space-separated fields are X, Y and Z; any further fields are
				// ignored.
				string[] nums = ln.Split(new char[] { ' ' });
				pt.X = float.Parse(nums[0]);
				pt.Y = float.Parse(nums[1]);
				pt.Z = float.Parse(nums[2]);
				Trform(ref pt);
				m_arr[0][li++] = pt;
			}
			sr.Close();
		}

		#endregion создание
		#region IEnumerator implementation

		public object Current {
			get {
				// Returns null when the position is before the start or past the end.
				if (m_pli >= m_seg || m_num < 0 || m_arr[m_pli].Length <= m_num)
					return null;
				return m_arr[m_pli][m_num];
			}
		}

		public void Free() {
		}

		/// <summary>
		/// Places the enumerator before the first point of segment 0.
		/// </summary>
		public void Reset() {
			m_num = -1;
			m_pli = 0;
		}

		/// <summary>
		/// Example with segment lengths [2, 0, 1]: after Reset, two calls return points 0 and 1 of
		/// segment 0. The third call moves to segment 1, finds it empty and recurses, landing on
		/// segment 2 index 0.
		/// </summary>
		public bool MoveNext() {
			if (m_pli >= m_seg) return false;
			if (++m_num < m_arr[m_pli].Length)
				return true;
			m_num = 0;
			m_pli++;
			if (m_pli >= m_seg) return false;
			if (m_arr[m_pli].Length == 0)
				return MoveNext();
			return m_pli < m_seg;
		}

		#endregion
		
	}
}
