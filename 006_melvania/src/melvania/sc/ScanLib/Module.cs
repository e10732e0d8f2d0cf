/*
 * Names a module and always reports its hardware present; ToString prefixes the name with "Module
 * ".
 */
using melvania.sc.HWCore;

namespace melvania.sc.ScanLib
{
    public class Module : ModuleBase
    {
        public Module(string _name): base(_name) { }
        public override string ToString()
        {
            return "Module " + Name;
        }

        public override bool CheckHardwarePresense()
        {
            return true;
        }
    }
}
