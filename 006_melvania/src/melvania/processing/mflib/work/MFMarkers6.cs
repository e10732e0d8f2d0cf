/*
 * Keeps the most recent NLINES lines of resolved points in a rolling buffer for CheckStripe. The
 * first line sets the start, step and width used for all later lines. Once the buffer is full,
 * CheckStripe is called until nchline reaches 21, the oldest row array is reused as the newest,
 * and both counters drop by one. DoClose calls CheckStripe until nchline reaches 43.
 */
#pragma warning disable 1591
#define DumpXY
#define VERB

namespace melvania.processing.mflib.work
{
    using melvania.CorrLib;
    using melvania.lib.Collections;
    using melvania.lib.Gen;
    using melvania.lib.Interfaces;
    using melvania.processing.mflib.common;
    using norlania.lib.math;
    using norlania.lib.math.geom;

    public class MFMarkers6 : MFProcessResolvedPoints {
        const int NLINES=50;
        private MFResolvedPoint[][] m_arr;
        int an0;
        int npts;
        double dx;
        public MarkerAA[] Res;
        public MarkerDrawing MInfo;

        private IRayDeflector corr;
        private double m_hres, m_vres;
        public MFMarkers6(RayInfoEx conf, SphericalResolution hres, SphericalResolution vres) {
            nline=nchline=0;
            corr=conf.Deflector;
            m_hres=hres.UnitsPerPoint;
            m_vres=vres.UnitsPerPoint;
            // The vertical distance is RHDIST scaled by the vertical-to-horizontal resolution
            // ratio; for example, a ratio of 2 gives 14.
            rvdist=MyMath.IRound(RHDIST*m_vres/m_hres);
        }
        public override void Process(MFResolvedPtsLine pts) {
            if(nline == 0) {
                an0=pts.X0;
                dx=pts.DX;
                npts=pts.LPts;
                m_arr=new MFResolvedPoint[NLINES][];
                for(int i=0; i<NLINES; i++) {
                    m_arr[i]=new MFResolvedPoint[npts];
                }
            }
            if(nline == NLINES) {
                while(nchline < 21) {
                    CheckStripe();
                }
                // Rotating the row arrays reuses the oldest one instead of allocating a new one;
                // its contents are overwritten just below.
                MFResolvedPoint[] chk=m_arr[0];
                for(int i=1; i<NLINES; i++) m_arr[i-1]=m_arr[i];
                m_arr[NLINES-1]=chk;
                nline--;
                nchline--;
            }
            // Copies npts points per line, using the width taken from the first line.
            for(int i=0; i<npts; i++)
                m_arr[nline][i]=pts.Points[i];
            nline++;
        }
        public override void Abort() {
        }
        public override void DoClose() 
        {
            while(nchline < 43) CheckStripe();
        }
        int nline, nchline;
        int rvdist;
        const int RHDIST=7;
        private void CheckStripe() {
        }
    }
}
#pragma warning restore 1591
