/*
 * Parses scanner settings out of the comment sections of a C3D file and turns them into typed
 * values. ScanParams keeps each setting as the raw string it was read as and converts it on
 * request into angles, resolutions or ratios. C3DHeader adds free-form parameters, the location of
 * an embedded preview and a text report. C3DInfo adds temperature readings and per-pass sweep
 * data. FillC3DInfo opens the file through MFC3DFile, runs it with MFProcHead.Loop and fills one
 * C3DHeader or C3DInfo from each tag-0 section. In header-only mode it calls EndProcess at the
 * first section of any other tag.
 */
using System;
using melvania.processing.mflib.common;

namespace melvania.processing.mflib.readc3d
{
    /// <summary>
    /// Значения некоторых параметров, устанавливаемых при сканировании
    /// </summary>
    public class ScanParams
    {
        /// <summary>
        /// The fields hold the raw strings read from the file, and null means the setting was not
        /// present; the getters below treat null as a default value.
        /// </summary>
        public string ConfigName;
        public string ScanTime;
        public string ScannerId;

        public string FOV;

        public string HDens;
        public string VDens;

        public string FreqRatio;

        public string AngleStart;
        public string AngleEnd;

        public string FullScan;

        public string UserPanZero;
        public string ZeroPanIndex;

        public string ScanAreas;

        public ScanParams() { }
        /// <summary>
        /// Copies the string settings from another instance, so a C3DHeader can seed a plain
        /// ScanParams.
        /// </summary>
        public ScanParams(ScanParams head)
        {
            ConfigName = head.ConfigName;
            ScanTime = head.ScanTime;
            ScannerId = head.ScannerId;
            FOV = head.FOV;
            HDens = head.HDens;
            VDens = head.VDens;
            FreqRatio = head.FreqRatio;
            AngleStart = head.AngleStart;
            AngleEnd = head.AngleEnd;
            FullScan = head.FullScan;
            UserPanZero = head.UserPanZero;
            ZeroPanIndex = head.ZeroPanIndex;
        }

        /// <summary>
        /// A missing HDens leaves the resolution at its default, and a present one is parsed as
        /// points per degree through InvDouble.Parse.
        /// </summary>
        public norlania.lib.math.SphericalResolution GetHRes()
        {
            norlania.lib.math.SphericalResolution r = new norlania.lib.math.SphericalResolution();
            if (HDens != null)
                r.PPD = norlania.lib.math.InvDouble.Parse(HDens);
            return r;
        }
        public norlania.lib.math.SphericalResolution GetVRes()
        {
            norlania.lib.math.SphericalResolution r = new norlania.lib.math.SphericalResolution();
            if (VDens != null)
                r.PPD = norlania.lib.math.InvDouble.Parse(VDens);
            return r;
        }

        /// <summary>
        /// Returns 0 when no ratio was read, and C3DInfo.GetInfo treats 0 as "use the horizontal
        /// step unchanged".
        /// </summary>
        public double GetFreqRatio()
        {
            if (FreqRatio == null)
                return (0);
            double r = norlania.lib.math.InvDouble.Parse(FreqRatio);
            return r;
        }

        /// <summary>
        /// Full volume is detected from the first letter only, so "True", "true" and "t..." all
        /// give true.
        /// </summary>
        public bool GetIsFullVolume()
        {
            return (FullScan != null && FullScan.ToLower()[0] == 't');
        }

        /// <summary>
        /// A full-volume scan always starts at 0 degrees, whatever LeftAngle says.
        /// </summary>
        double getAStartDeg()
        {
            if (GetIsFullVolume())
                return (0);
            if (AngleStart == null)
                return (0);
            return norlania.lib.math.InvDouble.Parse(AngleStart);
        }

        /// <summary>
        /// For a full-volume scan the end angle is a fixed 185 degrees, so GetFOV gives 185.
        /// </summary>
        double getAEndDeg()
        {
            if (GetIsFullVolume())
                return (185.0); // much more than 180 deg for fillEagerFile to work properly
                // when no full-loop scans are present in data set

            double aStart = getAStartDeg();
            // The sweep width comes from AngleEnd minus start, or from FOV when no end angle was
            // read, and is capped at 359 degrees: start 10 and end 400 give width 390, capped to
            // 359, so the end is 369; with neither set, the end equals the start.
            double aMax = 0;
            if (AngleEnd != null)
                aMax = norlania.lib.math.InvDouble.Parse(AngleEnd) - aStart;
            else if (FOV != null)
                aMax = norlania.lib.math.InvDouble.Parse(FOV);
            return (aStart + Math.Min(359.0, aMax));
        }

