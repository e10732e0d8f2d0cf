using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CoreLaser.StandIn;
using Obratec.Application.LaserEdge;
using Obratec.Application.LaserEdge.LaserMount;
using Obratec.Application.LaserEdge.ProjectedData;
using Obratec.Application.LaserEdge.ToolPerspective;
using Obratec.Application.LaserEdge.ToolStation;
using Obratec.Coordinates;
using Obratec.CoreLaser.Projection;
using Obratec.CoreLaser.Projection.Clipping;
using Obratec.CoreLaser.Projection.Projection3D;
using Obratec.CoreLaser.Projection.Projection3D.Controls;
using Obratec.CoreLaser.Projection.Text;
using Obratec.CoreLaser.Targets;
using Obratec.Presenter.ProjectionController.PropertySyncs;
using Obratec.Presenter.ProjectionController.Synchronizers;
using Obratec.Presenter.ProjectionController.TargetLocation;
using Tool = Obratec.Application.LaserEdge.Tool.Tool;
using ToolTarget = Obratec.Application.LaserEdge.Tool.ToolTarget;

namespace Examples
{
    /// <summary>
    /// A tool station read from a station file, with the stand-in projectors its perspectives name.
    /// </summary>
    public class PresenterStation
    {
        /// <summary>
        /// Filled by both laser and spare lines; Connect places seen targets on every laser this
        /// manager lists as local.
        /// </summary>
        public readonly StandInLaserManager Lasers = new StandInLaserManager();
        public readonly ProjectedData Data = new ProjectedData();
        /// <summary>
        /// Set only by Load; it is null on an instance created any other way.
        /// </summary>
        public ToolStation Station;
        /// <summary>What the projectors see: target name, galvo position, laser error (feet).</summary>
        public readonly List<Tuple<string, Coord2D, Coord3D>> Seen = new List<Tuple<string, Coord2D, Coord3D>>();
        /// <summary>The lasers of the <c>spare</c> lines.</summary>
        public readonly List<string> Spares = new List<string>();

