using System;

namespace norlania.lib.math.geom
{
	/// <summary>
	/// A one-axis grid: NV nodes V0, V0 + DV, ... ; a node covers half a step on each side, so
	/// the grid spans [V0 - DV/2, VE - DV/2) with VE = V0 + NV * DV.
	/// </summary>
	public class GridCut
	{
		private readonly double m_v0, m_dv;
		private readonly int m_nv;

		public GridCut(double v0, double dv, int nv) { m_v0 = v0; m_dv = dv; m_nv = nv; }

		public double V0 { get { return m_v0; } }
		public double DV { get { return m_dv; } }
		public int NV { get { return m_nv; } }
		public double VE { get { return m_v0 + m_nv * m_dv; } }

		/// <summary>Fractional index of value v.</summary>
		public double DInd(double v) { return (v - m_v0) / m_dv; }
		public double IToD(double i) { return m_v0 + i * m_dv; }
		/// <summary>Nearest node (it may lie outside the grid).</summary>
		public int DToI(double v) { return MyMath.Round(DInd(v)); }
		public bool DToI(double v, out int i) { i = DToI(v); return i >= 0 && i < m_nv; }
		public bool Contains(double v) { int i; return DToI(v, out i); }

		/// <summary>The cell below v and the offset in it (0..1); false outside the grid.</summary>
		public bool BSubCell(double v, out int idx, out double cdx)
		{
			double d = DInd(v);
			idx = (int)Math.Floor(d);
			cdx = d - idx;
			return idx >= 0 && idx < m_nv;
		}

		public static bool operator ==(GridCut a, GridCut b)
		{
			if ((object)a == null) return (object)b == null;
			return a.Equals(b);
		}
		public static bool operator !=(GridCut a, GridCut b) { return !(a == b); }
		public override bool Equals(object o)
		{
			GridCut b = o as GridCut;
			return (object)b != null && b.m_v0 == m_v0 && b.m_dv == m_dv && b.m_nv == m_nv;
		}
		public override int GetHashCode() { return m_v0.GetHashCode() ^ m_dv.GetHashCode() ^ m_nv; }

		public string _ToString() { return string.Format("{0}+{1}*{2}", InvDouble.toString(m_v0), InvDouble.toString(m_dv), m_nv); }
	}
}
