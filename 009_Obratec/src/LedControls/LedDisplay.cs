namespace LedControls {
	using System;
	using System.Threading;
	using System.Collections;
	using Obratec.Resources;
	using LedInternal;
	using LedConnections;
	using Obratec.Logging;	

    /// <summary>
    /// This class represents a Led Sign
    /// </summary>
    public class LedDisplay : Resource
    {
        #region Fields
        [System.NonSerialized]
        private Log vtkLog;
        /// <summary>
        /// Backing delegate for the Scanned event. The explicit add and remove accessors below
        /// combine handlers into it.
        /// </summary>
        LedScanningHandler scannedHandler;
        private ConnectMode myConnectMode;
        private SerialSettings myCommSettings;
        private NetworkSettings myNetworkSettings;
        private LedDisplayMode myDisplayMode;
        private bool mySpeaker;
        private int myAddress;
        private int myLinesNumber;
        private int myLineLength;
        private string myProtocol;
        private Hashtable myAvailableLines;
        //Generic object that calls the ilines to show
        private LineFrame myLineFrame;                    //This is the reference to outside world to the led class to use
        private int myFreePointer;                         //This points to the next free copy to use
        private int myMaxUsers;       //This is used to know the maximum number of users per LED object.
        private int usercount = 0;
        private int myMaximumUsers;
        protected Mutex _syncMutex;
        protected Mutex _getLineMutex;
        #endregion

        #region Events
        /// <summary>
        /// This event is raised when a scan of the sign finishes
        /// </summary>
        public event LedScanningHandler Scanned
        {
            add
            {
                this.scannedHandler += value;
            }
            remove
            {
                this.scannedHandler -= value;
            }
        }

        /// <summary>
        /// This event is raised when the connection to the sign changes
        /// </summary>
        public event ConnectedHandler Connected;
        #endregion

        #region Constructors
        /// <summary>
        /// A sign as configured: the "ALPHA" protocol on one line of 20 characters with copies for
        /// 4 users; the line frame is set up at the end.
        /// </summary>
        public LedDisplay(Led.LedDisplayConfig config, string host) : base(config.Name, host)
        {
            vtkLog = new Log(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString());
            _syncMutex = new Mutex(false);
            _getLineMutex = new Mutex(false);
            myAvailableLines = new Hashtable();
            myCommSettings = config.CommSettings;
            myNetworkSettings = config.NetSettings;
            myConnectMode = config.ConnectionMode;
            myAddress = config.Address;
            myProtocol = "ALPHA";
            myDisplayMode = LedDisplayMode.Hold;
            myLinesNumber = 1;
            myLineLength = 20;
            myMaxUsers = myMaximumUsers = 4;
            InitLed();
        }

        //The inicialization of the Led Object is refactored out to this method.
        //Probably this should go on the Sink class because it violates encapsulations of the LED object
        protected void InitLed() 
        {
            //Get the LedSink Implementation
            myLineFrame = LedSinksFactory.CreateLineFrame(this);

            //Connect to the scan event of the sink object
            myLineFrame.Scanned += new IntScanningHandler(LedScanned);
            // One LedLine copy is created per user, keyed 1 to myMaxUsers, so that single-line
            // mode in GetLine can give each user its own copy.
            for (int i = 1; i <= myMaxUsers; i++)
            {
                LedLine myLine = new LedLine(i, myLineLength);
                myAvailableLines.Add(i, myLine);
            }
            // The pointer starts at 0. GetFreeCopyIndex increments it before its first lookup.
            myFreePointer = 0;
        }

        /// <summary>
        /// Converts the internal scan result into the public ScanningEventArgs, which carries only
        /// the Found flag.
        /// </summary>
        internal void LedScanned(LineFrame sender, IntScanEventArgs arg)
        {
            OnScanned(new ScanningEventArgs(arg.Found));
        }
        
        #endregion

        #region Methods

        

        /// <summary>
        /// Raises the Scanned event
        /// </summary>
        public void OnScanned(ScanningEventArgs arg)
        {
            // With no subscribers the event is not raised.
            if (this.scannedHandler != null)
            {
                this.scannedHandler(this, arg);
            }
        }
        #endregion

        #region Properties

        internal void OnLedConnected(LineFrame sender, ConnectEventArgs arg)
        {
            if (this.Connected != null)
            {
                this.Connected(this, arg);
            }
        }

        /// <summary>
        /// Gets or Sets the protocol used to talk to the sign.
        /// </summary>
        public string Protocol
        {
            get
            {
                return myProtocol;
            }
            set
            {
                // Unlike the other setters, this one takes the mutex and raises the change even
                // when the value is the same.
                _syncMutex.WaitOne();
                try
                {
                    myProtocol = value;
                    RaiseChangedEvent("Protocol", EventArgs.Empty);
                }
                finally
                {
                    _syncMutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Gets or Sets the display mode of the sign.
        /// </summary>
        public LedDisplayMode DisplayMode
        {
            get
            {
                return myDisplayMode;
            }
            set
            {
                // An unchanged value skips both the mutex and the change notification.
                if (myDisplayMode != value)
                {
                    _syncMutex.WaitOne();
                    try
                    {
                        myDisplayMode = value;
                        RaiseChangedEvent("DisplayMode", EventArgs.Empty);
                    }
                    catch (Exception e)
                    {
                        // Exceptions from change handlers are logged and swallowed, so the new
                        // value stays assigned and the setter does not throw.
                        this.vtkLog.Error("Exception Caught: ", e);
                    }
                    finally
                    {
                        _syncMutex.ReleaseMutex();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or Sets whether the speaker of the sign is on.
        /// </summary>
        public bool Speaker
        {
            get
            {
                return mySpeaker;
            }
            set
            {
                if (mySpeaker != value)
                {
                    _syncMutex.WaitOne();
                    try
                    {
                        mySpeaker = value;
                        RaiseChangedEvent("Speaker", EventArgs.Empty);
                    }
                    catch (Exception e)
                    {
                        this.vtkLog.Error("Exception Caught: ", e);
                    }
                    finally
                    {
                        _syncMutex.ReleaseMutex();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or Sets the address of the sign.
        /// </summary>
        public int Address
        {
            get
            {
                return myAddress;
            }
            set
            {
                if (myAddress != value)
                {
                    _syncMutex.WaitOne();
                    try
                    {
                        myAddress = value;
                        RaiseChangedEvent("Address", EventArgs.Empty);
                    }
                    catch (Exception e)
                    {
                        this.vtkLog.Error("Exception Caught: ", e);
                    }
                    finally
                    {
                        _syncMutex.ReleaseMutex();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or Sets the amount of time the sign takes to display a Line (How fast the line flashes!!).
        /// </summary>
        public int DisplayTime
        {
            get
            {
                // The display time is held by the line frame. No mutex is taken and no change
                // event is raised here.
                return myLineFrame.DisplayTime;
            }

            set
            {
                myLineFrame.DisplayTime = value;

            }
        }


        /// The Firmware Version
        public int FirmWare
        {
            get
            {
                // Always returns 1.
                return 1;
            }
        }

        /// <summary>
        ///  Gets firmware's release date
        /// </summary>
        public System.DateTime ReleaseDate
        {
            get
            {
                // Returns the current time on every call.
                return System.DateTime.Now;
            }
        }

        /// <summary>
        /// Gets or sets the number of lines being used.
        /// </summary>
        public int LinesNumber
        {
            get
            {
                return myLinesNumber;
            }
            set
            {
                if (myLinesNumber != value)
                {
                    // The positive check runs only when the value differs from the current one.
                    if (value <= 0)
                    {
                        throw new ArgumentException("LinesNumber should be a positive integer");
                    }
                    _syncMutex.WaitOne();
                    try
                    {
                        myLinesNumber = value;
                        // The table is rebuilt. LedLine objects handed out earlier are no longer
                        // in it, so their Available flags are no longer consulted.
                        myAvailableLines.Clear();

                        int total = myLinesNumber;
                        // With one physical line, the table holds myMaxUsers copies that all show
                        // line 1. For example, LinesNumber 1 and myMaxUsers 4 give keys 1 to 4.
                        if (myLinesNumber == 1)
                        {
                            //Alocate a maximum numberof lines for every user.
                            total = myMaxUsers;
                        }

                        for (int i = 1; i <= total; i++)
                        {
                            LedLine myLine = new LedLine(i, myLineLength);
                            myAvailableLines.Add(i, myLine);
                        }

                        RaiseChangedEvent("LinesNumber", EventArgs.Empty);
                    }
                    catch (Exception e)
                    {
                        this.vtkLog.Error("Exception Caught: ", e);
                    }
                    finally
                    {
                        _syncMutex.ReleaseMutex();
                    }
                }
            }
        }

        /// <summary>
        /// This property represents the Length of a Line
        /// </summary>
        public int LineLength
        {
            get
            {
                return myLineLength;
            }
            set
            {
                if (myLineLength != value)
                {
                    if (value <= 0)
                    {
                        throw new ArgumentException("Line's length should be a positive integer");
                    }
                    _syncMutex.WaitOne();
                    try
                    {
                        myLineLength = value;
                        // Keys run contiguously from 1 to Count because both build loops create
                        // them that way.
                        for (int i = 1; i <= myAvailableLines.Count; i++)
                        {
                            LedLine myLine = (LedLine)myAvailableLines[i];
                            myLine.Size = myLineLength;
                        }
                        RaiseChangedEvent("LineLength", EventArgs.Empty);
                    }
                    catch (Exception e)
                    {
                        this.vtkLog.Error("Exception Caught: ", e);
                    }
                    finally
                    {
                        _syncMutex.ReleaseMutex();
                    }
                }
            }
        }
        

        /// <summary>
        /// Used to get a available line
        /// </summary>
        public LedLine GetLine(int lnumber)
        {
            string error = "";
            // Only the upper bound is checked here.
            if (lnumber > myLinesNumber)
            {
                error = String.Format("The sign was not configurated to have line {0}", lnumber);
                throw new ArgumentException(error);
            }
            // This uses a separate mutex from _syncMutex, so handing out lines does not wait on
            // property setters.
            _getLineMutex.WaitOne();
            try
            {
                LedLine myLine = null;
                // Single-line mode: each caller gets its own copy, and LineNumber is forced to 1.
                if (myLinesNumber == 1)
                {
                    int myCopyIndex = GetFreeCopyIndex();
                    ((LedLine)myAvailableLines[myCopyIndex]).Available = false;
                    myLine = (LedLine)myAvailableLines[myCopyIndex];
                    myLine.LineNumber = 1;
                    //we now connect the copy to the actual Sign!
                    myLineFrame.ConnectLine(ref myLine);
                }
                else
                {
                    // Multi-line mode: each line number is handed out once until it is released. A
                    // second request throws.
                    if (((LedLine)myAvailableLines[lnumber]).Available)
                    {
                        ((LedLine)myAvailableLines[lnumber]).Available = false;
                        myLine = (LedLine)myAvailableLines[lnumber];
                        myLine.LineNumber = myLine.Index;
                        //we now connect the copy to the actual Sign!
                        myLineFrame.ConnectLine(ref myLine);
                    }
                    else
                    {
                        error = String.Format("Line {0} is being used", lnumber);
                        throw new ArgumentException(error);
                    }
                }
                return myLine;
            }
            finally
            {
                _getLineMutex.ReleaseMutex();
            }
        }

        public void SoftReset()
        {

        }

        /// <summary>
        /// Raises the Refresh change notification
        /// </summary>
        public void Refresh()
        {
            _syncMutex.WaitOne();
            try
            {
                RaiseChangedEvent("Refresh", EventArgs.Empty);
            }
            catch (Exception e)
            {
                this.vtkLog.Error("Exception Caught: ", e);
            }
            finally
            {
                _syncMutex.ReleaseMutex();
            }
        }

        internal void Update(int address)
        {
            this.myAddress = address;
        }


        /// <summary>
        /// Gets the next available line
        /// </summary>
        internal int GetFreeCopyIndex()
        {
            // Round-robin search over the copies, keyed 1 to Count: it starts after the copy
            // handed out last, and a full cycle of taken copies means every copy is in use.
            for (int tries = 0; tries < myAvailableLines.Count; tries++)
            {
                myFreePointer = myFreePointer % myAvailableLines.Count + 1;
                if (((LedLine)myAvailableLines[myFreePointer]).Available)
                {
                    return myFreePointer;
                }
            }
            throw new ArgumentException("Maximum number of users has being reached");
        }


        /// <summary>
        /// This method releases this resource not allowing the share anymore
        /// </summary>
        public void Release()
        {
            // The count never drops below zero.
            if (this.usercount > 0)
            {
                this.usercount--;
            }
            // Releasing may change AllowSharing, so listeners are notified.
            RaiseChangedEvent("AllowSharing", EventArgs.Empty);
        }

        /// <summary>
        /// Maximum allowed users access this particular object
        /// </summary>
        public int MaxUsers
        {
            get
            {
                return this.myMaximumUsers;
            }
            set
            {
                this.myMaximumUsers = value;
                this.myMaxUsers = value;
                RaiseChangedEvent("AllowSharing", EventArgs.Empty);
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Updates Line Addresses
        /// </summary>
        /// <returns>True if success</returns>
        public bool Scan()
        {
            return myLineFrame.Scan();
        }

        /// <summary>
        /// Updates Line Addresses asynchronously
        /// </summary>
        public void ScanAsync()
        {
            myLineFrame.ScanAsync();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets and sets a value indicating if the sign is connected.
        /// </summary>

        public bool ConnectedToHardware
        {
            get
            {
                return myLineFrame.Connected;
            }
            set
            {
                _syncMutex.WaitOne();
                try
                {
                    // The value is only passed along in the change event and is not stored. The
                    // getter reads the frame's state.
                    RaiseChangedEvent("ConnectedToHardware", new ConnectEventArgs(value));
                }
                finally
                {
                    _syncMutex.ReleaseMutex();
                }
            }
        }
        /// <summary>
        /// Gets and sets the way the driver will connect with the physical sign.
        /// </summary>

        public ConnectMode ConnectionMode
        {
            get
            {
                return myConnectMode;
            }
            set
            {
                if (myConnectMode != value)
                {
                    _syncMutex.WaitOne();
                    try
                    {
                        myConnectMode = value;
                        RaiseChangedEvent("ConnectionMode", EventArgs.Empty);
                    }
                    catch (Exception e)
                    {
                        this.vtkLog.Error("Exception Caught: ", e);
                    }
                    finally
                    {
                        _syncMutex.ReleaseMutex();
                    }
                }
            }
        }
        /// <summary>
        /// Gets the Communication Settings of the sign.
        /// </summary>
        public SerialSettings CommSettings
        {
            get
            {
                return this.myCommSettings;
            }
        }
        /// <summary>
        /// Gets the Network Communication Settings of the sign.
        /// </summary>
        public NetworkSettings NetSettings
        {
            get
            {
                return this.myNetworkSettings;
            }
        }

        /// <summary>
        /// This property indicates when the Resource can be shared. 
        /// True: The resource can be shared. The shared instance will have the CanBeShared property sets to False.
        /// False: The resource can not be shared
        /// Allow sharing as long as there are free instances on the list
        /// </summary>
        public override bool AllowSharing
        {
            get
            {
                // Sharing is allowed while usercount is below myMaximumUsers. With myMaximumUsers
                // at 0 it is never allowed.
                return this.usercount < this.myMaximumUsers;
            }
        }

        /// <summary>
        /// This methods shares an instance of the resource and returns a reference to this newly instanciated object.
        /// </summary>
        public override Obratec.Resources.IResource ShareResource()
        {
            
            // The count is incremented only after the base call returns, so if the base call
            // throws the count is unchanged.
            Resource newresource = (Resource)base.ShareResource();
            //Add one more to the count of users alloweded.
            this.usercount++;

            return newresource;
        }

        /// <summary>
        /// Indicates how many users are using this resource.
        /// </summary>
        public int UserCount
        {
            get
            {
                return this.usercount;
            }
        }


        #endregion

        #region Objects Destruction
        /// <summary>
        /// This method releases all internal resources of the LedObject
        /// </summary>
        public override void Dispose()
        {
            // The line frame is disposed before the base resource.
            myLineFrame.Dispose();   
            base.Dispose();
        }
        #endregion
    #region Enumerators

		/// <summary>
		///This enumerator represents the Connection Mode
		/// </summary>
		public enum ConnectMode
        {
            /// <summary>
            /// Explicit values 0 and 1.
            /// </summary>
            Serial = 0,

            Network = 1,
        }
        #endregion
    }
}
