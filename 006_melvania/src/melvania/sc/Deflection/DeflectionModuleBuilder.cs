/*
 * Base for builders of deflection modules. The constructor takes gx from the parent of the
 * manager's communication module. For enabled descriptions only, InitModule passes the deflection
 * parameters to the subclass's InitModuleParameters and then registers fb under the described
 * role, if one is given.
 */
using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;
using melvania.sc.HWCore;
using melvania.sc.InitModules;
using melvania.sc.ScanLib;

namespace melvania.sc.Deflection
{
    public abstract class DeflectionModuleBuilder : ModuleBuilder
    {

        public DeflectionModuleBuilder(IModuleDescription moddescr) : base(moddescr)
        {
            FBCommunicationModule m_fb_comm = manager.GetCommunicationModule();
            gx = m_fb_comm.parent;
        }

        protected ModuleFunctionalBlock fb;

        protected abstract string ParametersPath { get; }

        public abstract void InitModuleParameters(IDeflectionParameters prm);


        public override void InitModule()
        {

            // The cast throws InvalidCastException if the description does not implement
            // IDeflectionModuleDescription.
            var moduleDescr = (IDeflectionModuleDescription)ModuleDescription;
            string name = ModuleDescription.Name;

            if (!moduleDescr.Enabled) return;

            // fb is registered only after this call, so fb as set here is what gets registered.
            InitModuleParameters(moduleDescr.DeflectionParameters);

            // An empty role skips registration.
            if (moduleDescr.Role != "")
            {
                FBRole Role = FunctionalBlock.RoleFromString(moduleDescr.Role);
                manager.Fblocks.AddFunctionalBlock(Role, fb);
            }
        }

    }
}
