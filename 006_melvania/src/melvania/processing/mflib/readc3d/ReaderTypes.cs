/*
 * Reads a C3D section: ReadInfo returns its header, and ReadAllPoints returns points through out
 * parameters and passes tilt values to an AddTilt callback.
 */
namespace melvania.processing.mflib.readc3d
{
    public delegate void AddTilt(int pan, int tx, int ty, int wl, int temp);

    public interface IC3DSectReader
    {
        melvania.processing.mflib.common.C3DSectHeader ReadInfo();
        void SetDelay(double _abs, double _cf);
        int ReadAllPoints(out int[] pts, out int wpt, bool chtime, AddTilt adt);
        void Close();
    }

    public delegate void MFSetTiltResult(double[] res, int wl);
}
