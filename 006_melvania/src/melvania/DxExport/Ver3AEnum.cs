/*
 * Reads a point-cloud file of one of several text and binary layouts into the point list kept by
 * the base enumerator, choosing the reader by file extension. Each reader decodes coordinates and
 * an intensity or colour into the point's A field. It then sends the point through Trform, which
 * divides by the input scale and applies the optional input matrix, then ChkPt, which widens the
 * running MinA/MaxA range, then AddPoint, in that order. All loading happens in the constructor,
 * so the enumerator is complete once built. CreateInstance maps an export format to this class or
 * to the other enumerator types, and ParseScene supplies the file-to-matrix table for scene files.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using POINTCLOUDIOLib;    // Include the Point Cloud Import Export library from Brimeto



namespace melvania.DxExport
{
     /// <summary>
     /// Holds the loaded points through the base class's AddPoint list; HasRGB reports m_rgb, which
     /// a reader sets when it stores colour rather than intensity in A.
     /// </summary>
     public class Ver3AEnum : FPointAFEnumerator, IVertexEnumeratorEx
    {
        /// <summary>
        /// Set by the readers that store colours (PTC, XYA, colour BTX, version-3 PTB, seven-field
        /// PTX lines); stays false otherwise.
        /// </summary>
        private bool m_rgb; // точки с цветом
        private string m_fn; // имя файла, из которого получается enumerator
        /// <summary>
        /// Optional 4x4 input matrix used by Trform: row 3 holds a translation that is subtracted
        /// first, then the upper 3x3 block is applied; null means the points are only scaled.
        /// </summary>
        protected double[,] m_inpMatr; // mat point transformation
        /// <summary>
        /// Number of points between progress-bar updates, set by InitProgress to a twentieth of the
        /// total, at least 1.
        /// </summary>
        private int m_delta; // progress update step
        /// <summary>
        /// Header matrix of the first PTX scan; stays identity for every other format.
        /// </summary>
        public norlania.lib.math.geom.Matr Matrix
        {
            get { return m_matr; }
        }
        /// <summary>
        /// These start at the opposite extremes so the first ChkPt call replaces both; with no
        /// points loaded they keep these values, MinA above MaxA.
        /// </summary>
        public int MinA = Int32.MaxValue;
        public int MaxA = Int32.MinValue;
        protected norlania.lib.math.geom.Matr m_matr = norlania.lib.math.geom.Matr.Identity;
        protected double m_inpScale = 1.0;
        /// <summary>
        /// Saved by InitProgress and restored by EndProgress so the shared progress bar gets its
        /// earlier maximum back.
        /// </summary>
        private int old_progmax = 100; // old progress bar's Max value
        // сделано для промежуточных преобразований - основные файлы преобразуются через Vert3Enum
        public Ver3AEnum(string fn, double scale)
        {
            m_fn = fn;
            m_inpScale = scale;

            // The extension, lower-cased and without its dot, picks the reader; xya, vx and mns
            // have their own readers and every other extension goes to InitFromPts, which
            // dispatches further.
            string ext = Path.GetExtension(fn).ToLower().TrimStart(new char[] { '.' });
            switch (ext)
            {
                case "xya":
                    InitFromXYA(fn);
                    break;
                case "vx":
                    InitFromVX(fn);
                    break;
                case "mns":
                    InitFromMNS(fn);
                    break;

                default:
                    InitFromPts(fn);
                    break;
            }
            return;
        }
        public Ver3AEnum(string fn, PtsExportFormat fmt, double[,] matr, double scale)
        {
            m_fn = fn;
            m_inpMatr = matr;
            m_inpScale = scale;

            // Dispatch here goes by the file extension, as in the other constructor, not by fmt.
            string ext = Path.GetExtension(fn).ToLower().TrimStart(new char[] { '.' });
            switch (ext)
            {
                case "xya":
                    InitFromXYA(fn);
                    break;
                case "vx":
                    InitFromVX(fn);
                    break;
                case "mns":
                    InitFromMNS(fn);
                    break;

                default:
                    InitFromPts(fn);
                    break;
            }

        }
        /// <summary>
        /// Returns null for UNKNOWN and for any format not listed below. XYZ, DXF, DXFLINE and XYZT
        /// go to Ver3Enum, scene files are expanded into one enumerator per referenced file, PLD
        /// has its own reader, and the rest are loaded by this class.
        /// </summary>
        public static IVertexEnumerator CreateInstance(string fileName, PtsExportFormat fmt, double[,] matr, double scale)
        {
            if (fmt == PtsExportFormat.UNKNOWN)
                return null;
            IVertexEnumerator Res = null;
            switch (fmt)
            {
                case PtsExportFormat.PTB:
                case PtsExportFormat.XYZRGB:
                case PtsExportFormat.VX:
                case PtsExportFormat.GPD:
                case PtsExportFormat.PTC:
                case PtsExportFormat.MNS:
                case PtsExportFormat.PTS:
                case PtsExportFormat.PTX:
                case PtsExportFormat.BTX:
                case PtsExportFormat.BTXV2:
                case PtsExportFormat.SPT:
                case PtsExportFormat.PIF:
                    Res = new Ver3AEnum(fileName, fmt, matr, scale);
                    break;
                case PtsExportFormat.XYZ:
                case PtsExportFormat.DXF:
                case PtsExportFormat.DXFLINE:
                case PtsExportFormat.XYZT:
                    Res = new melvania.DxExport.Ver3Enum(fileName, fmt, matr, scale);
                    break;
                case PtsExportFormat.SC:
                    Hashtable ht = ParseScene(fileName);
                    Res = new Vert3EnumT(ht, matr, scale);
                    break;
                case PtsExportFormat.PLD:
                    Res = new PLDFile(fileName, matr, scale);
                    break;
            }
            return Res;
        }
        /// <summary>
        /// Returns null when zup is false, so Trform then only scales. Otherwise the matrix has
        /// zero translation and, through Trform's row products, maps (x, y, z) to (x, -z, y); for
        /// example (1, 2, 3) becomes (1, -3, 2), the same swap SwapZ makes.
        /// </summary>
        public static double[,] GetMatrByZUp(bool zup)
        {
            if (!zup)
                return null;
            double[,] Res = new double[4, 4];
            Res[0, 0] = Res[3, 3] = 1;
            Res[1, 2] = -1;
            Res[2, 1] = 1;
            return Res;
        }

        /// <summary>
        /// Loads the scene XML and returns a table from point-file path to world matrix. Only
        /// top-level elements whose NAME starts with dxsc, in any case, are read. Inside each, the
        /// child elements named PtFilePath and WM give the path and the matrix text, and the
        /// element is skipped unless both are present. Hashtable.Add throws if the same path
        /// appears twice.
        /// </summary>
        public static Hashtable ParseScene(string fileName)
        {
            var doc = new XmlDocument();
            doc.Load(fileName);
            var elem = doc.DocumentElement;
            Hashtable res = new Hashtable();
            foreach (XmlNode node in elem)
            {
                if (node is XmlElement)
                {
                    XmlElement u = (XmlElement)node;
                    string name = u.GetAttribute("NAME");
                    if (name.ToLower().StartsWith("dxsc"))
                    {
                        string fn = null;
                        string mat = null;
                        foreach (XmlNode node2 in u)
                        {
                            if (node2 is XmlElement)
                            {
                                XmlElement e2 = (XmlElement)node2;
                                name = e2.GetAttribute("NAME");
                                if (name == "PtFilePath")
                                    fn = e2.InnerText;
                                else if (name == "WM")
                                    mat = e2.InnerText;
                            }
                        }
                        if (mat != null && fn != null)
                        {
                            res.Add(fn, ParseMatr(mat));
                        }
                    }
                }
            }
            return res;
        }
        /// <summary>
        /// Reads up to 16 space-separated numbers into a 4x4 matrix row by row, skipping the empty
        /// pieces left by repeated spaces. Fewer than 16 numbers, or a number that fails to parse
        /// (which is logged), give the identity; numbers after the sixteenth are ignored.
        /// </summary>
        private static norlania.lib.math.geom.Matr ParseMatr(string src)
        {
            var res = norlania.lib.math.geom.Matr.Identity;
            try
            {

                string[] ss = src.Split(' ');
                double[,] mat = new double[4, 4];
                int i = 0;
                foreach (string s in ss)
                {
                    if (s == null || s == "")
                        continue;
                    // i / 4 is the row and i % 4 the column, so the fifth number (i = 4) lands in
                    // row 1, column 0.
                    mat[i / 4, i % 4] = norlania.lib.math.InvDouble.Parse(s);
                    i++;
                    if (i == 16)
                        break;

                }
                if (i != 16)
                    return norlania.lib.math.geom.Matr.Identity;
                return new norlania.lib.math.geom.Matr(mat);

            }
            catch (Exception ex)
            {
                melvania.lib.Gen.LogWin.TraceError(ex);
            }
            return norlania.lib.math.geom.Matr.Identity;
        }
        /// <summary>
        /// Widens the running MinA/MaxA range to include this point's A; the readers call it after
        /// the point's A is final.
        /// </summary>
        protected void ChkPt(ref FPointA p)
        {
            if (p.A < this.MinA) MinA = p.A;
            if (p.A > this.MaxA) MaxA = p.A;
        }

        #region IVertexEnumeratorEx Members
        public virtual bool HasRGB
        {
            get { return m_rgb; }
        }

        #endregion

        #region private

        private int NumPts(string fn)
        {
            int num = 0;
            StreamReader srd = new StreamReader(fn);
            string s = srd.ReadLine();
            while (s != null)
            {
                int n;
                try
                {
                    n = int.Parse(s);
                }
                catch (Exception) { break; }
                num += n;
                while ((n--) > 0) srd.ReadLine();
                s = srd.ReadLine();
            }
            srd.Close();
            return num;
        }

        /// <summary>
        /// Scales the point down by m_inpScale. When a matrix is given, it then subtracts the
        /// matrix's row-3 translation and multiplies by its upper 3x3 block, each output coordinate
        /// being one row dotted with the input. With scale 1000, no matrix and X = 2500, X becomes
        /// 2.5. Results are stored back as float.
        /// </summary>
        private void Trform(ref FPointA pt, ref double[,] _mat)
        {
            double ptx = pt.X / m_inpScale;
            double pty = pt.Y / m_inpScale;
            double ptz = pt.Z / m_inpScale;
            if (_mat != null)
            {
                ptx = ptx - _mat[3, 0];
                pty = pty - _mat[3, 1];
                ptz = ptz - _mat[3, 2];
                double ptx1 = ptx * _mat[0, 0] + pty * _mat[0, 1] + ptz * _mat[0, 2];
                double pty1 = ptx * _mat[1, 0] + pty * _mat[1, 1] + ptz * _mat[1, 2];
                double ptz1 = ptx * _mat[2, 0] + pty * _mat[2, 1] + ptz * _mat[2, 2];
                ptx = ptx1;
                pty = pty1;
                ptz = ptz1;
            }
            pt.X = (float)ptx;
            pt.Y = (float)pty;
            pt.Z = (float)ptz;
        }
        /// <summary>
        /// Uses the constructor's input matrix; PTX scans after the first call the two-argument
        /// form with their own header matrix instead.
        /// </summary>
        private void Trform(ref FPointA pt)
        {
            Trform(ref pt, ref m_inpMatr);
        }
        /// <summary>
        /// Rotates in place: (x, y, z) becomes (x, -z, y), e.g. (1, 2, 3) becomes (1, -3, 2).
        /// </summary>
        public static void SwapZ(ref FPointA pt)
        {
            float z = pt.Y;
            pt.Y = -pt.Z;
            pt.Z = z;
        }
        /// <summary>
        /// Splits a text line on single spaces or tabs and parses every piece into r, which needs
        /// room for seven values. Returns the field count when it is 3 to 7, and 0 otherwise
        /// without touching r, so callers skip such lines. A piece that is not a number, including
        /// the empty piece left by two separators in a row, makes float.Parse throw.
        /// </summary>
        private static int ParseLine(string s, float[] r)
        {
            string[] ww = s.Split(new char[] { ' ', '\t' });
            int n = ww.Length;
            if (n < 3 || n > 7)
                return 0;
            for (int i = 0; i < n; i++)
                r[i] = float.Parse(ww[i]);
            return n;
        }
        /// <summary>
        /// Binary and other special extensions go to their own readers and return; anything else is
        /// read as space- or tab-separated text with x y z and an intensity in the fourth field.
        /// </summary>
        private void InitFromPts(string fn)
        {
            string ext = Path.GetExtension(fn.ToLower());
            switch (ext)
            {
                case ".ptb":
                case ".spt":

                    InitFromPtb(fn);
                    return;

                case ".ptx":
                case ".sptx":
                    InitFromPtx(fn);
                    return;

                case ".btx":
                case ".btxv2":
                    InitFromBTX(fn);
                    return;
                case ".piff":
                    InitFromPIF(fn);
                    return;
                case ".ptc":
                    InitFromPtc(fn);
                    return;
                case ".gpd":
                    InitFromGPD(fn);
                    return;
            }
                FPointA p = new FPointA();
                StreamReader sr = new StreamReader(fn);
                // The first line is a header and is read only to skip it.
                string head = sr.ReadLine();
                // Seven slots, the most fields ParseLine accepts.
                float[] rr = new float[7];
                string line = sr.ReadLine();
                while (line != null)
                {
                    if (ParseLine(line, rr) != 0)
                    {
                        p.X = rr[0];
                        p.Y = rr[1];
                        p.Z = rr[2];
                        Trform(ref p);
                        // The fourth field is cut to 16 bits, offset by 2048 and masked to
                        // 0..4095, then multiplied by 5, clamped to 0..20000 and moved to the
                        // upper 16 bits of A. Example: -2048 gives 0; 0 gives 2048 * 5 = 10240, so
                        // A = 10240 << 16; 2047 gives 4095 * 5 = 20475, which is clamped to 20000.
                        Int16 ii = (Int16)((((Int16)(rr[3])) + 2048) & 4095);
                        p.A = ((Int16)(Math.Min(20000, Math.Max(0, ii * 5))) << 16);
                        ChkPt(ref p);
                        AddPoint(p);
                    }
                    line = sr.ReadLine();
                }
                sr.Close();
        }
        /// <summary>
        /// Reads a PTC file through the point-cloud library's reader, one point at a time until
        /// GetNextPoint returns false, storing each point's red, green and blue in A.
        /// </summary>
        private void InitFromPtc(string fn)
        {
            PCReadPTC _PtcReader = new PCReadPTC();

            // Open the PTC [XML] file for reading
            _PtcReader.OpenPTC(fn);
            m_rgb = true;
            FPointA p = new FPointA();
            PCPoint _Point = new PCPoint();
            while (_PtcReader.GetNextPoint(ref _Point))
            {
                p.X = (float)_Point.X;
                p.Y = (float)_Point.Y;
                p.Z = (float)_Point.Z;
                Trform(ref p);
                p.SetRGB(_Point.Red, _Point.Green, _Point.Blue);
                ChkPt(ref p);
                AddPoint(p);
            }
            _PtcReader.ClosePTC();

        }
        /// <summary>
        /// Binary layout read here: a header made of an int32, an int16, the int32 point count and
        /// three flag bytes (13 bytes), padding up to byte 32, then six floats per point: x, y, z
        /// and three colour channels.
        /// </summary>
        private void InitFromGPD(string fn)
        {
            Stream rdr = File.OpenRead(fn);
            BinaryReader bmp = new BinaryReader(rdr);
            FPointA p = new FPointA();
            int cc = bmp.ReadInt32();
            short version = bmp.ReadInt16();
            int len = bmp.ReadInt32();
            byte flag1 = bmp.ReadByte();
            byte flag2 = bmp.ReadByte();
            byte flag3 = bmp.ReadByte();
            // Skips bytes 13 through 31 so the first point starts at offset 32.
            for (int i = 13; i < 32; ++i) bmp.ReadByte();
            for (int i = 0; i < len; ++i)
            {
                p.X = bmp.ReadSingle();
                p.Y = bmp.ReadSingle();
                p.Z = bmp.ReadSingle();
                Trform(ref p);
                float r = bmp.ReadSingle();
                float g = bmp.ReadSingle();
                float b = bmp.ReadSingle();
                // A is the mean of the three channels times 20000, kept in the low bits and not
                // shifted; channels of 0.5 each give A = 10000.
                p.A = (int)(((r + g + b) / 3) * 20000);
                ChkPt(ref p);
                AddPoint(p);
            }
            bmp.Close();
        }
        /// <summary>
        /// Reads text lines with no header, each being x y z followed by red, green and blue bytes;
        /// a value above 255 or a missing field makes parsing throw.
        /// </summary>
        private void InitFromXYA(string fn)
        {
            m_rgb = true;

            FPointA iv = new FPointA();
            StreamReader sr = new StreamReader(fn);
            string line = sr.ReadLine();
            while (line != null)
            {
                string[] ss = line.Split(new char[] { ' ', '\t' });

                iv.X = float.Parse(ss[0]);
                iv.Y = float.Parse(ss[1]);
                iv.Z = float.Parse(ss[2]);
                Trform(ref iv);
                iv.SetRGB(byte.Parse(ss[3]), byte.Parse(ss[4]), byte.Parse(ss[5]));
                ChkPt(ref iv);
                AddPoint(iv);

                line = sr.ReadLine();
            }
            sr.Close();
        }
        /// <summary>
        /// Skips one header line, then reads x y z and a gray value that is copied into all three
        /// colour channels.
        /// </summary>
        private void InitFromMNS(string fn)
        {
            FPointA iv = new FPointA();
            StreamReader sr = new StreamReader(fn);
            sr.ReadLine();
            char sep = ' ';
            bool h = false;
            string line = sr.ReadLine();
            while (line != null)
            {
                string[] ss = line.Split(new char[] { sep });
                // Only the first data line decides the separator: if splitting on a space leaves
                // one field, the file is taken as tab-separated, and h keeps that choice for every
                // later line.
                if (!h && ss.Length == 1)
                {
                    sep = '\t';
                    ss = line.Split(new char[] { sep });
                }
                h = true;
                iv.X = float.Parse(ss[0]);
                iv.Y = float.Parse(ss[1]);
                iv.Z = float.Parse(ss[2]);
                Trform(ref iv);
                byte rgb = byte.Parse(ss[3]);
                iv.SetRGB(rgb, rgb, rgb);
                ChkPt(ref iv);
                AddPoint(iv);

                line = sr.ReadLine();
            }
            sr.Close();
        }
        /// <summary>
        /// Skips two header lines, then reads space-separated x y z followed by three colour fields
        /// that are averaged into an intensity.
        /// </summary>
        private void InitFromVX(string fn)
        {
            FPointA iv = new FPointA();
            StreamReader sr = new StreamReader(fn);
            sr.ReadLine();
            sr.ReadLine();
            float f = 20000f;
            string line = sr.ReadLine();
            while (line != null)
            {
                string[] ss = line.Split(new char[] { ' ' });
                iv.X = float.Parse(ss[0]);
                iv.Y = float.Parse(ss[1]);
                iv.Z = float.Parse(ss[2]);
                Trform(ref iv);
                float rgb = float.Parse(ss[3]) + float.Parse(ss[4]) + float.Parse(ss[5]);
                // Mean of the three fields times 20000, cut to 16 bits and moved to the upper half
                // of A; fields 0.5, 0.5, 0.5 give 1.5 * 20000 / 3 = 10000, so A = 10000 << 16.
                iv.A = (Int16)(f * rgb / 3) << 16; ;
                AddPoint(iv);
                line = sr.ReadLine();
            }
            sr.Close();
        }
        /// <summary>
        /// Reads a BTX file section by section, each section being NCoils coils of LCoil points,
        /// until StartNewSect reports no more. Loading stops at the smaller of the file's point
        /// count and 20,000,000 points, counted across all sections.
        /// </summary>
        private void InitFromBTX(string fn)
        {
            FPointA iv = new FPointA();
            ReadBTX fr = new ReadBTX(fn, 0);
            int num = fr.NPoints;
            int NM = Math.Min(num, 20000000);

            m_rgb = fr.HaveHDR || fr.HaveRGB;
            // Reader mode 2 is asked for when the file has colour or HDR data, 1 when only HaveAdj
            // is set, and 0 otherwise.
            int m = m_rgb ? 2 : (fr.HaveAdj ? 1 : 0);
            fr.SetMode(m);
            while (true)
            {
                bool nonempty = fr.StartNewSect();
                if (!nonempty)
                    break;
                int nc = fr.NCoils;
                int lc = fr.LCoil;
                int cnt = 0;
                // The progress bar counts coils and is reset for every section.
                InitProgress(nc);
                for (int ic = 0; ic < nc; ic++)
                {
                    int[,] pt = fr.ReadCoil();
                    melvania.lib.Gen.LogWin.Default.SetProgress(ic);
                    for (int i = 0; i < lc; i++)
                    {
                        // cnt counts only stored points; reaching the cap jumps out of both loops
                        // and all remaining sections.
                        if (cnt == NM) goto Exit;
                        // Points at exactly (0, 0, 0) are dropped and do not count toward the cap.
                        if (pt[i, 0] == 0 && pt[i, 1] == 0 && pt[i, 2] == 0)
                            continue;

                        iv.X = pt[i, 0];
                        iv.Y = pt[i, 1];
                        iv.Z = pt[i, 2];
                        // CvPt converts the raw integer coordinates before the input scale and
                        // matrix are applied.
                        fr.CvPt(ref iv);
                        Trform(ref iv);

                        // The fifth column holds the intensity or colour; for colour files the
                        // sign bit of A is set to mark it as a colour value.
                        int ii = pt[i, 4];
                        if (m_rgb)
                            iv.A = ii | Int32.MinValue;
                        else
                            iv.A = ii;
                        ChkPt(ref iv);
                        cnt++;
                        AddPoint(iv);
                    }

                }
            }
        Exit:
            EndProgress();
            fr.Close();
        }
        /// <summary>
        /// Reads a PIF file in buffers of 16384 points until a read returns fewer points than asked
        /// or 20,000,000 points are loaded. The progress maximum is 20,000,000 / 16384 + 1 = 1221
        /// buffers, advanced once per buffer.
        /// </summary>
        private void InitFromPIF(string fn)
        {
            FPointA iv = new FPointA();
            ReadPIF fr = new ReadPIF(fn, 1);
            int num = 20000000;
            int NM = 16384;
            var buf = new FPointA[NM];
            int nc = num / NM + 1;
            InitProgress(nc);
            int ic = 0;
            while (true)
            {
                // nn shrinks on the last buffer so the total never passes the cap: after 1220 full
                // buffers (19,988,480 points) only 11,520 are asked for.
                int nn = Math.Min(num, NM);
                int n = fr.ReadBuf(buf, nn);
                melvania.lib.Gen.LogWin.Default.SetProgress(ic);
                for (int i = 0; i < n; i++)
                {
                    iv = buf[i];
                    Trform(ref iv);
                    ChkPt(ref iv);
                    AddPoint(iv);
                }
                num -= n;
                if (num == 0 || n < nn)
                    break;
                ic++;
            }
            EndProgress();

            fr.Close();
        }
        /// <summary>
        /// Reads a PTX text file scan by scan; each scan has a header giving its width, height and
        /// matrix, followed by width * height point lines. Points at (0, 0, 0) are skipped, and
        /// loading stops after 20,000,000 stored points across all scans.
        /// </summary>
        private void InitFromPtx(string fn)
        {
            FPointA iv = new FPointA();
            int cnt = 0;
            StreamReader sr = new StreamReader(fn);
            bool first = true;
            norlania.lib.math.geom.Matr km = norlania.lib.math.geom.Matr.Identity;
            while (true)
            {
                // Only the first scan's header matrix is kept in m_matr; later scans use km. first
                // stays set through the first scan, so its points use the caller's matrix and only
                // later scans go through the km branch below.
                int num = first ? PtxSkipHeader(sr, ref m_matr) : PtxSkipHeader(sr, ref km);
                if (num == 0) break;
                float[] r = new float[7];
                InitProgress(num);
                int n;
                // Taken after this scan's header has filled km, so each later scan uses its own
                // matrix.
                double[,] mmm = km.ToDouble();
                for (int i = 0; i < num; i++)
                {
                    string line = sr.ReadLine();
                    // Progress updates about twenty times per scan, once every m_delta lines.
                    if (i % m_delta == 0)
                        melvania.lib.Gen.LogWin.Default.SetProgress(i);
                    n = ParseLine(line, r);
                    if (n != 0)
                    {
                        if (r[0] == 0 && r[1] == 0 && r[2] == 0)
                            continue;
                        iv.X = r[0];
                        iv.Y = r[1];
                        iv.Z = r[2];
                        if (first)
                            Trform(ref iv);
                        else
                            Trform(ref iv, ref mmm);
                        // A seven-field line carries colour in fields 4 to 6 and marks the file as
                        // coloured. Otherwise the fourth field times 20000 is cut to 16 bits and
                        // moved to the upper half of A, so 0.5 gives 10000 << 16.
                        if (n == 7)
                        {
                            m_rgb = true;
                            iv.SetRGB((byte)r[4], (byte)r[5], (byte)r[6]);
                        }
                        else
                            iv.A = ((Int16)(r[3] * 20000)) << 16;
                        ChkPt(ref iv);
                        AddPoint(iv);
                        cnt++;
                        if (cnt >= 20000000)
                            goto Exit;
                    }
                }
                first = false;
            }
        Exit:
            EndProgress();
            sr.Close();
        }

        /// <summary>
        /// Reads a binary PTB file: a header of seven int32 values, then 12-byte point records. The
        /// top byte of the first header value is the version, which chooses how each record is
        /// decoded; the header's other fixed values are checked and a mismatch throws. The finally
        /// block restores the progress bar and closes the file even when reading throws.
        /// </summary>
        private void InitFromPtb(string fn)
        {
            // FileShare.ReadWrite lets the file be opened while another process still has it open
            // for writing.
            FileStream br = new FileStream(fn, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            BinaryReader bmp = new BinaryReader(br);
            try
            {
                int[] hh = new int[7];
                for (int i = 0; i < 7; i++)
                    hh[i] = bmp.ReadInt32();
                int v = hh[0] >> 24; // version
                // Version 3 stores 24-bit RGB, so the points are reported as coloured.
                if (v == 3) m_rgb = true;
                hh[0] &= 0xffffff;
                if (hh[0] != 0x425450 || hh[1] != 0 || hh[2] != 8 || hh[5] != 1)
                    throw new Exception("PTB header corrupted");
                // hh[4] is an integer scale applied to the raw integer coordinates, and hh[3] is
                // the point count.
                double scale = (double)hh[4];
                int num = hh[3]; // count of points
                byte[] buf = new byte[12];
                InitProgress(num);
                for (int i = 0; i < num; i++)
                {
                    bmp.Read(buf, 0, 12);
                    int ptx = 0;
                    int pty = 0;
                    int ptz = 0;
                    Int32 ei = 0;
                    // Version 70 records are polar: a 32-bit length, azimuth and elevation as
                    // 24-bit values placed in the upper three bytes of an int, and a 16-bit
                    // intensity. x = length * cos(az) * cos(el), y = length * sin(el) and z =
                    // length * sin(az) * cos(el); the intensity is squared, divided by 0.8192 and
                    // capped at int.MaxValue.
                    if (v == 70)
                    {
                        int normLength = buf[0] + (buf[1] << 8) + (buf[2] << 16) + (buf[3] << 24);
                        int az = (buf[4] << 8) + (buf[5] << 16) + (buf[6] << 24);
                        int el = (buf[7] << 8) + (buf[8] << 16) + (buf[9] << 24);
                        ei = buf[10] + (buf[11] << 8);
                        double cos = norlania.lib.math.MyMath.Cos32(el);
                        ptx = norlania.lib.math.MyMath.Round(normLength * norlania.lib.math.MyMath.Cos32(az) * cos);
                        pty = norlania.lib.math.MyMath.Round(normLength * norlania.lib.math.MyMath.Sin32(el));
                        ptz = norlania.lib.math.MyMath.Round(normLength * norlania.lib.math.MyMath.Sin32(az) * cos);
                        ei = norlania.lib.math.MyMath.Round(Math.Min((double)ei * ei / 0.8192, int.MaxValue));
                    }
                    else
                    {
                        // Each value is 24-bit little-endian, with the top byte cast to sbyte so
                        // negatives sign-extend: bytes FF FF FF give 255 + 65280 - 65536 = -1, and
                        // bytes 00 00 FF give -65536.
                        ptx = buf[0] + (buf[1] << 8) + ((sbyte)buf[2] << 16);
                        pty = buf[3] + (buf[4] << 8) + ((sbyte)buf[5] << 16);
                        ptz = buf[6] + (buf[7] << 8) + ((sbyte)buf[8] << 16);
                        ei = buf[9] + (buf[10] << 8) + ((sbyte)buf[11] << 16);
                        switch (v)
                        {
                            case 0: // intensity in global conventional units
                                // Same mapping as the text reader but without the clamp: raw -2048
                                // gives 0, and raw 0 gives 2048 * 5 << 16.
                                ei = ((ei + 2048) & 0xfff) * 5 << 16;
                                break;
                            case 1: // 16-bit gray
                                ei <<= 16;
                                break;
                            case 2:
                                ei = (int)(norlania.lib.math.MyMath.FUnpack15bit(ei) / 2);
                                break;
                            case 3: // RGB 24bit: marked as a colour, as the BTX reader marks it
                                ei |= Int32.MinValue;
                                break;
                            case 4: // RGB 15bit
                                ei = (int)norlania.lib.math.MyMath.FUnpack15bit(ei);
                                break;

                            // Versions without a case keep the 24-bit value as read.
                            case 6:
                                ei = (int)Math.Min((double)ei * ei / 0.8192, int.MaxValue);
                                break;
                        }
                    }

                    // Coordinates are multiplied by the header scale here and divided by
                    // m_inpScale in Trform.
                    FPointA iv = new FPointA(ptx * scale, pty * scale, ptz * scale, ei);
                    Trform(ref iv);

                    ChkPt(ref iv);
                    AddPoint(iv);
                    if (i % m_delta == 0)
                        melvania.lib.Gen.LogWin.Default.SetProgress(i);
                }
            }
            finally
            {
                EndProgress();
                bmp.Close();
                br.Close();
            }
        }
        /// <summary>
        /// Counts points per PTX scan without storing them. The list starts with the number of
        /// scans, followed by two entries for each scan: its line count (width * height) and the
        /// number of lines that parsed and were not (0, 0, 0). For two scans the list reads [2,
        /// num1, cnt1, num2, cnt2].
        /// </summary>
        static ArrayList PtxPointNumber(string str)
        {
            ArrayList lst = new ArrayList();
            StreamReader sr = new StreamReader(str);
            int nSect = 0;
            while (true)
            {
                int num = PtxSkipHeader(sr);
                if (num == 0) break;
                nSect++;
                int cnt = 0;
                float[] r = new float[4];
                for (int i = 0; i < num; i++)
                {
                    string line = sr.ReadLine();
                    if (ParseLine(line, r) != 0)
                    {
                        if (r[0] == 0 && r[1] == 0 && r[2] == 0)
                            continue;
                        cnt++;
                    }
                }
                lst.Add(num);
                lst.Add(cnt);
            }
            lst.Insert(0, nSect);
            sr.Close();
            return lst;
        }

        /// <summary>
        /// Sets the shared progress bar to num steps, saving its old maximum for EndProgress, and
        /// sets m_delta to num / 20, at least 1: num = 100 gives an update every 5 points, and num
        /// = 10 gives an update on every point.
        /// </summary>
        private void InitProgress(int num)
        {
            melvania.lib.Gen.ILogWin progress = melvania.lib.Gen.LogWin.Default; // progressbar at the bottom of main window
            old_progmax = progress.ProgressMax;
            progress.ProgressMax = num; // set new progressbar Max value
            progress.SetProgress(0);
            m_delta = num / 20;
            if (m_delta == 0)
                m_delta = 1;
        }
        private void EndProgress()
        {
            melvania.lib.Gen.ILogWin progress = melvania.lib.Gen.LogWin.Default; // progressbar at the bottom of main window
            progress.SetProgress(0);
            progress.ProgressMax = old_progmax;
        }

        /// <summary>
        /// Skips comment lines starting with ';', then reads width and height, skips the four
        /// scanner-position lines and reads the 4x4 matrix into mat, one row of four
        /// space-separated numbers per line. Returns width * height, the number of point lines that
        /// follow, or 0 at end of file.
        /// </summary>
        private static int PtxSkipHeader(StreamReader sr, ref norlania.lib.math.geom.Matr mat)
        {
            string line;
            do
            {
                line = sr.ReadLine();
                if (line == null) return 0;
            }
            while (line[0] == ';');

            int width = int.Parse(line);
            line = sr.ReadLine();
            int height = int.Parse(line);
            // skip scanner position
            int j;
            for (j = 0; j < 4; j++)
                sr.ReadLine();
            double[,] matr = new double[4, 4];
            for (int i = 0; i < 4; i++)
            {
                line = sr.ReadLine();
                string[] ss = line.Split(new char[] { ' ' });
                for (j = 0; j < 4; j++)
                    matr[i, j] = norlania.lib.math.InvDouble.Parse(ss[j]);
            }
            mat = new norlania.lib.math.geom.Matr(matr);
            return width * height;
        }
        /// <summary>
        /// Same header walk without keeping the matrix: the four position lines and the four matrix
        /// lines are skipped together.
        /// </summary>
        private static int PtxSkipHeader(StreamReader sr)
        {
            string line;
            do
            {
                line = sr.ReadLine();
                if (line == null) return 0;
            }
            while (line[0] == ';');

            int width = int.Parse(line);
            line = sr.ReadLine();
            int height = int.Parse(line);
            //skip scanner position
            for (int j = 0; j < 8; j++)
                sr.ReadLine();
            return width * height;
        }
        #endregion

        #region IVertexEnumerator Members

        public string FileName { get { return m_fn; } }
        public int Segments { get { return 1; } }  // записи делятся на divs сегментов

        /// <summary>
        /// Curr is the position kept by the base enumerator.
        /// </summary>
        public bool IsFirst
        {
            get { return Curr == 0; }
        }

        /// <summary>
        /// Reported true for every format.
        /// </summary>
        public bool HasA
        {
            get { return true; }
        }

        /// <summary>
        /// Returns the full point count whatever segment is asked for, since Segments is 1.
        /// </summary>
        public int GetCount(int s) { return this.Count; }
        #endregion

        #region IDisposable Members
        public void Free()
        {
        }
        #endregion

    }
}
