using melvania.lib.RelPRVClasses;

namespace melvania.lib.RelPRV
{
	/// <summary>
	/// Loading and history keeping for merging parameter files (see ZENDENIXMergeEx).
	/// </summary>
	public class ZENDENIXMerge
	{
		/// <summary>
		/// With check set the file is validated against the schemas first and a wrong file throws.
		/// </summary>
		public static PARAMETERS LoadFromFile( string fname, bool check )
		{
			if ( check )
				return new RelPrvContent( fname, true ).Content;
			RelPrvContent prv = RelPrvContent.FromString( RelPrvContent.File2XmlString( fname ) );
			return prv == null ? null : prv.Content;
		}

		/// <summary>
		/// Appends the items to the history, which is made when the file has none, and records the
		/// device it now belongs to.
		/// </summary>
		protected static HistoryType UpdateHistory( HistoryType hist, HistoryItemType[] items, string operatorId, string deviceId )
		{
			if ( hist == null )
				hist = new HistoryType();
			hist.Item = MergeArr<HistoryItemType>.Merge( hist.Item, items );
			hist.ZENDENIXDeviceID = deviceId;
			return hist;
		}
	}
}
