/*
 * Holds functional blocks by Id, and optionally by configuration path and by role. Registration
 * fills the Id table, the path table and the role table. InitializeHardware then runs the enabled
 * blocks in ascending InitOrder, and PrepareForScan prepares every enabled block. ErrHandler must
 * be assigned before a role conflict or a failed initialization is reported. Duplicate Ids or
 * paths make Hashtable.Add throw ArgumentException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using melvania.sc.ScanStreaming;
using melvania.lib.StreamFormats;
using melvania.lib.Gen;
using melvania.sc.HWCore;
using melvania.lib;
using melvania.lib.Interfaces;
using melvania.lib.HWEnv;

namespace melvania.sc.ScanLib
{
	/// <summary>
	/// Description of FunctionalBlocksManager.
	/// </summary>
	public class FunctionalBlocksManager
	{
		const string cstrPrefix = "HardwareConfiguration/CBUS_Configuration/";
		protected Hashtable m_FunctionalBlocks;
		protected Hashtable Roles;
		
		protected Hashtable m_Paths = new Hashtable();
		
		public IErrorHandlingInteface ErrHandler;
		
		public FunctionalBlocksManager ()
		{
			m_FunctionalBlocks = new Hashtable();
			Roles = new Hashtable();
		}
		
		public void AddFunctionalBlock(FunctionalBlock _fb)
		{
			m_FunctionalBlocks.Add(_fb.Id,_fb);
		}
		public void AddFunctionalBlock(string path, FunctionalBlock _fb)
		{
			m_Paths.Add(path,_fb);
			AddFunctionalBlock(_fb);
		}
		
		/// <summary>
		/// Counter that gives unique InitOrder values to blocks registered with the default order
		/// of 1000.
		/// </summary>
		int ArbitraryOrderMax = 1000;
		
		public void AddFunctionalBlock(FBRole role, FunctionalBlock _fb)
		{
			// Only the role overloads renumber. Three default-order blocks registered this way get
			// 1000, 1001 and 1002 in registration order.
			if (_fb.InitOrder == 1000)
			{
				_fb.InitOrder = ArbitraryOrderMax++;;
			}
			m_FunctionalBlocks.Add(_fb.Id,_fb);
			if (role != FBRole.NullRole)
			{
				_fb.Role = role;
				// The first block to claim a role keeps it. A later claimant is still registered
				// by Id and has its Role set, but it is left out of Roles and an error is
				// reported.
				if (Roles.Contains(role))
				{
					ErrHandler.NotifyError(String.Format("Conficting role {0} assignment: {1}",role,_fb.name()),
					                       ErrorLevel.Error, ErrorLocation.ParameterFile);
				}
				else
				{
					Roles.Add(role, _fb);
				}
			}
		}
		/// <summary>
		/// The path is added first, so a duplicate path throws before the block is registered at
		/// all.
		/// </summary>
		public void AddFunctionaBlock(string path, FBRole role, FunctionalBlock _fb)
		{
			m_Paths.Add(path,_fb);
			AddFunctionalBlock(role,_fb);
		}
		
		public System.Collections.ICollection AllBlocks
		{
			get	{	return m_FunctionalBlocks.Values;	}
		}
		
		/// <summary>
		/// Returns null when no block holds the role.
		/// </summary>
		public FunctionalBlock this [FBRole role]
		{
 		 	get 
 		 	{
 		 		if (Roles.ContainsKey(role)) return (FunctionalBlock)Roles[role];
 		 		return null;
 		 	}
		}
		
		public void InitializeSoftwareParameters()
		{
			IDictionaryEnumerator e = m_FunctionalBlocks.GetEnumerator();
			while (e.MoveNext())
			{
				((FunctionalBlock)e.Value).InitializeSoftwareParameters();		
			}
		}
		
		private class FBOrderComparer : IComparer
		{
			#region IComparer implementation
			public int Compare(object x, object y)
			{
				FunctionalBlock fx = (FunctionalBlock)x;
				FunctionalBlock fy = (FunctionalBlock)y;
				return new CaseInsensitiveComparer().Compare(fx.InitOrder, fy.InitOrder);
			}
			#endregion
		}
		
		public bool InitializeHardware()
		{
			bool bRet = true;
			FBOrderComparer comp = new FBOrderComparer();
			SortedList sl = new SortedList(m_FunctionalBlocks.Count);
			IDictionaryEnumerator e = m_FunctionalBlocks.GetEnumerator();
			while (e.MoveNext())
			{
				FunctionalBlock fb = (FunctionalBlock)e.Value;
				// SortedList keys must be unique: two blocks with the same InitOrder make Add
				// throw ArgumentException, which is not caught here.
				sl.Add(fb.InitOrder , fb);
			}
			
			e = sl.GetEnumerator();
			while (e.MoveNext())
			{
				FunctionalBlock fb = (FunctionalBlock)e.Value;
				// Disabled blocks are skipped. A block whose hardware is absent is only logged and
				// stays enabled.
				if (fb.FBlockEnabled)
				{
					if (fb.CheckHardwarePresence())
					{
						try
						{
							Env.WriteLine("Will Initialize FBLOCK {0} / {1}",fb.Role,fb.name());
							fb.InitializeHardware();
						}
						catch (System.Exception ex)
						{
							// A failure disables the block and makes the method return false, but
							// the loop goes on, so later blocks are still initialized.
							bRet = false;
							ErrHandler.NotifyError("Initialization failed: " + fb.name(), ex , ErrorLevel.Error, ErrorLocation.Hardware);
							fb.FBlockEnabled = false;
							Env.WriteLine("Failed Functional block disabled: {0}", fb.name());
						}
					} 
					else
					{
						Env.WriteLine("FBLock not available FBLOCK {0} / {1}",fb.Role,fb.name());
					}
				}
			}
			return bRet;
		}
		
		public void ListRolesPresence()
		{
			ListRolePresence(FBRole.Laser);
			ListRolePresence(FBRole.Signal);
			ListRolePresence(FBRole.Heterodyne);
			ListRolePresence(FBRole.Freq);			
			ListRolePresence(FBRole.LaserShutter);
			ListRolePresence(FBRole.ReceiverShutter);
			ListRolePresence(FBRole.LaserShutter);
			
			ListRolePresence(FBRole.HV);
			ListRolePresence(FBRole.HV_Correction);
			ListRolePresence(FBRole.IFGainSignal);
			
			ListRolePresence(FBRole.LaserTemperatureSensor);
			ListRolePresence(FBRole.ReceiverTemperatureSensor);
			ListRolePresence(FBRole.RFTemperatureSensor);
			
			ListRolePresence(FBRole.MirrorAxis);
			ListRolePresence(FBRole.PanAxis);
			ListRolePresence(FBRole.RFAttenuator);
			
		}
		/// <summary>
		/// Prints nothing for a role that is assigned to an enabled block; only unassigned roles
		/// and disabled blocks are logged.
		/// </summary>
		public void ListRolePresence(FBRole role)
		{
			if (!Roles.Contains(role))
			{
				Env.WriteLine("Role is not assigned: {0}",role);
			}
			else
			{
				FunctionalBlock fb = (FunctionalBlock)(Roles[role]);
				if (!fb.FBlockEnabled)
				{
					Env.WriteLine("Role {0} block is disabled",role);
				}
			}
		}
		
		
		public void ListFunctionalBlocks()
		{
			IDictionaryEnumerator e = m_FunctionalBlocks.GetEnumerator();
			while (e.MoveNext())
			{
				Env.WriteLine(e.Key.ToString());
			}
		}
		
		public TimeStamp PrepareForScan()
		{
			System.Collections.IDictionaryEnumerator e = m_FunctionalBlocks.GetEnumerator();
			TimeStamp max = new TimeStamp(0);
			while (e.MoveNext())
			{
				FunctionalBlock fb = (FunctionalBlock)e.Value;
				// Each enabled block's PrepareForScan is called, and its result goes to Max on the
				// accumulator, which starts at a zero timestamp. If no block is enabled, the zero
				// timestamp is returned.
				if (fb.FBlockEnabled) max.Max(fb.PrepareForScan());
			}
			return max;
		}
		/// <summary>
		/// Null and disabled blocks are ignored, and the returned timestamp is discarded.
		/// </summary>
		public void PrepareBlock(FunctionalBlock fb)
		{
			if (fb!=null)
			{
				if (fb.FBlockEnabled)
				{
					fb.PrepareForScan();
				}
			}
		}
	}
}
