/*
 * Converts one input file into another format for the export, btx2ptx, mesh and pld jobs, then
 * reads the output back through ShowPoints. ShowPoints prints the point count and the first points
 * when a vertex reader accepts the file. Otherwise it prints the file's size and, for text, its
 * first lines.
 */
using System;
using System.IO;
using System.Linq;
using melvania.DxExport;

namespace Examples
{
    // 006_melvania's file formats: each job converts <input> into <output>, then reads the output back.
    public static partial class MelvaniaExample
    {
        static int RunFileFormats(string job, string[] args)
        {
            // Exactly an input and an output must follow the job name; otherwise the usage is
            // printed and 2 returned.
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: Examples melvania " + job + " <input> <output>");
                return 2;
            }
            switch (job)
            {
                case "export": return Export(args[1], args[2]);
                case "btx2ptx": return BtxToPtx(args[1], args[2]);
                case "mesh": return Mesh(args[1], args[2]);
                // Only pld reaches default, since Run sends just the four names here.
                default: return Pld(args[1], args[2]);
            }
        }

        static int Export(string input, string output)
        {
            // Only export reports success. The other jobs return 0 whenever no exception is
            // thrown.
            bool ok = PtbExporter.Export(input, output);
            Console.WriteLine("export {0} -> {1}: {2}", input, output, ok);
            ShowPoints(output);
            return ok ? 0 : 1;
        }

        static int BtxToPtx(string input, string output)
        {
            // The output path comes before the input path in this call.
            SavePTX.ConvertFromBTX(output, input, null, 1e-6, 20000, 0);
            Console.WriteLine("btx2ptx {0} -> {1} (metres, amplitude 0..1)", input, output);
            ShowPoints(output);
            return 0;
        }

        static int Mesh(string input, string output)
        {
            // The output's extension chooses the format. ".msh", in any case, saves as PLAIN; any
            // other extension goes through ExportMeshFromFile with the IV scale.
            bool plain = Path.GetExtension(output).ToLowerInvariant() == ".msh";
            if (plain)
                MeshConverter.Save(input, output, MeshType.PLAIN, MeshConverter.GetScale(MeshType.PLAIN), false);
            else
                MeshConverter.ExportMeshFromFile.Save(input, output, MeshConverter.GetScale(MeshType.IV), true);
            Console.WriteLine("mesh {0} -> {1}", input, output);
            ShowPoints(output);
            return 0;
        }

        static int Pld(string input, string output)
        {
            new pts2pld.PointsFrag(input, 12, 0).ConvertAndSave(output, 2, 1e6);
            Console.WriteLine("pld {0} -> {1}", input, output);
            ShowPoints(output);
            return 0;
        }

        // The output's points through Ver3AEnum.CreateInstance; where no reader takes it, its size and, for text, its first lines.
        static void ShowPoints(string file)
        {
            if (!File.Exists(file))
            {
                Console.WriteLine("  {0} was not written", file);
                return;
            }
            // The reader is chosen from the file name's format. A null result means no reader
            // accepts the file.
            IVertexEnumerator ive = Ver3AEnum.CreateInstance(file, PtbExporter.FormatFromFileName(file), null, 1);
            if (ive == null)
            {
                // A zero byte in the first 512 bytes marks the file as binary, so only text files
                // have their first six lines printed. The size is printed either way.
                if (!File.ReadAllBytes(file).Take(512).Contains((byte)0))
                    foreach (string line in File.ReadLines(file).Take(6))
                        Console.WriteLine("  | " + line);
                Console.WriteLine("  {0} bytes", new FileInfo(file).Length);
                return;
            }
            Console.WriteLine("  {0} points read back{1}", ive.Count, ive.HasRGB ? " (with colour)" : "");
            // Reset comes before reading, so at most three points are printed from the start.
            ive.Reset();
            for (int i = 0; i < 3 && ive.MoveNext(); i++)
            {
                if (ive.Current is FPointA)
                {
                    var p = (FPointA)ive.Current;
                    // Without RGB the printed intensity is A shifted right 16 bits: A = 65536
                    // prints 1.
                    Console.WriteLine("  {0} {1} {2} {3}", p.X, p.Y, p.Z, p.HasRGB ? string.Format("rgb {0} {1} {2}", p.R, p.G, p.B) : "intensity " + (p.A >> 16));
                }
                else
                {
                    // Any point that is not an FPointA is cast to FPoint, so the reader must yield
                    // one of these two types.
                    var p = (FPoint)ive.Current;
                    Console.WriteLine("  {0} {1} {2}", p.X, p.Y, p.Z);
                }
            }
        }
    }
}
