/*
 * Drives a GARSALIABrimetoInterfacer against a simulated sensor whose name, firmware, weather,
 * tilt and prism position come from a scene file written to a temp path. xUnit builds a fresh
 * instance for each test, so each test gets its own interfacer, event queue and scene file, and
 * Dispose disconnects and deletes the file. The constructor subscribes every callback so that each
 * event becomes one text line in a blocking queue, then calls Init. Tests call the interfacer,
 * often through WithDialogs so the connection dialog reads the scene file, and then use Next to
 * wait for the line of the expected kind.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Examples;
using TalraTra;
using Xunit;

namespace Embedded.Tests
{
    /// <summary>
    /// The total-station interfacer on the simulated sensor: the prism stands at (30, 40, 0), 50 m away at
    /// 36.87° horizontal and 90° zenith angle.
    /// </summary>
    public class TalraTraTests : IDisposable
    {
        readonly GARSALIABrimetoInterfacer ts = new GARSALIABrimetoInterfacer();
        /// <summary>
        /// Callbacks may arrive on other threads, so they go into a thread-safe queue that Next
        /// drains in arrival order.
        /// </summary>
        readonly BlockingCollection<string> events = new BlockingCollection<string>();
        /// <summary>
        /// Texts of the message boxes shown while a call runs inside WithDialogs, in the order
        /// shown.
        /// </summary>
        readonly List<string> messageBoxes = new List<string>();
        readonly string scene = Path.GetTempFileName();
        // The driver goes where PopulateDriverList looks, below the working folder.
        static readonly string driver = TalraTraExample.InstallDriver();

        public TalraTraTests()
        {
            // Eight keyword lines give the sensor its properties; the prism at 30 40 0 gives a
            // slope distance of sqrt(30² + 40²) = 50.
            File.WriteAllText(scene, "name T1\nfirmware 9.1\nmodel M\nserialnumber 77\npressure 990\ntemperature 20\ntilt 0.001\ntarget 30 40 0\n");
            ts.OnBrimetoConnectCompleted += (state, msg) => events.Add("connect " + state + " " + msg);
            ts.OnBrimetoConnectionChangedCallBack += state => events.Add("connection " + state);
            // Distance is printed with three decimals and both angles with four, so expected
            // strings such as "50.000 36.8699 90.0000" are exact.
            ts.OnBrimetoMeasurementCompleted += (d, h, v, t, msg) => events.Add(string.Format("measurement {0:0.000} {1:0.0000} {2:0.0000} {3}", d, h, v, msg));
            ts.OnBrimetoSearchCompleted += (found, msg) => events.Add("search " + found + " " + msg);
            ts.OnBrimetoTargetChangedCallback += (type, name) => events.Add("target " + type + " " + name);
            ts.OnBrimetoTrackingStateChangeCallBack += (state, name) => events.Add("tracking " + state);
            // One line per batch: the count, then each slope distance, so five observations at 50
            // m read "batch 5 50.000 50.000 50.000 50.000 50.000".
            ts.OnBrimetoTrackingNewObservationsCallBack += list => events.Add("batch " + list.Count + " " + string.Join(" ", list.Select(m => m.SlopeDistance.ToString("0.000"))));
            ts.Init();
        }

        public void Dispose()
        {
            ts.Disconnect();
            File.Delete(scene);
        }

        T WithDialogs<T>(string sceneFile, Func<T> call)
        {
            // Runs the call with the given scene file as the connection dialog's answer and
            // records each message box text in messageBoxes; a null scene file makes the dialog
            // cancel.
            return TalraTraExample.WithDialogs(sceneFile, call, messageBoxes.Add);
        }

        /// <summary>The next event of a kind, skipping others.</summary>
        string Next(string kind)
        {
            string line;
            // Each take waits up to 5 s; lines of other kinds are thrown away for good, so a later
            // Next cannot find them.
            while (events.TryTake(out line, 5000))
                if (line.StartsWith(kind + " "))
                    return line;
            // Returned instead of blocking forever, so a missing event shows up as a readable
            // assertion failure.
            return "(none)";
        }

        void Connect()
        {
            Assert.True(WithDialogs(scene, () => ts.Connect(driver)));
            // Connect only starts the connection; the outcome arrives as a callback, where state 2
            // is what every successful connection here reports.
            Assert.StartsWith("connect 2 ", Next("connect"));
        }

        [Fact]
        public void PopulateDriverList_NamesTheDriverInTheDriverFolder()
        {
            Assert.Contains("Simulated total station", ts.PopulateDriverList());
        }

        [Fact]
        public void Connect_ReadsTheSensorProperties_AndDisconnectDropsTheSensor()
        {
            Assert.True(WithDialogs(scene, () => ts.Connect(driver)));
            // The message lists the four scene values in brackets, and the same values are then
            // readable as properties.
            Assert.Equal("connect 2 Sensor: [T1] Firmware: [9.1] Model: [M] SerialNo: [77]", Next("connect"));
            Assert.Equal(new[] { "T1", "9.1", "M", "77" }, new[] { ts.SensorName, ts.Firmware, ts.ModelName, ts.SerialNo });

            ts.Disconnect();
            // After Disconnect a measurement request is refused.
            Assert.False(ts.RequestMeasurement());
        }

        [Fact]
        public void Connect_WithoutDriverPath_ShowsTheMissingDriver()
        {
            Assert.False(WithDialogs(scene, () => ts.Connect("")));
            // An empty path fails at once with one message box and no callback.
            Assert.Equal(new[] { "Missing driver assembly path" }, messageBoxes);
        }

        [Fact]
        public void Connect_WithMissingFiles_Fails()
        {
            // A driver path that does not exist also fails at once, with its own message.
            Assert.False(WithDialogs(scene, () => ts.Connect(driver + ".missing")));
            Assert.Equal(new[] { "Invalid driver assembly path" }, messageBoxes);

            // The driver is there, the scene the connection dialog names is not: the sensor stays disconnected.
            Assert.True(WithDialogs(scene + ".missing", () => ts.Connect(driver)));
            // Connect still returned true, and the failure only comes back as state 0 with the
            // file error's text.
            Assert.StartsWith("connect 0 Could not find file", Next("connect"));
        }

        [Fact]
        public void Connect_DialogCancelled_ReportsTheAbort()
        {
            // A null scene file cancels the dialog; Connect still returns true and reports the
            // abort asynchronously.
            Assert.True(WithDialogs<bool>(null, () => ts.Connect(driver)));
            Assert.Equal("connect 0 Connection Settings Dialog Aborted", Next("connect"));
            Assert.False(ts.RequestMeasurement());
        }

        [Fact]
        public void Measuring_WhileDisconnected_Fails()
        {
            Assert.False(ts.RequestMeasurement());
            Assert.False(ts.RequestQuery());
            // The blocking call fails without a connection and leaves the distance at -1.
            Assert.False(ts.RequestMeasurementSync(out double d, out double h, out double v));
            Assert.Equal(-1.0, d);
        }

        [Fact]
        public void Measure_ReportsDistanceAndAnglesInDegrees()
        {
            Connect();
            Assert.True(ts.RequestMeasurement());
            // 36.8699° is atan(30/40) in degrees and 90° is the zenith angle to a prism at the
            // instrument's height; the message is empty on success.
            Assert.Equal("measurement 50.000 36.8699 90.0000 ", Next("measurement"));

            ts.SetAnglesOnly(true);
            Assert.True(ts.RequestQuery());
            // With angles only, the query reports a distance of -1 but still gives both angles.
            Assert.Equal("measurement -1.000 36.8699 90.0000 ", Next("measurement"));

            // The blocking call measures the distance whatever SetAnglesOnly says.
            Assert.True(ts.RequestMeasurementSync(out double d, out double h, out double v));
            // Unlike the callback, the blocking call returns unrounded values, so they are rounded
            // to four places before comparing.
            Assert.Equal(new[] { 50.0, 36.8699, 90.0 }, new[] { d, h, v }.Select(x => Math.Round(x, 4)));
            // Measurement takes radians, so degrees are converted back; 36.8699...° is 36° plus
            // 0.869898 × 60 = 52.19 minutes, and 0.19 × 60 = 11.6 seconds.
            Assert.Equal("HA: 36°52'11.6\", VA: 90°00'00.0\", SD: 50.000 m", new Measurement(d, h * Math.PI / 180, v * Math.PI / 180).ToString());
        }

        [Fact]
        public void Targets_SetGetAndCapabilities()
        {
            Connect();
            List<Tuple<int, string>> types = ts.GetAllTargetTypes();
            // Exactly three target types in this order; their numeric ids are looked up by name
            // below rather than assumed.
            Assert.Equal(new[] { "DirectReflex", "PrismSurvey", "PrismId" }, types.Select(t => t.Item2));
            Func<string, int> type = name => types.First(t => t.Item2 == name).Item1;

            Assert.True(ts.SetTarget(type("DirectReflex")));
            // The target callback's name carries the laser pointer state, off right after the
            // target is set.
            Assert.Equal("target " + type("DirectReflex") + " DirectReflex, laser pointer off", Next("target"));
            Assert.True(ts.CanCurrentTargetUseLaserPointer());
            Assert.False(ts.CanCurrentTargetAutoLock());
            Assert.True(ts.SetLaserPointer(1));
            Assert.True(ts.GetTarget(out int current, out string name));
            Assert.Equal("DirectReflex, laser pointer on", name);

            // Advanced prisms are set to search, except prisms with an ID.
            ts.SetTarget(type("PrismId"));
            ts.GetTarget(out current, out name);
            // A prism with an ID is put in Point mode, not Search, and cannot search.
            Assert.Equal("PrismId, Point, NotFound", name);
            Assert.False(ts.CanCurrentTargetPerformSearch());
            ts.SetTarget(type("PrismSurvey"));
            ts.GetTarget(out current, out name);
            // A survey prism is put in Search mode, can auto-lock and has no laser pointer.
            Assert.Equal(new object[] { type("PrismSurvey"), "PrismSurvey, Search, NotFound", true, false }, new object[] { current, name, ts.CanCurrentTargetAutoLock(), ts.CanCurrentTargetUseLaserPointer() });
        }

        [Fact]
        public void Search_FindsThePrismInTheWindow()
        {
            Connect();
            double h = 0, v = 0;
            // Idle angles are in radians, unlike the degrees that measurement callbacks report.
            ts.GetIdleAngles(ref h, ref v);
            Assert.True(ts.SetOutAngles(h + 0.05, v));
            // Pointed 0.05 rad off the prism, the blocking measurement fails.
            Assert.False(ts.RequestMeasurementSync(out double d, out double mh, out double mv));
            // A 0.01 rad search window does not reach a prism 0.05 rad away, while a 0.1 rad
            // window finds it and the measurement succeeds again.
            Assert.False(ts.PerformBasicSearch(false, 0.01, 0.01));
            Assert.True(ts.PerformBasicSearch(false, 0.1, 0.1));
            Assert.True(ts.RequestMeasurementSync(out d, out mh, out mv));
            Assert.Equal(50.0, d, 6);

            ts.SetOutAngles(h - 0.05, v);
            Assert.True(ts.PerformBasicSearch(true, 0.1, 0.1));
            // The asynchronous search reports found as 1 with an empty message.
            Assert.Equal("search 1 ", Next("search"));
        }

        [Fact]
        public void Tracking_ReportsStateAndBatchesOfFive()
        {
            Connect();
            Assert.True(ts.SetAutoTrackingMode(1));
            Assert.Equal("tracking 1", Next("tracking"));
            // Tracking delivers observations in batches of five, each at the prism's 50 m.
            Assert.Equal("batch 5 50.000 50.000 50.000 50.000 50.000", Next("batch"));
            Assert.True(ts.SetAutoTrackingMode(0));
            Assert.Equal("tracking 0", Next("tracking"));
            ts.GetTarget(out int type, out string name);
            // After tracking stops the current target is a survey prism in Point mode.
            Assert.StartsWith("PrismSurvey, Point", name);
        }

        [Fact]
        public void Abort_CancelsMeasurementSearchAndTracking()
        {
            Connect();
            ts.RequestMeasurement();
            Assert.True(ts.AbortMeasurement());
            // A cancelled measurement reports distance -1, zero angles and a cancellation message.
            Assert.Equal("measurement -1.000 0.0000 0.0000 The measurement was cancelled.", Next("measurement"));
            ts.PerformBasicSearch(true, 0.1, 0.1);
            Assert.True(ts.AbortSearch());
            // A cancelled search reports found as -1 rather than 0.
            Assert.Equal("search -1 The search was cancelled.", Next("search"));
            ts.SetAutoTrackingMode(1);
            Assert.Equal("tracking 1", Next("tracking"));
            Assert.True(ts.AbortTracking());
            Assert.Equal("tracking 0", Next("tracking"));
            ts.RequestMeasurement();
            // The full abort also cancels a pending measurement and reports it like
            // AbortMeasurement.
            Assert.True(ts.PerformFullAbort());
            Assert.Equal("measurement -1.000 0.0000 0.0000 The measurement was cancelled.", Next("measurement"));
        }

        [Fact]
        public void Pointing_TurnsToAnglesAndByJoystick()
        {
            Connect();
            double h = 0, v = 0;
            Assert.True(ts.SetOutAngles(1.0, 1.5));
            Assert.True(ts.GetIdleAngles(ref h, ref v));
            Assert.Equal(new[] { 1.0, 1.5 }, new[] { h, v });
            // Turning right at speed 0.5 should only raise the horizontal angle.
            Assert.True(ts.StartJoystick((int)Brimeto.Ssi.Interfaces.Joystick.DirectionPreset.Right, 0.5));
            Thread.Sleep(200);
            Assert.True(ts.StopJoystick());
            ts.GetIdleAngles(ref h, ref v);
            // The 200 ms run is not timed exactly, so any gain of 0.05 to 0.5 rad is accepted, and
            // the vertical angle must stay unchanged.
            Assert.InRange(h, 1.05, 1.5);
            Assert.Equal(1.5, v);
        }

        [Fact]
        public void Face_ChangesAndIsEnsured()
        {
            Connect();
            ts.SetOutAngles(1.0, 1.5);
            Assert.True(ts.IsFirstFace());
            Assert.True(ts.ChangeFace());
            Assert.False(ts.IsFirstFace());
            double h = 0, v = 0;
            ts.GetIdleAngles(ref h, ref v);
            // Changing face turns h by π and mirrors v to 2π − v, so 1.0 and 1.5 become 4.14159...
            // and 4.78318....
            Assert.Equal(1.0 + Math.PI, h, 9);
            Assert.Equal(2 * Math.PI - 1.5, v, 9);
            ts.EnsureFirstFace();
            Assert.True(ts.IsFirstFace());
        }

        [Fact]
        public void Environment_WeatherAndTiltCompensator()
        {
            Connect();
            double pressure = 0, waveLength = 0, index = 0;
            Assert.True(ts.GetWeatherInfo(ref pressure, ref waveLength, ref index));
            Assert.Equal(990.0, pressure);
            // The index is 1 + 293e-6 scaled by pressure over 1013.25 hPa and 273.15 K over the
            // scene's 20 °C (293.15 K), about 1.0002667 for 990 hPa.
            Assert.Equal(1.0 + 293e-6 * (990 / 1013.25) * (273.15 / 293.15), index, 12);
            Assert.True(waveLength > 0);

            double h = 0, v = 0, tiltedV = 0;
            ts.GetIdleAngles(ref h, ref v);
            Assert.True(ts.SetTiltCompensator(0));
            Assert.True(ts.GetTiltCompensator(out int state));
            Assert.Equal(0, state);
            ts.GetIdleAngles(ref h, ref tiltedV);
            // With the compensator off, the vertical angle includes the scene's tilt of 0.001 rad.
            Assert.Equal(0.001, tiltedV - v, 9);
            ts.SetTiltCompensator(7);
            ts.GetTiltCompensator(out state);
            // Any nonzero state reads back as 1.
            Assert.Equal(1, state);
        }

        [Fact]
        public void ConnectionChanges_ReachTheCallback()
        {
            Connect();
            // The connection callback reports 2 while connected and 0 after Disconnect.
            Assert.Equal("connection 2", Next("connection"));
            ts.Disconnect();
            Assert.Equal("connection 0", Next("connection"));
        }
    }
}
