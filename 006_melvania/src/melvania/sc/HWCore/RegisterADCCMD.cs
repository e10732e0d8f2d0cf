/*
 * Maps a 16-bit ADC command register onto named bit and field objects. It then stages a default
 * value for every writable field. The read-only status bits are only declared and get no staged
 * value.
 */
namespace melvania.sc.HWCore
{
	/// <summary>
	/// ADC command register. Used to manage ADC clocks, XIL configuration, and  domain transfer.
	/// </summary>
	public class RegisterADCCMD : MCBspRegister
	{
        public CSRBitRO DCMOK;
        public CSRBitWO PSINC;
        public CSRBitRO PSDONE;
        public CSRBit STATMD;
        public CSRBit STATCLR;
        public CSRField CCLK_Divider;
        public CSRBit ANGS;
        public CSRBit LoadEnable;
        public CSRBit XIL_PROG; 
        public CSRBitRO DIN; 
        public CSRBit LVDSEnable; 
        public CSRBitRO ENBPIN; 
        public CSRBitRO DRPIN;
		public CSRBitRO DONE;

        public RegisterADCCMD(MCBspRegisterSet mm, string _name, int _offset)
            : base(mm, _name, _offset)
        {
            // Bits 0 through 15 are each used exactly once by these fields, with CCLK_Divider
            // taking bits 4 to 6. The word has no free bit left for a new field unless an existing
            // one moves.
            DCMOK = new CSRBitRO(this, "DCMOK", 0); 
			PSINC = new CSRBitWO(this, "PSINC", 3); 
			PSDONE = new CSRBitRO(this, "PSDONE", 12); 
			STATMD = new CSRBit(this, "STATMD", 1);
			STATCLR = new CSRBit(this, "STATCLR", 2);
			CCLK_Divider = new CSRField(this, "CCLK_Divider", 4, 3);
			ANGS = new CSRBit(this, "ANGS", 7);
			LoadEnable = new CSRBit(this, "LoadEnable", 8);
			XIL_PROG = new CSRBit(this, "XIL_PROG", 9);
            DIN = new CSRBitRO(this, "DIN", 10);
			LVDSEnable = new CSRBit(this, "LVDSEnable", 11);
			ENBPIN = new CSRBitRO(this, "ENBPIN", 13);
			DRPIN = new CSRBitRO(this, "DRPIN", 14);
			DONE = new CSRBitRO(this, "DONE", 15);
			
			//  Transfer defauls
			CCLK_Divider.SValue = 1;
			ANGS.SValue = 0;
			LoadEnable.SValue = 0;
			LVDSEnable.SValue = 0;
			XIL_PROG.SValue = 0;
			PSINC.SValue = 0;
			STATMD.SValue = 0;
			// Unlike the other single bits, which are staged as 0, STATCLR is staged as 1.
			STATCLR.SValue = 1;
		}
    }   
}
