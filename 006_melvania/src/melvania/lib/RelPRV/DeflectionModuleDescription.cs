/*
 * Turns the deflection system record into one description per motor. CreateAll reflects over the
 * record's Item, wraps every non-null member whose name starts with "TmlMotor", and keys each one
 * by that member name. Each description reads Role and Enabled by reflection, and
 * DeflectionParameters picks the motor's parameter block by member name and wraps it as pan or
 * mirror parameters. Test walks a built table and writes names and roles to the log.
 */
using System;
using System.Reflection;
using System.Collections;

using melvania.lib.Gen;
using melvania.lib.RelPRVClasses;
using melvania.lib.Interfaces;


namespace melvania.lib.RelPRV
{
	internal class DeflectionModuleDescription : ModuleDescription, IDeflectionModuleDescription
	{
		private string m_name;

		/// <summary>
		/// Same lookup as ModuleDescription's: public field first, then public property, and null
		/// if neither exists.
		/// </summary>
		private static object GetFieldOrProperty(object x, string n)  
		{
			FieldInfo fi = x.GetType().GetField(n);
			if(fi != null) return fi.GetValue(x);
			PropertyInfo pi = x.GetType().GetProperty(n);
			if(pi != null) return pi.GetValue(x, null);
			return null;
		}




		public static Hashtable CreateAll(PARAMETERS prv)
		{
			Hashtable ht = new Hashtable();
			// With no deflection system the result is an empty table, not null.
			if(prv.HardwareConfiguration.DeflectionSystem == null) return ht;

			object obj = prv.HardwareConfiguration.DeflectionSystem.Item;

			FieldInfo[] fis = obj.GetType().GetFields();
			PropertyInfo[] pis = obj.GetType().GetProperties();

			ArrayList names = new ArrayList();

			foreach(FieldInfo fi in fis) 
			{
				names.Add(fi.Name);
			}

			foreach(PropertyInfo pi in pis) 
			{
				names.Add(pi.Name);
			}

			foreach(string n in names)  
			{
				object o = GetFieldOrProperty(obj, n);
				if(o == null) continue;
				if(!n.StartsWith("TmlMotor")) continue;
				object motó = new DeflectionModuleDescription(o, n);
				PropertyInfo p = motó.GetType().GetProperty("Name");
				string s = p.GetValue(motó, null) as string;
				// The key is the member name given to the constructor, so a member named
				// TmlMotor_1 is stored as "TmlMotor_1"; Hashtable.Add throws on a repeated key.
				ht.Add(s, motó);
			}

			return ht;
		}


		
		internal DeflectionModuleDescription(object _motor, string _name) : base(_motor) 
		{
			m_name = _name;
		}



		public override string Name    { get { return m_name; } }


		public virtual string Role    { get { return GetFieldOrProperty(m_mod, "Role").ToString(); } }


		public virtual bool Enabled     {  get { return (bool)GetFieldOrProperty(m_mod, "Enabled"); }  }

	

		public virtual IDeflectionParameters DeflectionParameters    
		{  get 
			{ 
				if(m_mod == null) return null;

				IDeflectionParameters ip = null;
				FieldInfo[] fis = m_mod.GetType().GetFields();
				PropertyInfo[] pis = m_mod.GetType().GetProperties();

				ArrayList names = new ArrayList();

				foreach(FieldInfo fi in fis) 
				{
					names.Add(fi.Name);
				}

				foreach(PropertyInfo pi in pis) 
				{
					names.Add(pi.Name);
				}

				foreach(string n in names)  
				{
					// Only the first member whose name ends in "Parameters" is used. A name not
					// starting with "Tml" gives null, a name starting with "TmlMotor_1" gives pan
					// parameters, and any other Tml name gives mirror parameters.
					if(n.EndsWith("Parameters"))  {
						object x = GetFieldOrProperty(m_mod, n);
						if(!n.StartsWith("Tml")) break;

						if(n.StartsWith("TmlMotor_1")) {
							ip = new TmlPanParameters((TmlMotor_1_ParametersType)x); 
						}
						else {
							ip = new TmlMirrorParameters((TmlMotor_ParametersType)x); 
						}
						break;   // вышли из for
					}
				}
		
				return ip; 
			}
		}


		public static void Test(Hashtable _ht)
		{
			foreach(object oj in _ht.Values) 
			{
				DeflectionModuleDescription md = (DeflectionModuleDescription)oj;
				LogWin.Default.LogEx.WriteLine(md.Name);
				LogWin.Default.LogEx.WriteLine(md.Role);
				IDeflectionParameters p = md.DeflectionParameters;
				if(p is ITmlPanParameters)  {
					ITmlPanParameters pp = (ITmlPanParameters)p;
					Hashtable ht = pp.TmlSetup;
				}
			}
		}

	} // class DeflectionModuleDescription
}