        /// <summary>
        /// Lines are handled in file order, so calibrator and target lines belong to the latest
        /// laser line, and a units line affects only the lasers and targets after it. A calibrator
        /// or target line before any laser line throws NullReferenceException. Too few words throws
        /// IndexOutOfRangeException, a bad number FormatException, and an unknown keyword the
        /// FormatException below.
        /// </summary>
        public static PresenterStation Load(string[] lines)
        {
            PresenterStation s = new PresenterStation();
            Tool tool = new Tool();
            s.Station = new ToolStation(tool);
            ToolPerspective perspective = null;
            foreach (string raw in lines)
            {
                // Keeps only the text before the first '#', so "laser L1 # main" becomes "laser
                // L1"; a line that is only a comment ends up empty and is skipped.
                string line = raw.Split('#')[0].Trim();
                if (line.Length == 0)
                    continue;
                // A null separator array splits on whitespace, and RemoveEmptyEntries collapses
                // runs of spaces or tabs.
                string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                // Invariant culture makes "1.5" mean one and a half whatever the machine's locale.
                Func<int, double> num = i => double.Parse(w[i], CultureInfo.InvariantCulture);
                switch (w[0])
                {
                    // Skips the seven-letter keyword and the separator after it, so inner spacing
                    // in the name is kept; a bare "station" line throws
                    // ArgumentOutOfRangeException.
                    case "station": s.Station.Name = line.Substring(8).Trim(); break;
                    case "units":
                        // Enum.Parse is case-sensitive here, and an unknown unit name throws
                        // ArgumentException.
                        tool.Units = (Units)Enum.Parse(typeof(Units), w[1]);
                        s.Data.Units = tool.Units;
                        break;
                    case "coordinates": tool.CoordinateSystem = (Obratec.Application.LaserEdge.Tool.CoordinateSystem)Enum.Parse(typeof(Obratec.Application.LaserEdge.Tool.CoordinateSystem), w[1]); break;
                    case "drift-check":
                        // The interval is truncated to an int, so "drift-check 1500.9 0.1" gives
                        // 1500.
                        tool.DriftCheckInterval = (int)num(1);
                        tool.AllowedTargetDrift = num(2);
                        break;
                    case "laser":
                        s.Lasers.Add(w[1]);
                        // Each laser line starts a new perspective that the following calibrator
                        // and target lines fill.
                        perspective = new ToolPerspective(new LaserMount(new Laser(w[1])));
                        // Copies the tool units current at this line; a later units line does not
                        // reach this calibrator.
                        perspective.Calibrator.Units = tool.Units;
                        s.Station.Add(perspective);
                        break;
                    case "calibrator":
                        Calibrator c = perspective.Calibrator;
                        c.MinimumTargetCount = (int)num(1);
                        c.Timeout = (int)num(2);
                        c.ErrorTolerance = num(3);
                        c.RefinementTolerance = num(4);
                        c.RefinementLevel = (int)num(5);
                        break;
                    case "target":
                        // Word 6 is optional and only the exact word "fine" turns fine search on,
                        // as in "target T1 12 240 0.5 8 fine".
                        perspective.Targets.Add(NewTarget(w[1], tool.Units, num(2), num(3), num(4), (int)num(5), w.Length > 6 && w[6] == "fine"));
                        break;
                    // A spare laser gets no perspective; Run later makes the first one the active
                    // laser.
                    case "spare":
                        s.Lasers.Add(w[1]);
                        s.Spares.Add(w[1]);
                        break;
                    case "seen":
                        // Name, galvo X and Y, then the laser error as X, Y and Z.
                        s.Seen.Add(Tuple.Create(w[1], new Coord2D(num(2), num(3)), new Coord3D(num(4), num(5), num(6))));
                        break;
                    case "text":
                        // Ten values after the name: three Coord3D values, which Points later
                        // prints as origin, along and up.
                        s.Data.Add(new TextIcon3D(w[1], new TextBase(new Coord3D(num(2), num(3), num(4)), new Coord3D(num(5), num(6), num(7)), new Coord3D(num(8), num(9), num(10)))));
                        break;
                    case "object":
                        // One point per three numbers; surplus words are dropped, so seven numbers
                        // give two points. Every point gets the normal (0, 0, 1), and all of them
                        // form a single polygon.
                        INormalPoint3D[] points = new INormalPoint3D[(w.Length - 1) / 3];
                        for (int i = 0; i < points.Length; i++)
                            points[i] = new Point3D(new Coord3D(num(1 + 3 * i), num(2 + 3 * i), num(3 + 3 * i)), new Coord3D(0, 0, 1));
                        s.Data.Add(new Object3D(new IPolygon3D[] { new Polygon3D(points) }));
                        break;
                    default: throw new FormatException("unknown station line: " + line);
                }
            }
            return s;
        }

        public static LaserTarget NewTarget(string name, Units units, double searchSize, double distance, double bracket, int grid, bool fine)
        {
            // The name given here is the key the perspective's Targets indexer looks targets up
            // by.
            LaserTarget target = new LaserTarget(new ToolTarget(name) { Units = units }, TargetTypes.NONE);
            target.LocationOptions.SearchSize = searchSize;
            target.LocationOptions.Distance = distance;
            target.LocationOptions.FineScanBracketSize = bracket;
            target.LocationOptions.ScanGridSize = grid;
            target.LocationOptions.FineSearch = fine;
            return target;
        }

        /// <summary>
        /// Builds the display context: every perspective connected to its projector. Then tells the projectors where they see the targets.
        /// </summary>
        public ToolStationSynchronizer Connect(DisplayContext context)
        {
            // Placing happens after the synchronizer is created because targets are fetched from
            // the projectors; each seen line is offered to every local laser, and the null check
            // skips lasers without a target of that name.
            ToolStationSynchronizer sync = new ToolStationSynchronizer(Station, context);
            foreach (var seen in Seen)
                foreach (string sn in Lasers.Resources.Local)
                    Lasers[sn].Projector.GetTarget(seen.Item1)?.Place(seen.Item2, seen.Item3);
            return sync;
        }
    }

