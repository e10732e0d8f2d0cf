// Stand-in for the total-station SDK's total-station interfaces (Brimeto.Ssi.Interfaces.TotalStation.*): face, idle angles, observations, tracking, search, targets.
using System;
using System.Collections.Generic;

namespace Brimeto.Ssi.Interfaces.TotalStation
{
    public enum InstrumentFace
    {
        FaceOne,
        FaceTwo
    }

    public interface ISsiFace
    {
        InstrumentFace GetFace();
        /// <summary>Turns the instrument to the other face; it still points at the same place.</summary>
        void ChangeFace();
    }

    public interface ISsiIdleAngles
    {
        /// <summary>Where the telescope points now, in the angles of the current face.</summary>
        SphericalAngles GetIdleAngles();
    }

    public interface ISsiTrackLight
    {
    }
}

namespace Brimeto.Ssi.Interfaces.TotalStation.Observations
{
    public enum MeasurementType
    {
        Angles,
        DistanceAndAngles
    }

    public class MeasurementSettings
    {
        public MeasurementSettings(MeasurementType measurementType)
        {
            MeasurementType = measurementType;
        }

        public MeasurementType MeasurementType { get; }
    }

    /// <summary>
    /// The observations of one measurement; GetObservation returns null for a kind it does not hold.
    /// </summary>
    public interface IObservationContainer
    {
        T GetObservation<T>() where T : class;
    }

    public interface IAngleObservation
    {
        SphericalAngles Angles { get; }
    }

    public interface IDistanceObservation
    {
        /// <summary>Slope distance in metres.</summary>
        double SlopeDistance { get; }
    }

    public interface ISsiMeasurement
    {
        IObservationContainer Measure(MeasurementSettings settings);
        IAsyncResult BeginMeasure(MeasurementSettings settings, AsyncCallback callback);
        IAsyncResult BeginMeasure(MeasurementSettings settings, AsyncCallback callback, object state);
        IObservationContainer EndMeasure(IAsyncResult asyncResult);
        void CancelMeasure();
    }

    public enum TrackingState
    {
        Stopped,
        Locked,
        Lost
    }

    public class TrackingStateChangedEventArgs : EventArgs
    {
        public TrackingStateChangedEventArgs(TrackingState trackingState)
        {
            TrackingState = trackingState;
        }

        public TrackingState TrackingState { get; }
    }

    /// <summary>
    /// Thrown by GetMeasurement when the tracked target was not locked; Measurement holds what was observed anyway.
    /// </summary>
    public class InvalidTrackingObservationsException : Exception
    {
        public InvalidTrackingObservationsException(IObservationContainer measurement) : base("The target is not locked.")
        {
            Measurement = measurement;
        }

        public IObservationContainer Measurement { get; }
    }

    public class TrackingObservationsEventArgs : EventArgs
    {
        private readonly IObservationContainer _measurement;
        private readonly bool _valid;

        public TrackingObservationsEventArgs(IObservationContainer measurement, bool valid)
        {
            _measurement = measurement;
            _valid = valid;
        }

        public IObservationContainer GetMeasurement()
        {
            if (!_valid)
                throw new InvalidTrackingObservationsException(_measurement);
            return _measurement;
        }
    }

    public interface ISsiTracking
    {
        event EventHandler<TrackingObservationsEventArgs> NewTrackingObservations;
        event EventHandler<TrackingStateChangedEventArgs> TrackingStateChanged;
        IAsyncResult BeginStartTracking(AsyncCallback callback, object state);
        void EndStartTracking(IAsyncResult asyncResult);
        IAsyncResult BeginStopTracking(AsyncCallback callback, object state);
        void EndStopTracking(IAsyncResult asyncResult);
        void StopTracking();
    }
}

namespace Brimeto.Ssi.Interfaces.TotalStation.Search
{
    public enum SearchParameterType
    {
        RelativeAngles
    }

    public interface ISearchParameter
    {
    }

    /// <summary>
    /// Search window around where the telescope points: half widths in radians.
    /// </summary>
    public interface ISearchParameterRelativeAngles : ISearchParameter
    {
        double HorizontalAngle { get; set; }
        double VerticalAngle { get; set; }
    }

    public interface ISsiSearch
    {
        bool IsTargetSupported(Targets.ITarget target);
        ISearchParameter CreateParameter(SearchParameterType type);
        void Search(ISearchParameter parameter);
        IAsyncResult BeginSearch(ISearchParameter parameter, AsyncCallback callback);
        void EndSearch(IAsyncResult asyncResult);
        void CancelSearch();
    }
}

namespace Brimeto.Ssi.Interfaces.TotalStation.Targets
{
    public enum TargetType
    {
        DirectReflex,
        PrismSurvey,
        PrismId
    }

    public enum WorkingMode
    {
        Point,
        Search,
        Tracking
    }

    public enum TargetState
    {
        NotFound,
        Found
    }

    public interface ITarget
    {
        TargetType TargetType { get; }
    }

    /// <summary>A prism the instrument can search for and lock on.</summary>
    public interface IPrismAdvancedTarget : ITarget
    {
        WorkingMode WorkingMode { get; set; }
        TargetState State { get; }
    }

    /// <summary>A prism that identifies itself (such as a station's).</summary>
    public interface IPrismIdTarget : ITarget
    {
    }

    /// <summary>Measuring without a reflector.</summary>
    public interface IDirectReflexTarget : ITarget
    {
        bool UseLaserPointer { get; set; }
    }

    public class TargetChangedEventArgs : EventArgs
    {
        public TargetChangedEventArgs(ITarget target)
        {
            Target = target;
        }

        public ITarget Target { get; }
    }

    public interface ISsiTargets
    {
        event EventHandler<TargetChangedEventArgs> TargetChanged;
        IEnumerable<TargetType> ListSupportedTargetTypes();
        ITarget CreateTarget(TargetType targetType);
        /// <summary>The target in use: the instrument's own object, so its State follows the instrument.</summary>
        ITarget GetTarget();
        void SetTarget(ITarget target);
    }
}
