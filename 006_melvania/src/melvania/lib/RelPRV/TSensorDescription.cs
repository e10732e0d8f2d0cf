/*
 * Describes one TSENSORType record, exposing its DS_EEPROM text and its INDEX as a string, the
 * same INDEX that StationDescription uses in its "TSENSOR#" key.
 */
using melvania.lib.Gen;

using melvania.lib.Interfaces;
using melvania.lib.RelPRVClasses;




namespace melvania.lib.RelPRV
{
	internal class TSensorDescription : FBDescription, ITSensorDescription
	{
		private TSENSORType TS { get { return (TSENSORType) this.m_pars; } } 

		internal TSensorDescription(object pars) : base(pars) { }

		public virtual string   DS_EEPROM {  get {return TS.DS_EEPROM; } }

		public virtual string   Idx    { get {return TS.INDEX.ToString(); }  }


	}	

}
