using System;
using melvania.lib.HWEnv;

namespace melvania.sc.HWCore
{
    /// <summary>
    /// The scanner's USB board: one per process. The device is opened when the instance is made
    /// and again on Reset or on a connect notification.
    /// </summary>
    public class USBDevice : INotifiable
    {
        private static USBDevice m_Instance;
        private UsbCom m_usb;

        public static USBDevice Instance
        {
            get
            {
                if (m_Instance == null)
                    m_Instance = new USBDevice();
                return m_Instance;
            }
        }

        /// <summary>
        /// The board's emulation switch is the process-wide one.
        /// </summary>
        public static bool EmulationMode
        {
            get { return HWDebugging.EmulationMode; }
            set { HWDebugging.EmulationMode = value; }
        }

        private USBDevice()
        {
            m_usb = UsbCom.OpenComm(false);
            Reset();
        }

        public UsbCom USB { get { return m_usb; } }

        public bool Ready { get { return m_usb != null && m_usb.Connected; } }

        public string Name { get { return "USBDevice"; } }

        /// <summary>
        /// Closes the handle and opens the first device again.
        /// </summary>
        public bool Reset()
        {
            m_usb.Free();
            try
            {
                m_usb.InitWinUsbHardware(null);
            }
            catch (Exception ex)
            {
                HWEnv.WriteErrorLine("USBDevice.Reset: {0}", ex.Message);
            }
            return Ready;
        }

        public bool OnDisconnect(string devid)
        {
            bool wasReady = Ready;
            m_usb.Free();
            return wasReady;
        }

        public bool OnConnect(Guid classguid, string devid)
        {
            if (classguid != m_usb.ClassGUID || Ready)
                return false;
            return Reset();
        }

        public void OnNotificationStart()
        {
        }

        public void OnNotificationStop()
        {
            m_usb.Free();
        }
    }
}
