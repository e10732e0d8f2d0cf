using melvania.sc.ScanLib;
using melvania.lib.HWEnv;


namespace melvania.sc.HWCore
{
    #region register definitions

    //shared with 14PES

    /// <summary>
    /// Read-only register for FPGA version current number
    /// </summary>
    public class RegisterVERnumADC : ADCRegister
    {
        public CSRFieldRO VERh;
        public CSRFieldRO VERl;
        public RegisterVERnumADC(ADCRegisters mm, string _name, int _offset)
            : base(mm, _name, (uint)_offset)
        {
            // VERh is bits 8 to 15 and VERl bits 0 to 7. Example: a raw 0x0203 gives VERh 2 and
            // VERl 3.
            VERh = new CSRFieldRO(this, "VERh", 8, 8);
            VERl = new CSRFieldRO(this, "VERl", 0, 8);
        }
    }
    #endregion
}
