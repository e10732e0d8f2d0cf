namespace melvania.sc.HWCore
{
	/// <summary>
	/// ADCFIFODEPTH not present,  is mentioned in vhd as legacy.
	/// </summary>
    public class RegisterFIFODEPTH : MCBspRegister
    {
		public CSRFieldRO MAXDEPTH;
		public CSRFieldRO AVGDEPTH;
		public CSRFieldWO STATRESET;
		
        public RegisterFIFODEPTH(MCBspRegisterSet mm, int _offset)
            : base(mm, "FIFODEPTH", _offset)
		{
			MAXDEPTH = new CSRFieldRO(this, "MAXDEPTH", 0, 8);
			AVGDEPTH = new CSRFieldRO(this, "AVGDEPTH", 8, 8);
			// STATRESET overlays both statistics bytes for writing.
			STATRESET = new CSRFieldWO(this, "STATRESET", 0, 16);
			STATRESET.SValue = 0;
		}
	}
}
