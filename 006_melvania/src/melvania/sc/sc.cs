using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace melvania.sc
{
    namespace HWCore
    {
        /// <summary>
        /// Перечень возможных имен метрик
        /// </summary>
        public enum EMB : int
        {
            /// <summary>
            /// Дает значение параметра E1394
            /// </summary>
            E1394,
            /// <summary>
            /// Дает значение параметра signRate
            /// </summary>
            isoBLN,
            /// <summary>
            /// Дает значение параметра signRate2
            /// </summary>
            isoPKL,
            /// <summary>
            /// Дает значение параметра CbusRate
            /// </summary>
            isoCHN,
            /// <summary>
            /// Дает значение параметра MaxPort
            /// </summary>
            isoSPD,
            /// <summary>
            /// Дает значение параметра RED
            /// </summary>
            isoTST,
            /// <summary>
            /// Дает значение параметра GREEN
            /// </summary>
            isoGO,
            /// <summary>
            /// Дает значение параметра RMBBM1394
            /// </summary>
            IEEE1394,
            /// <summary>
            /// Дает значение параметра M0_W0
            /// </summary>
            FS0W0 = 11,
            /// <summary>
            /// Дает значение параметра M0_W1
            /// </summary>
            FS0W1 = 12,
            /// <summary>
            /// Дает значение параметра AccX
            /// </summary>
            AMX = 65,
            /// <summary>
            /// Дает значение параметра AccY
            /// </summary>
            AMY,
            /// <summary>
            /// Дает значение параметра TiltX
            /// </summary>
            ANGX,
            /// <summary>
            /// Дает значение параметра TiltY
            /// </summary>
            ANGY,
            /// <summary>
            /// Дает значение параметра DSPCommand
            /// </summary>
            DSPCMD = 41,
            /// <summary>
            /// Дает значение параметра DSPLoader
            /// </summary>
            DSPLOADER = 44,
            /// <summary>
            /// Дает значение параметра DSPResponse
            /// </summary>
            DSPANSWER,
            /// <summary>
            /// Дает значение параметра SerialNumber
            /// </summary>
            SERNUM,
            /// <summary>
            /// Дает значение параметра CAN_ADDR
            /// </summary>
            VERNUM,
            /// <summary>
            /// Дает значение параметра FlashWrite
            /// </summary>
            FLASHWRITE,
            /// <summary>
            /// Дает значение параметра FlashAddress
            /// </summary>
            FLASHADDR,
            /// <summary>
            /// Дает значение параметра CbusSetEcho
            /// </summary>
            CBUSXMT,
            /// <summary>
            /// Дает значение параметра CbusSetEchoCode
            /// </summary>
            CBUSRCV,
            /// <summary>
            /// Дает значение параметра CbusGetEcho
            /// </summary>
            CBUSTST,
            /// <summary>
            /// Дает значение параметра WaitCycles
            /// </summary>
            CBUSTIM,
            /// <summary>
            /// Дает значение параметра CbusGetWaitCount
            /// </summary>
            CBUSTIMT,
            /// <summary>
            /// Дает значение параметра DSPPgmVersion
            /// </summary>
            PGMVER,
            /// <summary>
            /// Дает значение параметра XilinxVersion
            /// </summary>
            XILVER,
            /// <summary>
            /// Дает значение параметра DSPVersion
            /// </summary>
            DSPVER,
            /// <summary>
            /// Дает значение параметра MemAddress
            /// </summary>
            XMEMA,
            /// <summary>
            /// Дает значение параметра MemData
            /// </summary>
            XMEMD,
            /// <summary>
            /// Дает значение параметра BA83_Number
            /// </summary>
            MODNUM = 69,
            /// <summary>
            /// Дает значение параметра MCBSP_CSRbase
            /// </summary>
            MCBSPCSR,
            /// <summary>
            /// Дает значение параметра MCBSP_DATAbase
            /// </summary>
            MCBSPDATA,
            /// <summary>
            /// Дает значение параметра SubSerNum
            /// </summary>
            SSERNUM,
            /// <summary>
            /// Дает значение параметра Dbg001
            /// </summary>
            DBG01 = 76,
            /// <summary>
            /// Дает значение метрики USB_errors
            /// </summary>
            USBERR,
            /// <summary>
            /// Дает значение метрики Sequence subframe number
            /// </summary>
            RSEQ,
            /// <summary>
            /// Дает суммарное значение количества перечисленных параметров
            /// </summary>
            TOTAL
        } ;
        public interface IADC
        {
            int GetRefDivider();
            void SetRefDivider(int n);
            void DisableRefA();
        }
        public interface IADC_BR
        {
            int GetLowDivider();
            void SetLowDivider(int n);
            void DisableLowFreq();
        }
        public interface IADC_BRA : IADC, IADC_BR
        {
            void SetLowBitSeq(int n, byte[] seq);
        }

        public interface IBA87Download
        {
            void EnableBA87Download();
        }

        /// <summary>
        /// Интерфейс модуля канального обмена
        /// </summary>
        public interface ICommunicationModule
        {
            /// <summary>
            /// Стартует формирование потока
            /// </summary>
            void StartDataStream();
            /// <summary>
            /// Останавливает формирование потока
            /// </summary>
            void StopDataStream();
            /// <summary>
            /// Тест сигнала SigRed
            /// </summary>
            void InitSignals();
            /// <summary>
            /// Проверка того, что передача потока данных еще идет (сигнал SigRed)
            /// </summary>
            bool IsoInProgress { get; }
            /// <summary>
            /// Переключение режима потока данных.
            /// </summary>
            IsoType IsoMode { get; set; }
            /// <summary>
            /// Признак активности режима эмуляции
            /// </summary>
            bool EmulationMode { get; }
            /// <summary>
            /// Версия контроллера сканатора.
            /// </summary>
            int ScannerVersionN { get; }
            /// <summary>
            /// Версия вшитой в контроллер прошивки ARM
            /// </summary>
            int FirmwireVersionN { get; }
            /// <summary>
            /// Версия контроллера интерфейса 
            /// </summary>
            int ControllerVersionN { get; }
            /// <summary>
            /// Desired ID of the specific group
            /// </summary>
            int ScannerIdN { get; }
            /// <summary>
            /// Desired version number of the scanner
            /// </summary>
            int ScannerRevNumN { get; }
            /// <summary>
            /// Канал обмена метриками
            /// </summary>
            IEMB Emb { get; }
            /// <summary>
            /// Для нового FIFO.
            /// </summary>
            bool bFIFOCTR_Present { get; }
            /// <summary>
            /// Для нового FIFO. false заменяет CTR на COK
            /// </summary>
            bool bFIFOCTR_Supported { get; set; }
            /// <summary>
            /// Регистр или поле регистра, определяющее период ожидания в выполнении команды CBUS
            /// </summary>
            int CBUSWait { get; }
            /// <summary>
            /// Регистр или поле регистра, определяющее таймаут выполнения команды CBUS
            /// </summary>
            int CBUSTimeOut { get; }
            /// <summary>
            /// Implementations have to give their names.
            /// </summary>
            String Name { get; }
            /// <summary>
            /// Размер секции для полноскоростного режима в байтах. По умолчанию 2048 байт
            /// </summary>
            uint RSize { get; set; }
            /// <summary>
            /// Setups all hardware parameters and reinitialize all required by scanner
            /// </summary>
            bool InitializeHardware();
            /// <summary>
            /// Число, выданное для установки дебагового потока из контроллера.
            /// <para> 0x80000000 - отключает дебаг. </para>
            /// <para> Любое число обозначает комнаду, подлежащую отладке.</para>
            /// </summary>
            uint DebugRate { get; set; }
            /// <summary>
            /// Prepares module to be usable for scan.
            /// </summary>
            /// <returns>Timestamp assigned to readiness of module</returns>
            melvania.lib.HWEnv.TimeStamp PrepareForScan();
            bool DownloadADCMicrocode(byte[] XilCode, LVDSModule ba83);
        }
        /// <summary>
        /// Набор методов для работы с регистрами MCBSP
        /// на разных уровнях абстракции.
        /// Методы создаются соответствующими модуляьми модулей 
        /// связи для предоставления обслуживаемым модулям
        /// своих вариантов доступа к регистрам MCBSP.
        /// </summary>
        public interface IMCBSPHelper
        {
            /// <summary>
            /// Получение данных и конфигурирование регистра LutDIN по адресу addr,
            /// включает ожидание освобождения шины.
            /// </summary>
            /// <param name="addr">Адрес регистра преобразователя</param>
            /// <returns>Считанные данные</returns>
            UInt16 SpiRead(uint addr);
            /// <summary>
            /// Запись в  регистр LutDIN по адресу addr текущего значения стуктуры  DRVR16,
            /// включает ожидание освобождения шины.
            /// </summary>
            /// <param name="addr">Адрес регистра преобразователя</param>
            /// <param name="data"></param>
            /// <returns>false при сбое по ошибке записи CBUS или по таймауту</returns>
            bool SpiWrite(uint addr, UInt16 data);
            /// <summary>
            /// Takes the same arguments as SpiWrite but returns nothing. A CBUS error or timeout,
            /// which SpiWrite reports as false, cannot reach the caller through a result here.
            /// </summary>
            void SpiWriteNoCheck(uint addr, UInt16 data);
            /// <summary>
            /// Returns bool like SpiWrite, and the read-back value arrives through _readback.
            /// Because _readback is passed by ref, the caller's variable must be definitely
            /// assigned before the call.
            /// </summary>
            bool SpiWriteReadBack(uint addr, UInt16 data, ref UInt16 _readback);
            /// <summary>
            /// Групповая запись в регистр LutDIN по адресу addr текущего значения стуктуры  DRVR16,
            /// включает ожидание освобождения шины.
            /// </summary>
            /// <param name="addr">Адрес регистра преобразователя</param>
            /// <param name="data"></param>
            /// <returns>false при сбое по ошибке записи CBUS или по таймауту</returns>
            bool SpiGroupWrite(UInt32 addr, byte[] p, UInt32 l);
            bool SpiGroupWriteSwap(uint addr, byte[] p, uint l);
            void DumpReg();
            /// <summary>
            /// Channel of metrics run through this object
            /// </summary>
            IEMB Emb
            {
                // The metrics channel here can be replaced after construction. IMCBspModule.m_emb
                // is read-only.
                get;
                set;
            }

        }
        /// <summary>
        /// IMCBspModule extends ICommunicationModule by simple read/write access to registers of MCBSP
        /// </summary> 
        public interface IMCBspModule : ICommunicationModule
        {
            /// <summary>
            /// Канал обмена метриками
            /// Channel of metrir interchange
            /// </summary>
            IEMB m_emb { get; }
            MCBspRegistersBase Registers
            {
                get;
            }
            /// <summary>
            /// Подготавливает MCBSP к работе
            /// </summary>
            /// <returns></returns>
            IMCBSPHelper InitRegistersTransport();
            /// <summary>
            /// Access to registers of MCBSP Csr base.
            /// </summary>
            IMCBSPHelper MCBsp
            {
                get;
            }
            IRegisterTransport MCBSPTransport
            {
                get;
            }
            LVDSModule LVDS
            {
                get;
                set;
            }
            bool CalibrateLVDS();
            bool ReloadMicrocode();

            void Zero_LVDSstatisticsWork();
            void Zero_LVDSstatisticsTest();
            int[] Get_LVDSstatistics();
            melvania.lib.StreamFormats.FramePaddingType FramePadding();
            void IsoResume();
            void ReadRawBulkSync(int len);
            void IsoPause();
            bool XilinxLoaded();
        }
        public interface IModuleBase
        {
            bool CheckHardwarePresense();
            /// <summary>
            /// This interface lets EmulationMode be set, whereas ICommunicationModule and
            /// IModuleManager expose it read-only.
            /// </summary>
            bool EmulationMode { get; set; }
            string FullName { get; }
            /// <summary>
            /// Implemented in actual module, wed (i) resets the module to initial state, (ii) sets operation modes, (iii) gives hardware control up to corresponding firmware.
            /// </summary>
            /// <returns></returns>
            bool InitializeHardware();
            /// <summary>
            /// Name of the module as it appears in config file
            /// </summary>
            string Name { get; }
            /// <summary>
            /// Prepare module for scan.
            /// </summary>
            /// <returns>Prepared readiness to scan timestamp to synchronise timestamps for other modules</returns>
            melvania.lib.HWEnv.TimeStamp PrepareForScan();
            /// <summary>
            /// Every class already inherits ToString from object, so this member adds no
            /// requirement. The inherited version satisfies it unless a class overrides it.
            /// </summary>
            string ToString();
        }
        public interface INotifiable
        {
            /// <summary>
            /// Признак, обозначающий, что модуль готов к использованию
            /// </summary>
            bool Ready { get; }
            /// <summary>
            /// Имя модуля в файле конфигурации
            /// </summary>
            string Name { get; }
            /// <summary>
            /// Вызывается при отключении USB-устройства
            /// </summary>
            /// <param name="devid">Описание устройства</param>
            /// <returns>Признак обработки события</returns>
            bool OnDisconnect(string devid);
            /// <summary>
            /// Вызывается при включении USB-устройства
            /// </summary>
            /// <param name="classguid">Перечень классов, к которым принадлежит устройство</param>
            /// <param name="devid">Описание устройства</param>
            /// <returns>Признак обработки события</returns>
            bool OnConnect(Guid classguid, string devid);
            void OnNotificationStart();
            void OnNotificationStop();
        }
        public interface IRegisterHigh
        {
            byte _High8 { get; set; }
            byte _High8H { get; }
        }

        public interface IRegisterLow
        {
            UInt16 _Low16 { get; set; }
            UInt16 _Low16H { get; }
        }

        
        public interface IRegisterTransport : ITransport
        {
            uint registerSize { get; }
            uint registerMask { get; }
            /// <summary>
            /// The value read comes back through ref data, and the bool is the call's result.
            /// </summary>
            bool RegRead(uint addr, ref uint data);
            bool RegWrite(uint addr, uint data);
            /// <summary>
            /// The indexer has no success result, unlike RegRead and RegWrite, which return bool.
            /// </summary>
            uint this[uint addr] { get; set; }
            /// <summary>
            /// data is passed by ref, so the call can hand a value back in the same variable.
            /// </summary>
            bool RegWriteWithCheck(uint addr, ref uint data);
            bool RegWritePkt(uint addr, byte[] p, uint l);
            bool RegWritePktSwap(uint addr, byte[] p, uint l);
            bool ok { get; }
            string errorMessage { get; }
            uint maxReg { get; }
            uint minReg { get; }
            bool IsAccessible(uint addr);
            bool traced { get; set; }
            string GetAddressName(uint addr);
            void SetAddressName(uint addr, string name);
        }

        public interface ITransport
        {
            string name { get; }
            TranasportType type { get; }
        }

        public interface ITransports
        {
            /// <summary>
            /// This returns an enumerator rather than an enumerable, so foreach cannot take it
            /// directly. Walk it with MoveNext and Current.
            /// </summary>
            System.Collections.Generic.IEnumerator<ITransport> getTransports();
            ITransport GetByName(string name);
        }
        public interface IUSB0
        {
            bool ControlRead(int req, int val, int index, uint len, byte[] data);
            bool ControlWrite(int req, int val, int index, uint len, byte[] data);
            bool ControlWriteX(int req, int val, int index, uint l, byte[] p);
            /// <summary>
            /// len is passed by ref, so the call can change the caller's variable. The result is
            /// Int32, unlike the bool of the other three methods.
            /// </summary>
            Int32 ControlTransfer(Int32 type, Int32 req, Int32 value, Int32 index, ref UInt32 len, byte[] data);
        }

        public enum IsoType : int
        {
            Work,
            SequentialTest
        } ;
        /// <summary>
        /// Read is 0 and WriteCell is bit 24 alone (0x01000000). The low 24 bits of both values are
        /// zero.
        /// </summary>
        public enum MCBspCommandType : int
        {
            Read = 0x00000000,
            WriteCell = 0x01000000
        } ;
        public delegate void OnIsoStart();

        /// <summary>
        /// Pack = 1 removes padding: 1+1+2+2+2+4 = 12 bytes, with wValue at offset 2, wLength at 6
        /// and ulTimeOut at 8. Field order and types are the byte layout, so reordering or retyping
        /// a field changes what is marshalled.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SETUP_PACKET
        {
            public Byte bmRequest;
            public Byte bRequest;
            public UInt16 wValue;
            public UInt16 wIndex;
            public UInt16 wLength;
            public UInt32 ulTimeOut;
        } ;
        /// <summary>
        /// With Pack = 1 this struct is 5 bytes, with TransferSize at offset 1. Default packing
        /// would add three padding bytes and make it 8.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct SET_TRANSFER_SIZE_INFO
        {
            public Byte EndpointAddress;
            public UInt32 TransferSize;
        } ;
        /// <summary>
        /// With Pack = 1 the layout is the 12-byte SetupPacket, two single bytes, then six UInt32
        /// fields: 12+2+24 = 38 bytes. NtStatus starts at offset 14 and BufferLength at 34.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public unsafe struct SINGLE_TRANSFER
        {
            public SETUP_PACKET SetupPacket;
            public Byte WaitForever;
            public Byte ucEndpointAddress;
            public UInt32 NtStatus;
            public UInt32 UsbdStatus;
            public UInt32 IsoPacketOffset;
            public UInt32 IsoPacketLength;
            public UInt32 BufferOffset;
            public UInt32 BufferLength;
        } ;
        /// <summary>
        /// No member is 0, so default(TranasportType) names no transport and prints as 0.
        /// </summary>
        public enum TranasportType : int
        {
            /// <summary>
            /// Identifies transport for low frequent single-address operations, such as control/statuses on distinct addresses
            /// </summary>
            REGISTER = 1,
            /// <summary>
            /// Identifies transport for low frequent packet-address operations, such as download firmaware and memories
            /// </summary>
            COMMAND = 2,
            /// <summary>
            /// Identifies transport for high frequent operations, such as acquisitioning or updating of LUT
            /// </summary>
            STREAM = 3
        } ;
        public enum USB_CMD : int
        {
            BUF = 0x20,
            EMB = 0x21,
            XIL = 0x22,
            CBUS = 0x23,
            SPI = 0x24,
            STAT = 0x25,
            FLASH = 0x26,
            CPU = 0xa0
        } ;
        /// <summary>
        /// The fields follow the 8-byte USB control setup packet (request type, request, value,
        /// index, length), sized 1+1+2+2+2 with Pack = 1. Unlike SETUP_PACKET it has no timeout
        /// field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct WINUSB_SETUP_PACKET
        {
            public Byte RequestType;
            public Byte Request;
            public UInt16 Value;
            public UInt16 Index;
            public UInt16 Length;
        }

    }
    namespace InitModules
    {

        public interface IHVCorrectionParams
        {
            int HV_V0 { get; }
            double HV_A { get; }
            double HV_B { get; }
            double HV_T0 { get; }
        }

    }
    namespace ScanLib
    {

        /// <summary>
        /// ALL is a bit of its own (16), not ONCE|BEFORE|AFTER|LASERSHUTTER, which would be 15. A
        /// test for BEFORE therefore does not find it inside ALL. Because NONE is 0,
        /// HasFlag(CalibrSect.NONE) is true for every value, so test for "no calibration" with ==
        /// NONE.
        /// </summary>
        [Flags]
        public enum CalibrSect : int
        {
            /// <summary>
            /// Отсутствует калибровка 
            /// </summary>
            NONE = 0,
            ONCE = 1,
            BEFORE = 2,
            AFTER = 4,
            ALL = 16,
            LASERSHUTTER = 8,
        } ;
        /// <summary>
        /// ReadROM through RecallEE carry the standard DS18x20 1-Wire function codes. Changing a
        /// value changes the command byte.
        /// </summary>
        public enum DallasCMD : int
        {
            /// <summary>
            /// Read ROM is only meaningful with a single device on the bus. With several devices
            /// their replies overlap on the line.
            /// </summary>
            ReadROM = 0x33,
            /// <summary>
            /// The temperature in the scratchpad is valid only after the conversion time has
            /// passed. Read it afterwards with ReadScratchPad.
            /// </summary>
            ConvertT = 0x44,
            WriteScratchPad = 0x4e,
            ReadScratchPad = 0xbe,
            /// <summary>
            /// Copies the scratchpad settings into EEPROM. RecallEE loads them back.
            /// </summary>
            CopyScratchPad = 0x48,
            RecallEE = 0xb8,
            SoftPOR = 0x64,
            ReadTrim1 = 0x93,
            ReadTrim2 = 0x68,
            WriteTrim1 = 0x95,
            WriteTrim2 = 0x63,
            CopyTrim = 0x94
        } ;
        /// <summary>
        /// No member is 0, so a default ErrorLevel names no level and prints as 0. Combined values
        /// print as lists, for example Severe|Error = 3 prints "Severe, Error".
        /// </summary>
        [Flags]
        public enum ErrorLevel : int
        {
            Severe = 1,
            Error = 2,
            Warning = 4,
        } ;
        /// <summary>
        /// Each location is one bit, 1 to 16. There is no zero member, so default(ErrorLocation)
        /// prints as 0.
        /// </summary>
        [Flags]
        public enum ErrorLocation : int
        {
            ParameterFile = 1,
            Hardware = 2,
            Processing = 4,
            Preferences = 8,
            Other = 16,
        } ;
        /// <summary>
        /// Steps are spaced 10 apart, so a new step can be placed between two existing ones without
        /// renumbering. ArbitraryInitOrder (1000) lies above all of them.
        /// </summary>
        public enum FBOrder : int
        {
            LaserShutter = 10,
            LaserSafety = 20,
            Power = 30,
            PowerActivator = 40,
            PanAxis = 50,
            MirrorAxis = 60,
            ArbitraryInitOrder = 1000
        } ;
        /// <summary>
        /// Values 0–47 are explicit and contiguous, and default(FBRole) is NullRole. Several names
        /// are shared with FBOrder (LaserShutter, LaserSafety, Power, PanAxis, MirrorAxis) but
        /// carry different numbers, so the two enums are not interchangeable by cast.
        /// </summary>
        public enum FBRole : int
        {
            /// <summary>
            /// Заглушка.
            /// </summary>
            NullRole = 0,

            /// <summary>
            /// Лазер
            /// </summary>
            Laser = 1,
            /// <summary>
            /// Сигнал
            /// </summary>
            Signal = 2,
            /// <summary>
            /// Гетеродин
            /// </summary>
            Heterodyne = 3,
            /// <summary>
            /// Синтезатор частоты.
            /// </summary>
            Freq = 4,
            /// <summary>
            /// Источник питания высокого напряжения.
            /// </summary>
            HV = 5,
            /// <summary>
            /// Датчик температуры коррекции высокого напряжения
            /// </summary>
            HV_Correction = 6,
            /// <summary>
            /// Усилитель сигнала
            /// </summary>
            IFGainSignal = 7,
            LaserShutter = 8,
            ReceiverShutter = 9,
            /// <summary>
            /// Датчик температуры приемника
            /// </summary>
            ReceiverTemperatureSensor = 10,
            /// <summary>
            /// Датчик температуры лазера
            /// </summary>
            LaserTemperatureSensor = 11,
            RFTemperatureSensor = 12,
            MainGenerator = 13,
            /// <summary>
            /// Зеркальная ось сканера
            /// </summary>
            MirrorAxis = 14,
            /// <summary>
            /// Панорамная ось сканера
            /// </summary>
            PanAxis = 15,
            DeflectionSystem = 16,
            /// <summary>
            /// Линейная ось прецессионного сканера
            /// </summary>
            MotorX = 17,
            /// <summary>
            /// Угловая ось прецессионного сканера
            /// </summary>
            MotorY = 18,
            /// <summary>
            /// Модуль интерфейса СКК
            /// </summary>
            ADC = 19,
            /// <summary>
            /// Сигнал 1
            /// </summary>
            Signal1 = 20,
            /// <summary>
            /// Гетеродин 1
            /// </summary>
            Heterodyne1 = 21,
            /// <summary>
            /// Усилитель сигнала 1
            /// </summary>
            IFGainSignal1 = 22,
            /// <summary>
            /// Низкочастотный синтезатор частоты
            /// </summary>
            LowFreq = 23,
            /// <summary>
            /// Аттенюатор СВЧ-сигналов
            /// </summary>
            RFAttenuator = 24,
            /// <summary>
            /// Система проведения сверток по одному каналу.
            /// </summary>
            Conv = 25,
            /// <summary>
            /// Система проведения сверток по второму каналу.
            /// </summary>
            Conv1 = 26,
            /// <summary>
            /// Прямой модулятор
            /// </summary>
            DirectModulation = 27,
            /// <summary>
            /// Установка модуля БА83.
            /// </summary>
            ADCLoader = 28,
            /// <summary>
            /// Тест модуля БА83.
            /// </summary>
            ADCTest = 29,
            /// <summary>
            /// Цепное сканирование без отклонений
            /// </summary>
            ChainScanNoDeflection = 30,
            /// <summary>
            /// Цепное сканирование с отклонениями
            /// </summary>
            ChainScanSpherical = 31,
            /// <summary>
            /// Цепочка дампа
            /// </summary>
            ChainDump = 32,
            /// <summary>
            /// Цепочка для тестов.
            /// </summary>
            ChainSequentialTest = 33,
            /// <summary>
            /// Модуль MCBSP.
            /// </summary>
            Communication = 34,
            /// <summary>
            /// Контроллер безопасности лазерного режима. 
            /// </summary>
            LaserSafety = 35,
            /// <summary>
            /// Контроллер коэффициента усиления в приемном тракте.
            /// </summary>
            IFGainLowReceived = 36,
            /// <summary>
            /// Контроллер коэффициента усиления в передающем тракте.
            /// </summary>
            IFGainLowModulation = 37,
            /// <summary>
            /// Контроллер уровня мощности генератора СВЧ
            /// </summary>
            ModulationControl = 38,
            /// <summary>
            /// Внутренний тестовый модуль сигналов гетеродина и фазомодуляции.
            /// </summary>
            LoopBack = 39,
            /// <summary>
            /// Модуль вентилятора 
            /// </summary>
            MotorFan = 40,
            /// <summary>
            /// Модуль вентилятора лазерного модуля
            /// </summary>
            OpticalFan = 41,
            /// <summary>
            /// Модуль блока питания
            /// </summary>
            Power = 42,
            /// <summary>
            /// Модуль звуковой индикации
            /// </summary>
            AudioIndicator = 43,
            /// <summary>
            /// Поворотный стол основной.
            /// </summary>
            Inclinometer = 44,
            /// <summary>
            /// Поворотный стол задний.
            /// </summary>
            Inclinometer1 = 45,
            /// <summary>
            /// Поиск и загрузка микрокода БА87.
            /// </summary>
            FBBA87Download = 46,
            /// <summary>
            /// Активатор ТНП. Используем его для пересчета температур лазера и приемника.
            /// </summary>
            FBTmlActivator = 47
        } ;
        /// <summary>
        /// Here Signal is 0 and Heterodyne is 1, while FBRole uses 2 and 3 for the same names. Map
        /// between them by name, never by casting the integer.
        /// </summary>
        public enum FSynthRole : int
        {
            /// <summary>
            /// Основной синтезатор
            /// </summary>
            Signal = 0,
            /// <summary>
            /// Гетеродинный синтезатор
            /// </summary>
            Heterodyne = 1
        } ;
        public enum FSynthType : int
        {
            /// <summary>
            /// Спектрально-чистый синтезатор Si4133
            /// </summary>
            Si4133 = 0,
            // Si4133 is the Silicon Labs part; its frequency plan is low/high/high.
            BaSiLabs = Si4133,
            FSYN_LO_HI_HI = Si4133
        } ;
        public enum FreqDriverType : int
        {
            BAZCOMM = 0,
            BASi4133 = 1,
            BATEST = 2,
            BT38 = 3
        } ;

        public interface HiVoltageCorrector
        {
            Int32 ComputeCorrectedVoltage(double t);
            melvania.lib.HWEnv.TimeStamp ApplyVoltageCorrection();
            melvania.lib.HWEnv.TimeStamp ApplyVoltageCorrection(double t);
            double GetHVTemperature();
            String State { get; }
            double TCurrent { get; }
        }
        public interface ICbusParameter
        {
            String Name { get; }
            bool Known { get; }
            bool Present { get; }
            Int32 GetValue();
            void Sync();
            void Set(int v);
            void SoftSet(int v);
            melvania.lib.Interfaces.CBUSParams Id { get; }
            String FullName { get; }
            CBUSHParameter GetHost();
            void ForcedSet(int v);
        }

        public interface IDeflectionModuleManager
        {
            IMotorAxis GetMirrorAxis();
            IMotorAxis GetPanAxis();
            IDeflectionScan DeflectionSystem();
        }
        /// <summary>
        /// This interface has to be implemented by deflection systems modules
        /// </summary>
        public interface IDeflectionScan
        {
            void PowerDown(ISphericalInfoProvider scaninfo);
            void PowerUp(ISphericalInfoProvider scaninfo);
            void SpeedUp(ISphericalInfoProvider scaninfo);
            void StartAzimuthSector(ISphericalInfoProvider scaninfo, double relAngle);
            void StopPass(ISphericalInfoProvider scaninfo);
            void MoveToStartPosition(ISphericalInfoProvider scaninfo);
            void AbortScan(ISphericalInfoProvider scaninfo);
        }
        /// <summary>
        /// Interface ErrorHandlingInteface indicates ability to handle error situations.
        /// </summary>
        public interface IErrorHandlingInteface
        {
            /// <summary>
            ///  This method is called upon error condition.
            /// </summary>
            /// <param name="error">Error message</param>
            /// <param name="e">Exception to handle</param>
            /// <param name="scp"></param>
            /// <param name="loc"></param>
            /// <param name="addr"></param>
            void NotifyError(string error, Exception e, ErrorLevel scp, ErrorLocation loc, int addr);
            /// <summary>
            /// This method is called upon error condition.
            ///  </summary>
            /// <param name="error">Error (error) message</param>
            /// <param name="e">Exception to handle</param>
            /// <param name="scp">Level of error</param>
            /// <param name="loc">Module location part</param>
            void NotifyError(string error, Exception e, ErrorLevel scp, ErrorLocation loc);
            /// <summary>
            /// This method is called upon error condition.
            /// </summary>
            /// <param name="error">Error (error) message</param>
            /// <param name="scp">Level of error</param>
            /// <param name="loc">Module location part</param>
            void NotifyError(string error, ErrorLevel scp, ErrorLocation loc);
        }
        public interface IFFreq
        {
            double Freq { get; }
            double LFreq { get; }
            double DF { get; }
            melvania.sc.ScanStreaming.IConvParameters[] SetFrequencies(IFState fs);
            FreqDriverType GetFreqDriverType();
            IFStateLH FillFreqState(melvania.lib.RelPRV.IPrvConfiguration cfg, int ip);
            void RestoreFrequency();
        }
        public interface IFStateBR18 : melvania.lib.Interfaces.IFreqStateSetterBR18
        {
            double MainFrequency { get; }
            int WindowLength { get; }
            int RefDividerA { get; }
            SyntParameters Synt(int n);
            melvania.sc.ScanStreaming.IConvParameters Conv(int n);

            int BitSeqCoeff { get; }
            int BitSeqLength { get; }
            byte[] BitSeqTable { get; }

            bool TestConsistency(bool CheckDiv);
            double[] GetFrequencies();
            double GetFreq(int n);
            double GetDF(int n);
            int[] FreqsId();
        }
        public interface IFStateLH : IFState, melvania.lib.Interfaces.IFreqStateSetterH
        {
            double MainFrequency { get; }
            int WindowLength { get; }
            int FSyntS { get; }
            int FSyntH { get; }
            int FSyntR { get; }
            int RefDividerA { get; }
            int RefDividerB { get; }
            bool LFActive { get; }
            bool HFActive { get; }
            bool HFGenerationEnabled { get; set; }
            bool LFGenerationEnabled { get; set; }
            melvania.sc.ScanStreaming.IConvParameters HConv { get; }
            melvania.sc.ScanStreaming.IConvParameters LConv { get; }
            bool TestConsistency(bool CheckDiv);
            void GetFrequencies(out double FLow, out double FHigh);
            double GetHFreq();
            double GetLFreq();
            double GetDF();
            void SetHFreq(double f);
        }
        public interface IFStateLHH : IFStateLH, melvania.lib.Interfaces.IFreqStateSetterHH
        {
            int FSyntK0 { get; set; }
            bool HF1Active { get; }
            melvania.sc.ScanStreaming.IConvParameters HConv1 { get; }
            double GetHFreq1();
            void GetHFreq1(out double FHigh1);
            double GetDF1();
            void SetHFreq1(double f);
        }
        /// <summary>
        /// Derives from IFStateLH_Ex, not from IFStateLHH, so it has no HConv1 and is not
        /// assignable to IFStateLHH. BitTbl is added.
        /// </summary>
        public interface IFStateLHH_Ex : IFStateLH_Ex, melvania.lib.Interfaces.IFreqStateSetterHH_Ex
        {
            int FSyntK0 { get; set; }
            bool HF1Active { get; }
            double GetHFreq1();
            void GetHFreq1(out double FHigh1);
            double GetDF1();
            void SetHFreq1(double f);
            byte[] BitTbl { get; }
        }
        /// <summary>
        /// This interface has the same frequency members as IFStateLH, except that conversion
        /// parameters are looked up by id through GetConv, and GetHFreqEx is added. The two are not
        /// related by inheritance, so code typed for IFStateLH does not accept this interface.
        /// </summary>
        public interface IFStateLH_Ex : IFState, melvania.lib.Interfaces.IFreqStateSetterH_Ex
        {
            double MainFrequency { get; }
            int WindowLength { get; }
            int FSyntS { get; }
            int FSyntH { get; }
            int FSyntR { get; }
            int RefDividerA { get; }
            int RefDividerB { get; }
            bool LFActive { get; }
            bool HFActive { get; }
            bool HFGenerationEnabled { get; set; }
            bool LFGenerationEnabled { get; set; }
            melvania.sc.ScanStreaming.IConvParameters GetConv(int id);
            bool TestConsistency(bool CheckDiv);
            void GetFrequencies(out double FLow, out double FHigh);
            double GetHFreq();
            double GetLFreq();
            double GetDF();
            double GetHFreqEx();
            void SetHFreq(double f);
        }
        public interface IFStateLL : IFState, melvania.lib.Interfaces.IFreqStateSetterLL
        {
            double MainFrequency { get; }
            int WindowLength { get; }
            int RefDividerA { get; }
            int RefDividerB { get; }
            bool LFA_Active { get; }
            bool LFB_Active { get; }
            bool GeneratorA_Active { get; set; }
            bool GeneratorB_Active { get; set; }
            melvania.sc.ScanStreaming.IConvParameters LAConv { get; }
            melvania.sc.ScanStreaming.IConvParameters LBConv { get; }
            bool TestConsistency(bool CheckDiv);
            void GetFrequencies(out double FLowA, out double FLowB);
            double GetLA_Freq();
            double GetLB_Freq();
        }
        public interface IFSynth
        {
            bool SetMulti(int M);
            int Divider { get; set; }
            FSynthType GetFSynthType();
            /// <summary>
            /// Takes object, so the compiler does not check the state's type.
            /// </summary>
            void SetFSynthState(object c);
        }
        public interface IFan
        {
            bool State { get; set; }
            bool ReadState();
        }

        /// <summary>
        /// Строитель фильтрующих цепочек, отвечающих за сборку/обработку данных с аппаратуры (скан-цепочка)
        /// </summary> 
        public interface IFilterBuilder
        {
            /// <summary>
            /// Two overloads with different results: this one returns ScanChain, while the
            /// file-based one returns ScanChainBase.
            /// </summary>
            melvania.sc.ScanStreaming.ScanChain ScanExtractStopChain(UInt64 len, melvania.sc.ScanStreaming.StreamScanHelper _h);
            melvania.sc.ScanStreaming.ScanChainBase ScanExtractStopChain(String sFromFile, String sToFile, UInt64 len, melvania.sc.ScanStreaming.StreamScanHelper _h);
            melvania.sc.ScanStreaming.ChainSegment CompressAndSaveSegment(melvania.lib.Streaming.IFilterChain scChain, melvania.sc.ScanStreaming.ScanRecordParams sparam, IScanRun scanner);
            melvania.sc.ScanStreaming.ChainSegment FastScanSegment(melvania.lib.Streaming.IFilterChain head, melvania.sc.ScanStreaming.ScanRecordParams sparm, IScanRun scanner);
        }
        public interface IHParameterSet
        {
            void AddHParameter(IHardwareParameter cp);
            bool SetHParameter(string _id, int _val);
            int GetHParameter(string _id);
            IHardwareParameter HParameterItem(string name);
            void ListHParameters();
            melvania.lib.HWEnv.TimeStamp PrepareForScan();
            void ResetAll();
            void SyncHParameter(string _id);
        }
        public interface IHVMaintenance
        {
            Int32 Voltage { get; set; }
            bool CorrectionEnabled { get; set; }
        }

        public interface IHardwareParameter
        {
            string Name { get; }
            /// <summary>
            /// SValue and HValue each come with their own Has flag. IsSynchronized and Sync are
            /// separate from both.
            /// </summary>
            Int32 SValue { get; set; }
            bool HasSValue { get; }
            Int32 HValue { get; }
            bool HasHValue { get; }
            bool IsSynchronized { get; }
            void Sync();
            String FullName { get; }
            void Reset();
            bool EmulationMode { get; set; }
        }
        public interface IIFGain
        {
            void SetGainCode(int code);
            int GetGainCode();
        }
        public interface ILaser
        {
            bool On();
            bool Off();
            /// <summary>
            /// IsOn and IsOff are two separate properties, so !IsOn is not declared to equal IsOff.
            /// </summary>
            bool IsOn { get; }
            bool IsOff { get; }
        }
        public interface IModuleManager
        {
            void Add(melvania.sc.HWCore.ModuleBase m);
            bool EmulationMode { get; }
            /// <summary>
            /// Fills module with non-empty Name and EMB properties
            /// </summary>
            /// <returns></returns>
            FBCommunicationModule GetCommunicationModule();
        }
        public interface IMotorAxis
        {
            /// <summary>
            /// Implementations have to provide means for hardware-specific module configuration adjusted to timing scenarios and vision alters, etc.
            /// Basically, the method combines values supplied by (i) constructor, (ii) configuration file, (iii) tracing and preparedness to timing scenarios, (iii) immediate motor controller specifics, etc.
            /// </summary>
            /// <returns>minimum speed in rotations per second [0, 0.25]</returns>
            double GetMinimumSpeed();
            /// <summary>
            /// Implementations have to provide means for hardware-specific module configuration adjusted to timing scenarios and vision alters, etc.
            /// Basically, the method combines values supplied by (i) constructor, (ii) configuration file, (iii) tracing and preparedness to timing scenarios, (iii) immediate motor controller specifics, etc.
            /// </summary>
            /// <returns>maximum speed in rotations per second [0.25, 4]</returns>
            double GetMaximumSpeed();
            void SetSpeed(double _speed);
            double GetActualSpeed();
            void SetRotationsPerSec(double rpc);
            double GetPosition();
            double GetControllerPosition();
            void StartMovement(double _pos);
            void CompleteMovement();
            void ForceMovementCompletion();

            bool InMovement();

            void PowerDown();
            void PowerUp();
            void Start();
            bool SpeedUp(double rps);
            bool WaitSpeedUp();
            void Stop();
            void EmergencyStop();
            double LocateZeroMark();
            void SetZeroPosition(double _pos);
            void SetZeroPosition();
            double ParkingPosition { get; }
            bool ParkingPositionSpecified { get; }
            double GetReturnSpeed();
            double GetTargetingSpeed();
            /// <summary>
            /// Признак вращения
            /// </summary> 
            bool Rotating { get; }
            void SetPositioningMode(bool bPos);
            /// <summary>
            /// Фаза Zero-метки
            /// </summary>
            double UserZeroPosition { get; set; }

            string Name { get; }
            bool Sync();
            void InitializeHardware();
        }
        public interface IOperationModeManager
        {
            string GetDefaultConfig();

            bool HasConfiguration { get; }
            bool HasFreq { get; }

            bool SetConfigurationX(string xConfig);
            String GetConfigurationX();
            void SetFreq(int idx);
            void SetFreqWait(int idx);
            int NPasses { get; }
            void PrepareForScan();
            void SetPass(int idx);
            melvania.lib.HWEnv.TimeStamp PrepareForScanStart();
            void SetPassIdx(int idx);
            melvania.sc.ScanStreaming.StreamScanHelper Helper { get; }
            /// <summary>
            /// Contains encoder and convolution parameters.
            /// </summary>
            melvania.sc.ScanStreaming.EncoderData GetEncoderData();


        }
        public interface IRFAttenuator
        {
            void SetAttenuationCode(int code);
            int GetAttenuationCode();
        }
        public interface IScanRun : melvania.sc.ScanStreaming.IUpdater
        {
            bool Run(CalibrSect cse);
            void AbortScan();
            String ErrListString { get; }
            IOperationModeManager OperationModeManager { get; }
            bool Compressed { get; set; }
            int RawSectionSize { get; }
            string LogFileName { get; set; }
            OverheatInfo Overheat { get; set; }
            void StopStreaming();
            bool InRun { get; }
            System.Threading.Thread MyThread { get; }
            bool Aborted { get; }
        }

        public interface IShutter
        {
            bool Open();
            bool Close();
            bool OpenWait();
            bool CloseWait();
            melvania.lib.HWEnv.TimeStamp tsOpen();
            melvania.lib.HWEnv.TimeStamp tsClose();
            /// <summary>
            /// IsOpen and IsClosed are separate properties, so !IsOpen is not declared to equal
            /// IsClosed.
            /// </summary>
            bool IsOpen { get; }
            bool IsClosed { get; }
        }

        public interface ISphericalInfoProvider
        {
            double StartAngle { get; }
            double MirrorSpeed {get; }
            double PanSpeed { get; }
            double Sector { get; }
            bool ChkZero { get; }
            Int64 DataLength { get; set; }
            double Time0 { get; }
            double VRes { get; }
            double HRes { get; }
        }

        public interface ITemperature : ThermoSensorInterface
        {
            double ResultWait();
            DateTime TimeStamp { get; }
            bool IsResultReady { get; }
            void Disable();

        }

        /// <summary>
        /// XBOn is 0, so default(LaserStatus) means on rather than XBUnknown. Set the value
        /// explicitly.
        /// </summary>
        public enum LaserStatus : uint
        {
            XBOn,
            XBOff,
            XBUnknown
        } ;

        public enum ModulationFilterMode : int
        {
            FilterAuto,
            FilterLow,
            FilterHigh,
            FilterFixed
        } ;

        /// <summary>
        /// These are five one-bit flags in bits 0–4 (0x01 to 0x10). With none set, the value
        /// matches no member and prints as 0.
        /// </summary>
        [Flags]
        public enum SafetyFlags : int
        {
            F_LALARM = 0x0001,
            F_LSFTY = 0x0002,
            F_LENB = 0x0004,
            F_DET = 0x0008,
            F_MOTOR = 0x0010
        } ;

        public delegate void SetPowerParams();
        /// <summary>
        /// XBOpen is 0, so default(ShutterState) means open rather than XBUnknown.
        /// </summary>
        public enum ShutterState : uint
        {
            XBOpen,
            XBClose,
            XBUnknown
        } ;
        public enum StreamPacketId : int
        {
            /// <summary>
            /// 0x33 is 51 decimal, the block number in the trailing note.
            /// </summary>
            Inclinometer = 0x33, //State / Inclinometer1 in blk#51
        } ;
        /// <summary>
        /// Possible thermosensors list.
        /// </summary>
        public enum TSensor : int
        {
            /// <summary>
            /// Laser is 0, so a default or uninitialized TSensor reads as Laser. NullRole here is
            /// the last member (9), unlike FBRole.NullRole, which is 0.
            /// </summary>
            Laser,
            Receiver,
            RF,
            Power,
            Test,
            RF0,
            ADCBA,
            RF2,
            RFV,
            NullRole
        } ;
        public enum ThermoSensorConnection : int
        {
            Single,
            Dual,
            Multiple
        } ;
        /// <summary>
        /// Interface for thermosensor, e.g. DS18B20
        /// </summary>
        public interface ThermoSensorInterface
        {
            bool IsEnabled { get; }
            void Enable();
            bool Active { get; }
            bool Start();
            void Measure();
            void EmulateMeasure();
            string Description();
            string NumberDesc();
            double Result();
            UInt64 SerialNumber();
            int Delay { get; }
        }
        /// <summary>
        /// DS18B20 (0x28) and DS18S20 (0x10) are the 1-Wire family codes, the low byte of a
        /// device's 64-bit ROM code. Unknown is 0, so an unset value reads as Unknown.
        /// </summary>
        public enum ThermoSensorType : int
        {
            Unknown = 0x00,
            DS18B20 = 0x28,
            DS18S20 = 0x10,
            CYGNAL = 0x01,
        } ;
        public delegate bool TurnMirrorDown();
        /// <summary>
        /// The values start at 1, so default(Verbosity) is 0 and matches neither level.
        /// </summary>
        public enum Verbosity : uint
        {
            VerbosityMin = 1,
            VerbosityMax = 2
        } ;

    }
    namespace ScanStreaming
    {
        public delegate void AngleCrossedCallback();
        public interface BYxxExtractCompress
        {
            void SetCheckPanAngle(CheckPanAngleCallback chk);
            void SetPadding(melvania.lib.StreamFormats.FramePaddingType _paddingType, int _FrameSize, int _NPadding);
            void Close();
            void PrintStatistics(System.IO.TextWriter _log);
            /// <summary>
            /// Processes buffer of incoming bytes and modifies it.
            /// </summary>
            /// <param name="_buf"></param>
            /// <param name="_count"></param>
            void ProcessBuffer(melvania.lib.StreamFormats.IWordMem _buf, UInt32 _count);
        }

        public delegate void CheckPanAngleCallback(double val);

        public delegate Boolean DeferredProcessSample(String name, melvania.lib.Streaming.CMediaSample smp);
        public interface IBY71C5Process
        {
            void Init(melvania.lib.StreamFormats.C5RecordV2Descriptor mtype, EncoderData _EncoderData, int tag);
            /// <summary>
            /// buf is a raw pointer with buflen as its length. If it points into a managed array,
            /// that array must stay pinned for as long as this object can still reach the pointer.
            /// </summary>
            unsafe void InitBuffer(byte* buf, int buflen);
            Boolean CheckBuffer();
            Boolean IsFull();
            void StartSection();
            int CloseSection();
            bool AddEncoder(UInt32[] rec);
            bool AddConvolutions(UInt32[] rec, out int np, int[] _firstPt);
            void SaveRecord(UInt32[] rec);
            void SaveStatistics(System.IO.TextWriter tw);

        }
        public interface IBY71Processor
        {
            void InitFormat(List<melvania.lib.StreamFormats.C5RecordV2Descriptor> mtype);
            /// <summary>
            /// Processed collected buffer and extracts records, convolutions and encoders.    
            /// </summary>
            /// <param name="buf">Input buffer</param>
            /// <param name="count">Input buffer size</param>  
            unsafe void ProcessBuffer(uint* buf, int count);
            /// <summary>
            /// buf is a raw pointer. Memory behind it from a managed array must stay pinned while
            /// this object can use it.
            /// </summary>
            unsafe void InitBuffer(byte* buf, int buflen);
            Boolean IsFull();
            void StartSection(int rType, int nc, int ne, int npMirror, int npPan, int m_ww);
            int CloseSection();
            void AddTime(int time);
            void AddConvolution(int ch, int sx, int sy, int bx, int by);
            void AddEmptyConvolution(int ch);
            void AddEncoder(int ch, int tim, int val);
            void AddEmptyEncoder(int ch);
            void AddTilt(int tilt0, int tilt1);
            void SetSectionType(int tp);
        }
        public interface IConvParameters
        {
            Int32 ID { get; }
            Int32 ADC0 { get; }
            Int32 ADC1 { get; }
            Int32 NPeriods { get; }
            Int32 WindowLength { get; }

        }
        public interface IGetAmpPicFromScan
        {
            int PixelsPerTurn { get; }
            void SetArray(int[] amps, int ind0, int npts, int panIdx, int MirIdx);
        }
        /// <summary>
        /// Defines interface for handling update signals during section processing
        /// </summary>
        public interface IProgressUpdateFilter
        {
            IncrementEventHandler Progress { get; set; }
        }
        /// <summary>
        /// Defines interface for helper classes that wrap up additional logic onto scanner
        /// </summary>
        public interface IStreamScanHelper
        {
            melvania.lib.StreamFormats.StreamFormatDescriptor CreateStreamDescriptor();
            bool PrepareForScan();
            melvania.sc.HWCore.IMCBspModule getCommunicationModule();
            void PrintDescription(System.IO.TextWriter _log);
            int InitialSkip { get; }


        }
        public interface IUpdater
        {
            void SetProgressHandler(IProgressUpdateFilter f);
        }

        /// <summary>
        /// Contains section header fields for sections with type F_Improved
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct ImprovedSectionHeader
        {
            /// <summary>
            /// The struct has 8 Int32 fields × 4 bytes = 32. With Sequential layout and only 4-byte
            /// fields there is no padding, so Size matches the marshalled size. Adding, removing or
            /// widening a field means Size must change as well.
            /// </summary>
            public const int Size = 32;
            public int NS;
            public int AMode;
            public int BaseAmp;
            public int NXErr;
            public int NYErr;
            public int BaseFrDecl;
            public Int32 Unused0;
            public Int32 Unused1;
        } ;
        public delegate void IncrementEventHandler(int done);
        public delegate void PointDelegate(double bx, double by, double sx, double sy);
        public delegate PacketSample ProcessByteArray(PacketSample buf, int PayloadLength);
        internal interface QMemBufferImpl
        {
            UInt32 GetSize();
            /// <summary>
            /// The pointer returned is outside garbage collector tracking. It stays meaningful only
            /// while the buffer that handed it out is alive.
            /// </summary>
            unsafe void* GetPtr();
        }

        internal interface QMemHolder
        {
            void PutSize(UInt32 size);
            UInt32 GetSize();
            /// <summary>
            /// needWriteAccess is requested when the buffer is obtained, not when it is used.
            /// </summary>
            QMemBufferImpl GetBuffer(Boolean needWriteAccess);
        }
        [Flags]
        public enum RecType : int
        {
            //One-frequency scan records and improved files
            R_Comment = 0x000,
            R_Calib = 0x003,
            R_Work = 0x004,
            R_Distance = 0x005,
            R_Calib_1 = 0x00D,
            R_Work_1 = 0x00E,
            R_Calib_2 = 0x017,
            R_Work_2 = 0x018,
            R_Distance_1 = 0x00F,
            /// <summary>
            /// F_Improved is 0x2BC = 700 and F_Compressed is 0x320 = 800. Both are above every
            /// one-frequency code, which stay below 0x020.
            /// </summary>
            F_Improved = 0x2BC,		
            ///Compressed record
            F_Compressed = 0x320,	

            //Multyfrequency formats
            F_MultiFreq = 0x3E8,
            /// <summary>
            /// OR gives the same result as addition only when the low code shares no bit with
            /// F_MultiFreq (0x3E8, bits 3 and 5–9). 0x003|0x3E8 = 0x3EB = 1003, the same as 3+1000.
            /// But R_Work_1 (0x00E) has bit 3 set, so 0x00E|0x3E8 would be 0x3EE = 1006, not 1014.
            /// That is why the _1 and _2 members use +. Use + for any new member.
            /// </summary>
            R_CalibMF = 0x003 | F_MultiFreq,
            R_WorkMF = 0x004 | F_MultiFreq,
            R_CalibMF_1 = R_Calib_1 + F_MultiFreq,
            R_WorkMF_1 = R_Work_1 + F_MultiFreq,
            /// <summary>
            /// 0x007 | 0x3E8 | 0x010 = 0x3FF = 1023. This equals R_Calib_2 (0x017 = 23) + 1000, so
            /// every multi-frequency member is its one-frequency code plus 1000.
            /// </summary>
            R_CalibMF_2 = 0x007 | F_MultiFreq | 0x010,
            R_WorkMF_2 = R_Work_2 + F_MultiFreq,

            /// <summary>
            /// Each family adds a fixed base to the one-frequency code, and subtracting the base
            /// recovers that code. For example, 1114 - 1100 = 14 = R_Work_1. The resulting values
            /// are R_CalibMFC 1103, R_WorkMFC 1104, _1: 1113/1114 and _2: 1123/1124.
            /// </summary>
            F_MFCompressed = 1100,
            R_CalibMFC = F_MFCompressed + R_Calib,
            R_WorkMFC = F_MFCompressed + R_Work,
            R_CalibMFC_1 = F_MFCompressed + R_Calib_1,
            R_WorkMFC_1 = F_MFCompressed + R_Work_1,
            R_CalibMFC_2 = F_MFCompressed + R_Calib_2,
            R_WorkMFC_2 = F_MFCompressed + R_Work_2,
            /// <summary>
            /// The _S members add 2 to the calibration code: 1105, 1115 and 1125. In this family
            /// these equal the base plus R_Distance (5) and plus R_Distance_1 (15).
            /// </summary>
            R_CalibMFC_S = R_CalibMFC + 0x002,
            R_CalibMFC_S_1 = R_CalibMFC_1 + 0x002,
            R_CalibMFC_S_2 = R_CalibMFC_2 + 0x002,

            //Run of BY71S format without compression.
            F_MFC5 = 1200,
            /// <summary>
            /// This family uses base 1200, giving 1203/1204, 1213/1214, 1223/1224 and _S
            /// 1205/1215/1225. The bases of 700, 800, 1000, 1100, 1200 and 2000 keep the families
            /// apart as long as the one-frequency code stays below 100.
            /// </summary>
            R_CalibMFC5 = F_MFC5 + R_Calib,
            R_WorkMFC5 = F_MFC5 + R_Work,
            R_CalibMFC5_1 = F_MFC5 + R_Calib_1,
            R_WorkMFC5_1 = F_MFC5 + R_Work_1,
            R_CalibMFC5_2 = F_MFC5 + R_Calib_2,
            R_WorkMFC5_2 = F_MFC5 + R_Work_2,
            R_CalibMFC5_S = R_CalibMFC5 + 0x002,
            R_CalibMFC5_S_1 = R_CalibMFC5_1 + 0x002,
            R_CalibMFC5_S_2 = R_CalibMFC5_2 + 0x002,
            //Несущёствующая запись с лишним определением формата. Нужна только чтения из файлов.
            R_FormatDescriptor= 0x7D0,

            //3-D recording; types from FileOut32BY71Enc16C on are compressed
            ST_3D = 0x834,
            FileOut32BY71Enc16C = 0x898,
            ST_3DC = FileOut32BY71Enc16C + R_Work
        } ;

        /// <summary>
        /// Прототип для организации
        /// </summary>
        /// <returns></returns>
        public delegate object SampleDataFactory();
    }
    namespace MelraVex
    {
        public interface IChainBuilderBase
        {
            melvania.sc.ScanStreaming.ChainSegment BuildScanChain(melvania.sc.ScanStreaming.ScanRecordParams sparm, melvania.sc.ScanLib.IScanRun scanner, melvania.sc.ScanStreaming.StreamScanHelper _Helper);
        }
        public interface IConfigurations
        {
            string[] GetFreqConfigurationNames();
            string[] GetAllConfigurationNames();
            string[] GetSubConfigurationNames(string name);
            IScanConfiguration GetConfiguration(string name);
            string GetDefaultConfigurationName();
        }
        /// <summary>
        /// Расширяет конфигурации режима работы методами, позволяющими задавать
        /// параметры режимов работы.
        /// </summary>
        public interface IOpModeSettings
        {
            int GainCode { get; }
            string GainName { get; }
            Int32 L1_BCode { get; }
        }
        /// <summary>
        /// Провайдер активации зеркала и ПТ с учетом времени выкл. блока
        /// </summary>
        public interface IPowerActivator
        {
            void PowerDownOnStart();
            bool IsTMLActive();
        }
        public interface IScanConfiguration
        {
            melvania.sc.ScanLib.IFState[] GetPasses();
            bool Custom { get; set; }
            IOpModeSettings[] OpModeSettings();

            string GetName();
        }
        
    }
}
