/*
 * Defines the bit-sequence data register with write-only DATAOUT and read-only DATAIN fields over
 * bits 0 to 15.
 */
namespace melvania.sc.HWCore
{
    /// <summary>
    /// Summary description for BitSeqData.
    /// </summary>
    public class BitSeqData : ADCRegister
    {
        public BitSeqData(ADCRegisters mm, string _name, int _offset)
            :
            base(mm, _name, (uint)_offset)
        {
            DATAOUT = new CSRField(this, "DATAOUT", 0, 16, AccessMode.WO);
            DATAIN = new CSRField(this, "DATAIN", 0, 16, AccessMode.RO);
        }

        /// <summary>
        /// This override does nothing, so a sync writes neither the main CSR nor this register.
        /// </summary>
        public override void _Sync()
        {
            // no synchronization needed
        }

        public CSRField DATAOUT;
        public CSRField DATAIN;
    }
}
