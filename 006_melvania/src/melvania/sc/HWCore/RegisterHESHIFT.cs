namespace melvania.sc.HWCore
{
	/// <summary>
	/// HSHIFT register contains:
	/// 1) Angle encoder window shift with respect to the hall edge.
	/// 2) Catch range in angle encoder clock units.
	/// 3) Angle encoder resolution selection.
	/// 
	/// Shift value for window shifting. Number of clock cycles between hall sensor edge and beginning of window.
	/// </summary>
	public class RegisterHESHIFT : MCBspRegister
	{
		public enum SSELField
		{
			/// <summary>
			/// The value written to SSEL also indexes the table of powers of two in
			/// RegisterHESTEP.CalculateISTEP.
			/// </summary>
			Enc180000 = 0,
			Enc36000 = 1,
			EncUSDigital = 2,
			Enc2048 = 3
		}

		public CSRFieldRW OFFSET;
		public CSRFieldRO HSEL;
		public CSRFieldRW CATCH;
		public CSRFieldRW SSEL;

        public RegisterHESHIFT(MCBspRegisterSet _r, string _name, int _offset)
            : base(_r, _name, _offset)
		{
			
			// OFFSET is 11 bits wide, so it ranges from 0 to 2047.
			OFFSET = new CSRFieldRW(this, "OFFSET", 0, 11);
			OFFSET.SValue = 0;
			HSEL = new CSRFieldRO(this, "HSEL", 11, 1);
			CATCH = new CSRFieldRW(this, "CATCH", 12, 1);
			// CATCH starts at 1.
			CATCH.SValue = 1;
			SSEL = new CSRFieldRW(this, "SSEL", 14, 2);
			SSEL.SValue = 0;
		}
	}
}
