/*
 * Describes the C5, C7 and C8 record variants as one V2 record type. The variant is the source ID
 * minus 160, and it selects the channel count, the maximum frequency count and the constant
 * tables. FreqMask chooses which of those frequencies count as present.
 */
using System;
using System.Xml.Serialization;


namespace melvania.lib.StreamFormats
{
	[Serializable]
	public class C5RecordV2Descriptor: RecordV2FormatDescriptor
	{
		private const int ID0=5;

		private static int[] NCh = { 8, 16, 10, 8, 2 };
		private static int[] NFr = { 3, 4, 4, 4, 1 };
		private static int[] C5CprInfo = { 152046606, 135266320, 152046606 };
		private static int[] C5ChType = { 0,2,2,1, 0,2,2,1 };
		private static int[] C7CprInfo = { 185601036, 118489104, 152046604 };
		private static int[] C7ChType = {0,2,2,2,1,0,2,2,2,1};
		private static int[] C8aCprInfo = { 168823820 };
		private static int[] C8aChType = new int[2] {0,0};
		private static int[] C8bCprInfo = { 118489104, 152046604 };
		private static int[] C8bChType = {1,1,1,0,1,1,1,0};

		/// <summary>
		/// Types 8 and 9 map to the C8b and C8a tables, and any other type gets null.
		/// </summary>
		public int[] CprInfo { get{ switch(RecordType) {case 5: return C5CprInfo; case 7: return C7CprInfo; case 8: return C8bCprInfo; case 9: return C8aCprInfo; default: return null;}}}
		public int[] ChType { get{ switch (RecordType) {case 5: return C5ChType; case 7: return C7ChType; case 8: return C8bChType; case 9: return C8aChType; default: return null;} } }
		/// <summary>
		/// This subtracts the same 160 that the constructor adds to _cnv before passing it on as
		/// the id.
		/// </summary>
		public int RecordType { get{return m_Id-160;}}
		/// <summary>
		/// Only valid for RecordType 5 to 9, because NFr and NCh are indexed by RecordType minus 5.
		/// </summary>
		public int MaxNFreq { get{ return NFr[RecordType-5];}}
		/// <summary>
		/// Counts the set bits among the lowest MaxNFreq bits of the mask. For type 5, MaxNFreq is
		/// 3, so the default all-ones mask gives 3 and a mask of 5 gives 2.
		/// </summary>
		public int NFreq{get{ int f=0; for(int i=1<<(MaxNFreq-1);i != 0;i >>=1) if((m_FreqMask & i) != 0)f++; return f;}}
		public int FreqMask{get{return (int)m_FreqMask;} set {m_FreqMask=(uint)value;}}
		public int m_NCh { get{return NCh[RecordType - 5];}}
		public uint m_FreqMask=0xFFFFFFFF;
		public uint m_WW;
		public uint getTimeMarkerFactor {get { return m_WW; }}

		public C5RecordV2Descriptor(ushort _cnv):base((short)(_cnv+160),RecordV2Type.C5Record)
		{
		}
	}
}
