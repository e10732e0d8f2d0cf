/*
 * Contracts for handling a stream of tagged sections: a handler can accept or skip a section by
 * tag and length through NeedSection and receives its bytes in ProcSection. NeedComment returns a
 * bool plus a needBin out flag, with string and byte[] variants of the comment call. Multi-thread
 * handling fetches per-thread IPSProcSectTh objects by index from GetThread, with NThread giving
 * the count.
 */
namespace melvania.processing.pslib
{
    public interface IPSProcComment
    {
        bool NeedComment(string name, out bool needBin);
        void ProcComment(string name, string val);
        void ProcCommentBin(string name, byte[] val);
    }

    public interface IPSProcSectMT
    {
        int NThread { get; }
        IPSProcSectTh GetThread(int _n);
        void EndPass(int lpass);
        void Close(int lpass);
        void Abort();
    }

    public interface IPSProcSectTh
    {
        void ProcSect(int ord, long pos, int tag, int len, byte[] buf);
    }

    public interface IPSWorkSect
    {
        bool NeedSection(int tag, int len);
        void ProcSection(int tag, int len, byte[] B);
        void Abort();
    }

    public struct PSPtsLineItem
    {
        public int Ind0;
        public int NPts;
        public int X0;
        public int X1;
        public int Y0;
    }

    /// <summary>
    /// Offset is a long like the pos parameter of ProcSect, so positions beyond the int range fit.
    /// </summary>
    public struct PSSectList
    {
        public long Offset;
        public int Ord;
        public int Tag;
        public int Len;
    }

    internal struct PSXTInfo
    {
        internal int XTX;
        internal int XTY;
        internal int VarXT;
    }
}
