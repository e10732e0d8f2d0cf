using System;
using System.Collections;
using System.Collections.Generic;

namespace melvania.DxExport
{
	/// <summary>
	/// Holds the points a reader loads in memory and enumerates them in the order they were added;
	/// Reset must be called before the first MoveNext.
	/// </summary>
	public class FPointAFEnumerator : IEnumerator
	{
		private List<FPointA> m_pts = new List<FPointA>();
		protected int Curr = -1;

		protected void AddPoint(FPointA p)
		{	m_pts.Add(p);
		}

		public int Count { get { return m_pts.Count; } }

		public object Current
		{	get
			{	if(Curr < 0 || Curr >= m_pts.Count)
					return null;
				return m_pts[Curr];
			}
		}

		public bool MoveNext()
		{	if(Curr < m_pts.Count)
				Curr++;
			return Curr < m_pts.Count;
		}

		public void Reset()
		{	Curr = -1;
		}
	}
}