        public norlania.lib.math.SphericalAngle GetAStart() { norlania.lib.math.SphericalAngle r = new norlania.lib.math.SphericalAngle(); r.Deg = getAStartDeg(); return r; }
        public norlania.lib.math.SphericalAngle GetAEnd() { norlania.lib.math.SphericalAngle r = new norlania.lib.math.SphericalAngle(); r.Deg = getAEndDeg(); return r; }
        /// <summary>
        /// Field of view is end minus start as SphericalAngle values.
        /// </summary>
        public norlania.lib.math.SphericalAngle GetFOV() { return GetAEnd() - GetAStart(); }

        /// <summary>
        /// True when either pan-zero setting is present, even if the other is null.
        /// </summary>
        public bool HaveUPZ() { return (UserPanZero != null || ZeroPanIndex != null); }
        public norlania.lib.math.SphericalAngle GetUPZ()
        {
            norlania.lib.math.SphericalAngle r = new norlania.lib.math.SphericalAngle();
            if (UserPanZero != null)
                r.Deg = norlania.lib.math.InvDouble.Parse(UserPanZero);
            return r;
        }
        public norlania.lib.math.SphericalAngle GetZPI()
        {
            norlania.lib.math.SphericalAngle r = new norlania.lib.math.SphericalAngle();
            if (ZeroPanIndex != null)
                r.Deg = norlania.lib.math.InvDouble.Parse(ZeroPanIndex);
            return r;
        }
        /// <summary>
        /// With no '.' in the text, commas are taken as decimal separators, so "10,5;20;30;40"
        /// becomes four values 10.5, 20, 30, 40; otherwise both ',' and ';' separate values.
        /// </summary>
        public norlania.lib.math.SphericalAngle[] GetScanAreas()
        {
            if (ScanAreas == null)
                return null;
            string[] args;
            if (!ScanAreas.Contains("."))
                args = ScanAreas.Replace(',', '.').Split(';');
            else
                args = ScanAreas.Split(new char[] { ',', ';' });
            // The count is rounded down to a multiple of four, so 9 values keep 8 and 3 values
            // give an empty array.
            int nn = args.Length & ~3;
            norlania.lib.math.SphericalAngle[] r = new norlania.lib.math.SphericalAngle[nn];
            for (int i = 0; i < nn; i++)
                r[i].Deg = norlania.lib.math.InvDouble.Parse(args[i]);
            return (r);
        }
    }

    /// <summary>
    /// Header information structure
    /// </summary>
    public class C3DHeader : ScanParams
    {
        // Free-form scanning parameters
        public string Name;

        /// <summary>
        /// Free-form parameters F0 to F2 and G are stored as read and are not interpreted here.
        /// </summary>
        public string F0;
        public string F1;
        public string F2;

        public string G;

        // Provide access to data file section (preview file)
        public string PrvName;
        /// <summary>
        /// Stays -1 until a "PrvFile" comment is seen, so -1 means no preview section.
        /// </summary>
        public long PrvOffset = -1;
        public int PrvLength;

        public virtual string GetInfo()
        {
            System.Text.StringBuilder ss = new System.Text.StringBuilder(1000);
            AppendInfo(ss);
            return (ss.ToString());
        }

        /// <summary>
        /// Writes one "Key=value" line per setting, each ended by CRLF; null settings print as
        /// empty values.
        /// </summary>
        protected void AppendInfo(System.Text.StringBuilder s)
        {
            s.AppendFormat("Name={0}\r\n", Name);
            s.AppendFormat("Date={0}\r\n", ScanTime);
            s.AppendFormat("Scanner Id={0}\r\n", ScannerId);
            s.AppendFormat("Config={0}\r\n", ConfigName);
            s.AppendFormat("HDens={0} lpd\r\n", HDens);
            s.AppendFormat("VDens={0} ppd\r\n", VDens);
            s.AppendFormat("FreqRatio={0}\r\n", FreqRatio);
            s.AppendFormat("FOV={0}\r\n", FOV);
            s.AppendFormat("AStart={0} deg\r\n", AngleStart);
            s.AppendFormat("AEnd={0} deg\r\n", AngleEnd);
            s.AppendFormat("IsFullVolume={0}\r\n", FullScan);
        }
    }

    /// <summary>
    /// Расширенная информация о С3Д-файле (актуальное время сканирования)
    /// </summary>
    public class C3DInfo : C3DHeader
    {
        /// <summary>
        /// T[0,k] holds readings taken before and T[1,k] readings taken after, for k = 0 laser, 1
        /// receiver, 2 board; column 3 is not filled or printed.
        /// </summary>
        public string[,] T;
        public bool[] PassStarted;
        /// <summary>
        /// Per pass, judged by GetInfo: [0] start angle, [1] actual end angle, [2] number of
        /// points, [3] number of sectors; angles are in units of 2^32 per full turn.
        /// </summary>
        public int[,] passinfo;

