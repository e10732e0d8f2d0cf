using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using melvania.CorrLib;
using melvania.lib.RelPRV;
using melvania.processing.markers.align;
using melvania.processing.markers.io;
using melvania.processing.mflib.common;
using melvania.processing.mflib.project;
using melvania.processing.mflib.readc3d;
using melvania.processing.mflib.resolve;
using melvania.processing.mflib.work;
using norlania.lib.math;
using norlania.lib.math.geom;
using Examples;
using Xunit;

namespace Embedded.Tests
{
    [Collection("melvania board")]
    public class ProcessingTests
    {
        static string Example(string name)
        {
            string d = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(d, "examples", "melvania")))
                d = Path.GetDirectoryName(d);
            return Path.Combine(d, "examples", "melvania", name);
        }

        // Job 6: the configuration's frequencies resolve a target's phases to its distance; a
        // corrector turns a phase point into its distance; the deflector gives the ray's point.
        [Fact]
        public void CorrectionsOfAConfiguration()
        {
            RelPrvContentS prv = new RelPrvContentS(Example("processing.zendenix"));
            prv.Config = prv.DefaultConfigName;
            RayInfoEx ri = new RayInfoEx(prv.GetConfiguration(prv.Config));
            Assert.Equal(2, ri.NFreqs());

            MFResolver res = ri.GetResolver();
            int[] phases = new int[2];
            for (int i = 0; i < 2; i++)
                phases[i] = (int)(uint)((ulong)(12345678L * 4294967296L / ri.GetWaveLength(i)) & 0xFFFFFFFF);
            Assert.InRange(res.GetSyntPhase(phases, 0.5) * res.LAmb, 12345678 - 1000, 12345678 + 1000);

            AmpDistPT ad = new CorrLibProvider(prv).GetCorrector(0).Convert(new PhasePT(0, 1));
            Assert.Equal(5000, ad.Dist / ri.GetWaveLength(0) * 20000, 0);
            Assert.Equal(1, ad.Amp, 6);

            VD3 p;
            ri.Deflector.GetSinglePoint(0, 1 << 28, 10000000, out p);
            Assert.Equal(10000000, Math.Sqrt(p.Dist2(VD3.Zero)), 0);
        }

        // Job 4 on a scan that shares only two markers with the base: no transform can be fitted,
        // and the run still ends and writes its marker file, which holds none.
        [Fact]
        public void MarkersSharingTooFewNamesWithTheBase_AreNotAligned()
        {
            string scan = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".mrk");
            string outFile = Path.ChangeExtension(scan, ".out.mrk");
            File.WriteAllLines(scan, File.ReadAllLines(Example("markers-b.mrk")).Take(3));
            double[] err;
            new MarkerFilesAlign(new List<string> { Example("markers-a.mrk"), scan },
                new List<string> { "/base", "/outmrk:" + outFile }).Process(out err);
            Assert.Null(MarkerIO.ReadFile(outFile));
            File.Delete(scan);
            File.Delete(outFile);
        }

        // A marker found exactly where it was given differs from it by no angle.
        [Fact]
        public void MarkerFoundAtItsGivenPoint_HasNoAngularError()
        {
            VD3 p = new VD3(3773000, 5180000, 1976000);
            Assert.Equal(0, new melvania.processing.markers.MarkerDiff(p, p, true).DAng);
        }

        // Job 4: a scan's markers, turned and moved, are registered to the base's frame.
        [Fact]
        public void MarkersRegisterToTheBase()
        {
            string outFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".mrk");
            double[] err;
            new MarkerFilesAlign(new List<string> { Example("markers-a.mrk"), Example("markers-b.mrk") },
                new List<string> { "/base", "/outmrk:" + outFile }).Process(out err);
            List<MarkerAA> res = MarkerIO.ReadFile(outFile);
            List<MarkerAA> bas = MarkerIO.ReadFile(Example("markers-a.mrk"));
            Assert.Equal(bas.Count, res.Count);
            foreach (MarkerAA m in res)
                Assert.True(bas.Find(b => b.Name == m.Name).Point3D.Dist2(m.Point3D) < 1.0, m.Name);
            File.Delete(outFile);
        }

        // GenMrkLayers hands back the cross search's R layer, the symmetry of each cell it tested:
        // on an even picture every tested cell is perfectly symmetric.
        [Fact]
        public void CrossMarkerLayers_HoldTheSymmetryOfTheSearch()
        {
            RSPadM pic = new RSPadM(new GridRect(0, 1, 20, 0, 1, 20));
            MemS a = pic.AddBedS("A");
            for (int x = 0; x < 20; x++)
                for (int y = 0; y < 20; y++)
                    a[x, y] = 1000;
            RSPadCS layers = new melvania.processing.markers.search.CrossMarkerSearch(new RSPadCS(pic, null)).GenMrkLayers(3, 10);
            File.Delete("markers.png");
            Assert.Equal(1e6f, ((MemF)layers.RSP.GetBedArray("R"))[10, 10]);
        }

        // Markers detected in a picture are fitted to the candidate sets of as many names; with no
        // such set, or none whose distances match theirs, nothing is aligned: no transform, as
        // FindBestTrans gives with no correspondence.
        [Fact]
        public void MaintenanceMarkersMatchingNoSet_AreNotAligned()
        {
            RelPrvContentS prv = new RelPrvContentS(Example("scanner-control.zendenix"));
            int step = SphericalAngle.FromDeg(0.1).IUnits, mirror = SphericalAngle.FromDeg(89).IUnits;
            RSPadM pic = new RSPadM(new GridRect(0, step, 20, mirror, step, 20));
            MemS a = pic.AddBedS("A");
            MemI d = pic.AddBedI("D");
            for (int x = 0; x < 20; x++)
                for (int y = 0; y < 20; y++)
                {
                    a[x, y] = 1000;
                    d[x, y] = 5500000;
                }
            MarkerAA[] bas = { new MarkerAA("A", 0, 5500000, 0, MarkerType.Rectangular), new MarkerAA("B", 1e7, 5500000, 0, MarkerType.Rectangular),
                new MarkerAA("C", 2e7, 5500000, 0, MarkerType.Rectangular) };
            int[,] found = { { 5 * step, mirror + 5 * step }, { 10 * step, mirror + 10 * step }, { 15 * step, mirror + 5 * step } };
            var defl = new RayInfoEx(prv.GetConfiguration(prv.DefaultConfigName)).Deflector;
            foreach (string[] set in new[] { new[] { "A", "B" }, new[] { "A", "B", "C" } })
            {
                Matr trans;
                double err;
                AlignMarkersForMaint.AlignToMarkers(new RSPadCS(pic, ScanPicCS.FromGridRect(pic.Grid)), found, null, 0, defl, bas, new[] { set }, out trans, out err);
                Assert.Null(trans);
            }
        }

        static MarkerCorr Corr(string name, double x, double y, double z, double dx, int status)
        {
            MarkerAA b = new MarkerAA(name, x, y, z, MarkerType.Rectangular);
            return new MarkerCorr { MBase = b, MGiven = new MarkerAA(b), MFound = new MarkerAA(name, x + dx, y, z, MarkerType.Rectangular), status = status };
        }

        // Marker states: accepted markers are used in the fit, one far from the others is set
        // back to NEW, and one only ACCEPTED gets a position but stays out of the fit.
        [Fact]
        public void MarkerStatesFollowTheirOrder()
        {
            MarkersCorrSet mset = new MarkersCorrSet();
            mset.Markers = new[] {
                Corr("A", 5e6, 0, 1e6, 1000, MarkerCorr.NEW), Corr("B", 0, 6e6, -5e5, 1000, MarkerCorr.NEW),
                Corr("C", -4e6, -3e6, 2e6, 1000, MarkerCorr.NEW), Corr("D", 2e6, -5e6, 3e5, 1000, MarkerCorr.NEW),
                Corr("E", -1e6, 4e6, 1.5e6, 1000, MarkerCorr.NEW), Corr("F", 3e6, 3e6, 0, 900000, MarkerCorr.NEW),
                Corr("G", -3e6, 2e6, 1e6, 1000, MarkerCorr.ACCEPTED) };
            mset.NMarkers = mset.Markers.Length;
            MarkersAlign.Select3Sigma(mset);
            Assert.True(MarkersAlign.DoSmartAlign(mset, false, false));
            for (int i = 0; i < 5; i++)
                Assert.Equal(MarkerCorr.USED, mset.Markers[i].status);
            Assert.Equal(MarkerCorr.NEW, mset.Markers[5].status);
            Assert.Equal(MarkerCorr.ACCEPTED, mset.Markers[6].status);
            Assert.True(mset.Markers[6].MGiven.Point3D.Dist2(mset.Markers[6].MFound.Point3D) < 100.0 * 100.0);
        }

        // Resolved-point filtering: a point is exported only when accepted, and each reject flag
        // counts only when its filter is on; a margin point is never exported.
        [Fact]
        public void ExportMaskFollowsTheFilters()
        {
            MFFiltersParams parm = new MFFiltersParams();
            parm.bUseAMin = true;
            parm.bUseDMax = false;
            Func<int, bool> exported = f => (MFFiltering.AddExportMask(f, parm) & MFResolvedPoint.FL_SMALLREJ) == 0;
            Assert.True(exported(MFResolvedPoint.FL_ACEPTED | MFResolvedPoint.FL_SMALLREJ));
            Assert.False(exported(MFResolvedPoint.FL_ACEPTED | MFResolvedPoint.FL_AMP0));
            Assert.True(exported(MFResolvedPoint.FL_ACEPTED | MFResolvedPoint.FL_DIST1));
            Assert.False(exported(MFResolvedPoint.FL_AMP1));
            Assert.False(exported(MFResolvedPoint.FL_ACEPTED | MFResolvedPoint.FL_MARGIN));
        }

        // Scan sections are read through VarCprRead: it gives back what the scanner's VarCprWrite
        // packed through BitWStream, short codes and escaped values alike, shifted back by the
        // low bits the writer dropped.
        [Theory]
        [InlineData(0)]
        [InlineData(2)]
        public unsafe void VarCprReadReadsWhatTheScannerWrites(int lowBits)
        {
            int[] vals = { 0, 4, -4, 8, -1200, 400000, -400000, 4 };
            byte[] buf = new byte[256];
            int len;
            fixed (byte* b = buf)
            {
                melvania.sc.ScanStreaming.BitWStream bw = new melvania.sc.ScanStreaming.BitWStream();
                bw.Init(b, buf.Length, 0);
                melvania.sc.ScanStreaming.VarCprWrite w = new melvania.sc.ScanStreaming.VarCprWrite(20, lowBits, 0);
                foreach (int v in vals)
                    w.Write(bw, v >> (2 - lowBits));
                len = bw.Close();
            }
            melvania.lib.Gen.BitStream br = new melvania.lib.Gen.BitStream(buf, 0, len);
            melvania.lib.Gen.VarCprRead r = new melvania.lib.Gen.VarCprRead(20, lowBits, 0);
            foreach (int v in vals)
                Assert.Equal(v >> (2 - lowBits), r.Read(br));
        }

        // A scan of the board's scene (examples/melvania/board.txt: a wall at 5.5 m over pan 0 to
        // 90 degrees) made by the scanner layer through the example's scan job, made once; in a
        // process of its own, as the scanner library keeps its modules and the board in statics.
        static readonly Lazy<string> BoardScan = new Lazy<string>(() =>
        {
            string board = Path.GetTempFileName();
            // The board's phase turn is set to the configuration's ambiguity (10.5 MHz), so the
            // ranges come out as the scene has them.
            File.WriteAllText(board, File.ReadAllText(Example("board.txt")).Replace("\nambiguity 40\n", "\nambiguity 14.275831\n"));
            string scan = ScanOf(Example("scanner-control.zendenix"), board);
            File.Delete(board);
            return scan;
        });

        static string ScanOf(string zendenix, string board)
        {
            string scan = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".c3d");
            string exe = typeof(MelvaniaExample).Assembly.Location;
            System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo("mono",
                string.Format("\"{0}\" melvania scan \"{1}\" \"{2}\" \"{3}\"", exe, zendenix, board, scan))
                { UseShellExecute = false, RedirectStandardOutput = true };
            using (System.Diagnostics.Process p = System.Diagnostics.Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, output);
            }
            return scan;
        }

        // Job 1: ProcessC3D, as the SDK host runs it, turns the scan into points; they lie on the
        // scene's wall, 5.5 m away, in front of the scanner (pan near 0). Its picture (.png, 4 pixels
        // a degree: 9 columns for pan 0..2 on each side of the mirror, 8 apart; a row a mirror step
        // over the half turn) shows the wall over the whole half turn where the pan went, and so does
        // its express view.
        [Fact]
        public void ScanOfTheBoardsScene_ProcessesToThePointsOfItsWall()
        {
            Assert.True(WallPoints(BoardScan.Value) > 1000);
            string png = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            Assert.Equal(0, MelvaniaExample.Process(BoardScan.Value, png, Example("scanner-control.zendenix")));
            using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(png))
            {
                Assert.Equal(2 * 9 + 8, bmp.Width);
                Assert.Equal(4 * 180 + 1, bmp.Height);
                Assert.Contains(Enumerable.Range(0, 9), x => Enumerable.Range(1, bmp.Height - 2).All(y => bmp.GetPixel(x, y).R > 0));
            }
            // The express view (ProcessC3D.Preview, amplitudes 0..2000) has the wall (1799, the targets brighter) in its first column
            Assert.Equal(0, MelvaniaExample.ExpressView(BoardScan.Value, png, Example("scanner-control.zendenix")));
            using (System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(png))
                Assert.True(Enumerable.Range(0, bmp.Height).Count(y => bmp.GetPixel(0, y).R >= 229) > bmp.Height - 5);
            File.Delete(png);
        }

        // The points a scan processes to (ProcessC3D to .pts) on the scene's wall.
        static int WallPoints(string scan)
        {
            string pts = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pts");
            Assert.Equal(0, MelvaniaExample.Process(scan, pts, Example("scanner-control.zendenix")));
            string[] lines = File.ReadAllLines(pts);
            File.Delete(pts);
            Assert.Equal(int.Parse(lines[0]), lines.Length - 1);
            int onWall = 0;
            for (int i = 1; i < lines.Length; i++)
                if (OnTheWall(Array.ConvertAll(lines[i].Split(' '), InvDouble.Parse)))
                    onWall++;
            Assert.True(onWall > (lines.Length - 1) * 0.99, onWall + " of " + (lines.Length - 1) + " points on the wall");
            return onWall;
        }

        // 5.5 m away, within the pan the scan covers; the rare point whose records straddle the
        // wall's edge at pan 0 (each pass starts before it) mixes the wall with the background.
        static bool OnTheWall(double[] p)
        {
            return Math.Abs(Math.Sqrt(p[0] * p[0] + p[1] * p[1] + p[2] * p[2]) - 5500) <= 10 && p[0] >= -100 && p[0] <= 250;
        }

        // A scan that ends inside its last work section: mflib's section walker (MFC3DFile) reads
        // that section up to the cut (more of the wall than without it), pslib's (PSC3DFile) leaves
        // it out, as their code says: its section map is that of the scan without it.
        [Fact]
        public void AScanCutInItsLastSection_IsReadUpToTheCut()
        {
            byte[] scan = File.ReadAllBytes(BoardScan.Value);
            int last = 0;
            for (int p = 0; p + 8 <= scan.Length; p += 8 + BitConverter.ToInt32(scan, p + 4))
                if (BitConverter.ToInt32(scan, p) != 0)
                    last = p;
            string cut = Path.GetTempFileName(), without = Path.GetTempFileName();
            File.WriteAllBytes(cut, scan.Take(last + 8 + BitConverter.ToInt32(scan, last + 4) / 2).ToArray());
            File.WriteAllBytes(without, scan.Take(last).ToArray());
            Assert.True(WallPoints(cut) > WallPoints(without));
            Assert.Equal(SectionMap(without), SectionMap(cut));
            File.Delete(cut);
            File.Delete(without);
        }

        static string SectionMap(string scan)
        {
            melvania.processing.pslib.PSC3DFile f = new melvania.processing.pslib.PSC3DFile(scan);
            f.GetHeader();
            f.SetRays(melvania.processing.mflib.helper.MFHelper.ReadConfig(Example("scanner-control.zendenix"), "C1"));
            f.ReadMap();
            StringWriter map = new StringWriter();
            f.PrintSectInfo(map);
            f.Close();
            return map.ToString();
        }

        // A format-8 after-crosstalk section, which MFC3DFile hands on when it looks ahead from the
        // first work section of its pass: C3DSectReader spreads each route point over 14 records,
        // and word 0 (the flag MFSinglePass's crosstalk tests) counts the records, 40 apiece.
        [Fact]
        public void Format8SectionRecordsCarryTheirOwnIndex()
        {
            // Two route points, 16-bit angles and phases, no base phase or motor fields, the new layout; a body of zeros.
            int[] sect = new int[16 + 32];
            sect[0] = 2; sect[8] = 16; sect[9] = 16; sect[15] = 0x12345678;
            string c3d = Path.GetTempFileName();
            using (BinaryWriter bw = new BinaryWriter(File.Create(c3d)))
            {
                bw.Write(1204); bw.Write(8); bw.Write(0L);
                bw.Write(805); bw.Write(sect.Length * 4);
                foreach (int v in sect) bw.Write(v);
            }
            SectionGrab grab = new SectionGrab();
            MFC3DFile file = new MFC3DFile(c3d);
            file.SetProcessor(grab);
            file.Process();
            File.Delete(c3d);
            Assert.Equal(Enumerable.Range(0, 28).Select(i => i * 40), Enumerable.Range(0, 28).Select(i => grab.Pts[i * grab.Wpt]));
        }

        // Reads the after-crosstalk section as MFSinglePass does for format 8, and ends at the work section.
        class SectionGrab : MFProcSection
        {
            public int[] Pts;
            public int Wpt;
            public override void ProcessSection(int tag, int len, MFC3DFile src, out bool WorkSect, out int lastPan)
            {
                WorkSect = false;
                lastPan = 0;
                if (tag % 10 != 5) { EndProcess(); return; }
                C3DSectReader r = new C3DSectReader(src, len, new DynamicIntArray(1024));
                r.ReadInfo();
                r.ReadAllPoints(out Pts, out Wpt, false, null);
            }
            public override void DoClose() { }
            public override void Abort() { }
        }

        // Job 1 to .ptx, through the gridded file: a column a pan step, a row a mirror step; the
        // cells that hold a point hold the wall's.
        [Fact]
        public void ScanOfTheBoardsScene_ProcessesToAGridOfItsWall()
        {
            string ptx = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ptx");
            Assert.Equal(0, MelvaniaExample.Process(BoardScan.Value, ptx, Example("scanner-control.zendenix")));
            string[] lines = File.ReadAllLines(ptx);
            File.Delete(ptx);
            int cols = int.Parse(lines[0].Trim()), rows = int.Parse(lines[1]), n = 0, onWall = 0;
            Assert.True(cols > 1, cols + " columns");
            Assert.Equal(10 + cols * rows, lines.Length);
            for (int i = 10; i < lines.Length; i++)
            {
                double[] p = Array.ConvertAll(lines[i].Split(' '), InvDouble.Parse);
                if (p[0] == 0 && p[1] == 0 && p[2] == 0)
                    continue;
                n++;
                if (OnTheWall(p))
                    onWall++;
            }
            Assert.True(n > 1000, n + " points");
            Assert.True(onWall > n * 0.99, onWall + " of " + n + " points on the wall");
        }

        // Job 2: the header of that scan: the board's scanner, the configuration and densities
        // the scan job asked for, its field of view and the parameter file it holds.
        [Fact]
        public void HeaderOfTheBoardsScan()
        {
            string scan = BoardScan.Value;
            melvania.processing.mflib.readc3d.C3DHeader h = melvania.processing.mflib.helper.MFHelper.ReadScanHeader(scan);
            Assert.Equal("4711", h.ScannerId);
            Assert.Equal(10, h.GetHRes().PPD, 6);
            Assert.Equal(0, h.GetAStart().Deg, 6);
            Assert.Equal("C1", melvania.processing.mflib.helper.MFHelper.ConfigFromFile(scan));
            Assert.Equal(2, melvania.processing.mflib.helper.MFHelper.GetFOV(scan), 3);
            Assert.Equal(File.ReadAllText(Example("scanner-control.zendenix")), melvania.processing.mflib.helper.MFHelper.GetZendenixFromFile(scan));
        }

        // Job 3: a scan of examples/melvania/board-tilt.txt (C5 records with the tilt records of a
        // head tilted 60" and -30" at 31.5 degrees; a wall at 8 m over the marker window, mirror
        // 0..180) through the C5 chain. The tilt chart holds the inclinometer's readings where the
        // pan stood (2^19 units a degree, the chart's 129.6 units an arc-second without a
        // TiltSensor correction), the marker chart the background (30 m, one phase turn 14.275831
        // m) before the pan reaches the wall and the wall after; the sections read by list are the
        // file's.
        [Fact]
        public void ChartsOfATiltedBoardScan()
        {
            string scan = ScanOf(Example("preview.zendenix"), Example("board-tilt.txt")), output = Path.ChangeExtension(scan, null);
            Assert.Equal(0, MelvaniaExample.Charts(scan, output, Example("preview.zendenix")));
            Dictionary<string, float[]> tilt = MelvaniaExample.ReadChart(output + ".tilt"), marker = MelvaniaExample.ReadChart(output + ".marker");
            double k = 524288.0 / 3600 / 129.6;
            int n = 0;
            for (int b = 0; b < 360; b++)
            {
                if (tilt["T0"][b] == 0)
                    continue;
                n++;
                double a = (b > 180 ? b - 360 : b) * Math.PI / 180;
                Assert.InRange(tilt["T0"][b], (60 * Math.Cos(a) - 30 * Math.Sin(a)) * k - 0.7, (60 * Math.Cos(a) - 30 * Math.Sin(a)) * k + 0.7);
                Assert.InRange(tilt["T1"][b], (60 * Math.Sin(a) + 30 * Math.Cos(a)) * k - 0.7, (60 * Math.Sin(a) + 30 * Math.Cos(a)) * k + 0.7);
                Assert.Equal(31.5, tilt["CTemp"][b], 3);
            }
            Assert.True(n >= 2, n + " degrees of pan with tilt");
            Assert.InRange(marker["D0"][0], 1447000, 1450000);
            Assert.InRange(marker["D0"][marker["D0"].Length - 1], 7990000, 8010000);
            Assert.True(marker["A0"][marker["A0"].Length - 1] > 5 * marker["A0"][0]);
            Assert.All(MelvaniaExample.ReadChart(output + ".angles")["AY"], v => Assert.InRange(v, -1, 2.5));

            int sections, points = MelvaniaScannerExample.ScanPoints(scan, out sections);
            melvania.processing.pslib.PSC3DFile c3d = new melvania.processing.pslib.PSC3DFile(scan);
            c3d.GetHeader();
            Assert.Equal(new long[] { sections, points, sections, points }, MelvaniaExample.ReadSectionsByList(c3d));
            c3d.Close();
            foreach (string f in new[] { scan, output + ".tilt", output + ".marker", output + ".angles" })
                File.Delete(f);
        }

        // Job 5: calibration from the board's scan: the targets the board puts on its wall, 5.5 m
        // away (a black-and-white one crossing at pan 0.3, mirror 90 degrees, a bright patch around
        // pan 0.3, mirror 120), searched a few millimetres off, are found where they are, and so is
        // its ball of 20 mm radius at pan 0.3, mirror 60, 5 m (CheckMarkers5): its points' mirror
        // angles lie about half the 0.08 degrees between records below those of their ranges, which
        // turns the ball some 4 mm about the mirror axis; 8 mm allows a whole record's step at 5 m.
        [Fact]
        public void BoardScan_CalibratesToTheTargetsOnItsWall()
        {
            string mrk = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".mrk");
            Assert.Equal(0, MelvaniaExample.Calibrate(BoardScan.Value, Example("targets.mrk"), mrk));
            List<MarkerAA> found = MarkerIO.ReadFile(mrk);
            File.Delete(mrk);
            VD3 r1 = new VD3(28798, 5499925, 0), c1 = new VD3(24940, 4763074, 2750000);
            Assert.Equal(MarkerType.Rectangular, found[0].Type);
            Assert.True(found[0].Point3D.Dist(ref r1) < 15000, found[0].Point3D.ToString());
            Assert.Equal(MarkerType.Circular, found[1].Type);
            Assert.True(found[1].Point3D.Dist(ref c1) < 15000, found[1].Point3D.ToString());
            VD3 s1 = new VD3(22672, 4330068, -2500000);
            Assert.Equal(MarkerType.Spherical, found[2].Type);
            Assert.True(found[2].Point3D.Dist(ref s1) < 8000, found[2].Point3D.ToString());
        }

        // A marker search as MFMarkers feeds CheckMarkers3: a black-and-white target, its bright
        // quarters crossing at pan 0.3, mirror 90 degrees, 5.5 m away, is found beside a lone point
        // among empty cells, where no symmetry can be measured.
        [Fact]
        public void RectangularTargetBesideALonePoint_IsFound()
        {
            RelPrvContentS prv = new RelPrvContentS(Example("scanner-control.zendenix"));
            RayInfoEx conf = new RayInfoEx(prv.GetConfiguration(prv.DefaultConfigName));
            int step = SphericalAngle.FromDeg(0.02).IUnits, pan0 = SphericalAngle.FromDeg(0.3).IUnits - 25 * step, mirror0 = SphericalAngle.FromDeg(90).IUnits - 25 * step;
            MFMarkers mf = new MFMarkers(conf, new SphericalResolution(step), new SphericalResolution(step), new MFMarkerInfo("R1", (int)MarkerType.Rectangular, 0, 0, 0, 0, 0, null), false);
            for (int i = 0; i < 50; i++)
            {
                MFResolvedPtsLine line = new MFResolvedPtsLine(50, pan0 + i * step, step);
                for (int j = 0; j < 50; j++)
                    if (i > 11 || j > 11 || i == 6 && j == 6)
                        line.Points[j].Set(MFResolvedPoint.FL_ACEPTED, mirror0 + j * step, pan0 + i * step, ((i < 25) == (j < 25) ? 2400 : 900) + (7 * i + 13 * j) % 5, 5500000);
                mf.Process(line);
            }
            mf.EndProcess();
            VD3 c = conf.Deflector.GetPointByFS(mirror0 + 25 * step - step / 2, pan0 + 25 * step - step / 2, 5500000);
            Assert.Single(mf.Res);
            Assert.True(mf.Res[0].Point3D.Dist(ref c) < 5000, mf.Res[0].Point3D + " for " + c);
        }

        // A marker search over an area outside the scan's scene searches nothing: the marker is
        // not found.
        [Fact]
        public void MarkerOutsideTheScene_IsNotFound()
        {
            string temp = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(temp);
            melvania.processing.mflib.helper.MFHelper helper = new melvania.processing.mflib.helper.MFHelper();
            helper.Init(BoardScan.Value, temp, new MFProjectParams());
            MFScene sc = helper.Proj.MakeScene();
            sc.SetAngles(new[] { SphericalAngle.FromDeg(0), SphericalAngle.FromDeg(2), SphericalAngle.FromDeg(80), SphericalAngle.FromDeg(100) }, true);
            sc.Subscene.SetAngles(new int[,] { { 0, SphericalAngle.FromDeg(2).IUnits, SphericalAngle.FromDeg(120).IUnits, SphericalAngle.FromDeg(130).IUnits } });
            MarkerAA[] mrk = { new MarkerAA("R1", 33000, 5499901, 0, MarkerType.Rectangular) };
            System.Collections.Hashtable rsp;
            sc.Subscene.FindMarkersVV(mrk, false, out rsp, new MFMarkersOptions());
            Directory.Delete(temp, true);
            Assert.Equal(MarkerType.Nomarker, mrk[0].Type);
        }

        // Job 5, the optical crosstalk: a three-frequency scan of board-xtalk.txt (stripes of one
        // amplitude whose ranges turn the phases; the board adds the crosstalk (20, -10) to every
        // frequency's signal) is resolved into MFBuildTBProc's picture, in which MFFindOptXTalk
        // finds that crosstalk in each frequency, in the scan's amplitude units (twice the
        // board's: the walls' 1500 lie at 3000): FindHFXTalk as the centre of the circle of the
        // amplitude-phase vectors, FindBR18XTalk in the OptXT lines it writes.
        [Fact]
        public void ThreeFrequencyBoardScan_FindsTheBoardsCrosstalk()
        {
            string scan = ScanOf(Example("three-frequencies.zendenix"), Example("board-xtalk.txt"));
            string[] log = MelvaniaExample.FindXTalk(scan);
            File.Delete(scan);
            Func<string, string, double> value = (line, name) => double.Parse(
                System.Text.RegularExpressions.Regex.Match(line, name + "=\"?(-?[0-9.]+)").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
            string[] hf = log.Where(l => l.StartsWith("For ")).ToArray(), opt = log.Where(l => l.Contains("corr:C.OptXT")).ToArray();
            Assert.Equal(3, hf.Length);
            // The board's (20, -10) in the scan's units (40, -20); the real-time scan varies the points the fits see
            Assert.All(hf, l => { Assert.InRange(value(l, "cx"), 32, 48); Assert.InRange(value(l, "cy"), -24, -16); });
            Assert.Equal(3, opt.Length);
            Assert.All(opt, l => { Assert.InRange(value(l, "OptXTX"), 32, 48); Assert.InRange(value(l, "OptXTY"), -24, -16); });
        }

        // A target's search area rests on it: the spherical deflector's back calculation of a
        // ray's point (through MyMath.ToSphere) gives back the ray's pan, mirror angle and range.
        [Fact]
        public void DeflectorBackCalcGivesTheRaysAngles()
        {
            RelPrvContentS prv = new RelPrvContentS(Example("scanner-control.zendenix"));
            SphericalRayDeflector d = (SphericalRayDeflector)new RayInfoEx(prv.GetConfiguration(prv.DefaultConfigName)).Deflector;
            VD3 p = d.GetPointByFS(SphericalAngle.FromDeg(60).IUnits, SphericalAngle.FromDeg(30).IUnits, 5500000);
            double r, az, el, pan, mirror, range;
            MyMath.ToSphere(p.X, p.Y, p.Z, out r, out az, out el);
            Assert.True(d.BackCalc(true, az, el, r, out pan, out mirror, out range));
            Assert.Equal(30, new SphericalAngle(pan).Deg, 2);
            Assert.Equal(60, new SphericalAngle(mirror).Deg, 2);
            Assert.Equal(5500000, range, 0);
        }

        // The express view of a scan whose section map is already read (ReadEV after ReadMap reads
        // the amplitudes alone, without making the map again) holds the wall, as the first one does.
        [Fact]
        public void ExpressViewAfterTheSectionMap_HoldsTheWall()
        {
            RayInfoEx conf = melvania.processing.mflib.helper.MFHelper.ReadConfig(Example("scanner-control.zendenix"), "C1");
            melvania.processing.pslib.PSC3DFile f = new melvania.processing.pslib.PSC3DFile(BoardScan.Value);
            f.GetHeader();
            f.SetRays(conf);
            f.ReadMap();
            IScanPicCS cs = new melvania.processing.mflib.work.MFCalcEV(conf).SetParam(0, SphericalAngle.FromDeg(0.25).IUnits, 0, SphericalAngle.FromDeg(179).IUnits, 0, SphericalAngle.FromDeg(2).IUnits);
            MemS a = (MemS)f.ReadEV(cs).RSP.GetBedArray("A");
            f.Close();
            int lit = 0;
            for (int x = 0; x < a.NX; x++)
                for (int y = 0; y < a.NY; y++)
                    if (a[x, y] != 0)
                        lit++;
            Assert.True(lit > a.NY, lit + " cells hold an amplitude");
        }

        // The tilt chart's residuals R0, R1 are what the pass's fit leaves of the sensors'
        // readings; the board's inclinometer has no noise, so it leaves nothing.
        [Fact]
        public void TiltChartOfATiltedBoardScan_LeavesNoResidual()
        {
            string scan = ScanOf(Example("preview.zendenix"), Example("board-tilt.txt")), output = Path.ChangeExtension(scan, null);
            Assert.Equal(0, MelvaniaExample.Charts(scan, output, Example("preview.zendenix")));
            Dictionary<string, float[]> tilt = MelvaniaExample.ReadChart(output + ".tilt");
            Assert.Contains(tilt["T0"], v => v != 0);
            Assert.All(tilt["R0"], v => Assert.InRange(v, -0.05, 0.05));
            Assert.All(tilt["R1"], v => Assert.InRange(v, -0.05, 0.05));
            foreach (string f in new[] { scan, output + ".tilt", output + ".marker", output + ".angles" })
                File.Delete(f);
        }
    }
}
