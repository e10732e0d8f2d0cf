/*
 * Exercises FrameProxy over loopback against an in-process SurveyorFrame server named Frame1,
 * which each test builds fresh and disposes afterwards. The server's Play reads a script of lines
 * such as "pos x y z", "button n" and "io n on|off" and turns each into frame state or events.
 * Reads and calls go from proxy to server, while position, button and digital I/O events come back
 * to both the .NET-style events and the delegate events named COM. Position events travel over a
 * separate event socket that the tests expect to open for the first subscriber and close after the
 * last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Ralronix.Surveyor;
using Ralronix.Surveyor.Configuration;
using Ralronix.Surveyor.ObjectModel;
using SurveyorServer;
using Xunit;

namespace Embedded.Tests
{
    /// <summary>FrameProxy (002_RalronixSurveyor) on the stand-in Surveyor server's frame.</summary>
    public class RalronixSurveyorTests : IDisposable
    {
        private readonly SurveyorFrame _server = new SurveyorFrame( "Frame1" );
        private readonly FrameProxy _proxy;

        public RalronixSurveyorTests()
        {
            _proxy = new FrameProxy( _server, IPAddress.Loopback );
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        private static void WaitFor( Func<bool> condition )
        {
            // Polls every 50 ms for at most 100 tries (5 s) and returns without failing, so the
            // assertion that follows reports a timeout.
            for ( int i = 0; i < 100 && !condition(); i++ )
                Thread.Sleep( 50 );
        }

        [Fact]
        public void ReadsFrameState()
        {
            _server.Play( new StringReader( "pos 1 2 3" ) );
            _server.ProbeTip = new ProbeTip( "Short", 0, 0, 10 );
            // Read before CalculatePosition, so the tip offset is not yet applied.
            FrameData before = _proxy.GetData();
            _proxy.CalculatePosition();
            FrameData after = _proxy.GetData();

            // The played position is 1 2 3; after CalculatePosition, Z becomes 3 + the tip's 10 =
            // 13.
            Assert.Equal( new[] { 1.0, 2, 3, 13 }, new[] { before.X, before.Y, before.Z, after.Z } );
#pragma warning disable 612, 618
            // GetRawData is marked obsolete, so CS0612 and CS0618 are silenced around it; it
            // returns the raw position text.
            Assert.Equal( "1 2 3", _proxy.GetRawData() );
#pragma warning restore 612, 618
            // The server starts with datum points A, B and C and a single probe tip named Default.
            Assert.Equal( new[] { "A", "B", "C" }, _proxy.DatumPoints.Select( d => d.Name ) );
            Assert.Equal( "Frame1", _proxy.Calibrator.FrameName );
            Assert.Equal( "Default", _proxy.GetConfiguration().ProbeTips.Single().Name );
        }

        [Fact]
        public void SetsAnAddedProbeTipByName()
        {
            // A tip must be added before it can be selected by name, and the selection reaches the
            // server with its Z of 100.
            _proxy.AddProbeTip( new ProbeTip( "Long", 0, 0, 100 ) );
            ( (IFrame)_proxy ).SetProbeTip( "Long" );

            Assert.Equal( "Long", _proxy.ProbeTip.Name );
            Assert.Equal( 100, _server.ProbeTip.Z );
        }

        [Fact]
        public void UnknownProbeTipThrowsAndKeepsTheTip()
        {
            // The exception message names the missing tip, and the current tip stays Default.
            ArgumentException e = Assert.Throws<ArgumentException>( () => ( (IFrame)_proxy ).SetProbeTip( "Missing" ) );

            Assert.Contains( "Missing", e.Message );
            Assert.Equal( "Default", _proxy.ProbeTip.Name );
        }

        [Fact]
        public void SetsAndGetsDatumPointsInBothForms()
        {
            IFrame frame = _proxy;
            _proxy.SetDatumPoint( new DatumPoint( "A", 1, 2, 3 ) );
            frame.SetDatumPoint( new DatumPoint( "B", 4, 5, 6 ) );

            // Points set through either form are read back through the other, so both forms share
            // one store.
            Assert.Equal( 3, frame.GetDatumPoint( "A" ).Z );
            Assert.Equal( 6, _proxy.GetDatumPoint( "B" ).Z );
        }

        [Fact]
        public void SetsTheProbeLedInBothForms()
        {
            // The uint form is passed to the server unchanged.
            _proxy.SetProbeLed( 2u );
            Assert.Equal( 2u, _server.ProbeLed );
            ( (IFrame)_proxy ).SetProbeLed( true );
            // The bool form sends true as 1.
            Assert.Equal( 1u, _server.ProbeLed );
        }

        [Fact]
        public void PassesResetsToTheServer()
        {
            _proxy.ResetFrameTipFilter();
            _proxy.ResetDetectorRays( "Detector1" );

            // Each reset call reaches the server once, with the detector name for ray resets.
            Assert.Equal( 1, _server.TipFilterResets );
            Assert.Equal( new[] { "Detector1" }, _server.ResetDetectors );
        }

        [Fact]
        public void PositionChangesArriveOverTheEventPort()
        {
            List<string> received = new List<string>();
            // Handlers run on the event thread while the test reads the list, so both sides lock
            // it.
            EventHandler<FramePositionChangedEventArgs> onPosition = ( s, e ) => { lock ( received ) received.Add( ".NET " + e.X ); };
            FrameProxy.PositionChangedEventHandler onComPosition = e => { lock ( received ) received.Add( "COM " + e.X ); };
            _proxy.PositionChanged += onPosition;
            _proxy.PositionChangedEvent += onComPosition;
            // Waits until the event socket is connected so the played positions are not sent
            // before anyone listens.
            _server.WaitForEventClients( 1 );

            _server.Play( new StringReader( "pos 1 0 0\npos 2 0 0" ) );
            // 4 is two positions times two handlers.
            WaitFor( () => received.Count == 4 );
            _proxy.PositionChanged -= onPosition;
            _proxy.PositionChangedEvent -= onComPosition;

            // For each position the .NET event is raised before the COM one.
            Assert.Equal( new[] { ".NET 1", "COM 1", ".NET 2", "COM 2" }, received );
        }

        [Fact]
        public void EventSocketOpensForTheFirstSubscriberAndClosesAfterTheLast()
        {
            EventHandler<FramePositionChangedEventArgs> onPosition = ( s, e ) => { };
            FrameProxy.PositionChangedEventHandler onComPosition = e => { };

            _proxy.PositionChanged += onPosition;
            _proxy.PositionChangedEvent += onComPosition;
            Assert.True( _server.WaitForEventClients( 1 ) );
            // The pause gives a second socket time to appear; the count staying 1 shows both
            // events share one socket.
            Thread.Sleep( 200 );
            Assert.Equal( 1, _server.EventClients );

            _proxy.PositionChanged -= onPosition;
            Thread.Sleep( 200 );
            // Removing one of two subscribers keeps the socket open.
            Assert.Equal( 1, _server.EventClients );

            _proxy.PositionChangedEvent -= onComPosition;
            // Removing the last subscriber closes it.
            Assert.True( _server.WaitForEventClients( 0 ) );
        }

        [Fact]
        public void SubscribingToPositionsFailsWhenTheEventPortIsClosed()
        {
            _server.Dispose();
            EventHandler<FramePositionChangedEventArgs> onPosition = ( s, e ) => { };

            // Subscribing opens the event socket, so with the server gone the subscription itself
            // throws; ThrowsAny also accepts socket exceptions of derived types.
            Assert.ThrowsAny<System.Net.Sockets.SocketException>( () => _proxy.PositionChanged += onPosition );
        }

        [Fact]
        public void ButtonPressesReachSubscribersUntilTheLastLeaves()
        {
            List<string> received = new List<string>();
            EventHandler<ProbeButtonEventArgs> onButton = ( s, e ) => received.Add( ".NET " + e.Button );
            FrameProxy.ButtonPressedEventHandler onComButton = e => received.Add( "COM " + e.Button );
            _proxy.ButtonPressed += onButton;
            _proxy.ButtonPressedEvent += onComButton;

            _server.Play( new StringReader( "button 1" ) );
            _proxy.ButtonPressed -= onButton;
            _proxy.ButtonPressedEvent -= onComButton;
            _server.PressButton( 2 );

            // Checked right after Play with no wait; the press sent after both handlers left
            // reaches neither.
            Assert.Equal( new[] { ".NET 1", "COM 1" }, received );
        }

        [Fact]
        public void OnlyDigitalIoOffChangesArePassedOn()
        {
            List<string> received = new List<string>();
            EventHandler<DigitalIoEventArgs> onIo = ( s, e ) => received.Add( ".NET " + e.Line );
            FrameProxy.DigitalIoFiredEventHandler onComIo = e => received.Add( "COM " + e.Line );
            _proxy.DigitalIoFired += onIo;
            _proxy.DigitalIoFiredEvent += onComIo;

            _server.Play( new StringReader( "io 1 on\nio 2 off" ) );

            Assert.Equal( new[] { ".NET 2", "COM 2" }, received );
        }
    }
}
