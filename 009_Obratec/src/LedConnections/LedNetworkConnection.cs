using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Obratec.Logging;
using Obratec.DataBinding;
using System.Net.NetworkInformation;
using System.Collections;

using System.Threading;

namespace LedConnections
{
    //============================================================================
    // Public class 'LedNetworkConnection'
    //============================================================================
    public class LedNetworkConnection : ILedConnection
    {
        #region Fields

        /// <summary>
        /// One log per class; the name comes from the declaring type, so every instance writes
        /// under the same name.
        /// </summary>
        [NonSerialized]
        private Log vtkLog;

       #endregion

        #region Public Methods

        /// <summary>
        /// The address is empty and the port is 0 here, so Open refuses to connect until both are
        /// set through NetworkConnectionSettings.
        /// </summary>
        public LedNetworkConnection()
        {
            vtkLog = new Log(MethodInfo.GetCurrentMethod().DeclaringType.ToString());
            mySettings = new NetworkSettings();
            myBufferSize = 1024;
            myError = "";
            _syncMutex = new Mutex();
            //Ping
            pingSender = new Ping();
            options = new PingOptions();
            myBuffer = new byte[myBufferSize];
            // The class listens to its own event, so raising "Disconn" anywhere below is what
            // starts background recovery.
            ConnectionChanged += new LedConnEventHandler(LedNetworkConnection_ConnectionChanged);
        }
        public LedNetworkConnection(string address, int port)
        {
            vtkLog = new Log(MethodInfo.GetCurrentMethod().DeclaringType.ToString());
            //set parameters
            mySettings = new NetworkSettings();
            myBufferSize = 1024;
            myError = "";
            _syncMutex = new Mutex();
            //Ping
            pingSender = new Ping();
            options = new PingOptions();
            mySettings.IPAddress = address;
            mySettings.PortNumber = port;
            myBuffer = new byte[myBufferSize];
            ConnectionChanged += new LedConnEventHandler(LedNetworkConnection_ConnectionChanged);
        }

        public event LedConnEventHandler ConnectionChanged;
 
        /// <summary>
        /// Only "Disconn" is acted on. _recovering is set inside Recovery by the new thread, not
        /// here, so the check only holds once that thread has started.
        /// </summary>
        protected void LedNetworkConnection_ConnectionChanged(ILedConnection sender, LedConnEventArgs arguments)
        {
            if (arguments.EventType == "Disconn")
            {
                if (_recovering == false)
                {
                    vtkLog.Info("LED Network connection is lost, starting recovery thread");
                    myRecoverThread = new Thread(new ThreadStart(Recovery));
                    myRecoverThread.Name = string.Format("Led connection recovery for IP {0}", NetworkConnectionSettings.IPAddress);
                    // A background thread does not keep the process alive if recovery is still
                    // pinging at shutdown.
                    myRecoverThread.IsBackground = true;
                    myRecoverThread.Start();
                    Thread.Sleep(3);
                }
            }
        }

        public bool Recovering
        {
            get{return _recovering;}
        }
        /// <summary>
        /// The buffer is reallocated on every set and its contents are dropped. Read passes
        /// myBufferSize as the count, so the size and the array must stay equal.
        /// </summary>
        public int BufferSize
        {
            get { return myBufferSize; }
            set
            {
                myBufferSize = value;
                myBuffer = new byte[myBufferSize];
            }
        }
        /// <summary>
        /// Returns false with Error set when the settings are incomplete, and true at once if
        /// already online. Send and Read call this while holding _syncMutex; a Mutex can be
        /// re-entered by the thread that owns it, so this does not deadlock.
        /// </summary>
        public bool Open()
        {
            _syncMutex.WaitOne();
            try
            {
                // если настроек порта нет, то ругаемся и выходим
                if (mySettings.IPAddress == "" || mySettings.PortNumber == 0)
                {
                    _online = false;
                    myError = " Wrong network connection settings";
                    return _online;
                }
                // если есть настройки, то проверяем наличие связи
                if (_online == true)
                    return true;

                // если нет связи, то начинаем работать
                try
                {
                    myTcpClient = new TcpClient(mySettings.IPAddress, mySettings.PortNumber);
                    // Each stream Read blocks at most 100 ms. Read waits again after such a
                    // timeout, until its ReadingTimeOut has passed.
                    myTcpClient.ReceiveTimeout = 100;
                    // Disables Nagle batching so short command packets go out at once. The loop
                    // repeats until the setting reads back true.
                    while (myTcpClient.NoDelay == false)
                        myTcpClient.NoDelay = true;
                    myNetworkStream = myTcpClient.GetStream();
                    _online = myNetworkStream != null;
                    // One subscription at a time: the constructor's is replaced, or the one that
                    // Close removed comes back.
                    ConnectionChanged -= new LedConnEventHandler(LedNetworkConnection_ConnectionChanged);
                    ConnectionChanged += new LedConnEventHandler(LedNetworkConnection_ConnectionChanged);
                    myError = "";
                }
                catch (Exception exc)
                {
                    vtkLog.Error("Exception Caught: ", exc);
                    _online = false;
                    myError = exc.Message;
                    // If the constructor threw, the client still held here is from an earlier
                    // connection. It is closed and dropped so Close does not act on it later.
                    if (myTcpClient != null)
                        myTcpClient.Close();
                    myTcpClient = null;

                }
                return _online;
            }
            finally
            {
                _syncMutex.ReleaseMutex();
            }
        }