    /// <summary>
    /// <c>Examples obratec presenter station-file</c>: the application model and the stand-in projectors kept in step (job 1), and a
    /// target located by hand with the projected cursor and menu (job 2).
    /// </summary>
    public static class ObratecPresenterExample
    {
        public static int Run(string[] args)
        {
            // Exit codes: 2 for wrong usage, 1 for a file that does not fit the demo, 0 on
            // success.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Examples obratec presenter station-file");
                return 2;
            }
            PresenterStation s = PresenterStation.Load(File.ReadAllLines(args[0]));
            // The first perspective's first target that the projector sees, another of its targets, a spare laser and a target name
            // the file does not use.
            ToolPerspective perspective = s.Station.Count > 0 ? s.Station[0] : null;
            // Relies on the Targets indexer giving null for names the perspective lacks.
            var seen = perspective == null ? null : s.Seen.FirstOrDefault(t => perspective.Targets[t.Item1] != null);
            // The second target, which Synchronize later removes from the model.
            LaserTarget other = seen == null ? null : perspective.Targets.Cast<LaserTarget>().FirstOrDefault(t => t.ToolTarget.Name != seen.Item1);
            if (other == null || s.Spares.Count == 0)
            {
                Console.Error.WriteLine("{0}: the first laser needs a target with a seen line and another target, and the file a spare laser", args[0]);
                return 1;
            }
            // The first of T1 to T1000 used by no perspective and no seen line; a file using T1
            // and T2 gives T3. If all thousand are taken, First throws InvalidOperationException.
            string added = Enumerable.Range(1, 1000).Select(i => "T" + i).First(n => s.Station.Cast<ToolPerspective>().All(p => p.Targets[n] == null) && s.Seen.All(t => t.Item1 != n));
            DisplayContext context = new DisplayContext();
            // The handler is static and is subscribed before Connect, which is where the
            // synchronizer is constructed.
            ToolStationSynchronizer.EventLoaded += (sender, e) => Console.WriteLine("1 station loaded: {0} tool perspective synchronizer(s)", ((ToolStationSynchronizer)sender).ToolPerspectiveSynchronizers.Length);
            ToolStationSynchronizer sync = s.Connect(context);
            // Recorded before the spare replaces it, so the availability check below refers to the
            // original laser.
            string first = perspective.LaserMount.ActiveLaser.SerialNumber;
            StandInLaser laser = s.Lasers[first];
            Synchronize(s, sync, context, perspective, laser, seen.Item1, other.ToolTarget.Name, added);
            // The first attempt drops the cursor 40 galvo units away from a seen target and
            // answers Yes; the second uses the added target, which has no seen line, with no
            // offset and answers No.
            LocateByHand(perspective, laser, seen.Item1, seen.Item2, 40, "Yes");
            LocateByHand(perspective, laser, added, seen.Item2, 0, "No");
            perspective.LaserMount.ActiveLaser = new Laser(s.Spares[0]);
            Console.WriteLine("1 active laser {0}: the display context holds {1}; {2} can be leased again: {3}", s.Spares[0],
                string.Join(",", context.Cast<Obratec.Resources.IResource>().Select(r => r.Name)), first, s.Lasers.Resources.Available.Contains(first));
            // Disposed after the swap, so the final line shows the context and the original
            // projector's targets once the synchronizer is gone.
            sync.Dispose();
            Console.WriteLine("1 disposed: display context holds {0} laser(s), projector targets {1}", context.Count, Names(laser.Targets));
            return 0;
        }

        /// <summary>
        /// At most five decimals with trailing zeros dropped: 0.0833333 prints as 0.08333, 2.0 as
        /// 2.
        /// </summary>
        static string F(double value)
        {
            return value.ToString("0.#####", CultureInfo.InvariantCulture);
        }

