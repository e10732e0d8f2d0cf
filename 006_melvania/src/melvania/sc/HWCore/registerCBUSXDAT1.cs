/*
 * Maps one 16-bit word onto two write-only byte fields with no staged defaults: CBUS_ADR in bits
 * 0..7 and CBUS_CMD in bits 8..15.
 */
namespace melvania.sc.HWCore
{
    public class RegisterCBUSXDAT1 : MCBspRegister
    {
        public CSRFieldWO CBUS_ADR;
        public CSRFieldWO CBUS_CMD;

        public RegisterCBUSXDAT1(MCBspRegisterSet mm, int _offset)
            : base(mm, "CBUSXDAT1", _offset)
        {
            CBUS_ADR = new CSRFieldWO(this, "CBUS_ADR", 0, 8);
            CBUS_CMD = new CSRFieldWO(this, "CBUS_CMD", 8, 8);
        }
    }
}
