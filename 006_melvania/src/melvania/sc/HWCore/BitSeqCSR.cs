/*
 * Defines the bit-sequence control register. LENGTH covers bits 0 to 13 and starts at 8, ENABLE is
 * bit 15 and starts set, and bit 14 has no field.
 */
namespace melvania.sc.HWCore
{
    /// <summary>
    /// Summary description for BitSeqCSR.
    /// </summary>
    public class BitSeqCSR : ADCRegister
    {
        public BitSeqCSR(ADCRegisters mm, string _name, int _offset)
            :
            base(mm, _name, (uint)_offset)
        {
            ENABLE = new CSRBit(this, "ENABLE", 15);
            ENABLE.SValue = 1;
            LENGTH = new CSRField(this, "LENGTH", 0, 14, AccessMode.RW);
            LENGTH.SValue = 8;
        }
        public CSRBit ENABLE;
        public CSRField LENGTH;
    }
}
