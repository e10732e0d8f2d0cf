namespace melvania.sc.HWCore
{
    /// <summary>
    /// DBGTOOL (ANG4) debug register to read wide unsigned numeric values
    /// </summary>
    public class RegisterDBGTOOL : MCBspRegister
    {
        /// <summary>
        /// Read value
        /// </summary>
        public CSRFieldWO V;

        /// <param name="mm">Register set</param>
        /// <param name="_offset">Offset from register origine</param>
        public RegisterDBGTOOL(MCBspRegisterSet mm, int _offset)
            : base(mm, "DBGTOOL", _offset)
        {
            // V is a write-only 16-bit field spanning the whole register. It is cleared at
            // construction.
            V = new CSRFieldWO(this, "V", 0, 16);
            V.SValue = 0;

        }

    }
}
