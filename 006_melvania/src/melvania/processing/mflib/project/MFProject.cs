/*
 * Holds one scan's settings and drives its processing. The constructor reads the scan header,
 * adjusts the ray configuration from it and builds the scene. Most operations rebuild a chain of
 * readers (one MFC3DFile and MFSinglePass per pass, all feeding one MFC3DFileMP head), attach
 * processing areas to it, run MFProcHead.Loop and then clear the chain. m_procTail and m_procFile
 * hold that chain between AddChain and ClearChain. Tilt is stored the first time it is reported,
 * either by the express view or by the pass-0 tilt setter, and GetMatrix uses it later.
 */
using melvania.lib.Gen;
using melvania.lib.Interfaces;
using melvania.CorrLib;
using melvania.processing.mflib.calib;
using melvania.processing.mflib.common;
using melvania.processing.mflib.readc3d;
using melvania.processing.mflib.resolve;
using norlania.lib.math;
using norlania.lib.math.geom;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using M = norlania.lib.math.MyMath;
using melvania.processing.pslib;
using PSArray = melvania.processing.pslib.PSC3DFile;
using melvania.processing.mflib.work;

namespace melvania.processing.mflib.project
{
    public class MFProject
    {
        public TempFileNameGenerator _GetTempName;

        public string GetTempName() { return Path.GetFullPath(_GetTempName()); }

        public int MaxTempFileNumber = 0;

        public string Name;
        public string ScanName;
        public string ZENDENIXName;
        public string CfgName;

        public MFProjectParams Parm;
        public ScanParams Head;
        public MFScene Scene;

        public RayInfoEx Conf;
        public SavedRSPadCS Result;

        const int DefaultEVResolution = 6000000;
        const int DefaultEVSupport = 1 << 29;
        const int DefaultEVTop = int.MaxValue;

        public int EVResolution = DefaultEVResolution;
        public int EVSupport = DefaultEVSupport;
        public int EVTop = DefaultEVTop;

        private MFSingleProcessPoint[] m_procTail = null;
        private MFC3DFileMP m_procFile = null;

        private bool HaveTilt = false;
        public VD3 Tilt;
        public double[] RawTilt;
        public double TDel;
        public double DCorr;


        private static bool m_przup = true;

        public MFProject()
        {
        }

        /// <summary>
        /// A null parm is replaced by default parameters. The header is read at this point, so the
        /// scan file must already exist when the project is built.
        /// </summary>
        public MFProject(string scanName, RayInfoEx conf, string fname, string cfgname, TempFileNameGenerator genname, MFProjectParams parm)
        {
            Parm = parm == null ? new MFProjectParams() : parm;

            _GetTempName = genname;
            ScanName = Path.GetFullPath(scanName);
            Conf = conf;
            if (fname != null)
                ZENDENIXName = Path.GetFullPath(fname);
            CfgName = cfgname;
            
            FillC3DInfo info = new FillC3DInfo(ScanName);
            Head = new ScanParams((ScanParams)info.ReadHeader());
            // UPZ and ZPan are set on the deflector returned by Copy, which is then placed in the
            // Conf returned by Copy. The header's UPZ value is negated. A rounded value of zero
            // leaves that field as it was, but HaveUPZ is set in every case.
            if (Head.HaveUPZ() && Conf.Deflector is SphericalRayDeflector)
            {
                Conf = Conf.Copy();
                SphericalRayDeflector def = ((SphericalRayDeflector)Conf.Deflector).Copy();
                SphericalAngle _u = Head.GetUPZ();
                int u = M.IRound(-_u.Units);
                SphericalAngle _z = Head.GetZPI();
                int z = M.IRound(_z.Units);
                if (u != 0) def.UPZ = u;
                if (z != 0) def.ZPan = z;
                def.HaveUPZ = true;
                Conf.Deflector = def;
            }

            Scene = MakeScene();
        }

