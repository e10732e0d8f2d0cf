using System;
using System.Collections.Generic;
using System.IO;
using melvania.CorrLib;
using melvania.lib.RelPRV;
using melvania.processing.markers.align;
using melvania.processing.markers.io;
using melvania.processing.mflib.common;
using melvania.processing.mflib.resolve;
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
            string scan = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".c3d"), board = Path.GetTempFileName();
            // The board's phase turn is set to the configuration's ambiguity (10.5 MHz), so the
            // ranges come out as the scene has them.
            File.WriteAllText(board, File.ReadAllText(Example("board.txt")).Replace("\nambiguity 40\n", "\nambiguity 14.275831\n"));
            string exe = typeof(MelvaniaExample).Assembly.Location;
            System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo("mono",
                string.Format("\"{0}\" melvania scan \"{1}\" \"{2}\" \"{3}\"", exe, Example("scanner-control.zendenix"), board, scan))
                { UseShellExecute = false, RedirectStandardOutput = true };
            using (System.Diagnostics.Process p = System.Diagnostics.Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, output);
            }
            File.Delete(board);
            return scan;
        });

        // Job 1: ProcessC3D, as the SDK host runs it, turns the scan into points; they lie on the
        // scene's wall, 5.5 m away, in front of the scanner (pan near 0).
        [Fact]
        public void ScanOfTheBoardsScene_ProcessesToThePointsOfItsWall()
        {
            string pts = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pts");
            Assert.Equal(0, MelvaniaExample.Process(BoardScan.Value, pts, Example("scanner-control.zendenix")));
            string[] lines = File.ReadAllLines(pts);
            File.Delete(pts);
            Assert.True(int.Parse(lines[0]) > 1000, lines[0] + " points");
            Assert.Equal(int.Parse(lines[0]), lines.Length - 1);
            for (int i = 1; i < lines.Length; i++)
            {
                double[] p = Array.ConvertAll(lines[i].Split(' '), InvDouble.Parse);
                Assert.InRange(Math.Sqrt(p[0] * p[0] + p[1] * p[1] + p[2] * p[2]), 5490, 5510);
                Assert.InRange(p[0], -100, 250);
            }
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
            int cols = int.Parse(lines[0].Trim()), rows = int.Parse(lines[1]), n = 0;
            Assert.True(cols > 1, cols + " columns");
            Assert.Equal(10 + cols * rows, lines.Length);
            for (int i = 10; i < lines.Length; i++)
            {
                double[] p = Array.ConvertAll(lines[i].Split(' '), InvDouble.Parse);
                if (p[0] == 0 && p[1] == 0 && p[2] == 0)
                    continue;
                n++;
                Assert.InRange(Math.Sqrt(p[0] * p[0] + p[1] * p[1] + p[2] * p[2]), 5490, 5510);
                Assert.InRange(p[0], -100, 250);
            }
            Assert.True(n > 1000, n + " points");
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

        // Job 5: calibration from the board's scan: the targets the board puts on its wall, 5.5 m
        // away (a black-and-white one crossing at pan 0.3, mirror 90 degrees, a bright patch around
        // pan 0.3, mirror 120), searched a few millimetres off, are found where they are.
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
    }
}
