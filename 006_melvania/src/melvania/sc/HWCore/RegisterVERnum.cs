/*
 * Defines a version register split into two read-only bytes: VERl in bits 0 to 7 and VERh in bits
 * 8 to 15.
 */
using melvania.lib.HWEnv;

using melvania.sc.HWCore;

namespace melvania.sc.HWCore
{
    /// <summary>
    /// Summary description for RegisterVERnum.
    /// </summary>
    public class RegisterVERnum : MCBspRegister
    {
        public RegisterVERnum(MCBspRegisterSet mm, string _name, int _offset)
            :
            base(mm, _name, _offset)
        {
            VERh = new CSRFieldRO(this, "VERh", 8, 8);
            VERl = new CSRFieldRO(this, "VERl", 0, 8);
        }

        public CSRFieldRO VERh;
        public CSRFieldRO VERl;

    }

}
