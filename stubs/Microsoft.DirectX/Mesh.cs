// Stand-in for Direct3D's Mesh: triangles in model space (boxes, spheres and cylinders built from their sizes, text as one flat cell a character, X files in text form) that picking intersects for real; drawing only records the call.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.DirectX.Direct3D
{
    public class MeshOptions
    {
        public MeshFlags Value;
    }

    public class Mesh : IDisposable
    {
        readonly Device _device;
        readonly string _kind;
        readonly Vector3[] _positions;
        readonly int[] _indices;

        Mesh(Device device, string kind, List<Vector3> positions, List<int> indices, VertexFormats format, MeshFlags options)
        {
            _device = device;
            _kind = kind;
            _positions = positions.ToArray();
            _indices = indices.ToArray();
            VertexFormat = format;
            Options = new MeshOptions { Value = options };
        }

        public VertexFormats VertexFormat { get; private set; }
        public MeshOptions Options { get; private set; }
        public bool Disposed { get; private set; }
        public int NumberVertices { get { return _positions.Length; } }
        public int NumberFaces { get { return _indices.Length / 3; } }

        /// <summary>A new wrapper each call over the mesh's positions.</summary>
        public VertexBuffer VertexBuffer { get { return new VertexBuffer(_positions); } }

        /// <summary>Centred on the origin, width along x, height along y, depth along z.</summary>
        public static Mesh Box(Device device, float width, float height, float depth)
        {
            CheckSizes(width, height, depth);
            // Only the 8 shared corners, so NumberVertices is 8, where D3DX's box has 24, four for
            // each face, to give each face its own normals; both have 12 faces.
            var positions = new List<Vector3>();
            for (int i = 0; i < 8; i++)
                positions.Add(new Vector3(((i & 1) - 0.5f) * width, ((i >> 1 & 1) - 0.5f) * height, ((i >> 2 & 1) - 0.5f) * depth));
            var indices = new List<int>();
            foreach (int[] q in new[] { new[] { 0, 2, 6, 4 }, new[] { 1, 3, 7, 5 }, new[] { 0, 1, 5, 4 }, new[] { 2, 3, 7, 6 }, new[] { 0, 1, 3, 2 }, new[] { 4, 5, 7, 6 } })
            {
                AddTriangle(indices, q[0], q[1], q[2]);
                AddTriangle(indices, q[0], q[2], q[3]);
            }
            return new Mesh(device, "box", positions, indices, VertexFormats.Position | VertexFormats.Normal, MeshFlags.Managed);
        }

        /// <summary>Centred on the origin, its poles on the z axis.</summary>
        public static Mesh Sphere(Device device, float radius, int slices, int stacks)
        {
            CheckSizes(radius, slices - 2, stacks - 1);
            var radii = new float[stacks + 1];
            var zs = new float[stacks + 1];
            for (int i = 0; i <= stacks; i++)
            {
                double angle = Math.PI * i / stacks;
                radii[i] = i == 0 || i == stacks ? 0 : (float)(radius * Math.Sin(angle));
                zs[i] = (float)(-radius * Math.Cos(angle));
            }
            return Lathe(device, "sphere", radii, zs, slices);
        }

        /// <summary>Along the z axis, centred on the origin: radius1 at -length/2, radius2 at +length/2, both ends closed.</summary>
        public static Mesh Cylinder(Device device, float radius1, float radius2, float length, int slices, int stacks)
        {
            CheckSizes(Math.Max(radius1, radius2) * length, slices - 2, stacks);
            // The end caps reuse the first and last side rings and add one centre point each
            // (radius 0 at index 0 and at stacks + 2), so the caps have no vertices of their own
            // as they do in D3DX.
            var radii = new float[stacks + 3];
            var zs = new float[stacks + 3];
            for (int i = 0; i <= stacks; i++)
            {
                radii[i + 1] = radius1 + (radius2 - radius1) * i / stacks;
                zs[i + 1] = -length / 2 + length * i / stacks;
            }
            zs[0] = -length / 2;
            zs[stacks + 2] = length / 2;
            return Lathe(device, "cylinder", radii, zs, slices);
        }

        public static Mesh TextFromFont(Device device, Font font, string text, float deviation, float extrusion)
        {
            GlyphMetricsFloat[] glyphs;
            return TextFromFont(device, font, text, deviation, extrusion, out glyphs);
        }

        /// <summary>Each character that is not blank is a flat cell 0.6 wide and 1 high at z = 0, on the x axis from the origin.</summary>
        public static Mesh TextFromFont(Device device, Font font, string text, float deviation, float extrusion, out GlyphMetricsFloat[] glyphMetrics)
        {
            // Font, deviation and extrusion are ignored and the metrics stay at their defaults,
            // where D3DX builds the font's glyph outlines, extruded to the given depth.
            glyphMetrics = new GlyphMetricsFloat[text.Length];
            var positions = new List<Vector3>();
            var indices = new List<int>();
            for (int i = 0; i < text.Length; i++)
            {
                if (char.IsWhiteSpace(text[i]))
                    continue;
                int first = positions.Count;
                positions.Add(new Vector3(0.6f * i, 0, 0));
                positions.Add(new Vector3(0.6f * i + 0.6f, 0, 0));
                positions.Add(new Vector3(0.6f * i + 0.6f, 1, 0));
                positions.Add(new Vector3(0.6f * i, 1, 0));
                AddTriangle(indices, first, first + 1, first + 2);
                AddTriangle(indices, first, first + 2, first + 3);
            }
            return new Mesh(device, "text", positions, indices, VertexFormats.Position | VertexFormats.Normal, MeshFlags.Managed);
        }

        /// <summary>
        /// Reads the first Mesh of an X file in text form: the vertex count, the x;y;z; of each vertex,
        /// the face count and each face as n;i1,...,in; (made into a fan of triangles). One white material.
        /// </summary>
        public static Mesh FromFile(string filename, MeshFlags options, Device device, out GraphicsStream adjacency, out ExtendedMaterial[] materials)
        {
            string text = File.ReadAllText(filename);
            Match header = Regex.Match(text, @"\bMesh\b[^{]*\{");
            if (!header.Success)
                throw new DirectXException("No mesh in " + filename);
            var numbers = new List<float>();
            foreach (Match m in Regex.Matches(text.Substring(header.Index + header.Length), @"[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?"))
                numbers.Add(float.Parse(m.Value, CultureInfo.InvariantCulture));
            int at = 0;
            var positions = new List<Vector3>();
            var indices = new List<int>();
            try
            {
                int vertices = (int)numbers[at++];
                for (int i = 0; i < vertices; i++, at += 3)
                    positions.Add(new Vector3(numbers[at], numbers[at + 1], numbers[at + 2]));
                int faces = (int)numbers[at++];
                for (int f = 0; f < faces; f++)
                {
                    int corners = (int)numbers[at++];
                    for (int k = 1; k + 1 < corners; k++)
                        AddTriangle(indices, (int)numbers[at], (int)numbers[at + k], (int)numbers[at + k + 1]);
                    at += corners;
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                throw new DirectXException("Mesh cut short in " + filename);
            }
            var mesh = new Mesh(device, Path.GetFileName(filename), positions, indices, VertexFormats.Position, options);
            var adjacent = new int[mesh.NumberFaces * 3];
            mesh.GenerateAdjacency(0, adjacent);
            adjacency = new GraphicsStream(adjacent);
            // Any materials and textures in the file are passed over in favour of this one.
            var material = new ExtendedMaterial();
            material.Material3D.Ambient = material.Material3D.Diffuse = Color.White;
            materials = new[] { material };
            return mesh;
        }

        /// <summary>Writes the mesh in the text form that FromFile reads.</summary>
        public void Save(Stream stream, int[] adjacency, ExtendedMaterial[] materials, XFileFormat format)
        {
            // Always text: adjacency, materials and format are ignored, though Compressed asks
            // Direct3D for a compressed binary file.
            var writer = new StreamWriter(stream, new UTF8Encoding(false), 1024, true);
            writer.WriteLine("xof 0303txt 0032");
            writer.WriteLine("Mesh {");
            writer.WriteLine(" {0};", _positions.Length);
            foreach (Vector3 p in _positions)
                writer.WriteLine(string.Format(CultureInfo.InvariantCulture, " {0};{1};{2};,", p.X, p.Y, p.Z));
            writer.WriteLine(" {0};", NumberFaces);
            for (int f = 0; f < NumberFaces; f++)
                writer.WriteLine(" 3;{0},{1},{2};,", _indices[3 * f], _indices[3 * f + 1], _indices[3 * f + 2]);
            writer.WriteLine("}");
            writer.Flush();
        }

        /// <summary>For each edge of each face, the face that shares it (corners within epsilon), or -1.</summary>
        public void GenerateAdjacency(float epsilon, int[] adjacency)
        {
            for (int f = 0; f < NumberFaces; f++)
                for (int e = 0; e < 3; e++)
                {
                    adjacency[3 * f + e] = -1;
                    Vector3 a = _positions[_indices[3 * f + e]], b = _positions[_indices[3 * f + (e + 1) % 3]];
                    for (int g = 0; g < NumberFaces && adjacency[3 * f + e] < 0; g++)
                        for (int k = 0; g != f && k < 3; k++)
                        {
                            Vector3 c = _positions[_indices[3 * g + k]], d = _positions[_indices[3 * g + (k + 1) % 3]];
                            if (((a - d).Length() <= epsilon && (b - c).Length() <= epsilon) || ((a - c).Length() <= epsilon && (b - d).Length() <= epsilon))
                                adjacency[3 * f + e] = g;
                        }
                }
        }

        public Mesh Clone(MeshFlags options, VertexFormats vertexFormat, Device device)
        {
            return new Mesh(device, _kind, new List<Vector3>(_positions), new List<int>(_indices), vertexFormat, options);
        }

        public Mesh Optimize(MeshFlags flags, GraphicsStream adjacencyIn)
        {
            // Flags and adjacency are ignored: the copy keeps this mesh's order and options, with
            // no faces or vertices reordered as Direct3D's optimizer would.
            return Clone(Options.Value, VertexFormat, _device);
        }

        /// <summary>
        /// Neither call changes anything: there is no reordering here, and no normals are kept for
        /// ComputeNormals to fill.
        /// </summary>
        public void OptimizeInPlace(MeshFlags flags, GraphicsStream adjacencyIn) { }

        public void ComputeNormals() { }

        public void DrawSubset(int attributeId)
        {
            // Every subset id records the same call, since the mesh keeps no attribute table.
            _device.Record(string.Format("{0} subset {1}", _kind, attributeId));
        }

        public bool Intersect(Vector3 rayPos, Vector3 rayDir)
        {
            IntersectInformation closestHit;
            return Intersect(rayPos, rayDir, out closestHit);
        }

        /// <summary>The nearest face that the ray meets, in model space.</summary>
        public bool Intersect(Vector3 rayPos, Vector3 rayDir, out IntersectInformation closestHit)
        {
            closestHit = new IntersectInformation { Dist = float.MaxValue };
            for (int f = 0; f < NumberFaces; f++)
            {
                IntersectInformation hit;
                if (Geometry.IntersectTri(_positions[_indices[3 * f]], _positions[_indices[3 * f + 1]], _positions[_indices[3 * f + 2]], rayPos, rayDir, out hit)
                    && hit.Dist < closestHit.Dist)
                {
                    hit.FaceIndex = f;
                    closestHit = hit;
                }
            }
            return closestHit.Dist < float.MaxValue;
        }

        public void Dispose() { Disposed = true; }

        /// <summary>Rings about the z axis, one for each radius at its z (a zero radius is a single point), joined in turn.</summary>
        static Mesh Lathe(Device device, string kind, float[] radii, float[] zs, int slices)
        {
            var positions = new List<Vector3>();
            var indices = new List<int>();
            var first = new int[radii.Length];
            for (int k = 0; k < radii.Length; k++)
            {
                first[k] = positions.Count;
                for (int j = 0; j < (radii[k] == 0 ? 1 : slices); j++)
                {
                    double angle = 2 * Math.PI * j / slices;
                    positions.Add(new Vector3((float)(radii[k] * Math.Cos(angle)), (float)(radii[k] * Math.Sin(angle)), zs[k]));
                }
                for (int j = 0; k > 0 && j < slices; j++)
                {
                    int a0 = RingIndex(k - 1, j), a1 = RingIndex(k - 1, j + 1);
                    int b0 = RingIndex(k, j), b1 = RingIndex(k, j + 1);
                    AddTriangle(indices, a0, a1, b1);
                    AddTriangle(indices, a0, b1, b0);
                }
            }
            return new Mesh(device, kind, positions, indices, VertexFormats.Position | VertexFormats.Normal, MeshFlags.Managed);

            int RingIndex(int ring, int slice)
            {
                return first[ring] + (radii[ring] == 0 ? 0 : slice % slices);
            }
        }

        static void AddTriangle(List<int> indices, int a, int b, int c)
        {
            if (a != b && b != c && a != c)
                indices.AddRange(new[] { a, b, c });
        }

        /// <summary>A size that is not positive is an invalid call.</summary>
        static void CheckSizes(params float[] sizes)
        {
            foreach (float size in sizes)
                if (!(size > 0))
                    throw new DirectXException("Invalid call: sizes must be positive");
        }
    }
}
