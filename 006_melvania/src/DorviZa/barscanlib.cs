/*
 * Wraps a scan-processing project (MFHelper) that is built from a C3D scan file, and turns it into
 * point-cloud files, meshes and intensity images. C3DProcessor creates a working project
 * directory, reads the scan header to pick the scanner configuration, and then sends requests to
 * the project as parameter packs. SavePoints sends an optional picture pack and an optional cloud
 * pack in one BuildPack call, then writes the image and, where needed, converts a temporary cloud
 * into the requested format. Filter settings are read by LoadFiltersParams, and the filter
 * properties depend on that call. C3DFileInfo parses header strings into angles and resolutions
 * through SphAngle, which counts a full turn as 2^32 units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using melvania.processing.mflib;
using melvania.processing.mflib.work;
using System.IO;
using System.Drawing;
using norlania.lib.math;
using melvania.processing.mflib.common;
using norlania.lib.math.geom;
using melvania.lib.math;
using norlania.lib;
using melvania.lib.arraysupported;
using melvania.lib.RelPRV;
using melvania.processing.mflib.helper;
using melvania.processing.mflib.readc3d;
using melvania.DxExport;
using melvania.lib.Gen;
using melvania.lib.Layers;
using System.Drawing.Imaging;
using pts2pld;
using melvania.lib.App;
using melvania.DxExport.IGS;
using melvania.DxExport.Recognizers;

namespace DorviZa
{
    /// <summary>
    /// Owns one project and its directory from construction until Close (or the finalizer) shuts
    /// the project down and deletes the directory with every temporary file in it.
    /// </summary>
    class C3DProcessor
    {
        /// <summary>
        /// Set by LoadFiltersParams or the Parameters setter. Amin, minarea and the other filter
        /// properties go through m_filters, and subsample goes through m_params.PointCloud, so
        /// those properties need one of these to have run first.
        /// </summary>
        private FiltersParameters m_params;
        private FiltersType m_filters;

        private string m_scanfn;

        internal double m_dRange = 1000.0;
        internal double m_Left;
        internal double m_Right = 180.0;
        internal double m_Bottom;
        internal double m_Top = 360.0;
        internal bool m_bFilterOn = false;
        internal bool m_bNormalize;
        internal int m_nOffset = 0;

        private string m_sprj;
        private MFHelper m_proj;

        /// <summary>
        /// Does nothing if the project was never created, and swallows any exception the project
        /// throws while aborting.
        /// </summary>
        internal void Abort()
        {
            try
            {
                if (m_proj != null)
                    m_proj.Abort();
            }
            catch { }
        }

        /// <summary>
        /// An empty or null fname means only the image is wanted, and a null fnImg means only the
        /// cloud is wanted. Mesh extensions are handled by MakeMesh before any picture work. The
        /// result is true unless the PTB export reports failure.
        /// </summary>
        internal bool SavePoints(string fname, bool eqResol, string sca, string export, bool ongrid, ImageOptions fnImg, bool zup, bool altyup, bool bsph, double ppd)
        {
            bool wantPic = fnImg != null;

            bool transferred = false;
            string sfnTmp = null;

            double CKoef = 1.0;
            // The Russian comment below reads "saving the cloud".
            bool noPointCloud = fname==null || fname=="";
            MFSavePointCloudPack ptsPack = null;
            MFBuildPicturePack picPack = null;
            if (!noPointCloud)//Сохраняем облако
            {
                // Picks the divisor for exported coordinates, which is applied later as 1/CKoef.
                // For example, "mm" gives 1000 and "cm" gives 10000. "um" and "mkm" give 1, and
                // any unlisted name falls to 1000000.
                switch (sca)
                {
                    case "in":
                        CKoef = 25400; break;
                    case "ft":
                        CKoef = 304800; break;
                    case "mkm":
                    case "um":
                        CKoef = 1.0; break;
                    case "mm":
                        CKoef = 1000.0; break;
                    case "cm":
                        CKoef = 10000.0; break;
                    default:
                        CKoef = 1000000.0; break;
                }
                PointCloudType pct = m_params.PointCloudEx;
                if (pct == null)
                {
                    pct = m_params.PointCloud;
                    pct.PtbResolution = 25;
                }
                if (pct == null)
                {
                    pct = new PointCloudType();
                    pct.PtbResolution = 25;
                }

                // The extension is taken after the last dot and lower-cased, so "Scan.PTX" is
                // treated as "ptx".
                int ipp = fname.LastIndexOf('.');
                string ext = fname.Substring(ipp + 1).ToLower();
                if (ext == "msh" || ext == "stl" || ext == "dxfm")
                {
                    MakeMesh(fname, CKoef, true);
                    return true;
                }

                sfnTmp = null;
                pct.VOnGrid = ongrid;
                if (ongrid)
                {
                    pct.ZUp = true;
                    pct.Units = 1000000.0;
                }
                pct.Aspect = eqResol ? 1 : 0;
                pct.Percent = subsample;
                // ptb and btx are written straight to fname. ptx and tzs are first built as a btx
                // in the project directory, and every other extension (pld included) as a ptb
                // there. Those two paths set transferred, and the temporary file is converted
                // after BuildPack.
                if (ext == "ptb")
                {
                    pct.FType = ext;
                    pct.Units = 1.0;
                }
                else if (ext == "ptx" || ext == "tzs")
                {
                    sfnTmp = m_sprj + "/cloud.btx";
                    pct.FType = "btx";
                    transferred = true;
                    pct.Units = CKoef;
                }
                else if (ext == "btx")
                {
                    pct.FType = "btx";
                    pct.Units = 1.0;
                }
                else
                {
                    pct.FType = "ptb";
                    pct.Units = 1.0;
                    sfnTmp = m_sprj + "/cloud.ptb";
                    transferred = true;
                }
                // zup is assigned after the on-grid branch, so it decides ZUp even when ongrid set
                // it to true.
                pct.ZUp = zup;
                // The pack writes to the temporary file when transferred is set. It takes its
                // point transform from the project's current matrix through GetCPT, with pan and
                // tilt corrections off.
                ptsPack = new MFSavePointCloudPack()
                {
                    AAdj = pct.AdjustAmpl,
                    Fmt = pct.FType,
                    HorSparse = pct.HorSparse,
                    Name = transferred ? sfnTmp : fname,
                    PTBMaxNPoints = int.MaxValue,
                    PTBPercent = subsample,
                    PTBRes = 25,
                    PTXEqResol = eqResol,
                    VOnGrid = ongrid,
                    CPt = GetCPT(zup, false, false, altyup)
                };
            }
            // The picture pack reads the amplitude-adjust flag from the filter file's MakePicture
            // section when one exists, and otherwise uses false.
            if(wantPic)
            {
                bool adj = m_params.MakePicture != null ? m_params.MakePicture.AdjustAmpl : false;
                SphericalResolution res = new SphericalResolution();
                res.PPD = ppd;
                picPack = new MFBuildPicturePack()
                {
                    DFunc = null,
                    MaxNPoints = 50000000,
                    PPD = ppd,
                    
                    SaveAAdj = adj,
                    SphericalCS = bsph
                };
            }
            bool ret = true;
            List<IMFParamsPack> packs = new List<IMFParamsPack>();
            if (picPack != null)
                packs.Add(picPack);
            if (ptsPack != null)
                packs.Add(ptsPack);
            // Both packs go through a single BuildPack call. The picture is added first, and each
            // pack's results are read back from the pack objects afterwards.
            m_proj.BuildPack(packs);
            if (picPack != null)//Сохранение картинки
            {
                // The picture comes from bed array "A" of the result. The Russian comment above
                // reads "saving the picture".
                RSPadM rsp = picPack.Result.RSP;
                Mem a = rsp.GetBedArray("A");
                using (Bitmap bmp = RGBComposite.MakeBitmap(a, "A"))
                {
                    string sx = Path.GetExtension(fnImg.FileName);
                    ImageFormat imf;
                    // The match is case-sensitive, so ".JPG" or ".jpeg" falls to the default and
                    // is saved as PNG data under the given name.
                    switch (sx)
                    {
                        case ".bmp": imf = ImageFormat.Bmp; break;
                        case ".gif": imf = ImageFormat.Gif; break;
                        case ".jpg": imf = ImageFormat.Jpeg; break;
                        case ".png": imf = ImageFormat.Png; break;
                        case ".tif": imf = ImageFormat.Tiff; break;
                        default:
                            imf = ImageFormat.Png;
                            break;
                    }
                    bmp.Save(fnImg.FileName, imf );
                }
                // With no cloud requested, the method stops here. The Russian comment below reads
                // "next, saving to the cloud".
                if(noPointCloud)
                    return true;
            }
            if (ptsPack != null)//Дальше - сохранение в облако
            {
                string tname = ptsPack.Name;
                bool isBtx = ptsPack.Fmt == "btx";
                
                // Runs on every btx output, whether it is the final file or the temporary one in
                // the project directory.
                if (isBtx)
                    SaveBTXv2.RemoveEmptySections(tname, tname + "$$");

                if (transferred)
                {
                    // A pld target always arrives here through the generic branch, so ptsPack.Name
                    // is the temporary ptb. The noise and prism-distance limits are given in
                    // millimetres, as their comments say.
                    if(fname.EndsWith("pld"))
                    {
                        double noise = 2;//мм
                        double maxdistToPrism = 10000;//мм

                        PointsFrag pf = new PointsFrag(ptsPack.Name, 12, 0);
                        pf.ConvertAndSave(fname, noise, maxdistToPrism);
                        return true;
                    }
                    // The temporary ptb is read back through a vertex enumerator and rescaled by
                    // 1/CKoef. For example, with sca "mm" a coordinate of 5000 becomes 5. The
                    // temporary file is then deleted.
                    if (!isBtx)
                    {
                        IVertexEnumerator iBTX = Ver3AEnum.CreateInstance(ptsPack.Name, PtbExporter.FormatFromFileName(sfnTmp), null, 1);
                        ret = PtbExporter.Export(iBTX, fname, 20000, (double[,])null, 1.0 / CKoef);
                        File.Delete(sfnTmp);
                    }
                    else
                    {
                        // ptx and tzs targets both go through the PTX converter from the temporary
                        // btx, with the same 1/CKoef scale.
                        SavePTX.ConvertFromBTX(fname, tname, null, 1/CKoef, 20000, 0);
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Produces a bitmap the size of the array, filled with ControlDark. Cells are then drawn
        /// one pixel each (zoom 1), so zero cells keep the background.
        /// </summary>
        internal static Bitmap GetBitmap(Mem arr, IVal2Color ic)
        {
            Rectangle rsrc = new Rectangle(0, 0, arr.NX, arr.NY);
            System.Drawing.Imaging.PixelFormat fmt = System.Drawing.Imaging.PixelFormat.Format32bppArgb;
            Bitmap bmp_ret = new Bitmap(rsrc.Width, rsrc.Height, fmt);

            // The Graphics object must be disposed before DrawInBitmap locks the bits of the same
            // bitmap.
            Graphics grp = Graphics.FromImage(bmp_ret);
            Brush brs = new SolidBrush(System.Drawing.SystemColors.ControlDark);
            grp.FillRectangle(brs, rsrc);
            brs.Dispose();
            grp.Dispose();

            Rectangle rec_dst = rsrc;
            double zoom = 1;
            DrawInBitmap(bmp_ret, arr, ic, rec_dst, zoom);
            return bmp_ret;
        }

        /// <summary>
        /// The matrix is fetched once and captured by the lambda, so later changes to the project
        /// do not reach a correction that already exists.
        /// </summary>
        public PointCorrection GetCPT(bool _zup, bool _abspan, bool _stilt, bool _altyup)
        {
            double[,] matr = m_proj.GetMatrix(_zup, _abspan, _stilt, _altyup);
            return new PointCorrection(x => { return ApplyMatr(matr, x); });
        }
        /// <summary>
        /// Treats the point as a row vector multiplied by a 4x4 matrix, with the translation in row
        /// 3. For example, with an identity matrix and Matr[3,0]=10, the point (1,2,3) becomes
        /// (11,2,3). A null matrix leaves the point as it is.
        /// </summary>
        internal static VD3 ApplyMatr(double[,] Matr, VD3 pt)
        {
            if (Matr == null)
                return pt;
            double x = pt.X, y = pt.Y, z = pt.Z;
            return new VD3(Matr[0, 0] * x + Matr[1, 0] * y + Matr[2, 0] * z + Matr[3, 0],
            Matr[0, 1] * x + Matr[1, 1] * y + Matr[2, 1] * z + Matr[3, 1],
            Matr[0, 2] * x + Matr[1, 2] * y + Matr[2, 2] * z + Matr[3, 2]);
        }
        /// <summary>
        /// Writes directly into locked 32-bit ARGB memory. Each destination pixel maps back to one
        /// array cell, and the array's last row lands at the top of the bitmap. Cells outside the
        /// array or equal to zero leave the pixel untouched.
        /// </summary>
        internal static unsafe Bitmap DrawInBitmap(Bitmap bm, Mem rb, IVal2Color v2c, Rectangle rec_dst, double zoom)
        {
            if (rb == null)
                return bm;
            int w = rec_dst.Width;
            int h = rec_dst.Height;
            int dxdst = rec_dst.X;
            int dydst = rec_dst.Y;
            int nx = rb.NX;
            int ny = rb.NY;
            double zm = 1.0;
            bool orig = false;
            // A zoom above 1 magnifies. For example, with zoom 2, pixels 0 and 1 both read cell 0.
            // A zoom below 1 sets orig and divides by zoom itself, so with zoom 0.5 pixel 3 reads
            // cell 6. A zoom of 1 maps one to one.
            if (zoom > 1.0)
                zm = zoom;
            else if (zoom < 1.0)
            {
                zm = 1.0 / zoom;
                orig = true;
            }
            Rectangle recS = new Rectangle(0, 0, w, h);
            System.Drawing.Imaging.BitmapData bmd = bm.LockBits(recS, System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            int sd = bmd.Stride;
            byte* wp = (byte*)(void*)bmd.Scan0;
            // Rows are addressed through Stride, because a bitmap row can be wider in memory than
            // w*4 bytes.
            for (int iy = 0; iy < h; iy++)
            {
                int* wlp = (int*)(wp + iy * sd);
                int rby;
                if (orig)
                    rby = ny - (int)((dydst + iy) / zoom) - 1;
                else if (zm == 1)
                    rby = ny - (dydst + iy) - 1;
                else
                    rby = ny - (int)((dydst + iy) / zm) - 1;
                for (int ix = 0; ix < w; ix++)
                {
                    int rbx;
                    if (orig)
                        rbx = (int)((dxdst + ix) / zoom);
                    else if (zm == 1)
                        rbx = dxdst + ix;
                    else
                        rbx = (int)((dxdst + ix) / zm);
                    if (rbx >= 0 && rby >= 0 && rbx < nx && rby < ny)
                    {
                        double vsrc = rb.GetDouble(rbx, rby);
                        // A cell value of zero is treated as "no data", and the existing pixel
                        // shows through.
                        if (vsrc != 0)
                        {
                            Color c = v2c.Val2Col(vsrc);
                            // Blends the colour in by its alpha: dest = colour*A/255 +
                            // dest*(255-A)/255, written in B, G, R order, and the result is made
                            // opaque. For example, with A=128, R=200 and an existing red of 100,
                            // the result is 100 + 49.8, which truncates to 149.
                            double cf = c.A;
                            double nocf = (255 - cf) / 255;
                            byte r1 = (byte)(c.R * cf / 255);
                            byte g1 = (byte)(c.G * cf / 255);
                            byte b1 = (byte)(c.B * cf / 255);
                            byte* wip = (byte*)wlp;
                            *wip = (byte)(b1 + *wip * nocf); ++wip;
                            *wip = (byte)(g1 + *wip * nocf); ++wip;
                            *wip = (byte)(r1 + *wip * nocf); ++wip;
                            *wip = 255;
                        }
                    }
                    // The pointer advances even for pixels that are skipped, so the column stays
                    // in step with ix.
                    ++wlp;
                }
            }
            bm.UnlockBits(bmd);

            return bm;
        }

        internal string c3dfn { get { return m_scanfn; } }
        internal int Amin { get { return m_filters.AMin; } set { m_filters.AMin = value; } }
        internal bool use_Amin { get { return m_filters.bUseAMin; } set { m_filters.bUseAMin = value; } }
        internal double minarea { get { return m_filters.MinArea; } set { m_filters.MinArea = value; } }
        internal FiltersParameters Parameters { get { return m_params; } set { m_params = value; } }

        internal bool use_minarea { get { return m_filters.bUseMinArea; } set { m_filters.bUseMinArea = value; } }

        /// <summary>
        /// Reads and writes the percentage on the base PointCloud section, even when SavePoints
        /// later uses PointCloudEx.
        /// </summary>
        internal double subsample { get { return m_params.PointCloud.Percent; } set { m_params.PointCloud.Percent = value; } }

        internal bool Compute()
        {
            return true;
        }

        /// <summary>
        /// Throws when the file cannot be parsed into parameters. Otherwise it replaces both the
        /// parameter set and the filter section that the properties use.
        /// </summary>
        internal void LoadFiltersParams(string sFilter)
        {
            m_params = ReadParams.ReadFilters(sFilter);
            if (m_params == null)
                throw new Exception("Error loading Filter file: " + sFilter);
            m_filters = m_params.Filters;
        }
        /// <summary>
        /// Wraps the raw parameter text in a RelPrvContentS and then delegates to the main
        /// constructor.
        /// </summary>
        internal C3DProcessor(string sC3DFileName, string sZendenixParams, string sOutfile, string sprj, SphericalAngle[] ang) :
            this(sC3DFileName, new RelPrvContentS(sZendenixParams), sOutfile, sprj, ang) { }
        internal C3DProcessor(string sC3DFileName, IPrvContentS prvc, string sOutfile, string sprj, 
            SphericalAngle[] ang)
        {
            m_scanfn = sC3DFileName;
            // Without an explicit project path, a directory is created next to the scan, named
            // after the scan plus the current time with ':' replaced by '.'. Every '/' in the
            // combined string is then replaced by '.' as well.
            if (sprj == null)
            {
                sprj = Path.Combine(Path.GetDirectoryName(sC3DFileName), Path.GetFileNameWithoutExtension(m_scanfn) +
                    "_" + DateTime.Now.ToString().Replace(':', '.'));
                sprj = sprj.Replace('/', '.');
            }
            m_sprj = sprj;
            Directory.CreateDirectory(sprj);
            m_proj = new MFHelper();
            // The configuration name is read from the scan header and given to the parameter
            // content before Init, so the matching scanner configuration is chosen.
            var rprh = new FillC3DInfo(sC3DFileName);
            C3DHeader h = rprh.ReadHeader();
            String scfg = h.ConfigName;
            prvc.Config = scfg;
            // On failure the constructor only prints a message and returns without setting angles.
            // The object still exists with m_proj assigned.
            if (!m_proj.Init(sC3DFileName, prvc, m_sprj, new MFProjectParams()))
            {
                Console.WriteLine("No configuration {0} in {1}", scfg, prvc.ScanParametersFile);
                return;
            }
            m_proj.SetAngles(ang, true);
        }

        private string ProjectDirectory { get { return m_sprj; }}
        
        /// <summary>
        /// This deletes the whole project directory, including any temporary cloud files. Errors
        /// are ignored because it also runs from the finalizer, which a Close has done away with.
        /// </summary>
        internal void Close()
        {
            if (m_proj == null)
                return;
            try
            {
                m_proj.Close();
            }
            catch { }
            try
            {
                if (Directory.Exists(ProjectDirectory))
                    Directory.Delete(ProjectDirectory, true);
            }
            catch { }
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Lets the project directory be removed even when Close is never called.
        /// </summary>
        ~C3DProcessor()
        {
            Close();
        }
        /// <summary>
        /// msh is built directly into fn. For stl and dxfm, the project builds a native mesh into a
        /// sibling file ending in "_", which is converted with the given scale and then deleted.
        /// Any other extension throws before anything is built.
        /// </summary>
        private void MakeMesh(string fn, double scale, bool ex)
        {
            string sext = fn.ToLower();
            SphericalResolution res = new SphericalResolution();
            res.RadiansPerPoint = 0.001;
            bool vol = true;
            String tmpStore = sext;
            MeshType mt = MeshType.IV;
            if (!sext.EndsWith("msh"))
            {
                tmpStore = sext + "_";
                string fmt = Path.GetExtension(sext).ToLower().TrimStart('.');
                switch (fmt)
                {
                    case "dxfm": mt = MeshType.DXF; break;
                    case "stl": mt = MeshType.STL; break;
                    default:
                        throw new Exception(fmt + " not supported" );
                }
            }
            m_proj.BuildMesh(tmpStore, res, vol, ex);
            if (!sext.EndsWith("msh"))
            {
                MeshConverter.Save(tmpStore, fn, mt, scale, false);
                File.Delete(tmpStore);
            }
        }
        /// <summary>
        /// A standalone helper that opens its own short-lived project in a timestamped directory
        /// beside the scan, builds a low-resolution preview, and returns it as a greyscale bitmap.
        /// The region geometry of the preview is returned through rsc.
        /// </summary>
        internal static Bitmap ExpressView(string fname, string sZendenixParams, int aMin, int aMax, out norlania.lib.math.geom.RSPadCS rsc)
        {
            RelPrvContentS rprc = null;
            string srpr;
            // When no parameter text is given, it is read from the scan file itself.
            if (sZendenixParams == "" || sZendenixParams == null)
            {
                srpr = MFHelper.GetZendenixFromFile(fname);
                rprc = new RelPrvContentS(RelPrvContent.FromString(srpr).Content);
            }
            else
                rprc = new RelPrvContentS(sZendenixParams);

            MFHelper proj = new MFHelper();
            DateTime tm = DateTime.Now;
            string sst = Path.Combine(Path.GetDirectoryName(fname), Path.GetFileNameWithoutExtension(fname) + "_" +
                tm.ToString().Replace(':', '.'));
            sst = sst.Replace('/', '.');
            if (!Directory.Exists(sst))
                Directory.CreateDirectory(sst);
            proj.Init(fname, rprc, sst, new MFProjectParams());
            SphericalAngle oexstart = new SphericalAngle();
            oexstart.Deg = 0;
            SphericalAngle oexend = new SphericalAngle();
            oexend.Deg = 179.999;
            SphericalResolution sr = new SphericalResolution();
            sr.PPD = 4;
   
            // The preview covers 0 to 179.999 degrees at 4 points per degree.
            proj.Proj.SetEVParameters(sr, oexstart, oexend);
            rsc = proj.Proj.GetExpressView();
            Bitmap bmp = null;
            try
            {
                // Amplitudes map linearly from aMin (black) to aMax (white).
                Val2ColorBase vc2 = new Val2ColorBase(aMin, aMax, Color.Black, Color.White);
                bmp = GetBitmap(rsc.RSP.GetBedArray("A"), vc2);
            }
            finally
            {
                // The project is closed and its temporary directory deleted even if building the
                // bitmap throws.
                proj.Close();
                Directory.Delete(sst, true);
            }
            return bmp;
        }
    }
    /// <summary>
    /// Holds minimum and maximum distance limits, each with its own enable flag. By default the
    /// limits are 0 and 100000000, and both are enabled.
    /// </summary>
    public class DistanceFilter
    {
        private int m_DMin = 0;

        public int DMin
        {
            get { return m_DMin; }
            set { m_DMin = value; }
        }
        private int m_DMax = 100000000;

        public int DMax
        {
            get { return m_DMax; }
            set { m_DMax = value; }
        }
        private bool m_UseDMin = true;

        public bool UseDMin
        {
            get { return m_UseDMin; }
            set { m_UseDMin = value; }
        }
        private bool m_UseDMax = true;

        public bool UseDMax
        {
            get { return m_UseDMax; }
            set { m_UseDMax = value; }
        }
        public DistanceFilter(int _DMin, int _DMax, bool _UseDMin, bool _UseDMax)
        {
            DMin = _DMin;
            DMax = _DMax;
            UseDMin = _UseDMin;
            UseDMax = _UseDMax;
        }
    }
    /// <summary>
    /// Stores an angle as a double count of units, with 2^32 units making a full turn. For example,
    /// Deg = 90 stores 1073741824 units.
    /// </summary>
    public struct SphAngle
    {
        private const double UNITS_PER_DEGREE = 4294967296.0 / 360.0;
        private double m_val;
        public static SphAngle operator +(SphAngle arg1, SphAngle arg2)
        {
            return new SphAngle() { m_val = arg1.m_val + arg2.m_val };
        }
        public static SphAngle operator -(SphAngle arg1, SphAngle arg2)
        {
            return new SphAngle() { m_val = arg1.m_val - arg2.m_val };
        }
        public SphAngle(double v) { m_val = v; }
        internal SphAngle(SphericalAngle v) { m_val = v.Units; }
        public double Deg { get { return m_val / UNITS_PER_DEGREE; } set { m_val = value * UNITS_PER_DEGREE; } }
        /// <summary>
        /// Rounds the stored units to the nearest int through MyMath.IRound.
        /// </summary>
        public int IUnits { get { return MyMath.IRound(m_val); } set { m_val = value; } }
        public double Units { get { return m_val; } set { m_val = value; } }
        public double Radians { get { return m_val * 1.4629180792671596e-09; } set { m_val = value / 1.4629180792671596e-09; } }
        /// <summary>
        /// FOV expresses the angle as a fraction of a full turn, so FOV = 0.5 is the same angle as
        /// Deg = 180.
        /// </summary>
        public double FOV { get { return m_val / 4294967296.0; } set { m_val = value * 4294967296.0; } }
        /**
         * Convert degrees to units (+/- INT_MAX)
         * @param p the degrees
         */
        public static int DegToUnits(double p)
        {
            return MyMath.IRound(p * UNITS_PER_DEGREE);
        }
        /**
         * Convert units (+/- INT_MAX) to degrees
         * @param p  the units
         */
        public static double UnitsToDeg(int p)
        {
            return p / UNITS_PER_DEGREE;
        }
    }

    /// <summary>
    /// Holds scan header values as the raw strings copied from ScanParams. They are parsed only
    /// when a Get method is called.
    /// </summary>
    public class C3DFileInfo
    {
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
        internal string UserPanZero;
        internal string ZeroPanIndex;
        public string ScanAreas;
        
        internal C3DFileInfo() { }
        internal C3DFileInfo(ScanParams head)
        {
            ConfigName = head.ConfigName;
            ScanTime = head.ScanTime;
            ScannerId = head.ScannerId;
            ScanAreas = head.ScanAreas;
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
        /// Returns the parsed HDens as points per degree. When HDens is null, it returns whatever a
        /// fresh SphericalResolution reports.
        /// </summary>
        public double GetHRes()
        {
            SphericalResolution sr = new SphericalResolution();
            if (HDens != null)
                sr.PPD = InvDouble.Parse(HDens);
            return sr.PPD;
        }
        public double GetVRes()
        {
            SphericalResolution sr = new SphericalResolution();
            if (VDens != null)
                sr.PPD = InvDouble.Parse(VDens);
            return sr.PPD;
        }
        public double GetFreqRatio()
        {
            if (FreqRatio == null)
                return 0;
            double res = InvDouble.Parse(FreqRatio);
            return res;
        }

        /// <summary>
        /// Treats the scan as full volume when FullScan starts with 't' or 'T', such as "true".
        /// </summary>
        public bool GetIsFullVolume()
        {
            return FullScan != null && FullScan.ToLower()[0] == 't';
        }

        /// <summary>
        /// For a full-volume scan the start is forced to 0 degrees, whatever AngleStart holds. With
        /// no start given, the angle stays at zero.
        /// </summary>
        public SphAngle GetAStart()
        {
            SphAngle val = new SphAngle();
            if (GetIsFullVolume())
                val.Deg = 0;
            else if (AngleStart != null)
                val.Deg = InvDouble.Parse(AngleStart);
            return val;
        }
        public SphAngle GetAEnd()
        {
            SphAngle val = new SphAngle();
            // A full-volume scan ends at 185 degrees. Otherwise an explicit AngleEnd wins. Failing
            // that, FOV is read as a fraction of a turn and added to the start: for example, FOV
            // "0.25" with a start of 10 degrees gives 100 degrees.
            if (GetIsFullVolume())
                val.Deg = 185;
            else if (AngleEnd != null)
                val.Deg = InvDouble.Parse(AngleEnd);
            else if (FOV != null)
            {
                val.FOV = InvDouble.Parse(FOV);
                val += GetAStart();
            }
            return val;
        }
        /// <summary>
        /// The field of view follows from GetAEnd and GetAStart, so full-volume scans always give
        /// 185 degrees.
        /// </summary>
        public SphAngle GetFOV()
        {
            return GetAEnd() - GetAStart();
        }
        /// <summary>
        /// True when either field is present, although GetUPZ reads only UserPanZero.
        /// </summary>
        internal bool HaveUPZ()
        {
            return UserPanZero != null || ZeroPanIndex != null;
        }
        internal SphAngle GetUPZ()
        {
            SphAngle val = new SphAngle();
            if (UserPanZero != null)
                val.Deg = InvDouble.Parse(UserPanZero);
            return val;
        }
        internal SphAngle GetZPI()
        {
            SphAngle val = new SphAngle();
            if (ZeroPanIndex != null)
                val.Deg = InvDouble.Parse(ZeroPanIndex);
            return val;
        }
        /// <summary>
        /// When the text has no '.', commas are taken as decimal separators and only ';' splits the
        /// values. Otherwise both ',' and ';' split them.
        /// </summary>
        public SphAngle[] GetScanAreas()
        {
            if (ScanAreas == null)
                return null;
            String[] sv;
            if (!ScanAreas.Contains("."))
                sv = ScanAreas.Replace(',', '.').Split(';');
            else
                sv=ScanAreas.Split(',',';');
            // The count is rounded down to a multiple of four, so 10 values give 8 angles and any
            // trailing partial group is dropped.
            int l = sv.Length & ~3;
            SphAngle[] ret = new SphAngle[l];
            for (int i = 0; i < l; ++i)
                ret[i].Deg = InvDouble.Parse(sv[i]);
            return ret;
        }
    }
    /// <summary>
    /// Settings for the picture written by SavePoints, where the extension of FileName chooses the
    /// image format.
    /// </summary>
    public class ImageOptions
    {
        public string FileName = "file.jpg";
        public double Resolution = 4;
        public int AMin = 100;
        public int AMax = 20000;
        public bool Spherical = false;// Polar coord system

    }
}
