using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Obratec.Coordinates;
using Obratec.SimpleGraphics3D;

namespace Examples
{
    /// <summary>
    /// <c>Examples obratec graphics3d &lt;scene-file&gt;</c>: the host's part for Obratec.SimpleGraphics3D. It reads
    /// the scene, makes the view objects on the stand-in device and runs the four jobs: cameras, scene management,
    /// picking and rendering.
    /// </summary>
    public static class ObratecGraphics3DExample
    {
        /// <summary>
        /// The one converter serves two purposes: Text formats vectors with it, and Scene.Load
        /// parses the move and rotate values with it.
        /// </summary>
        static readonly TypeConverter Vectors = new Vector3TypeConverter();

        public static int Run(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Examples obratec graphics3d <scene-file>");
                return 2;
            }
            // Loading happens before any job, so a malformed scene file throws out of Run rather
            // than being caught and printed by Job.
            var scene = Scene.Load(args[0]);
            var device = new Device();
            // Set by job 2 and read by jobs 3 and 4; if job 2 throws it stays null and those jobs
            // fail inside Job.
            ObjectManager manager = null;
            // Each job is printed and any exception it raises, as in the PelveTra example.
            PelveTraExample.Job("1 cameras", () => Cameras(scene));
            PelveTraExample.Job("2 scene", () => manager = BuildScene(scene, device));
            PelveTraExample.Job("3 picking", () => Pick(scene, manager));
            PelveTraExample.Job("4 rendering", () => Render(manager, device));
            return 0;
        }

        public static string Text(Vector3 v)
        {
            return (string)Vectors.ConvertTo(v, typeof(string));
        }

        /// <summary>The scene's preset cameras with its view type made current.</summary>
        public static CameraSet MakeCameras(Scene scene)
        {
            // Perspective is set first and the scene's view is made current after it.
            var cameras = new CameraSet();
            cameras.Perspective = scene.Perspective;
            cameras.SetCurrentView(scene.View);
            return cameras;
        }

        static void Cameras(Scene scene)
        {
            var cameras = MakeCameras(scene);
            Console.WriteLine("  {0} presets:", scene.Perspective ? "perspective" : "orthogonal");
            // Prints the eye, target and up vector of the preset for every ViewType value.
            foreach (ViewType type in Enum.GetValues(typeof(ViewType)))
                Console.WriteLine("    {0,-7} eye {1}  target {2}  up {3}", type, Text(cameras[type].EyePosition), Text(cameras[type].TargetPoint), Text(cameras[type].UpVector));
            // The current camera object is kept, so the effects of the set's Zoom and ShiftTarget
            // are printed through it.
            Camera view = cameras.CurrentViewer;
            Console.WriteLine("  current {0}: eye {1}", cameras.CurrentViewerType, Text(view.EyePosition));
            cameras.Zoom(0.5f);
            Console.WriteLine("  Zoom(0.5): eye {0}, ortho zoom {1}, projection M11 {2}", Text(view.EyePosition), view.OrthoZoom, view.ProjectionMatrix.M11);
            cameras.ShiftTarget(new Vector3(1, 0, 0));
            Console.WriteLine("  ShiftTarget(1, 0, 0): target {0}, eye {1}", Text(cameras.TargetPoint), Text(view.EyePosition));
            // Printing the preset before and after SaveView shows whether the zoom and shift were
            // written back into it.
            Console.WriteLine("  preset before SaveView: eye {0}, ortho zoom {1}", Text(cameras[scene.View].EyePosition), cameras[scene.View].OrthoZoom);
            cameras.SaveView();
            Console.WriteLine("  preset after SaveView:  eye {0}, ortho zoom {1}", Text(cameras[scene.View].EyePosition), cameras[scene.View].OrthoZoom);
            foreach (Point point in scene.Picks)
            {
                // UnProjectCoordinates fills origin and direction through the ref parameters.
                Vector3 origin = new Vector3(), direction = new Vector3();
                view.UnProjectCoordinates(point, ref origin, ref direction);
                Console.WriteLine("  UnProjectCoordinates({0}, {1}): origin {2}, direction {3}", point.X, point.Y, Text(origin), Text(direction));
            }

            // A separate camera at z = -50 looking at the origin with y up, independent of the set
            // above.
            var camera = new PerspectiveCamera(new Vector3(0, 0, -50), new Vector3(), new Vector3(0, 1, 0));
            camera.Move(new Vector3(0.1f, 0, 0));
            Console.WriteLine("  PerspectiveCamera.Move(0.1, 0, 0): eye {0}, target {1}", Text(camera.EyePosition), Text(camera.TargetPoint));
            camera.Rotate(new Vector3(0, (float)Math.PI / 2, 0));
            Console.WriteLine("  Rotate(0, pi/2, 0): eye {0}, target {1}", Text(camera.EyePosition), Text(camera.TargetPoint));
            // Quaternion that turns the x axis onto the y axis, applied through Rotate's
            // quaternion overload.
            Quaternion turn = Quaternion3D.RotateArcball(new Vector3(1, 0, 0), new Vector3(0, 1, 0));
            camera.Rotate(turn);
            Console.WriteLine("  arcball (1, 0, 0) to (0, 1, 0) = ({0}, {1}, {2}, {3}); Rotate: eye {4}, up {5}", turn.X, turn.Y, turn.Z, turn.W, Text(camera.EyePosition), Text(camera.UpVector));
        }

