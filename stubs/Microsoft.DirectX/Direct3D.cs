// Stand-in for Direct3D's device and resources: a plain device that draws nothing and records the draw calls it is sent; vertex buffers keep their arrays, and the geometry helpers compute for real.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace Microsoft.DirectX.Direct3D
{
    public enum Cull { None, Clockwise, CounterClockwise }
    public enum LockFlags { None = 0, NoSystemLock = 0x800 }
    public enum Usage { None = 0 }
    public enum Pool { Default, Managed }
    public enum PrimitiveType { LineStrip, TriangleStrip }
    public enum XFileFormat { Compressed }

    [Flags]
    public enum MeshFlags { Managed = 0x110, OptimizeCompact = 0x1000000, OptimizeVertexCache = 0x4000000 }

    public class Device
    {
        /// <summary>One line for each draw call: what was drawn and the material's diffuse colour.</summary>
        public readonly List<string> Drawn = new List<string>();
        public readonly RenderStates RenderState = new RenderStates();
        public readonly Transforms Transform = new Transforms();
        public Material Material;
        public VertexFormats VertexFormat;

        /// <summary>
        /// Neither event is ever raised by this stub, whereas Direct3D raises them when the device
        /// is lost and when it is reset.
        /// </summary>
        public event EventHandler DeviceLost;
        public event EventHandler DeviceReset;

        /// <summary>
        /// Binds nothing, unlike Direct3D: the buffer and offset are ignored here, as the texture
        /// is on the next line.
        /// </summary>
        public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes) { }

        public void SetTexture(int stage, Texture texture) { }

        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
        {
            Record(string.Format("{0} from {1}, {2} primitives", primitiveType, startVertex, primitiveCount));
        }

        internal void Record(string call)
        {
            Drawn.Add(call + " in " + (Material.Diffuse.IsEmpty ? "an empty material" : Material.Diffuse.Name));
        }
    }

    public class RenderStates
    {
        public bool AntiAliasedLineEnable;
        public Cull CullMode;
        public float DepthBias;
    }

    public class Transforms
    {
        public Matrix World = Matrix.Identity;
    }

    public struct Material
    {
        public Color Ambient, Diffuse, Emissive, Specular;
    }

    public struct ExtendedMaterial
    {
        public Material Material3D;
        public string TextureFilename;
    }

    public class Texture : IDisposable
    {
        internal readonly string FileName;

        internal Texture(string fileName) { FileName = fileName; }

        public void Dispose() { }
    }

    public static class TextureLoader
    {
        /// <summary>
        /// Reads no file: only the name is kept, so a missing or bad image goes unnoticed, where
        /// Direct3D's loader reads the image and throws on failure.
        /// </summary>
        public static Texture FromFile(Device device, string srcFile) { return new Texture(srcFile); }
    }

    public static class CustomVertex
    {
        public struct PositionNormalColored
        {
            public Vector3 Position;
            public Vector3 Normal;
            public int Color;
            public const VertexFormats Format = VertexFormats.Position | VertexFormats.Normal | VertexFormats.Diffuse;
        }
    }

    public struct IntersectInformation
    {
        public int FaceIndex;
        public float U, V, Dist;
    }

    /// <summary>Per-character metrics of a text mesh.</summary>
    public struct GlyphMetricsFloat
    {
    }

    /// <summary>Keeps the array of vertices it is created with; locking hands out that array.</summary>
    public class VertexBuffer : IDisposable
    {
        readonly Array _data;

        public VertexBuffer(Type typeVertexType, int numVerts, Device device, Usage usage, VertexFormats vertexFormat, Pool pool)
        {
            _data = Array.CreateInstance(typeVertexType, numVerts);
        }

        internal VertexBuffer(Array data) { _data = data; }

        public bool Disposed { get; private set; }

        /// <summary>
        /// Offset and flags are ignored and the whole array is handed back, where Direct3D locks
        /// from the given offset.
        /// </summary>
        public Array Lock(int offsetToLock, LockFlags flags) { return _data; }

        public Array Lock(int offsetToLock, Type typeVertex, LockFlags flags, params int[] ranks) { return _data; }

        public GraphicsStream Lock(int offsetToLock, int sizeToLock, LockFlags flags) { return new GraphicsStream(_data); }

        public void Unlock() { }

        public void Dispose() { Disposed = true; }
    }

    public static class Geometry
    {
        /// <summary>The centre is the middle of the box around the positions, the radius the distance to the farthest one.</summary>
        public static float ComputeBoundingSphere(Array points, VertexFormats vertexFormat, out Vector3 center)
        {
            center = new Vector3();
            if (points.Length == 0)
                return 0;
            Vector3 low = Position(points.GetValue(0)), high = low;
            foreach (object point in points)
            {
                Vector3 p = Position(point);
                low = new Vector3(Math.Min(low.X, p.X), Math.Min(low.Y, p.Y), Math.Min(low.Z, p.Z));
                high = new Vector3(Math.Max(high.X, p.X), Math.Max(high.Y, p.Y), Math.Max(high.Z, p.Z));
            }
            // D3DX takes the mean of the positions as the centre, not the box's middle, so for
            // unevenly spread points its centre and radius differ from these.
            center = (low + high) * 0.5f;
            float radius = 0;
            foreach (object point in points)
                radius = Math.Max(radius, (Position(point) - center).Length());
            return radius;
        }

        public static float ComputeBoundingSphere(GraphicsStream pointsFvf, int numVertices, VertexFormats vertexFormat, out Vector3 center)
        {
            Array points = pointsFvf.Data;
            if (numVertices < points.Length)
            {
                points = Array.CreateInstance(points.GetType().GetElementType(), numVertices);
                Array.Copy(pointsFvf.Data, points, numVertices);
            }
            return ComputeBoundingSphere(points, vertexFormat, out center);
        }

        /// <summary>
        /// Whether the ray position + t * direction, t >= 0, meets the triangle (either side); U and V
        /// weigh p1 and p2, Dist is t.
        /// </summary>
        public static bool IntersectTri(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 rayPos, Vector3 rayDir, out IntersectInformation intersectInfo)
        {
            intersectInfo = new IntersectInformation();
            Vector3 edge1 = p1 - p0, edge2 = p2 - p0;
            Vector3 p = Vector3.Cross(rayDir, edge2);
            float det = Vector3.Dot(edge1, p);
            if (Math.Abs(det) < 1e-12f)
                return false;
            Vector3 s = rayPos - p0;
            float u = Vector3.Dot(s, p) / det;
            if (u < 0 || u > 1)
                return false;
            Vector3 q = Vector3.Cross(s, edge1);
            float v = Vector3.Dot(rayDir, q) / det;
            if (v < 0 || u + v > 1)
                return false;
            float t = Vector3.Dot(edge2, q) / det;
            if (t < 0)
                return false;
            intersectInfo.U = u;
            intersectInfo.V = v;
            intersectInfo.Dist = t;
            return true;
        }

        static Vector3 Position(object vertex)
        {
            return vertex is Vector3 ? (Vector3)vertex : ((CustomVertex.PositionNormalColored)vertex).Position;
        }
    }
}
