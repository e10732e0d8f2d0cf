/*
 * Abstract base for the scanner wrapper. It holds per-instance module, operation-mode and CBUS
 * mapper references, plus static state shared by every instance: the Inited flag, the device
 * notifier, the onDev callback and TheScanner. The constructor binds onDev to the new instance's
 * Status and routes Env output to the given log. InitBaseNoParameters then creates one static
 * notifier that forwards USB state changes through onDev. On a ready event, Status calls Init,
 * which runs WakeUpModules, and then raises ScannerStateChanged. SetStaticVariables publishes the
 * modules to the Scan statics, and Reset and DeviceClose tear that shared state down again.
 */
using System;
using System.IO;
using System.Collections;
using Microsoft.Win32;
using System.Runtime.InteropServices;

using melvania.sc.HWCore;
using melvania.sc.ScanLib;
using melvania.sc.InitModules;
using melvania.lib.RelPRV;
using melvania.lib.HWEnv;

namespace melvania.sc.MelraVex
{
    /// <summary>
    /// Базовыя оболочка для работы со сканером
    /// </summary>
    public abstract class ScannerLibBase
    {
        /// <summary>
        /// Возвращает менеджер модулей
        /// </summary>
        /// <returns>Ссылка на әкземпляр класса ModuleManager</returns>
        public ModuleManager GetModules()
        {
            // Returns null until a derived class fills Modules, as ScannerLib.InitializeModules
            // does.
            return Modules;
        }
        /// <summary>
        /// Инициализация константных и статических номинальных параметров
        /// </summary>
        /// <param name="xlog">Поток, куда поступает отладочный лог</param>
        public void InitEnvCallBacks(TextWriter xlog)
        {
            // onDev is static, so each new instance rebinds the shared callback to its own Status;
            // notifier events reach the most recently constructed instance.
            onDev = new DeviceStateChanged(Status);
            melvania.lib.Gen.ErrMessageCallBack muc = new melvania.lib.Gen.ErrMessageCallBack(this.ErrMessage);
            // Both the output stream and the error callback stay bound to this instance until
            // ResetEnv puts them back to TextWriter.Null and null.
            melvania.lib.Gen.Env.SetStream(xlog);
            melvania.lib.Gen.Env.ErrMessage = muc;
        }
        /// <summary>
        /// Список сообщений об ошибке
        /// </summary>
        private ArrayList errList = new ArrayList();

        /// <summary>
        /// Modules, OpModes and CBUSMap belong to this instance; SetStaticVariables copies them
        /// into the Scan statics, which Reset clears.
        /// </summary>
        protected ModuleManager Modules;
        protected OperationModeManager OpModes;
        protected CBUSMapper CBUSMap;
        /// <summary>
        /// Shared by all instances; InitBaseNoParameters creates at most one while it is non-null.
        /// </summary>
        protected static HWCore.DeviceNotifier m_Notifier = null;

        /// <summary>
        /// Информация о сканере
        /// </summary>
        public ScannerInfo m_scannerinfo;
        public TextWriter log;
        /// <summary>
        /// Делаим экземпляр класса ScannerLib
        /// </summary>
        /// <param name="xlog">Поток, куда поступает отладочная информация, выдаваемая экземпляром ScannerLib</param>
        protected ScannerLibBase(TextWriter xlog)
        {
            // Inited is static, so building a second instance while the first is still initialized
            // first tears down the shared modules and notifier through Reset.
            if (Inited)
                Reset();

            log = xlog;
            InitEnvCallBacks(xlog);
        }

        public void Dispose()
        {
            // Clears static state that every instance shares; Inited and the Scan statics are left
            // as they are.
            if (m_Notifier != null)
                m_Notifier.Dispose();
            m_Notifier = null;
            TheScanner = null;
        }

