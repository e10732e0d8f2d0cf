/*
 * A reference-counted sink for resolved point lines: each producer calls AddCreator, and DoClose
 * runs once, when the last producer has called Close.
 */
using melvania.processing.mflib.common;

namespace melvania.processing.mflib.work
{
	public abstract class MFCollectResolvedPoints
	{

		public abstract void Process (MFResolvedPtsLine pts);

		public abstract void DoClose ();

		public abstract void Abort ();

		protected int m_nCreators = 0;
		bool m_complete;
		public bool IsComplete {
			get{ return m_complete; }
		}

		public void AddCreator ()
		{
			m_nCreators++;
		}

		public void Close ()
		{
			if (--m_nCreators == 0 && !m_complete) {
				m_complete = true;
				DoClose ();
			}
		}
	}
}
