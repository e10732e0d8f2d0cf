/*
 * Runs a total-station interfacer against a simulated sensor driver, one numbered job per group of
 * calls, and prints each call's result next to the events the interfacer raises. Run installs the
 * driver into the folder the interfacer scans. It then connects, with WithDialogs answering the
 * connection dialog with the scene file, and runs the chosen jobs, which all need that connection,
 * before disconnecting. Every event handler adds a line to the shared Events queue. The jobs call
 * WaitFor to print the queued lines up to the next one of the kind they expect, so calls and
 * asynchronous results appear together.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Brimeto.Ssi.Components.Controls.Connection;
using Brimeto.Ssi.Interfaces.Joystick;
using TalraTra;

namespace Examples
{
    /// <summary>
    /// <c>Examples talratra [job] scene-file</c>: the total-station interfacer on the simulated sensor. Runs job 1 to 11
    /// (all when no job is given); the scene file tells the simulated sensor where the prism is.
    /// </summary>
    public static class TalraTraExample
    {
        /// <summary>The folder PopulateDriverList scans; under Mono it is a folder of this literal name in the working folder.</summary>
        const string DriverFolder = @"C:\Program Files (x86)\Brimeto\Brimeto Precision SDK\2.5\Sensor Software Interface\Drivers\";
        const string DriverFile = "Brimeto.Ssi.Driver.Simulator.dll";

        /// <summary>
        /// Filled by the event handlers and drained only by WaitFor. Lines that WaitFor prints
        /// while looking for another kind are removed, not kept for a later wait.
        /// </summary>
        static readonly BlockingCollection<string> Events = new BlockingCollection<string>();

        public static int Run(string[] args)
        {
            int job = 0;
            // job stays 0, meaning every job, when only the scene file is given. With two
            // arguments the first must parse as an integer. A number outside 1-11 still passes
            // this check, and then only the connect, the sensor line and the disconnect run.
            if (args.Length < 1 || args.Length > 2 || (args.Length == 2 && !int.TryParse(args[0], out job)))
            {
                Console.Error.WriteLine("usage: Examples talratra [job 1-11] scene-file");
                return 2;
            }
            Func<int, bool> want = n => job == 0 || job == n;
            // The scene path is made absolute before the working folder changes below, so a
            // relative argument still names the file it named from the caller's folder.
            string scene = Path.GetFullPath(args[args.Length - 1]);
            // The example's working folder is its own folder; the stand-in driver goes into the scanned folder there.
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            string driver = InstallDriver();

            GARSALIABrimetoInterfacer ts = new GARSALIABrimetoInterfacer();
            // The handlers are attached before Init and before the first Connect, so the connect
            // events are queued as well.
            ts.OnBrimetoConnectCompleted += (state, msg) => Events.Add("connect completed: state " + state + " " + msg);
            ts.OnBrimetoConnectionChangedCallBack += state => Events.Add("connection changed: state " + state);
            ts.OnBrimetoMeasurementCompleted += (d, h, v, t, msg) => Events.Add(string.Format("measurement: SD {0:0.000} m, HA {1:0.0000}°, VA {2:0.0000}° {3}", d, h, v, msg));
            ts.OnBrimetoSearchCompleted += (found, msg) => Events.Add("search completed: " + found + " " + msg);
            ts.OnBrimetoTargetChangedCallback += (type, name) => Events.Add("target changed: " + type + " " + name);
            ts.OnBrimetoTrackingStateChangeCallBack += (state, name) => Events.Add("tracking state: " + state + " " + name);
            ts.OnBrimetoTrackingNewObservationsCallBack += list => Events.Add("tracking batch: " + string.Join(" | ", list.Select(m => m.ToString())));
            ts.Init();

            if (want(1))
                Console.WriteLine("1 drivers: " + string.Join(", ", ts.PopulateDriverList()));
            if (want(2))
            {
                // Connect("") is tried first, printing any message box it opens, and then a
                // connect whose dialog is cancelled. Only the connect below, which runs even when
                // job 2 is not chosen, has to succeed.
                Console.WriteLine("2 Connect(\"\"): " + WithDialogs(scene, () => ts.Connect(""), ShowMessageBox));
                Console.WriteLine("2 Connect, dialog cancelled: " + WithDialogs(null, () => ts.Connect(driver), ShowMessageBox));
                WaitFor("connect completed");
            }
            Console.WriteLine("2 Connect: " + WithDialogs(scene, () => ts.Connect(driver), ShowMessageBox));
            string connected = WaitFor("connect completed");
            // Unless a completed connect reporting state 2 arrives within the wait, no job runs
            // and Run ends with exit code 1.
            if (connected == null || !connected.StartsWith("connect completed: state 2"))
                return 1;
            WaitFor("connection changed");
            Console.WriteLine("2 sensor: {0}, firmware {1}, model {2}, serial {3}", ts.SensorName, ts.Firmware, ts.ModelName, ts.SerialNo);
            if (want(3))
                Measure(ts);
            if (want(4))
                Targets(ts);
            if (want(5))
                Search(ts);
            if (want(6))
            {
                // Two tracking batches are waited for after the state event before mode 0 is set.
                Console.WriteLine("6 SetAutoTrackingMode(1): " + ts.SetAutoTrackingMode(1));
                WaitFor("tracking state");
                WaitFor("tracking batch");
                WaitFor("tracking batch");
                Console.WriteLine("6 SetAutoTrackingMode(0): " + ts.SetAutoTrackingMode(0));
                WaitFor("tracking state");
            }
            if (want(7))
                Abort(ts);
            if (want(8))
            {
                ShowPointing(ts, "8 idle angles");
                Console.WriteLine("8 SetOutAngles(1.0, 1.5): " + ts.SetOutAngles(1.0, 1.5));
                ShowPointing(ts, "8 idle angles");
                // The joystick moves for the 500 ms sleep, so at 0.1 rad/s the commanded turn is
                // about 0.1 × 0.5 = 0.05 rad, which can be compared with the idle angles printed
                // after StopJoystick.
                Console.WriteLine("8 StartJoystick(Right, 0.1 rad/s): " + ts.StartJoystick((int)DirectionPreset.Right, 0.1));
                Thread.Sleep(500);
                Console.WriteLine("8 StopJoystick: " + ts.StopJoystick());
                ShowPointing(ts, "8 idle angles");
            }
            if (want(9))
            {
                // The calls in this expression run left to right, so the first IsFirstFace reads
                // the face before ChangeFace and the second reads it after.
                Console.WriteLine("9 IsFirstFace: " + ts.IsFirstFace() + ", ChangeFace: " + ts.ChangeFace() + ", IsFirstFace: " + ts.IsFirstFace());
                ShowPointing(ts, "9 idle angles in face two");
                ts.EnsureFirstFace();
                Console.WriteLine("9 EnsureFirstFace, IsFirstFace: " + ts.IsFirstFace());
            }
            if (want(10))
            {
                // ref arguments must be assigned before the call, so the zeros show in the output
                // for any value GetWeatherInfo leaves unwritten.
                double pressure = 0, waveLength = 0, refractiveIndex = 0;
                int tilt;
                Console.WriteLine("10 GetWeatherInfo: {0}, {1} hPa, carrier {2} m, refractive index {3:0.0000000}", ts.GetWeatherInfo(ref pressure, ref waveLength, ref refractiveIndex), pressure, waveLength, refractiveIndex);
                ts.GetTiltCompensator(out tilt);
                Console.WriteLine("10 tilt compensator: " + tilt);
                ShowPointing(ts, "10 idle angles");
                // If GetTiltCompensator returns false, -1 is printed in place of the tilt.
                Console.WriteLine("10 SetTiltCompensator(0): " + ts.SetTiltCompensator(0) + ", now " + (ts.GetTiltCompensator(out tilt) ? tilt : -1));
                ShowPointing(ts, "10 idle angles");
                // The compensator is set back to 1 afterwards, whatever value it had before this
                // job.
                ts.SetTiltCompensator(1);
            }
            ts.Disconnect();
            // RequestMeasurement after Disconnect shows what the interfacer returns when no sensor
            // is connected.
            Console.WriteLine("2 Disconnect; RequestMeasurement now: " + ts.RequestMeasurement());
            WaitFor("connection changed");
            return 0;
        }

        /// <summary>
        /// Puts the stand-in driver into the driver folder below the working folder; returns its path. The folder is
        /// filled under a plain name and then renamed: with MONO_IOMAP=all, Mono maps the backslashes of a file it
        /// writes, but not of a folder it renames or lists.
        /// </summary>
        public static string InstallDriver()
        {
            const string staging = "talratra-drivers";
            // Directory.Move fails when its target exists, so an existing driver folder is moved
            // aside under the staging name and comes back with its old files plus the new driver.
            if (Directory.Exists(DriverFolder))
                Directory.Move(DriverFolder, staging);
            else
                Directory.CreateDirectory(staging);
            // Overwriting is allowed, so a driver left by an earlier run is replaced.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DriverFile), Path.Combine(staging, DriverFile), true);
            Directory.Move(staging, DriverFolder);
            // Single throws unless exactly one file matches the driver name.
            return Directory.GetFiles(DriverFolder, DriverFile).Single();
        }

        /// <summary>
        /// Runs a call that opens dialogs and answers them as a user would: the connection dialog gets the scene file
        /// and OK (Cancel when scene is null); a message box's caption goes to messageBox and the box is closed.
        /// </summary>
        public static T WithDialogs<T>(string scene, Func<T> call, Action<string> messageBox)
        {
            // A Windows Forms timer ticks only while a message loop runs on this thread. Here that
            // is the loop of the dialog or message box opened inside call, so the handler acts
            // while call is still blocked.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // OpenForms is copied to a list first because closing a form removes it from
                    // that collection during the loop.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        ConnectionSettingsDialog dialog = form as ConnectionSettingsDialog;
                        if (dialog != null)
                        {
                            dialog.ConnectionParameters = scene;
                            // Setting DialogResult on a modal dialog closes it, so call continues
                            // with the scene file as the connection parameters, or with a
                            // cancelled dialog.
                            dialog.DialogResult = scene != null ? DialogResult.OK : DialogResult.Cancel;
                        }
                        else
                        {
                            messageBox(form.Text);
                            form.Close();
                        }
                    }
                };
                timer.Start();
                // The timer is disposed when call returns, so it does not answer dialogs opened
                // later.
                return call();
            }
        }

        static void ShowMessageBox(string caption)
        {
            Console.WriteLine("   message box: " + caption);
        }

        /// <summary>Prints the events as they come until one of the kind; null when none came within five seconds.</summary>
        static string WaitFor(string kind)
        {
            string line;
            // Each TryTake waits up to 5000 ms for the next line, so the whole wait can last
            // longer when unrelated events keep arriving.
            while (Events.TryTake(out line, 5000))
            {
                Console.WriteLine("   " + line);
                if (line.StartsWith(kind))
                    return line;
            }
            Console.WriteLine("   (no " + kind + " within 5 s)");
            return null;
        }

        static void Measure(GARSALIABrimetoInterfacer ts)
        {
            // The angles-only flag is off for the full measurement, on for RequestQuery, and off
            // again for the synchronous measurement.
            ts.SetAnglesOnly(false);
            Console.WriteLine("3 RequestMeasurement: " + ts.RequestMeasurement());
            WaitFor("measurement");
            ts.SetAnglesOnly(true);
            Console.WriteLine("3 angles only, RequestQuery: " + ts.RequestQuery());
            WaitFor("measurement");
            ts.SetAnglesOnly(false);
            double d, h, v;
            bool ok = ts.RequestMeasurementSync(out d, out h, out v);
            // h and v come back in degrees, as the measurement event prints them, and are
            // multiplied by π/180 before going into Measurement; for example, 90 becomes about
            // 1.5708.
            Console.WriteLine("3 RequestMeasurementSync: {0}, {1}", ok, new Measurement(d, h * Math.PI / 180.0, v * Math.PI / 180.0));
        }

        static void Targets(GARSALIABrimetoInterfacer ts)
        {
            List<Tuple<int, string>> types = ts.GetAllTargetTypes();
            Console.WriteLine("4 {0} target types: {1}", ts.GetNumberofTargetTypes(), string.Join(", ", types.Select(t => t.Item1 + " " + t.Item2)));
            foreach (string name in new[] { "DirectReflex", "PrismId", "PrismSurvey" })
            {
                // First finds the type number by name and throws if the sensor lists no type of
                // that name.
                Console.WriteLine("4 SetTarget(" + name + "): " + ts.SetTarget(types.First(t => t.Item2 == name).Item1));
                WaitFor("target changed");
                ShowTarget(ts);
                // Only DirectReflex has the laser pointer switched on, which is followed by
                // another target-changed wait and a second GetTarget.
                if (name == "DirectReflex")
                {
                    Console.WriteLine("4 SetLaserPointer(1): " + ts.SetLaserPointer(1));
                    WaitFor("target changed");
                    ShowTarget(ts);
                }
            }
        }

        static void ShowTarget(GARSALIABrimetoInterfacer ts)
        {
            int type;
            string name;
            ts.GetTarget(out type, out name);
            Console.WriteLine("4 GetTarget: {0} {1}; auto lock {2}, laser pointer {3}, search {4}", type, name, ts.CanCurrentTargetAutoLock(), ts.CanCurrentTargetUseLaserPointer(), ts.CanCurrentTargetPerformSearch());
        }

        static void Search(GARSALIABrimetoInterfacer ts)
        {
            double h = 0, v = 0, d, sh, sv;
            ts.GetIdleAngles(ref h, ref v);
            // The angles are offset 0.05 rad horizontally and 0.02 rad vertically, and the
            // synchronous measurement result is printed before any search.
            Console.WriteLine("5 turned 0.05 rad away: " + ts.SetOutAngles(h + 0.05, v + 0.02) + "; RequestMeasurementSync: " + ts.RequestMeasurementSync(out d, out sh, out sv));
            // The narrow ±0.01 rad window is searched before the wide ±0.1 rad one, so the output
            // shows each window's result in turn.
            Console.WriteLine("5 PerformBasicSearch(sync, ±0.01 rad): " + ts.PerformBasicSearch(false, 0.01, 0.01));
            Console.WriteLine("5 PerformBasicSearch(sync, ±0.1 rad): " + ts.PerformBasicSearch(false, 0.1, 0.1));
            // The second turn is 0.05 rad the other way from the start, and the asynchronous
            // search reports its result through a search completed event.
            ts.SetOutAngles(h - 0.05, v);
            Console.WriteLine("5 turned away again; PerformBasicSearch(async, ±0.1 rad): " + ts.PerformBasicSearch(true, 0.1, 0.1));
            WaitFor("search completed");
            Console.WriteLine("5 RequestMeasurementSync: {0}, SD {1:0.000} m", ts.RequestMeasurementSync(out d, out sh, out sv), d);
        }

        static void Abort(GARSALIABrimetoInterfacer ts)
        {
            // Each pair starts an operation, aborts it at once and waits for the event that ends
            // it; PerformFullAbort is tried on a measurement.
            ts.RequestMeasurement();
            Console.WriteLine("7 RequestMeasurement, AbortMeasurement: " + ts.AbortMeasurement());
            WaitFor("measurement");
            ts.PerformBasicSearch(true, 0.1, 0.1);
            Console.WriteLine("7 search started, AbortSearch: " + ts.AbortSearch());
            WaitFor("search completed");
            ts.SetAutoTrackingMode(1);
            WaitFor("tracking state");
            Console.WriteLine("7 tracking, AbortTracking: " + ts.AbortTracking());
            WaitFor("tracking state");
            ts.RequestMeasurement();
            Console.WriteLine("7 RequestMeasurement, PerformFullAbort: " + ts.PerformFullAbort());
            WaitFor("measurement");
        }

        static void ShowPointing(GARSALIABrimetoInterfacer ts, string label)
        {
            double h = 0, v = 0;
            // Both angles start at 0, so they print as 0 if GetIdleAngles leaves them unwritten.
            bool ok = ts.GetIdleAngles(ref h, ref v);
            Console.WriteLine("{0}: {1}, {2}", label, ok, new Measurement(h, v));
        }
    }
}