        /// <summary>
        /// Fixes the number of passes in passinfo and PassStarted; GetInfo reports only passes
        /// whose PassStarted flag is set.
        /// </summary>
        private int MaxNPass = 10;

        public C3DInfo()
        {
            T = new string[2, 4];

            passinfo = new int[MaxNPass, 4];
            PassStarted = new bool[MaxNPass];
        }

        public override string GetInfo()
        {
            System.Text.StringBuilder ss = new System.Text.StringBuilder(8000);
            AppendInfo(ss);
            for (int ind = 0; ind < 3; ind++)
            {
                for (int ss0 = 0; ss0 < 2; ss0++)
                {
                    ss.AppendFormat("T[{0},{1}]={2}\r\n", ss0 == 0 ? "Start" : "End", ind, T[ss0, ind]);
                }
            }

            // zeta and fc are the horizontal and vertical step per point; later passes scale zeta
            // by FreqRatio unless the ratio is 0.
            norlania.lib.math.SphericalResolution r = GetHRes();
            double zeta = r.UnitsPerPoint;
            norlania.lib.math.SphericalResolution q = GetVRes();
            double fc = q.UnitsPerPoint;
            double fr = GetFreqRatio();
            double zfc = (fr == 0.0 ? zeta : zeta * fr);

            // Equals 4294967296 = 2^32.
            const double Freq = 1073741824.0 * 4;
            const double t1 = 11930464.711111111111111111111111; // 2^32/360

            for (int ii = 0; ii < MaxNPass; ii++)
            {
                // Pass 0 always uses the plain horizontal step zeta, and only later passes use the
                // ratio-scaled step.
                double swc = (ii == 0 ? zeta : zfc);
                if (PassStarted[ii])
                {
                    int np = passinfo[ii, 2];
                    int ns = passinfo[ii, 0];
                    int nf = passinfo[ii, 1];
                    ss.AppendFormat("For pass F{0}: NPoints={1},NSect={2},a0={3:F3}\r\n", ii, np, passinfo[ii, 3], ns / t1);
                    // The forecast end is start + points * fc / 2^32 * step, converted to degrees
                    // by t1; for example ns = 429496730 prints a0 = 36.000.
                    ss.AppendFormat("End Angle: Forecast: {0:F3}, Actual: {1:F3}\r\n", (ns + np / (Freq / fc) * swc) / t1, nf / t1);
                }
            }
            return (ss.ToString());
        }
    }

    /// <summary>
    /// Разборка С3Д файла
    /// </summary>
    public class FillC3DInfo : MFProcSection
    {
        /// <summary>
        /// pars is filled in both modes, and info is the same object when ReadInfo is used; info is
        /// set only when NeedInfo is true, which the T cases check before writing.
        /// </summary>
        private string m_fname;
        private C3DHeader pars;
        private C3DInfo info;

        private bool NeedInfo;

        public FillC3DInfo(string fname)
        {
            this.m_fname = fname;
        }

        /// <summary>
        /// Header-only mode: reading stops at the first non-comment section, so only leading
        /// comments are parsed.
        /// </summary>
        public C3DHeader ReadHeader()
        {
            pars = new C3DHeader();
            NeedInfo = false;
            ProcessFile();
            return pars;
        }

        /// <summary>
        /// Full mode: every section is visited, and temperature comments are stored as well.
        /// </summary>
        public C3DInfo ReadInfo()
        {
            info = new C3DInfo();
            pars = info;
            NeedInfo = true;
            ProcessFile();
            return info;
        }

        /// <summary>
        /// Name is set to the path before parsing; SetProcessor must run before Loop so that
        /// sections are routed to ProcessSection.
        /// </summary>
        public void ProcessFile()
        {
            pars.Name = m_fname;
            MFC3DFile file = new MFC3DFile(m_fname);

            file.SetProcessor(this);
            MFProcHead.Loop(new MFProcHead[] { file });
            file.EndProcess();
        }

        public override void ProcessSection(int tag, int len, MFC3DFile file,
            out bool WorkSect, out int lastPan)
        {
            // This processor never claims a section as work data and always reports lastPan 0.
            WorkSect = false;
            lastPan = 0;

            switch (tag)
            {
                case 0:
                    ProcessComment(file, len);
                    break;
                default:
                    // In header mode the first non-comment tag calls the inherited EndProcess; in
                    // info mode such sections are ignored.
                    if (!NeedInfo)
                        EndProcess();
                    break;
            }
        }

        public override void DoClose()
        {
        }

        public override void Abort()
        {
        }

