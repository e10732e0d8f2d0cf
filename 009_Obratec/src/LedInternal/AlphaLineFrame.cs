/*
 * Drives one line of an Alpha-protocol LED sign: it holds the line's text frames, turns them into
 * protocol packets and applies queued commands to the sign. Commands from the display and its
 * bound items arrive as LedCommand objects in myCommanList and are handled one at a time in
 * ExecuteCommand, where many cases edit state and then call ReconfigureMemory followed by Set.
 * Packets start from a copy of the protocol header with codes appended: SetMemoryConfigCode sizes
 * the fields and SetCode carries their content. The protocol and connection objects are handed to
 * every AlphaTextFrame this frame creates, and connection events stop or restart the command
 * queue.
 */
namespace LedInternal
{
    using System;
    using System.Collections;
    using System.Threading;
    using System.Collections.Generic;
    using Obratec.DataBinding;
    using LedConnections;
    using LedControls;

    public class AlphaLineFrame : LineFrame
    {

        /// <summary>
        /// Owned by this frame alone: it carries the sign address in its packet header and the pool
        /// from which this line's file label is taken.
        /// </summary>
        private AlphaProtocol myProtocol;

        public AlphaLineFrame(LedDisplay sign)
            : base(sign)
        {
            // The protocol must exist before the label and codes below can be taken from it.
            // Because its label pool is new, GetFreeLabel hands out the entry at index 1 of its
            // table.
            myProtocol = new AlphaProtocol(sign.Address);

            // assigns the label to the line
            myFileLabel = myProtocol.GetFreeLabel();

            // sets the position to fill
            myPosition = myProtocol.Code("Fill");

            // sets the display mode to hold
            myDisplayMode = myProtocol.Code("Hold");
            
        }

        public override void ConnectLine(ref LedLine linecontrol)
        {
            // A null line is ignored; otherwise it is wrapped in an Alpha text frame and appended
            // to this frame's collection, which SetCode and SetMemoryConfigCode later walk in
            // order.
            if (linecontrol != null) {
                Add(CreateTextFrame(ref linecontrol));
            }
        }

        public override TextFrame CreateTextFrame(ref LedLine linecontrol)
        {
            // The text frame is built with the same protocol and connection objects this frame
            // uses, so its field codes carry the same header address.
            return new AlphaTextFrame(ref linecontrol,
                                      ref myProtocol,
                                      ref myConnection);
        }

        protected override void ClearMemory()
        {
            // Only every 51st call does any work: the counter is bumped first and must exceed 50
            // before it is reset. Starting from 0, calls 51, 102 and so on send the packet.
            myClearMemCount++;
            if (myClearMemCount > 50)
            {
                myClearMemCount = 0;
                // Header returns a fresh copy, so appending here leaves the protocol's template
                // untouched; this packet carries SetMemoryConfig with no file entries after it.
                ArrayList sendBuffer = myProtocol.Header;
                sendBuffer.Add(myProtocol.Code("STX"));
                sendBuffer.Add(myProtocol.Code("WriteSpecial"));
                sendBuffer.Add(myProtocol.Code("SetMemoryConfig"));
                sendBuffer.Add(myProtocol.End());
                myConnection.Send(sendBuffer);
                // After a 150 ms pause the connection's Error text is checked, and any non-empty
                // text is thrown as an ApplicationException.
                System.Threading.Thread.Sleep(150);
                if (myConnection.Error != "")
                    throw new System.ApplicationException(myConnection.Error);
            }
        }

        public override Enum DisplayMode
        {
            // The enum value's name is looked up in the protocol table, so it must match a key
            // such as Hold or Scroll; an unknown name throws ArgumentException before the
            // assignment, leaving the old mode in place.
            set { myDisplayMode = myProtocol.Code(value); }
        }

        private void Refresh(LedDisplay control)
        {
            // Reads the address the sign reports through AlphaAddress, moves this frame and the
            // protocol header to it, and only then passes it to the display control.
            AlphaAddress readaddr = new AlphaAddress(ref myProtocol,
                                                     ref myConnection);
            myAddress = readaddr.Address;

            myProtocol.Address = myAddress;
            control.Update(myAddress);
        }

        public override bool Speaker
        {
            // The speaker always reads as on, and assignments are ignored.
            get {return true;}

            set { }
        }

        public override int FirmWare
        {
            get { return 1; }
        }

        public override System.DateTime ReleaseDate
        {
            // A new value is produced on every read: the current time, not a fixed date.
            get { return DateTime.Now; }
        }