        /// <summary>
        /// Returns null when the deflector is not spherical. Otherwise the angles form two windows
        /// of four values, laid out the same way as in FindMarkersByCoord. Both share the
        /// AStart..AEnd first range. The second ranges cover 0..2147483647 in one window and
        /// -2147483648..-1 in the other.
        /// </summary>
        public MFScene MakeScene()
        {
            IRayDeflector def = Conf.Deflector;
            SphericalAngle[] ags = null;
            if (def is SphericalRayDeflector)
            {
                ags = new SphericalAngle[8];
                ags[0] = ags[4] = Head.GetAStart();
                ags[1] = ags[5] = Head.GetAEnd();
                ags[2] = new SphericalAngle(0);
                ags[3] = new SphericalAngle(2147483647.0);
                ags[6] = new SphericalAngle(-2147483648.0);
                ags[7] = new SphericalAngle(-1.0);
            }
            else return null;

            MFScene Res = new MFScene(this);

            Res.SetVRes(Head.GetVRes() * Conf.Deflector.VAspect());
            Res.SetAngles(ags, true);

            return Res;
        }

        private MFScene GetScene()
        {
            return Scene;
        }

        public int PStart { get { return Head.GetAStart().IUnits; } }
        public int PEnd { get { return Head.GetAEnd().IUnits; } }

        internal void BuildPack(IMFParamsPack _obj)
        {
            List<IMFParamsPack> l = new List<IMFParamsPack>();
            l.Add(_obj);
            BuildPack(l);
        }
        /// <summary>
        /// Clearing the chain before and after keeps areas from an earlier run out of this one.
        /// Packs of any other type add nothing to the chain.
        /// </summary>
        internal void BuildPack(List<IMFParamsPack> _objList)
        {
            ClearChain();

            ArrayList al = new ArrayList();
            foreach (IMFParamsPack _obj in _objList)
            {
                if (_obj is MFSavePointCloudPack)
                    MFCloud.AddChain(al, Scene.Subscene, _obj as MFSavePointCloudPack);
                else if (_obj is MFBuildPicturePack)
                    MFPicture.AddChain(al, Scene.Subscene, _obj as MFBuildPicturePack);
            }
            MFProcess.ComputeChain(al, "Compute Pack");
            LogWin.Default.Log.WriteLine("ComputePack - ready");
            LogWin.Default.SetText("Computing Complete");
            LogWin.Default.SetProgress(0);

            ClearChain();
            GC.Collect();
        }

        public RSPadCS ComputeAmpPicture()
        {
            return ComputeAmpPicture(null, Parm.mpParm.DX.PPD);
        }

        /// <summary>
        /// The result is whatever the chain stores in the pack's Result during BuildPack. It stays
        /// null if nothing is stored.
        /// </summary>
        public RSPadCS ComputeAmpPicture(MFGetPointFunc func, double dx)
        {
            MFBuildPicturePack _obj = new MFBuildPicturePack();
            _obj.SaveAAdj = _obj.SphericalCS = false;
            _obj.MaxNPoints = Parm.mpParm.MaxNPoints;
            _obj.PPD = dx;
            _obj.Result = null;
            _obj.DFunc = func;
            BuildPack(_obj);

            return _obj.Result;
        }

        public void SetTempDir(ReplaceFileName path)
        {
            if (Result != null) Result.SetTempDir(path);
            Scene.SetTempDir(path);
        }

        /// <summary>
        /// Values are rounded to whole angle units. A change in any one of the three clears the
        /// cached express view, so the next GetExpressView recomputes it.
        /// </summary>
        public void SetEVParameters(SphericalResolution dx, SphericalAngle support, SphericalAngle top)
        {
            int res = M.IRound(dx.UnitsPerPoint), sup = M.IRound(support.Units), tt = M.IRound(top.Units);
            if (res != EVResolution || sup != EVSupport || tt != EVTop)
            {
                if (Result != null) Result.Clear();
            }
            EVResolution = res;
            EVSupport = sup;
            EVTop = tt;
        }
        /// <summary>
        /// The pass is the one that carries the main frequency. The returned coordinate system
        /// covers PStart..PEnd at the current EV settings.
        /// </summary>
        public IScanPicCS GetEVCS()
        {
            int mf = Conf.GetMainFreq();
            int freq, pass;
            Conf.GetFreqAndPass(mf, out freq, out pass);
            MFCalcEV _t = new MFCalcEV(Conf);
            return _t.SetParam(pass, EVResolution, EVSupport, EVTop, PStart, PEnd);
        }
        /// <summary>
        /// A ready cached result is returned without reading the scan. Otherwise the express view
        /// is read, saved to a temp file for later calls, and the input is closed.
        /// </summary>
        public RSPadCS GetExpressView()
        {
            if (Result != null && Result.Ready) return Result.Get();

            IScanPicCS CS = GetEVCS();

            PSArray m_inp = new PSArray(ScanName);
            m_inp.GetHeader();
            m_inp.SetRays(Conf);
            RSPadCS Res = m_inp.ReadEV(CS);

            if (Conf.TiltData != null)
            {
                PSTiltStat st = m_inp.GetTiltStat(0);
                if (st != null)
                {
                    LogWin.Default.LogMaint.WriteLine("EV reports: tilt normal=({0:F6},{1:F6},{2:F6})", st.V.X, st.V.Y, st.V.Z);
                    // The first tilt reported wins. Later reports are only logged.
                    if (!HaveTilt)
                    {
                        HaveTilt = true;
                        Tilt = st.V;
                        RawTilt = st.GetRawTilt();
                    }
                }
            }

            if (Result == null) Result = new SavedRSPadCS(GetTempName());
            Result.SetResult(Res);
            Result.Save();

            m_inp.Close();
            return Res;
        }

