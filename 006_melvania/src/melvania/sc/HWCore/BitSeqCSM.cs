/*
 * Defines a bit-sequence register with two 16-bit views of the same bits: W, which is write-only
 * and starts at 0, and R, which is read-only.
 */
namespace melvania.sc.HWCore
{
    /// <summary>
    /// Summary description for BitSeqCSM.
    /// </summary>
    public class BitSeqCSM : ADCRegister
    {
        public BitSeqCSM(ADCRegisters mm, string _name, int _offset)
            :
            base(mm, _name, (uint)_offset)
        {
            W = new CSRField(this, "W", 0, 16, AccessMode.WO);
            W.SValue = 0;
            R = new CSRField(this, "R", 0, 16, AccessMode.RO);
        }
        public CSRField W;
        public CSRField R;
    }
}
