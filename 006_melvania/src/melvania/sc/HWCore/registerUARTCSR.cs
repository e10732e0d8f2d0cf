/*
 * Exposes read-only EMPTY at bit 0, read-only FULL at bit 7, and a reset-type OVF bit at bit 15
 * that is staged to 0.
 */
namespace melvania.sc.HWCore
{
    public class RegisterUARTCSR : MCBspRegister 
    {
        public CSRBitReset OVF;
        public CSRBitRO FULL;
        public CSRBitRO EMPTY;

        public RegisterUARTCSR(MCBspRegisterSet mm, string _name, int _offset)
            : base(mm, _name, _offset)
        {
            OVF = new CSRBitReset(this, "OVF", 15);
            FULL = new CSRBitRO(this, "FULL", 7);
            EMPTY = new CSRBitRO(this, "EMPTY", 0);
            OVF.SValue = 0;
        }
    }
}
