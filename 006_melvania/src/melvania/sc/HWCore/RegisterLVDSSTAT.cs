/*
 * Defines an LVDS status register with two read-only 8-bit counters: ERRCNT in the low byte and
 * MSGCNT in the high byte.
 */
using melvania.lib.HWEnv;

using melvania.sc.HWCore;

namespace melvania.sc.HWCore
{
    /// <summary>
    /// Summary description for RegisterLVDSSTAT.
    /// </summary>
    public class RegisterLVDSSTAT : MCBspRegister
    {
        public RegisterLVDSSTAT(MCBspRegisterSet mm, string _name, int _offset)
            :
            base(mm, _name, _offset)
        {
            MSGCNT = new CSRFieldRO(this, "MSGCNT", 8, 8);
            ERRCNT = new CSRFieldRO(this, "ERRCNT", 0, 8);
        }

        public CSRFieldRO MSGCNT;
        public CSRFieldRO ERRCNT;

    }

}
