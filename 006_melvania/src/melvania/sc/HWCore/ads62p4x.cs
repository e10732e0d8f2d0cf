using System;

namespace melvania.sc.HWCore
{
    /// <summary>
    /// ADS62P4x class handles ADC chip directly via fpga SERCSR module
    /// </summary>
    public class ADS62P4X
    {
        /// <summary>
        /// HW method constants, for HW access wait
        /// </summary>
        private const int maxWait = 1000;

        /// <summary>
        /// Communication between FPGA and ADC
        /// </summary>
        protected SERCSR sercsr;
        /// <summary>
        /// Set by Init, which Rst calls lazily before the first transfer.
        /// </summary>
        protected bool m_bInitialized;
        /// <summary>
        /// Tracks whether register 0x00 is currently set to 1, which is the read mode. This lets
        /// SetRead and SetWrite skip the mode write when the mode already matches.
        /// </summary>
        protected bool m_bSerialReadout;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="_sercsr">SERCSR register set</param>
        public ADS62P4X(SERCSR _sercsr)
        {
            sercsr = _sercsr;
            m_bInitialized = false;
            m_bSerialReadout = false;
        }

        public void Init()
        {
            //  Reset command
            sercsr.RST.ForcedValue = 1;
            // The pulse sets RST to 1 first and then 0.
            sercsr.RST.SValue = 0;

            m_bInitialized = true;
            m_bSerialReadout = false;
        }

        public bool WriteReg(uint a, uint d)
        {
            SetWrite();
            return RegWrite(a, d);
        }

        public int ReadReg(uint a)
        {
            SetRead();
            return RegRead(a);
        }

        //  On each transfer we check for reset state
        //  If init() was not called yet, therefore Init is
        //  Called
        protected void Rst()
        {
            if (!m_bInitialized)
                Init();
        }

        protected void SetRead()
        {
            //  Double buffering is used when chip
            //  returns data in register 0x00
            Rst();
            if (!m_bSerialReadout)
            {
                // Writing register 0x00 goes through RegWrite directly, so switching mode does not
                // recurse into SetWrite.
                RegWrite(0x00, 1);
                m_bSerialReadout = true;
            }
        }
        protected void SetWrite()
        {
            Rst();
            if (m_bSerialReadout)
            {
                RegWrite(0x00, 0);
                m_bSerialReadout = false;
            }
        }
        /// <summary>
        /// Returns false if BSY is still set after maxWait polls. The poll is a plain spin loop
        /// with no delay.
        /// </summary>
        protected bool RegWrite(uint a, uint d)
        {
            bool ret = true;
            // Address and data are both masked to 8 bits.
            sercsr.REGADR.SValue = (a & 0xFF);
            sercsr.XMT.SValue = (d & 0xFF);
            sercsr.RST.SValue = 0;
            sercsr.Sync();
            int i = maxWait;
            while (sercsr.BSY.HValue != 0 && i > 0)
            {
                i--;
            }
            if (i <= 0)
                ret = false;
            return ret;
        }
        protected int RegRead(uint a)
        {
            int retval = -1;
            bool ret = true;

            sercsr.REGADR.SValue = (a & 0xFF);
            sercsr.XMT.SValue = 0;
            sercsr.RST.SValue = 0;
            sercsr.Sync();
            int i = maxWait;
            while (sercsr.BSY.HValue != 0 && i > 0)
            {
                i--;
            }
            if (i <= 0)
                ret = false;
            // Returns -1 on timeout; otherwise the low byte of RCV.
            if (ret)
                retval = (int)(0xff & sercsr.RCV.PValue);
            return retval;
        }

        public enum reg
        {
            RWM = 0x0,
            SPD = 0x20,
            REF = 0x3F,
            PWR = 0x40,
            INTRF = 0x41,
            CLKPOS = 0x44,
            DFMT = 0x50,
            PTRNL = 0x51,
            PTRNH = 0x52,
            OFSCTRA = 0x53,
            GAINA = 0x55,
            GAINFA = 0x57,
            TESTPTRNA = 0x62,
            OFFSETA = 0x63,
            OFSCTRB = 0x66,
            GAINB = 0x68,
            GAINFB = 0x6a,
            TESTPTRNB = 0x75,
            OFFSETB = 0x76
        }
    }
}
