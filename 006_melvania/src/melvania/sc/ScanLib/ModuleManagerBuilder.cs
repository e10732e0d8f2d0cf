using System;
using System.Collections;
using System.Reflection;

using melvania.lib.Interfaces;
using melvania.lib.RelPRV;
using melvania.sc.HWCore;
using melvania.sc.InitModules;

namespace melvania.sc.ScanLib
{
	/// <summary>
	/// Builds the module manager from the parameter file: the communication board and its LVDS
	/// (ADC) board, then the CBUS modules, the deflection system and the functional blocks, each
	/// through the builder class named after its description.
	/// </summary>
	public class ModuleManagerBuilder
	{
		protected IPrvContentS m_prvC;
		protected ModuleManager manager;

		public ModuleManager Manager { get { return manager; } }

		public ModuleManagerBuilder(IPrvContentS _prvC) : this(_prvC, null)
		{
		}

		public ModuleManagerBuilder(IPrvContentS _prvC, ErrorHandler eh)
		{
			Init(_prvC, eh);
		}

		protected virtual void Init(IPrvContentS _prvC, ErrorHandler eh)
		{
			m_prvC = _prvC;
			manager = new ModuleManager();
			if (eh == null)
				eh = new ErrorHandler();
			ErrorHandlerInit(eh);
		}

		protected void ErrorHandlerInit(ErrorHandler eh)
		{
			ModuleManager.ErrHandler = eh;
		}

		/// <summary>
		/// Concrete classes derived from baseType in its assembly, keyed by class name.
		/// </summary>
		protected Hashtable EnumerateProperSubclasses(Type baseType)
		{
			Hashtable ht = new Hashtable();
			foreach (Type t in baseType.Assembly.GetTypes())
			{
				if (!t.IsAbstract && t.IsSubclassOf(baseType))
					ht[t.Name] = t;
			}
			return ht;
		}

		/// <summary>
		/// For each description, creates the builder named like it (or like it with "_Builder"),
		/// passing args with the description in the last place, and runs it. A description
		/// without a builder is reported.
		/// </summary>
		protected void InstantiateByBuilders(Hashtable builders, Hashtable descriptions, Object[] args)
		{
			foreach (DictionaryEntry de in descriptions)
			{
				string name = (string)de.Key;
				Type bt = (Type)(builders[name] ?? builders[name + "_Builder"]);
				if (bt == null)
				{
					ModuleManager.ErrHandler.NotifyError("No builder for " + name, ErrorLevel.Error, ErrorLocation.ParameterFile);
					continue;
				}
				args[args.Length - 1] = de.Value;
				object builder = Activator.CreateInstance(bt, args);
				if (builder is ModuleBuilder)
					((ModuleBuilder)builder).InitModule();
				else
					((FunctionalBlockBuilder)builder).InstantiateFB();
			}
		}

		protected virtual void InstantiateDeflectionSystem()
		{
		}

		protected void InstantiateCommunicationModules()
		{
			IMCBspModule digital = null;
			IBA83ModuleDescription ba = null;
			foreach (IModuleDescription md in m_prvC.ModuleDescriptions().Values)
			{
				IBY73ModuleDescription by = md as IBY73ModuleDescription;
				if (by != null)
				{
					BY73Version ver = (BY73Version)Enum.Parse(typeof(BY73Version), by.BoardVer);
					BY7XModuleBase m = (ver >= BY73Version.BY74_A) ? (BY7XModuleBase)new BY74AModule(ver, by.MaintCode)
						: new BY73CModule(ver, by.MaintCode);
					manager.Add(m);
					manager.m_digital = m;
					digital = m;
					manager.Fblocks.AddFunctionalBlock(FBRole.Communication, new FBCommunicationModule(m, m));
				}
				if (md is IBA83ModuleDescription)
					ba = (IBA83ModuleDescription)md;
			}
			if (digital == null || ba == null)
				return;

			BAVersion bav = (BAVersion)Enum.Parse(typeof(BAVersion), ba.BoardVer);
			string kind = (bav.ToString().StartsWith("BA87") ? "BA87_" : "BA83_") + ba.ConvMode;
			Type mt = Type.GetType("melvania.sc.HWCore." + kind + "_Module");
			Type ct = Type.GetType("melvania.sc.ScanLib." + kind + "_ChainBuilder");
			if (mt == null || ct == null)
				throw new ApplicationException("Unsupported ADC board " + kind);
			LVDSModule lvds = (LVDSModule)Activator.CreateInstance(mt, new object[] { digital, bav });
			manager.Add(lvds);
			manager.Fblocks.AddFunctionalBlock(FBRole.ADC, (FunctionalBlock)Activator.CreateInstance(ct, new object[] { lvds }));
			manager.Fblocks.AddFunctionalBlock(FBRole.MainGenerator, new FBMainGenerator(digital, ba.Fcrystal, lvds));
		}

		public ModuleManager InstantiateModules(CBUSMapper map)
		{
			InstantiateCommunicationModules();
			InstantiateByBuilders(EnumerateProperSubclasses(typeof(CBUSModuleBuilder)), m_prvC.CBUSModuleDescriptions(), new Object[] { map, null });
			InstantiateDeflectionSystem();
			InstantiateByBuilders(EnumerateProperSubclasses(typeof(FunctionalBlockBuilder)), m_prvC.FunctionalConfigurations(), new Object[] { manager, null });
			return manager;
		}
	}
}