        /// <summary>
        /// Probes the sign with a read-speaker-status query and reports whether anything answered;
        /// myError holds the reason on failure and is cleared on success. An empty reply means no
        /// sign at myAddress, and every exception from Read is reported with the timeout message.
        /// </summary>
        public bool ScanLed()
        {
            bool connected = true;
            ArrayList sendBuffer = myProtocol.Header;
            sendBuffer.Add(myProtocol.Code("STX"));
            sendBuffer.Add(myProtocol.Code("ReadSpecial"));
            sendBuffer.Add(myProtocol.Code("ReadSpeakerStatus"));
            // The query ends with the EOT code, the same byte that End() returns.
            sendBuffer.Add(myProtocol.Code("EOT"));
            try
            {
                ArrayList answer = myConnection.Read(sendBuffer);
                if (answer.Count == 0)
                {
                    connected = false;
                    myError = String.Format("There is no Led with address={0} on the specified connection", myAddress);
                }
                else
                {
                    myError = "";
                }
            }
            catch
            {
                connected = false;
                myError = String.Format("Connection timeout when scaning Led {0}", myAddress);
            }

            return connected;
        }

        public override void ScanAsync()
        {
            // Only queues the scan; the result arrives later through OnScanned, when
            // ExecuteCommand runs the command.
            myCommanList.Add(new LedCommand("ScanAsync", null, EventArgs.Empty));
        }

        public override bool Scan()
        {
            myCommanList.Add(new LedCommand("Scan", null, EventArgs.Empty));
            // Blocks until ExecuteCommand handles this Scan command, stores the outcome in
            // mySyncResult and signals mySyncEvent.
            mySyncEvent.WaitOne();
            return (bool)mySyncResult;
        }

