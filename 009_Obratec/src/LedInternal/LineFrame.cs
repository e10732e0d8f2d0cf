/*
 * Abstract base for one line of a sign. It opens a serial or network connection from the sign's
 * settings, keeps the line's text frames as a list, and turns change events from the sign, the
 * frames and the connection into LedCommand objects. These go into a MessageQueue whose single
 * background thread hands them one at a time to the subclass's ExecuteCommand. Set writes every
 * field of each visible frame and then the line's own code. A disconnect pauses the queue and a
 * reconnect resumes it; Dispose unhooks the connection event, stops the queue thread and closes
 * the connection.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using System.Threading;
using Obratec.DataBinding;
using Obratec.Logging;

namespace LedInternal
{
	public abstract class LineFrame : IintField, ICollection, IEnumerable, IList, IDisposable
	{
		/// <summary>
		/// GetCurrentMethod here is LineFrame's constructor, so every subclass logs under the name
		/// LedInternal.LineFrame.
		/// </summary>
		[NonSerialized] private Log vtkLog = new Log(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.ToString());

		#region Protected Members
		protected int myAddress;
		protected LedConnections.ILedConnection myConnection;
		/// <summary>
		/// Set and ReconfigureMemory return without sending while this is false.
		/// </summary>
		protected bool connected = false;
		protected byte myDisplayMode;
		/// <summary>
		/// Milliseconds Set sleeps after sending the line: 200 unless DisplayTime is changed.
		/// </summary>
		protected int myDisplayTime = 200;
		protected Enum myFont;

		protected int mySize;
		protected byte myPosition;
		protected byte myFileLabel;
		protected int myClearMemCount;

		/// <summary>
		/// Holds the TextFrame objects and doubles as SyncRoot, so Add, Remove and CopyTo all lock
		/// on this list.
		/// </summary>
		protected ArrayList  myTextFrames = new ArrayList();

		protected string myError = "";
		protected MessageQueue myCommanList; 
		protected AutoResetEvent mySyncEvent = new AutoResetEvent(false);
		protected object mySyncResult;
		protected Mutex _syncMutex = new Mutex(false);


		#endregion


		#region Constructors
		public LineFrame(LedControls.LedDisplay sign)
		{
			// Only Serial and Network create a connection, each with its settings copied from the
			// sign one by one.
			switch(sign.ConnectionMode)
			{
				case LedControls.LedDisplay.ConnectMode.Serial:
					myConnection = new LedConnections.LedSerialConnection();
					myConnection.SerialPortSettings.CommBaudRate = sign.CommSettings.CommBaudRate;
					myConnection.SerialPortSettings.CommDataBits = sign.CommSettings.CommDataBits;
					myConnection.SerialPortSettings.CommParity = sign.CommSettings.CommParity;
					myConnection.SerialPortSettings.CommPort = sign.CommSettings.CommPort;
					myConnection.SerialPortSettings.CommStopBits = sign.CommSettings.CommStopBits;
					break;
				case LedControls.LedDisplay.ConnectMode.Network:
					myConnection = new LedConnections.LedNetworkConnection();
					myConnection.NetworkConnectionSettings.ReadingTimeOut = sign.NetSettings.ReadingTimeOut;
					myConnection.NetworkConnectionSettings.IPAddress = sign.NetSettings.IPAddress;
					myConnection.NetworkConnectionSettings.PortNumber = sign.NetSettings.PortNumber;
					break;
			}
			
			// Each command added to this queue later runs on the queue's own thread through
			// ExecuteCommand.
			myCommanList = new MessageQueue(new ExecutionMethod(ExecuteCommand));

			myConnection.ConnectionChanged+=new LedConnections.LedConnEventHandler(myConnection_ConnectionChanged);

			((BindingSource) sign).PropertyChanged+=new ChangedEventHandler(Led_PropertyChanged);
		}
		#endregion
		#region Initialization
		public abstract void ConnectLine(ref LedControls.LedLine linecontrol);
		protected abstract void ClearMemory();
		public abstract Enum DisplayMode {set;}
		public abstract TextFrame CreateTextFrame(ref LedControls.LedLine linecontrol);
		#endregion

		#region Communication
		protected abstract void ExecuteCommand(LedCommand ledCommand);
		#endregion
		#region Speaker
			public abstract int FirmWare {get;}
			public abstract bool Speaker {get; set;}
		#endregion

		public abstract DateTime ReleaseDate {get;}

		#region Scanning Event
		/// <summary>
		/// Backing delegate for Scanned. The Synchronized accessors lock on this instance while
		/// adding or removing, and OnScanned invokes it.
		/// </summary>
		private IntScanningHandler scannedHandler;
		// Add an event handler.
		public event IntScanningHandler Scanned 
		{
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
			add
			{
				scannedHandler += value;
			}
			[System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.Synchronized )]
			remove
			{
				scannedHandler -= value;
			}
		}
		#endregion
		
		#region IqSign Return Protocol
			public abstract bool Scan();
			public abstract void ScanAsync();

			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			~LineFrame()
			{
				Dispose(false);
			}

			/// <summary>
			/// Only the explicit Dispose path releases anything: it unhooks the connection event,
			/// disposes the queue (which aborts its thread) and closes the connection. The
			/// finalizer path does nothing.
			/// </summary>
			protected void Dispose(bool disposing)
			{
				if (disposing == true)
				{
					myConnection.ConnectionChanged-=new LedConnections.LedConnEventHandler(myConnection_ConnectionChanged);
					
					myCommanList.Dispose();

					// Release the connection
					myConnection.Close();
				
				}
			}
		#endregion

		#region Bindable Properties
			public bool Connected
			{
				get { return connected; }
			}

			public int DisplayTime
			{
				get { return myDisplayTime; }
				set { myDisplayTime = value;}
			}
		#endregion

		#region Connection
		public virtual void myConnection_ConnectionChanged(LedConnections.ILedConnection sender, LedConnections.LedConnEventArgs arguments)
		{
			vtkLog.Info("Resending information to the line");
			// The log entry is written for every event type. A reconnect resumes the queue and
			// enqueues an ItemAdded command with a null sender, the same command kind a new frame
			// produces. A disconnect pauses the queue, so new commands wait there unexecuted.
			if(arguments.EventType == "Reconn")
			{
				this.myCommanList.Stopped = false;
				txtframes_ListChanged(null,"",new BindingListChangedEventArgs(BindingListChangedType.ItemAdded));
			}
			if(arguments.EventType == "Disconn")
				this.myCommanList.Stopped = true;
		}
 

		public void SetConnection(ref LedConnections.ILedConnection connection)
		{
			// Frames get the new connection first, and each passes it on to its fields. Then the
			// ConnectionChanged subscription moves from the old connection to the new one.
			// Removing with a fresh delegate works because delegates with the same target and
			// method compare equal.
			foreach(TextFrame t in this.myTextFrames)
				t.SetConnection(ref connection);

			myConnection.ConnectionChanged-=new LedConnections.LedConnEventHandler(myConnection_ConnectionChanged);
			myConnection = connection;
			myConnection.ConnectionChanged+=new LedConnections.LedConnEventHandler(myConnection_ConnectionChanged);
		}
		#endregion

		#region Command handling methods

			public virtual void txtframes_ListChanged(Obratec.DataBinding.IBindingSource sender, string path, EventArgs args)
			{
				// The queue's own lock serializes enqueuing. No mutex is taken here: the queue thread
				// comes here holding that lock (Released clears its frame), while another thread that
				// held the mutex would be waiting for the lock.
				try{
					BindingListChangedEventArgs e = (BindingListChangedEventArgs) args;
					myCommanList.Add(new LedCommand(e.ListChangedType.ToString(),sender,args));
				}
				catch(Exception ex)
				{
					vtkLog.Error("Exception Caught: ", ex);
				}
			}

			public virtual void txtframes_PropertyChanged(Obratec.DataBinding.IBindingSource sender, string path, EventArgs args)
			{
				// A Released command jumps to the front of the queue, and once the queue thread
				// has run it, every other pending command is cleared.
				if(path == "Released")
					myCommanList.AddFirst(new LedCommand(path,sender,args));
				else
					myCommanList.Add(new LedCommand(path,sender,args));
			}

			public void OnScanned(IntScanEventArgs arg)
			{
				// With no subscriber the result is dropped; the queue thread must not fail on it.
				if(scannedHandler != null)
					scannedHandler(this,arg);
			}

			public virtual void ReconfigureMemory()
			{
				// Clears the sign memory before sending the new layout and throws
				// ApplicationException if the connection Error is not empty. After a successful
				// send it waits 150 ms before returning.
				if(!connected)return;
				//We first need to clear the memory.
				ClearMemory();
				myConnection.Send(SetMemoryConfigCode);
				if(myConnection.Error != "")
					throw new ApplicationException(myConnection.Error);
				System.Threading.Thread.Sleep(150);
			}

			public virtual void Led_PropertyChanged(Obratec.DataBinding.IBindingSource sender, string path, EventArgs args)	
			{
				// Each sign property change becomes a command named by its path and runs later on
				// the queue thread.
				myCommanList.Add(new LedCommand(path,sender,args));
			}

			public virtual void Led_ConnectionChange(LedControls.LedDisplay sender, IntEventArgs args)
			{
				// The command name is always ConnectedToHardware, and the IntEventArgs are kept as
				// its argument.
				myCommanList.Add(new LedCommand("ConnectedToHardware",(object) sender,args));
			}

			public byte FileLabel
			{
				get {return myFileLabel;}
			}

			public abstract ArrayList SetCode {get;}
			public abstract ArrayList ReadCode {get;}
			public abstract ArrayList SetMemoryConfigCode {get;}
			public abstract ArrayList CallCode {get;}
			public abstract string DecodeAnswer(ArrayList b);

			public void Set()
			{
				// Returns silently when not connected. Each field of a visible frame sends itself
				// first, and IntString.Set throws on a connection error. The line's own code
				// follows, and the myDisplayTime pause delays whatever the calling thread does
				// next.
				if(!connected)return;

				foreach(TextFrame t in this)
				{
					if(t.Visible)
						foreach(IintField f in t)
							f.Set();
				}
				myConnection.Send(SetCode);

				if(myConnection.Error != "")
					throw new ApplicationException(myConnection.Error);

				System.Threading.Thread.Sleep(myDisplayTime);
			}

			#region Bindable Porperties 

			public int Size
			{
				get {return mySize;}
				// The setter ignores its value; only SetSize changes mySize.
				set {}
			}

			public void SetSize(int size)
			{
				mySize = size;
			}

			public bool Visible
			{
				// A line always reports itself visible and ignores assignments.
				get {return true;}
				set {}
			}
			#endregion

			#region ICollection Implementation
			public int Add(Object item)
			{
				// The queue thread removes released frames meanwhile (Remove), under the same lock
				lock(this.SyncRoot)
				{
				// The item must be a TextFrame, or the cast throws. Its Index is set to its list
				// position, and its list and property changes are routed into the command queue.
				// Add is the only member here that sets Index and makes these subscriptions;
				// Insert and the indexer setter do not.
				int pos  = myTextFrames.Add((TextFrame) item);
				((TextFrame)this[pos]).Index = pos;
				((BindingList) myTextFrames[pos]).ListChanged+=new ChangedEventHandler(txtframes_ListChanged);
				((BindingSource)(BindingList) myTextFrames[pos]).PropertyChanged+=new ChangedEventHandler(txtframes_PropertyChanged);

				return pos;
				}
			}

			public void Clear()
			{
				myTextFrames.Clear();
			}

			public void Remove(Object item)
			{
				lock(this.SyncRoot)
				{
				// Removing an item that is not in the list does nothing.
				int pos = IndexOf(item);
				if( pos >=0)	//found item
					myTextFrames.Remove(item);
				}
			}
		
			public void RemoveAt(int index)
			{
				// Out-of-range indexes are ignored here and in the indexer setter, while the
				// indexer getter lets ArrayList throw ArgumentOutOfRangeException.
				if((index >=0)&(index < Count))
					myTextFrames.RemoveAt(index);
			}

			public Object this[int index]
			{
				get
				{
					return myTextFrames[index];
				}
				set
				{
					if((index >=0)&(index < Count))
					{
						Object o = myTextFrames[index];
						if(o != value)
							myTextFrames[index] = value;
					}
				}
			}

			public int IndexOf(Object item)
			{
				return myTextFrames.IndexOf(item);
			}

			public void Insert(int index, Object item)
			{
				myTextFrames.Insert(index,item);
			}

			public bool Contains(Object item)
			{
				return myTextFrames.Contains(item);
			}

			public bool IsFixedSize
			{
				get {return myTextFrames.IsFixedSize;}
			}

			public bool IsReadOnly
			{
				get {return myTextFrames.IsReadOnly;}
			}

			public int Count
			{
				get {return myTextFrames.Count;}
			}

			public void CopyTo(Array array, int index)
			{
				lock(this.SyncRoot) 
				{
					myTextFrames.CopyTo(array, index); 
				}
			}

			public object SyncRoot
			{
				// Returns the inner frame list itself, so callers that lock on SyncRoot share the
				// lock taken by Add, Remove and CopyTo.
				get {return myTextFrames; }
			}

			public virtual bool IsSynchronized
			{
				get 
				{
					return myTextFrames.IsSynchronized; 
				}
			}

			public IEnumerator GetEnumerator()
			{
				return myTextFrames.GetEnumerator();
			}
			#endregion

		#endregion
	}
}
