/*
 * Sends point clouds, scans and meshes through the export library and checks the result, either by
 * its file text or by reading it back. Inputs are written to new temp paths, as text lines or as
 * binary files built byte by byte in WriteBtx and MeshConvertsToObj. Each reader and exporter
 * picks its format from the file extension. Read goes through the library's own vertex enumerator,
 * so converted files are checked by the same code that reads inputs.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using melvania.DxExport;
using Xunit;

namespace Embedded.Tests
{
    public class FileFormatsTests
    {
        static string Temp(string ext)
        {
            // A new GUID in "N" form (32 hex digits, no hyphens) keeps every path unique, so no
            // two tests share a file; the file itself is not created here.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ext);
        }

        static string WriteText(string ext, params string[] lines)
        {
            string path = Temp(ext);
            File.WriteAllLines(path, lines);
            return path;
        }

        // The points a reader of the code's own gives for a file, as x y z; Attr holds their attributes (intensity, or colour 0xRRGGBB).
        static float[][] Read(string file)
        {
            int[] attr;
            return Read(file, out attr);
        }

        static float[][] Read(string file, out int[] attr)
        {
            // The format comes from the extension, so any path passed in must keep its extension.
            IVertexEnumerator ive = Ver3AEnum.CreateInstance(file, PtbExporter.FormatFromFileName(file), null, 1);
            var pts = new System.Collections.Generic.List<float[]>();
            var a = new System.Collections.Generic.List<int>();
            ive.Reset();
            while (ive.MoveNext())
            {
                // Wrapping a plain FPoint in an FPointA lets the loop treat every reader's points
                // the same way.
                FPointA p = ive.Current is FPointA ? (FPointA)ive.Current : new FPointA { Point = (FPoint)ive.Current };
                pts.Add(new[] { p.X, p.Y, p.Z });
                // Colour is kept whole; otherwise the intensity is the upper 16 bits of the
                // attribute, e.g. an A of 0x28000000 gives 10240.
                a.Add(p.HasRGB ? p.RGB : p.A >> 16);
            }
            attr = a.ToArray();
            return pts.ToArray();
        }

        // A BTX v3 file of one section: ncoil coils of the given points (x, y, z, amplitude), 20 bytes a point, identity matrix.
        static string WriteBtx(int[][][] coils)
        {
            string path = Temp(".btx");
            // The section header records a single count of points per coil, taken from the first
            // coil, so the coils are given equal lengths.
            int npt = coils[0].Length;
            using (var bw = new BinaryWriter(File.Create(path)))
            {
                var h = new int[16];
                // h[2] counts only points with a nonzero coordinate: in BtxConvertsToPtx three of
                // the four points count, since {0,0,0,0} does not.
                h[0] = 0x3585442; h[1] = 1; h[2] = coils.Sum(c => c.Count(p => p[0] != 0 || p[1] != 0 || p[2] != 0));
                // The point size, 20, goes in the low byte and the amplitude's byte offset, 16, in
                // the next byte, matching the point layout written below.
                h[12] = 20 | (16 << 8);
                foreach (int v in h) bw.Write(v);
                // Sixteen doubles with 1 at indices 0, 5, 10 and 15 form the 4x4 identity matrix.
                for (int i = 0; i < 16; i++) bw.Write(i % 5 == 0 ? 1.0 : 0.0);
                // The 64 bytes of ints and 128 bytes of matrix leave 64 bytes of padding, so the
                // file header fills 256 bytes before the section header starts.
                bw.Write(new byte[256 - 64 - 128]);
                var s = new int[16];
                // The section header repeats the point count, then gives the number of coils and
                // the number of points per coil.
                s[2] = h[2]; s[5] = 1; s[6] = coils.Length; s[7] = npt;
                foreach (int v in s) bw.Write(v);
                foreach (var coil in coils)
                    foreach (var p in coil)
                    {
                        // Each point is three ints, a flag that is 1 only when the amplitude is
                        // nonzero, the amplitude as a short and two zero bytes: 4+4+4+4+2+2 = 20
                        // bytes.
                        bw.Write(p[0]); bw.Write(p[1]); bw.Write(p[2]); bw.Write(p[3] != 0 ? 1 : 0);
                        bw.Write((short)p[3]); bw.Write((short)0);
                    }
            }
            return path;
        }

        [Fact]
        public void PtsToPtbToXyzKeepsThePoints()
        {
            string pts = WriteText(".pts", "2", "1000000 2000000 -300000 0", "-500 1200 700 100");
            string ptb = Temp(".ptb"), xyz = Temp(".xyz");
            Assert.True(PtbExporter.Export(pts, ptb));
            Assert.True(PtbExporter.Export(ptb, xyz));
            string[] lines = File.ReadAllLines(xyz);
            // The coordinates come back with six decimals, and the intensity column is dropped.
            Assert.Equal(new[] { "1000000.000000 2000000.000000 -300000.000000", "-500.000000 1200.000000 700.000000" }, lines);
        }

        [Fact]
        public void TextReadersTakeTheirFormats()
        {
            var expected = new[] { 1f, 2f, 3f };
            Assert.Equal(expected, Read(WriteText(".xyz", "# comment", "1 2 3")).Single());
            Assert.Equal(expected, Read(WriteText(".xya", "1 2 3 10 20 30")).Single());
            Assert.Equal(expected, Read(WriteText(".mns", "1", "1\t2\t3\t40")).Single());
            Assert.Equal(expected, Read(WriteText(".vx", "# a", "# b", "1 2 3 0.5 0.5 0.5")).Single());
            // DXF group codes 10, 20 and 30 carry the x, y and z of the POINT.
            Assert.Equal(expected, Read(WriteText(".dxf", "0", "POINT", "8", "1", "10", "1", "20", "2", "30", "3", "0", "EOF")).Single());
        }

        // A pts line with colour (x y z intensity r g b), and an xyz file with a comment line
        // and blank lines among its points.
        [Fact]
        public void TextReadersTakeColourFieldsAndBlankLines()
        {
            Assert.Equal(new[] { 1f, 2f, 3f }, Read(WriteText(".pts", "1", "1 2 3 0 10 20 30")).Single());
            // The blank lines and the comment line are skipped, so 4 5 6 is the second point.
            Assert.Equal(new[] { 4f, 5f, 6f }, Read(WriteText(".xyz", "1 2 3", "", "# comment", "4 5 6", ""))[1]);
        }

        [Fact]
        public void ColoursSurviveAColourPtb()
        {
            string ptb = Temp(".ptb"), xya = Temp(".xya");
            Assert.True(PtbExporter.Export(WriteText(".xya", "100 200 300 10 20 30", "400 500 600 200 100 0"), ptb));
            Assert.True(PtbExporter.Export(ptb, xya));
            // The RGB values survive as integers after the coordinates.
            Assert.Equal(new[] { "100.000000 200.000000 300.000000 10 20 30", "400.000000 500.000000 600.000000 200 100 0" }, File.ReadAllLines(xya));
        }

        [Fact]
        public void FormatComesFromTheExtensionInAnyCase()
        {
            Assert.Equal(PtsExportFormat.PTB, PtbExporter.FormatFromFileName("Scan.PTB"));
            Assert.Equal(PtsExportFormat.XYZRGB, PtbExporter.FormatFromFileName("scan.Xya"));
            Assert.Equal(PtsExportFormat.BTXV2, PtbExporter.FormatFromFileName("scan.btxV2"));
            Assert.Equal(PtsExportFormat.UNKNOWN, PtbExporter.FormatFromFileName("scan.foo"));
            // An unknown extension makes the export fail.
            Assert.False(PtbExporter.Export(WriteText(".pts", "1", "1 2 3 0"), Temp(".foo")));
            // A format that is only read makes no file.
            string btx = Temp(".btx");
            Assert.False(PtbExporter.Export(WriteText(".pts", "1", "1 2 3 0"), btx));
            Assert.False(File.Exists(btx));
            // The source path was never written, so the export has nothing to read and fails.
            Assert.False(PtbExporter.Export(Temp(".pts"), Temp(".xyz")));
        }

        [Fact]
        public void ShortPtsLineIsSkipped()
        {
            string pts = WriteText(".pts", "3", "100 200 300 0", "100 200", "400 500 600 0");
            string xyz = Temp(".xyz");
            Assert.True(PtbExporter.Export(pts, xyz));
            // The header asks for three points, but "100 200" has only two fields and is dropped,
            // which leaves two output lines.
            Assert.Equal(2, File.ReadAllLines(xyz).Length);
        }

        [Fact]
        public void BtxConvertsToPtx()
        {
            string btx = WriteBtx(new[] {
                new[] { new[] { 1000000, 0, 0, 32767 }, new[] { 0, 0, 0, 0 } },
                new[] { new[] { 0, 2000000, 0, 100 }, new[] { 0, 0, 3000000, 100 } } });
            string ptx = Temp(".ptx");
            // The 1e-6 scale turns 1000000 into 1.00000 in the output.
            SavePTX.ConvertFromBTX(ptx, btx, null, 1e-6, 20000, 0);
            string[] lines = File.ReadAllLines(ptx);
            // Both counts match the two coils of two points each.
            Assert.Equal("2", lines[0].Trim());
            Assert.Equal("2", lines[1]);
            // After the ten header lines, each point keeps its slot and the zero point is written
            // as 0 0 0 0; at four decimals, amplitude 32767 gives 0.9999 and 100 gives 0.0000.
            Assert.Equal(new[] { "1.00000 0.00000 0.00000 0.9999", "0 0 0 0", "0.00000 2.00000 0.00000 0.0000", "0.00000 0.00000 3.00000 0.0000" },
                lines.Skip(10));
            // Reading the file back gives three points, so the reader skips the zero point.
            Assert.Equal(3, Read(ptx).Length);
        }

        [Fact]
        public void BtxConvertsToTzsThroughTheSceneLibrary()
        {
            string btx = WriteBtx(new[] { new[] { new[] { 1000000, 0, 0, 32767 }, new[] { 0, 2000000, 0, 100 } } });
            string tzs = Temp(".tzs");
            SavePTX.ConvertFromBTX(tzs, btx, null, 1e-6, 20000, 0);
            string[] lines = File.ReadAllLines(tzs);
            Assert.Equal("TZS 1 2 100 1 1", lines[0]);
            // The points come out in reverse order of the coil, with the second point first.
            Assert.Equal(new[] { "0.000000 2.000000 0.000000 0", "1.000000 0.000000 0.000000 65532" }, lines.Skip(1));
        }

        // BTXFile.ExportBTX to the V3 HDR layout keeps each point's amplitude at byte 16, where its header puts it.
        [Fact]
        public void BtxExportedAsHdrKeepsTheAmplitude()
        {
            string btx = WriteBtx(new[] { new[] { new[] { 1000000, 0, 0, 800 }, new[] { 0, 2000000, 0, 100 } } });
            string hdr = Temp(".btx");
            BTXFile f = new BTXFile(btx);
            Assert.True(f.ExportBTX(hdr, BTXFormat.V3_HDR, new ColorFromAmp(), 1, null));
            ReadBTX r = new ReadBTX(hdr, ReadBTX.READBTX_AMP);
            Assert.True(r.StartNewSect());
            int[,] coil = r.ReadCoil();
            r.Close();
            // The HDR amplitude is the square of the source amplitude divided by 0.8192, rounded:
            // 800 gives 640000 / 0.8192 = 781250, and 100 gives 12207.
            Assert.Equal(new[] { (int)(800 * 800 / 0.8192 + 0.5), (int)(100 * 100 / 0.8192 + 0.5) }, new[] { coil[0, 4], coil[1, 4] });
        }

        [Fact]
        public void MeshConvertsToObj()
        {
            string msh = Temp(".msh");
            using (var bw = new BinaryWriter(File.Create(msh)))
            {
                foreach (int v in new[] { 0x348534D, 0x808080, 1, 2, 3 }) bw.Write(v);
                // These are three vertices, each written as x, y and z floats.
                foreach (float f in new[] { 0f, 0f, 0f, 1000f, 0f, 0f, 0f, 2000f, 0f }) bw.Write(f);
                foreach (int v in new[] { 1, 0, 1, 2, 0, 1 }) bw.Write(v);
                foreach (int v in new[] { 1, 1, 3, 0xFF0000, 0x00FF00, 0x0000FF }) bw.Write(v);
            }
            string obj = Temp(".obj");
            // GetScale for OBJ turns 1000 into 1, as the expected vertices show.
            MeshConverter.Save(msh, obj, MeshType.OBJ, MeshConverter.GetScale(MeshType.OBJ), true);
            // The first line is skipped; each vertex carries its colour as bytes from 0 to 255, so
            // 0xFF0000 gives 255 0 0, and the face numbers its vertices from 1.
            Assert.Equal(new[] { "v 0 0 0 255 0 0", "v 1 0 0 0 255 0", "v 0 2 0 0 0 255", "# 3 verticies", "f 1 3 2" },
                File.ReadAllLines(obj).Skip(1));
        }

        [Fact]
        public void PtbToPldAndBack()
        {
            // pts2pld numbers only regions of at least 1000 points, so the cloud is a 32 x 32 grid in one region.
            var lines = new[] { "1024" }.Concat(Enumerable.Range(0, 1024).Select(i =>
                string.Format(CultureInfo.InvariantCulture, "{0} {1} 510000 0", 10000 + 2000 * (i % 32), 20000 + 2000 * (i / 32)))).ToArray();
            string ptb = Temp(".ptb"), pld = Temp(".pld");
            Assert.True(PtbExporter.Export(WriteText(".pts", lines), ptb));
            new pts2pld.PointsFrag(ptb, 12, 0).ConvertAndSave(pld, 2, 1e6);
            int[] intensity;
            // Sorting both sides compares the points without regard to their order.
            var back = Read(pld, out intensity).Select(p => string.Join(" ", p)).OrderBy(s => s);
            // Each pts line loses its trailing " 0" intensity, so for i = 33 the line "12000 22000
            // 510000 0" becomes "12000 22000 510000", which must match the floats read back and
            // joined.
            var sent = lines.Skip(1).Select(l => l.Substring(0, l.Length - 2)).OrderBy(s => s);
            Assert.Equal(sent, back);
            // Intensity 0 of the pts file is 10240; 12 amplitude bits keep it within 1%.
            Assert.All(intensity, a => Assert.InRange(a, 10140, 10340));
        }
    }
}