        private void ProcessComment(MFC3DFile file, int len)
        {
            string Name = file.ReadCommentName();

            // When the name alone takes up the whole section length, there is no value and nothing
            // more is read.
            if (Name.Length == len)
                return;

            // Most settings accept a bare name and a path-prefixed alias; a later comment with the
            // same name overwrites an earlier one, except for ScannerId.
            switch (Name)
            {
                case "Params/F0":
                case "F0":
                    pars.F0 = file.ReadCommentRestUS();
                    break;

                case "Params/F1":
                case "F1":
                    pars.F1 = file.ReadCommentRestUS();
                    break;

                case "Params/F2":
                case "F2":
                    pars.F2 = file.ReadCommentRestUS();
                    break;

                case "Params/FOV":
                case "FOV":
                    pars.FOV = file.ReadCommentRestUS();
                    break;

                // Temperature values are only read in info mode; in header mode the comment value
                // is left unread.
                case "T_BEFORE_0":
                case "T_BEFORE0":
                case "T_BEFORE_LASER":
                    if (NeedInfo)
                        info.T[0, 0] = file.ReadCommentRestUS();
                    break;
                case "T_AFTER_0":
                case "T_AFTER0":
                case "T_AFTER_LASER":
                    if (NeedInfo)
                        info.T[1, 0] = file.ReadCommentRestUS();
                    break;
                case "T_BEFORE1":
                case "T_BEFORE_RECEIVER":
                    if (NeedInfo)
                        info.T[0, 1] = file.ReadCommentRestUS();
                    break;
                case "T_AFTER1":
                case "T_AFTER_RECEIVER":
                    if (NeedInfo)
                        info.T[1, 1] = file.ReadCommentRestUS();
                    break;
                case "T_BEFORE2":
                case "T_BEFORE_BOARD":
                    if (NeedInfo)
                        info.T[0, 2] = file.ReadCommentRestUS();
                    break;
                case "T_AFTER2":
                case "T_AFTER_BOARD":
                    if (NeedInfo)
                        info.T[1, 2] = file.ReadCommentRestUS();
                    break;

                case "CBUS Params/CBUS_P_S3DL1_A":
                case "CBUS Params/CBUS_P_S3DB_A":
                case "CBUS_P_S3DL1_A":
                case "CBUS_P_S3DB_A":
                    pars.G = file.ReadCommentRest();
                    break;

                case "HDens":
                case "Spherical/HDens":
                    pars.HDens = file.ReadCommentRestUS();
                    break;
                case "VDens":
                case "Spherical/VDens":
                    pars.VDens = file.ReadCommentRestUS();
                    break;

                case "Spherical/FreqRatio":
                    pars.FreqRatio = file.ReadCommentRest();
                    break;

                case "LeftAngle":
                case "ViPreferences/LeftAngle":
                    pars.AngleStart = file.ReadCommentRestUS();
                    break;
                case "RightAngle":
                case "ViPreferences/RightAngle":
                    pars.AngleEnd = file.ReadCommentRestUS();
                    break;
                case "FullVolumeScan":
                case "ViPreferences/FullVolumeScan":
                    pars.FullScan = file.ReadCommentRest();
                    break;

                case "UserPanZero":
                    pars.UserPanZero = file.ReadCommentRestUS();
                    break;
                case "ZeroPanIndex":
                    pars.ZeroPanIndex = file.ReadCommentRestUS();
                    break;

                // The first ScannerId found under any of the three names wins, and later ones are
                // read and discarded.
                case "ScannerId":       // affects scanner settings
                    if (pars.ScannerId == null)
                        pars.ScannerId = file.ReadCommentRest();
                    else
                        file.ReadCommentRest();
                    break;
                case "Log/ScannerId":   // used to measure what we actually have on flash
                case "ScannerIdentification/ScannerId":
                    if (pars.ScannerId == null)
                        pars.ScannerId = file.ReadCommentRest();
                    else
                        file.ReadCommentRest();
                    break;

                case "Configuration":
                case "Configurations/Current":
                    pars.ConfigName = file.ReadCommentRest();
                    break;

                case "ScanTime":
                    pars.ScanTime = file.ReadCommentRest();
                    break;
                case "PrvName":
                    pars.PrvName = file.ReadCommentRest();
                    break;
                case "PrvFile":
                    // The preview data starts 16 bytes after the current position and is 8 bytes
                    // shorter than the section: Position 1000 and SectLength 5008 give offset 1016
                    // and length 5000.
                    pars.PrvOffset = file.Position + 16; // position after <...> section
                    pars.PrvLength = (int)file.SectLength - 8;
                    file.ReadCommentRest();
                    break;
                case "ScanAreas":
                    pars.ScanAreas = file.ReadCommentRest();
                    break;

                default:
                    break;
            }
        }

    }
}
