/*
 * Maps the DATCSR register onto twelve enable bits, each staged to 0. ADC_Enable is bit 0,
 * ANG0..ANG3 are bits 1..4, CBUSD_Enable is bit 5, Xtim_Enable is bit 6, IDX0..IDX3 are bits 7..10
 * and ANG4_Enable is bit 11.
 */
namespace melvania.sc.HWCore
{
    public class RegisterDATCSR : MCBspRegister
    {
        /// <summary>
        /// ANGX_Enable has five entries while IDXX_Enable has four, so index 4 is valid only for
        /// the angle array. ANGX_Enable[4] maps to bit 11, not bit 5, because bit 5 is already
        /// taken by CBUSD_Enable.
        /// </summary>
        public CSRBit[] ANGX_Enable;
        public CSRBit[] IDXX_Enable;
        public CSRBit ADC_Enable;
        public CSRBit ANG0_Enable;
        public CSRBit ANG1_Enable;
        public CSRBit ANG2_Enable;
        public CSRBit ANG3_Enable;
        public CSRBit CBUSD_Enable;
        public CSRBit Xtim_Enable;
        public CSRBit IDX0_Enable;
        public CSRBit IDX1_Enable;
        public CSRBit IDX2_Enable;
        public CSRBit IDX3_Enable;
        public CSRBit ANG4_Enable;

        public RegisterDATCSR(MCBspRegisterSet mm, int _offset)
            : base(mm, "DATCSR", _offset)
        {
            ADC_Enable = new CSRBit(this, "ADC_Enable", 0);
            ANG0_Enable = new CSRBit(this, "ANG0_Enable", 1);
            ANG1_Enable = new CSRBit(this, "ANG1_Enable", 2);
            ANG2_Enable = new CSRBit(this, "ANG2_Enable", 3);
            ANG3_Enable = new CSRBit(this, "ANG3_Enable", 4);
            // ANG4_Enable is created before the array is built, so index 4 holds a live object
            // rather than null.
            ANG4_Enable = new CSRBit(this, "ANG4_Enable", 11);
            ANGX_Enable = new CSRBit[] { ANG0_Enable, ANG1_Enable, ANG2_Enable, ANG3_Enable, ANG4_Enable };
            CBUSD_Enable = new CSRBit(this, "CBUSD_Enable", 5);
            Xtim_Enable = new CSRBit(this, "Xtim_Enable", 6);
            IDX0_Enable = new CSRBit(this, "IDX0_Enable", 7);
            IDX1_Enable = new CSRBit(this, "IDX1_Enable", 8);
            IDX2_Enable = new CSRBit(this, "IDX2_Enable", 9);
            IDX3_Enable = new CSRBit(this, "IDX3_Enable", 10);
            IDXX_Enable = new CSRBit[] { IDX0_Enable, IDX1_Enable, IDX2_Enable, IDX3_Enable };

            ADC_Enable.SValue = 0;
            ANG0_Enable.SValue = 0;
            ANG1_Enable.SValue = 0;
            ANG2_Enable.SValue = 0;
            ANG3_Enable.SValue = 0;
            ANG4_Enable.SValue = 0;
            CBUSD_Enable.SValue = 0;
            Xtim_Enable.SValue = 0;
            IDX0_Enable.SValue = 0;
            IDX1_Enable.SValue = 0;
            IDX2_Enable.SValue = 0;
            IDX3_Enable.SValue = 0;
        }
    }
}
