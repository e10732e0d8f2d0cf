using System.Collections.Generic;

namespace norlania.lib.math.geom
{
	/// <summary>
	/// A scan picture: named layers ("beds") on one grid. Array beds are Mem (MemS amplitude
	/// "A", MemI distance "D", MemF, ...), mask beds are BitMask; all are NX by NY of Grid.
	/// </summary>
	public class RSPadM
	{
		private readonly GridRect m_grid;
		private readonly Dictionary<string, object> m_beds = new Dictionary<string, object>();

		public RSPadM(GridRect grid) { m_grid = grid; }

		public GridRect Grid { get { return m_grid; } }

		public bool HasBed(string name) { return m_beds.ContainsKey(name); }

		/// <summary>The array bed of that name, or null.</summary>
		public Mem GetBedArray(string name) { object o; m_beds.TryGetValue(name, out o); return o as Mem; }
		/// <summary>The mask bed of that name, or null.</summary>
		public BitMask GetBedBitMask(string name) { object o; m_beds.TryGetValue(name, out o); return o as BitMask; }

		/// <summary>Adds (or replaces) an array bed.</summary>
		public Mem AddBedA(string name, Mem bed) { m_beds[name] = bed; return bed; }
		public BitMask AddBedB(string name, BitMask bed) { m_beds[name] = bed; return bed; }
		public BitMask AddBedB(string name) { return AddBedB(name, new BitMask(m_grid.NX, m_grid.NY)); }
		public MemS AddBedS(string name) { return (MemS)AddBedA(name, new MemS(m_grid.NX, m_grid.NY)); }
		public MemI AddBedI(string name) { return (MemI)AddBedA(name, new MemI(m_grid.NX, m_grid.NY)); }
		public MemF AddBedF(string name) { return (MemF)AddBedA(name, new MemF(m_grid.NX, m_grid.NY)); }

		/// <summary>The same beds on the grid scaled by cf (GridRect.Scale).</summary>
		public RSPadM Scale(double cf)
		{
			RSPadM r = new RSPadM(m_grid.Scale(cf));
			foreach (KeyValuePair<string, object> b in m_beds) r.m_beds.Add(b.Key, b.Value);
			return r;
		}
	}

	/// <summary>
	/// A scan picture with the coordinate system that maps its cells to scan angles and points.
	/// </summary>
	public class RSPadCS
	{
		private readonly RSPadM m_rsp;
		private readonly IScanPicCS m_cs;

		public RSPadCS(RSPadM rsp, IScanPicCS cs) { m_rsp = rsp; m_cs = cs; }

		public RSPadM RSP { get { return m_rsp; } }
		public IScanPicCS CS { get { return m_cs; } }
	}
}
