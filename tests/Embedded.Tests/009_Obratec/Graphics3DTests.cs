/*
 * Checks the 3D graphics helpers through the example program. `Load` writes scene lines to a
 * temporary file, and `Scene.Load` reads them back. `MakeCameras` turns a scene into a camera set,
 * and `CreateObjects` turns it into an object manager tied to a `Device` whose `Drawn` list
 * records each draw call as text. Most tests build state step by step and assert after each step,
 * so later assertions depend on the earlier calls. Expected positions are compared as vectors
 * within a small distance, and pixel positions are traced by hand through the matrices.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Examples;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Obratec.SimpleGraphics3D;
using Xunit;
using Scene = Examples.ObratecGraphics3DExample.Scene;

namespace Embedded.Tests
{
    public class Graphics3DTests
    {
        /// <summary>
        /// Largest distance `Near` accepts between two vectors, measured over all three components
        /// together.
        /// </summary>
        const float Tolerance = 1e-4f;

        // The front view looks along +z; its 200 x 200 pixels span 20 x 20 units, pixel (100, 100) at the origin.
        static Scene Load(params string[] lines)
        {
            string path = Path.GetTempFileName();
            // Every scene starts with "view front", so the pixel-to-unit figures used by the
            // camera and picking tests hold for every scene built here.
            File.WriteAllLines(path, new[] { "view front" }.Concat(lines));
            Scene scene = Scene.Load(path);
            // The file is removed right after loading, so each call leaves no file behind.
            File.Delete(path);
            return scene;
        }

        static void Near(Vector3 expected, Vector3 actual)
        {
            // The difference vector's length is compared, not each component, and the message
            // shows both vectors when the check fails.
            Assert.True((expected - actual).Length() < Tolerance, "expected " + expected + ", got " + actual);
        }

        static Vector3 Center(ObjectManager manager, string name)
        {
            // `Find` returns an `IViewObject`; the cast to `ViewableObject` is what exposes
            // `CenterInWorld`, and it throws if the named object is of another kind.
            return ((ViewableObject)ObratecGraphics3DExample.Find(manager, name)).CenterInWorld;
        }

        [Fact]
        public void CameraSetPresetsZoomShiftAndSave()
        {
            // An empty scene still yields every preset view.
            var cameras = ObratecGraphics3DExample.MakeCameras(Load());
            Near(new Vector3(0, 0, -100), cameras[ViewType.Front].EyePosition);
            Near(new Vector3(100, 0, 0), cameras[ViewType.Left].EyePosition);
            Camera view = cameras.CurrentViewer;
            // For this orthographic view M11 is 2 / width, so the 20-unit-wide front view gives 2
            // / 20 = 0.1.
            Assert.Equal(0.1f, view.ProjectionMatrix.M11, 5);

            // Zoom 0.5 halves the visible width to 10 units, so M11 becomes 2 / 10 = 0.2.
            cameras.Zoom(0.5f);
            Assert.Equal(0.2f, view.ProjectionMatrix.M11, 5);
            // The shift moves the eye in x and y for more than the current view; both the front
            // eye and the back eye end at (1, 2).
            cameras.ShiftTarget(new Vector3(1, 2, 0));
            Near(new Vector3(1, 2, -100), view.EyePosition);
            Near(new Vector3(1, 2, 100), cameras[ViewType.Back].EyePosition);
            // The zoom went to the current viewer only; the front preset keeps 0.1 until
            // `SaveView` copies the current view into it.
            Assert.Equal(0.1f, cameras[ViewType.Front].ProjectionMatrix.M11, 5);
            cameras.SaveView();
            Assert.Equal(0.2f, cameras[ViewType.Front].ProjectionMatrix.M11, 5);

            // In perspective mode the front preset's eye sits at z = +100, still carrying the (1,
            // 2) shift.
            cameras.Perspective = true;
            cameras.SetCurrentView(ViewType.Front);
            Near(new Vector3(1, 2, 100), cameras.CurrentViewer.EyePosition);
            // In perspective mode, zoom 0.5 moves the eye halfway to the target, from z = 100 to z
            // = 50.
            cameras.Zoom(0.5f);
            Near(new Vector3(1, 2, 50), cameras.CurrentViewer.EyePosition);
        }

        [Fact]
        public void CameraMoveRotateAndArcball()
        {
            var camera = new PerspectiveCamera(new Vector3(0, 0, -50), new Vector3(), new Vector3(0, 1, 0));
            // A move of 0.1 along x shifts the eye and the target together by one unit.
            camera.Move(new Vector3(0.1f, 0, 0));
            Near(new Vector3(1, 0, -50), camera.EyePosition);
            Near(new Vector3(1, 0, 0), camera.TargetPoint);
            // A quarter turn about the y axis through the origin: x' = x cos + z sin = -50 and z'
            // = -x sin + z cos = -1, so (1, 0, -50) becomes (-50, 0, -1).
            camera.Rotate(new Vector3(0, (float)Math.PI / 2, 0));
            Near(new Vector3(-50, 0, -1), camera.EyePosition);

            // Turning +x onto +y is a quarter turn about z, so q = (0, 0, sin 45°, cos 45°); the
            // lengths 2 and 3 do not change it.
            Quaternion q = Quaternion3D.RotateArcball(new Vector3(2, 0, 0), new Vector3(0, 3, 0));
            Assert.Equal(Math.Sqrt(0.5), q.Z, 5);
            Assert.Equal(Math.Sqrt(0.5), q.W, 5);
            // Applying q turns (x, y) into (-y, x): the eye (-50, 0, -1) goes to (0, -50, -1), and
            // the up vector (0, 1, 0) goes to (-1, 0, 0).
            camera.Rotate(q);
            Near(new Vector3(0, -50, -1), camera.EyePosition);
            Near(new Vector3(-1, 0, 0), camera.UpVector);
        }

        [Fact]
        public void ViewAndProjectionMatricesMatchHandComputedValues()
        {
            // Eye on +x looking at the origin: view x axis = up x forward = (0, 0, 1), forward = (-1, 0, 0).
            var camera = new PerspectiveCamera(new Vector3(100, 0, 0), new Vector3(), new Vector3(0, 1, 0));
            Matrix v = camera.ViewMatrix;
            // Columns 1 to 3 of rows 1 to 3 hold the x axis, the up axis and forward. Row 4 holds
            // -dot(axis, eye); only forward gives a nonzero value, -((-1) * 100) = 100.
            float[] expected = { 0, 0, -1, 0, 0, 1, 0, 0, 1, 0, 0, 0, 0, 0, 100, 1 };
            float[] actual = { v.M11, v.M12, v.M13, v.M14, v.M21, v.M22, v.M23, v.M24, v.M31, v.M32, v.M33, v.M34, v.M41, v.M42, v.M43, v.M44 };
            for (int i = 0; i < 16; i++)
                Assert.Equal(expected[i], actual[i], 4);

            // 45 degree field of view, square view, near 0.01, far 1000.
            Matrix p = camera.ProjectionMatrix;
            // M11 is cot(fov / 2) = 1 / tan(22.5°), about 2.414; on a square view M22 equals it.
            Assert.Equal(1 / Math.Tan(Math.PI / 8), p.M11, 4);
            Assert.Equal(p.M11, p.M22, 5);
            // M33 = far / (near - far), M34 = -1 and M43 = near * far / (near - far) are the
            // right-handed perspective form.
            Assert.Equal(1000 / (0.01 - 1000), p.M33, 4);
            Assert.Equal(-1f, p.M34);
            Assert.Equal(0.01 * 1000 / (0.01 - 1000), p.M43, 4);

            // Orthogonal: 200 x 200 at zoom 0.1 is 20 units wide, near -1000, far 1000.
            Matrix o = new OrthogonalCamera(new Vector3(0, 0, -100), new Vector3(), new Vector3(0, 1, 0)).ProjectionMatrix;
            Assert.Equal(0.1f, o.M11, 5);
            Assert.Equal(0.1f, o.M22, 5);
            // M33 = 1 / (near - far) = 1 / -2000, and M43 = near / (near - far) = -1000 / -2000 =
            // 0.5.
            Assert.Equal(1 / -2000f, o.M33, 6);
            Assert.Equal(0.5f, o.M43, 5);
        }

        [Fact]
        public void UnprojectedRayProjectsBackOntoItsPixel()
        {
            var cameras = ObratecGraphics3DExample.MakeCameras(Load());
            cameras.SetCurrentView(ViewType.Default);
            Camera view = cameras.CurrentViewer;
            Vector3 origin = new Vector3(), direction = new Vector3();
            // Pixel (130, 70) on the 200 x 200 view is clip x = 130 / 100 - 1 = 0.3 and clip y = 1
            // - 70 / 100 = 0.3.
            view.UnProjectCoordinates(new Point(130, 70), ref origin, ref direction);
            // The ray starts 10000 view lengths back, so float rounding leaves it within a pixel.
            foreach (float t in new[] { 9990f, 10000f, 10010f })
            {
                // `TransformCoordinate` divides by w, so this gives clip coordinates; the next two
                // lines map them back to pixels.
                Vector3 clip = Vector3.TransformCoordinate(origin + direction * t, view.ViewMatrix * view.ProjectionMatrix);
                Assert.InRange((clip.X + 1) * 100, 129, 131);
                Assert.InRange((1 - clip.Y) * 100, 69, 71);
            }

            var perspective = new PerspectiveCamera(new Vector3(3, 4, -20), new Vector3(1, 0, 0), new Vector3(0, 1, 0));
            perspective.UnProjectCoordinates(new Point(130, 70), ref origin, ref direction);
            // A perspective ray starts at the eye itself, so every point along it projects to the
            // same pixel.
            Near(new Vector3(3, 4, -20), origin);
            // Seven units along the ray, the point is taken into view space. Dividing its x and y
            // by its z and scaling by M11 and M22 is the perspective divide by hand.
            Vector3 seen = Vector3.TransformCoordinate(origin + direction * 7, perspective.ViewMatrix);
            Matrix p = perspective.ProjectionMatrix;
            Assert.Equal(130, (seen.X * p.M11 / seen.Z + 1) * 100, 2);
            Assert.Equal(70, (1 - seen.Y * p.M22 / seen.Z) * 100, 2);
        }

        [Fact]
        public void SceneObjectsAreCreatedSelectedMovedAndBounded()
        {
            // Each line gives a kind, a name and a position, followed by values that depend on the
            // kind.
            Scene scene = Load("box a 10 0 0  2 2 2", "box b 20 0 0  2 2 2", "sphere s 0 9 0  2", "cylinder c 0 0 0  2 2 4",
                "poly d 0 0 0  0 0 0  1 0 0  0 1 0", "text e 0 0 0  Hi", "plane f 0 0 5  1 0 0  3");
            var manager = ObratecGraphics3DExample.CreateObjects(scene, new Device());
            // Objects are created in line order; box, sphere and cylinder all come out as
            // `AutoMesh`.
            Assert.Equal(new[] { "AutoMesh", "AutoMesh", "AutoMesh", "AutoMesh", "PolyObject", "TextMesh", "ClipPlane" },
                Enumerable.Range(0, manager.Count).Select(i => manager[i].GetType().Name));
            Near(new Vector3(10, 0, 0), Center(manager, "a"));
            Near(new Vector3(0, 9, 0), Center(manager, "s"));
            Near(new Vector3(0, 0, 5), Center(manager, "f"));

            IViewObject a = ObratecGraphics3DExample.Find(manager, "a"), b = ObratecGraphics3DExample.Find(manager, "b");
            manager.SelectObjects(new[] { a, b });
            manager.MoveSelectedObjects(new Vector3(0, 1, 0));
            // Rotating the selection leaves a's center at (10, 1, 0), so each object turns in
            // place rather than about the group. The unselected c stays at the origin.
            manager.RotateSelectedObjects(new Vector3(0, 0, 1));
            Near(new Vector3(10, 1, 0), Center(manager, "a"));
            Near(new Vector3(0, 0, 0), Center(manager, "c"));

            Vector3 center;
            float size;
            // With true, only the selected a and b count. Their centers are 10 apart and each 2 x
            // 2 x 2 box reaches √3 beyond its center, so the size is 10 + 2√3 around the midpoint
            // (15, 1, 0).
            Assert.True(manager.GetObjectsArea(out center, out size, true));
            Near(new Vector3(15, 1, 0), center);
            Assert.Equal(10 + 2 * (float)Math.Sqrt(3), size, 4);

            // Deselecting b leaves a selected.
            manager.DeSelectObjects(new[] { b });
            Assert.False(b.Selected);
            Assert.True(a.Selected);
        }

        [Fact]
        public void RemovedAndClearedObjectsLeaveTheSelection()
        {
            var manager = ObratecGraphics3DExample.CreateObjects(Load("box a 10 0 0  2 2 2", "box b 20 0 0  2 2 2"), new Device());
            IViewObject a = ObratecGraphics3DExample.Find(manager, "a"), b = ObratecGraphics3DExample.Find(manager, "b");
            manager.SelectObjects(new[] { a, b });
            manager.Remove(a);
            manager.Clear();
            // After `Remove` and `Clear` the selection holds nothing, so this move changes neither
            // box.
            manager.MoveSelectedObjects(new Vector3(0, 1, 0));
            Near(new Vector3(10, 0, 0), ((ViewableObject)a).CenterInWorld);
            Near(new Vector3(20, 0, 0), ((ViewableObject)b).CenterInWorld);
        }

        [Fact]
        public void AnObjectSelectedTwiceMovesOnce()
        {
            var manager = ObratecGraphics3DExample.CreateObjects(Load("box a 10 0 0  2 2 2"), new Device());
            IViewObject a = ObratecGraphics3DExample.Find(manager, "a");
            manager.SelectObjects(new[] { a });
            // Selecting a again does not add it twice; the move shifts it by 1, not 2.
            manager.SelectObjects(new[] { a });
            manager.MoveSelectedObjects(new Vector3(0, 1, 0));
            Near(new Vector3(10, 1, 0), Center(manager, "a"));
        }

        [Fact]
        public void BoundingSphereOfObjectsAwayFromTheOriginLeavesTheOriginOut()
        {
            var manager = ObratecGraphics3DExample.CreateObjects(Load("box a 10 0 0  2 2 2", "box b 20 0 0  2 2 2"), new Device());
            Vector3 center;
            float radius;
            // With false, every object counts. The center is the midpoint of the two boxes, and
            // the radius is half their distance, 5, plus the half diagonal √3, so the origin lies
            // outside.
            Assert.True(manager.GetBoundingSphere(out center, out radius, false));
            Near(new Vector3(15, 0, 0), center);
            Assert.Equal(5 + (float)Math.Sqrt(3), radius, 4);
        }

        [Fact]
        public void PolyTransformerAndVector3TypeConverter()
        {
            var onPlane = new PolyTransformer(new Obratec.Coordinates.Coord3D(0, 0, 5), new Obratec.Coordinates.Coord3D(1, 0, 0), new Obratec.Coordinates.Coord3D(0, 0, 1));
            // The local z of 2 lands along x, offset by the plane origin (0, 0, 5), giving (2, 0,
            // 5).
            var moved = onPlane.TransformPoint(new Obratec.Coordinates.Coord3D(0, 0, 2));
            Near(new Vector3(2, 0, 5), new Vector3((float)moved.X, (float)moved.Y, (float)moved.Z));

            var converter = new Vector3TypeConverter();
            Near(new Vector3(1.5f, -2, 3), (Vector3)converter.ConvertFrom("1.5, -2, 3"));
            Assert.Equal("1.5, -2, 3", converter.ConvertTo(new Vector3(1.5f, -2, 3), typeof(string)));
            // A string with only two components converts to the zero vector instead of throwing.
            Near(new Vector3(), (Vector3)converter.ConvertFrom("1, 2"));
        }

        [Fact]
        public void BlankTextRendersNothing()
        {
            var device = new Device();
            // Nothing follows the position, so the text is blank.
            var manager = ObratecGraphics3DExample.CreateObjects(Load("text e 0 0 0 "), device);
            manager[0].Render(device);
            Assert.Empty(device.Drawn);
        }

        [Fact]
        public void PickingTogglesTheObjectUnderThePointAndMissesEmptySpace()
        {
            Scene scene = Load("box a 5 0 0  2 2 2", "poly d -5 0 0  -1 -1 0  1 -1 0  1 1 0  -1 1 0", "text e 0 -8 0  Hi",
                "plane f 0 0 10  0 0 1  3");
            var manager = ObratecGraphics3DExample.CreateObjects(scene, new Device());
            var picker = new ObjectPicker(manager);
            // In the front view a pixel is a tenth of a unit: world x = (px - 100) / 10 and world
            // y = (100 - py) / 10.
            Camera view = ObratecGraphics3DExample.MakeCameras(scene).CurrentViewer;
            Func<string> selected = () => string.Join(",", Enumerable.Range(0, manager.Count).Select(i => manager[i]).Where(o => o.Selected).Select(o => o.Name));

            // (150, 100) is (5, 0), the center of box a.
            picker.PickObjectFromPosition(new Point(150, 100), view);
            Assert.Equal("a", selected());
            // (45, 95) is (-5.5, 0.5), inside poly d's corners at ±1 around (-5, 0). (105, 175) is
            // (0.5, -7.5), on the text at y = -8.
            picker.PickObjectFromPosition(new Point(45, 95), view);
            picker.PickObjectFromPosition(new Point(105, 175), view);
            Assert.Equal("a,d,e", selected());
            // Picking a again toggles it off; the other picks stay.
            picker.PickObjectFromPosition(new Point(150, 100), view);
            Assert.Equal("d,e", selected());
            // (125, 125) is (2.5, -2.5), which hits plane f at z = 10.
            picker.PickObjectFromPosition(new Point(125, 125), view);
            Assert.Equal("d,e,f", selected());

            // (190, 10) is (9, 9), where nothing lies, so the selection is unchanged.
            picker.PickObjectFromPosition(new Point(190, 10), view);
            Assert.Equal("d,e,f", selected());
        }

        [Fact]
        public void RenderDrawsEachObjectWithItsMaterialAndLabel()
        {
            var device = new Device();
            var manager = ObratecGraphics3DExample.CreateObjects(
                Load("box a 0 0 0  2 2 2", "poly d 0 0 0  0 0 0  1 0 0  1 1 0  0 1 0", "label a A"), device);
            // Indexes follow object creation: the label line adds no object, so index 1 is the
            // poly.
            IViewObject box = manager[0], poly = manager[1];
            manager.SelectObjects(new[] { box });
            box.Render(device);
            poly.Render(device);
            // The selected box draws in Yellow, its label "A" adds two text draws, and the
            // four-point poly draws as a line strip of three segments in Red.
            Assert.Equal(new[] { "box subset 0 in Yellow", "text subset 0 in White", "text subset 0 in White", "LineStrip from 0, 3 primitives in Red" }, device.Drawn);

            device.Drawn.Clear();
            // A hidden object draws nothing.
            poly.Visible = false;
            poly.Render(device);
            Assert.Empty(device.Drawn);
        }
    }
}
