using System;
using System.IO;
using System.Collections;

using melvania.sc.HWCore;
using melvania.sc.ScanLib;
using melvania.lib.Interfaces;
using melvania.sc.InitModules;
using melvania.lib.RelPRV;

namespace melvania.sc.MelraVex
{
	/// <summary>
	/// Surphaser Engine Library
    /// 
    /// This class is used do do the bulk of the scanning work.
	/// </summary>
	public class ScannerLib : ScannerLibBase
    {
        protected IPrvContentS m_prvC;
        /// <summary>
        /// Делаим экземпляр класса ScannerLib
        /// </summary>
        /// <param name="xlog">Поток, куда поступает отладочная информация, выдаваемая экземпляром ScannerLib</param>
        /// <param name="_prvC">Привата сканера</param>
        public ScannerLib(TextWriter xlog, IPrvContentS _prvC)
            : base(xlog)
        {
            m_prvC = _prvC;
        }
		/// <summary>
		/// Менеджер технологических параметров
		/// </summary>
        public IOperationModeManager OperationModeManager
        {
			get { return OpModes; }
		}

        public bool HasConfiguration
        {
            get
            {
                // Checks the shared static, so it reports true if any instance has published its
                // module set.
                return Scan.OpModes != null;
            }
        }

		/// <summary>
		/// Доступ к привате сканера для чтения
		/// </summary>
        public override IPrvContentS PrvContentRO
        {
            get
            {
                return m_prvC;
            }
        }
		/// <summary>
		/// Доступ к привате сканера чтения/записи
		/// </summary>
        public override IPrvContentS PrvContent
        {
            get
            {
                // Reads go through the read-only property, so overriding PrvContentRO also changes
                // what this getter returns.
                return PrvContentRO;
            }
            set
            {
                m_prvC = value;
            }
        }

        /// <summary>
        /// Определяет файл, куда будет записан скан
        /// </summary>
        /// <param name="_fn">Путь к файлу скана</param>
        public void SetScanFileName(string _fn)
        {
            ScanFileName = _fn;
        }
        /// <summary>
        /// Возвращает имя файла скана
        /// </summary>
        /// <returns>Путь к файлу скана</returns>
        public string GetScanFileName()
        {
            return ScanFileName;
        }
        /// <summary>
        /// Переустанавливает ссылки на типовую опрерационную информацию
        /// </summary>
        public void SetOpModes()
        {
            // Picks up the shared OpModes, for instance after another instance published its
            // module set.
            OpModes = Scan.OpModes;
        }
        /// <summary>
        /// Вызывает конструктор сканирующего объекта
        /// </summary>
        /// <param name="sh">Параметр Header для создаваемого скана</param>
        /// <returns>Объект, управляющий сканом</returns>
        public override IScanRun CreateScanStarter(ScanHeaderInfo sh)
        {
            try
            {
                // The writer is configured and then dropped; this method always returns null, and
                // also returns null if the file cannot be opened.
                ScanWriterN sw = new ScanWriterN(fn);
                sw.Params = sh;
                sw.ScanParametersFile = OpModes.ScanParametersFile;
            }
            catch (Exception ex)
            {
                melvania.lib.Gen.Env.WriteLine("File open error: {0}", ex.Message);
                return null;
            }
            return null;
        }
        public bool InitParameters()
        {
            bool inited = true;    // Assume good config
            if (PrvContentRO != null)
            {
                // Modules are built only when emulating or when the USB link reports connected;
                // otherwise true is returned without configuration.
                bool hw=melvania.lib.HWEnv.HWDebugging.EmulationMode||(USBDevice.Instance.USB != null && USBDevice.Instance.USB.Connected);
                if (hw)
                {
                    // Registers this instance as TheScanner before the modules are built.
                    InitHVSettings();
                    // Init modules first - memory etc
                    inited = InitializeModules();

                    ScannerIdentification sinfo = PrvContentRO.ScannerIdentification();
                    // Built even when module initialization failed, from whatever Modules holds.
                    m_scannerinfo = CreateScannerInfo(sinfo);
                }
                return inited;
            }
            return true;
        }


