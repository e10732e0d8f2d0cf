/*
 * Splits a 16-bit register into write-only fields and read-only status bits. The write-only fields
 * are a 7-bit REGNUM_W at bits 0..6, RWflag_W at bit 7 and CMD_W at bit 8, all staged to 0. The
 * read-only status bits are TOUT, PE and BUSY at bits 13 to 15, and bits 9 to 12 are left
 * unmapped.
 */
namespace melvania.sc.HWCore
{
	/// <summary>
	/// BBUSA command register used in BISS control by fpga and mcbsp interface.
	/// </summary>
	public class RegisterBBUSA : MCBspRegister
	{
        public CSRFieldWO REGNUM_W;
        public CSRBitWO RWflag_W;
        public CSRBitWO CMD_W;
        public CSRBitRO TOUT;
        public CSRBitRO PE;
        public CSRBitRO BUSY;

        public RegisterBBUSA(MCBspRegisterSet mm, string _name, int _offset)
            : base(mm, _name, _offset)
        {
			REGNUM_W = new CSRFieldWO(this, "REGNUM_W", 0, 7);
			REGNUM_W.SValue = 0;
			RWflag_W = new CSRBitWO(this, "RWflag_W", 7);
			RWflag_W.SValue = 0;
			CMD_W = new CSRBitWO(this, "CMD_W", 8);
			CMD_W.SValue = 0;
			TOUT = new CSRBitRO(this, "TOUT", 13);
			PE = new CSRBitRO(this, "PE", 14);
			BUSY = new CSRBitRO(this, "BUSY", 15);
			
		}
	}
}
