namespace melvania.sc.HWCore
{
    public class RegisterCBUSXDAT2 : MCBspRegister
    {
        //  lo byte is CBUSXDAT2 lo byte
        public CSRFieldWO CBUS_P0;
        //  hi byte is CBUSXDAT2 hi byte
        public CSRFieldWO CBUS_P1;

        public RegisterCBUSXDAT2(MCBspRegisterSet mm, int _offset)
            : base(mm, "CBUSXDAT2", _offset)
        {
            // The two command parameters share one 16-bit write.
            CBUS_P0 = new CSRFieldWO(this, "CBUS_P0", 0, 8);
            CBUS_P1 = new CSRFieldWO(this, "CBUS_P1", 8, 8);
        }
    }
}