        /// <summary>
        /// Check registry for scanner driver
        /// </summary>
        /// <returns>false if there is no driver registered</returns>
        public static bool CheckDriver()
        {
            RegistryKey regKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\WinUSB");
            // Only checks that the WinUSB service key opens; none of its values are read.
            return regKey != null;
        }
        /// <summary>
        /// Verify ScannerReady
        /// </summary>
        public static bool CheckActiveDevice()
        {
            try
            {
                // Each WMI instance links a USB controller to a device, and its Dependent property
                // holds the object path of that device.
                System.Management.ManagementClass driveClass = new System.Management.ManagementClass(@"Win32_USBControllerDevice");
                System.Management.ManagementObjectCollection devices = driveClass.GetInstances();
                if (devices == null)
                {
                    HWEnv.WriteLine("Classinfo for Win32_USBControllerDevice is null");
                    return false;
                }
                foreach (System.Management.ManagementObject oDrv in devices)
                {
                    string cn = null;
                    try
                    {
                        // A missing or null property throws here; that entry is logged and
                        // skipped.
                        cn = oDrv["Dependent"].ToString();
                    }
                    catch (Exception)
                    {
                        HWEnv.WriteLine("Dependent for {0} is absent", oDrv.ToString());
                        continue;
                    }

                    using (System.Management.ManagementObject oDisk = new System.Management.ManagementObject(cn))
                    {
                        try
                        {
                            // Get loads the device's properties from the path; a failure skips
                            // this entry only.
                            oDisk.Get();
                        }
                        catch (Exception)
                        {
                            HWEnv.WriteLine("Failed to Get() from {0}", oDisk.ToString());
                            continue;
                        }
                        string devid = null;
                        try
                        {
                            devid = oDisk["DeviceID"].ToString();
                        }
                        catch (Exception)
                        {
                            HWEnv.WriteLine("DeviceID for {0} is absent", oDisk.ToString());
                            continue;
                        }

                        // A DeviceID containing this string is logged as the internal hub and
                        // skipped, so a connected hub alone never counts as the scanner.
                        if (devid.IndexOf("VID_0424&PID_2502") != -1)
                        {
                            HWEnv.WriteLine("Surphaser internal USB HUB connected to PC");
                            continue;
                        }
                        object cgv = oDisk["ClassGuid"];
                        if ( cgv==null )
                        {
                            HWEnv.WriteLine("ClassGuid for {0} is absent", oDisk.ToString());
                            continue;
                        }
                        cn = cgv.ToString();
                        // A malformed ClassGuid string makes the Guid constructor throw, and the
                        // outer catch then ends the whole search with false rather than moving on
                        // to the next device.
                        Guid cg = new Guid(cn);
                        // A device must match both UsbCom.m_ClassGUID and one of the two IDs on
                        // the next check; the first device that does ends the search with true.
                        if (!UsbCom.m_ClassGUID.Equals(cg))
                            continue;

                        if (devid.IndexOf("VID_04B4&PID_1004") == -1 && devid.IndexOf("VID_22BD&PID_1001") == -1)
                            continue;

                        HWEnv.WriteLine("Scanner device connected to PC(driver {0})", "WinUSB");
                        return true;
                    }
                }
                HWEnv.WriteLine("No scanner device connected to PC");
            }
            catch (Exception ex)
            {
                HWEnv.WriteLine("--EXCEPTION-- in CheckActiveDevice: {0}", ex.Message);
                HWEnv.WriteLine(ex.StackTrace);
            }
            // Reached when no device matched or when any exception escaped the loop.
            return false;
        }
        /// <summary>
        /// Инициализация библиотеки - наблюдение за появлением USB устройства
        /// </summary>
        /// <returns>Был ли успешно вызван DeviceChanged</returns>
        public static bool InitBaseNoParameters()
        {
            // Repeated calls are harmless while the notifier exists.
            if (m_Notifier != null)
                return true;	// Уже созданы

            // A missing driver is only logged; the notifier is still created.
            if (!CheckDriver())
                HWEnv.WriteErrorLine("Scanner driver not installed");

            m_Notifier = new HWCore.DeviceNotifier();
            // The handler wraps whichever delegate onDev holds now, so events go to the instance
            // that last ran the constructor.
            m_Notifier.OnDeviceChanged += new DeviceStateChanged(onDev);
            melvania.lib.Gen.Env.WriteLine("OnDeviceChanged added");
            try
            {
                m_Notifier.AddDevice(melvania.sc.HWCore.USBDevice.Instance);
                m_Notifier.Start();
                melvania.lib.Gen.Env.WriteLine("Base inited");
                return true;
            }
            catch (Exception ex)
            {
                melvania.lib.Gen.Env.WriteLine("Error:" + ex.Message);
                HWEnv.WriteLine("Removing notifier");
                // Unsubscribing and clearing the field lets a later call retry from scratch; the
                // exception still reaches the caller.
                m_Notifier.OnDeviceChanged -= new DeviceStateChanged(onDev);
                m_Notifier = null;
                throw;
            }
        }
        /// <summary>
        /// Деструктор
        /// </summary>
        ~ScannerLibBase()
        {
            // Finalizer runs on the finalizer thread and clears the shared static notifier only
            // when the device callback is still bound to this instance.
            if (m_Notifier != null && onDev != null && ReferenceEquals(onDev.Target, this))
            {
                m_Notifier.OnDeviceChanged -= new DeviceStateChanged(onDev);
                m_Notifier.Dispose();
                m_Notifier = null;
            }
        }
        /// <summary>
        /// Состояние сканнера - включен или нет
        /// </summary>
        public static bool ScannerReady
        {
            get
            {
                // Reads the singleton USBDevice, so the result is the same from every instance.
                return melvania.sc.HWCore.USBDevice.Instance.Ready;
            }
        }

