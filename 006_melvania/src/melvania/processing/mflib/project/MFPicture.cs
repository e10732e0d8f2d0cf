/*
 * Builds the processing chain that turns each area of a subscene into one part of a shared picture
 * grid. In a spherical coordinate system AddChain hands off to a spherical-grid variant. Otherwise
 * it starts from the requested points per degree and coarsens the step so the subscene's total
 * area fits the point budget, then finds a scan layout and one sub-picture per area. Every area
 * gets its own processor that writes into the same RSPadM, and all of them share one PicPartResult
 * counter. The caller's IResultContainer receives the finished grid only when the count of
 * registered parts has been brought back down.
 */
using System;
using System.Collections;
using Gen = melvania.lib.Gen;
using melvania.CorrLib;
using norlania.lib.math;
using norlania.lib.math.geom;
using melvania.processing.mflib.common;
using melvania.processing.mflib.work;

namespace melvania.processing.mflib.project
{
    public class MFPicture
    {
        /// <summary>
        /// Entry point; the pack itself is also the container that receives the finished result.
        /// </summary>
        internal static void AddChain(ArrayList heads, MFSubscene _parent, MFBuildPicturePack _pack)
        { AddChain(heads, _parent, _pack, (IResultContainer)_pack); }

        static void AddChain(ArrayList heads, MFSubscene _parent, MFBuildPicturePack _parm, IResultContainer _res)
        {
            if (_parm.SphericalCS)
            {
                AddSphPicChain(heads, _parent, _parm, _res);
                return;
            }
            double areaNum = _parent.GetTotalArea();
            SphericalResolution dres = SphericalResolution.FromPPD(_parm.PPD);
            // This step would spread MaxNPoints evenly over the total area. For example, an area
            // of 1e6 with 10000 points gives a step of 10. If that is coarser than the requested
            // step, the requested resolution is replaced and the reduction is logged.
            double astep = Math.Sqrt(areaNum / _parm.MaxNPoints);
            if (astep > dres.UnitsPerPoint)
            {
                dres = new SphericalResolution(astep);
                Gen.LogWin.Default.LogEx.WriteLine("*** Make picture: Resolution reduced to {0:F2} PPD", dres.PPD);
            }
            Gen.LogWin.Default.LogEx.WriteLine("Make picture: DX={0:F2} PPD", dres.PPD);
            MFProject Project = _parent.Parent.Parent;
            RayInfoEx conf = Project.Conf;
            int NA = _parent.NAreas;
            SubPicture[] ss;
            // FindCS fills ss with sub-pictures, and the loop below reads ss[n] for each of the NA
            // areas.
            ScanPicCS scan = ScanAreas.FindCS(Project.PStart, Project.PEnd,
                _parent.Angles, dres.UnitsPerPoint, conf.Deflector, out ss);
            var rsp = new RSPadM(scan.GridRect);
            // The amplitude and distance beds are added first, then one bit bed for each mask
            // name, all before any per-area processor is created.
            rsp.AddBedS("A"); rsp.AddBedI("D");
            IAmpCorrector amp_corr = null;
            if (_parm.SaveAAdj)
                amp_corr = conf.GetAmpCorrector();
            foreach (string bits in MFMakePictureParams.BitMasks)
                rsp.AddBedB(bits);
            var parres = new PicPartResult(new RSPadCS(rsp, scan), _res);
            for (int n = 0; n < NA; n++)
            {
                var proc = new MFCreatePartRSP(rsp, ss[n], amp_corr, _parm.DFunc);
                // Each area adds one pending part, which PicPartResult.EndProcess later counts
                // down.
                proc.SetProc(parres); parres.IncCnt();
                var mfip = proc.CreateInterpolator(Project.Head.GetHRes(), Project.Head.GetVRes());
                _parent.AddChain(n, mfip, heads);
            }
        }

        static void AddSphPicChain(ArrayList heads, MFSubscene _parent, MFBuildPicturePack _parm, IResultContainer _res)
        {
            int mylat = _parent.GetBottom();
            var lat = new SphericalAngle(mylat);
            double glat = lat.Radians;
            // Step in radians for the requested PPD; for example, PPD 10 gives pi/1800.
            double dstep = Math.PI / 180 / _parm.PPD;
            double xmin = -Math.PI, ymin = glat;
            int xnum = MyMath.Round(2 * Math.PI / dstep);
            // Columns cover a full 2*pi turn and rows run from the bottom latitude toward pi, one
            // fewer than the rounded count. With glat 0 and PPD 1, xnum = 360 and ynum = 180 - 1 =
            // 179.
            int ynum = MyMath.Round((Math.PI - glat) / dstep) - 1;
            MFProject Project = _parent.Project;
            var rsp = new RSPadM(new GridRect(xmin, dstep, xnum, ymin, dstep, ynum));
            // The cast requires the configured deflector to be a SphericalRayDeflector; any other
            // type throws InvalidCastException.
            SphericalRayDeflector defl = (SphericalRayDeflector)Project.Conf.Deflector;
            ScanPicCS scan = ScanPicCS.FromSpherical(rsp.Grid);
            var parres = new PicPartResult(new RSPadCS(rsp, scan), _res);
            for (int n = 0; n < _parent.NAreas; n++)
            {
                var proc = new MFCatchSphPic(rsp, 3, false, defl,
                    _parm.SaveAAdj ? Project.Conf.GetAmpCorrector() : null, parres);
                _parent.AddChain(n, proc, heads);
                // On this path the count is raised after the area's chain has been attached.
                parres.IncCnt();
            }
        }
    }

    /// <summary>
    /// Fan-in counter that forwards the shared RSPadCS to the outer container once the registered
    /// parts have ended.
    /// </summary>
    class PicPartResult : IResultContainer
    {
        private RSPadCS m_res;
        private int m_cnt;
        private IResultContainer m_set;
        internal PicPartResult(RSPadCS _res, IResultContainer _set)
        { m_res = _res; m_set = _set; m_cnt = 0; }

        internal void IncCnt()
        { m_cnt++; }

        public void EndProcess(Object _obj)
        {
            // The count is decremented first, so only the call that brings it to zero or below
            // forwards the result, and the object passed in is ignored. For example, after three
            // IncCnt calls it is the third EndProcess that forwards.
            if ((--m_cnt) > 0)
                return;
            m_set.EndProcess(m_res);
        }
    }
}
