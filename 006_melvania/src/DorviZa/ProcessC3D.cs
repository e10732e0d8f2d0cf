using System;
using System.Threading;
using melvania.lib.Gen;
using norlania.lib.math;

namespace DorviZa
{
    /// <summary>
    /// Processing started
    /// </summary>
    public class EVProcStartArgs : EventArgs
    {
    }

    /// <summary>
    /// Processing finished; Done tells whether the output was written.
    /// </summary>
    public class EVProcEndArgs : EventArgs
    {
        public bool Done;
        public EVProcEndArgs(bool _done) { Done = _done; }
    }

    /// <summary>
    /// Processing progress in percent.
    /// </summary>
    public class EVProcProgressArgs : EventArgs
    {
        public int Done;
        public EVProcProgressArgs(int _done) { Done = _done; }
    }

    /// <summary>
    /// One point of a point file.
    /// </summary>
    public struct Pts3D
    {
        public double X, Y, Z;
        public int Intensity;
    }

    /// <summary>
    /// Turns a scan (.c3d) into a point file, a mesh or a picture through C3DProcessor, or into its
    /// express view (Preview). Process and Preview run on their own thread and report through the
    /// static events; Stop aborts the processing.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ProcessC3D : IProcessC3D
    {
        public static event EVProcStart OnStart;
        public static event EVProcEnd OnEnd;
        public static event EVProcProgress OnProgress;
        public static event EVProcPreviewEnd OnPreviewEnd;

        private static C3DProcessor m_proc;
        private static volatile bool m_running;

        /// <summary>
        /// angles: pan start, pan end, vertical start, vertical end in degrees (null: the whole
        /// scan); fnameFilters "" or null: the default filters; imgOpt null: no picture.
        /// </summary>
        public static void Process(string fnameZendenix, string fnameC3d, string fnamePts, string fnameFilters, string units,
            bool EqResol, bool bZUp, bool AltYUp, bool bOnGrid, int[] angles, ImageOptions imgOpt)
        {
            Thread th = new Thread(() => Run(fnameZendenix, fnameC3d, fnamePts, fnameFilters, units, EqResol, bZUp, AltYUp, bOnGrid, angles, imgOpt));
            th.IsBackground = true;
            th.Start();
        }

        public bool ProcessEx(string fnameZendenix, string fnameC3d, string fnamePts, string fnameFilters, string units,
            bool EqResol, bool bZUp, bool AltYUp, bool bOnGrid, int[] angles, ImageOptions imgOpt)
        {
            return Run(fnameZendenix, fnameC3d, fnamePts, fnameFilters, units, EqResol, bZUp, AltYUp, bOnGrid, angles, imgOpt);
        }

        /// <summary>
        /// The express view of a scan (its amplitudes over the mirror's half turn, 4 pixels a degree,
        /// aMin..aMax black to white) on its own thread; OnPreviewEnd hands on the picture, the
        /// converter of its pixels to angles and one that draws it again for other amplitudes.
        /// </summary>
        public static void Preview(string fnameZendenix, string fnameC3d, int aMin, int aMax)
        {
            Thread th = new Thread(() =>
            {
                if (OnStart != null) OnStart(null, new EVProcStartArgs());
                System.Drawing.Bitmap bmp = null;
                norlania.lib.math.geom.RSPadCS rsc = null;
                try
                {
                    bmp = C3DProcessor.ExpressView(fnameC3d, fnameZendenix, aMin, aMax, out rsc);
                }
                catch (Exception e)
                {
                    LogWin.TraceError(e);
                }
                if (bmp != null && OnPreviewEnd != null)
                    OnPreviewEnd(null, new norlania.lib.math.geom.EVProcPreviewEndArgs(bmp,
                        new norlania.lib.math.geom.RegionConverter(rsc.CS), new ExpressViewImage(rsc)));
                if (OnEnd != null) OnEnd(null, new EVProcEndArgs(bmp != null));
            });
            th.IsBackground = true;
            th.Start();
        }

        /// <summary>
        /// Draws the express view's amplitudes again for another amplitude range and colours.
        /// </summary>
        private class ExpressViewImage : norlania.lib.math.geom.IImageConverter
        {
            private readonly norlania.lib.math.geom.RSPadCS m_rsc;

            public ExpressViewImage(norlania.lib.math.geom.RSPadCS rsc) { m_rsc = rsc; }

            public System.Drawing.Bitmap Get(int aMin, int aMax, System.Drawing.Color cMin, System.Drawing.Color cMax)
            {
                return C3DProcessor.GetBitmap(m_rsc.RSP.GetBedArray("A"), new Val2ColorBase(aMin, aMax, cMin, cMax));
            }
        }

        public static void Stop()
        {
            C3DProcessor p = m_proc;
            if (p != null)
                p.Abort();
        }

        private static bool Run(string fnameZendenix, string fnameC3d, string fnamePts, string fnameFilters, string units,
            bool EqResol, bool bZUp, bool AltYUp, bool bOnGrid, int[] angles, ImageOptions imgOpt)
        {
            if (OnStart != null) OnStart(null, new EVProcStartArgs());
            bool done = false;
            m_running = true;
            Thread progress = new Thread(ReportProgress);
            progress.IsBackground = true;
            progress.Start();
            try
            {
                SphericalAngle[] ang = null;
                if (angles != null)
                {
                    ang = new SphericalAngle[angles.Length];
                    for (int i = 0; i < angles.Length; i++)
                        ang[i].Deg = angles[i];
                }
                m_proc = new C3DProcessor(fnameC3d, fnameZendenix, fnamePts, null, ang);
                m_proc.LoadFiltersParams(string.IsNullOrEmpty(fnameFilters) ? null : fnameFilters);
                done = m_proc.SavePoints(fnamePts, EqResol, units, null, bOnGrid, imgOpt, bZUp, AltYUp,
                    imgOpt != null && imgOpt.Spherical, imgOpt != null ? imgOpt.Resolution : 4);
            }
            catch (Exception e)
            {
                LogWin.TraceError(e);
            }
            finally
            {
                m_running = false;
                if (m_proc != null) m_proc.Close();
                m_proc = null;
            }
            if (OnEnd != null) OnEnd(null, new EVProcEndArgs(done));
            return done;
        }

        /// <summary>
        /// Passes the processing's progress (LogWin.Default, 0..ProgressMax) on as percent.
        /// </summary>
        private static void ReportProgress()
        {
            int last = -1;
            while (m_running)
            {
                int max = Math.Max(1, LogWin.Default.ProgressMax);
                int done = (int)(100L * LogWin.Default.Progress / max);
                if (done != last && OnProgress != null)
                    OnProgress(null, new EVProcProgressArgs(done));
                last = done;
                Thread.Sleep(100);
            }
        }
    }
}
