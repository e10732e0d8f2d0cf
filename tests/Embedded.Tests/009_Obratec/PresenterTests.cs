/*
 * Builds a PresenterStation from station text and connects it to a DisplayContext through a
 * ToolStationSynchronizer. The tests then check that settings, targets and the active laser move
 * between the tool-perspective model and the projector L1. Model values are in inches, and the
 * projector-side values come out at 1/12 of them. The constructor subscribes to the static
 * EventLoaded only around Connect, so the loaded list holds exactly that call's load; Dispose
 * disposes the synchronizer. Other tests cover manual location through the projected menu and
 * cursor, ScalingBindingSync on its own, suppression of equal-value changes, adding and removing
 * targets, and a failing build.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CoreLaser.StandIn;
using Examples;
using Obratec.Application.LaserEdge;
using Obratec.Application.LaserEdge.Tool;
using Obratec.Application.LaserEdge.ToolPerspective;
using Obratec.Coordinates;
using Obratec.CoreLaser.Projection;
using Obratec.CoreLaser.Targets;
using Obratec.Presenter.ProjectionController.PropertySyncs;
using Obratec.Presenter.ProjectionController.Synchronizers;
using Obratec.Presenter.ProjectionController.TargetLocation;
using Xunit;

namespace Embedded.Tests
{
    /// <summary>
    /// The Presenter's synchronizers between a tool station read by the example and the stand-in projector L1 (lengths in inches).
    /// </summary>
    public class PresenterTests : IDisposable
    {
        /// <summary>
        /// T1 also has a recorded sighting at galvo 31000, 30500 with error 0.01, -0.02, 0.005, and
        /// L2 is a spare laser that stays available.
        /// </summary>
        static readonly string[] StationLines =
        {
            "station S", "units Inches", "drift-check 5000 0.6", "laser L1", "calibrator 4 30000 1.2 0.6 3",
            "target T1 6 240 0.5 8 fine", "target T2 6 240 0.5 8", "seen T1 31000 30500 0.01 -0.02 0.005", "spare L2",
        };

        readonly PresenterStation s = PresenterStation.Load(StationLines);
        readonly DisplayContext context = new DisplayContext();
        readonly ToolStationSynchronizer sync;
        readonly ToolPerspective perspective;
        readonly StandInLaser laser;
        readonly List<object> loaded = new List<object>();

        public PresenterTests()
        {
            // Subscribed only for the duration of Connect, so loads from other tests'
            // synchronizers are not captured.
            LoadedHandler onLoaded = (sender, e) => loaded.Add(sender);
            ToolStationSynchronizer.EventLoaded += onLoaded;
            sync = s.Connect(context);
            ToolStationSynchronizer.EventLoaded -= onLoaded;
            perspective = s.Station[0];
            laser = s.Lasers["L1"];
        }

        public void Dispose()
        {
            sync.Dispose();
        }

        [Fact]
        public void ModelAndProjectorStayInStepInTheirUnits()
        {
            Assert.Same(sync, loaded.Single());
            Assert.Same(laser, context[0]);
            // The interval passes unscaled, while the lengths are divided by 12: drift 0.6 becomes
            // 0.05, calibrator 1.2 becomes 0.1 and T1's 240 becomes 20.
            Assert.Equal(5000, context.DriftChecker.Interval);
            Assert.Equal(0.05, context.DriftChecker.AllowedTargetDrift, 9);
            Assert.Equal(0.1, laser.Calibrator.ErrorTolerance, 9);
            Assert.Equal(20, ((ParallelProjectorTarget)laser.Targets["T1"]).Locator.Search.ProjectingDistance, 9);
            Assert.Equal("L1-X", perspective.LaserMount.ActiveLaser.GalvoX.SerialNumber);

            // Model-side edits flow to the projector: tolerance 6 becomes 0.5, and refinement
            // level 2 leaves parameters 0 and 1 unlocked and locks 2 to 4.
            perspective.Calibrator.ErrorTolerance = 6;
            perspective.Calibrator.RefinementLevel = 2;
            s.Station.Tool.CoordinateSystem = CoordinateSystem.RightHanded;
            // Projector-side edits flow back to the model: the Y galvo center and, below, T1's
            // NotFound state.
            laser.Projector.GalvoY.CenterPosition = 30000;
            perspective.LaserMount.ActiveLaser.ShowCenter = true;
            // Locating T1 takes the recorded sighting; its error is multiplied by 12 on the way to
            // the model (0.01 becomes 0.12, -0.02 becomes -0.24, 0.005 becomes 0.06).
            perspective.Targets["T1"].Locate();
            laser.Projector.GetTarget("T1").State = TargetState.NotFound;

            Assert.Equal(0.5, laser.Calibrator.ErrorTolerance, 9);
            Assert.Equal(new[] { false, false, true, true, true }, Enumerable.Range(0, 5).Select(i => laser.Model.LaserParameters[i].Locked));
            Assert.False(laser.Model.LeftHanded);
            Assert.Equal(30000, perspective.LaserMount.ActiveLaser.GalvoY.CenterPosition);
            Assert.Single(laser.Projector.DisplayLists.Cast<System.Collections.IList>().First());
            Assert.Equal(new Coord2D(31000, 30500), perspective.Targets["T1"].GalvoLocation);
            Assert.Equal(new Coord3D(0.12, -0.24, 0.06), perspective.Targets["T1"].PositionError.LaserError);
            Assert.Equal(TargetState.NotFound, perspective.Targets["T1"].State);

            // Switching to L2 replaces L1 in the context, returns L1 to the available resources,
            // and sends T2's locate to L2 instead of L1.
            perspective.LaserMount.ActiveLaser = new Obratec.Application.LaserEdge.LaserMount.Laser("L2");
            Assert.Same(s.Lasers["L2"], context.Cast<object>().Single());
            Assert.Contains("L1", s.Lasers.Resources.Available);
            Assert.Throws<TargetLocationException>(() => perspective.Targets["T2"].Locate());
            Assert.Equal(0, laser.Projector.GetTarget("T2").Locates);
            Assert.Equal(1, s.Lasers["L2"].Projector.GetTarget("T2").Locates);
        }

        [Fact]
        public void ATargetIsLocatedByHandThroughTheProjectedMenu()
        {
            // After a "Yes" answer the target is Located at the cursor's position, and the
            // three-entry menu is no longer displayed.
            Assert.True(ObratecPresenterExample.LocateByHand(perspective, laser, "T1", new Coord2D(31000, 30500), 40, "Yes"));

            Assert.Equal(TargetState.Located, perspective.Targets["T1"].State);
            Assert.Equal(new Coord2D(31000, 30500), perspective.Targets["T1"].GalvoLocation);
            Assert.False(laser.Projector.Menu.Displaying);
            Assert.Equal(3, laser.Projector.Menu.Count);
        }

        [Fact]
        public void ATargetThePromptRetriesAndThenRejectsIsSkipped()
        {
            perspective.LaserMount.ActiveLaser.ProjectedCursor = new Obratec.Application.LaserEdge.LaserMount.AutomaticLaserCursor();
            LaserTarget target = perspective.Targets["T2"];
            List<TargetPromptEventArgs> prompts = new List<TargetPromptEventArgs>();
            using (ManualTargetLocator locator = new ManualTargetLocator(perspective.LaserMount.ActiveLaser, target))
            {
                // The first prompt is answered Retry and every later one No.
                locator.TargetPrompt += (sender, e) => { prompts.Add(e); e.Response = prompts.Count == 1 ? DialogResult.Retry : DialogResult.No; };
                locator.Start();
                laser.Projector.Cursor.Location = new Coord2D(100, 200);
                laser.Projector.Cursor.Drop();
                // After Retry, the locator keeps running and the cursor stays shown; the second
                // drop, answered No, completes it.
                Assert.False(locator.WaitForComplete(0));
                Assert.True(laser.Projector.Cursor.Displaying);
                laser.Projector.Cursor.Location = new Coord2D(300, 400);
                laser.Projector.Cursor.Drop();
                Assert.True(locator.WaitForComplete(0));
            }

            Assert.Equal(new[] { "T2", "T2" }, prompts.Select(p => p.TargetName));
            // The rejected attempt still records the dropped position, and the target ends Skipped
            // after two locate attempts on the projector.
            Assert.False(prompts[1].Located);
            Assert.Equal(new Coord2D(300, 400), prompts[1].Position);
            Assert.Equal(new Coord2D(300, 400), target.GalvoLocation);
            Assert.Equal(TargetState.Skipped, target.State);
            Assert.Equal(2, laser.Projector.GetTarget("T2").Locates);
        }

        [Fact]
        public void UnitsScaleBothWays()
        {
            Tool tool = new Tool { AllowedTargetDrift = 24 };
            DriftChecker checker = new DriftChecker();
            Obratec.DataBinding.BindingProperty source = tool.GetProperty("AllowedTargetDrift");
            Obratec.DataBinding.BindingProperty sink = checker.GetProperty("AllowedTargetDrift");
            // Change events are registered on both ends so the sync sees edits made from either
            // side.
            source.Events.AddPropertyChanged("AllowedTargetDrift");
            sink.Events.AddPropertyChanged("AllowedTargetDrift");
            ScalingBindingSync scaling = new ScalingBindingSync(source, sink);

            // In inches the tool's 24 shows as 2 on the checker, and 3 written on the checker
            // comes back as 36; in millimeters the same 36 is divided by 304.8 instead of 12.
            scaling.Units = Units.Inches;
            Assert.Equal(2, checker.AllowedTargetDrift, 9);
            checker.AllowedTargetDrift = 3;
            Assert.Equal(36, tool.AllowedTargetDrift, 9);
            scaling.Units = Units.Millimeters;
            Assert.Equal(36 / 304.8, checker.AllowedTargetDrift, 9);
            // Keeps the sync object reachable through all the assertions above.
            GC.KeepAlive(scaling);
        }

        [Fact]
        public void AnEqualValueRaisesNoChange()
        {
            LaserTarget target = perspective.Targets["T1"];
            target.GalvoLocation = new Coord2D(10, 20);
            List<string> changes = new List<string>();
            target.PropertyChanged += (sender, path, e) => changes.Add(path);

            // Reassigning equal values must raise no change event and leave the projector's T1
            // unchanged.
            target.GalvoLocation = new Coord2D(10, 20);
            target.State = target.State;

            Assert.Empty(changes);
            Assert.Equal(new Coord2D(10, 20), laser.Targets["T1"].GalvoLocation);
        }

        [Fact]
        public void TargetsAddedAndRemovedInTheModelFollowOnTheProjector()
        {
            // T3 gets the same parameters as T2, without "fine".
            perspective.Targets.Add(PresenterStation.NewTarget("T3", Units.Inches, 6, 240, 0.5, 8, false));
            LaserTarget t2 = perspective.Targets["T2"];
            perspective.Targets.Remove(t2);

            // The projector's targets follow the model, in order T1 then T3.
            Assert.Equal(new[] { "T1", "T3" }, laser.Targets.Cast<ILaserTarget>().Select(t => t.Name));
            Assert.Throws<TargetLocationException>(() => perspective.Targets["T3"].Locate());
            Assert.Equal(1, laser.Projector.GetTarget("T3").Locates);
            // The removed T2 is no longer bound to the projector, so locating it reaches no
            // projector target.
            t2.Locate();
            Assert.Equal(0, laser.Projector.GetTarget("T2").Locates);
        }

        [Fact]
        public void APerspectiveWhoseLaserIsMissingFailsTheBuildAndFreesTheOthers()
        {
            PresenterStation other = PresenterStation.Load(new[] { "station S2", "laser L5" });
            other.Station.Add(new ToolPerspective(new Obratec.Application.LaserEdge.LaserMount.LaserMount(new Obratec.Application.LaserEdge.LaserMount.Laser("L9"))));
            // The perspective asks for L9, which the station lacks, so Connect throws and L5,
            // taken during the build, is released again.
            var error = Assert.Throws<InvalidOperationException>(() => other.Connect(new DisplayContext()));
            Assert.Equal("Laser L9 is not available", error.Message);
            Assert.Contains("L5", other.Lasers.Resources.Available);
        }
    }
}