        /// <summary>
        /// Marker angles come in pairs, so nm is half their count. The result has one row per
        /// frequency and three columns per marker. Each pass runs its own chain with a dummy area.
        /// Row i of that pass's marker info goes to the i-th frequency returned by FreqsForPass.
        /// Returns null, and logs, when there are no markers.
        /// </summary>
        public double[,] ProcessMarker(uint AngMax, out ArrayList log)
        {
            log = new ArrayList();
            int[] angl = Conf.Deflector.GetMarkerAngles();
            if (angl == null || angl.Length == 0)
            {
                LogWin.Default.Log.WriteLine("Marker Processing: No markers");
                return null;
            }
            int nm = angl.Length / 2;
            double[,] Res = new double[Conf.NFreqs(), 3 * nm];
            for (int pass = 0; pass < Conf.NPasses(); pass++)
            {
                ClearChain();
                ArrayList heads = new ArrayList();
                // AddChain adds the file head to heads only when the chain is empty, so the
                // ClearChain just above is required for each pass.
                AddChain(pass, new MFDummyProcessPoints(AngMax), heads);
                m_procTail[pass].SetMarkerLog();

                Array hh = heads.ToArray();

                DateTime tt = DateTime.Now;
                LogWin.Default.Log.WriteLine("{0}:  Start Marker Processing: Pass={1}", tt, pass);
                LogWin.Default.SetText("Processing...");
                MFProcHead.Loop(hh);
                LogWin.Default.SetText("Ready");
                LogWin.Default.Log.WriteLine("Marker Processing: done. Time={0}", DateTime.Now - tt);

                double[,] rr = m_procTail[pass].GetMarkerInfo();
                int[] fr = Conf.FreqsForPass(pass);
                for (int i = 0; i < fr.Length; i++)
                {
                    int f = fr[i];
                    for (int j = 0; j < 3 * nm; j++) Res[f, j] = rr[i, j];
                    log.Add(m_procTail[pass].GetMarkerLog(i));
                }
            }
            ClearChain();
            GC.Collect();
            return Res;
        }

        public MarkerAA[] FindMarkersByCoord(MarkerAA[] coord, MFMarkersOptions _opt)
        {
            Hashtable rsp;
            return FindMarkersByCoord(coord, false, out rsp, _opt);
        }

