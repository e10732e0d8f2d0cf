/*
 * Models each hardware parameter as two values: SValue, set by software, and HValue, the last
 * value written to the device. Setting SValue clears the synchronized flag when it differs from a
 * known HValue. Sync calls the subclass _Sync to write the device, and only then records HValue
 * and the flag. CBUSHParameter registers itself with its station on construction and converts
 * SValue through the subclass _ConvertValue. It writes the result to the station at
 * ParameterOffset. Set, SoftSet and ForcedSet differ in whether and when that write happens.
 */
using System;
using melvania.lib;
using melvania.lib.HWEnv;
using melvania.lib.Gen;
using melvania.lib.Interfaces;

namespace melvania.sc.ScanLib
{
	public abstract class HParameter : IHardwareParameter
	{
		protected int _SValue;
		protected int _HValue;

		protected bool _HasSValue = false;
		protected bool _HasHValue = false;
		/// <summary>
		/// Meaningful only together with _HasHValue; IsSynchronized combines both.
		/// </summary>
		protected bool _IsSynchronized = false;

		protected bool _EmulationMode = false;


		public string id; // used in descendand's FullName consruct. Must be visible in descendant's constructor

		public abstract void _Sync();
		public string Name
		{
			get { return id.ToString();}
		}

		protected HParameter(string _id)
		{
			id = _id;
		}
		public virtual string FullName
		{
			get { return Name; }
		}
		
		public virtual int SValue
		{
			get
			{
				if (_HasSValue) return _SValue;
				throw new Exception("Attempt to retrieve unexistent SValue for" + FullName);
			}
			// Setting a value equal to a known HValue leaves the flag as it was, so after HValue 5
			// is synced, SValue = 5 keeps it true. A different value clears the flag. With no
			// HValue the flag is untouched, but IsSynchronized is false anyway.
			set
			{
				_SValue = value;
				if (_HasHValue && _HValue != _SValue)
					_IsSynchronized = false;
				_HasSValue = true;
			}
		}

		public bool HasSValue
		{
			get { return _HasSValue; }
		}

		public int HValue
		{
			get
			{
				// In emulation mode this returns the field even if it was never synced, which is 0
				// when unset.
				if (_HasHValue || EmulationMode) return _HValue;
				throw new Exception("Attempt to retrieve unexistent HValue for" + FullName);
			}
		}

		public bool HasHValue
		{
			get { return _HasHValue; }
		} 

		public bool IsSynchronized
		{
			get { return _HasHValue && _IsSynchronized; }
		}
		
		/// <summary>
		/// Throws when no SValue exists, and skips device access when already synchronized. HValue
		/// and the flags change only after _Sync returns, so a throwing _Sync leaves the parameter
		/// unsynchronized and a later Sync tries again.
		/// </summary>
		public virtual void Sync()
		{
			if (!_HasSValue)
				throw new Exception("Attempt to synchronize unexistent SValue for" + FullName);
			if (HWDebugging.Trace.CBUSTrace)
				Env.WriteLine("Sync: HParam={0} IsSynchronized={1} _SValue={2} ", Name, IsSynchronized, _SValue);
			
			if (IsSynchronized) return;

			_Sync();
			
			_HValue          = _SValue;
			_IsSynchronized  = true;
			_HasHValue       = true; // Key issue: the device actually got updated
		}


		/// <summary>
		/// Forgets the device value so that the next Sync writes again; SValue is kept.
		/// </summary>
		public void Reset()
		{
			_HasHValue = false;
			_IsSynchronized = false;
		}

		public virtual bool EmulationMode
		{
			get
			{
				return _EmulationMode;
			}
			set
			{
				_EmulationMode = value;
			}
		}
	}

	public abstract class CBUSHParameter : HParameter, ICbusParameter
	{
		public CBUSStation Station;
		/// <summary>
		/// Holds the real station while Station points at an emulated copy.
		/// </summary>
		CBUSStation _savedStation;


		CBUSFunctionalBlock FBparent;

		public CBUSParams ID;


		protected int ParameterOffset;
		protected abstract int _ConvertValue();

		public CBUSHParameter(CBUSParams _id, CBUSFunctionalBlock _fb)
			:base (_id.ToString()) 
		{
			Station = _fb.Station;
			ID = _id;
			FBparent = _fb;
			Station.Register(this);
		}

		public CBUSHParameter(CBUSParams _id, CBUSStation _st)
			:base (_id.ToString())
		{
			Station = _st;
			ID = _id;
			FBparent = null;
			Station.Register(this);
		}


