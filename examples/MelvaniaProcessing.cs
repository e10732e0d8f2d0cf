using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using melvania.CorrLib;
using melvania.lib.Interfaces;
using melvania.lib.RelPRV;
using melvania.processing.mflib.common;
using melvania.processing.mflib.helper;
using melvania.processing.mflib.project;
using melvania.processing.mflib.resolve;
using melvania.processing.mflib.work;
using melvania.processing.markers.align;
using melvania.processing.markers.io;
using melvania.processing.pslib;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace Examples
{
    /// <summary>
    /// The processing jobs of 006_melvania: <c>correct &lt;file.zendenix&gt; [config]</c>,
    /// <c>markers &lt;base.mrk&gt; &lt;scan.mrk&gt; &lt;out.mrk&gt;</c>, <c>header &lt;in.c3d&gt;</c>,
    /// <c>process</c>, <c>charts</c> and <c>expressview &lt;in.c3d&gt; &lt;out&gt; &lt;file.zendenix&gt;</c> and
    /// <c>calibrate &lt;in.c3d&gt; &lt;targets.mrk&gt; &lt;out.mrk&gt;</c> and <c>xtalk &lt;in.c3d&gt;</c>.
    /// </summary>
    public static partial class MelvaniaExample
    {
        public static int RunProcessing(string job, string[] args)
        {
            switch (job)
            {
                case "correct": return Correct(args[1], args.Length > 2 ? args[2] : null);
                case "markers": return Markers(args[1], args[2], args[3]);
                case "header": return Header(args[1]);
                case "process": return Process(args[1], args[2], args[3]);
                case "charts": return Charts(args[1], args[2], args[3]);
                case "expressview": return ExpressView(args[1], args[2], args[3]);
                case "calibrate": return Calibrate(args[1], args[2], args[3]);
                case "xtalk": return XTalk(args[1]);
            }
            return 2;
        }

        /// <summary>
        /// Range and angle corrections of a parameter file's configuration: its frequencies and
        /// ambiguity length (MFResolver), each frequency's corrector (CorrLibProvider.GetCorrector)
        /// on a phase point, and the deflector's point for a ray.
        /// </summary>
        public static int Correct(string file, string config)
        {
            RelPrvContentS prv = new RelPrvContentS(file);
            prv.Config = config ?? prv.DefaultConfigName;
            IPrvConfiguration cfg = prv.GetConfiguration(prv.Config);
            if (cfg == null)
            {
                Console.WriteLine("  no configuration " + prv.Config);
                return 1;
            }
            RayInfoEx ri = new RayInfoEx(cfg);
            Console.WriteLine("  configuration {0}: {1} pass(es), {2} frequencies", prv.Config, ri.NPasses(), ri.NFreqs());
            for (int i = 0; i < ri.NFreqs(); i++)
                Console.WriteLine("  frequency {0}: {1} MHz, wavelength {2}", i, ri.Freq(i), ri.GetWaveLength(i));
            MFResolver res = ri.GetResolver();
            int[] phases = new int[ri.NFreqs()];
            for (int i = 0; i < phases.Length; i++)
                phases[i] = (int)(uint)((ulong)(12345678L * 4294967296L / ri.GetWaveLength(i)) & 0xFFFFFFFF);
            Console.WriteLine("  ambiguity length {0:F0}; the phases of a target at 12345678 resolve to {1:F0}",
                res.LAmb, res.GetSyntPhase(phases, 0.5) * res.LAmb);
            CorrLibProvider prov = new CorrLibProvider(prv);
            for (int i = 0; i < ri.NFreqs(); i++)
            {
                IRayCorr corr = prov.GetCorrector(i);
                AmpDistPT ad = corr.Convert(new PhasePT(3000, 4000));
                AmpDistPT gc = corr.CorrectAD(ad, CorrectionOperation.CGain);
                Console.WriteLine("  corrector {0}: phase point (3000, 4000) -> amplitude {1:F1}, distance {2:F0}; gain corrected {3:F0}", i, ad.Amp, ad.Dist, gc.Dist);
            }
            if (ri.Deflector != null)
            {
                VD3 p;
                ri.Deflector.GetSinglePoint(0, 1 << 28, 10000000, out p);
                Console.WriteLine("  deflector {0}: ray (0, 1<<28) at 10 m -> ({1:F0}, {2:F0}, {3:F0})", ri.Deflector.GetType().Name, p.X, p.Y, p.Z);
            }
            return 0;
        }
    
        /// <summary>
        /// Registration of a scan's markers to a base: MarkerFilesAlign with the base option fits
        /// the scan to the base and writes the averaged markers (in the base's frame) to out.
        /// </summary>
        public static int Markers(string baseFile, string scanFile, string outFile)
        {
            double[] err;
            new MarkerFilesAlign(new List<string> { baseFile, scanFile }, new List<string> { "/base", "/outmrk:" + outFile }).Process(out err);
            List<MarkerAA> res = MarkerIO.ReadFile(outFile);
            if (res == null)
            {
                Console.WriteLine("  no markers aligned");
                return 1;
            }
            foreach (MarkerAA m in res)
                Console.WriteLine("  {0}: ({1:F0}, {2:F0}, {3:F0})", m.Name, m.Point3D.X, m.Point3D.Y, m.Point3D.Z);
            return 0;
        }
    
        /// <summary>
        /// The header of a scan file: MFHelper.ReadScanHeader, its configuration, field of view and
        /// the size of the parameter file it holds.
        /// </summary>
        public static int Header(string scan)
        {
            Console.WriteLine(MFHelper.ReadScanHeader(scan).GetInfo());
            Console.WriteLine("  configuration {0}, field of view {1:F2}, parameter file {2} characters",
                MFHelper.ConfigFromFile(scan), MFHelper.GetFOV(scan), (MFHelper.GetZendenixFromFile(scan) ?? "").Length);
            return 0;
        }

        /// <summary>
        /// A scan file to points, a mesh (.msh, .stl, .dxfm) or with "picture" a picture, as the SDK
        /// host runs it: DorviZa.ProcessC3D.Process on its thread, waiting for OnEnd.
        /// </summary>
        public static int Process(string scan, string output, string zendenix)
        {
            bool done = false;
            System.Threading.ManualResetEvent end = new System.Threading.ManualResetEvent(false);
            DorviZa.EVProcEnd onEnd = (o, e) => { done = e.Done; end.Set(); };
            DorviZa.ProcessC3D.OnEnd += onEnd;
            DorviZa.ImageOptions img = output.EndsWith(".png") ? new DorviZa.ImageOptions { FileName = output } : null;
            DorviZa.ProcessC3D.Process(zendenix, scan, img != null ? null : output, "", "mm", false, true, false, false, null, img);
            end.WaitOne();
            DorviZa.ProcessC3D.OnEnd -= onEnd;
            Console.WriteLine("  done: {0}, {1} bytes", done, File.Exists(output) ? new FileInfo(output).Length : 0);
            return done ? 0 : 1;
        }

        /// <summary>
        /// The scan's express view as the SDK host asks for it: DorviZa.ProcessC3D.Preview on its
        /// thread; OnPreviewEnd's picture (amplitudes 0..2000) is saved to output, and the angles of
        /// its pixels (the converter) and its size printed.
        /// </summary>
        public static int ExpressView(string scan, string output, string zendenix)
        {
            EVProcPreviewEndArgs view = null;
            System.Threading.ManualResetEvent end = new System.Threading.ManualResetEvent(false);
            DorviZa.EVProcPreviewEnd onView = (o, e) => view = e;
            DorviZa.EVProcEnd onEnd = (o, e) => end.Set();
            DorviZa.ProcessC3D.OnPreviewEnd += onView;
            DorviZa.ProcessC3D.OnEnd += onEnd;
            DorviZa.ProcessC3D.Preview(zendenix, scan, 0, 2000);
            end.WaitOne();
            DorviZa.ProcessC3D.OnPreviewEnd -= onView;
            DorviZa.ProcessC3D.OnEnd -= onEnd;
            if (view == null)
                return 1;
            view.Image.Save(output, System.Drawing.Imaging.ImageFormat.Png);
            double[] deg = view.Converter.ToAngle(new[] { new System.Drawing.Rectangle(1, 1, view.Image.Width - 1, view.Image.Height - 1) })[0];
            Console.WriteLine("  express view {0} x {1} pixels, pan {2:F2}..{3:F2}, mirror {4:F2}..{5:F2} degrees", view.Image.Width, view.Image.Height, deg[0], deg[1], deg[2], deg[3]);
            return 0;
        }

        /// <summary>
        /// The scan's charts through PSC3DFile, as ExtractCharts makes them: the tilt charts (a
        /// point a degree of pan) to out.tilt and the reflective marker charts (a point a section)
        /// to out.marker, both from the pass's section map (ReadMap, through ReadFileChain1), and
        /// the angle and signal charts of every 100th point to out.angles. Then the work sections
        /// are read on four threads (ReadFileMT): the whole file, and again by the list it gave
        /// (ReadSectionsByList).
        /// </summary>
        public static int Charts(string scan, string output, string zendenix)
        {
            PSC3DFile c3d = new PSC3DFile(scan);
            c3d.GetHeader();
            c3d.SetRays(MFHelper.ReadConfig(zendenix, MFHelper.ConfigFromFile(scan)));
            ExtractCharts.ExtractTilt(output + ".tilt", 360, c3d, 0);
            ExtractCharts.ExtractReflMarker(output + ".marker", c3d, 0);
            ExtractCharts.ExtractAngles(output + ".angles", c3d, 0, 1, 100, 0, true, false);
            foreach (string ext in new[] { ".tilt", ".marker", ".angles" })
            {
                if (!File.Exists(output + ext))
                {
                    Console.WriteLine("  {0}: none (the scan holds no such records)", output + ext);
                    continue;
                }
                Console.WriteLine("  {0}: {1}", output + ext, File.ReadLines(output + ext).First());
                foreach (KeyValuePair<string, float[]> c in ReadChart(output + ext))
                    Console.WriteLine("    {0}: {1} values, {2} non-zero, {3:G6}..{4:G6}", c.Key, c.Value.Length, c.Value.Count(v => v != 0), c.Value.Min(), c.Value.Max());
            }
            long[] read = ReadSectionsByList(c3d);
            c3d.Close();
            Console.WriteLine("  work sections on 4 threads: {0}, {1} points; read again by their list: {2}, {3} points", read[0], read[1], read[2], read[3]);
            return 0;
        }

        /// <summary>
        /// The work sections of the scan's first pass read on four threads (PSC3DFile.ReadFileMT),
        /// then again by the list of their places (PSProcFileByList): the count of sections and
        /// points of each reading.
        /// </summary>
        public static long[] ReadSectionsByList(PSC3DFile c3d)
        {
            SectionReader all = new SectionReader(), byList = new SectionReader();
            c3d.ReadFileMT(all, null, false);
            c3d.ReadFileMT(byList, all.Sections.OrderBy(s => s.Ord).ToArray(), false);
            return new long[] { all.Sections.Count, all.Points, byList.Sections.Count, byList.Points };
        }

        /// <summary>
        /// A chart file as ChartWriter writes it: each section's values by its name.
        /// </summary>
        public static Dictionary<string, float[]> ReadChart(string file)
        {
            Dictionary<string, float[]> res = new Dictionary<string, float[]>();
            string name = null;
            List<float> values = new List<float>();
            foreach (string line in File.ReadLines(file).Skip(1).Concat(new[] { "#section" }))
            {
                if (!line.StartsWith("#section"))
                {
                    values.Add(float.Parse(line, System.Globalization.CultureInfo.InvariantCulture));
                    continue;
                }
                if (name != null)
                    res[name] = values.ToArray();
                string[] w = line.Split(' ');
                name = w.Length > 2 ? w[2] : null;
                values.Clear();
            }
            return res;
        }

        /// <summary>
        /// The host's section processor for PSC3DFile.ReadFileMT: its threads note each work
        /// section of the first pass (offset, order, tag, length) and its points (the section's
        /// third int).
        /// </summary>
        class SectionReader : IPSProcSectMT, IPSProcSectTh
        {
            public readonly List<PSSectList> Sections = new List<PSSectList>();
            public long Points;

            public int NThread { get { return 4; } }
            public IPSProcSectTh GetThread(int n) { return this; }

            public void ProcSect(int ord, long pos, int tag, int len, byte[] buf)
            {
                if (tag % 100 != 4)
                    return;
                lock (Sections)
                {
                    Sections.Add(new PSSectList { Offset = pos, Ord = ord, Tag = tag, Len = len });
                    Points += BitConverter.ToInt32(buf, 8);
                }
            }

            public void EndPass(int lpass) { }
            public void Close(int lpass) { }
            public void Abort() { }
        }

        /// <summary>
        /// The scan's project as a host opens it (MFHelper.Init with the parameter file the scan
        /// holds), its folder the named one in the temporary folder.
        /// </summary>
        static MFProject OpenProject(string scan, string folder)
        {
            MFHelper helper = new MFHelper();
            string temp = Path.Combine(Path.GetTempPath(), folder);
            Directory.CreateDirectory(temp);
            helper.Init(scan, temp, new MFProjectParams());
            return helper.Proj;
        }

        /// <summary>
        /// Calibration from a scan file, as a host runs it on the scan's project (MFHelper.Init from
        /// the parameter file the scan holds): the targets of a marker file, searched where they
        /// should be (MFProject.FindMarkersByCoord: CheckMarkers3 for a rectangular target,
        /// CheckMarkers4 for a circular one, CheckMarkers5 for a sphere), written to out; then the
        /// two faces' pictures that MFDoAdjustCalibr compares (the front of the mirror at pan 0..7
        /// and 178..185 against the back at the other pan) and their differences.
        /// </summary>
        public static int Calibrate(string scan, string targetsFile, string outFile)
        {
            MFProject proj = OpenProject(scan, "melvania-calibrate");
            List<MarkerAA> targets = MarkerIO.ReadFile(targetsFile);
            foreach (MarkerAA m in targets)
            {
                VD3 p = m.Point3D;
                m.PointSph = proj.BackCalc(ref p);
            }
            MarkerAA[] found = proj.FindMarkersByCoord(targets.ToArray(), new MFMarkersOptions { SSize = 2 * 11930465 });
            foreach (MarkerAA m in found)
                Console.WriteLine("  {0} {1}: ({2:F0}, {3:F0}, {4:F0}), pan {5:F3}, mirror {6:F3} degrees, quality {7:F4}", m.Name, m.Type,
                    m.Point3D.X, m.Point3D.Y, m.Point3D.Z, new SphericalAngle(m.PointSph.X).Deg, new SphericalAngle(m.PointSph.Y).Deg, m.qual);
            MarkerIO.SaveFile(outFile, found, null, false);

            RSPadM diff = new MFDoAdjustCalibr(proj).GetDiffRSP().RSP;
            MemS a0 = (MemS)diff.GetBedArray("A0"), a1 = (MemS)diff.GetBedArray("A1");
            MemI d0 = (MemI)diff.GetBedArray("D0"), d1 = (MemI)diff.GetBedArray("D1"), dd = (MemI)diff.GetBedArray("DD");
            MemF da = (MemF)diff.GetBedArray("DA");
            int half = (diff.Grid.NX - 16) / 2;
            for (int h = 0; h < 2; h++)
            {
                int n0 = 0, n1 = 0, n = 0;
                double r0 = 0, r1 = 0, sd = 0, sa = 0;
                List<int> both = new List<int>();
                for (int i = h * (half + 16); i < h * (half + 16) + half; i++)
                    for (int j = 0; j < diff.Grid.NY; j++)
                    {
                        if (a0[i, j] != 0) { n0++; r0 += d0[i, j]; }
                        if (a1[i, j] != 0) { n1++; r1 += d1[i, j]; }
                        if (a0[i, j] != 0 && a1[i, j] != 0) { n++; sd += dd[i, j]; sa += da[i, j]; both.Add(dd[i, j]); }
                    }
                Console.WriteLine("  faces {0}: front {1} cells (mean range {2:F0}), back {3} cells (mean range {4:F0}); seen from both {5}, range difference {6:F0} (median {8}), amplitude log ratio {7:F4}",
                    h == 0 ? "pan 0..7 front, 178..185 back" : "pan 178..185 front, 0..7 back", n0, n0 == 0 ? 0 : r0 / n0, n1, n1 == 0 ? 0 : r1 / n1, n, n == 0 ? 0 : sd / n, n == 0 ? 0 : sa / n / 10000, n == 0 ? 0 : both.OrderBy(d => d).ElementAt(n / 2));
            }
            return Array.TrueForAll(found, m => m.Type != MarkerType.Nomarker) ? 0 : 1;
        }

        /// <summary>
        /// The optical crosstalk calibration from a scan, as a host runs it on the scan's project
        /// (MFHelper.Init with the parameter file the scan holds): the first pass over the scan's
        /// pan and mirror 30..150 degrees is resolved (MFArea, MFResolve) into the per-frequency
        /// picture of MFBuildTBProc (SetTBProc: amplitude, phase and phase residual of each
        /// frequency, a column a line, a row a point); the cells that hold a point make the user's
        /// mask, and MFFindOptXTalk fits the crosstalk of each frequency (FindHFXTalk: the centre
        /// of the circle its amplitude-phase vectors lie on) and all of them with the frequencies'
        /// offsets (FindBR18XTalk: the parameter file's corr:C.OptXT lines). What they log is
        /// printed, after the picture's size and the mask's cells. MFBuildTBProc leaves its
        /// pictures ($$TB_*) in the current folder.
        /// </summary>
        public static int XTalk(string scan)
        {
            string[] log = FindXTalk(scan);
            foreach (string line in log)
                Console.WriteLine("  " + line);
            return log.Length > 0 ? 0 : 1;
        }

        /// <summary>
        /// The lines the crosstalk calibration of a scan logs (see XTalk).
        /// </summary>
        public static string[] FindXTalk(string scan)
        {
            MFProject proj = OpenProject(scan, "melvania-xtalk");
            RayInfoEx rays = proj.Conf;
            int[] angs = { proj.PStart, proj.PEnd, SphericalAngle.FromDeg(30).IUnits, SphericalAngle.FromDeg(150).IUnits };
            double hres = proj.Head.GetHRes().UnitsPerPoint, vres = proj.Head.GetVRes().UnitsPerPoint;
            int[] flen = new int[Math.Max(3, rays.NFreqs())];
            for (int i = 0; i < rays.NFreqs(); i++)
                flen[i] = rays.Corrector(i).WaveLength;
            MFBuildTBProc tb = new MFBuildTBProc(angs, hres, vres, rays.NFreqs(), rays.Deflector.IsPanInverted(), 0, flen);
            MFResolve res = new MFResolve(rays, proj.DCorr);
            res.SetParam(proj.Parm.msParm);
            res.SetTBProc(tb);
            MFArea area = new MFArea(rays, 0);
            area.SetAngles(angs[0], angs[1], angs[2], angs[3], vres);
            area.SetProcessor(res);
            System.Collections.ArrayList heads = new System.Collections.ArrayList();
            proj.ClearChain();
            proj.AddChain(0, area, heads);
            MFProcess.ComputeChain(heads, "Optical crosstalk");
            proj.ClearChain();

            BitMask set = tb.rsp.AddBedB("bUserMask", tb.rsp.GetBedBitMask("bSet"));
            int cells = 0;
            for (int i = 0; i < set.NX; i++)
                for (int j = 0; j < set.NY; j++)
                    if (set[i, j])
                        cells++;
            StringWriter log = new StringWriter();
            log.WriteLine("picture {0} x {1} cells, {2} frequencies; {3} cells hold a point (the mask)", set.NX, set.NY, rays.NFreqs(), cells);
            TextWriter before = melvania.lib.Gen.LogWin.Default.LogEx;
            melvania.lib.Gen.LogWin.Default.LogEx = log;
            try
            {
                MFFindOptXTalk xt = new MFFindOptXTalk(new RSPadCS(tb.rsp, ScanPicCS.FromGridRect(tb.rsp.Grid)), rays);
                xt.FindHFXTalk();
                xt.FindBR18XTalk();
            }
            finally
            {
                melvania.lib.Gen.LogWin.Default.LogEx = before;
            }
            return log.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
