/*
 * Reads and writes 32-bit EMB cells of the device by cell number. IEMB maps the EMB enum onto
 * abstract numeric read and write calls and passes the enum name along for log messages. EmbUSB
 * carries these out as USB control transfers under a lock on the device object. It retries up to
 * three attempts, with a one-second pause and a USB reset between them. On the first read by any
 * instance it logs the device's USB error counter and zeroes it; failed reads give 0, while failed
 * writes throw IOException.
 */
using System;
using System.Threading;

using melvania.lib.Gen;
using melvania.lib.HWEnv;
using melvania.sc.HWCore;

namespace melvania.sc.HWCore
{
    /// <summary>
    /// Access to EMB cells of the device
    /// </summary>
    public abstract class IEMB
    {
        /// <summary>
        /// Static, so shared by every instance; set by the EmbUSB constructor.
        /// </summary>
        protected static bool m_Instantiated;

        public abstract bool EmulationMode { get; }
        public abstract bool Ready { get; }

        protected abstract void WriteEmb(uint emb, uint v, string name);
        protected abstract uint ReadEmb(uint emb, string name);

        public uint this[EMB n]
        {
            get
            {
                return ReadEmb(n);
            }
            set
            {
                WriteEmb(n, value);
            }
        }

        /// <summary>
        /// The base implementation reports no errors; EmbUSB reads a device counter instead.
        /// </summary>
        public virtual uint Errors
        {
            get
            {
                return 0;
            }
        }

        public uint ReadEmb(EMB emb)
        {
            return ReadEmb((uint)emb, emb.ToString());
        }

        public void WriteEmb(EMB emb, uint v)
        {
            WriteEmb((uint)emb, v, emb.ToString());
        }
    }

    /// <summary>
    /// USB implementation of EMB interface
    /// </summary>
    public class EmbUSB : IEMB
    {
        private USBDevice f;
        private static bool berrinited;

        public USBDevice USBAsync
        {
            get
            {
                return f;
            }
        }

        public override bool Ready
        {
            get
            {
                return ((f != null) && (f.Ready));
            }
        }

        public override bool EmulationMode
        {
            get
            {
                return HWDebugging.EmulationMode;
            }
        }

        public EmbUSB(USBDevice _f)
        {
            m_Instantiated = true;
            f = _f;
        }

        public int PGMVERSION
        {
            get
            {
                int ver = (int)ReadEmb(EMB.PGMVER);
                // When the low 24 bits are zero, the version is in the top byte; 0x11000000 gives
                // 17.
                if ((ver & 0xffffff) == 0) // older binaries return the version in the top byte
                {
                    ver >>= 24;
                }
                return ver;
            }
        }

        public override uint Errors
        {
            get
            {
                uint t0 = ReadEmb(EMB.USBERR); // Number of errors of conmunication with USB device
                // For versions up to 16 the counter arrives byte-reversed, so 0x01020304 becomes
                // 0x04030201.
                if (PGMVERSION <= 16) // PGMVER 
                {
                    // swap bytes in t0
                    uint t1 = (t0 & 0xFF) << 24;
                    uint t2 = (t0 & 0xFF00) << 8;
                    uint t3 = (t0 & 0xFF0000) >> 8;
                    uint t4 = (t0 & 0xFF000000) >> 24;
                    t0 = t1 | t2 | t3 | t4;
                }
                return t0;
            }
        }

        #region IEMB - virtual members override
        override protected uint ReadEmb(uint emb, string name)
        {
            #region Reset errors counter
            // The static flag is set before Errors is read because Errors calls ReadEmb again;
            // that nested call then skips this block instead of recursing.
            if (!berrinited)
            {
                berrinited = true;
                HWEnv.WriteLine(String.Format(" USB error count on start app: {0}", Errors));
                WriteEmb((uint)EMB.USBERR, 0, EMB.USBERR.ToString()); // zero-out the error counter
            }
            #endregion
            int emr = (int)emb;
            byte[] buf = new byte[4];
            uint val = 0;
            bool ok = true;
            int cnt = 0;
            // Locking on the shared device object serialises EMB transfers across threads, so each
            // read's attempts and resets do not interleave with another access through this class.
            lock (f)		// Unique EMB access
            {
                // retry 3 times
                while (true)
                {
                    // We don't check EmulationMode below because XYscan uses
                    // ConfigMode to emulate Srf, and we want these registers
                    // to be returned
                    if (!EmulationMode)
                    {
                        // The four received bytes are little-endian: buf[3] is shifted in first
                        // and ends in the top byte, so bytes 04 03 02 01 give 0x01020304.
                        ok = f.USB.ControlRead(33, 0, emr, (uint)buf.Length, buf);
                        cnt++; // number of communication attempts
                        for (int i = 3; i >= 0; i--)
                        {
                            uint z = buf[i];
                            z &= 0xFF;
                            val <<= 8;
                            val |= z;
                        }
                    }
                    // In emulation mode no transfer runs and ok stays true, so the loop exits at
                    // once with val 0.
                    if (ok || cnt >= 3)
                        break;
                    Thread.Sleep(1000);
                    USBDevice.Instance.Reset(); // if still not ok, Reset the USB
                }
                if (ok)
                {
                    if (HWDebugging.Trace.EMBtrace)
                        HWEnv.WriteLine("Read EMB[{0} 0x{1:X}] = 0x{2:X}", name, emr, val);
                }
                else
                {
                    // A failed read does not throw; it is logged and reported as 0.
                    val = 0;
                    HWEnv.WriteLine("ReadEMB -*ERROR*- EMB cell {0} 0x{1:X} read error", name , emr);
                }
            }
            return val;
        }
        override protected void WriteEmb(uint emb, uint v ,string name)
        {
            if (EmulationMode)
                return;
            int emr = (int)emb;
            uint _v = v;
            byte[] buf = new byte[4];
            bool ok = true;
            int cnt = 0; // controls retries
            // Least significant byte first, matching the read order: 0x01020304 is sent as 04 03
            // 02 01.
            for (int i = 0; i < 4; i++)
            {
                // store LS byte in the LS byte of buf
                buf[i] = (byte)(_v & 0XFF);
                _v >>= 8;
            }
            lock (f)		// Unique EMB access
            {
                if (HWDebugging.Trace.EMBtrace)
                    HWEnv.WriteLine("Write Emb[{0:X}=0x{1:X}] <= 0x{2:X}", name, emr, v);
                // retry 3 times
                while (true)
                {
                    if (!EmulationMode)
                    {
                        ok = f.USB.ControlWrite(33, 0, emr, (uint)buf.Length, buf);
                        cnt++;
                    }
                    if (ok || cnt >= 3)
                        break;
                    Thread.Sleep(1000);
                    USBDevice.Instance.Reset(); // if still not ok, Reset the USB
                }
                // Unlike reads, a write that fails all three attempts throws after logging.
                if (!ok)
                {
                    HWEnv.WriteLine("Emb write: {0:X}=0x{1:X} failure", name, emr);
                    throw new System.IO.IOException("USB write error");
                }
            }
        }
        #endregion
    }
}
