/*
 * Base description of a hardware module record held as a plain object. Every value is looked up by
 * member name through reflection, with defaults when the member is missing. The static helpers are
 * also used by other descriptions.
 */
using System;
using System.Reflection;

using melvania.lib.Gen;
using melvania.lib.RelPRVClasses;
using melvania.lib.Interfaces;




namespace melvania.lib.RelPRV
{
	// описание модуля
	internal class ModuleDescription : IModuleDescription
	{
		protected object m_mod;

		/// <summary>
		/// Looks for a public instance field first, then a public property; gives null when neither
		/// exists, and a null x throws.
		/// </summary>
		public static object GetFieldOrProperty(object x, string n)
		{
			FieldInfo fi = x.GetType().GetField(n);
			if(fi != null) return fi.GetValue(x);
			PropertyInfo pi = x.GetType().GetProperty(n);
			if(pi != null) return pi.GetValue(x, null);
			return null;
		}
		/// <summary>
		/// A name with no matching field or property is ignored without error.
		/// </summary>
		public static void SetFieldOrProperty(object x, string n, object val)
		{
			FieldInfo fi = x.GetType().GetField(n);
			if(fi != null)  {fi.SetValue(x, val); return;}
			PropertyInfo pi = x.GetType().GetProperty(n);
			if(pi != null) pi.SetValue(x, val, null);
		}

		
		internal ModuleDescription(object mod)
		{
			m_mod = mod;
		}


		public virtual string Name { 
			get { 
					// If ToString gives the full type name, this returns the part between the last
					// dot and the last "Type", e.g. "melvania.lib.RelPRVClasses.BY73Type" gives
					// "BY73".
					string s = m_mod.ToString();
					int il = s.LastIndexOf('.');
					int ir = s.LastIndexOf("Type");
					return s.Substring(il + 1, ir - il - 1);
				}
		}


		public virtual int SerialNumber {
			get {
					object o;
					o = GetFieldOrProperty(m_mod, "MODULE_SN");
					if(o != null) return (int)o;
					return 0;
				}
		}


		public virtual MODULE_ID Id {
			get {
					object o;
					o = GetFieldOrProperty(m_mod, "MODULE_ID");
					if(o == null) return default(MODULE_ID);
					ModuleNameType mid = (ModuleNameType)o;
                    // The record's ModuleNameType value is matched to MODULE_ID by name, so both
                    // enums need the same names.
                    return (MODULE_ID)Enum.Parse(typeof(MODULE_ID), mid.ToString());
				}
		}


		public virtual string Description {
			get {
					object o;
					o = GetFieldOrProperty(m_mod, "MODULE_ID");
					if(o == null) return "";
					return o.ToString();
				}
		}


		public virtual int Version {
			get {
					object o;
					o = GetFieldOrProperty(m_mod, "Version");
					if(o == null) return 0;
					return (int)o;
				}
		}


	}   // class ModuleDescription	
}
