/*
 * Forwards frame operations and properties to a wrapped Frame given to the constructor, and
 * republishes its three events to .NET handlers and to COM handlers declared through IFrameEvents.
 * Each event kind keeps a subscriber count that both the .NET and COM add/remove accessors share:
 * the first subscription sets up the upstream feed and the removal that brings the count to zero
 * tears it down. Button and digital I/O events are received by attaching EventShim-created
 * handlers to the wrapped frame. Position events instead arrive over a TCP connection to the
 * server address at the wrapped frame's event port. That connection is read asynchronously into a
 * shared buffer, and the bytes are decoded by ObjectFormatter.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.ComponentModel;
using Ralronix.Surveyor.Configuration;
using Ralronix.Surveyor.ObjectModel;
using Ralronix.Common.Communication;
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;

namespace Ralronix.Surveyor
{
    /// <summary>
    /// This implementation of IFrame marshals calls to a real frame implemented on the
    /// Surveyor server.
    /// </summary>
    [ComVisible( true )]
    [ClassInterface( ClassInterfaceType.None )]
    [Guid( "4854D849-CB91-4281-9C90-3B0F27817012" )]
    [ProgId( "Ralronix.Surveyor.FrameProxy" )]
    [ComSourceInterfaces( typeof( IFrameEvents ) )]
    public class FrameProxy : Frame, IFrame
    {
        /// <summary>
        /// Target of every forwarded call and property, and the source of ButtonPressed and
        /// DigitalIoFired notifications.
        /// </summary>
        private Frame _remoteFrame;
        /// <summary>
        /// Subscriber counts per event kind; a .NET subscriber and a COM subscriber to the same
        /// event count as two, and a value of zero or less means that event's feed is not set up.
        /// </summary>
        private int positionChangedClients;
        private int buttonPressedClients;
        private int digitalIoFiredClients;
        /// <summary>
        /// Combined with GetEventPort() to open the position-event socket; it is not used for
        /// anything else.
        /// </summary>
        private IPAddress _serverAddress;
        /// <summary>
        /// Replaced on each first position subscription and also used as the lock that serializes
        /// receive, re-arm and close.
        /// </summary>
        private Socket _socket;
        /// <summary>
        /// Receive buffer for the position socket, 1024 bytes, so a single read delivers at most
        /// that many bytes.
        /// </summary>
        private byte[] _buffer;
        /// <summary>
        /// Created anew on each first position subscription, before the socket connects.
        /// </summary>
        private ObjectFormatter _formatter;
        /// <summary>
        /// Kept so that removal detaches the exact delegate instance that was attached to the
        /// wrapped frame.
        /// </summary>
        private EventHandler<ProbeButtonEventArgs> _buttonPressedHandler;
        private EventHandler<DigitalIoEventArgs> _digitalIoFiredHandler;


        /// <summary>
        /// COM-facing delegate shapes take only the interface-typed arguments and have no sender
        /// parameter, matching IFrameEvents.
        /// </summary>
        [EditorBrowsable( EditorBrowsableState.Never )]
        public delegate void PositionChangedEventHandler( IFramePositionChangedEventArgs args );

        [EditorBrowsable( EditorBrowsableState.Never )]
        public delegate void ButtonPressedEventHandler( IProbeButtonEventArgs args );

        [EditorBrowsable( EditorBrowsableState.Never )]
        public delegate void DigitalIoFiredEventHandler( IDigitalIoEventArgs args );

        /// <summary>
        /// This is one of the .Net events that can be used to register event handler delegates within
        /// C#-based code.
        /// </summary>
        private event EventHandler<FramePositionChangedEventArgs> CSharpPositionChangedEvent;

        /// <summary>
        /// This is one of the .Net events that can be used to register event handler delegates within
        /// C#-based code.
        /// </summary>
        private event EventHandler<ProbeButtonEventArgs> CSharpButtonPressedEvent;

        /// <summary>
        /// This is one of the .Net events that can be used to register event handler delegates within
        /// scripting-based code.
        /// NOTE: this event MUST be defined when the public event 'PositionChanged' is declared or
        /// it will not work with COM clients!
        /// </summary>
        private event PositionChangedEventHandler ComPositionChangedEvent;

        /// <summary>
        /// This is one of the .Net events that can be used to register event handler delegates within
        /// scripting-based code.
        /// NOTE: this event MUST be defined when the public event 'ButtonPressed' is declared or it
        /// will not work with COM clients!
        /// </summary>
        private event ButtonPressedEventHandler ComButtonPressedEvent;

        /// <summary>
        /// This is one of the .Net events that can be used to register event handler delegates within
        /// C#-based code.
        /// </summary>
        private event EventHandler<DigitalIoEventArgs> CSharpDigitalIoFiredEvent;

        /// <summary>
        /// This is one of the .Net events that can be used to register event handler delegates within
        /// scripting-based code.
        /// NOTE: this event MUST be defined when the public event 'DigitalIoFired' is declared or it
        /// will not work with COM clients!
        /// </summary>
        private event DigitalIoFiredEventHandler ComDigitalIoFiredEvent;

        /// <summary>
        /// PositionChanged event handling for .Net clients
        /// </summary>
        public override event EventHandler<FramePositionChangedEventArgs> PositionChanged
        {
            // The count is updated before the handler is stored, so if connecting throws, neither
            // the handler nor the count changes.
            add
            {
                PositionChangedClientAdded();
                this.CSharpPositionChangedEvent += value;
            }
            remove
            {
                // The handler is removed first; the count update may then close the socket when
                // this was the last position subscriber.
                this.CSharpPositionChangedEvent -= value;
                PositionChangedClientRemoved();
            }
        }

        /// <summary>
        /// ButtonPressed event handling for .Net clients
        /// </summary>
        public override event EventHandler<ProbeButtonEventArgs> ButtonPressed
        {
            add
            {
                ButtonPressedClientAdded();
                this.CSharpButtonPressedEvent += value;
            }
            remove
            {
                this.CSharpButtonPressedEvent -= value;
                ButtonPressedClientRemoved();
            }
        }

        /// <summary>
        /// DigitalIoFired event handling for .Net clients
        /// </summary>
        public override event EventHandler<DigitalIoEventArgs> DigitalIoFired
        {
            add
            {
                DigitalIoFiredClientAdded();
                this.CSharpDigitalIoFiredEvent += value;
            }
            remove
            {
                this.CSharpDigitalIoFiredEvent -= value;
                DigitalIoFiredClientRemoved();
            }
        }

        /// <summary>
        ///  ComPositionChangedEvent handling
        /// </summary>
        [EditorBrowsable( EditorBrowsableState.Never )]
        public event PositionChangedEventHandler PositionChangedEvent
        {
            // The COM accessors share the same counters as the .NET ones, so the socket stays open
            // while either kind of subscriber remains.
            add
            {
                PositionChangedClientAdded();
                this.ComPositionChangedEvent += value;
            }
            remove
            {
                this.ComPositionChangedEvent -= value;
                PositionChangedClientRemoved();
            }
        }

        /// <summary>
        ///  ComButtonPressedEvent handling
        /// </summary>
        [EditorBrowsable( EditorBrowsableState.Never )]
        public event ButtonPressedEventHandler ButtonPressedEvent
        {
            add
            {
                ButtonPressedClientAdded();
                this.ComButtonPressedEvent += value;
            }
            remove
            {
                this.ComButtonPressedEvent -= value;
                ButtonPressedClientRemoved();
            }
        }

        /// <summary>
        ///  ComDigitalIoFiredEvent handling
        /// </summary>
        [EditorBrowsable( EditorBrowsableState.Never )]
        public event DigitalIoFiredEventHandler DigitalIoFiredEvent
        {
            add
            {
                DigitalIoFiredClientAdded();
                this.ComDigitalIoFiredEvent += value;
            }
            remove
            {
                this.ComDigitalIoFiredEvent -= value;
                DigitalIoFiredClientRemoved();
            }
        }

        /// <summary>
        /// On the first subscriber this connects and starts the receive loop; later subscribers
        /// only increment the count. The count is set to 1 rather than incremented, so any negative
        /// leftover is normalized.
        /// </summary>
        private void PositionChangedClientAdded()
        {
            if ( positionChangedClients <= 0 )
            {
                _formatter = new ObjectFormatter();
                try
                {
                    _socket = new Socket( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp );
                    _socket.Connect( _serverAddress, GetEventPort() );
                    _socket.BeginReceive( _buffer, 0, _buffer.Length, SocketFlags.None, 
                        new AsyncCallback( OnSocketDataReceived ), null );
                }
                catch ( Exception )
                {
                    // Closes the socket before rethrowing; because the count is left unchanged,
                    // the next subscription attempt tries to connect again.
                    if ( _socket != null )
                        _socket.Close();
                    throw;
                }
                positionChangedClients = 1;
            }
            else
            {
                positionChangedClients++;
            }
        }
        /// <summary>
        /// Asynchronous receive callback. Each pass ends one read, dispatches the decoded position
        /// events and then starts the next read, so only one receive is ever pending. The loop ends
        /// when the count drops to zero, the peer closes, or a socket call throws.
        /// </summary>
        private void OnSocketDataReceived( IAsyncResult result )
        {
            if ( positionChangedClients <= 0 )
                return;

            int bytes = 0;
            // The lock keeps EndReceive from overlapping with Close in
            // PositionChangedClientRemoved.
            lock ( _socket )
            {
                try
                {
                    bytes = _socket.EndReceive( result );
                    // A zero-byte read means the peer closed the connection; the socket is closed
                    // and no further read is started.
                    if ( bytes == 0 )
                    {
                        _socket.Close();
                        return;
                    }
                }
                catch ( Exception )
                {
                    _socket.Close();
                    return;
                }
            }
            
            // The bytes are copied out because _buffer is reused by the next BeginReceive; for
            // example, a 300-byte read becomes a 300-byte array.
            byte[] received = new byte[ bytes ];
            Array.Copy( _buffer, received, bytes );

            // One read may decode to several objects; only FramePositionChangedEventArgs instances
            // are raised, and each is raised with this proxy as sender.
            object[] objects = _formatter.Deserialize( received );
            foreach ( object obj in objects )
            {
                if ( obj is FramePositionChangedEventArgs )
                {
                    remoteFrame_PositionChanged( this, (FramePositionChangedEventArgs)obj );
                }
            }
            // Checked again because a handler run during dispatch may have removed the last
            // subscriber.
            if ( positionChangedClients <= 0 )
                return;
            
            lock ( _socket )
            {
                try
                {
                    _socket.BeginReceive( _buffer, 0, _buffer.Length, SocketFlags.None,
                    new AsyncCallback( OnSocketDataReceived ), null );
                }
                catch(Exception)
                {
                    _socket.Close();
                    return;
                }
            }
        }
        /// <summary>
        /// Decrements the count and, at zero or below, closes the socket and swallows any close
        /// error. The count is then clamped to 0, so with a count of 2 the first removal keeps the
        /// socket open and the second closes it.
        /// </summary>
        private void PositionChangedClientRemoved()
        {
            positionChangedClients--;
            if ( positionChangedClients <= 0 )
            {
                try
                {
                    lock ( _socket )
                    {
                        _socket.Close();
                    }
                }
                catch ( Exception )
                {
                }
                positionChangedClients = 0;
            }
        }

        /// <summary>
        /// On the first subscriber this attaches one shim handler to the wrapped frame; later
        /// subscribers only increment the count, so the wrapped frame never sees more than one
        /// handler from this proxy.
        /// </summary>
        private void ButtonPressedClientAdded()
        {
            if ( buttonPressedClients <= 0 )
            {
                _buttonPressedHandler = EventShim<ProbeButtonEventArgs>.Create( remoteFrame_ButtonPressed, true );
                _remoteFrame.ButtonPressed += _buttonPressedHandler;
                buttonPressedClients = 1;
            }
            else
            {
                buttonPressedClients++;
            }
        }
        /// <summary>
        /// Detaches the stored shim handler once the count reaches zero and clamps the count to 0.
        /// </summary>
        private void ButtonPressedClientRemoved()
        {
            buttonPressedClients--;
            if ( buttonPressedClients <= 0 )
            {
                _remoteFrame.ButtonPressed -= _buttonPressedHandler;
                buttonPressedClients = 0;
            }
        }
        /// <summary>
        /// Same first-subscriber attach pattern as ButtonPressedClientAdded, applied to
        /// DigitalIoFired.
        /// </summary>
        private void DigitalIoFiredClientAdded()
        {
            if ( digitalIoFiredClients <= 0 )
            {
                _digitalIoFiredHandler = EventShim<DigitalIoEventArgs>.Create( remoteFrame_DigitalIoFired, true );
                _remoteFrame.DigitalIoFired += _digitalIoFiredHandler;
                digitalIoFiredClients = 1;
            }
            else
            {
                digitalIoFiredClients++;
            }
        }
        private void DigitalIoFiredClientRemoved()
        {
            digitalIoFiredClients--;
            if ( digitalIoFiredClients <= 0 )
            {
                _remoteFrame.DigitalIoFired -= _digitalIoFiredHandler;
                digitalIoFiredClients = 0;
            }
        }

        /// <summary>
        /// Only stores its arguments and allocates the receive buffer; no connection is made until
        /// the first position subscriber arrives.
        /// </summary>
        public FrameProxy( Frame remoteFrame, IPAddress address )
        {
            _serverAddress = address;
            _remoteFrame = remoteFrame;
            _buffer = new byte[ 1024 ];
        }

        /// <summary>
        /// Each member from here on forwards directly to the wrapped frame.
        /// </summary>
        public override ReadOnlyCollection<DatumPoint> DatumPoints { get { return _remoteFrame.DatumPoints; } }

        public override FrameCalibrator Calibrator { get { return _remoteFrame.Calibrator; } }

        public override ProbeTip ProbeTip { get { return _remoteFrame.ProbeTip; } set { _remoteFrame.ProbeTip = value; } }

        public override void AddProbeTip( ProbeTip probeTip )
        {
            _remoteFrame.AddProbeTip( probeTip );
        }

        public override void ResetFrameTipFilter()
        {
            _remoteFrame.ResetFrameTipFilter();
        }

        public override void CalculatePosition()
        {
            _remoteFrame.CalculatePosition();
        }

        public override FrameConfiguration GetConfiguration()
        {
            return _remoteFrame.GetConfiguration();
        }

        public override FrameData GetData()
        {
            return _remoteFrame.GetData();
        }

        [Obsolete]
        public override String GetRawData()
        {
            return _remoteFrame.GetRawData();
        }

        public override DatumPoint GetDatumPoint( String datumName )
        {
            return _remoteFrame.GetDatumPoint( datumName );
        }

        /// <summary>
        /// Port that PositionChangedClientAdded connects to.
        /// </summary>
        public override int GetEventPort()
        {
            return _remoteFrame.GetEventPort();
        }

        public override void ResetDetectorRays( string detectorName )
        {
            _remoteFrame.ResetDetectorRays( detectorName );
        }

        public override void SetDatumPoint( DatumPoint datum )
        {
            _remoteFrame.SetDatumPoint( datum );
        }

        /// <summary>
        /// Raises the .NET event through EventShim, then the COM event. The COM delegate is read
        /// into a local first, so a removal between the null check and the call cannot null it out.
        /// </summary>
        private void remoteFrame_PositionChanged( object sender, FramePositionChangedEventArgs e )
        {
            EventShim<FramePositionChangedEventArgs>.RaiseEvent( ref this.CSharpPositionChangedEvent, sender, e, true );

            // Notify COM clients
            PositionChangedEventHandler comHandler = this.ComPositionChangedEvent;
            if ( comHandler != null )
                comHandler( e );
        }

        private void remoteFrame_ButtonPressed( object sender, ProbeButtonEventArgs e )
        {
            EventShim<ProbeButtonEventArgs>.RaiseEvent( ref this.CSharpButtonPressedEvent, sender, e, true );

            // Notify COM clients
            ButtonPressedEventHandler comHandler = this.ComButtonPressedEvent;
            if ( comHandler != null )
                comHandler( e );
        }

        private void remoteFrame_DigitalIoFired( object sender, DigitalIoEventArgs e )
        {
            // Events whose On is true are dropped, so both .NET and COM subscribers see only
            // events with On false.
            if ( e.On )
                return;

            EventShim<DigitalIoEventArgs>.RaiseEvent( ref this.CSharpDigitalIoFiredEvent, sender, e, true );

            // Notify COM clients
            DigitalIoFiredEventHandler comHandler = this.ComDigitalIoFiredEvent;
            if ( comHandler != null )
                comHandler( e );
        }

        /// <summary>
        /// Explicit IFrame members adapt the interface types to the typed overrides.
        /// </summary>
        IFrameData IFrame.GetData()
        {
            return GetData();
        }

        public override void SetProbeLed( bool on )
        {
            _remoteFrame.SetProbeLed( on );
        }

        public override void SetProbeLed( uint state )
        {
            _remoteFrame.SetProbeLed( state );
        }

        /// <summary>
        /// Looks the name up in the configuration's ProbeTips and throws ArgumentException when it
        /// is not found. Otherwise the ProbeTip setter forwards the found tip to the wrapped frame.
        /// </summary>
        void IFrame.SetProbeTip( string name )
        {
            ProbeTip probeTip = this.GetConfiguration().ProbeTips.Get( name );
            if ( probeTip == null )
                throw new ArgumentException( "probe tip: " + name + " does not exist in configuration" );
            this.ProbeTip = probeTip;
        }

        IDatumPoint IFrame.GetDatumPoint( string name )
        {
            return GetDatumPoint( name );
        }

        void IFrame.SetDatumPoint( IDatumPoint datum )
        {
            // The `as` cast passes null to SetDatumPoint when the argument is not a DatumPoint.
            SetDatumPoint( datum as DatumPoint );
        }
    }
}
