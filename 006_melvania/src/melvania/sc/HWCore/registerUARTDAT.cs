/*
 * Bits 0..7 are shared by write-only XMT and read-only RCV. Read-only VALID sits at bit 8 and
 * read-only OVF at bit 15, and nothing is staged.
 */
namespace melvania.sc.HWCore
{
	public class RegisterUARTDAT : MCBspRegister
	{
		public CSRFieldWO XMT;
		public CSRFieldRO RCV;
		public CSRBitRO OVF;
		public CSRBitRO VALID;

        public RegisterUARTDAT(MCBspRegisterSet _r, string _name, int _offset)
            : base(_r, _name, _offset)
		{
			XMT = new CSRFieldWO(this, "XMT", 0, 8);
			RCV = new CSRFieldRO(this, "RCV", 0, 8);
			OVF = new CSRBitRO(this, "OVF", 15);
			VALID = new CSRBitRO(this, "VALID", 8);
		}
	}
}
