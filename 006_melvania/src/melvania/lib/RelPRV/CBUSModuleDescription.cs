/*
 * Describes a CBUS module and builds, once at construction, a ProcessorDescr from the module's
 * Processors and the CBUS parameter list, which it then exposes.
 */
using melvania.lib.Gen;

using melvania.lib.Interfaces;
using melvania.lib.RelPRVClasses;




namespace melvania.lib.RelPRV
{
	// описание модуля на шине CBUS 
	internal class CBUSModuleDescription : ModuleDescription, ICBUSModuleDescription	
	{
		private ProcessorDescr  m_pd;


		internal CBUSModuleDescription(CBUSModuleType _cb, CBUS_ParameterType[] _cbp) : base(_cb) 
		{  
			m_pd = new ProcessorDescr(_cb.Processors, _cbp);
		}


		public virtual IProcessorDescr ProcessorDescr { get { return m_pd; } }    

	}
}
