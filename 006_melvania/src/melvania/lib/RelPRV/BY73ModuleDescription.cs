/*
 * Describes BY73-family modules. The base class stores whichever of the five accepted parameter
 * types is passed in, and BoardVer and MaintCode are found on it by reflection, so each type needs
 * those members.
 */
using melvania.lib.Gen;

using melvania.lib.Interfaces;
using melvania.lib.RelPRVClasses;




namespace melvania.lib.RelPRV
{
	// описание BY73
	internal class BY73ModuleDescription : ModuleDescription, IBY73ModuleDescription
	{
		internal BY73ModuleDescription(BY73Type    pars) : base (pars) { }
		internal BY73ModuleDescription(BY73BType   pars) : base (pars) { }
		internal BY73ModuleDescription(BY73CType   pars) : base (pars) { }
		internal BY73ModuleDescription(BY73HType   pars) : base (pars) { }
		internal BY73ModuleDescription(BY74AType   pars) : base (pars) { }


		public string BoardVer { get  { object o = GetFieldOrProperty(m_mod, "BoardVer"); return o.ToString(); } }
		/// <summary>
		/// MaintCode must be a boxed int; a missing member gives null and the unboxing cast throws.
		/// </summary>
		public int MaintCode   { get { object o = GetFieldOrProperty(m_mod, "MaintCode"); return (int)o; } }
	}
}