        /// <summary>
        /// Завершение использования библиотеки
        /// </summary>
        public static void Reset()
        {
            // Teardown runs only when modules were published; the notifier is stopped only inside
            // this branch.
            if (Scan.Modules != null)
            {
                Scan.Modules.Destroy();
                if (m_Notifier != null)
                {
                    melvania.lib.HWEnv.HWEnv.WriteLine("Removing notifier");

                    // The notifier is unsubscribed, stopped and cleared here so that
                    // InitBaseNoParameters creates and subscribes a fresh one.
                    m_Notifier.OnDeviceChanged -= new DeviceStateChanged(onDev);
                    m_Notifier.Stop();
                    m_Notifier = null;
                }
                Scan.Modules = null;
                Scan.CBUSMap = null;
                Scan.OpModes = null;
            }
            // Inited is cleared and memory cleanup runs even when no modules existed.
            Inited = false;
            melvania.lib.HWEnv.Memory.Cleanup();

            System.GC.Collect();
        }

        /// <summary>
        /// Fail paranoia check on boot
        /// </summary>
        public static void ScannerOff()
        {
            // Only clears the flag, so the next ready event makes Status run Init and
            // WakeUpModules again.
            Inited = false;
        }

        /// <summary>
        /// Инициализация работы сканера
        /// </summary>
        /// <returns>Прошла ли инициализация удачно</returns>
        public bool Init()
        {
            // Уже инициализирована
            if (Inited)
                return true;

            // Inited is static, so after one success Init returns true on any instance, even
            // before this check is reached.
            if (Modules == null)
                return false;

            if (Inited)
                return true;

            // A failed wake-up leaves Inited false, so the next ready event retries.
            if (!WakeUpModules())
                return false;

            Inited = true;

            melvania.lib.Gen.Env.WriteLine("Scanner initialized");


            return Inited;
        }
        /// <summary>
        /// Initializes ModuleManager Factory
        /// </summary>
        public virtual ModuleManagerBuilder CreateModuleManagerBuilder()
        {
            // Created on first use and then reused by every later builder.
            if (InitErrorHandler == null)
                InitErrorHandler = new ErrorHandler();

            // Depends on the derived class's PrvContentRO.
            return new ModuleManagerBuilder(this.PrvContentRO, InitErrorHandler);
        }
        public virtual void SetStaticVariables()
        {
            // Set all static initializers for this set of modules
            Scan.Modules = Modules;
            // ScannerLib.HasConfiguration reads Scan.OpModes, so it becomes true only after this
            // call.
            Scan.OpModes = OpModes;
            Scan.CBUSMap = CBUSMap;
        }
        public string ScannerLabel
        {
            get
            {
                // Throws if PrvContentRO is null.
                return PrvContentRO.ScannerIdentification().ScannerLabel;
            }
        }
        /// <summary>
        /// Wake-Up all modules switching on the power supply and downloading FPGAs
        /// </summary>
        public bool WakeUpModules()
        {
            string m_scannerId = "No Scanner";

            if ( Modules==null )
                return false;

            // In emulation the readiness check is skipped, so hardware initialization runs with no
            // device present.
            if (!ScannerReady && !Modules.EmulationMode)
            {
                return false;
            }

            // Assumes the communication module exists once Modules is set.
            m_scannerId = Modules.GetCommunicationModule().ScannerId;

            melvania.lib.Gen.Env.WriteLine("Scanner {0} is on", m_scannerId);

            bool ret = Modules.InitializeHardware();

            // Called whether or not InitializeHardware succeeded, so OpModes must already be set.
            OpModes.TiltOn(true);

            // Records the failure on the modules as well as returning it.
            if (!ret)
                Modules.InitializationFailed = true;

            return ret;
        }