        /// <summary>
        /// Builds one four-value window per marker: u range first, then v range. It searches a
        /// fresh scene limited to those windows. The returned markers are copies of coord, filled
        /// in by FindMarkersVV.
        /// </summary>
        public MarkerAA[] FindMarkersByCoord(MarkerAA[] coord, bool saveRSP, out Hashtable rsp, MFMarkersOptions _opt)
        {
            IRayDeflector def = Conf.Deflector;

            int n = coord.Length;

            ArrayList ar = new ArrayList();

            int nmarkers = 0;

            int ssize2 = _opt.SSize / 2;

            for (int i = 0; i < n; i++)
            {
                MarkerAA coo = coord[i];
                double u = coo.PointSph.X, v = coo.PointSph.Y, ro = coo.PointSph.Z;

                int ss = ssize2;
                // Non-rectangular markers get three times the base half-window. For example, SSize
                // 40 gives 20 for a rectangular marker and 60 for any other.
                if (coo.Type != MarkerType.Rectangular) ss *= 3;

                double s = coo.p1;
                // A nonzero p1 is divided by 0.67 times the range and scaled to angle units. The
                // half-window is never smaller than the result.
                if (s != 0)
                {
                    s /= ro * 0.67;
                    ss = Math.Max(ss, (int)(s * 6.835652755764316E+08));
                }

                // The first-axis half-width is the second-axis half-width divided by |sin|. With
                // ss = 1000 and a sine of 0.5, ax = 2000. Smaller sines widen it further.
                int ax = (int)((double)ss / Math.Abs(Math.Sin(v / 6.835652755764316E+08)));

                ar.Add(new SphericalAngle(u - ax));
                ar.Add(new SphericalAngle(u + ax));
                ar.Add(new SphericalAngle(v - ss));
                ar.Add(new SphericalAngle(v + ss));
                nmarkers++;
            }

            SphericalAngle[] angl = (SphericalAngle[])ar.ToArray(typeof(SphericalAngle));

            MFScene sc = MakeScene();
            sc.SetAngles(angl, true);

            MarkerAA[] Res = new MarkerAA[n];
            for (int i = 0; i < n; i++)
                Res[i] = new MarkerAA(coord[i]);
            sc.Subscene.FindMarkersVV(Res, saveRSP, out rsp, _opt);
            return Res;
        }

        /// <summary>
        /// Like FindMarkersByCoord, but the caller supplies the windows and the markers are filled
        /// in place.
        /// </summary>
        internal void QuickFindMarkers(SphericalAngle[] ar, MFMarkersOptions _opt, MarkerAA[] mrk)
        {
            MFScene sc = MakeScene();
            sc.SetAngles(ar, true);

            Hashtable tbl;
            sc.Subscene.FindMarkersVV(mrk, false, out tbl, _opt);
        }

        /// <summary>
        /// Builds its own single-pass chain and does not touch m_procTail or m_procFile.
        /// MFProcRawPoint passes only pass np to the callback.
        /// </summary>
        public void ProcessRawPoints(ProcessRawC3DPoint _proc, int np)
        {
            MFC3DFileMP procFile = new MFC3DFileMP(ScanName);

            MFProcHead[] mfhs = new MFProcHead[] { procFile };

            MFC3DFile inp = new MFC3DFile(ScanName);

            MFSinglePass procPass = new MFSinglePass(Conf, true);
            inp.SetProcessor(procPass);
            procPass.NPass = np;
            MFProcRawPoint procRaw = new MFProcRawPoint(_proc, np);

            procPass.SetProcessor(procRaw);
            procFile.AddPass(inp);

            MFProcHead.Loop(mfhs);
        }

        /// <summary>
        /// Converts the point to spherical values and tries both solutions of the deflector's back
        /// calculation. It returns the first one whose rounded first coordinate lies in
        /// PStart..PStart+FOV, or a zero vector if neither does. A non-spherical deflector also
        /// gives a zero vector. pt is not changed.
        /// </summary>
        public VD3 BackCalc(ref VD3 pt)
        {
            double p, m, r;
            M.ToSphere(pt.X, pt.Y, pt.Z, out p, out m, out r);

            SphericalRayDeflector def = Conf.Deflector as SphericalRayDeflector;
            if (def == null)
            {
                return new VD3();
            }

            double x, y, z;
            bool q1 = def.BackCalc(true, m, r, p, out x, out y, out z);

            double x1, y1, z1;
            bool q1b = def.BackCalc(false, m, r, p, out x1, out y1, out z1);

            int psc = PStart;
            SphericalAngle fov = Head.GetFOV();
            uint _fov = (uint)fov.IUnits;
            // The unsigned cast also rejects values below PStart. With PStart 100 and FOV 50, x =
            // 90 gives -10, which wraps to a huge uint and fails.
            if (q1 && (uint)(M.IRound(x) - psc) < _fov) return new VD3(x, y, z);
            if (q1b && (uint)(M.IRound(x1) - psc) < _fov) return new VD3(x1, y1, z1);
            return new VD3();
        }

