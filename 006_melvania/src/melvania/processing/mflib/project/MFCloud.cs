/*
 * Builds the processing chain that writes a point cloud for a subscene, attaching one writer stage
 * to every scan area of the parent. Ordinary formats share one MFSavePoints sink, with the density
 * cut so the estimated total stays within the configured maximum. Formats starting with "btx" take
 * a separate path: one SaveBTXv2 writer lays a regular angular grid over each area and gets one
 * part per area. Each stage is appended to its area through `_parent.AddChain`, which also
 * receives `_heads`.
 */
using System;
using System.Collections;

using System.IO;

using melvania.lib.Interfaces;

using melvania.CorrLib;

using norlania.lib.math;
using norlania.lib.math.geom;

using melvania.processing.mflib.common;
using melvania.processing.mflib.makeproj;
using melvania.processing.mflib.work;
using melvania.processing.mflib.readc3d;

namespace melvania.processing.mflib.project {
  public class MFCloud {
    internal static void AddChain(ArrayList _heads, MFSubscene _parent, MFSavePointCloudPack _parm) {
      // The pack itself is passed as the result container for the chain.
      AddChain(_heads, _parent, _parm, _parm);
    }

    internal static void AddChain(ArrayList _heads, MFSubscene _parent, MFSavePointCloudPack _parm, IResultContainer _res) {
      if(_parm.Fmt.StartsWith("btx")) {
        AddChainBtx(_heads, _parent, _parm, _res);
        return;
      }
      double est = _parent.EstimateNPoints();
      // Example: an estimate of 10,000,000 points with PTBMaxNPoints 2,000,000 gives 0.2, so a
      // requested 0.5 is lowered to 0.2 and logged as 20.00%.
      double pt_percent = _parm.PTBMaxNPoints / est;
      double pb_percent = _parm.PTBPercent;
      if(pb_percent > pt_percent) {
        pb_percent = pt_percent;
        melvania.lib.Gen.LogWin.Default.LogEx.WriteLine("*** Make cloud: Density reduced to {0:F2}%", pb_percent * 100);
      }

      // One sink is shared by all areas, and each area gets its own MFCombinePoints feeding into
      // it.
      MFSavePoints ptb = new MFSavePoints(_parm.Name, _parent.Parent.Parent.Conf);
      ptb.SetParam(_parent.Parm, _parm, pb_percent);
      ptb.SetProc(_res);

      melvania.lib.Gen.LogWin.Default.LogEx.WriteLine("Save PointCloud: type={0}, fname={1}, percent={2:F2}", _parm.Fmt, _parm.Name, pb_percent);
      for(int i = 0; i < _parent.NAreas; i++) {
        MFCombinePoints cmb = new MFCombinePoints(ptb);
        _parent.AddChain(i, cmb, _heads);
      }
    }

    static void AddChainBtx(ArrayList _heads, MFSubscene _parent, MFSavePointCloudPack _parm, IResultContainer _res) {
      MFProject prj = _parent.Parent.Parent;
      RayInfoEx cfg = prj.Conf;
      IRayDeflector corr = cfg.Deflector;
      int dx = _parm.HorSparse;

      ScanParams hd = prj.Head;
      SphericalResolution hres = hd.GetHRes();
      // The horizontal grid step is the scanner's point spacing scaled by the deflector's
      // horizontal aspect and multiplied by the HorSparse thinning factor.
      double dphi = hres.UnitsPerPoint * corr.HAspect() * dx;
      bool eqr = _parm.PTXEqResol;
      // With PTXEqResol the vertical step equals the horizontal one; otherwise it comes from the
      // parent's vertical resolution.
      double dth = eqr ? dphi : _parent.Parent.VRes * corr.VAspect();

      string fname = null;
      string ext = Path.GetExtension(_parm.Name).ToUpper();
      if(ext.StartsWith("."))
        ext = ext.Substring(1);
      fname = _parm.Name;

      SaveBTXv2 g_chn = new SaveBTXv2(fname, dphi, dth, cfg, _parm);
      uint pst = (uint)prj.PStart, pnd = (uint)prj.PEnd;
      g_chn.PStart = (int)(pnd + ((uint)pst - pnd) / 2);
      g_chn.SetProc(_res);

      melvania.lib.Gen.LogWin.Default.LogEx.WriteLine("Save {0}: EqResol={1}, OnGrid={2}, dx={3:F2}, dy={4:F2}",
        _parm.Fmt, _parm.PTXEqResol, _parm.VOnGrid,
        (new SphericalResolution(dphi)).PPD,
        (new SphericalResolution(dth)).PPD);
      {
        int[,] ang = _parent.Angles;
        for(int i = 0; i < _parent.NAreas; i++) {
          // Columns 2 and 3 of Angles bound the area along the dth axis, and columns 0 and 1 bound
          // it along the dphi axis.
          int m0 = ang[i, 2], m1 = ang[i, 3];
          int p0 = ang[i, 0], p1 = ang[i, 1];
          // Cell count is span over step plus one. For example, a span of 1000 with dphi 100 gives
          // 11 columns.
          int nx = (int)((uint)(p1 - p0) / dphi) + 1;
          int ny = (int)((uint)(m1 - m0) / dth) + 1;
          // Areas with an empty, negative-step or oversized grid (at least 1<<30 cells) are logged
          // and skipped rather than added.
          if(nx <= 0 || ny <= 0 || dphi <= 0 || dth <= 0 || (long)nx * (long)ny >= (1 << 30)) {
            melvania.lib.Gen.LogWin.Default.LogEx.WriteLine("***** In AddChainBtx: NX={0}, NY={1}, dx={2:G6}, dy={3:G6}",
              nx, ny, dphi, dth);
            melvania.lib.Gen.LogWin.Default.LogEx.WriteLine("******* m0={0}, m1={1}, p0={2}, p1={3}", m0, m1, p0, p1);
            continue;
          }
          MF_BTXPartV2 mrg = g_chn.AddArea(p0, nx, dphi, m0, ny, dth, _parm.VOnGrid);
          if(mrg != null)
            _parent.AddChain(i, mrg, _heads);
        }
        // Create is called once, after every area has been registered with AddArea.
        g_chn.Create();
      }
    }
  }
}
