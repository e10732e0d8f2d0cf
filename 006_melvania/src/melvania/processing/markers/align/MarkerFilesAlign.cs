/*
 * Merges marker measurements from several scan files into one averaged marker base, rigidly
 * aligning each scan to it. MarkerFilesAlign parses option keys, loads each file into a FileInfo,
 * optionally takes the first file as a given reference base, then seeds a list of MarkerInfo
 * entries either by name-based alignment or by geometric correspondence matching. It then repeats
 * passes that align all scans and recompute the averages, until the largest marker shift is small
 * or stops improving. After that it maps the result onto the given base if there is one and writes
 * averaged markers, CSV and TXT statistics and per-scan transforms. FileInfo owns one scan's
 * markers and its accumulated transform, MarkerInfo keeps per-name running sums that ReBase resets
 * and refills on each pass, and the static counter for generated P$ names is shared by all
 * FileInfo instances.
 */
using norlania.lib;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.processing.markers.io;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace melvania.processing.markers.align {
    /// <summary>
    /// Holds the parsed options and the working state of one alignment run; m_files and m_base are
    /// rebuilt at the start of each Process call.
    /// </summary>
    public class MarkerFilesAlign {
        /// <summary>
        /// Merged marker base: one MarkerInfo per marker name, filled from every scan and
        /// recomputed by ReBase.
        /// </summary>
        List<MarkerInfo> m_base;
        List<FileInfo> m_files;
        /// <summary>
        /// Set by the base option; Process clears it when no file was taken as base.
        /// </summary>
        bool m_usebase;
        string m_outmrk;
        string m_outcsv;
        bool m_outtrans;
        /// <summary>
        /// Scale passed to the readers; 0 when no units option is given, and the non-mrk output
        /// step then uses 1000 instead.
        /// </summary>
        double m_units;
        /// <summary>
        /// Defaults to 50000000; a maxdist option value is multiplied by 1e6, so maxdist:50 gives
        /// the same value as the default.
        /// </summary>
        double m_maxdist;
        List<string> m_fnames;
        bool m_bcs;
        bool m_free;
        bool m_improve;
        bool m_updbase;
        /// <summary>
        /// 0 keeps all markers, 1 front only, 2 back only, 3 merges front and back copies of the
        /// same name; see MarkerSelectConj.
        /// </summary>
        int m_mode;
        /// <summary>
        /// Markers of the given base file, or null when none was used.
        /// </summary>
        List<MarkerAA> m_mbase;

        /// <summary>
        /// Each key's first character is skipped as a prefix, and text after the first colon is the
        /// option value: for "-maxdist:20" val is "maxdist" and valpars "20", giving m_maxdist 2e7.
        /// Unknown names are ignored, and the last of front, back and mergeconj wins.
        /// </summary>
        public MarkerFilesAlign(List<string> _files, List<string> _keys) {
            m_fnames = _files;
            m_maxdist = 50000000;
            foreach (string key in _keys) {
                string val = key.Substring(1);
                int pos = key.IndexOf(':');
                string valpars = "";
                if (pos >= 0) {
                    valpars = key.Substring(pos + 1);
                    val = key.Substring(1, pos - 1);
                }
                switch (val.ToLower()) {
                    case "base":
                        m_usebase = true;
                        break;
                    case "basecs":
                        m_bcs = true;
                        break;
                    case "units":
                        m_units = FindUnits(valpars);
                        break;
                    case "maxdist":
                        m_maxdist = (double.Parse(valpars) * 1000000.0);
                        break;
                    case "outmrk":
                        m_outmrk = valpars;
                        break;
                    case "outcsv":
                        m_outcsv = valpars;
                        break;
                    case "outtrans":
                        m_outtrans = true;
                        break;
                    case "free":
                        m_free = true;
                        break;
                    case "improve":
                        m_improve = true;
                        break;
                    case "mergeconj":
                        m_mode = 3;
                        break;
                    case "front":
                        m_mode = 1;
                        break;
                    case "back":
                        m_mode = 2;
                        break;
                    case "updbase":
                        m_updbase = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Appends to the same list object passed to the constructor, so the caller's list grows
        /// too.
        /// </summary>
        public void AddFile(string s) { m_fnames.Add(s); }

        /// <summary>
        /// err is only filled by SaveStat, so it stays all zero when no outcsv option is set.
        /// </summary>
        public void Process(out double[] err) {
            err = new double[4]; // result errors: [0..1] - front, [2..3] - align(if defined)
            string _base = null;
            m_files = new List<FileInfo>();
            foreach (string fname in m_fnames) {
                // With the base option the first name is held back as the reference base and is
                // not aligned as a scan.
                if (m_usebase && _base == null) {
                    _base = fname;
                    continue;
                }
                FileInfo finf = new FileInfo(fname, m_units, m_maxdist, m_mode, m_bcs);
                if (m_improve) {
                    // With improve, each scan starts from the transform stored in the file of the
                    // same name with extension tra, as written by SaveTrans.
                    finf.ApplyTrans(Matr.LoadMatr(Path.ChangeExtension(fname, "tra")));
                }
                m_files.Add(finf);
            }
            if (_base != null) {
                FileInfo finf = new FileInfo(_base, m_units, m_maxdist, m_mode, m_bcs);
                m_mbase = finf.Markers;
                // Raises the shared P$ counter to the base's highest P$ number, so newly generated
                // names start above it.
                FileInfo.SetCBase(m_mbase);
            } else
                m_usebase = false;
            m_base = new List<MarkerInfo>();

            // First pass builds the merged base in file order: each scan is aligned to what is
            // there so far, or to the given base, and then added. Free and improve match markers
            // by geometry and rename them; otherwise names must already agree.
            foreach (FileInfo f in m_files) {
                if (m_improve || m_free)
                    f.AddToFreeBase(m_base, m_mbase, m_improve);
                else
                    f.AlignToBase(m_base, m_mbase, true);
            }
            // Turns the running means built by AppendBase into averages over every scan's current
            // positions.
            ReBase();
            double minptmax = double.MaxValue;
            // iter counts passes since the last new minimum, so the loop stops once the largest
            // shift drops under 10 (reported in um) or after six passes in a row without a new
            // minimum. Example: shifts 40, 12, 15, 13 and so on end after six passes following 12.
            for (int iter = 0; ; ) {
                double ptmax = 0;
                foreach (FileInfo file in m_files) {
                    // A non-first alignment only moves the scan and adds no names; with a given
                    // base every scan is fitted to it rather than to the averages.
                    double ptmaxc = file.AlignToBase(m_base, m_mbase, false);
                    if (ptmaxc > ptmax)
                        ptmax = ptmaxc;
                }
                Console.WriteLine("Max Shift: {0:F0} um", ptmax);
                ReBase();
                if (ptmax < 10)
                    break;
                if (ptmax < minptmax) {
                    minptmax = ptmax;
                    iter = 0;
                } else //no improvement; exit
                    if (++iter > 5)
                        break;
            }

            // Built from BaseCoord, which after ReBase equals each marker's averaged position.
            List<MarkerAA> avg = MarkerInfo.GetAvgMarkers(m_base);

            if (_base != null) {
                // Maps the averaged result onto the given base with a fit over shared names; null
                // when fewer than three names are shared, and then the scans stay where they are.
                Matr T = FindTrans(avg, m_mbase, true);
                if (T != null)
                    foreach (FileInfo f in m_files)
                        f.ApplyTrans(T);
                ReBase();
                avg = MarkerInfo.GetAvgMarkers(m_base); //recalc
            }
            
            if (m_outmrk != null) {
                // With updbase the given base file's content is combined with the averages through
                // UpdateMrkFile instead of a fresh save.
                if (m_updbase && _base != null) {
                    MarkerIO.UpdateMrkFile(_base, avg, m_outmrk, true);
                } else {
                    // The output extension picks the format: mrk is written with a units 1 header,
                    // xyz converts each marker with un first, and any other goes through SaveTopo
                    // with comma-tab separators.
                    string ext = Path.GetExtension(m_outmrk).Substring(1).ToLower();
                    if (ext == "mrk")
                        MarkerIO.SaveFile(m_outmrk, avg, new string[] { "# Averaged marker base", "#units 1" }, false);
                    else {
                        double un = m_units == 0 ? 1000 : m_units;
                        if (ext == "xyz") {
                            foreach (MarkerAA m in avg)
                                m.Convert(un, null, true);
                            MarkerIO.SaveFile(m_outmrk, avg, new string[0], true);
                        } else
                            MarkerIO.SaveTopo(m_outmrk, avg, un, false, ",\t");
                    }
                }
            }
            
            if (m_outcsv != null) {
                SaveStat(err);
            }

            // Writes each scan's composed transform beside it, the file the improve option reads
            // back.
            if (m_outtrans) {
                foreach (FileInfo f in m_files) {
                    f.SaveTrans();
                }
            }
        }

        /// <summary>
        /// Writes a CSV with one row per merged marker and a per-scan summary below it, plus a
        /// tab-separated TXT with one row per scan. It fills err: err[0] is the RMS distance of
        /// every scan observation of a base-matched marker from its average, err[1] the largest
        /// per-scan RMS among them, err[2] the RMS and err[3] the maximum of average-to-base
        /// distances.
        /// </summary>
        void SaveStat(double[] err) {
            Console.WriteLine("Save stat: " + m_outcsv);
            StreamWriter sw = new StreamWriter(m_outcsv);
            string basecols = m_usebase ? "XBase,YBase,ZBase,ErrBase," : "";
            // Each scan gets two columns, a label and an error cell, matching the two cells added
            // per scan in each row.
            string head = "Name,X,Y,Z," + basecols + "NMrk,Err";
            foreach (FileInfo f in m_files)
                head += "," + Path.GetFileNameWithoutExtension(f.Name) + ",";
            sw.WriteLine(head);
            int ccbase = 0;
            int ccstat = 0;
            foreach (MarkerInfo p in m_base) {
                string name = p.Name;
                VD3 pt = p.GetAverage();
                string files = "";
                bool isBase = false;
                if (m_mbase != null) {
                    MarkerAA found = m_mbase.Find(x => x.Name == name);
                    if (found == null)
                        files = ",,,,";
                    else {
                        VD3 ptbase = found.Point3D;
                        double derr = ptbase.Dist(ref pt);
                        files = string.Format("{0:F0},{1:F0},{2:F0},{3},",
                            ptbase.X, ptbase.Y, ptbase.Z, InvDouble.toString(derr, "F2"));
                        err[2] += derr * derr;
                        err[3] = Math.Max(err[3], derr);
                        ccbase++;
                        isBase = true;
                    }
                }
                string s = string.Format("{0},{1:F0},{2:F0},{3:F0},{4}{5},{6}",
                    p.Name, pt.X, pt.Y, pt.Z,
                    files,
                    p.NMrk, InvDouble.toString(p.GetErr(), "F2"));
                foreach (FileInfo f in m_files) {
                    int cnt = 0;
                    double sd = 0;
                    // The default label is the name after its last $, or the whole name when there
                    // is none; for renamed markers CorrNames gives the name the scan originally
                    // used.
                    string cnm = name.Substring(name.LastIndexOf('$') + 1);
                    string cfil = Path.GetFileNameWithoutExtension(f.Name).Replace(' ', '_');
                    foreach (MarkerAA ff in f.Markers) {
                        if (ff.Name == name) {
                            sd += ff.Point3D.Dist2(pt);
                            if (f.CorrNames.ContainsKey(name))
                                cnm = f.CorrNames[name];
                            cnt++;
                        }
                    }
                    double derr = 0;
                    if (cnt != 0) {
                        // RMS distance of this scan's same-named markers from the average: two
                        // copies at distances 3 and 4 give sqrt((9+16)/2), about 3.54.
                        derr = Math.Sqrt(sd / cnt);
                        s += "," + cfil + "$" + cnm + "," +
                            InvDouble.toString(derr, "F2");
                    } else
                        s += ",,";
                    // Only markers also present in the given base feed err[0] and err[1].
                    if (isBase) {
                        ccstat += cnt;
                        err[0] += sd;
                        err[1] = Math.Max(derr, err[1]);
                    }
                }
                sw.WriteLine(s);
            }
            if (ccstat != 0)
                err[0] = Math.Sqrt(err[0] / ccstat);
            if (ccbase != 0)
                err[2] = Math.Sqrt(err[2] / ccbase);
            sw.WriteLine();
            // The TXT file gets no header; only the per-scan rows below go into it.
            StreamWriter swh = new StreamWriter(Path.ChangeExtension(m_outcsv, "txt"));
            string head1 = "Scan,NPairs,Err";
            if (m_usebase)
                head1 += ",BMarkers,ErrBase";
            // The summary header goes into the CSV after an empty line, not into the TXT file.
            sw.WriteLine(head1);
            foreach (FileInfo f in m_files) {
                string name = Path.GetFileNameWithoutExtension(f.Name);
                int ii = 0;
                int ij = 0;
                double sda = 0;
                int cntbs = 0;
                double sdabs = 0;
                foreach (MarkerAA m in f.Markers) {
                    string n1 = m.Name;
                    VD3 pt = m.Point3D;
                    MarkerInfo mi = m_base.Find(x => x.Name == m.Name);
                    if (mi != null) {
                        // cnt is NMrk - 1, so a marker observed three times adds 2 to ii and its
                        // squared distance twice to sda; ij counts markers with cnt above zero.
                        int cnt = mi.NMrk - 1;
                        ii += cnt;
                        sda += mi.GetAverage().Dist2(pt) * cnt;
                        if (cnt > 0)
                            ij++;
                    }
                    if (m_mbase != null) {
                        MarkerAA mi2 = m_mbase.Find(x => x.Name == m.Name);
                        if (mi2 != null) {
                            cntbs += 1;
                            sdabs += mi2.Point3D.Dist2(pt);
                        }
                    }
                }
                if (ii != 0)
                    sda = Math.Sqrt(sda / ii);
                if (cntbs != 0)
                    sdabs = Math.Sqrt(sdabs / cntbs);

                string basepars = m_usebase ? string.Format(",{0},{1}", cntbs, InvDouble.toString(sdabs, "F2")) : "";
                sw.WriteLine("{0},{1},{2}{3}", name, ii, InvDouble.toString(sda, "F2"), basepars);

                // The TXT row uses the base statistics when a base was given, otherwise the pair
                // statistics; fewer than three usable markers writes count 0 and error -1.
                int curcnt = m_usebase ? cntbs : ii;
                double curerr = m_usebase ? sdabs : sda;
                int curcc = m_usebase ? cntbs : ij;
                if (curcc < 3)
                    swh.WriteLine("{0}\t0\t-1", name);
                else
                    swh.WriteLine("{0}\t{1}\t{2:F3}", name, curcnt, curerr);
            }
            sw.Close();
            swh.Close();
        }

        /// <summary>
        /// Pairs each marker of _mres with the first same-named marker in _mbase and fits a
        /// transform that moves the _mres points onto the _mbase points; names absent from _mbase
        /// are skipped, and fewer than three pairs returns null.
        /// </summary>
        internal static Matr FindTrans(List<MarkerAA> _mres, List<MarkerAA> _mbase, bool _first) {
            List<VD3> fixpts = new List<VD3>();
            List<VD3> movpts = new List<VD3>();
            foreach (MarkerAA mr in _mres) {
                MarkerAA m = _mbase.Find(x => x.Name == mr.Name);
                if (m != null) {
                    fixpts.Add(m.Point3D);
                    movpts.Add(mr.Point3D);
                }
            }
            if (movpts.Count < 3)
                return null;
            return MarkersAlign.DoAlign(fixpts.ToArray(), movpts.ToArray(), false);
        }

        /// <summary>
        /// Looks up the scale one position after the unit's index: mcm and um give 1, cm 1e4, in
        /// 2.54e4, ft 3.048e5, m 1e6, all in micrometres. An unknown or empty unit gives index -1 +
        /// 1 = 0, which yields 1e3.
        /// </summary>
        double FindUnits(string _unit) {
            string[] Dist3DUnits = { "mcm", "um", "cm", "in", "ft", "m" };
            double[] Dist3DCoefs = { 1e3, 1, 1, 1e4, 2.54e4, 3.048e5, 1e6 };
            return Dist3DCoefs[1 + Array.IndexOf(Dist3DUnits, _unit)];
        }

        /// <summary>
        /// The order matters: counts are reset, then each scan's points are summed and measured
        /// against the old BaseCoord, so GetErr reflects spread about the previous base, and only
        /// then does BaseCoord become the new average. Entries with no points keep their BaseCoord.
        /// </summary>
        void ReBase() {
            foreach (MarkerInfo p in m_base)
                p.Reset();
            foreach (FileInfo f in m_files)
                f.AddToStat(m_base);
            foreach (MarkerInfo p in m_base)
                p.SetBase(p.GetAverage());
        }
    }

    /// <summary>
    /// One scan: its markers, which every transform moves in place, the product of all applied
    /// transforms in MTrans, and a map from new to original name for renamed markers.
    /// </summary>
    class FileInfo {
        internal string Name;
        internal List<MarkerAA> Markers;
        internal Dictionary<string, string> CorrNames;
        internal Matr MTrans = Matr.Identity;

        internal FileInfo(string _fname, double _units, double _maxdist, int _mode, bool _baseCS) {
            Name = _fname;
            string ext = Path.GetExtension(_fname).Substring(1).ToLower();
            // With basecs, a CSV file is read through the csv:base variant of the reader.
            if (ext == "csv")
                if (_baseCS)
                    ext = "csv:base";
            List<MarkerAA> mres = MarkerIO.ReadMarkerFile(_fname, ext, _units, _maxdist);
            Markers = MarkerInfo.MarkerSelectConj(mres, _mode);
            CorrNames = new Dictionary<string, string>();
        }

        /// <summary>
        /// Last generated P$ number, static and shared by all scans; each unmatched marker in
        /// AddToFreeBase takes the next one, starting at P$1001 unless SetCBase raised it.
        /// </summary>
        static int CBase = 1000;

        /// <summary>Align with base and optionally add to it</summary>
        /// <param name="_base">given base</param>
        /// <param name="_givenbase">marker list of given base</param>
        /// <param name="_first">1st alignment in the chain base -> scans -> base</param>
        internal double AlignToBase(List<MarkerInfo> _base, List<MarkerAA> _givenbase, bool _first) {
            // Fits to the given base when there is one, else to the current merged base
            // coordinates.
            List<MarkerAA> allmarkers = _givenbase ?? MarkerInfo.GetAvgMarkers(_base);
            double ptmax = 0;
            if (allmarkers.Count > 0) {
                Matr T = MarkerFilesAlign.FindTrans(Markers, allmarkers, _first);
                // With fewer than three shared names it returns 0 before the adding step, so on
                // the first pass such a scan adds no markers. An empty target (first scan, no
                // given base) skips the fit, and that scan's frame becomes the base frame.
                if (T == null)
                    return 0;
                ptmax = ApplyTrans(T);
            }
            if (_first) { // in a case when we updating a base
                // Unseen names get a new MarkerInfo that takes the given base's marker type; each
                // marker's position then updates its entry's running mean.
                foreach (MarkerAA m in Markers) {
                    MarkerInfo mi = _base.Find(x => x.Name == m.Name);
                    if (mi == null) {
                        mi = new MarkerInfo(m.Name);
                        if (_givenbase != null) {
                            MarkerAA mbase = _givenbase.Find(x => x.Name == m.Name);
                            if (mbase != null)
                                mi.Type = mbase.Type;
                        }
                        _base.Add(mi);
                    }
                    mi.AppendBase(m.Point3D);
                }
            }
            return ptmax;
        }

        internal void AddToStat(List<MarkerInfo> _base) {
            foreach (MarkerAA m in Markers) {
                MarkerInfo mi = _base.Find(x => x.Name == m.Name);
                if (mi != null)
                    mi.AddPoint(m.Point3D);
            }
        }

        internal static void SetCBase(List<MarkerAA> _givenbase) {
            foreach (MarkerAA m in _givenbase) {
                string s = m.Name;
                int dg;
                // Only names of the form P$ followed by an integer count, and the counter only
                // rises.
                if (s.StartsWith("P$") && int.TryParse(s.Substring(2), out dg) && dg >= CBase)
                    CBase = dg;
            }
        }
        /// <summary>Find correspondence between given base (adds new markers) and fits by distance and adds to it</summary>
        /// <param name="_base">given base</param>
        /// <param name="_givenbase">marker list of given base</param>
        internal void AddToFreeBase(List<MarkerInfo> _base, List<MarkerAA> _givenbase, bool usepos) {
            // Collapses same-named markers of the name-sorted list into their average before
            // matching.
            List<MarkerAA> mnar = MarkerInfo.Combine(Markers);
            Dictionary<string, string> corr = new Dictionary<string, string>(); // name-name for free align
            List<MarkerAA> mbase;
            // Without improve, only the given base (or the merged base when there is none) is
            // searched; with improve, the merged base plus given-base markers not yet in it.
            if (!usepos) {
                mbase = _givenbase ?? MarkerInfo.GetAvgMarkers(_base);
            } else { // not exactly by pos
                mbase = MarkerInfo.GetAvgMarkers(_base);
                if (_givenbase != null) {
                    foreach (MarkerAA m in _givenbase)
                        if (!mbase.Exists(a => a.Name == m.Name))
                            mbase.Add(m);
                }
            }
            int mnum = mbase.Count;
            if (mnum > 0) {
                Constell3DReport cfr;
                // corr maps each column-1 name of a matched row to its column-0 name and is then
                // looked up with this scan's marker names.
                MarkerAA[,] fnd = Constellations3D.FindCorrespondence(mbase, mnar, 10000, false, usepos, out cfr);
                int MaxCor = fnd.GetLength(0);
                Console.WriteLine("For {0}: {1} markers in {2} detected", Name, MaxCor, usepos ? "matching by pos" : "free matching");
                for (int i = 0; i < MaxCor; i++) {
                    corr.Add(fnd[i, 1].Name, fnd[i, 0].Name);
                }
            }
            // process found correspondence
            foreach (MarkerAA m in Markers) {
                if (corr.ContainsKey(m.Name))
                    m.Name = corr[m.Name];
                else {
                    string s = "P$" + (++CBase);
                    corr.Add(m.Name, s);
                    m.Name = s;
                }
            }
            // CorrNames is the inverse, new name to original, which SaveStat uses for labels.
            foreach (var kv in corr)
                CorrNames.Add(kv.Value, kv.Key);
            // With improve, the fit and the add step target only the merged base, not the given
            // base.
            AlignToBase(_base, usepos ? null : _givenbase, true); // align to base and add to it
        }

        /// <summary>
        /// Moves every marker, returns the largest single displacement, and multiplies MTrans by
        /// MTr on the right so MTrans covers all transforms applied.
        /// </summary>
        internal double ApplyTrans(Matr MTr) {
            double ptmax = 0;
            foreach (MarkerAA m in Markers) {
                VD3 pt = m.Point3D;
                m.Point3D = MTr.Apply(ref pt);
                ptmax = Math.Max(ptmax, m.Point3D.Dist(ref pt));
            }
            MTrans = MTrans * MTr;
            return ptmax;
        }

        internal void SaveTrans() {
            // Overwrites the tra file beside the scan, writing CRLF line ends.
            string fname = Path.ChangeExtension(Name, ".tra");
            StreamWriter sw = new StreamWriter(fname);
            sw.NewLine = "\r\n";
            MTrans.Save(sw, 1);
            sw.Close();
        }
    }

    /// <summary>
    /// Per-name entry of the merged base: BaseCoord is the current position, NFiles counts
    /// first-pass contributions, and NMrk, SumCoord and SumErr hold the sums of the latest ReBase.
    /// </summary>
    public class MarkerInfo {
        internal string Name;
        internal MarkerType Type = MarkerType.Rectangular;
        internal VD3 BaseCoord;
        internal int NFiles;
        internal int NMrk;
        private VD3 SumCoord;
        private double SumErr;
        internal double LastSDErr;

        internal MarkerInfo(string _name) {
            Name = _name;
            Reset();
        }
        internal void Reset() {
            NMrk = 0;
            SumCoord = new VD3(0, 0, 0);
            SumErr = 0;
        }
        internal void SetBase(VD3 _base) { BaseCoord = _base; }
        /// <summary>
        /// With no points since Reset it falls back to BaseCoord.
        /// </summary>
        internal VD3 GetAverage() {
            if (NMrk == 0)
                return BaseCoord;
            else
                return SumCoord * (1.0 / NMrk);
        }
        /// <summary>
        /// RMS distance of the summed points from the BaseCoord held when each was added; the
        /// result is also kept in LastSDErr.
        /// </summary>
        internal double GetErr() { 
            return LastSDErr = NMrk == 0 ? 0 : Math.Sqrt(SumErr / NMrk); 
        }
        internal double DistToBase(VD3 _pt) { return BaseCoord.Dist(ref _pt); }
        internal void AddPoint(VD3 _pt) {
            ++NMrk;
            SumCoord.NAdd(ref _pt);
            // Measured against the BaseCoord in place before ReBase replaces it.
            SumErr += BaseCoord.Dist2(_pt);
        }

        /// <summary>
        /// Builds new Rectangular markers from BaseCoord, whatever Type holds.
        /// </summary>
        internal static List<MarkerAA> GetAvgMarkers(List<MarkerInfo> _base) {
            List<MarkerAA> ret = new List<MarkerAA>();
            foreach (MarkerInfo m in _base)
                ret.Add(new MarkerAA(m.Name, m.BaseCoord.X, m.BaseCoord.Y, m.BaseCoord.Z, MarkerType.Rectangular));
            return ret;
        }

        /// <summary>
        /// Names ending in ^^ are the copies kept by the back option: modes 0 and 3 keep all with
        /// the suffix removed, 1 keeps only unsuffixed ones unchanged, 2 only suffixed ones,
        /// renamed. Any other mode gives an empty list. Sorting lets Combine, in mode 3, average a
        /// front and back copy of the same name.
        /// </summary>
        public static List<MarkerAA> MarkerSelectConj(List<MarkerAA> lst, int _mode) {
            List<MarkerAA> res = new List<MarkerAA>();
            switch (_mode) {
                case 0:
                case 3:
                    foreach (MarkerAA m in lst)
                        res.Add(new MarkerAA(m, RName(m.Name)));
                    break;
                case 1:
                    foreach (MarkerAA m in lst)
                        if (!m.Name.EndsWith("^^"))
                            res.Add(m);
                    break;
                case 2:
                    foreach (MarkerAA m in lst)
                        if (m.Name.EndsWith("^^"))
                            res.Add(new MarkerAA(m, RName(m.Name)));
                    break;
            }
            res.Sort((a, b) => { return a.Name.CompareTo(b.Name); });
            if (_mode == 3)
                res = Combine(res);

            return res;
        }

        internal static string RName(string x) {
            if (x.EndsWith("^^"))
                return x.Substring(0, x.Length - 2);
            return x;
        }

        /// <summary>
        /// Averages runs of equal adjacent names, so the input must be sorted: A(0,0,0), A(2,0,0),
        /// B(1,1,1) give A(1,0,0) and B(1,1,1), typed Unknown. Empty input gives an empty list.
        /// </summary>
        internal static List<MarkerAA> Combine(List<MarkerAA> _base) {
            List<MarkerAA> ab = new List<MarkerAA>();
            int cnt = 0;
            VD3 pt = new VD3(0, 0, 0);
            string m = null;
            foreach (MarkerAA mm in _base) {
                if (mm.Name != m) {
                    if (m != null)
                        ab.Add(new MarkerAA(m, pt.X / cnt, pt.Y / cnt, pt.Z / cnt, MarkerType.Unknown));
                    cnt = 1;
                    pt = mm.Point3D;
                    m = mm.Name;
                } else {
                    pt += mm.Point3D;
                    cnt++;
                }
            }
            if (m != null)
                ab.Add(new MarkerAA(m, pt.X / cnt, pt.Y / cnt, pt.Z / cnt, MarkerType.Unknown));
            Console.WriteLine("res:{0}mrk, base:{1}mrk", ab.Count, _base.Count);
            return ab;
        }

        /// <summary>
        /// Running mean over first-pass contributions: with NFiles 2, BaseCoord (0,0,0) and a new
        /// point (3,0,0), mult is 1/3 and BaseCoord becomes (1,0,0).
        /// </summary>
        internal void AppendBase(VD3 _pt) {
            if (NFiles == 0)
                BaseCoord = _pt;
            else { // adjusting base coord
                double mult = 1.0 / (NFiles + 1);
                BaseCoord = BaseCoord * (1 - mult) + _pt * mult;
            }
            ++NFiles;
        }
    }

    class VecPair {
        internal VD3 fix, mov;
        internal double W;
    }

}
