/*
 * A Hashtable of hardware parameters keyed by their Name. The accessors look up an entry by name
 * and read or write its SValue. PrepareForScan syncs every entry, and ResetAll resets every entry.
 * A name that is not present gives a null entry, so the accessors then throw
 * NullReferenceException.
 */
using System.Collections;
using melvania.lib.Interfaces;
using melvania.lib.HWEnv;

namespace melvania.sc.ScanLib
{
	/// <summary>
	/// Description of HParameterSet.
	/// </summary>
	public class HParameterSet : Hashtable, IHParameterSet
	{
		public HParameterSet() {}
		
		public void AddHParameter(IHardwareParameter cp)
		{
			// A second parameter with the same Name makes Add throw ArgumentException.
			this.Add(cp.Name,cp);
		}
		
		/// <summary>
		/// Always returns true once the lookup succeeds; only SValue is written here, and Sync is
		/// not called.
		/// </summary>
		public bool SetHParameter(string _id, int _val)
		{
			IHardwareParameter cp = (IHardwareParameter)this[_id];
			cp.SValue = _val;
			return true;
		}
		public void SyncHParameter(string _id)
		{
			IHardwareParameter cp = HParameterItem(_id);
			cp.Sync();
		}
		public int GetHParameter(string _id)
		{
			IHardwareParameter cp = (IHardwareParameter)this[_id];
			return cp.SValue;
		}
		
		public IHardwareParameter HParameterItem(string name)
		{
			return ((IHardwareParameter)this[name]);
		}
		
		public void ListHParameters()
		{
			System.Collections.IDictionaryEnumerator e = this.GetEnumerator();
			while (e.MoveNext())
			{
				HWEnv.WriteLine(e.Key.ToString());
			}
			
		}
		
		public TimeStamp PrepareForScan()
		{
			foreach (DictionaryEntry de in this)
			{
				((IHardwareParameter)de.Value).Sync();
			}
			return TimeStamp.Zero;
		}
		public void ResetAll()
		{
			foreach (DictionaryEntry de in this)
			{
				((IHardwareParameter)de.Value).Reset();
			}
		}
		
	}
}