        /// <summary>
        /// Runs pass 0 only. The vertical step is the header's vertical resolution times the
        /// deflector's aspect.
        /// </summary>
        public int[,] GetContrastLine(double p0, double m0, double p1, double m1, double dm)
        {
            MFFindContrastLine _ev = new MFFindContrastLine(p0, m0, p1, m1, dm);

            int npass = 0;
            MFArea _area = new MFArea(Conf, npass);

            _area.SetProcessor(_ev);
            // The window spans the range between m0 and m1, widened by dm on each side.
            _area.SetAngles((int)Math.Min(p0, p1), (int)Math.Max(p0, p1), (int)(Math.Min(m0, m1) - dm), (int)(Math.Max(m0, m1) + dm),
                (int)(Head.GetVRes().UnitsPerPoint * Conf.Deflector.VAspect()));

            ArrayList heads = new ArrayList();

            AddChain(npass, _area, heads);

            Array hh = heads.ToArray();

            LogWin.Default.SetText("Processing...");
            MFProcHead.Loop(hh);
            LogWin.Default.SetText("Ready");

            ClearChain();
            GC.Collect();

            return _ev.GetResult();
        }

        /// <summary>
        /// Starts from identity. It then applies, in order, the tilt rotation (if requested and
        /// known), the pan rotation, and the axis remapping for the requested orientation.
        /// </summary>
        public double[,] GetMatrix(bool ZUp, bool UsePan, bool UseTilt, bool AltYUp = false)
        {
            double[,] Res = new double[4, 4];
            for (int i = 0; i < 4; i++) Res[i, i] = 1.0;

            if (UseTilt && HaveTilt)
            {
                double T = M.pyth(Tilt.X, Tilt.Y);
                // A tilt with no horizontal part needs no correction and would give a division by
                // zero. The three steps rotate by the tilt's azimuth, then in the 0–2 plane using
                // Z and -T, then by the opposite azimuth.
                if (T != 0.0)
                {
                    _rt(Res, 0, 1, Tilt.X / T, Tilt.Y / T);
                    _rt(Res, 0, 2, Tilt.Z, -T);
                    _rt(Res, 0, 1, Tilt.X / T, -Tilt.Y / T);
                }
            }

            if (UsePan)
            {
                SphericalAngle pt = Head.GetUPZ(), pi = Head.GetZPI();
                double u = pt.Radians, r = pi.Radians;
                // The pan angle is UPZ minus ZPI, in radians, and is negated for decks whose pan
                // is inverted.
                double a = u - r;
                if (Conf.Deflector.IsPanInverted())
                    a = -a;
                _rt(Res, 0, 1, Math.Cos(a), Math.Sin(a));
            }

            if (!ZUp || AltYUp)
            {
                // The static flag makes the orientation log appear once per process, not once per
                // project.
                if (m_przup)
                {
                    string s = ZUp ? "(y,-x,z)" : AltYUp ? "(y,z,x)" : "(x,z,-y)";
                    LogWin.Default.Log.WriteLine("Orientation: (x,y,z)->" + s);
                    m_przup = false;
                }

                // These permutations act on columns. ZUp with AltYUp still takes the first branch,
                // which matches the logged "(y,-x,z)".
                for (int i = 0; i < 4; i++)
                    if (ZUp)
                    {
                        double t = -Res[i, 0];
                        Res[i, 0] = Res[i, 1];
                        Res[i, 1] = t;
                    }
                    else if (!AltYUp)
                    {
                        double t = -Res[i, 1];
                        Res[i, 1] = Res[i, 2];
                        Res[i, 2] = t;
                    }
                    else
                    {
                        double t = Res[i, 2];
                        Res[i, 2] = Res[i, 0];
                        Res[i, 0] = Res[i, 1];
                        Res[i, 1] = t;
                    }
            }
            return Res;
        }

        /// <summary>
        /// Rotates columns u and v of the matrix in place: new u = u·p + v·q and new v = v·p − u·q.
        /// The parameter M hides the MyMath alias inside this method.
        /// </summary>
        void _rt(double[,] M, int u, int v, double p, double q)
        {
            for (int r = 0; r < 4; r++)
            {
                double t = M[r, u] * p + M[r, v] * q;
                M[r, v] = M[r, v] * p - M[r, u] * q;
                M[r, u] = t;
            }
        }

