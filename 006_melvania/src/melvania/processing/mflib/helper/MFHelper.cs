/*
 * Wraps an MFProject for one scan file and prepares what it needs. An Init overload reads the scan
 * header, sets up a numbered temp-file generator over a directory of .bsw files, loads a scanner
 * configuration into a RayInfoEx and builds the project; most instance members dereference Proj,
 * so Init must run first. Static converters turn the settings objects named *Type into the
 * MF*Params objects the project uses, and back for point clouds. UpdatePicture recomputes the
 * per-cell filter bit masks of an image and merges them into its export mask. Static readers pull
 * header values and the embedded configuration text out of a scan file.
 */
using melvania.CorrLib;
using melvania.lib.Gen;
using melvania.lib.RelPRV;
using melvania.processing.mflib.common;
using melvania.processing.mflib.project;
using melvania.processing.mflib.readc3d;
using norlania.lib.math;
using norlania.lib.math.geom;
using norlania.lib.math.map;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace melvania.processing.mflib.helper
{
  public class MFHelper
  {
    /// <summary>
    /// Scan header, filled by ReadHeader during Init; the resolution, angle and name properties
    /// below fall back to zero or null while it is unset.
    /// </summary>
    public C3DHeader Head;

    /// <summary>
    /// Generator handed to MFProject; each call yields the next numbered .bsw path through
    /// getTempName.
    /// </summary>
    private TempFileNameGenerator genname;

    public MFProject Proj;

    public MFScene Scene => Proj.Scene;

    public MFSubscene Subscene => Proj.Scene.Subscene;

    public string ScanName => Proj.ScanName;

    private MFProjectParams Parm => Proj.Parm;

    public string ProgectDir => GenNamePath;

    /// <summary>
    /// Directory for generated temp files, set by InitGenName and replaced by UpdateTempDir;
    /// getTempName reads it on every call, so a change affects only names produced afterwards.
    /// </summary>
    private string GenNamePath;

    /// <summary>
    /// Number of the next temp file; InitGenName raises it past existing files and getTempName
    /// post-increments it.
    /// </summary>
    private int NextFileNumber;

    public MFHelper()
    {
    }

    /// <summary>
    /// Builds the project from a supplied content object, taking the configuration name and
    /// parameters file from it. The temp generator is set up before the project so the project can
    /// be given it, and the header is read first so Head is ready.
    /// </summary>
    public bool Init(string scanname, IPrvContentS cont, string _TempFilePath, MFProjectParams _parm)
    {
      InitGenName(_TempFilePath);
      ReadHeader(scanname);
      string config = cont.Config;
      string scanParametersFile = cont.ScanParametersFile;
      RayInfoEx rayInfoEx = ReadConfig((IPrvContent)cont, config);
      Proj = new MFProject(scanname, rayInfoEx, scanParametersFile, config, genname, _parm);
      Proj.Head.ScannerId = cont.ScannerIdentification().ScannerId;
      return true;
    }

    /// <summary>
    /// Builds the project from a named content file. When ConfName is null the configuration named
    /// in the scan header is used, which is why ReadHeader must run before this point.
    /// </summary>
    public bool Init(string scanname, string zendenixName, string ConfName, string _TempFilePath, MFProjectParams _parm)
    {
      InitGenName(_TempFilePath);
      ReadHeader(scanname);
      IPrvContent prvContent = new RelPrvContent(zendenixName, false);
      if (ConfName == null)
      {
        ConfName = Head.ConfigName;
      }
      RayInfoEx rayInfoEx = ReadConfig(prvContent, ConfName);
      Proj = new MFProject(scanname, rayInfoEx, zendenixName, ConfName, genname, _parm);
      Proj.Head.ScannerId = prvContent.ScannerIdentification().ScannerId;
      return true;
    }

    /// <summary>
    /// Builds the project only from the scan file itself: both the content text embedded at the
    /// header's offset and the configuration name come from the file, so no parameters file name is
    /// passed to MFProject.
    /// </summary>
    public bool Init(string scanname, string _TempFilePath, MFProjectParams _parm)
    {
      InitGenName(_TempFilePath);
      ReadHeader(scanname);
      string fromFile = GetZendenixFromFile(scanname);
      string title = ConfigFromFile(scanname);
      RelPrvContent prvContent = RelPrvContent.FromString(fromFile);
      // ReadConfig returns null when the configuration is not found, and that null is passed on to
      // MFProject unchanged.
      RayInfoEx rayInfoEx = ReadConfig((IPrvContent)prvContent, title);
      Proj = new MFProject(scanname, rayInfoEx, null, title, genname, _parm);
      Proj.Head.ScannerId = prvContent.ScannerIdentification().ScannerId;
      return true;
    }

    private bool Init(MFProject prj)
    {
      Proj = prj;
      ReadHeader(prj.ScanName);
      return true;
    }

    /// <summary>
    /// Attaches an existing project and points its temp-name generator at a fresh generator over
    /// the given directory.
    /// </summary>
    private bool Init(MFProject prj, string _TempFilePath)
    {
      Init(prj);
      InitGenName(_TempFilePath);
      prj._GetTempName = genname;
      return true;
    }

    private void ReadHeader(string fname)
    {
      FillC3DInfo fillC3DInfo = new FillC3DInfo(fname);
      Head = fillC3DInfo.ReadHeader();
      LogWin.Default.Log.WriteLine("Header: ");
      // Splitting on both '\n' and '\r' leaves an empty piece between the two characters of each
      // CR-LF pair; the check below skips those so no blank lines are logged.
      string[] lines = Head.GetInfo().Split('\n', '\r');
      foreach (string text in lines)
      {
        if (text != "")
        {
          LogWin.Default.Log.WriteLine(text);
        }
      }
    }

    /// <summary>
    /// Moves temp storage to a new directory: later names come from the new path, and the project
    /// remaps its existing file names through replaceFN.
    /// </summary>
    public void UpdateTempDir(string path)
    {
      GenNamePath = path;
      Proj.SetTempDir(replaceFN);
    }

    /// <summary>
    /// Only names ending in ".bsw" are moved, keeping their file name; for example "C:\a\7.bsw"
    /// becomes "&lt;new dir&gt;\7.bsw". Null and other names pass through unchanged.
    /// </summary>
    private string replaceFN(string fn)
    {
      if (fn != null && Path.GetExtension(fn) == ".bsw")
      {
        return Path.Combine(GenNamePath, Path.GetFileName(fn));
      }
      return fn;
    }

    public PointCloudType GetCloudParams(bool qex)
    {
      return SavePCParm(qex ? Proj.Parm.pcExParm : Proj.Parm.pcParm);
    }

    /// <summary>
    /// Inverse of GetPCParm, apart from Aspect: EqResol maps to 1.0 or 0.0, so an aspect of 0.5
    /// read by GetPCParm comes back as 1.0. A null input gives null here, unlike the Get*
    /// converters.
    /// </summary>
    public static PointCloudType SavePCParm(MFPointCloudParams pcType)
    {
      if (pcType == null)
      {
        return null;
      }
      return new PointCloudType
      {
        MaxNPoints = pcType.MaxNPoints,
        PtbResolution = pcType.PtbResolution,
        AdjustAmpl = pcType.AdjustAmpl,
        MaxAmpl = pcType.MaxAmpl,
        Percent = pcType.Percent,
        HorSparse = pcType.HorSparse,
        FType = pcType.FType,
        Aspect = (pcType.EqResol ? 1.0 : 0.0),
        Units = pcType.Units,
        VOnGrid = pcType.VOnGrid,
        ZUp = pcType.ZUp
      };
    }

    /// <summary>
    /// Replaces the whole parameter set, then pushes the scan part to the scene and the filter part
    /// to the subscene; SetFilters updates only the filter part.
    /// </summary>
    public void SetParm(FiltersParameters parm)
    {
      MFProjectParams projParm = GetProjParm(parm);
      Proj.Parm = projParm;
      Scene.SetParams(projParm.msParm);
      Subscene.SetParams(projParm.filtParm);
    }

    public void SetFilters(FiltersType _filts)
    {
      MFFiltersParams filtParm = (Proj.Parm.filtParm = GetFiltParm(_filts));
      Subscene.SetParams(filtParm);
    }

    /// <summary>
    /// For z-up output with neither pan nor tilt applied no matrix is built and callers get null;
    /// every other combination is computed by the project.
    /// </summary>
    public double[,] GetMatrix(bool zup, bool usepan, bool usetilt, bool altyup = false)
    {
      if (zup && !usepan && !usetilt)
      {
        return null;
      }
      return Proj.GetMatrix(zup, usepan, usetilt, altyup);
    }

    private static MFSavePointCloudPack MakePCPack(MFPointCloudParams _parm)
    {
      MFSavePointCloudPack mFSavePointCloudPack = new MFSavePointCloudPack();
      mFSavePointCloudPack.AAdj = _parm.AdjustAmpl;
      mFSavePointCloudPack.PTXEqResol = _parm.EqResol;
      mFSavePointCloudPack.Fmt = _parm.FType;
      mFSavePointCloudPack.HorSparse = _parm.HorSparse;
      mFSavePointCloudPack.PTBMaxNPoints = _parm.MaxNPoints;
      mFSavePointCloudPack.PTBPercent = _parm.Percent;
      mFSavePointCloudPack.PTBRes = _parm.PtbResolution;
      mFSavePointCloudPack.VOnGrid = _parm.VOnGrid;
      return mFSavePointCloudPack;
    }

    private static MFBuildPicturePack MakePicPack(MFMakePictureParams _parm)
    {
      MFBuildPicturePack mFBuildPicturePack = new MFBuildPicturePack();
      mFBuildPicturePack.SaveAAdj = _parm.AddAdjAmpl;
      // GetPictureParams always sets Coords to SCANNER, so parameters built there give SphericalCS
      // false.
      mFBuildPicturePack.SphericalCS = _parm.Coords == PictureCS.SPHERICAL;
      mFBuildPicturePack.MaxNPoints = _parm.MaxNPoints;
      mFBuildPicturePack.PPD = _parm.DX.PPD;
      mFBuildPicturePack.Result = null;
      return mFBuildPicturePack;
    }

    public void Close()
    {
      Proj.PurgeResults();
    }

    /// <summary>
    /// Reads and writes the project's parameters directly, so it requires Proj and its prjParm to
    /// exist.
    /// </summary>
    public bool qSavePoints
    {
      get
      {
        return Proj.Parm.prjParm.SaveResolvedPoints;
      }
      set
      {
        Proj.Parm.prjParm.SaveResolvedPoints = value;
      }
    }

    public void SetAngles(SphericalAngle[] angles, bool forceRecalc)
    {
      Scene.SetAngles(angles, forceRecalc);
    }

    public void SetAnglesByMask(BitMask bm, ScanPicCS usc, bool forceRecalc)
    {
      Scene.SetAnglesByMask(bm, usc, forceRecalc);
    }

    public void SetUserMask(BitMask bm, IScanPicCS ucs)
    {
      Subscene.SetUserMask(bm, ucs);
    }

    /// <summary>
    /// When the scene returns 8 angles whose 0/4 and 1/5 entries match and whose entries 3 and 6
    /// both equal -2^31 units, the two halves are merged into 4 angles; anything else is returned
    /// as it is.
    /// </summary>
    public SphericalAngle[] GetSceneAngles()
    {
      SphericalAngle[] anglesArea = Scene.GetAnglesArea();
      if (anglesArea.Length != 8 || anglesArea[0].Units != anglesArea[4].Units || anglesArea[1].Units != anglesArea[5].Units || anglesArea[3].Units != -2147483648.0 || anglesArea[6].Units != -2147483648.0)
      {
        return anglesArea;
      }
      // The maxima are taken on unsigned values, so a rounded -2^31 reads as 2^31 and beats any
      // non-negative int before being cast back to int.
      return new SphericalAngle[4]
      {
        anglesArea[0],
        anglesArea[1],
        new SphericalAngle((int)Math.Max((uint)MyMath.IRound(anglesArea[2].Units), (uint)MyMath.IRound(anglesArea[6].Units))),
        new SphericalAngle((int)Math.Max((uint)MyMath.IRound(anglesArea[3].Units), (uint)MyMath.IRound(anglesArea[7].Units)))
      };
    }

    public void BuildPack(List<IMFParamsPack> _objList)
    {
      Proj.BuildPack(_objList);
    }

    /// <summary>
    /// The subscene takes the resolution in radians per point here, while BuildMesh passes units
    /// per point.
    /// </summary>
    public RSPadM BuildFullImage(SphericalResolution dx, bool UseAdjAmp)
    {
      return Proj.Scene.Subscene.GetSphericalImage(dx.RadiansPerPoint, UseAdjAmp);
    }

    public RSPadCS GetExpressView()
    {
      return Proj.GetExpressView();
    }

    public void BuildMesh(string fn, SphericalResolution dx, bool UseSubsampling, bool extra)
    {
      Subscene.CreateMesh(fn, dx.UnitsPerPoint, UseSubsampling, extra);
    }

    /// <summary>
    /// Safe to call before Init since Proj is null-checked; afterwards a full garbage collection is
    /// forced and finalizers are allowed to run.
    /// </summary>
    public void Abort()
    {
      if (Proj != null)
      {
        Proj.Abort();
      }
      GC.Collect();
      GC.WaitForPendingFinalizers();
    }

    public static RayInfoEx ReadConfig(string zendenix, string config)
    {
      IPrvContent prvc = new RelPrvContent(zendenix, false);
      return ReadConfig(prvc, config);
    }

    /// <summary>
    /// Returns null when the content has no configuration of that name; otherwise the configuration
    /// pushes its data into a new RayInfoEx.
    /// </summary>
    public static RayInfoEx ReadConfig(IPrvContent prvc, string config)
    {
      IPrvConfiguration configuration = prvc.GetConfiguration(config);
      if (configuration == null)
      {
        return null;
      }
      RayInfoEx rayInfoEx = new RayInfoEx();
      configuration.PushInformation(rayInfoEx);
      return rayInfoEx;
    }

    public SphericalResolution HRes
    {
      get
      {
        if (Head != null)
        {
          return Head.GetHRes();
        }
        return new SphericalResolution(0.0);
      }
    }

    public SphericalResolution VRes
    {
      get
      {
        if (Head != null)
        {
          return Head.GetVRes();
        }
        return new SphericalResolution(0.0);
      }
    }

    public SphericalAngle FOV
    {
      get
      {
        if (Head != null)
        {
          return Head.GetFOV();
        }
        return new SphericalAngle(0.0);
      }
    }

    /// <summary>
    /// Zero for full-volume scans, where no start angle applies, as well as when no header is
    /// loaded.
    /// </summary>
    public SphericalAngle AStart
    {
      get
      {
        if (Head != null && !Head.GetIsFullVolume())
        {
          return Head.GetAStart();
        }
        return new SphericalAngle(0.0);
      }
    }

    public string ScannerId
    {
      get
      {
        if (Head != null)
        {
          return Head.ScannerId;
        }
        return null;
      }
    }

    public string ConfName
    {
      get
      {
        if (Head != null)
        {
          return Head.ConfigName;
        }
        return null;
      }
    }

    /// <summary>
    /// Never returns null: for a null input every sub-parameter stays as the MFProjectParams
    /// constructor leaves it; otherwise each section is converted by its own method, with the Ex
    /// variants converted by the same methods.
    /// </summary>
    public static MFProjectParams GetProjParm(FiltersParameters parm)
    {
      MFProjectParams mFProjectParams = new MFProjectParams();
      if (parm != null)
      {
        mFProjectParams.prjParm = GetProjManageParm(parm.ProjectManage);
        mFProjectParams.filtParm = GetFiltParm(parm.Filters);
        mFProjectParams.msParm = GetMSParm(parm.MakeScan);
        mFProjectParams.pcParm = GetPCParm(parm.PointCloud);
        mFProjectParams.pcExParm = GetPCParm(parm.PointCloudEx);
        mFProjectParams.mpParm = GetPictureParams(parm.MakePicture);
        mFProjectParams.mmParm = GetMakeMeshParams(parm.MakeMesh);
        mFProjectParams.mmExParm = GetMakeMeshParams(parm.MakeMeshEx);
      }
      return mFProjectParams;
    }

    public static MFProjManagingParams GetProjManageParm(ProjManageType parm)
    {
      MFProjManagingParams mFProjManagingParams = new MFProjManagingParams();
      if (parm != null)
      {
        mFProjManagingParams.SaveResolvedPoints = parm.SaveResolvedPoints;
      }
      return mFProjManagingParams;
    }

    public static MFMakeScanParams GetMSParm(MakeScanType msParm)
    {
      MFMakeScanParams mFMakeScanParams = new MFMakeScanParams();
      if (msParm != null)
      {
        // Plain numeric casts into the enums; no range check is made on these values.
        mFMakeScanParams.Algorithm = (MF_RU_Algorithm)msParm.Algorithm;
        mFMakeScanParams.CorrectPasses = (MF_RU_CorrectPasses)msParm.CorrectPasses;
        mFMakeScanParams.DisparityLimit = msParm.DisparityLimit;
        mFMakeScanParams.CentralDistance = msParm.CentralDistance;
        mFMakeScanParams.SmoothLF = msParm.SmoothLF;
        mFMakeScanParams.CMaxCost = msParm.CMaxCost;
        mFMakeScanParams.CStepCoeff = msParm.CStepCoeff;
        mFMakeScanParams.JStepCoeff = msParm.JStepCoeff;
        mFMakeScanParams.NWays = msParm.NWays;
        mFMakeScanParams.bUseAmpCorr = msParm.bUseAmpCorr;
        mFMakeScanParams.bUseDistCorr = msParm.bUseDistCorr;
        mFMakeScanParams.bUseGainCorr = msParm.bUseGainCorr;
        mFMakeScanParams.bUseMarkers = msParm.bUseMarkers;
        mFMakeScanParams.bUseOptXTalk = msParm.bUseOptXTalk;
        mFMakeScanParams.bUseTempCorr = msParm.bUseTempCorr;
        mFMakeScanParams.bUseXTalk = msParm.bUseXTalk;
      }
      return mFMakeScanParams;
    }

    public static MFFiltersParams GetFiltParm(FiltersType filtParm)
    {
      MFFiltersParams mFFiltersParams = new MFFiltersParams();
      if (filtParm != null)
      {
        mFFiltersParams.AMax = filtParm.AMax;
        mFFiltersParams.AMin = filtParm.AMin;
        mFFiltersParams.GapWidth = filtParm.GapWidth;
        mFFiltersParams.IncidenceAngle = filtParm.IncidenceAngle;
        mFFiltersParams.DMax = filtParm.DMax;
        mFFiltersParams.DMin = filtParm.DMin;
        mFFiltersParams.MinArea = filtParm.MinArea;
        mFFiltersParams.bUseAMax = filtParm.bUseAMax;
        mFFiltersParams.bUseAMin = filtParm.bUseAMin;
        mFFiltersParams.bUseCtrData = filtParm.bUseCtrData;
        mFFiltersParams.bUseContrAmp = filtParm.bUseContrAmp;
        mFFiltersParams.bUseGaps = filtParm.bUseGaps;
        mFFiltersParams.bUseIncAngle = filtParm.bUseIncAngle;
        mFFiltersParams.bUseInsData = filtParm.bUseInsData;
        mFFiltersParams.bUseMinArea = filtParm.bUseMinArea;
        mFFiltersParams.bUseDMax = filtParm.bUseDMax;
        mFFiltersParams.bUseDMin = filtParm.bUseDMin;
      }
      return mFFiltersParams;
    }

    public static MFPointCloudParams GetPCParm(PointCloudType pcType)
    {
      MFPointCloudParams mFPointCloudParams = new MFPointCloudParams();
      if (pcType != null)
      {
        mFPointCloudParams.MaxNPoints = pcType.MaxNPoints;
        mFPointCloudParams.PtbResolution = pcType.PtbResolution;
        mFPointCloudParams.AdjustAmpl = pcType.AdjustAmpl;
        mFPointCloudParams.MaxAmpl = pcType.MaxAmpl;
        mFPointCloudParams.Percent = pcType.Percent;
        mFPointCloudParams.FType = pcType.FType;
        // Any non-zero aspect turns on equal resolution; SavePCParm maps it back to exactly 1.0.
        mFPointCloudParams.EqResol = !(pcType.Aspect == 0.0);
        mFPointCloudParams.HorSparse = pcType.HorSparse;
        mFPointCloudParams.Units = pcType.Units;
        mFPointCloudParams.ZUp = pcType.ZUp;
        mFPointCloudParams.VOnGrid = pcType.VOnGrid;
      }
      return mFPointCloudParams;
    }

    public static MFMakePictureParams GetPictureParams(MakePictureType mkpic)
    {
      MFMakePictureParams mFMakePictureParams = new MFMakePictureParams();
      if (mkpic != null)
      {
        mFMakePictureParams.MaxNPoints = mkpic.MaxNPoints;
        mFMakePictureParams.AddAdjAmpl = mkpic.AdjustAmpl;
        // The input coordinate choice is not read; pictures built from these parameters always use
        // scanner coordinates.
        mFMakePictureParams.Coords = PictureCS.SCANNER;
        mFMakePictureParams.DX = new SphericalResolution(mkpic.DX);
      }
      return mFMakePictureParams;
    }

    public static MFMakeMeshParams GetMakeMeshParams(MakeMeshType par)
    {
      MFMakeMeshParams mFMakeMeshParams = new MFMakeMeshParams();
      if (par == null)
      {
        return mFMakeMeshParams;
      }
      mFMakeMeshParams.DDistLimit = par.DDistLimit;
      mFMakeMeshParams.EdgeLimit = par.EdgeLimit;
      mFMakeMeshParams.IncAngleLimit = par.IncAngleLimit;
      mFMakeMeshParams.JoinAmpCf = par.JoinAmpCf;
      mFMakeMeshParams.JoinHeight = par.JoinHeight;
      mFMakeMeshParams.MeshResolution = par.MeshResolution;
      mFMakeMeshParams.UseJoinAmp = par.UseJoinAmp;
      mFMakeMeshParams.UseSubsampling = par.UseSubsampling;
      mFMakeMeshParams.NJoinLevels = par.NJoinLevels;
      mFMakeMeshParams.MaxNPoints = par.MaxNPoints;
      return mFMakeMeshParams;
    }

    /// <summary>
    /// Scans the directory for .bsw files and continues numbering past the largest leading number
    /// found. Example: 3.bsw, 12.bsw and a.bsw give 13; a.bsw has no leading digits and is ignored.
    /// The start value is the current NextFileNumber, so the counter never goes down.
    /// </summary>
    public void InitGenName(string path)
    {
      string[] files = Directory.GetFiles(path, "*.bsw");
      int nextNumber = NextFileNumber;
      for (int i = 0; i < files.Length; i++)
      {
        string fileName = Path.GetFileName(files[i]);
        int digits = 0;
        // The ".bsw" extension guarantees a non-digit character, so this scan stops inside the
        // name.
        while (fileName[digits] >= '0' && fileName[digits] <= '9')
        {
          digits++;
        }
        if (digits > 0)
        {
          int number = int.Parse(fileName.Substring(0, digits));
          nextNumber = Math.Max(nextNumber, number + 1);
        }
      }
      GenNamePath = path;
      NextFileNumber = nextNumber;
      genname = new TempFileNameGenerator(getTempName);
    }

    /// <summary>
    /// Post-increment: returns the current number as "&lt;n&gt;.bsw" in the current temp directory
    /// and advances the counter, so consecutive calls yield 13.bsw, 14.bsw and so on.
    /// </summary>
    private string getTempName()
    {
      string genNamePath = GenNamePath;
      int nextFileNumber;
      NextFileNumber = (nextFileNumber = NextFileNumber) + 1;
      return Path.Combine(genNamePath, nextFileNumber + ".bsw");
    }

    /// <summary>
    /// Recomputes every filter mask of an image from its amplitude ("A") and distance ("D") arrays
    /// and rebuilds ExportMask as the union of the enabled filters. Threshold masks are always
    /// updated, while the bUse* flags only decide whether a mask reaches the export mask.
    /// </summary>
    public void UpdatePicture(RSPadM res, FiltersParameters fp)
    {
      LogWin.Default.Log.WriteLine("Entering UpdatePicture");
      // Gap handling marks both cells of a jump only when the gap filter is on with a positive
      // width; otherwise only the weaker of the two cells is marked.
      bool isGapsReal = fp.Filters.bUseGaps && fp.Filters.GapWidth > 0.0;
      // Distance difference between neighbouring cells above which both are treated as a film
      // edge.
      int MaxParallaxDiff = 80000;
      FiltersType filters = fp.Filters;
      GridRect grid = res.Grid;
      int nX = grid.NX;
      int nY = grid.NY;
      MemS ampl = (MemS)(object)res.GetBedArray("A");
      MemI dist = (MemI)(object)res.GetBedArray("D");
      res.GetBedBitMask("Present");
      BitMask bData = res.GetBedBitMask("bData");
      res.GetBedBitMask("bContr");
      BitMask bMinArea = res.GetBedBitMask("bMinArea");
      BitMask bAmin = res.GetBedBitMask("bAMin");
      BitMask bAmax = res.GetBedBitMask("bAMax");
      BitMask bDmin = res.GetBedBitMask("bDMin");
      BitMask bDmax = res.GetBedBitMask("bDMax");
      BitMask bFilm = res.GetBedBitMask("bFilm");
      BitMask bIncAngle = res.GetBedBitMask("bIncAngle");
      BitMask bExport = res.GetBedBitMask("ExportMask");
      // Film and incidence bits are only ever set in the main loop, never cleared, so they are
      // reset over the whole grid first.
      for (int i = 0; i < nX; i++)
      {
        for (int j = 0; j < nY; j++)
        {
          if (bFilm != null)
          {
            bFilm.ClearBit(i, j);
          }
          if (bIncAngle != null)
          {
            bIncAngle.ClearBit(i, j);
          }
        }
      }
      // Angle units in which 2^31 units equal pi radians.
      double unitsToRad = Math.PI / Math.Pow(2.0, 31.0);
      // Example: IncidenceAngle 45 gives tan 45 deg = 1, so slope is pi/2^31 per unit. With d =
      // 10000 and a step of 2^21 units (pi/1024 rad), the allowed neighbour difference is about
      // 10000 * pi/1024 = 30.7.
      double slope = Math.Tan((90.0 - filters.IncidenceAngle) * Math.PI / 180.0) * unitsToRad;
      for (int k = 0; k < nX; k++)
      {
        for (int l = 0; l < nY; l++)
        {
          int amp = ampl[k, l];
          if ((double)amp < filters.AMin)
          {
            bAmin.SetBit(k, l);
          }
          else
          {
            bAmin.ClearBit(k, l);
          }
          if ((double)amp > filters.AMax)
          {
            bAmax.SetBit(k, l);
          }
          else
          {
            bAmax.ClearBit(k, l);
          }
          if (dist != null)
          {
            int d = dist[k, l];
            if ((double)d < filters.DMin)
            {
              bDmin.SetBit(k, l);
            }
            else
            {
              bDmin.ClearBit(k, l);
            }
            if ((double)d > filters.DMax)
            {
              bDmax.SetBit(k, l);
            }
            else
            {
              bDmax.ClearBit(k, l);
            }
            // Zero distance means no return for this cell; such cells, and zero-distance
            // neighbours below, take no part in the film or slope tests.
            if (d != 0)
            {
              double maxStep = (double)d * slope;
              bool steep = false;
              // Cells are visited in increasing k and l, so a film bit set on a previous neighbour
              // lands on a cell whose export bit was already computed; the AllOr after the loop
              // catches those. On equal amplitudes the previous neighbour is marked.
              if (k > 0 && dist[k - 1, l] != 0)
              {
                int diffPrevX = MyMath.IAbs(dist[k - 1, l] - d);
                if (diffPrevX > MaxParallaxDiff)
                {
                  if (isGapsReal)
                  {
                    bFilm.SetBit(k, l);
                    bFilm.SetBit(k - 1, l);
                  }
                  else if (amp < ampl[k - 1, l])
                  {
                    bFilm.SetBit(k, l);
                  }
                  else
                  {
                    bFilm.SetBit(k - 1, l);
                  }
                }
                // The allowed difference grows with the cell's distance and the grid step, so far
                // cells tolerate larger jumps.
                int stepX = (int)res.Grid.DX;
                if ((double)diffPrevX > maxStep * (double)stepX)
                {
                  steep = true;
                }
              }
              if (l > 0 && dist[k, l - 1] != 0)
              {
                int diffPrevY = MyMath.IAbs(dist[k, l - 1] - d);
                if (diffPrevY > MaxParallaxDiff)
                {
                  if (isGapsReal)
                  {
                    bFilm.SetBit(k, l);
                    bFilm.SetBit(k, l - 1);
                  }
                  else if (amp < ampl[k, l - 1])
                  {
                    bFilm.SetBit(k, l);
                  }
                  else
                  {
                    bFilm.SetBit(k, l - 1);
                  }
                }
                int stepY = (int)res.Grid.DY;
                if ((double)diffPrevY > maxStep * (double)stepY)
                {
                  steep = true;
                }
              }
              // The following-neighbour slope tests run only when the image has an incidence mask,
              // and steep is recorded only then.
              if (bIncAngle != null)
              {
                if (k < nX - 1 && dist[k + 1, l] != 0)
                {
                  int diffNextX = MyMath.IAbs(dist[k + 1, l] - d);
                  int stepX = (int)res.Grid.DX;
                  if ((double)diffNextX > maxStep * (double)stepX)
                  {
                    steep = true;
                  }
                }
                if (l < nY - 1 && dist[k, l + 1] != 0)
                {
                  int diffNextY = MyMath.IAbs(dist[k, l + 1] - d);
                  int stepY = (int)res.Grid.DY;
                  if ((double)diffNextY > maxStep * (double)stepY)
                  {
                    steep = true;
                  }
                }
                if (steep)
                {
                  bIncAngle.SetBit(k, l);
                }
              }
            }
          }
          // Export bit is rebuilt from scratch for each cell.
          bExport.ClearBit(k, l);
          if (filters.bUseAMin && bAmin.GetBit(k, l))
          {
            bExport.SetBit(k, l);
          }
          if (filters.bUseAMax && bAmax.GetBit(k, l))
          {
            bExport.SetBit(k, l);
          }
          if (filters.bUseDMin && bDmin.GetBit(k, l))
          {
            bExport.SetBit(k, l);
          }
          if (filters.bUseDMax && bDmax.GetBit(k, l))
          {
            bExport.SetBit(k, l);
          }
          if (filters.bUseGaps && bFilm.GetBit(k, l))
          {
            bExport.SetBit(k, l);
          }
          if (filters.bUseIncAngle && bIncAngle != null && bIncAngle.GetBit(k, l))
          {
            bExport.SetBit(k, l);
          }
          // Cells without data are always excluded, whatever the filter flags.
          if (!bData.GetBit(k, l))
          {
            bExport.SetBit(k, l);
          }
        }
      }
      // Adds film bits set on already-visited cells after their export bit was decided.
      if (filters.bUseGaps)
      {
        bExport.AllOr(bFilm);
      }
      LogWin.Default.Log.WriteLine("Before SetSmallAreas");
      // The min-area mask is computed on every call, even when that filter is off, so the mask
      // stays current.
      SetSmallAreas(res, filters.MinArea, bMinArea);
      LogWin.Default.Log.WriteLine("After SetSmallAreas");
      if (filters.bUseMinArea)
      {
        for (int m = 0; m < nX; m++)
        {
          for (int n = 0; n < nY; n++)
          {
            if (bMinArea.GetBit(m, n))
            {
              bExport.SetBit(m, n);
            }
          }
        }
      }
      LogWin.Default.Log.WriteLine("Exit UpdatePictures");
    }

    /// <summary>
    /// Fills bar with small connected regions among cells that have data and are not film or
    /// already excluded, then adds the film cells back, so bar ends as small areas plus film.
    /// Requires ExportMask to be complete for the other filters.
    /// </summary>
    public static void SetSmallAreas(RSPadM dat, double MinArea, BitMask bar)
    {
      BitMask bData = dat.GetBedBitMask("bData");
      BitMask bFilm = dat.GetBedBitMask("bFilm");
      BitMask bExport = dat.GetBedBitMask("ExportMask");
      bar.AllSame(bData);
      bar.AllSubtract(bFilm);
      bar.AllSubtract(bExport);
      LogWin.Default.Log.WriteLine("Before RemoveSmallAreas");
      RemoveSmallAreas(bar, dat.Grid, MinArea);
      LogWin.Default.Log.WriteLine("After RemoveSmallAreas");
      bar.AllOr(bFilm);
    }

    public static void RemoveSmallAreas(BitMask bar, GridRect gr, double MinArea)
    {
      LogWin.Default.Log.WriteLine("Before SplitMap");
      // Labels connected regions 1..nparts; 0 marks cells outside bar, which the -1 offset turns
      // into a skipped index.
      MemI splitMap = bar.SplitMap(out int nparts);
      LogWin.Default.Log.WriteLine("After SplitMap");
      double[] areas = new double[nparts];
      // With 2^31 units equal to 10800 arc-minutes (pi radians), each cell measures DX*DY square
      // arc-minutes at the equator; each row is scaled by the cosine of its latitude.
      double cellArea = gr.DX * gr.DY * MyMath.sqr(10800.0 / Math.Pow(2.0, 31.0));
      for (int i = 0; i < gr.NY; i++)
      {
        double lat = gr.YGrid.IToD(i);
        double cosLat = Math.Cos(lat);
        // Latitudes beyond +-90 degrees contribute no area instead of negative area.
        if (cosLat < 0.0)
        {
          cosLat = 0.0;
        }
        for (int j = 0; j < gr.NX; j++)
        {
          int region = splitMap[j, i] - 1;
          if (region >= 0)
          {
            areas[region] += cellArea * cosLat;
          }
        }
      }
      bool[] isSmall = new bool[nparts];
      for (int k = 0; k < nparts; k++)
      {
        // Areas are never negative, so a MinArea of zero or less marks no region as small.
        isSmall[k] = areas[k] < MinArea;
      }
      for (int l = 0; l < gr.NX; l++)
      {
        for (int m = 0; m < gr.NY; m++)
        {
          // Set bits stay set only when their region is small; bits of larger regions are cleared.
          if (bar[l, m])
          {
            bar[l, m] = isSmall[splitMap[l, m] - 1];
          }
        }
      }
    }

    public static C3DHeader ReadScanHeader(string _fname)
    {
      FillC3DInfo fillC3DInfo = new FillC3DInfo(_fname);
      return fillC3DInfo.ReadHeader();
    }

    public static string GetScannerIdFromFile(string fn)
    {
      C3DHeader c3DHeader = ReadScanHeader(fn);
      return c3DHeader.ScannerId;
    }

    public static string GetZendenixFromFile(string c3dfn)
    {
      string rprfn;
      return GetZendenixFromFile(c3dfn, out rprfn);
    }

    /// <summary>
    /// Reads the embedded content block whose offset, length and name come from the header. Plain
    /// XML text is returned as read; otherwise the same range is reread as raw bytes and unpacked
    /// with Crunch.
    /// </summary>
    public static string GetZendenixFromFile(string c3dfn, out string rprfn)
    {
      C3DHeader c3DHeader = ReadScanHeader(c3dfn);
      long prvOffset = c3DHeader.PrvOffset;
      long prvLength = c3DHeader.PrvLength;
      rprfn = c3DHeader.PrvName;
      StreamReader streamReader = File.OpenText(c3dfn);
      char[] chars = new char[prvLength];
      streamReader.BaseStream.Seek(prvOffset, SeekOrigin.Begin);
      streamReader.Read(chars, 0, (int)prvLength);
      string text = new string(chars);
      if (text.StartsWith("<?xml"))
      {
        streamReader.Close();
        return text;
      }
      streamReader.Close();
      // The bytes are reread through a FileStream because the character read above goes through
      // text decoding, which need not keep the original bytes.
      FileStream fileStream = File.OpenRead(c3dfn);
      byte[] bytes = new byte[prvLength];
      fileStream.Seek(prvOffset, SeekOrigin.Begin);
      fileStream.Read(bytes, 0, (int)prvLength);
      fileStream.Close();
      return Crunch.UnPack(bytes);
    }

    public static string ConfigFromFile(string fn)
    {
      C3DHeader c3DHeader = ReadScanHeader(fn);
      return c3DHeader.ConfigName;
    }

    public static double GetStartPanAngle(string fn)
    {
      C3DHeader c3DHeader = ReadScanHeader(fn);
      return c3DHeader.GetAStart().Deg;
    }

    /// <summary>
    /// A stored FOV of zero falls back to the absolute span between start and end angles, e.g.
    /// start 30 and end 300 give 270 degrees.
    /// </summary>
    public static double GetFOV(string fn)
    {
      C3DHeader c3DHeader = ReadScanHeader(fn);
      SphericalAngle sphericalAngle = c3DHeader.GetFOV();
      if (sphericalAngle.Deg == 0.0)
      {
        SphericalAngle aEnd = c3DHeader.GetAEnd();
        sphericalAngle.Deg = Math.Abs(aEnd.Deg - c3DHeader.GetAStart().Deg);
      }
      return sphericalAngle.Deg;
    }

    public static int GetNPts(string fn)
    {
      FillC3DInfo fillC3DInfo = new FillC3DInfo(fn);
      C3DInfo c3DInfo = fillC3DInfo.ReadInfo();
      return c3DInfo.passinfo[0, 2];
    }
  }
}
