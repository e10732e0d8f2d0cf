namespace melvania.sc.HWCore
{
	/// <summary>
	/// BBUSD data register used in BISS control by fpga and mcbsp interface
	/// </summary>
	public class RegisterBBUSD : MCBspRegister
	{
		public CSRFieldWO XMT;
		public CSRFieldRO RCV;

        public RegisterBBUSD(MCBspRegisterSet _r, string _name, int _offset)
            : base(_r, _name, _offset)
		{
			// XMT and RCV overlay the full 16-bit register.
			XMT = new CSRFieldWO(this, "XMT", 0, 16);
			RCV = new CSRFieldRO(this, "RCV", 0, 16);
		}
	}
}