        private void InitCBUSDataStreams()
        {
            FBCommunicationModule fbc = Modules.GetCommunicationModule();
            // Data streams are registered only when the digital module is a BY7X variant.
            if (fbc == null || !(fbc.m_digital is BY7XModuleBase))
                return;
            BY7XModuleBase byd = fbc.m_digital as BY7XModuleBase;

            foreach (FunctionalBlock fb in Modules.Fblocks.AllBlocks)
            {
                if (fb is FBCBUSDataStream)
                {
                    FBCBUSDataStream ca = fb as FBCBUSDataStream;
                    if (ca.FBlockEnabled)
                    {
                        // Only enabled data-stream blocks have their station address added to
                        // stream A.
                        byd.DataStream_A.Add(ca.Station.StationAddress);
                    }
                }
            }
        }

        /// <summary>
        /// Инициализация менеджера модулей
        /// </summary>
        /// <returns>Прошла ли инициализация удачно</returns>
		public virtual bool InitializeModules()
		{
            try
            {
                ModuleManagerBuilder builder = CreateModuleManagerBuilder();

                CBUSMap = new CBUSMapper(builder.Manager);
                if (USBDevice.EmulationMode)
                {
                    // The ParmParameters.csv file will be overwritten with nominal values unless we FAIL the DownLoad calls
                    // Make sure USBDevice.EmulationMode is false during init
                    // Always set USBDevice.EmulationMode = true after
                    USBDevice.EmulationMode = false;
                    Modules = builder.InstantiateModules(CBUSMap);
                    // If InstantiateModules throws, this line is skipped and emulation stays off.
                    USBDevice.EmulationMode = true;
                }
                else
                {
                    Modules = builder.InstantiateModules(CBUSMap);
                }

                InitCBUSDataStreams();
                // Parts are powered down before the stored CBUS values are restored and the
                // operation modes start.
                PowerDownOnStart();
                
                OpModes = new OperationModeManager(Modules, PrvContentRO);
                // All configured CBUS values should be uploaded to the HW
                RestoreHWSettings();

                OpModes.Initialize();
                melvania.lib.HWEnv.Memory.Init();
            }
            catch (Exception ex)
            {
                melvania.lib.Gen.Env.WriteLine("Module manager init failed:\n" + ex.Message);
                melvania.lib.Gen.Env.WriteLine(ex.StackTrace);
                return false; // failed
            }

            // Statics are published only after every step succeeded; on failure the Scan fields
            // keep their previous values.
            SetStaticVariables();
            return true; // Modules inited
		}
        public void RestoreHWSettings()
        {
            // Reads the parameters through the ModuleManager singleton rather than this instance's
            // Modules.
            Hashtable cbPar = ModuleManager.Instance.GetCBUSParameters();
            IPrvConfiguration cfg = PrvContentRO.GetConfiguration(PrvContentRO.Config);
            if (cfg == null)
                return;

            foreach (CBUSHParameter _CBUSDEF in cbPar.Values)
            {
                CBUSParams cbkey = _CBUSDEF.ID;
                try
                {
                    // Each value comes from slot 0 of the active configuration, keyed by the
                    // parameter ID's name.
                    int cbv = cfg.GetCbusValue(0, cbkey.ToString());
                    // A missing or bad key only skips that one parameter; the loop continues with
                    // the rest.
                    _CBUSDEF.SoftSet(cbv);

                    Hashtable cbDef = cfg.GetCbusParams(0, cbkey.ToString());
                }
                catch (Exception ex)
                {
                    melvania.lib.Gen.Env.WriteLine("CbusValue Error" + ex.Message);
                }
            }
        }
        /// <summary>
        /// Poweroff required parts of HW when initializing
        /// </summary>
        protected virtual void PowerDownOnStart()
        {
            try
            {
                IPowerActivator powerActivator = Modules.Fblocks[FBRole.FBTmlActivator] as IPowerActivator;
                if (powerActivator == null)
                {
                    melvania.lib.Gen.Env.WriteLine("***** ERROR: No PowerActivator found ");
                    return;
                }
                // Errors from powering down are traced but do not stop module initialization.
                powerActivator.PowerDownOnStart();
            }
            catch (Exception ex)
            {
                melvania.lib.Gen.LogWin.TraceError(ex);
            }
        }


        public virtual ScannerInfo CreateScannerInfo(ScannerIdentification si)
        {
            return new ScannerInfo(Modules);
        }

        public void InitHVSettings()
        {
            ScannerLibBase.TheScanner = this;
        }
    }
}