		/// <summary>
		/// The getter reflects the current station. Turning emulation on saves the station and
		/// swaps in a new CBUSStation built from it, doing nothing if the station already emulates.
		/// Turning it off restores the saved station only if that station is not emulating, and
		/// throws otherwise.
		/// </summary>
		public override bool EmulationMode 
		{
			get { return Station.EmulationMode; }
			set
			{
				if (value == true)
				{
					if (Station.EmulationMode) return;
					_savedStation = Station;
					Station = new CBUSStation(Station);
					return;
				}
				
				if (_savedStation != null && !_savedStation.EmulationMode)
				{
					Station = _savedStation;
					return;
				}

				throw new Exception("Cannot switch off EmulationMode while parent Station is in Emulation mode" + FullName);
			}
		}

		/// <summary>
		/// Adds this parameter to its functional block; parameters built directly on a station have
		/// no block and are skipped.
		/// </summary>
		public void Register()
		{
			if (FBparent != null)
				FBparent.AddHParameter(this);
		}

		/// <summary>
		/// The value is converted before any write, so a conversion exception aborts Sync with no
		/// device access.
		/// </summary>
		public override void _Sync()
		{
			int converted = _ConvertValue();
			if(!_EmulationMode)
				Station.SetParam(FullName, ParameterOffset, converted);
			else
				HWEnv.WriteLine(FullName + ": Synchronizing HValue in Emulation Mode "+ converted); 
		}

		//
		// ICbusParameter Interface Implementation
		//
		public CBUSParams Id
		{
			// Parses id back to the enum; id came from CBUSParams.ToString in the constructors.
			get { return (CBUSParams)Enum.Parse(typeof(CBUSParams),id); }
		}

		public override string FullName
		{
			get { return "CBUS_P_S3D" + id.ToString(); }
		}

		public CBUSHParameter GetHost(){ return this; }

		public string Name
		{
			get { return id.ToString(); }
		}

		/// <summary>
		/// True only once the device has received the current SValue.
		/// </summary>
		public bool Known
		{
			get { return Host.IsSynchronized; }
		}
		
		/// <summary>
		/// Host is always this object, so Present is always true.
		/// </summary>
		public bool Present
		{
			get { return (!(Host == null)); }
		}
		/// <summary>
		/// Returns 0 instead of throwing when no SValue was ever set.
		/// </summary>
		public int GetValue()
		{
			if (Host.HasSValue) return Host.SValue;
			return 0;
		}

		CBUSHParameter Host
		{
			get { return this; }
		}

		/// <summary>
		/// Stores v and writes the device only if the pair is no longer synchronized, so setting
		/// the same value twice writes once. The trace text checks HasSValue and HasHValue first
		/// because those getters throw when the values are missing.
		/// </summary>
		public void Set(int v)
		{
			string cs = "SValue:None";

			if (HWDebugging.Trace.CBUSTrace)
			{
				if (Host.HasSValue)  // this is important because reading non-existent SValue will throw exception
					cs = "SValue:" + Host.SValue.ToString();

				if (Host.HasHValue)  // this is important because reading non-existent SValue will throw exception
					cs += ":HValue:" + Host.HValue.ToString();
				else cs += ":HValue:None";
			}

			Host.SValue = v;
			if (!Host.IsSynchronized)
			{
				Host.Sync();
				if (Env.Trace && !Host.IsSynchronized)
					Env.WriteLine("CbusParameter SyncDown : {0}: {1}-> {2}", cs, Name, v);
			}
		}


		/// <summary>
		/// Updates SValue only; the device is written at a later Sync or Set. Traces only when the
		/// value actually changes.
		/// </summary>
		public  void SoftSet(int v)
		{
			bool has_s = false;
			string cs = "SValue:None";
			int s_value=0;

			if (Host.HasSValue)  // this is important because reading non-existent SValue will throw exception
			{
				s_value = Host.SValue;
				cs = "SValue:" + s_value.ToString();
				has_s = true;
			}

			Host.SValue = v;

			if (Env.Trace)
			{
				if(!has_s || s_value != v)
					Env.WriteLine("CbusParameter soft {0}: {1}-> {2}", cs, Name, v);
			}
		}

		/// <summary>
		/// Reset clears the sync state first, so Sync always writes the device, even when v equals
		/// the current value.
		/// </summary>
		public  void ForcedSet(int v)
		{
			string cs = "SValue:None";
			if (Env.Trace)
			{
				if (Host.HasSValue)  // this is important because reading non-existent SValue will throw exception
					cs = "SValue:" + Host.SValue.ToString();

				if (Host.HasHValue)  // this is important because reading non-existent SValue will throw exception
					cs += ":HValue:" + Host.HValue.ToString();
				else cs += ":HValue:None";
			}

			Host.Reset();
			Host.SValue = v;
			Host.Sync();
		}

	}
}
