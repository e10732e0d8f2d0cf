/*
 * Defines the reference divider register: enable in bit 15, sync in bit 14 and a 14-bit ratio in
 * bits 0–13. It is built enabled, with sync cleared and a ratio of 8.
 */
using melvania.sc.ScanLib;
using melvania.lib.HWEnv;


namespace melvania.sc.HWCore
{
    #region definiton

    /// <summary>
    /// Reference divider registers, 
    /// shared with PES section
    /// </summary>
    public class RefDivider : ADCRegister
    {
        public CSRBit CLKCSRENABLE;
        public CSRBit CLKCSRSYN;
        public CSRField Ratio;

        public RefDivider(ADCRegisters mm, string _name, int _offset)
            : base(mm, _name, (uint)_offset)
        {
            CLKCSRENABLE = new CSRBit(this, "CLKCSRENABLE", 15);
            CLKCSRENABLE.SValue = 1;
            CLKCSRSYN = new CSRBit(this, "CLKCSRSYN", 14);
            CLKCSRSYN.SValue = 0;
            // Bits 0–13 allow ratios from 0 to 16383.
            Ratio = new CSRField(this, "Ratio", 0, 14, AccessMode.RW);
            Ratio.SValue = 0x0008;
        }
    }

    #endregion
}