        static string Names(Obratec.CoreLaser.Targets.LaserTargetSet targets)
        {
            return string.Join(",", targets.Cast<ILaserTarget>().Select(t => t.Name));
        }

        /// <summary>
        /// Each step changes one side and prints the other, so the order matters: units switch to
        /// millimetres before the millimetre values are set, and the removal and drift steps use
        /// names that Run has checked exist.
        /// </summary>
        static void Synchronize(PresenterStation s, ToolStationSynchronizer sync, DisplayContext context, ToolPerspective perspective, StandInLaser laser,
            string seen, string removed, string added)
        {
            Tool tool = s.Station.Tool;
            Laser model = perspective.LaserMount.ActiveLaser;
            StandInLaser2D projector = laser.Projector;
            Console.WriteLine("1 connected: {0} laser(s) in the display context; drift check every {1} ms, allowed drift {2} {3} = {4} ft",
                context.Count, context.DriftChecker.Interval, F(tool.AllowedTargetDrift), tool.Units, F(context.DriftChecker.AllowedTargetDrift));
            Console.WriteLine("1 from the projector: galvo {0} centre {1} range {2}..{3}, {4} laser parameters, made {5:yyyy-MM-dd}, left-handed model {6}",
                model.GalvoX.SerialNumber, F(model.GalvoX.CenterPosition), F(model.GalvoX.MinimumPosition), F(model.GalvoX.MaximumPosition),
                model.Parameters.Count, model.ManufactureDate, laser.Model.LeftHanded);
            Console.WriteLine("1 calibrator on the projector: error tolerance {0} ft, refinement tolerance {1} ft, minimum targets {2}, time-out {3} ms",
                F(laser.Calibrator.ErrorTolerance), F(laser.Calibrator.RefinementTolerance), laser.Calibrator.MinimumTargetCount, laser.Calibrator.TimeOut);
            foreach (ParallelProjectorTarget t in laser.Targets)
                Console.WriteLine("1 projector target {0}: search {1} ft at {2} ft, bracket {3}, grid {4}, slow scan {5}",
                    t.Name, F(t.Locator.Search.SearchSize), F(t.Locator.Search.ProjectingDistance), F(t.Locator.Scan.FineScanBracketSize), t.Locator.Scan.GridSize, t.Locator.Search.SlowScan);

            // Only the unit changes, so the stored drift value is printed again next to the
            // context's value in feet.
            tool.Units = Units.Millimeters;
            Console.WriteLine("1 tool units Millimeters: allowed drift {0} mm = {1} ft on the projector", F(tool.AllowedTargetDrift), F(context.DriftChecker.AllowedTargetDrift));
            // Set before the tolerance so that the 3 which follows is read as millimetres.
            perspective.Calibrator.Units = Units.Millimeters;
            perspective.Calibrator.ErrorTolerance = 3;
            perspective.Calibrator.RefinementLevel = 2;
            Console.WriteLine("1 calibrator 3 mm, refinement level 2: projector error tolerance {0} ft, refinement tolerance {1} ft, locked parameters {2}",
                F(laser.Calibrator.ErrorTolerance), F(laser.Calibrator.RefinementTolerance),
                string.Join(",", Enumerable.Range(0, laser.Model.LaserParameters.Count).Where(i => laser.Model.LaserParameters[i].Locked)));
            perspective.Calibrator.Calibrate();
            perspective.AutoCalibrate();
            Console.WriteLine("1 calibrate, auto-calibrate: the projector calibrated {0} time(s), auto-calibrated {1}", ((StandInCalibrator)laser.Calibrator).Calibrations, laser.AutoCalibrations);
            ManualClipper manual = new ManualClipper();
            manual.Boundary.Add(new ClippingPlane(new Coord3D(304.8, 0, 0), new Coord3D(1, 0, 0)));
            // 25.4 mm is 0.08333 ft and 304.8 mm is 1 ft, the values to compare with the projector
            // side in the printout.
            perspective.Clippers = new System.Collections.ArrayList { new GalvoLimitClipper { Tolerance = 25.4 }, manual };
            Console.WriteLine("1 clippers 25.4 mm galvo limit, plane at 304.8 mm: the projector's galvo limit {0} ft, plane at {1} ft",
                F(((GalvoLimitClipper)laser.Clippers.Cast<IClipper>().First()).Tolerance), ((ClippingPlane)((ManualClipper)laser.Clippers.Cast<IClipper>().Last()).Boundary[0]).Origin);

            // Taken before the update starts so its Updating flag can be read both inside and
            // after the bracket.
            Obratec.CoreLaser.Projection.Projection2D.DisplayList2D laserList = (Obratec.CoreLaser.Projection.Projection2D.DisplayList2D)projector.DisplayLists[0];
            sync.BeginDisplayUpdate();
            model.ShowCenter = true;
            model.ShowArea = true;
            Console.WriteLine("1 show centre and area in one display update: the projector's list updating {0}, context updating {1}", laserList.Updating, context.Updating);
            sync.EndDisplayUpdate();
            Console.WriteLine("1 update ended: the projector draws {0} object(s), updating {1}", laserList.Count, laserList.Updating);
            // The reverse direction: a change on the projector, read from the model.
            projector.GalvoX.CenterPosition = 32000;
            Console.WriteLine("1 projector galvo X centre 32000: model {0}", F(model.GalvoX.CenterPosition));
            model.UseDynamicTiming = false;
            Console.WriteLine("1 model dynamic timing off: projector {0}", projector.DisplayListBuilder.AdaptiveBuilder.UseDynamicTiming);

            // The model target and the projector target are found by the same name.
            LaserTarget t1 = perspective.Targets[seen];
            ILaserTarget v1 = laser.Targets[seen];
            t1.Locate();
            Console.WriteLine("1 locate {0}: model {1} at {2}, laser error {3} {4}", seen, t1.State, t1.GalvoLocation, t1.PositionError.LaserError, t1.ToolTarget.Units);
            t1.ToolTarget.Units = Units.Millimeters;
            Console.WriteLine("1 {0} units Millimeters: laser error {1} mm", seen, t1.PositionError.LaserError);
            t1.LocationOptions.SearchSize = 300;
            Console.WriteLine("1 {0} search size 300 mm: projector {1} ft", seen, F(((ParallelProjectorTarget)v1).Locator.Search.SearchSize));
            v1.State = TargetState.NotLocated;
            Console.WriteLine("1 projector {0} not located: model {1}", seen, t1.State);

            perspective.Targets.Add(PresenterStation.NewTarget(added, Units.Millimeters, 150, 6000, 0.5, 8, false));
            Console.WriteLine("1 {0} added to the model: projector targets {1}", added, Names(laser.Targets));
            // Cannot be null here: Run only proceeds once this target exists.
            perspective.Targets.Remove(perspective.Targets[removed]);
            Console.WriteLine("1 {0} removed from the model: projector targets {1}", removed, Names(laser.Targets));

            // Subscribed before the simulated drift so that drift is printed; the units are read
            // when the event fires.
            perspective.Targets.Drifted += (sender, e) => Console.WriteLine("1 model drift of {0}: {1} {2}", e.TargetName, e.PositionShift, perspective.Targets[e.TargetName].ToolTarget.Units);
            laser.Drift(seen, new Coord3D(0.01, 0, -0.02));

            ProjectionSynchronizer projection = new ProjectionSynchronizer(s.Data, (Obratec.DataBinding.IBindingList)laser.GetDisplayList());
            DisplayList3D copies = (DisplayList3D)laser.DisplayLists[0];
            Console.WriteLine("1 projected data in {0}: the projector's copy {1}", s.Data.Units, Points(copies));
            s.Data.Units = Units.Feet;
            Console.WriteLine("1 projected data in Feet: the projector's copy {0}", Points(copies));
            s.Data.Displaying = false;
            Console.WriteLine("1 projected data hidden: projector list displaying {0}", copies.Displaying);

            // Ties the copy's HasFocus to the model's; the 400 ms sleep covers about four 100 ms
            // intervals before the model is read. Both syncs are disposed at the end.
            TimedBindingSync focus = new TimedBindingSync(copies.GetProperty("HasFocus"), s.Data.GetProperty("HasFocus"));
            focus.Interval = 100;
            copies.HasFocus = true;
            Thread.Sleep(400);
            Console.WriteLine("1 projector in focus: after the timed sync the model's HasFocus is {0}", s.Data.HasFocus);
            focus.Dispose();
            projection.Dispose();
        }

