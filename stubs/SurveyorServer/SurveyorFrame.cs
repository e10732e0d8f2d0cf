// Stands in for the Surveyor server's frame: it keeps the frame's state, writes position changes to its event port and raises probe events.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Ralronix.Common.Communication;
using Ralronix.Surveyor;
using Ralronix.Surveyor.Configuration;

namespace SurveyorServer
{
    /// <summary>
    /// A frame on the server. Its position is the raw position played to it plus the offset of
    /// its probe tip; each change is written to every client of the event port (127.0.0.1).
    /// </summary>
    public class SurveyorFrame : Frame, IDisposable
    {
        private string _name;
        private FrameConfiguration _configuration;
        private ProbeTip _probeTip;
        private List<DatumPoint> _datumPoints = new List<DatumPoint>();
        private double[] _raw = new double[ 3 ];
        private FrameData _data;
        private TcpListener _listener;
        private List<Socket> _clients = new List<Socket>();
        private ObjectFormatter _formatter = new ObjectFormatter();

        public override event EventHandler<FramePositionChangedEventArgs> PositionChanged;
        public override event EventHandler<ProbeButtonEventArgs> ButtonPressed;
        public override event EventHandler<DigitalIoEventArgs> DigitalIoFired;

        /// <summary>The last state given to SetProbeLed (on = 1, off = 0)</summary>
        public uint ProbeLed { get; private set; }
        public int TipFilterResets { get; private set; }
        public List<string> ResetDetectors { get; private set; }

        public SurveyorFrame( string name )
        {
            _name = name;
            _configuration = new FrameConfiguration( name );
            _probeTip = new ProbeTip( "Default", 0, 0, 0 );
            _configuration.ProbeTips.Add( _probeTip );
            foreach ( string datum in new[] { "A", "B", "C" } )
                _datumPoints.Add( new DatumPoint( datum, 0, 0, 0 ) );
            _data = new FrameData( name, 0, 0, 0 );
            ResetDetectors = new List<string>();

            _listener = new TcpListener( IPAddress.Loopback, 0 );
            _listener.Start();
            Thread accept = new Thread( AcceptClients );
            accept.IsBackground = true;
            accept.Start();
        }

        private void AcceptClients()
        {
            try
            {
                while ( true )
                {
                    Socket client = _listener.AcceptSocket();
                    lock ( _clients )
                        _clients.Add( client );
                    // The client never sends: the receive ends when it closes the socket.
                    client.BeginReceive( new byte[ 1 ], 0, 1, SocketFlags.None, OnClientClosed, client );
                }
            }
            catch ( SocketException )
            {
            }
        }

        private void OnClientClosed( IAsyncResult result )
        {
            Socket client = (Socket)result.AsyncState;
            lock ( _clients )
                _clients.Remove( client );
            client.Close();
        }

        /// <summary>
        /// Gets the number of clients connected to the event port
        /// </summary>
        public int EventClients
        {
            get { lock ( _clients ) return _clients.Count; }
        }

        /// <summary>
        /// Waits up to five seconds until the event port has the given number of clients
        /// </summary>
        public bool WaitForEventClients( int count )
        {
            for ( int i = 0; i < 100 && EventClients != count; i++ )
                Thread.Sleep( 50 );
            return EventClients == count;
        }

        /// <summary>
        /// Plays a positions file: "pos x y z", "button n", "io line on|off"; '#' starts a comment.
        /// </summary>
        /// <returns>The number of position changes played</returns>
        public int Play( TextReader reader )
        {
            int positions = 0;
            string line;
            while ( ( line = reader.ReadLine() ) != null )
            {
                string[] words = line.Split( new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries );
                if ( words.Length == 0 || words[ 0 ].StartsWith( "#" ) )
                    continue;
                if ( words[ 0 ] == "pos" && words.Length == 4 )
                {
                    Move( Number( words[ 1 ] ), Number( words[ 2 ] ), Number( words[ 3 ] ) );
                    positions++;
                }
                else if ( words[ 0 ] == "button" && words.Length == 2 )
                    PressButton( int.Parse( words[ 1 ] ) );
                else if ( words[ 0 ] == "io" && words.Length == 3 && ( words[ 2 ] == "on" || words[ 2 ] == "off" ) )
                    FireDigitalIo( int.Parse( words[ 1 ] ), words[ 2 ] == "on" );
                else
                    throw new FormatException( "not a positions line: " + line );
            }
            return positions;
        }

