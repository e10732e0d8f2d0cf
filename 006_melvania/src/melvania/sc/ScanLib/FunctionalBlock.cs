using System;
using System.Resources;
using System.Collections;

using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.lib.RelPRV;

namespace melvania.sc.ScanLib
{
	#region class FunctionalBlock
	/// <summary>
	/// Абстрактное Функциональное Устройство. Входит в состав ModuleManager'а.
	/// </summary>
	public abstract class FunctionalBlock
	{
		/// <summary>
		/// Set once the software-parameter initializer has run for this block.
		/// </summary>
		public bool FBlockSInitialized = false;			// ФБ уже вызван инициализатор для программных параметров

		public bool m_FBlockEnabled = true;
		private bool m_FBHardwarePresent = false;
		/// <summary>
		/// Ordering key for initialization; blocks default to 1000.
		/// </summary>
		public int InitOrder = 1000;
		public FBRole Role = FBRole.NullRole;
		public Hashtable HParameters = null;
		public ModuleManager manager = null;

		public abstract string name();

		public abstract string Id { get; }

		public abstract bool CheckHardwarePresence();

		/// <summary>
		/// Учитывать ли функциональный блок.
		/// </summary>
		public virtual bool FBlockEnabled {
			get {
				return m_FBlockEnabled;
			}
			set {
				m_FBlockEnabled = value;
			}
		}

		public virtual string GetInfo()
		{
			return "";
		}

		public static FBRole RoleFromString(string ss)
		{
			try {
				// Parsing ignores case; any unknown name is rethrown as ApplicationException
				// naming the role text.
				return (FBRole)Enum.Parse(typeof(FBRole), ss, true);
			}
			catch {
				throw new System.ApplicationException("Unrecognized Functional Block Role: " + ss);
			}
		}

		public static FBRole RoleFromTSensor(TSensor tsr)
		{
			switch(tsr)
			{
				case TSensor.Receiver: return FBRole.ReceiverTemperatureSensor;
				case TSensor.NullRole: return FBRole.NullRole;
				default: return FBRole.NullRole;
			}
		}

		public FunctionalBlock()
		{
			// Every block binds to the ModuleManager singleton at construction time.
			manager = ModuleManager.Instance;
		}

		/// <summary>
		/// Прежде чем начать сканирование, нужно привести все параметры в текущее состояние.
		/// </summary>
		public virtual void InitializeHardware()
		{
		}

		public virtual string InterfaceVersion()
		{
			return "1.0";
		}

		/// <summary>
		/// Задать значения по умолчанию для параметров этого Функционального Блока.
		/// </summary>
		public virtual void InitializeSoftwareParameters() 
		{
		}

		public bool FBHardwarePresent {
			get {
				return m_FBHardwarePresent;
			}
			set {
				m_FBHardwarePresent = value;
			}
		}

		/// <summary>
		/// Переводит параметры из ModuleManager в состояние "готовности к сканированию".
		/// </summary>
		/// <returns></returns>
		public virtual TimeStamp PrepareForScan()
		{
			// Parameters are synced only when hardware is present or emulation is on, and only for
			// enabled blocks; either way the result is TimeStamp.Zero.
			if(FBHardwarePresent || HWDebugging.EmulationMode)
			{
				if(FBlockEnabled && HParameters != null)
				{
					foreach(DictionaryEntry dh in HParameters)
					{
						// A failing parameter is logged and skipped so the rest still sync.
						try
						{
							((IHardwareParameter)dh.Value).Sync();
						}
						catch (Exception ex)
						{
							Env.WriteLine( ex.Message);
						}
					}

					return TimeStamp.Zero;
				}
			}

			return TimeStamp.Zero;
		}

		/// <summary>
		/// Добавляет параметр в список ФБ. Параметр должен иметь имя. Имена
		/// параметров уникальны в пределах ФБ.
		/// </summary>
		/// <param name="cp"></param>
		public void AddHParameter( IHardwareParameter cp)
		{
			// Hashtable.Add throws on a duplicate name, and throws NullReferenceException if
			// HParameters was never created (only ModuleFunctionalBlock creates it).
			HParameters.Add(cp.Name, cp);
		}

		public void AddHParameter( IHardwareParameter cp, string local)
		{
			HParameters.Add(local, cp);
		}

		public bool SetHParameter(string _id, int _val)
		{
			((IHardwareParameter)HParameters[_id]).SValue = _val;
			return true;
		}

		public int GetHParameter(string _id)
		{
			return ((IHardwareParameter)HParameters[_id]).SValue;
		}

		/// <param name="name">Имя параметра</param>
		/// <returns></returns>
		public IHardwareParameter CBUSItem(string name)
		{
			return (IHardwareParameter)HParameters[name];
		}

		public void ListHParameters()
		{
			System.Collections.IDictionaryEnumerator ie = HParameters.GetEnumerator();
			while(ie.MoveNext())
			{
				Env.WriteLine(ie.Key.ToString());
			}
		}

		/// <summary>
		/// Throws when the block is disabled, or when hardware is absent and the manager is not
		/// emulating; IsEnabled is the non-throwing form of the same test.
		/// </summary>
		public void CheckEnabled()
		{
			if(! FBlockEnabled)
			{
				throw new DisabledBlockException(name());
			}

			if(FBHardwarePresent == false && manager.EmulationMode == false)
			{
				throw new NoHardwareCallException(name());
			}
		}

		public bool IsEnabled
		{
			get
			{
				return FBlockEnabled && (FBHardwarePresent || manager.EmulationMode);
			}
		}
	}
	#endregion

	#region	embedded FunctionalBlock classes
	/// <summary>
	/// Основание всех локальных экземпляров
	/// </summary>
	public abstract class ModuleFunctionalBlock : FunctionalBlock
	{
		public melvania.sc.HWCore.ModuleBase parent = null;

		public ModuleFunctionalBlock(melvania.sc.HWCore.ModuleBase _pa)
		{
			parent = _pa;
			// Module-bound blocks always own a parameter table, so the HParameter methods work on
			// them.
			HParameters = new Hashtable();
		}
	}
	#endregion
}