        protected override void ExecuteCommand(LedCommand ledCommand)
        {
            // The Command string selects the case; strings with no case reach default and are
            // ignored.
            switch (ledCommand.Command)
            {
                case "ItemAdded":
                case "ItemDeleted":
                       ReconfigureMemory();
                        this.Set();
                        break;
                case "Item.Size":
                case "Item.Text":
                case "Item.Visible":
                case "Item.Color":
                        string fieldname;
                        IntEventArgs evargs = (IntEventArgs)ledCommand.Argument;
                        // Strips the five-character "Item." prefix, so "Item.Color" becomes
                        // "Color", the field that is written back into the bound item with the
                        // event's value.
                        fieldname = ledCommand.Command.Substring(5, ledCommand.Command.Length - 5);
                        ((BindingSource)evargs.Sender)[fieldname] = evargs.Value;

                        ReconfigureMemory();
                        this.Set();
                        break;
                    case "Reset":
                        this.Set();
                        break;
                    case "Visible":
                        this.Set();
                        break;
                    // The released frame is cleared before it is removed, and the layout is then
                    // rebuilt without it.
                    case "Released":
                        ((TextFrame)ledCommand.Sender).Clear();
                        this.Remove(ledCommand.Sender);
                        this.ReconfigureMemory();
                        this.Set();
                        break;
                    case "Clear":
                        // Removes everything after index 0, which holds the line's blank filler
                        // field used by SetMemoryConfigCode; a frame with one item is left as it
                        // is.
                        while (((TextFrame)ledCommand.Sender).Count > 1)
                            ((TextFrame)ledCommand.Sender).RemoveAt(1);
                        ReconfigureMemory();
                        this.Set();
                        break;
                    case "ScanAsync":
                        bool result = ScanLed();
                        OnScanned(new IntScanEventArgs(result));
                        break;
                    case "Scan":
                        // The result must be stored before mySyncEvent.Set, since Set wakes the
                        // caller blocked in Scan, which then reads mySyncResult.
                        mySyncResult = ScanLed();
                        //it is to get the back from the cashe,so release lock
                        mySyncEvent.Set();
                        break;
                    case "ConnectedToHardware":
                        // On connect, connected is true only if Open left no error text, and the
                        // layout and text are pushed; on disconnect the link is closed. Both
                        // outcomes are reported back to the sending display.
                        if ((bool)((ConnectEventArgs)ledCommand.Argument).Value) {
                            myConnection.Open();
                            connected = myConnection.Error == "";
                            this.ReconfigureMemory();
                            this.Set();
                        }
                        else
                        {
                            myConnection.Close();
                            connected = false;
                        }
                        ((LedDisplay)ledCommand.Sender).OnLedConnected(this,new ConnectEventArgs(connected));
                        break;
                    case "Address":
                        if (connected)
                        {
                            // The new address is written to the sign while myProtocol still
                            // carries the old one; only afterwards are the frame and protocol
                            // header switched, so later packets go to the new address.
                            AlphaAddress addr = new AlphaAddress(ref myProtocol, ref myConnection);
                            addr.Address = ((LedDisplay)ledCommand.Sender).Address;
                        }

                        myAddress = ((LedDisplay)ledCommand.Sender).Address;
                        myProtocol.Address = myAddress;
                        break;
                    case "Refresh":
                        Refresh((LedDisplay)ledCommand.Sender);
                        break;
                    case "DisplayMode":
                        // Maps the display's mode through the DisplayMode setter, so an unknown
                        // mode name throws here before Set runs.
                        this.DisplayMode = ((LedDisplay)ledCommand.Sender).DisplayMode;
                        this.Set();
                        break;
                //-----------------
                // Communication
                //-----------------
                    case "ConnectionMode":
                        // The old link is closed and replaced by a new object of the chosen kind,
                        // with settings copied from the display, and the new object is then passed
                        // to SetConnection.
                        myConnection.Close();
                        if (((LedDisplay)ledCommand.Sender).ConnectionMode == LedDisplay.ConnectMode.Serial)
                        {
                            myConnection = new LedSerialConnection();
                            ((LedSerialConnection)myConnection).SerialPortSettings.CommBaudRate = ((LedDisplay)ledCommand.Sender).CommSettings.CommBaudRate;
                            ((LedSerialConnection)myConnection).SerialPortSettings.CommDataBits = ((LedDisplay)ledCommand.Sender).CommSettings.CommDataBits;
                            ((LedSerialConnection)myConnection).SerialPortSettings.CommParity = ((LedDisplay)ledCommand.Sender).CommSettings.CommParity;
                            ((LedSerialConnection)myConnection).SerialPortSettings.CommPort = ((LedDisplay)ledCommand.Sender).CommSettings.CommPort;
                            ((LedSerialConnection)myConnection).SerialPortSettings.CommStopBits = ((LedDisplay)ledCommand.Sender).CommSettings.CommStopBits;
                        }
                        else
                        {
                            myConnection = new LedNetworkConnection();
                            ((LedNetworkConnection)myConnection).NetworkConnectionSettings.IPAddress = ((LedDisplay)ledCommand.Sender).NetSettings.IPAddress;
                            ((LedNetworkConnection)myConnection).NetworkConnectionSettings.PortNumber = ((LedDisplay)ledCommand.Sender).NetSettings.PortNumber;
                        }
                        SetConnection(ref myConnection);
                     break;
                    // These cases cast the current connection to LedSerialConnection, so they
                    // expect serial mode; on a network connection the cast throws
                    // InvalidCastException. Unlike the network cases, they do not call
                    // SetConnection afterwards.
                    case "CommSettings.CommBaudRate":
                            ((LedSerialConnection)myConnection).SerialPortSettings.CommBaudRate = ((LedDisplay)ledCommand.Sender).CommSettings.CommBaudRate;
                        break;
                    case "CommSettings.CommDataBits":
                            ((LedSerialConnection)myConnection).SerialPortSettings.CommDataBits = ((LedDisplay)ledCommand.Sender).CommSettings.CommDataBits;
                        break;
                    case "CommSettings.CommParity":
                            ((LedSerialConnection)myConnection).SerialPortSettings.CommParity = ((LedDisplay)ledCommand.Sender).CommSettings.CommParity;
                        break;
                    case "CommSettings.CommPort":
                            ((LedSerialConnection)myConnection).SerialPortSettings.CommPort = ((LedDisplay)ledCommand.Sender).CommSettings.CommPort;
                        break;
                    case "CommSettings.CommStopBits":
                            ((LedSerialConnection)myConnection).SerialPortSettings.CommStopBits = ((LedDisplay)ledCommand.Sender).CommSettings.CommStopBits;
                        break;
                    // Network setting changes cast to LedNetworkConnection, so they expect network
                    // mode, and each is followed by SetConnection with the same object.
                    case "NetSettings.IPAddress":
                            ((LedNetworkConnection)myConnection).NetworkConnectionSettings.IPAddress = ((LedDisplay)ledCommand.Sender).NetSettings.IPAddress;
                            SetConnection(ref myConnection);
                        break;
                    case "NetSettings.PortNumber":
                            ((LedNetworkConnection)myConnection).NetworkConnectionSettings.PortNumber = ((LedDisplay)ledCommand.Sender).NetSettings.PortNumber;
                            SetConnection(ref myConnection);
                        break;
                    default:
                        break;
            }
        }

