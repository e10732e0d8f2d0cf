using System;

namespace melvania.lib.Gen
{
	/// <summary>
	/// Reads what the scanner's VarCprWrite writes: a value in NCpr+2 bits when it lies in the
	/// small range around zero, otherwise a 2-bit zero escape followed by NHBit raw bits; the
	/// value is shifted back up by NLBit.
	/// </summary>
	public class VarCprRead
	{
		/// <summary>The section header's conversion bits, as the section readers set it.</summary>
		public static int NPORT = 0;
		private Int32 NHBit, NLBit, NCpr, VH;

		public VarCprRead(Int32 NH, Int32 _NCpr) : this(NH, 0, _NCpr) { }

		public VarCprRead(Int32 NH, Int32 NL, Int32 _NCpr)
		{
			NHBit = NH;
			NLBit = NL;
			NCpr = _NCpr;
			VH = NCpr == 0 ? 2 : 3 << (NCpr - 1);
		}

		public Int32 Read(BitStream br)
		{
			Int32 s;
			Int32 c = br.Read(NCpr + 2);
			if (c != 0)
				s = c - (1 << (NCpr + 2)) + VH;
			else
				s = BinRead.SLowBits(br.Read(NHBit), NHBit == 32 ? 0 : NHBit);
			return s << NLBit;
		}
	}
}