        /// <summary>Creates each object of the scene through the manager and places it.</summary>
        public static ObjectManager CreateObjects(Scene scene, Device device)
        {
            var manager = new ObjectManager(device);
            foreach (SceneItem item in scene.Items)
            {
                IViewObject created;
                try
                {
                    // The interfaces are tried in order mesh, plane, text; anything else is cast
                    // to IObject3D and named with the item's name, which in practice is only the
                    // poly model.
                    if (item.Model is IMeshObject)
                        created = manager.CreateViewObject((IMeshObject)item.Model);
                    else if (item.Model is IPlaneObject)
                        created = manager.CreateViewObject((IPlaneObject)item.Model);
                    else if (item.Model is ITextObject)
                        created = manager.CreateViewObject((ITextObject)item.Model);
                    else
                        created = manager.CreateViewObject((IObject3D)item.Model, item.Name);
                }
                catch (Exception e)
                {
                    // A throwing creation only skips this item; the other items are still created.
                    Console.WriteLine("  {0} not created: {1}", item.Name, e.Message);
                    continue;
                }
                // A null result is skipped in the same way, with no position or label applied.
                if (created == null)
                {
                    Console.WriteLine("  {0} not created", item.Name);
                    continue;
                }
                created.MoveTo(item.Position);
                // Items without a label line keep their label object unchanged.
                if (item.Label != null)
                {
                    created.LabelObj.Text = item.Label;
                    created.LabelObj.Visible = true;
                }
            }
            return manager;
        }

        /// <summary>
        /// Linear search that returns the first object with the name, or null when none matches.
        /// </summary>
        public static IViewObject Find(ObjectManager manager, string name)
        {
            for (int i = 0; i < manager.Count; i++)
                if (manager[i].Name == name)
                    return manager[i];
            return null;
        }

        static ObjectManager BuildScene(Scene scene, Device device)
        {
            var manager = CreateObjects(scene, device);
            PrintObjects(manager);
            // Names that match no object are dropped without a message.
            IViewObject[] selection = scene.Selection.Select(name => Find(manager, name)).Where(o => o != null).ToArray();
            manager.SelectObjects(selection);
            Console.WriteLine("  SelectObjects: " + string.Join(", ", selection.Select(o => o.Name)));
            // Moves the selection first, then rotates it.
            manager.MoveSelectedObjects(scene.Move);
            manager.RotateSelectedObjects(scene.Rotate);
            Console.WriteLine("  MoveSelectedObjects({0}), RotateSelectedObjects({1}):", Text(scene.Move), Text(scene.Rotate));
            PrintObjects(manager);
            Vector3 center;
            float radius;
            // The last argument is false here and true in the following call, which the output
            // describes as covering only the selection; each line is printed only when the call
            // returns true.
            if (manager.GetBoundingSphere(out center, out radius, false))
                Console.WriteLine("  GetBoundingSphere: centre {0}, radius {1}", Text(center), radius);
            if (manager.GetObjectsArea(out center, out radius, true))
                Console.WriteLine("  GetObjectsArea of the selection: centre {0}, largest side {1}", Text(center), radius);
            // Clears the selection so that picking in job 3 starts with nothing selected.
            manager.DeSelectObjects();
            // Only plane items are used; each is mapped with its location and normal and the z
            // axis, and the corner (side, side, 0) is traced through that mapping.
            foreach (ScenePlane plane in scene.Items.Select(i => i.Model).OfType<ScenePlane>())
            {
                var onPlane = new PolyTransformer(plane.Location, plane.Normal, new Coord3D(0, 0, 1));
                ICoord3D corner = onPlane.TransformPoint(new Coord3D(plane.SideSize, plane.SideSize, 0));
                Console.WriteLine("  PolyTransformer onto {0}: corner ({1}, {1}, 0) goes to ({2}, {3}, {4})", plane.Name, plane.SideSize, corner.X, corner.Y, corner.Z);
            }
            return manager;
        }