        public override void myConnection_ConnectionChanged(ILedConnection sender, LedConnEventArgs arguments)
        {
            // Reconn runs the ClearMemory counter, restarts the command queue and fires a
            // synthetic Reset list change through txtframes_ListChanged; Disconn stops the queue,
            // and other event types are ignored.
            if (arguments.EventType == "Reconn")
            {
                ClearMemory();
                myCommanList.Stopped = false;
                this.txtframes_ListChanged(null, "", new Obratec.DataBinding.BindingListChangedEventArgs(BindingListChangedType.Reset));
            }
            if (arguments.EventType == "Disconn")
            {
                myCommanList.Stopped = true;
            }
        }

        public override System.Collections.ArrayList SetCode
        {
            get
            {

                // Builds the write-text packet from a header copy: STX, WriteText, this line's
                // label, SetMode and Fill, the display mode, then the call codes of each visible
                // text frame's fields and the terminator.
                ArrayList sendBuffer = myProtocol.Header;
                sendBuffer.Add(myProtocol.Code("STX"));
                sendBuffer.Add(myProtocol.Code("WriteText"));
                sendBuffer.Add(myFileLabel);

                sendBuffer.Add(myProtocol.Code("SetMode"));
                sendBuffer.Add(myProtocol.Code("Fill"));
                // Modes below 'a' need the Special prefix: Twinkle ('0') is sent as Special
                // followed by '0', while Hold ('b') is sent on its own.
                if (myDisplayMode < (byte)'a')
                    sendBuffer.Add(myProtocol.Code("Special"));
                sendBuffer.Add(myDisplayMode);

                // Hidden frames contribute nothing, and index 0 of each frame, the blank filler,
                // is skipped.
                foreach (AlphaTextFrame linefield in this)
                {
                    if (linefield.Visible)
                        for (int i = 1; i < linefield.Count; i++)
                            sendBuffer.AddRange(((IintField)linefield[i]).CallCode);
                }
                sendBuffer.Add(myProtocol.End());
                return sendBuffer;
            }
 
        }


        public override System.Collections.ArrayList ReadCode
        {
            get
            {
                // No read packet exists for a line, so callers receive null.
                return null;
            }
        }


        public override System.Collections.ArrayList SetMemoryConfigCode
        {
            get
            {
                // Builds the memory-configuration packet for this line's label and, as a side
                // effect, resizes fields so they fit each text frame's Size.
                ArrayList sendBuffer = myProtocol.Header;
                sendBuffer.Add(myProtocol.Code("STX"));
                sendBuffer.Add(myProtocol.Code("WriteSpecial"));
                sendBuffer.Add(myProtocol.Code("SetMemoryConfig"));
                sendBuffer.Add(myFileLabel);
                sendBuffer.Add(myProtocol.Code("TextFile"));
                sendBuffer.Add(myProtocol.Code("Locked"));
                // Fixed eight-character field, sent as it stands after Locked.
                sendBuffer.Add((byte)('0'));
                sendBuffer.Add((byte)('1'));
                sendBuffer.Add((byte)('0'));
                sendBuffer.Add((byte)('0'));
                sendBuffer.Add((byte)('F'));
                sendBuffer.Add((byte)('F'));
                sendBuffer.Add((byte)('0'));
                sendBuffer.Add((byte)('0'));

                int curSize, i;
                IintField lfield;
                foreach (AlphaTextFrame linefield in this)
                {
                    curSize = 0;
                    for (i = 1; i < linefield.Count; i++)
                    {
                        lfield = (IintField)linefield[i];
                        if (lfield.Visible)
                        {
                            // A field that would overrun the line is shrunk to the space left:
                            // with Size 20 and visible fields of 8 and 15, the second becomes 12
                            // and curSize ends at 20. Hidden fields take no space, but their
                            // config code is still appended.
                            if (curSize + lfield.Size > linefield.Size)
                                lfield.SetSize(linefield.Size - curSize);
                            curSize += lfield.Size;
                        }
                        sendBuffer.AddRange(lfield.SetMemoryConfigCode);
                    }
                    // Unused space goes to the blank at index 0, so visible fields totalling 5 on
                    // a line of 20 leave a blank of 15. When nothing is left, the blank gets size
                    // 0 and no config entry.
                    if (linefield.Size > curSize)
                    {
                        ((IntBlank)linefield[0]).Size = linefield.Size - curSize;
                        sendBuffer.AddRange(((IintField)linefield[0]).SetMemoryConfigCode);
                    }
                    else
                        ((IntBlank)linefield[0]).Size = 0;
                }
                
                sendBuffer.Add(myProtocol.End());

                return sendBuffer;
            }
        }

        public override string DecodeAnswer(ArrayList b)
        {
            // No answers are decoded for this frame; every buffer yields an empty string.
            return "";
        }

        public override System.Collections.ArrayList CallCode
        {
            // This frame has no call packet of its own, so callers receive null.
            get { return null; }
        }
    }
}
