// Stand-in for a total-station driver and its instrument: a simulated sensor that measures the target points of a scene file.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Ssi.Connection;
using Brimeto.Ssi.Interfaces;
using Brimeto.Ssi.Interfaces.Joystick;
using Brimeto.Ssi.Interfaces.Power;
using Brimeto.Ssi.Interfaces.SensorProperties;
using Brimeto.Ssi.Interfaces.Servo;
using Brimeto.Ssi.Interfaces.Tilt;
using Brimeto.Ssi.Interfaces.TotalStation;
using Brimeto.Ssi.Interfaces.TotalStation.Observations;
using Brimeto.Ssi.Interfaces.TotalStation.Search;
using Brimeto.Ssi.Interfaces.TotalStation.Targets;

namespace Brimeto.Ssi.Driver.Simulator
{
    [DisplayName("Simulated total station")]
    public class SimulatorDriver : IDriver
    {
        public ISensor CreateSensor()
        {
            return new SimulatedSensor();
        }
    }

    /// <summary>
    /// A total station at the origin (x east, y north, z up, metres). The connection parameters name a scene
    /// file of "key values" lines: name, model, firmware, serialnumber, pressure (hPa), temperature (°C),
    /// tilt (rad, standing axis), power (internal|external) and one or more "target x y z": the positions the
    /// prism takes, one per tracking observation. On connect the telescope points at the first position.
    /// </summary>
    public class SimulatedSensor : ISensor, ISsiMeasurement, ISsiSearch, ISsiTracking, ISsiServo, ISsiJoystick, ISsiPressure,
        ISsiPpmCorrectionParameter, ISsiIdleAngles, ISsiFace, ISsiSensorProperties, ISsiTiltCompensator, ISsiTargets, ISsiPower
    {
        private const double BeamWidth = 0.001;   // rad: the distance meter needs the target this close to the line of sight
        private const double LockWidth = 0.05;    // rad: how far a locked prism may move between two observations

        private readonly object _lock = new object();
        private ConnectionState _state = ConnectionState.Disconnected;
        private Dictionary<string, string> _scene = new Dictionary<string, string>();
        private List<double[]> _path = new List<double[]>();
        private int _step;
        private double _h, _v;    // where the telescope points, as face one angles
        private InstrumentFace _face = InstrumentFace.FaceOne;
        private bool _compensator = true;
        private SimTarget _target = new PrismTarget(TargetType.PrismSurvey);
        private JoystickTurn _joystick;
        private DateTime _joystickStart;
        private Timer _trackingTimer;
        private TrackingState _trackingState = TrackingState.Stopped;
        private CancellationTokenSource _measureCancel = new CancellationTokenSource();
        private CancellationTokenSource _searchCancel = new CancellationTokenSource();

        public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;
        public event EventHandler<TrackingObservationsEventArgs> NewTrackingObservations;
        public event EventHandler<TrackingStateChangedEventArgs> TrackingStateChanged;
        public event EventHandler<TargetChangedEventArgs> TargetChanged;
        public event EventHandler<PowerSourceEventArgs> CurrentPowerSourceChanged;

        #region Connection

        public ConnectionState ConnectionState { get { return _state; } }

        public IAsyncResult BeginConnect(ConnectionSettings settings, AsyncCallback callback, object state)
        {
            SetState(ConnectionState.Connecting);
            return Run(() =>
            {
                try
                {
                    Load(settings.ConnectionParameters);
                }
                catch
                {
                    SetState(ConnectionState.Disconnected);
                    throw;
                }
                SetState(ConnectionState.Connected);
                return true;
            }, callback, state);
        }

        public void EndConnect(IAsyncResult asyncResult)
        {
            End<bool>(asyncResult);
        }

        public void Disconnect()
        {
            StopTracking();
            _measureCancel.Cancel();
            _searchCancel.Cancel();
            SetState(ConnectionState.Disconnected);
        }

        public T GetInterface<T>() where T : class
        {
            return _state == ConnectionState.Connected ? this as T : null;
        }

        private void Load(string sceneFile)
        {
            Dictionary<string, string> scene = new Dictionary<string, string>();
            List<double[]> path = new List<double[]>();
            foreach (string line in File.ReadAllLines(sceneFile))
            {
                string[] parts = line.Split(new[] { '#' }, 2)[0].Trim().Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 2)
                    continue;
                if (parts[0] == "target")
                    path.Add(parts[1].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).Select(n => double.Parse(n, CultureInfo.InvariantCulture)).ToArray());
                else
                    scene[parts[0]] = parts[1].Trim();
            }
            if (path.Count == 0 || path.Any(p => p.Length != 3))
                throw new InvalidDataException("The scene file '" + sceneFile + "' needs at least one line 'target x y z'.");
            lock (_lock)
            {
                _scene = scene;
                _path = path;
                _step = 0;
                Aim(Direction(path[0]));
            }
        }

        private void SetState(ConnectionState state)
        {
            if (_state == state)
                return;
            _state = state;
            ConnectionStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(this, state));
        }

        private void RequireConnected()
        {
            if (_state != ConnectionState.Connected)
                throw new InvalidOperationException("The sensor is not connected.");
        }

        #endregion

        #region Geometry

        /// <summary>
        /// Direction from the instrument to a point: horizontal angle clockwise from north, zenith angle.
        /// </summary>
        private static SphericalAngles Direction(double[] p)
        {
            return new SphericalAngles(Normalize(Math.Atan2(p[0], p[1])), Math.Atan2(Math.Sqrt(p[0] * p[0] + p[1] * p[1]), p[2]));
        }

        private static double Distance(double[] p)
        {
            return Math.Sqrt(p[0] * p[0] + p[1] * p[1] + p[2] * p[2]);
        }

        private static double Normalize(double angle)
        {
            angle %= 2 * Math.PI;
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }

        private static double Separation(SphericalAngles a, SphericalAngles b)
        {
            double cos = Math.Sin(a.VerticalAngle) * Math.Sin(b.VerticalAngle) * Math.Cos(a.HorizontalAngle - b.HorizontalAngle)
                + Math.Cos(a.VerticalAngle) * Math.Cos(b.VerticalAngle);
            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, cos)));
        }

        /// <summary>Where the telescope points now (face one), with a running joystick turn.</summary>
        private SphericalAngles Pointing()
        {
            if (_joystick == null)
                return new SphericalAngles(_h, _v);
            double turned = _joystick.Speed * (DateTime.UtcNow - _joystickStart).TotalSeconds;
            switch (_joystick.Preset)
            {
                case DirectionPreset.Up: return new SphericalAngles(_h, _v - turned);
                case DirectionPreset.Down: return new SphericalAngles(_h, _v + turned);
                case DirectionPreset.Left: return new SphericalAngles(Normalize(_h - turned), _v);
                default: return new SphericalAngles(Normalize(_h + turned), _v);
            }
        }

        private void Aim(SphericalAngles faceOne)
        {
            _h = faceOne.HorizontalAngle;
            _v = faceOne.VerticalAngle;
            _joystick = null;
        }

        /// <summary>Angles as the circles read them: in face two turned half round; the tilt counts unless compensated.</summary>
        private SphericalAngles Reading(SphericalAngles faceOne)
        {
            double h = faceOne.HorizontalAngle, v = faceOne.VerticalAngle;
            if (_face == InstrumentFace.FaceTwo)
            {
                h = Normalize(h + Math.PI);
                v = 2 * Math.PI - v;
            }
            if (!_compensator)
                v += Value("tilt", 0.0);
            return new SphericalAngles(h, v);
        }

        /// <summary>A turn by hand or by angles loses the lock on a prism.</summary>
        private void Release()
        {
            PrismTarget prism = _target as PrismTarget;
            if (prism != null)
                prism.State = TargetState.NotFound;
        }

        private double Value(string key, double otherwise)
        {
            string text;
            return _scene.TryGetValue(key, out text) ? double.Parse(text, CultureInfo.InvariantCulture) : otherwise;
        }

        #endregion

        #region Measurement

        public IObservationContainer Measure(MeasurementSettings settings)
        {
            _measureCancel = new CancellationTokenSource();
            return Observe(settings.MeasurementType, _measureCancel.Token);
        }

        public IAsyncResult BeginMeasure(MeasurementSettings settings, AsyncCallback callback)
        {
            return BeginMeasure(settings, callback, null);
        }

        public IAsyncResult BeginMeasure(MeasurementSettings settings, AsyncCallback callback, object state)
        {
            _measureCancel = new CancellationTokenSource();
            CancellationToken cancel = _measureCancel.Token;
            return Run(() => Observe(settings.MeasurementType, cancel), callback, state);
        }

        public IObservationContainer EndMeasure(IAsyncResult asyncResult)
        {
            return End<IObservationContainer>(asyncResult);
        }

        public void CancelMeasure()
        {
            _measureCancel.Cancel();
        }

        /// <summary>
        /// Angles are read where the telescope points (at the prism when it is locked); a distance only comes back
        /// when the target lies in the beam.
        /// </summary>
        private IObservationContainer Observe(MeasurementType type, CancellationToken cancel)
        {
            RequireConnected();
            Wait(cancel, type == MeasurementType.Angles ? 20 : 300, "The measurement");
            lock (_lock)
            {
                SphericalAngles toTarget = Direction(_path[_step]);
                PrismTarget prism = _target as PrismTarget;
                if (prism != null && prism.State == TargetState.Found)
                    Aim(toTarget);
                SphericalAngles pointing = Pointing();
                if (type == MeasurementType.Angles)
                    return new Observation(Reading(pointing), null);
                if (Separation(pointing, toTarget) > BeamWidth)
                    throw new InvalidOperationException("No distance: there is no target in the beam.");
                return new Observation(Reading(pointing), Distance(_path[_step]));
            }
        }

        #endregion

        #region Search

        public bool IsTargetSupported(ITarget target)
        {
            return target is IPrismAdvancedTarget;
        }

        public ISearchParameter CreateParameter(SearchParameterType type)
        {
            return new SearchWindow();
        }

        public void Search(ISearchParameter parameter)
        {
            _searchCancel = new CancellationTokenSource();
            DoSearch((SearchWindow)parameter, _searchCancel.Token);
        }

        public IAsyncResult BeginSearch(ISearchParameter parameter, AsyncCallback callback)
        {
            _searchCancel = new CancellationTokenSource();
            CancellationToken cancel = _searchCancel.Token;
            return Run(() => DoSearch((SearchWindow)parameter, cancel), callback, null);
        }

        public void EndSearch(IAsyncResult asyncResult)
        {
            End<bool>(asyncResult);
        }

        public void CancelSearch()
        {
            _searchCancel.Cancel();
        }

        /// <summary>Looks for the prism in the window around the line of sight; turns to it when found.</summary>
        private bool DoSearch(SearchWindow window, CancellationToken cancel)
        {
            RequireConnected();
            Wait(cancel, 200, "The search");
            lock (_lock)
            {
                PrismTarget prism = _target as PrismTarget;
                if (prism == null)
                    throw new InvalidOperationException("The target in use is not a prism.");
                SphericalAngles pointing = Pointing(), toTarget = Direction(_path[_step]);
                double dh = Math.Abs(Normalize(toTarget.HorizontalAngle - pointing.HorizontalAngle + Math.PI) - Math.PI);
                bool found = dh <= window.HorizontalAngle && Math.Abs(toTarget.VerticalAngle - pointing.VerticalAngle) <= window.VerticalAngle;
                if (found)
                    Aim(toTarget);
                prism.State = found ? TargetState.Found : TargetState.NotFound;
                return found;
            }
        }

        #endregion

        #region Tracking

        public IAsyncResult BeginStartTracking(AsyncCallback callback, object state)
        {
            return Run(() =>
            {
                RequireConnected();
                PrismTarget prism = _target as PrismTarget;
                if (prism == null || prism.WorkingMode != WorkingMode.Tracking)
                    throw new InvalidOperationException("The target in use is not a prism in tracking mode.");
                lock (_lock)
                {
                    if (_trackingTimer == null)
                        _trackingTimer = new Timer(Track, null, 50, 50);
                }
                return true;
            }, callback, state);
        }

        public void EndStartTracking(IAsyncResult asyncResult)
        {
            End<bool>(asyncResult);
        }

        public IAsyncResult BeginStopTracking(AsyncCallback callback, object state)
        {
            return Run(() =>
            {
                StopTracking();
                return true;
            }, callback, state);
        }

        public void EndStopTracking(IAsyncResult asyncResult)
        {
            End<bool>(asyncResult);
        }

        public void StopTracking()
        {
            lock (_lock)
            {
                if (_trackingTimer != null)
                    _trackingTimer.Dispose();
                _trackingTimer = null;
                SetTrackingState(TrackingState.Stopped);
            }
        }

        /// <summary>One tracking observation: the prism moves on to its next position and the telescope follows while it stays locked.</summary>
        private void Track(object unused)
        {
            lock (_lock)
            {
                if (_trackingTimer == null)
                    return;
                _step = (_step + 1) % _path.Count;
                SphericalAngles toTarget = Direction(_path[_step]);
                PrismTarget prism = _target as PrismTarget;
                bool locked = prism != null && prism.WorkingMode == WorkingMode.Tracking && Separation(Pointing(), toTarget) <= LockWidth;
                if (locked)
                    Aim(toTarget);
                if (prism != null)
                    prism.State = locked ? TargetState.Found : TargetState.NotFound;
                SetTrackingState(locked ? TrackingState.Locked : TrackingState.Lost);
                NewTrackingObservations?.Invoke(this, new TrackingObservationsEventArgs(new Observation(Reading(Pointing()), locked ? Distance(_path[_step]) : (double?)null), locked));
            }
        }

        /// <summary>Called under the lock, so the state events keep their order with the observations.</summary>
        private void SetTrackingState(TrackingState state)
        {
            if (_trackingState == state)
                return;
            _trackingState = state;
            TrackingStateChanged?.Invoke(this, new TrackingStateChangedEventArgs(state));
        }

        #endregion

        #region Pointing, face, joystick

        public ITurnToParameter CreateTurnToParameter(TurnToParameterType type)
        {
            return new TurnToAngles();
        }

        /// <summary>Turns to angles of the current face.</summary>
        public void TurnTo(ITurnToParameter parameter)
        {
            RequireConnected();
            SphericalAngles angles = ((ITurnToParameterAngle)parameter).Angles;
            lock (_lock)
            {
                if (_face == InstrumentFace.FaceOne)
                    Aim(angles);
                else
                    Aim(new SphericalAngles(Normalize(angles.HorizontalAngle - Math.PI), 2 * Math.PI - angles.VerticalAngle));
                Release();
            }
        }

        public SphericalAngles GetIdleAngles()
        {
            RequireConnected();
            lock (_lock)
                return Reading(Pointing());
        }

        public InstrumentFace GetFace()
        {
            return _face;
        }

        public void ChangeFace()
        {
            RequireConnected();
            lock (_lock)
                _face = _face == InstrumentFace.FaceOne ? InstrumentFace.FaceTwo : InstrumentFace.FaceOne;
        }

        public IJoystickTurn CreateTurn(JoystickTurnType type)
        {
            return new JoystickTurn();
        }

        public void StartJoystick(IJoystickTurn turn)
        {
            RequireConnected();
            IJoystickTurnPresetDirection direction = (IJoystickTurnPresetDirection)turn;
            lock (_lock)
            {
                Aim(Pointing());
                _joystick = new JoystickTurn { Preset = direction.Preset, Speed = direction.Speed };
                _joystickStart = DateTime.UtcNow;
                Release();
            }
        }

        public void StopJoystick()
        {
            lock (_lock)
                Aim(Pointing());
        }

        #endregion

        #region Properties, environment, tilt, power, targets

        public T GetProperty<T>() where T : class, ISensorTextProperty
        {
            // ISensorNameProperty reads the scene's "name", ISensorSerialNumberProperty its "serialnumber", ...
            string value;
            string key = typeof(T).Name.Substring("ISensor".Length).Replace("Property", "").ToLowerInvariant();
            return _scene.TryGetValue(key, out value) ? (T)(object)new TextProperty(value) : null;
        }

        public double GetPressure()
        {
            return Value("pressure", 1013.25);
        }

        /// <summary>The distance meter's red laser.</summary>
        public double CarrierWaveLength { get { return 658e-9; } }

        /// <summary>Air's refractive index from the pressure and temperature: 1.000293 at 0 °C and 1013.25 hPa.</summary>
        public double RefractiveIndex
        {
            get { return 1.0 + 293e-6 * (GetPressure() / 1013.25) * (273.15 / (273.15 + Value("temperature", 12.0))); }
        }

        public bool IsCompensatorEnabled { get { return _compensator; } }

        public void EnableCompensator()
        {
            _compensator = true;
        }

        public void DisableCompensator()
        {
            _compensator = false;
        }

        public PowerSource CurrentPowerSource
        {
            get { return _scene.ContainsKey("power") && _scene["power"] == "external" ? PowerSource.External : PowerSource.InternalBattery; }
        }

        public IEnumerable<TargetType> ListSupportedTargetTypes()
        {
            return new[] { TargetType.DirectReflex, TargetType.PrismSurvey, TargetType.PrismId };
        }

        public ITarget CreateTarget(TargetType targetType)
        {
            switch (targetType)
            {
                case TargetType.DirectReflex: return new ReflectorlessTarget();
                case TargetType.PrismSurvey: return new PrismTarget(TargetType.PrismSurvey);
                case TargetType.PrismId: return new PrismIdTarget();
                default: throw new ArgumentOutOfRangeException("targetType", targetType, "The sensor does not support this target type.");
            }
        }

        public ITarget GetTarget()
        {
            return _target;
        }

        public void SetTarget(ITarget target)
        {
            SimTarget simTarget = target as SimTarget;
            if (simTarget == null)
                throw new ArgumentException("The target was not created by this sensor.", "target");
            lock (_lock)
                _target = simTarget;
            TargetChanged?.Invoke(this, new TargetChangedEventArgs(simTarget));
        }

        #endregion

        #region Asynchronous operations

        private static IAsyncResult Run<T>(Func<T> work, AsyncCallback callback, object state)
        {
            Task<T> task = Task.Factory.StartNew(s => work(), state);
            if (callback != null)
                task.ContinueWith(t => callback(t));
            return task;
        }

        private static T End<T>(IAsyncResult asyncResult)
        {
            try
            {
                return ((Task<T>)asyncResult).Result;
            }
            catch (AggregateException e)
            {
                throw e.InnerException;
            }
        }

        private static void Wait(CancellationToken cancel, int milliseconds, string what)
        {
            if (cancel.WaitHandle.WaitOne(milliseconds))
                throw new OperationCanceledException(what + " was cancelled.");
        }

        #endregion
    }
}