        static void PrintObjects(ObjectManager manager)
        {
            for (int i = 0; i < manager.Count; i++)
            {
                // The cast throws if the manager holds a view object that is not a ViewableObject.
                var o = (ViewableObject)manager[i];
                Console.WriteLine("    {0,-8} {1,-11} selected {2,-5} centre {3}  radius {4}", o.Name, o.GetType().Name, o.Selected, Text(o.CenterInWorld), o.RadiusInWorld);
            }
        }

        static void Pick(Scene scene, ObjectManager manager)
        {
            // New cameras are built from the scene, so the zoom and shift made in job 1 do not
            // affect picking.
            var cameras = MakeCameras(scene);
            var picker = new ObjectPicker(manager);
            foreach (Point point in scene.Picks)
            {
                picker.PickObjectFromPosition(point, cameras.CurrentViewer);
                // Collects the names of every object that is selected after this pick.
                var selected = Enumerable.Range(0, manager.Count).Select(i => manager[i]).Where(o => o.Selected).Select(o => o.Name);
                Console.WriteLine("  PickObjectFromPosition({0}, {1}) in the {2} view: selected now [{3}]", point.X, point.Y, scene.View, string.Join(", ", selected));
            }
        }

        static void Render(ObjectManager manager, Device device)
        {
            // Drawn is cleared before and after each object so that every printed list holds only
            // that object's draw calls.
            device.Drawn.Clear();
            for (int i = 0; i < manager.Count; i++)
            {
                manager[i].Render(device);
                Console.WriteLine("  {0}: {1}", manager[i].Name, string.Join("; ", device.Drawn));
                device.Drawn.Clear();
            }
        }

        /// <summary>
        /// A scene file: one object or setting a line, '#' starts a comment, numbers with a '.' decimal point.
        /// </summary>
        public class Scene
        {
            /// <summary>
            /// Until the file says otherwise: the default view, orthogonal projection, and zero
            /// move and rotate vectors.
            /// </summary>
            public ViewType View = ViewType.Default;
            public bool Perspective;
            public readonly List<SceneItem> Items = new List<SceneItem>();
            public readonly List<Point> Picks = new List<Point>();
            public readonly List<string> Selection = new List<string>();
            public Vector3 Move, Rotate;

            public static Scene Load(string path)
            {
                var scene = new Scene();
                // Directory of the scene file, against which tool model file names are resolved.
                string folder = Path.GetDirectoryName(Path.GetFullPath(path));
                foreach (string raw in File.ReadAllLines(path))
                {
                    // Everything after the first '#' is dropped, and blank or comment-only lines
                    // are skipped.
                    string line = raw.Split('#')[0].Trim();
                    if (line.Length == 0)
                        continue;
                    // A null separator splits on any whitespace, and RemoveEmptyEntries drops
                    // empty words.
                    string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                    string rest = string.Join(" ", w.Skip(1));
                    // Keywords are case-sensitive; only the view name itself is parsed with case
                    // ignored.
                    switch (w[0])
                    {
                        case "view": scene.View = (ViewType)Enum.Parse(typeof(ViewType), w[1], true); break;
                        // Only the exact word "yes" turns perspective on; anything else turns it
                        // off.
                        case "perspective": scene.Perspective = w[1] == "yes"; break;
                        case "pick": scene.Picks.Add(new Point(int.Parse(w[1]), int.Parse(w[2]))); break;
                        case "select": scene.Selection.AddRange(w.Skip(1)); break;
                        case "move": scene.Move = (Vector3)Vectors.ConvertFrom(rest); break;
                        case "rotate": scene.Rotate = (Vector3)Vectors.ConvertFrom(rest); break;
                        // Labels an item declared on an earlier line, with words from the third
                        // onward; First throws when no such item exists.
                        case "label": scene.Items.First(i => i.Name == w[1]).Label = string.Join(" ", w.Skip(2)); break;
                        // Any other first word is taken as an object line.
                        default: scene.Items.Add(SceneItem.Parse(w, folder)); break;
                    }
                }
                return scene;
            }
        }

        /// <summary>
        /// kind name x y z, then: box width height depth | sphere diameter | cylinder diameter1 diameter2 length |
        /// tool x-file | plane nx ny nz halfside | poly x y z ... (one polygon) | text the rest of the line.
        /// </summary>
        public class SceneItem
        {
            public string Name;
            public Vector3 Position;
            public object Model;
            public string Label;

