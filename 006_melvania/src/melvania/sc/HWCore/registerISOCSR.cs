/*
 * Maps the ISOCSR register. It has an 8-bit ISOTST field at bits 0..7, then TestEnable,
 * ExternalOutputEnable and InterfaceDataEnable at bits 8, 9 and 10, and a write-only SDRAMinit bit
 * at 11. All of them are staged to 0, and bits 12 to 15 are left unmapped.
 */
namespace melvania.sc.HWCore
{
    public class RegisterISOCSR : MCBspRegister
    {
        public CSRField ISOTST;
        public CSRBit TestEnable;
        public CSRBit ExternalOutputEnable;
        public CSRBit InterfaceDataEnable;
        public CSRBitWO SDRAMinit;

        public RegisterISOCSR(MCBspRegisterSet mm, int _offset)
            : base(mm, "ISOCSR", _offset)
        {
            ISOTST = new CSRField(this, "ISOTST", 0, 8);
            ISOTST.SValue = 0;
            TestEnable = new CSRBit(this, "TestEnable", 8);
            ExternalOutputEnable = new CSRBit(this, "ExternalOutputEnable", 9);
            SDRAMinit = new CSRBitWO(this, "SDRAMinit", 11);
            InterfaceDataEnable = new CSRBit(this, "InterfaceDataEnable", 10);
            InterfaceDataEnable.SValue = 0;
            ISOTST.SValue = 0;
            TestEnable.SValue = 0;
            ExternalOutputEnable.SValue = 0;
            SDRAMinit.SValue = 0;
        }
    }
}
