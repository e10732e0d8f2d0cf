/*
 * Abstract base for module initialisers. It stores the module manager singleton and, when given, a
 * module description, and each subclass does its setup in InitModule.
 */
using melvania.sc.HWCore;
using melvania.sc.ScanLib;
using melvania.lib.HWEnv;
using melvania.lib.Interfaces;

namespace melvania.sc.InitModules
{
    public abstract class ModuleBuilder
    {
        protected IModuleDescription ModuleDescription;
        /// <summary>
        /// gx and Mapping are not assigned here and are left for subclasses.
        /// </summary>
        protected ModuleBase gx;
        protected ModuleManager manager;
        protected CBUSMapper Mapping;
        public ModuleBuilder(IModuleDescription moddescr)
        {
            manager = ModuleManager.Instance;
            ModuleDescription = moddescr;
        }

        /// <summary>
        /// This constructor ignores ModuleName and leaves ModuleDescription null.
        /// </summary>
        public ModuleBuilder(string ModuleName)
        {
            manager = ModuleManager.Instance;
        }

        public abstract void InitModule();

    }
}
