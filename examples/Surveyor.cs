/*
 * Exercises a FrameProxy connected over loopback to an in-process SurveyorFrame and checks each
 * proxy call against state the server object exposes. Events come first: handlers for positions,
 * button presses and digital I/O are attached through both the .NET events and the COM-style
 * delegates. The server then plays the positions file, and the collected position lines are
 * printed once all have arrived or the wait runs out. After every handler is removed, the proxy
 * reads the frame, switches probe tips, sets datum points, drives the probe LED and requests
 * resets.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Ralronix.Surveyor;
using Ralronix.Surveyor.Configuration;
using Ralronix.Surveyor.ObjectModel;
using SurveyorServer;

namespace Examples
{
    /// <summary>
    /// <c>Examples surveyor &lt;positions-file&gt;</c>: a FrameProxy on the stand-in Surveyor server's frame.
    /// The server plays the file (jobs 6-8: events), then the proxy reads and sets the frame's state (jobs 1-5).
    /// </summary>
    public static class Surveyor
    {
        public static int Run( string[] args )
        {
            if ( args.Length != 1 )
            {
                Console.Error.WriteLine( "usage: Examples surveyor <positions-file>" );
                return 2;
            }
            using ( SurveyorFrame server = new SurveyorFrame( "Frame1" ) )
            {
                FrameProxy proxy = new FrameProxy( server, IPAddress.Loopback );
                // frame is the same proxy seen as IFrame, so SetProbeTip, SetDatumPoint and
                // GetDatumPoint can be reached through the interface as well as through the class.
                IFrame frame = proxy;

                // Jobs 6-8: subscribe through the proxy, play the file on the server, unsubscribe.
                List<string> positions = new List<string>();
                // The position handlers only store lines, under a lock on the list, so they can be
                // printed together after the wait; the button and I/O handlers print at once.
                EventHandler<FramePositionChangedEventArgs> onPosition = ( s, e ) => { lock ( positions ) positions.Add( "6. PositionChanged: " + e.FrameName + " " + Xyz( e.X, e.Y, e.Z ) ); };
                FrameProxy.PositionChangedEventHandler onComPosition = e => { lock ( positions ) positions.Add( "6. PositionChangedEvent (COM): " + e.FrameName + " " + Xyz( e.X, e.Y, e.Z ) ); };
                EventHandler<ProbeButtonEventArgs> onButton = ( s, e ) => Console.WriteLine( "7. ButtonPressed: " + e.FrameName + " button " + e.Button );
                FrameProxy.ButtonPressedEventHandler onComButton = e => Console.WriteLine( "7. ButtonPressedEvent (COM): " + e.FrameName + " button " + e.Button );
                EventHandler<DigitalIoEventArgs> onIo = ( s, e ) => Console.WriteLine( "8. DigitalIoFired: " + e.FrameName + " line " + e.Line + ( e.On ? " on" : " off" ) );
                FrameProxy.DigitalIoFiredEventHandler onComIo = e => Console.WriteLine( "8. DigitalIoFiredEvent (COM): " + e.FrameName + " line " + e.Line + ( e.On ? " on" : " off" ) );

                proxy.PositionChanged += onPosition;
                proxy.PositionChangedEvent += onComPosition;
                proxy.ButtonPressed += onButton;
                proxy.ButtonPressedEvent += onComButton;
                proxy.DigitalIoFired += onIo;
                proxy.DigitalIoFiredEvent += onComIo;
                // Blocks until the server reports one event client, so the file is played only
                // after that connection is there.
                server.WaitForEventClients( 1 );
                Console.WriteLine( "6. event port " + proxy.GetEventPort() + ": " + server.EventClients + " connection(s) for 2 subscribers" );

                int played;
                using ( TextReader reader = File.OpenText( args[ 0 ] ) )
                    played = server.Play( reader );
                // Two lines are expected per played position, one from each position handler. The
                // loop polls every 50 ms and gives up after 100 polls, about 5 s; with 3 positions
                // played it stops at 6 lines.
                for ( int i = 0; i < 100 && positions.Count < 2 * played; i++ )
                    Thread.Sleep( 50 );
                lock ( positions )
                    positions.ForEach( Console.WriteLine );

                proxy.PositionChanged -= onPosition;
                proxy.PositionChangedEvent -= onComPosition;
                proxy.ButtonPressed -= onButton;
                proxy.ButtonPressedEvent -= onComButton;
                proxy.DigitalIoFired -= onIo;
                proxy.DigitalIoFiredEvent -= onComIo;
                // Blocks until the server reports no event clients left once every handler has
                // been removed.
                server.WaitForEventClients( 0 );
                Console.WriteLine( "6. all unsubscribed: " + server.EventClients + " connection(s)" );

                // Job 1: read the frame's state.
                FrameData data = proxy.GetData();
                Console.WriteLine( "1. GetData: " + data.Name + " " + Xyz( data.X, data.Y, data.Z ) );
#pragma warning disable 612, 618
                // GetRawData is marked obsolete, which is why warnings 612 and 618 are switched
                // off around this one call.
                Console.WriteLine( "1. GetRawData: " + proxy.GetRawData() );
#pragma warning restore 612, 618
                foreach ( DatumPoint datum in proxy.DatumPoints )
                    Console.WriteLine( "1. DatumPoints: " + datum.Name + " " + Xyz( datum.X, datum.Y, datum.Z ) );
                Console.WriteLine( "1. Calibrator: frame " + proxy.Calibrator.FrameName );
                FrameConfiguration configuration = proxy.GetConfiguration();
                Console.WriteLine( "1. GetConfiguration: " + configuration.Name + ", probe tips: " + string.Join( ", ", configuration.ProbeTips.Select( t => t.Name ) ) );
                proxy.CalculatePosition();
                // GetData is read again after CalculatePosition to show the recomputed position;
                // it is called three times, once per coordinate.
                Console.WriteLine( "1. CalculatePosition, then GetData: " + Xyz( proxy.GetData().X, proxy.GetData().Y, proxy.GetData().Z ) );

                // Job 2: probe tips.
                Console.WriteLine( "2. ProbeTip: " + proxy.ProbeTip.Name );
                proxy.AddProbeTip( new ProbeTip( "Long", 0, 0, 100 ) );
                frame.SetProbeTip( "Long" );
                // CalculatePosition runs again so that the printed position uses the tip just
                // selected, offset 100 along z.
                proxy.CalculatePosition();
                Console.WriteLine( "2. AddProbeTip Long (0, 0, 100), SetProbeTip(\"Long\"): ProbeTip " + proxy.ProbeTip.Name + ", position " + Xyz( proxy.GetData().X, proxy.GetData().Y, proxy.GetData().Z ) );
                try
                {
                    // A tip that was never added is expected to raise ArgumentException; any other
                    // exception type leaves Run.
                    frame.SetProbeTip( "Missing" );
                }
                catch ( ArgumentException e )
                {
                    Console.WriteLine( "2. SetProbeTip(\"Missing\"): ArgumentException: " + e.Message );
                }

                // Job 3: datum points, through the class and through IFrame.
                proxy.SetDatumPoint( new DatumPoint( "A", 1, 2, 3 ) );
                // A is set through the class and B through IFrame, and each is read back the way
                // it was set; the IFrame read returns an IDatumPoint.
                frame.SetDatumPoint( new DatumPoint( "B", 4, 5, 6 ) );
                DatumPoint a = proxy.GetDatumPoint( "A" );
                IDatumPoint b = frame.GetDatumPoint( "B" );
                Console.WriteLine( "3. GetDatumPoint(\"A\"): " + Xyz( a.X, a.Y, a.Z ) + ", IFrame.GetDatumPoint(\"B\"): " + Xyz( b.X, b.Y, b.Z ) );

                // Job 4: the probe LED.
                proxy.SetProbeLed( true );
                Console.WriteLine( "4. SetProbeLed(true): server LED state " + server.ProbeLed );
                proxy.SetProbeLed( 2u );
                Console.WriteLine( "4. SetProbeLed(2): server LED state " + server.ProbeLed );

                // Job 5: resets.
                proxy.ResetFrameTipFilter();
                proxy.ResetDetectorRays( "Detector1" );
                // The server counts tip filter resets and records the names of reset detectors, so
                // this line shows that both requests arrived.
                Console.WriteLine( "5. ResetFrameTipFilter, ResetDetectorRays(\"Detector1\"): server tip filter resets " + server.TipFilterResets + ", detectors reset: " + string.Join( ", ", server.ResetDetectors ) );
            }
            return 0;
        }

        private static string Xyz( double x, double y, double z )
        {
            // The invariant culture keeps a dot as the decimal separator on any locale, giving for
            // example (1.5, 2, 3).
            return string.Format( CultureInfo.InvariantCulture, "({0}, {1}, {2})", x, y, z );
        }
    }
}