        static string Points(DisplayList3D list)
        {
            // Text icons print their origin and strokes; any other object prints every point
            // location of every polygon, separated by spaces.
            return string.Join(" ", list.Cast<IObject3D>().Select(o => o is TextIcon3D text
                ? string.Format("text {0} at {1} along {2} up {3}", text.Name, text.Converter.TextBase.Origin, text.Converter.TextBase.XStroke, text.Converter.TextBase.YStroke)
                : string.Join(" ", o.Cast<IPolygon3D>().SelectMany(p => p.Cast<INormalPoint3D>()).Select(p => p.Location.ToString()))));
        }

        /// <summary>
        /// Job 2: the operator drops the projected cursor <paramref name="offset"/> galvo units beside <paramref name="seen"/> (where the
        /// projector sees a target), then picks <paramref name="answer"/> on the projected menu.
        /// </summary>
        public static bool LocateByHand(ToolPerspective perspective, StandInLaser laser, string targetName, Coord2D seen, double offset, string answer)
        {
            Laser model = perspective.LaserMount.ActiveLaser;
            // The cursor is created only on the first call; later calls reuse it with its
            // settings.
            if (model.ProjectedCursor == null)
                model.ProjectedCursor = new AutomaticLaserCursor { Name = "Locate", Units = Units.Inches, CursorSize = 3, ProjectingDistance = 240 };
            LaserTarget target = perspective.Targets[targetName];
            using ManualTargetLocator locator = new ManualTargetLocator(model, target) { PromptTimeout = 5000 };
            locator.Complete += (sender, e) => Console.WriteLine("2 {0} complete: {1} at {2}", targetName, target.State, target.GalvoLocation);
            locator.Start();
            var cursor = laser.Projector.Cursor;
            Console.WriteLine("2 {0}: the projector shows cursor \"{1}\" at {2}, size {3} ft", targetName, cursor.Name, cursor.Location, F(cursor.CursorSize));
            // The drop runs on its own thread while this thread polls for the menu, picks the
            // answer and waits for completion.
            Thread dropping = new Thread(() =>
            {
                // Offset right and down: seen (100, 200) with offset 40 puts the cursor at (140,
                // 160).
                cursor.Location = new Coord2D(seen.X + offset, seen.Y - offset);
                cursor.Drop();
            });
            dropping.Start();
            var menu = laser.Projector.Menu;
            // Polls for at most 100 × 20 ms = 2 s, then goes on whether or not the menu appeared.
            for (int i = 0; i < 100 && !menu.Displaying; i++)
                Thread.Sleep(20);
            Console.WriteLine("2 {0}: dropped at ({1}, {2}); the projector shows the menu {3} at {4}", targetName, seen.X + offset, seen.Y - offset,
                string.Join("/", menu.Cast<Obratec.CoreLaser.Projection.Projection2D.Controls.Icon2D>().Select(icon => icon.Name)), menu.Origin);
            menu.SelectedIconName = answer;
            // Waits up to 5 s and returns that result; the Join is also limited, to 5 s.
            bool completed = locator.WaitForComplete(5000);
            dropping.Join(5000);
            Console.WriteLine("2 {0}: operator picks {1}; completed {2}", targetName, answer, completed);
            return completed;
        }
    }
}
