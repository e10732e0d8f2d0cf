namespace melvania.sc.HWCore
{
	/// <summary>
	/// Register ADCFIFOCTR used in ADC data path
	/// </summary>
    public class RegisterFIFOCTR : MCBspRegister
    {
        public CSRBit ZERPTR;
       
        public RegisterFIFOCTR(MCBspRegisterSet mm, int _offset)
            : base(mm, "FIFOCTR", _offset)
		{
			// ZERPTR is bit 0.
			ZERPTR = new CSRBit(this, "ZERPTR", 0);
		}
	}
}