        private static double Number( string text )
        {
            return double.Parse( text, CultureInfo.InvariantCulture );
        }

        public void Move( double x, double y, double z )
        {
            _raw = new[] { x, y, z };
            CalculatePosition();
        }

        public void PressButton( int button )
        {
            EventShim<ProbeButtonEventArgs>.RaiseEvent( ref ButtonPressed, this, new ProbeButtonEventArgs( _name, button ), true );
        }

        public void FireDigitalIo( int line, bool on )
        {
            EventShim<DigitalIoEventArgs>.RaiseEvent( ref DigitalIoFired, this, new DigitalIoEventArgs( _name, line, on ), true );
        }

        public override ReadOnlyCollection<DatumPoint> DatumPoints { get { return _datumPoints.AsReadOnly(); } }

        public override FrameCalibrator Calibrator { get { return new FrameCalibrator( _name ); } }

        public override ProbeTip ProbeTip { get { return _probeTip; } set { _probeTip = value; } }

        public override void AddProbeTip( ProbeTip probeTip )
        {
            ProbeTip old = _configuration.ProbeTips.Get( probeTip.Name );
            if ( old != null )
                _configuration.ProbeTips.Remove( old );
            _configuration.ProbeTips.Add( probeTip );
        }

        public override void ResetFrameTipFilter()
        {
            TipFilterResets++;
        }

        /// <summary>
        /// The position is the raw position plus the probe tip's offset; it goes to every event client.
        /// </summary>
        public override void CalculatePosition()
        {
            _data = new FrameData( _name, _raw[ 0 ] + _probeTip.X, _raw[ 1 ] + _probeTip.Y, _raw[ 2 ] + _probeTip.Z );
            FramePositionChangedEventArgs args = new FramePositionChangedEventArgs( _name, _data.X, _data.Y, _data.Z );
            EventShim<FramePositionChangedEventArgs>.RaiseEvent( ref PositionChanged, this, args, true );
            byte[] bytes = _formatter.Serialize( args );
            lock ( _clients )
            {
                foreach ( Socket client in _clients.ToArray() )
                {
                    try
                    {
                        client.Send( bytes );
                    }
                    catch ( SocketException )
                    {
                        _clients.Remove( client );
                    }
                }
            }
        }

        public override FrameConfiguration GetConfiguration()
        {
            return _configuration;
        }

        public override FrameData GetData()
        {
            return _data;
        }

        [Obsolete]
        public override String GetRawData()
        {
            return string.Format( CultureInfo.InvariantCulture, "{0} {1} {2}", _raw[ 0 ], _raw[ 1 ], _raw[ 2 ] );
        }

        public override DatumPoint GetDatumPoint( String datumName )
        {
            return _datumPoints.Find( d => d.Name == datumName );
        }

        public override int GetEventPort()
        {
            return ( (IPEndPoint)_listener.LocalEndpoint ).Port;
        }

        public override void ResetDetectorRays( string detectorName )
        {
            ResetDetectors.Add( detectorName );
        }

        public override void SetDatumPoint( DatumPoint datum )
        {
            int index = _datumPoints.FindIndex( d => d.Name == datum.Name );
            if ( index < 0 )
                _datumPoints.Add( datum );
            else
                _datumPoints[ index ] = datum;
        }

        public override void SetProbeLed( bool on )
        {
            ProbeLed = on ? 1u : 0u;
        }

        public override void SetProbeLed( uint state )
        {
            ProbeLed = state;
        }

        /// <summary>
        /// Stops accepting clients; the sockets of connected clients stay open until the clients close them.
        /// </summary>
        public void Dispose()
        {
            _listener.Stop();
        }
    }
}