        /// <summary>
        /// Runs on the recovery thread. It pings until the device answers, then replaces the client
        /// and the stream, clears _recovering and raises "Reconn". The only pause between pings is
        /// the 120 ms ping timeout. A failed reconnect starts over with the pings; the abort from
        /// Close ends the loop, and "Reconn" is raised in that case too.
        /// </summary>
        protected void Recovery()
        {
            _recovering = true;
            try
            {
                //while no result, working
                while (_recovering)
                {
                    try
                    {
                        while (PingConnection() == false)
                        {
                            //to the log recording 
                            vtkLog.Error(string.Format("Trying to recover Led connection to IP address:{0}", mySettings.IPAddress));
                        }

                        // The client and the stream are replaced under the same mutex as Send
                        // and Read, so neither uses them halfway through.
                        _syncMutex.WaitOne();
                        try
                        {
                            if (myTcpClient != null)
                                myTcpClient.Close();

                            myTcpClient = new TcpClient(mySettings.IPAddress, mySettings.PortNumber);

                            myTcpClient.ReceiveTimeout = 100;
                            while (myTcpClient.NoDelay == false)
                                myTcpClient.NoDelay = true;
                            Thread.Sleep(1);

                            myNetworkStream = myTcpClient.GetStream();
                        }
                        finally
                        {
                            _syncMutex.ReleaseMutex();
                        }
                        _recovering = false;
                        //to the log recording
                        vtkLog.Info("LED Connection recovered");
                        RaiseConnectionEvent(new LedConnEventArgs("Reconn"));
                    }
                    catch (ThreadAbortException)
                    {
                        _recovering = false;
                        RaiseConnectionEvent(new LedConnEventArgs("Reconn"));
                        // Cancels the abort issued by Close. _recovering is already false, so
                        // the loop then exits normally.
                        Thread.ResetAbort();
                    }
                    catch (Exception exc)
                    {
                        // A failed reconnect (the port refuses after the ping answered) is tried
                        // again; only Close's abort ends the recovery.
                        vtkLog.Error("Exception Caught: ", exc);
                    }
                }
            }
            catch (Exception exc)
            {
                if (exc is ThreadAbortException)
                {
                    _recovering = false;
                    Thread.ResetAbort();
                }
            }
        }

        /// <summary>
        /// The event is invoked without a null check. The constructors' own subscription keeps it
        /// non-null until Close removes it.
        /// </summary>
        protected void RaiseConnectionEvent(LedConnEventArgs arguments)
        {
            ConnectionChanged(this, arguments);
        }

        /// <summary>
        /// The elements of message must be byte values for CopyTo into a byte array. A failed ping
        /// before the write raises "Disconn" instead of sending.
        /// </summary>
        public void Send(ArrayList message)
        {
            _syncMutex.WaitOne();
            try
            {
                // если нет связи с сервером, то выходим
                Open();
                if (myError == "")
                {
                    byte[] bytesToSend = new byte[message.Count];
                    // коверкаем message в byte[]
                    message.CopyTo(bytesToSend);
                    // пытаемся отправить сообщение
                    try
                    {
                        if (PingConnection() == false)
                        {
                            throw (new SocketException());
                        }
                        // Send the message to the connected TcpServer.
                        myNetworkStream.Write(bytesToSend, 0, message.Count);
                    }
                    // NetworkStream.Write reports a lost link as IOException or ObjectDisposedException.
                    catch (Exception exc) when (exc is SocketException || exc is System.IO.IOException || exc is ObjectDisposedException)
                    {
                        RaiseConnectionEvent(new LedConnEventArgs("Disconn"));
                    }
                }
                else
                {
                    vtkLog.Error(myError);
                }
            }
            finally
            {
                _syncMutex.ReleaseMutex();
            }
        }
        /// <summary>
        /// Sends an ICMP echo with a 32-byte payload, a 120 ms timeout and DontFragment set.
        /// IPAddress.Parse throws on a host name, so the address must be a literal IP here, even
        /// though TcpClient would accept a name.
        /// </summary>
        private bool PingConnection()
        {
            // Create a buffer of 32 bytes of data to be transmitted.
            options.DontFragment = true;
            string data = "aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa";
            byte[] buffer = Encoding.ASCII.GetBytes(data);
            int timeout = 120;
            IPAddress address = IPAddress.Parse(mySettings.IPAddress);
            PingReply reply = pingSender.Send(address, timeout, buffer, options);
            return reply.Status == IPStatus.Success;
        }