        /// <summary>
        /// Must be called before a new heads list is built, because AddChain adds the file head
        /// only to an empty chain.
        /// </summary>
        public void ClearChain()
        {
            m_procTail = null;
            m_procFile = null;
            Scene.ClearChain();
        }

        /// <summary>
        /// On the first call after ClearChain, this creates the per-pass array (sized by NPasses)
        /// and the shared file head, and adds that head to heads. Each pass gets one reader and
        /// single-pass stage the first time it is named. Later areas for the same pass are appended
        /// to its existing tail.
        /// </summary>
        public void AddChain(int npass, MFProcessPoint area, ArrayList heads)
        {
            int pn = Conf.NPasses();
            if (m_procTail == null)
            {
                m_procTail = new MFSingleProcessPoint[pn];
                m_procFile = new MFC3DFileMP(ScanName);
                heads.Add(m_procFile);
            }
            if (m_procTail[npass] == null)
            {
                MFC3DFile inp = new MFC3DFile(ScanName);
                // Only pass 0 reports progress and tilt, so each is reported once per run.
                if (npass == 0) inp.SetProgressBar(LogWin.Default);
                MFSinglePass pcs = new MFSinglePass(Conf, true);
                inp.SetProcessor(pcs);
                pcs.NPass = npass;
                if (npass == 0 && Conf.TiltData != null) pcs.SetTiltSetter(SetTilt);
                MFSingleProcessPoint m_procPoints = new MFSingleProcessPoint(Conf, true);
                pcs.SetProcessor(m_procPoints);
                m_procPoints.SetParam(Parm.msParm);
                m_procPoints.AddArea(area);

                m_procTail[npass] = m_procPoints;
                m_procFile.AddPass(inp);
            }
            else
            {
                m_procTail[npass].AddArea(area);
            }
        }

        /// <summary>
        /// tr holds two triples (C, X, Y). The Y values are negated unless pan is inverted. The
        /// delay from the tilt data is divided by wl, and the density uses the product of the
        /// horizontal and vertical points per degree. TDel is updated on every call, but Tilt and
        /// RawTilt are set only by the first tilt found.
        /// </summary>
        private void SetTilt(double[] tr, int wl)
        {
            RaysTiltData td = Conf.TiltData;
            if (td == null) return;

            double I = Conf.Deflector.IsPanInverted() ? 1 : -1;
            double C0 = tr[0], C1 = tr[3];
            double X0 = tr[1], X1 = tr[4];
            double Y0 = tr[2] * I, Y1 = tr[5] * I;

            double AX = td.AngleX, AY = td.AngleY;
            double CX = td.CoeffX, CY = td.CoeffY;
            PSTiltStatPrim prim = new PSTiltStatPrim { C0 = C0, C1 = C1, X0 = X0, X1 = X1, Y0 = Y0, Y1 = Y1 };
            PSTiltStat res = new PSTiltStat(prim, CX, CY, AX, AY, td.TDel / wl);

            double Phi = Head.GetHRes().PPD, Psi = Head.GetVRes().PPD;
            double PsiPhi = Phi * Psi;

            TDel = res.GetTDel(PsiPhi);
            res.SetDens(I * PsiPhi);

            LogWin.Default.LogMaint.WriteLine("SinglePass reports: tilt normal=({0:F6},{1:F6},{2:F6})", res.V.X, res.V.Y, res.V.Z);
            if (!HaveTilt)
            {
                HaveTilt = true;
                Tilt = res.V;
                RawTilt = res.GetRawTilt();
            }
        }
        public double GetTiltDelayAngle()
        {
            return TDel;
        }

        public void PurgeResults()
        {
            if (Result != null) Result.Purge();
            Scene.PurgeResults();
        }

        /// <summary>
        /// A cached result that is not ready is dropped. Every per-pass tail and the file head are
        /// aborted and released, and PSArray.Abort is called as well.
        /// </summary>
        public void Abort()
        {
            if (Result != null && !Result.Ready)
                Result = null;
            if (m_procTail != null)
            {
                foreach (MFSingleProcessPoint _t in m_procTail)
                    if (_t != null) _t.Abort();
                m_procTail = null;
            }
            if (m_procFile != null)
            {
                m_procFile.Abort();
                m_procFile = null;
            }
            PSArray.Abort();
        }
    }
}
