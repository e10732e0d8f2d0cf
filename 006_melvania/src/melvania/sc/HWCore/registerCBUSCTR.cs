/*
 * Lays out a control register as a 4-bit MODE at bits 0..3, a 2-bit PRESC at bits 4..5 and a 6-bit
 * DELAY at bits 6..11, each staged to 0.
 */
namespace melvania.sc.HWCore
{
    public class RegisterCBUSCTR : MCBspRegister
    {
        public CSRFieldRW MODE;
        public CSRFieldRW PRESC;
        public CSRFieldRW DELAY;

        public RegisterCBUSCTR(MCBspRegisterSet mm, int _offset)
            : base(mm, "CBUSCTR", _offset)
        {
            MODE = new CSRFieldRW(this, "MODE", 0, 4);
            PRESC = new CSRFieldRW(this, "PRESC", 4, 2);
            DELAY = new CSRFieldRW(this, "DELAY", 6, 6);
            MODE.SValue = 0;
            PRESC.SValue = 0;
            DELAY.SValue = 0;
        }
    }
}