            public static SceneItem Parse(string[] w, string folder)
            {
                // n holds the unbroken run of numbers after the name; for "tool t 0 0 0 drill.x"
                // it is [0, 0, 0], and w[5] is the file.
                float[] n = w.Skip(2).TakeWhile(IsNumber).Select(Number).ToArray();
                var item = new SceneItem { Name = w[1], Position = new Vector3(n[0], n[1], n[2]) };
                switch (w[0])
                {
                    case "box": item.Model = new SceneMesh(w[1], MeshType.Box, n[3], n[4], n[5]); break;
                    case "sphere": item.Model = new SceneMesh(w[1], MeshType.Sphere, n[3], 0, 0); break;
                    case "cylinder": item.Model = new SceneMesh(w[1], MeshType.Cylinder, n[3], n[4], n[5]); break;
                    case "tool": item.Model = new SceneMesh(w[1], MeshType.Tool, 0, 0, 0) { FileName = Path.Combine(folder, w[5]) }; break;
                    case "plane":
                        // For a plane, the three position numbers become its location, the next
                        // three its normal and the seventh its side size; Position is zeroed.
                        item.Model = new ScenePlane { Name = w[1], Location = new Coord3D(n[0], n[1], n[2]), Normal = new Coord3D(n[3], n[4], n[5]), SideSize = n[6] };
                        item.Position = Vector3.Empty;
                        break;
                    // The text starts at the sixth word, right after the three position numbers.
                    case "text": item.Model = new SceneText { Name = w[1], Text = string.Join(" ", w.Skip(5)) }; break;
                    // Every number after the position becomes a vertex coordinate of the polygon.
                    case "poly": item.Model = new SceneObject3D(n.Skip(3).ToArray()); break;
                    default: throw new FormatException("unknown scene line: " + string.Join(" ", w));
                }
                return item;
            }

            static bool IsNumber(string s)
            {
                float f;
                // Invariant culture makes '.' the decimal point whatever the machine's locale.
                return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out f);
            }

            static float Number(string s)
            {
                return float.Parse(s, CultureInfo.InvariantCulture);
            }
        }

        public class SceneMesh : IMeshObject
        {
            public SceneMesh(string name, MeshType type, double x, double y, double z)
            {
                Name = name;
                Type = type;
                // Sphere passes only x; box and cylinder use all three.
                Dimension = new Coord3D(x, y, z);
            }

            public string Name { get; set; }
            public MeshType Type { get; set; }
            public ICoord3D Dimension { get; set; }
            public string FileName { get; set; }
        }

        public class ScenePlane : IPlaneObject
        {
            public string Name { get; set; }
            public ICoord3D Location { get; set; }
            public ICoord3D Normal { get; set; }
            public float SideSize { get; set; }
        }

        /// <summary>One polygon of points given as x y z in turn, each with the polygon's normal.</summary>
        public class SceneObject3D : ArrayList, IObject3D
        {
            public SceneObject3D(float[] xyz)
            {
                var polygon = new ScenePolygon();
                // The condition i + 2 < Length ignores one or two leftover numbers that do not
                // make a full point.
                for (int i = 0; i + 2 < xyz.Length; i += 3)
                    polygon.Add(new ScenePoint { Location = new Coord3D(xyz[i], xyz[i + 1], xyz[i + 2]) });
                Coord3D a = new Coord3D(polygon[0].Location);
                // Combines the edges from the first point to the second and to the third with
                // Coord3D's ^ operator; fewer than three points makes the indexer throw.
                Coord3D normal = (new Coord3D(polygon[1].Location) - a) ^ (new Coord3D(polygon[2].Location) - a);
                normal.Normalize();
                // Every point gets the same normalized normal, so the polygon is flat-shaded.
                foreach (ScenePoint point in polygon)
                    point.Normal = normal;
                Add(polygon);
            }

            /// <summary>
            /// Hides ArrayList's indexer so that callers get typed polygons.
            /// </summary>
            public new IPolygon3D this[int index] { get { return (IPolygon3D)base[index]; } }

            /// <summary>
            /// Parameterless and private; only Clone uses it to build an empty object.
            /// </summary>
            SceneObject3D()
            {
            }

            public object Clone(IPolygon3D[] polygons)
            {
                // The clone holds the polygons that are passed in, not the ones in this object.
                var clone = new SceneObject3D();
                clone.AddRange(polygons);
                return clone;
            }
        }

        public class ScenePolygon : ArrayList, IPolygon3D
        {
            public new INormalPoint3D this[int index] { get { return (INormalPoint3D)base[index]; } }
        }

        public class ScenePoint : INormalPoint3D
        {
            public ICoord3D Location { get; set; }
            public ICoord3D Normal { get; set; }
        }

        public class SceneText : ITextObject
        {
            public string Name { get; set; }
            public string Text { get; set; }
            /// <summary>
            /// A 10-point generic sans-serif font unless a caller sets another.
            /// </summary>
            public Font TextFont { get; set; } = new Font(FontFamily.GenericSansSerif, 10);
        }
    }
}