        /// <summary>
        /// Sends the command, then gathers chunks until one contains EOT (0x04) or ReadingTimeOut
        /// ms have passed since the start. Bytes after EOT in that same chunk are kept. Returns an
        /// empty list if Open fails.
        /// </summary>
        public ArrayList Read(ArrayList command)
        {
            _syncMutex.WaitOne();
            try
            {
                ArrayList returnValue = new ArrayList();
                // если нет связи с сервером, то выходим
                Open();
                // если ошибка, то выходим
                if (myError != "") 
                    return returnValue; 

                //считаем байт
                int bytesRead = 0;
                // флаг, что данных пришло достаточно
                bool bReady = false;

                // send query
                Send(command);

                // sets max reading time for timeout
                int minPacketTime = Environment.TickCount;
                // Starting one tick ahead lets the first pass run. For example, with a 1000 ms
                // timeout and a start at tick 5000, a chunk returned at tick 6001 is still added,
                // and then the loop stops. The check only runs after a Read returns, so the total
                // time can overrun by up to one 100 ms receive timeout.
                int lastPacketTime = minPacketTime + 1;
                while (!bReady && lastPacketTime - minPacketTime <= NetworkConnectionSettings.ReadingTimeOut)
                {
                    try
                    {
                        // первый поток данных
                        bytesRead = myNetworkStream.Read(myBuffer, 0, myBufferSize);
                        // Nothing read means the remote side closed the connection.
                        if (bytesRead == 0)
                            throw new System.IO.IOException();
                    }
                    // A receive timeout is no lost connection: the wait goes on until ReadingTimeOut.
                    catch (System.IO.IOException exc) when (exc.InnerException is SocketException se
                        && (se.SocketErrorCode == SocketError.TimedOut || se.SocketErrorCode == SocketError.WouldBlock))
                    {
                        lastPacketTime = Environment.TickCount;
                        continue;
                    }
                    catch
                    {
                        // A partial reply is discarded so the caller never gets a truncated frame.
                        RaiseConnectionEvent(new LedConnEventArgs("Disconn"));
                        returnValue.Clear();
                        break;
                    }
                    // new time
                    lastPacketTime = Environment.TickCount;
                    //check is there EOT in buffer?
                    int nPos = Array.IndexOf(myBuffer, (byte)0x04, 0, bytesRead);
                    if (nPos >= 0)
                    {
                        bReady = true;
                    }
                    for (int i = 0; i < bytesRead; i++)
                    {
                        returnValue.Add(myBuffer[i]);
                    }
                }
                return returnValue;

            }
            finally
            {
                _syncMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Aborts the recovery thread and waits for it before closing the socket, so recovery
        /// cannot open a new client after Close.
        /// </summary>
        public void Close()
        {
            if (myRecoverThread != null)
            {
                myRecoverThread.Abort();
                myRecoverThread.Join();
                myRecoverThread = null;
            }

            ConnectionChanged -= new LedConnEventHandler(LedNetworkConnection_ConnectionChanged);

            // если есть соединение, то рвем его
            if (myTcpClient != null)
            {
                myTcpClient.Close();
            }
            _online = false;
        }

        #endregion

        #region Public Properties

        public string Error
        {
            get { return myError; }
        }
        public SerialSettings SerialPortSettings
        {
            get { return null; }
        }
        public NetworkSettings NetworkConnectionSettings
        { get { return mySettings; } }

        #endregion

        #region Private Fields
        //================================================================
        // Fields
        //================================================================
        // Настройки соединения
        NetworkSettings mySettings;
        // TCP client
        TcpClient myTcpClient;
        // network stream
        NetworkStream myNetworkStream;
        // max buffer size
        int myBufferSize;
        // буфер для гашения прочитанных данных
        byte[] myBuffer;

        // работаем ли
        bool _online;
        // ошибки
        string myError;
        // синхронизация доступа к ком порту
        Mutex _syncMutex;
        bool _recovering;
        Thread myRecoverThread;
        Ping pingSender;
        // packet properties
        PingOptions options;
        #endregion

    }

}
