using System;
using System.Collections.ObjectModel;
using Ralronix.Surveyor.Configuration;

namespace Ralronix.Surveyor
{
    /// <summary>
    /// A frame tracked by Surveyor. The server holds the real frame; clients reach it
    /// through a FrameProxy.
    /// </summary>
    public abstract class Frame : MarshalByRefObject
    {
        public abstract event EventHandler<FramePositionChangedEventArgs> PositionChanged;

        public abstract event EventHandler<ProbeButtonEventArgs> ButtonPressed;

        public abstract event EventHandler<DigitalIoEventArgs> DigitalIoFired;

        public abstract ReadOnlyCollection<DatumPoint> DatumPoints { get; }

        public abstract FrameCalibrator Calibrator { get; }

        public abstract ProbeTip ProbeTip { get; set; }

        public abstract void AddProbeTip( ProbeTip probeTip );

        public abstract void ResetFrameTipFilter();

        public abstract void CalculatePosition();

        public abstract FrameConfiguration GetConfiguration();

        public abstract FrameData GetData();

        [Obsolete]
        public abstract String GetRawData();

        public abstract DatumPoint GetDatumPoint( String datumName );

        /// <summary>
        /// Gets the TCP port on which the server writes the frame's position changes
        /// </summary>
        public abstract int GetEventPort();

        public abstract void ResetDetectorRays( string detectorName );

        public abstract void SetDatumPoint( DatumPoint datum );

        public abstract void SetProbeLed( bool on );

        public abstract void SetProbeLed( uint state );
    }
}
