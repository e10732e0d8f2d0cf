/*
 * Collects 3D polylines as a list of point buffers, one per segment, holding either plain points
 * or points with an extra A value. It exports them as DXF polylines or XYZ text, and the A variant
 * also as a counted text list or through a PTB writer, or loads one segment from a PTB binary
 * file. Subclasses fill the list through NewSegment and choose the element kind through HasA,
 * which the base-class readers, exporters and ApplyCT check before casting a buffer. The
 * enumerator members walk every point segment by segment with two cursors.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;

using norlania.lib.math;
using norlania.lib.math.io;
using norlania.lib.math.geom;
using melvania.lib.Gen;

namespace melvania.DxExport {
	public abstract class PointCollector 
		: IVertexEnumerator
	{
		/// <summary>
		/// One Mem buffer per segment; buffers must be MemFPT when HasA is false and MemFPTA when
		/// it is true, since the casts below depend on it.
		/// </summary>
		protected ArrayList m_arr;
		protected const float MK2MM = 0.001f;

		/// <summary>
		/// m_num is the point index inside the current segment and m_pli the segment index; m_num
		/// of -1 marks the position before the first MoveNext.
		/// </summary>
		protected int m_num = -1;
		protected int m_pli = -1;

		public abstract void NewSegment(ArrayList avd3);

		public PointCollector() {
			m_arr = new ArrayList();
		}

		public int Count {
			get {
				int rv = 0;
				for(int i = 0; i < Segments; i++)
					rv += GetCount(i);
				return rv;
			}
		}
		public int Segments {
			get { return m_arr.Count; }
		}
		public bool IsFirst {
			get { return m_num == 0; }
		}
		public virtual bool HasA {
			get {
				return false;
			}
		}
		public virtual bool HasRGB {
			get {
				return false;
			}
		}
		/// <summary>
		/// Returns -1 for an index at or past the segment count; negative indexes are not checked.
		/// </summary>
		public int GetCount(int s) {
			if(s >= m_arr.Count)
				return -1;
			return ((Mem)m_arr[s]).Length;
		}


	#region IVertexEnumerator Members
		public void Free() {
		}

		public int Length() {
			int rv = 0;
			foreach(Mem v in m_arr)
				rv += v.Length;
			return rv;
		}

		/// <summary>
		/// Null before the first MoveNext or once the segment cursor has passed the list; otherwise
		/// the element is returned boxed as FPointA or FPoint, according to HasA.
		/// </summary>
		public object Current {
			get {
				if(m_pli >= m_arr.Count)
					return null;
				if(m_num < 0)
					return null;
				Mem v = (Mem)m_arr[m_pli];
				if(v.Length <= m_num)
					return null;
				if(HasA)
					return ((MemFPTA)v)[m_num];
				else
					return ((MemFPT)v)[m_num];
			}
		}

		public void Reset() {
			m_num = -1;
			m_pli = 0;
		}
		/// <summary>
		/// When the point index reaches the segment length, moves to point 0 of the next segment
		/// and reports whether it exists. Example with segment lengths 2 and 3 after Reset: calls
		/// land on (0,0), (0,1), (1,0), (1,1), (1,2), then return false.
		/// </summary>
		public bool MoveNext() {
			if(m_pli >= m_arr.Count)
				return false;
			Mem v = (Mem)m_arr[m_pli];
			if(++m_num < v.Length)
				return true;
			m_num = 0;
			m_pli++;
			if(v.Length == 0)
				return MoveNext();
			return m_pli < m_arr.Count;
		}

	#endregion

		/// <summary>
		/// Opens a DXF POLYLINE on layer 0: group 66 = 1 announces that VERTEX entities follow,
		/// 10/20/30 give a zero base point, and 70 = 8 marks a 3D polyline; plineEnd must follow
		/// its vertices.
		/// </summary>
		protected void plineStart(StreamWriter tw) {
			tw.Write("0\nPOLYLINE\n");
			tw.Write("8\n0\n");
			tw.Write("66\n1\n");
			tw.Write("10\n0.0\n");
			tw.Write("20\n0.0\n");
			tw.Write("30\n0.0\n");
			tw.Write("70\n8\n");
		}
		protected void plineEnd(StreamWriter tw) {
			tw.Write("0\nSEQEND\n");
			tw.Write("8\n0\n");
		}
		/// <summary>
		/// Scales pt in place by MK2MM before writing, so callers pass a local copy; 70 = 32 marks
		/// a 3D polyline vertex.
		/// </summary>
		protected void plineVertex(StreamWriter tw, ref FPoint pt) {
			tw.Write("0\nVERTEX\n");
			tw.Write("8\n0\n");
			pt.NMul(PointCollector.MK2MM);
			tw.Write("10\n{0}\n", InvDouble.toString(pt.X, "F6"));
			tw.Write("20\n{0}\n", InvDouble.toString(pt.Y, "F6"));
			tw.Write("30\n{0}\n", InvDouble.toString(pt.Z, "F6"));
			tw.Write("70\n32\n");
		}

		/// <summary>
		/// Example: a stored X of 1234.5 is written as 1.234500.
		/// </summary>
		protected void XYZVertex(StreamWriter tw, ref FPoint p) {
			p.NMul(PointCollector.MK2MM);
			tw.Write(InvDouble.toString(p.X, "F6"));
			tw.Write(' ');
			tw.Write(InvDouble.toString(p.Y, "F6"));
			tw.Write(' ');
			tw.Write(InvDouble.toString(p.Z, "F6"));
			tw.Write('\n');
		}

		/// <summary>
		/// The finally block stops the compute state, clears the log text and progress, restores
		/// the previous ProgressMax and closes the file even if writing throws. The file name is
		/// returned unchanged.
		/// </summary>
		public string ToDXF(string fnm) {
			int lnp = LogWin.Default.ProgressMax;
			StreamWriter tw = null;
			try {
				LogWin.Default.StartCompute();
				tw = new StreamWriter(fnm, false);
				tw.Write("0\nSECTION\n");
				tw.Write("2\nENTITIES\n");

				LogWin.Default.ProgressMax = Segments;
				bool qa = HasA;
				foreach(Mem v in m_arr) {
					plineStart(tw);
					MemFPT pfpt = null;
					MemFPTA pfpta = null;
					if(qa) {
						pfpta = (MemFPTA)v;
					} else {
						pfpt = (MemFPT)v;
					}
					for(int i = 0; i < v.Length; i++) {
						// A points contribute only their coordinates; A is not written to DXF.
						FPoint pt = qa ? pfpta[i].Point : pfpt[i];
						plineVertex(tw, ref pt);
					}
					plineEnd(tw);
				}
				tw.Write("0\nENDSEC\n");
				tw.Write("0\nEOF\n");
			} finally {
				LogWin.Default.StopCompute();
				LogWin.Default.SetText("");
				LogWin.Default.SetProgress(0);
				LogWin.Default.ProgressMax = lnp;
				if(tw != null)
					tw.Close();
			}
			return fnm;
		}

		/// <summary>
		/// Writes the same points as bare lines without separators, so segment boundaries are not
		/// kept.
		/// </summary>
		public string ToXYZ(string fnm) {
			int lnp = LogWin.Default.ProgressMax;
			StreamWriter tw = null;
			try {
				LogWin.Default.StartCompute();
				tw = new StreamWriter(fnm, false);

				LogWin.Default.ProgressMax = Segments;
				bool qa = HasA;
				foreach(Mem v in m_arr) {
					MemFPT pfpt = null;
					MemFPTA pfpta = null;
					if(qa) {
						pfpta = (MemFPTA)v;
					} else {
						pfpt = (MemFPT)v;
					}
					for(int i = 0; i < v.Length; i++) {
						FPoint pt = qa ? pfpta[i].Point : pfpt[i];
						XYZVertex(tw, ref pt);
					}
				}
			} finally {
				LogWin.Default.StopCompute();
				LogWin.Default.SetText("");
				LogWin.Default.SetProgress(0);
				LogWin.Default.ProgressMax = lnp;
				if(tw != null)
					tw.Close();
			}
			return fnm;
		}

		/// <summary>
		/// A null matrix does nothing. Each point is transformed through VD3 and ct.Apply and then
		/// stored back as a new element, with any A value carried over.
		/// </summary>
		public void ApplyCT(Matr ct) {
			if(ct == null)
				return;
			bool qa = HasA;
			foreach(Mem v in m_arr) {
				MemFPT pfpt = null;
				MemFPTA pfpta = null;
				if(qa) {
					pfpta = (MemFPTA)v;
				} else {
					pfpt = (MemFPT)v;
				}
				for(int i = 0; i < v.Length; i++) {
					if(qa) {
						VD3 p = new VD3(pfpta[i].X, pfpta[i].Y, pfpta[i].Z);
						VD3 q = ct.Apply(ref p);
						pfpta[i] = new FPointA(q.X, q.Y, q.Z, pfpta[i].A);
					} else { 
						VD3 p = new VD3(pfpt[i].X, pfpt[i].Y, pfpt[i].Z);
						VD3 q = ct.Apply(ref p);
						pfpt[i] = new FPoint(q.X, q.Y, q.Z);
					}
				}
			}
		}
	}

	public class FPointCollector
		: PointCollector {
		public FPointCollector()
			: base() {
		}

		/// <summary>
		/// Segments of fewer than two points are dropped; the list must hold VD3 values, and for
		/// FPointACollector FPointA values.
		/// </summary>
		public override void NewSegment(ArrayList avd3) {
			int n = avd3.Count;
			if(n < 2)
				return;
			MemFPT v = new MemFPT(n);
			int i = 0;
			foreach(VD3 pt in avd3)
				v[i++] = new FPoint(pt.X, pt.Y, pt.Z);
			m_arr.Add(v);
		}
	}

	public class FPointACollector
		: PointCollector {
		public FPointACollector()
			: base() {
		}

		public override bool HasA {
			get {
				return true;
			}
		}

		public override void NewSegment(ArrayList avd3) {
			int n = avd3.Count;
			if(n < 2)
				return;
			MemFPTA v = new MemFPTA(n);
			int i = 0;
			foreach(FPointA pt in avd3)
				v[i++] = new FPointA(pt.X, pt.Y, pt.Z, pt.A);
			m_arr.Add(v);
		}

		/// <summary>
		/// Writes "x y z am" with CRLF, packing A as A/5 - 2048 clamped to -2048..2047. Example: A
		/// 10240 gives 0; A 25000 gives 2952, clamped to 2047.
		/// </summary>
		private void XYZAVertex(StreamWriter tw, ref FPointA pA) {
			var p = pA.Point;
			p.NMul(PointCollector.MK2MM);
			tw.Write(norlania.lib.math.InvDouble.toString(p.X, "F6"));
			tw.Write(' ');
			tw.Write(norlania.lib.math.InvDouble.toString(p.Y, "F6"));
			tw.Write(' ');
			tw.Write(norlania.lib.math.InvDouble.toString(p.Z, "F6"));
			tw.Write(' ');
			short am = (short)((short)(pA.A / 5) - 2048);
			if(am > 2047)
				am = 2047;
			if(am < -2048)
				am = -2048;
			tw.Write(am.ToString());
			tw.Write("\r\n");
		}

		/// <summary>
		/// The first line is the total point count from Length; every segment is cast to MemFPTA.
		/// </summary>
		public string ToPts(string fnm) {
			int lnp = LogWin.Default.ProgressMax;
			StreamWriter tw = null;
			try {
				LogWin.Default.StartCompute();
				tw = new StreamWriter(fnm, false);
				tw.Write(Length().ToString());
				tw.Write("\r\n");

				LogWin.Default.ProgressMax = Segments;
				foreach(MemFPTA v in m_arr) {
					for(int i = 0; i < v.Length; i++) {
						var pA = v[i];
						XYZAVertex(tw, ref pA);
					}
				}
			} finally {
				LogWin.Default.StopCompute();
				LogWin.Default.SetText("");
				LogWin.Default.SetProgress(0);
				LogWin.Default.ProgressMax = lnp;
				if(tw != null)
					tw.Close();
			}
			return fnm;
		}

		/// <summary>
		/// Passes stored coordinates without MK2MM scaling; the caller owns ptb.
		/// </summary>
		public void ToPtb(PTBFileSave ptb) {
			int lnp = LogWin.Default.ProgressMax;
			try {
				LogWin.Default.StartCompute();
				LogWin.Default.ProgressMax = Segments;
				foreach(MemFPTA v in m_arr) {
					for(int i = 0; i < v.Length; i++) {
						var pA = v[i];
						ptb.AddPoint(pA.X, pA.Y, pA.Z, pA.A);
					}
				}
			} finally {
				LogWin.Default.StopCompute();
				LogWin.Default.SetText("");
				LogWin.Default.SetProgress(0);
				LogWin.Default.ProgressMax = lnp;
			}
		}

		/// <summary>
		/// The first header int carries a mode byte in its top eight bits; its lower 24 bits and
		/// three other header fields must match fixed values, otherwise an exception is thrown.
		/// hd[3] records of 12 bytes then become one segment.
		/// </summary>
		static public FPointACollector InitFromPtb(string fn) {
			FPointACollector rv = new FPointACollector();
			FileStream fs = new FileStream(fn, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
			BinaryReader br = new BinaryReader(fs);
			int[] hd = new int[7];
			for(int k = 0; k < 7; k++)
				hd[k] = br.ReadInt32();
			int km = hd[0] >> 24;
			hd[0] &= 0xFFFFFF;
			if(hd[0] != 0x425450	|| hd[1] != 0	|| hd[2] != 8	|| hd[5] != 1)
				throw new Exception("PTB header corrupted");
			int n = hd[3];
			MemFPTA v = new MemFPTA(n);
			byte[] buf = new byte[12];
			for(int i = 0; i < n; i++) {
				br.Read(buf, 0, 12);
				// Each field is a 24-bit little-endian signed integer, sign-extended through
				// sbyte. Example: bytes FF FF FF give 255 + 65280 - 65536 = -1.
				int x = (buf[0]) +	(buf[1] << 8) +	((sbyte)buf[2] << 16);
				int y = (buf[3]) +	(buf[4] << 8) +	((sbyte)buf[5] << 16);
				int z = (buf[6]) +	(buf[7] << 8) +	((sbyte)buf[8] << 16);
				int a = (buf[9]) + (buf[10] << 8) + ((sbyte)buf[11] << 16);
				// Mode 0 reverses the XYZAVertex packing: a stored 0 becomes ((0 + 2048) & 4095) *
				// 5 = 10240, capped at 20000. Other listed modes rescale the raw value, and
				// unlisted modes keep it.
				if(km == 0)
					a = Math.Min(20000, ((a + 2048)&4095)*5);
				if(km == 2) {
					int mkm = a;
					a = (int)(MyMath.FUnpack15bit(mkm)/65536.0/2);
				}
				if(km == 4) {
					int mkm = a;
					a = (int)(MyMath.FUnpack15bit(mkm)/65536.0);
				}
				if(km == 6) {
					int mkm = a;
					a = (int)((double)mkm*mkm/0.8192/65536.0);
				}
				v[i] = new FPointA(x, y, z, a);
			}
			br.Close();
			fs.Close();
			rv.m_arr.Add(v);
			return rv;
		}
	}

	public class MemFPT
		: MemX<FPoint> {
		public MemFPT(int _n)
			: base(_n) {
		}
		protected override unsafe int ElSize() {
			return sizeof(FPoint);
		}

		protected override object Alloc(int n) {
			return new FPoint[n];
		}
	}

	public class MemFPTA
		: MemX<FPointA> {
		public MemFPTA(int _n)
			: base(_n) {
		}
		protected override unsafe int ElSize() {
			return sizeof(FPointA);
		}
		protected override object Alloc(int n) {
			return new FPointA[n];
		}

	}

	/// <summary>
	/// Orders by v1 alone; faces with equal v1 compare equal.
	/// </summary>
	public class IntFaceComparer : IComparer {
		int IComparer.Compare(object o1, object o2) {
			IntFace x = (IntFace)o1;
			IntFace y = (IntFace)o2;
			if(x.v1 < y.v1) return -1;
			if(x.v1 > y.v1) return 1;
			return 0;
		}
	}

	public sealed class MAXSZ
	{
		public const int MAX_SIZE = 64000;
		public const int MAX_MESH_SIZE = 64000;
	}
}