        public bool DeviceInit()
        {
            melvania.lib.Gen.Env.WriteLine("ScannerLib.DeviceInit");
            if (Modules == null)
                return false;
            try
            {
                bool newstate = ScannerReady;
                
                // Calls the shared callback directly with a null device, so Status runs
                // synchronously with the current readiness, possibly on another instance if onDev
                // was rebound since.
                onDev(null, newstate);

                return newstate;
            }
            catch (Exception ex)
            {
                melvania.lib.Gen.Env.WriteLine("Device init error: " + ex.Message);
                melvania.lib.Gen.Env.WriteLine(ex.StackTrace);
                return false;
            }
        }
        /// <summary>
        /// Завершает использование сканера - отключение остановка наблюдателей
        /// </summary>
        public void DeviceClose()
        {
            // Закрываем модули
            Reset();

            // Останавливаем USB наблюдение
            if (m_Notifier != null)
            {
                m_Notifier.Stop();
                melvania.lib.HWEnv.HWEnv.WriteLine("Removing notifier");

                // The removed wrapper matches the subscribed one only while onDev still holds the
                // same delegate that was wrapped when the handler was added.
                m_Notifier.OnDeviceChanged -= new DeviceStateChanged(onDev);
            }
            // Cleared even when Reset has already stopped and cleared the notifier.
            m_Notifier = null;
            ResetEnv();
        }

        public static void ResetEnv()
        {
            melvania.lib.Gen.Env.SetStream(TextWriter.Null);
            melvania.lib.Gen.Env.ErrMessage = null;
        }

        public string ScannerId
        {
            get
            {
                // Null when no modules exist, where ScannerRevNum would throw instead.
                if (Modules != null)
                    return Modules.GetCommunicationModule().ScannerId;
                return null;
            }
        }
        public string ScannerRevNum
        {
            get
            {
                return Modules.GetCommunicationModule().ScannerRevNum;
            }
        }

        public ScannerState DeviceState
        {
            get
            {
                if (ScannerReady)
                    return ScannerState.Ready;
                return ScannerState.Off;
            }
        }
        /// <summary>
        /// Set by ScannerLib.InitHVSettings and cleared by Dispose.
        /// </summary>
        public static ScannerLibBase TheScanner;
        /// <summary>
        /// Shared by all instances; only Init sets it, and only Reset and ScannerOff clear it.
        /// </summary>
        static bool Inited = false;
        public event ScannerStateListener ScannerStateChanged;
        public ErrorHandler InitErrorHandler;
        public static DeviceStateChanged onDev;

        public void Status(INotifiable dev, bool isReady)
        {
            // && binds tighter than ||, so in HWDebugging emulation Init is tried even when
            // isReady is false or the modules are missing. For example, with isReady false,
            // Modules null and emulation on, Init runs and returns false at its Modules check.
            if (isReady && GetModules() != null && OpModes != null ||
                HWDebugging.EmulationMode)
            {
                Init();

            }
            // Listeners get the state taken from isReady, not the result of Init.
            if (ScannerStateChanged != null)
                ScannerStateChanged((isReady)?ScannerState.Ready:ScannerState.Off);

            // Clearing the flag makes the next ready event initialize again.
            if (!isReady)
                ScannerOff();
        }
        public void ErrMessage(string m)
        {
            melvania.lib.Gen.Env.WriteLine(m);
            // Every message is also kept in errList, which is created when the instance is built.
            if (errList != null)
                errList.Add(m);
        }
        /// <summary>
        /// Read by ScannerLib.CreateScanStarter as the path for the scan writer.
        /// </summary>
        protected string fn;
        public string ScanFileName
        {
            get
            {
                return fn;
            }
            set
            {
                fn = value;
            }
        }
        public void ResetComplete()
        {
        }

        /// <summary>
        /// Used by CreateModuleManagerBuilder and ScannerLabel, so the derived class must supply it
        /// before either is called.
        /// </summary>
        public abstract IPrvContentS PrvContentRO { get;  }
        public abstract IPrvContentS PrvContent { get; set; }
        public abstract IScanRun CreateScanStarter(ScanHeaderInfo sh);

    }
}
