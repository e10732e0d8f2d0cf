/*
 * Forwards resolved point lines to a shared collector after registering as one of its producers.
 * It ends its own processing once the collector reports completion, and passes close and abort on
 * to it.
 */
using melvania.lib.Gen;
using melvania.processing.mflib.common;

namespace melvania.processing.mflib.work
{
	public class MFCombinePoints: MFProcessResolvedPoints
	{
		MFCollectResolvedPoints Pic;
		public MFCombinePoints (MFCollectResolvedPoints arg)
		{
			Pic = arg;
			Pic.AddCreator ();
		}

		#region implemented abstract members of MFProcessResolvedPoints

		public override void Process (MFResolvedPtsLine pts)
		{
			if (IsComplete)
				return;
			Pic.Process (pts);
			if (Pic.IsComplete) {
				base.EndProcess ();
			}
		}

		public override void DoClose ()
		{
			LogWin.Default.Log.WriteLine ("MFCombinePoints - closing");
			Pic.Close ();
		}

		public override void Abort ()
		{
			if (Pic != null) {
				Pic.Abort ();
				// Clearing Pic stops a second Abort from reaching the collector.
				Pic = null;
			}
		}

		#endregion
	}
}
