using System;

namespace melvania.sc.HWCore
{
	/// <summary>
	/// XTEST register
	/// </summary>
	public class XTESTRegister : MCBspRegister
	{
		public CSRField In;
		public CSRField Out;

        public XTESTRegister(MCBspRegisterSet _r, string _name, int _offset)
            : base(_r, _name, _offset)
		{
			Out = new CSRField(this, "OUT", 0, 16, AccessMode.RO);
			In = new CSRField(this, "IN", 0, 16, AccessMode.WO);
		}

		/// <summary>
		/// Performs write read and comparison test
		/// </summary>
		/// <param name="_val">16 bit value written to register</param>
		/// <returns>true if read value is complementary to written value</returns>
		public bool Test(UInt16 _val)
		{
			// Test passes when OUT reads back as the bitwise complement of the value written to
			// IN; both share bits 0 to 15.
			In.SValue = _val;
			bool ret = true;
			Sync();
			UInt16 ret_val = (UInt16)Out.HValue;
			UInt16 compl = (UInt16)(0xFFFF & (~ret_val));

			if (_val != compl)
				ret = false;

			return ret;
		}
	}
}
