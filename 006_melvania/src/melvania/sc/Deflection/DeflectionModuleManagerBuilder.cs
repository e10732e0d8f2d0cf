/*
 * Builds the module manager for a scanner and picks the manager type from the scanner
 * identification. With no identification, or an UNDEF deflection system, a plain ModuleManager is
 * used. Otherwise a DeflectionModuleManager is seeded with the deflection info's AX offset.
 * Deflection instantiation finds builder subclasses of DeflectionModuleBuilder, runs them against
 * the provider's deflection module descriptions, and then makes sure a power-activator block
 * exists.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.lib.RelPRV;

using melvania.sc.ScanLib;
using melvania.sc.InitModules;

namespace melvania.sc.Deflection {
	public class DeflectionModuleManagerBuilder : ModuleManagerBuilder {

		protected override void Init( IPrvContentS _prvC, ErrorHandler eh) {
            // m_prvC must be set first because the lookups below, and InstantiateDeflectionSystem,
            // read through it.
            m_prvC = _prvC;
            ScannerIdentification scanId = m_prvC.ScannerIdentification();
			if ( scanId == null || scanId.DeflectionSystem == DEFLECTIONSYSTEM.UNDEF)
				manager = new ModuleManager();
			else {
				IDeflectionInfo defInfo = m_prvC.GetDeflectionInfo( m_prvC.Config);
				// The offset stays 0 when no deflection info is found, so a deflection manager is
				// still created.
				double axOffset = 0;
				if ( defInfo != null)
					axOffset = defInfo.AX;
				manager = new DeflectionModuleManager( axOffset);
			}
			// A fresh ErrorHandler replaces a null one, so ErrorHandlerInit always gets an
			// instance.
			if ( eh == null)
				eh = new ErrorHandler();
			ErrorHandlerInit( eh);	
		}

        public DeflectionModuleManagerBuilder(IPrvContentS _prvC)
			: base( _prvC) {
		}

		public DeflectionModuleManagerBuilder( IPrvContentS _prvC, ErrorHandler eh)
			: base( _prvC, eh) {
		}

		protected override void InstantiateDeflectionSystem() {
			Type defType = Type.GetType("melvania.sc.Deflection.DeflectionModuleBuilder");
			Hashtable builders = EnumerateProperSubclasses(defType);
			Object[] args = new Object[1];
			Object[] arglist = args;
			InstantiateByBuilders( builders, m_prvC.DeflectionModuleDescriptions(), arglist);
			// This runs after the deflection builders, so a block they already created under
			// FBTmlActivator is found and kept.
			InstantiatePowerActivatorFB();
		}

        protected void InstantiatePowerActivatorFB()
        {
            FunctionalBlock tmlBridge = manager.Fblocks[FBRole.FBTmlActivator];
            // A new FBTmlActivator builder is used only when the manager has no block under that
            // role.
            if (tmlBridge == null)
            {
                FBTmlActivator_Builder bridgeBuilder = new FBTmlActivator_Builder(manager, null);
                bridgeBuilder.InstantiateFB();
            }
        }
    }
}
