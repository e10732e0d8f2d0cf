/*
 * Defines an encoder stream register. ID is read-write in bits 0 to 7 and is set from the
 * constructor argument. TMIN in bits 8 to 11 and TMAX in bits 12 to 15 both start at 0.
 */
namespace melvania.sc.HWCore
{
    /// <summary>
    /// Summary description for RegisterASTRM.
    /// </summary>
    public class RegisterASTRM : MCBspRegister
    {
        public RegisterASTRM(MCBspRegisterSet _r, string _name, int _offset, uint _id)
            :
            base(_r, _name, _offset)
        {
            ID = new CSRFieldRW(this, "ID", 0, 8);
            ID.SValue = _id;
            TMIN = new CSRFieldRW(this, "TMIN", 8, 4);
            TMIN.SValue = 0;
            TMAX = new CSRFieldRW(this, "TMAX", 12, 4);
            TMAX.SValue = 0;
        }
        public CSRFieldRW ID;
        public CSRFieldRW TMIN;
        public CSRFieldRW TMAX;
    }
}
