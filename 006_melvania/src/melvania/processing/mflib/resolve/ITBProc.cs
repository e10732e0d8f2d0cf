/*
 * A point sink addressed by index n, with per-line WantLine and CloseLine calls and a final Close
 * or Abort taking mnf.
 */
namespace melvania.processing.mflib.resolve
{
    public interface ITBProc
    {
        void SetPointInfo(int n, int ax, int ay, int dist, int flag);
        void SetPoint(int n, int _nfr, int am, int ph, int err);
        bool WantLine();
        bool CloseLine();
        void Close(int mnf);
        void Abort(int mnf);
    }
}
