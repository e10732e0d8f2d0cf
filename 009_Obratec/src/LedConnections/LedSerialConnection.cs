/*
 * Drives an LED device over a serial line through the CommConnection base. Send and Read open the
 * port on each call and write a command one byte at a time. Incoming bytes reach OnRxChar, which
 * builds them into a line. Read resets TransFlag before it writes, then waits for OnRxChar to set
 * it, and returns a copy of RxLine. Open sets or clears the shared myError string, and Send and
 * Read check it first.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Threading;
using System.Reflection;
using System.IO.Ports;
using Obratec.Logging;

namespace LedConnections
{
    public class LedSerialConnection : CommConnection, ILedConnection
    {
        [NonSerialized]
        Log vtkLog;

        public LedSerialConnection()
        {
            vtkLog = new Log(MethodInfo.GetCurrentMethod().DeclaringType.ToString());
            RxLine = new ArrayList();
            // Starts signalled. Read resets it before sending and waits for OnRxChar to set it
            // again.
            TransFlag = new ManualResetEvent(true);
            myError = "";
            mysettings = new SerialLineSettings();
            // Overrides the value from the new settings object, so Read waits at most 1000 ms for
            // a reply.
            mysettings.transactTimeout = 1000;
            RxBuffer = new byte[mysettings.rxStringBufferSize];
            RxTerm = mysettings.rxTerminator;
            TransTimeout = (uint)mysettings.transactTimeout;
        }

       public event LedConnEventHandler ConnectionChanged;

        public class CommPortException : ApplicationException
        {
            public CommPortException(string desc)
                : base(desc)
            {
            }
            public CommPortException(System.Exception e)
                : base("Receive Thread Exception", e)
            {
            }
        }

        public class SerialLineSettings : SerialSettings
        {
            public int rxStringBufferSize;
            public byte rxTerminator;
            public byte[] rxFilter;
            public byte[] txTerminator;

            public SerialLineSettings()
            {
                this.rxStringBufferSize = 256;
                this.rxTerminator = 4;
            }

            /// <summary>
            /// Hides the base loader with new and casts its result, so the cast throws if the
            /// loaded object is another type.
            /// </summary>
            public static new SerialLineSettings LoadFromXML(Stream s)
            {
                return ((SerialLineSettings)LoadFromXML(s, typeof(SerialLineSettings)));
            }
        }

        private Byte[] RxBuffer;
        private UInt32 RxBufferP;

        protected ArrayList RxLine;
        private ManualResetEvent TransFlag;
        protected UInt32 TransTimeout;
        private SerialLineSettings mysettings;

        private byte RxTerm;
        private byte[] TxTerm;

        private string myError;

        /// <summary>
        /// Static, so every LedSerialConnection in the process shares this one lock, and Read holds
        /// it for its whole wait.
        /// </summary>
        static Mutex ScanFlag = new Mutex();
        public bool Open()
        {
            // An exception from base.Open becomes myError and a false result instead of leaving
            // the method. A successful open clears myError.
            bool result = false;
            try
            {
                result = base.Open();
                myError = "";
            }
            catch (Exception exc)
            {
                myError = exc.Message;
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Send args as normal bytes (not ORed with 0x80)
        /// </summary>
        /// <param name="message"></param>
        public void Send(ArrayList message)
        {
            ScanFlag.WaitOne();
            try
            {
                Open();
                if (myError == "")
                {
                    foreach (byte b in message)
                    {
                        SendImmediate(b);
                    }
                    // Sends nothing if Open failed. Otherwise the 200 ms pause follows the whole
                    // message, so each Send holds the lock at least that long.
                    Thread.Sleep(200);
                }
                else
                {
                    vtkLog.Error("Serial connection error" + myError);
                }
            }
            finally
            {
                ScanFlag.ReleaseMutex();
            }
        }
      
        public ArrayList Read(ArrayList command)
        {
            ScanFlag.WaitOne();
            try
            {
                Open();
                if (myError == "")
                {
                    // The reset comes before any byte goes out. A signal left over from an earlier
                    // line therefore does not end the wait at once, and a reply that arrives
                    // during the writes still sets it.
                    TransFlag.Reset();
                    foreach (byte b in command)
                    {
                        SendImmediate(b);
                    }

                    // Waits up to transactTimeout ms. On timeout Error is set until the next
                    // Send's or Read's Open succeeds and clears it.
                    if (!TransFlag.WaitOne(mysettings.transactTimeout, false))
                    {
                        myError = "Serial connection timeout";
                        return new ArrayList();
                    }
                    else lock (RxLine) { return new ArrayList(RxLine); }
                }
                else
                {
                    return new ArrayList();
                }
            }
            finally
            {
                ScanFlag.ReleaseMutex();
            }

        }

        public string Error
        {
            get { return myError; }
        }
        public NetworkSettings NetworkConnectionSettings
        { get { return null; } }
        public SerialSettings SerialPortSettings
        {
            get { return mysettings; }
        }

        #region CommConnection Implementation
        public override string Name
        {
            get { return mysettings.CommPort; }
        }

        /// <summary>
        /// TxTerm is assigned only here, not in the constructor.
        /// </summary>
        protected void Setup()
        {
            RxBuffer = new byte[mysettings.rxStringBufferSize];
            RxTerm = mysettings.rxTerminator;
            TransTimeout = (uint)mysettings.transactTimeout;
            TxTerm = mysettings.txTerminator;
        }

        #endregion

        /// <summary>
        /// Unlike Send, this takes no lock, calls no Open and adds no pause at the end. It waits
        /// 100 ms after each STX (0x02) byte.
        /// </summary>
        public void SendNested(ArrayList message)
        {
            foreach (byte b in message)
            {
                SendImmediate(b);
                if (b == 0x02) // STX
                    Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Process an incoming transmission
        /// </summary>
        protected override void OnRxChar(byte ch)
        {
            // A line ends on rxTerminator (4 by default) or when the write position reaches the
            // last index. With the 256-byte default, index 255 takes the 256th byte and the line
            // is flushed. The final byte is stored before the copy, and RxLine receives all
            // rxStringBufferSize bytes of the buffer.
            if (ch == mysettings.rxTerminator || RxBufferP >= RxBuffer.GetUpperBound(0))
            {
                // The lock keeps Read from copying RxLine while it is being refilled. Only a flush
                // sets TransFlag, and only if it is not already signalled, which ends Read's wait.
                lock (RxLine)
                {
                    RxLine.Clear();
                    RxBuffer[RxBufferP] = ch;
                    RxLine.AddRange(RxBuffer);
                }
                RxBufferP = 0;
                // trip the transFlag
                if ( TransFlag.WaitOne(0, false) == false )
                    TransFlag.Set();
            }
            else
            {
                RxBuffer[RxBufferP] = ch;
                RxBufferP++;
            }
        }

        public override SerialSettings CommSettings()
        {
            return mysettings;
        }

        public SerialLineSettings LineSettings { get { return mysettings; } }
    }
}
