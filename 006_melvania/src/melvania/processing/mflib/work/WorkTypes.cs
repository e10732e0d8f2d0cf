/*
 * Work-stage contracts: IMFMakeBTX takes areas and index ranges of BTXLine arrays and is given an
 * IResultContainer through SetProc. I_findSphere collects points and returns a centre, a radius
 * and a dispersion value with a bool result, and MFBestFitMode names the fit kinds.
 */
namespace melvania.processing.mflib.work
{
    public interface IMFMakeBTX
    {
        void SetProc(melvania.processing.mflib.common.IResultContainer proc);
        void RegisterParent();
        void AddArea(int xstart, int xend, int astart, int aend);
        void Close();
        void AddLines(BTXLine[] arr, int idx0, int idx1);
        void Abort();
    }

    internal interface I_findSphere
    {
        void AddPoint(norlania.lib.math.geom.VD3 pt);
        bool GetSphere(out norlania.lib.math.geom.VD3 C, out double R, out double disp);
    }

    internal struct LPt
    {
        internal int idx;
        internal double adx;
        internal double Amp;
        internal double Dist;
    }

    public enum MFBestFitMode
    {
        PLANE = 0,
        SPHERE = 1,
        FUNC2D = 2,
        SURPH2D = 3,
        TWO_PLANES = 4,
        AMP_CALIBR = 5,
    }
}
