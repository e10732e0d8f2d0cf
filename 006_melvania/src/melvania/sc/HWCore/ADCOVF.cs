/*
 * Defines an ADC register that holds one read-only count field, CNT, covering bits 0 to 15.
 */
namespace melvania.sc.HWCore
{
    /// <summary>
    /// Summary description for ADCOVF.
    /// </summary>
    public class ADCOVF : ADCRegister
    {
        public ADCOVF(ADCRegisters mm, string _name, int _offset)
            :
            base(mm, _name, (uint)_offset)
        {
            CNT = new CSRField(this, "CNT", 0, 16, AccessMode.RO);
        }
        public CSRField CNT;
    }
}
