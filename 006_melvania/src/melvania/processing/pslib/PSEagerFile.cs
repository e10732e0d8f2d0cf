/*
 * Reads a file sequentially with read-ahead. Reads are served from a completed buffer (Buf1)
 * whenever the logical position falls inside it. Once any request larger than 16384 bytes has been
 * seen, each Read ends by starting an asynchronous read of up to 4 MB into Buf2. Wait finishes
 * that read and swaps the buffers, so the fresh data becomes Buf1. Seek only moves the logical
 * position, and the stream itself is repositioned only when a read falls outside Buf1. Close waits
 * for any pending read before closing the stream.
 */
using System;
using System.IO;


namespace melvania.processing.pslib
{
    public class PSEagerFile
    {
        /// <summary>
        /// Size of each read-ahead buffer, also passed as the FileStream's own buffer size.
        /// </summary>
        private const int LBUF = 4 * 1024 * 1024;
        private byte[] Buf1, Buf2;
        /// <summary>
        /// Pos is the logical read position; Pos1 and Pos2 are the file offsets where the data in
        /// Buf1 and Buf2 begin.
        /// </summary>
        private long Pos, Pos1, Pos2;
        private long FLen;
        private long LBuf1, LBuf2;
        private bool Eager, BufReading, Buf1Full;
        public FileStream FS;
        private IAsyncResult _ares;
        private bool UseASync = true;

        public PSEagerFile(string fn) {
            // The final true opens the stream for asynchronous I/O, which the BeginRead in
            // StartRead relies on.
            FS = new FileStream(fn, System.IO.FileMode.Open, System.IO.FileAccess.Read,
                        FileShare.Read, LBUF, true);
            FLen = FS.Length;
            Buf1 = new byte[LBUF];
            Buf2 = new byte[LBUF];
            Eager = BufReading = Buf1Full = false;
            Pos = 0;
        }
        public long Length {
            get { return FLen; }
        }
        public long Position {
            get { return Pos; }
        }

        public void Close() {
            if(FS != null) {
                // A BeginRead still in flight is completed before the stream is closed.
                if(BufReading)
                    Wait();
                FS.Close();
            }
            FS = null;
        }
        ~PSEagerFile() {
            Close();
        }
        public void Seek(long newpos, SeekOrigin fr) {
            if(fr == SeekOrigin.Current) newpos += Pos;
            else if(fr == SeekOrigin.End) newpos += FLen;
            Pos = newpos;
        }
        public int Read(byte[] res, int ptr, int len) {
            // Clamps the request to the bytes left; e.g. FLen=100, Pos=90, len=20 gives len=10,
            // and that clamped count is what is returned.
            len = (int)Math.Max(0, Math.Min(len, FLen - Pos));
            int lres = len;
            // Eager stays set after one large request, until StartRead finds nothing left to
            // prefetch.
            if(len > 16384) {
                Eager = true;
            }
            while(len > 0) {
                // Copies as much as Buf1 holds from Pos onward, and the loop handles the rest;
                // e.g. Pos1=0, LBuf1=4194304, Pos=4194000, len=1000 copies 304 now and 696 on a
                // later pass.
                if(Buf1Full && Pos >= Pos1 && Pos < Pos1 + LBuf1) {
                    int iofs = (int)(Pos - Pos1);
                    int n1 = (int)Math.Min(LBuf1 - iofs, len);
                    len -= n1;
                    Pos += n1;
                    Buffer.BlockCopy(Buf1, iofs, res, ptr, n1);
                    ptr += n1;
                } else if(BufReading) {
                    // The pending read may hold the next bytes, so it is completed and swapped
                    // into Buf1 and the loop checks again.
                    Wait();
                } else {
                    // Reads the whole remainder straight into the caller's array and marks Buf1
                    // invalid, since the stream position no longer follows the buffers.
                    FS.Seek(Pos, SeekOrigin.Begin);
                    FS.Read(res, ptr, len);
                    Pos += len;        // always reads all we ask for!
                    Buf1Full = false;
                    break;
                }
            }
            if(Eager && !BufReading) {
                StartRead();
            }
            return lres;
        }
        private void StartRead() {
            if(!UseASync) { return; }
            long npos = Pos;
            // Prefetch starts after the end of a valid Buf1 so buffered bytes are not read twice;
            // e.g. Pos=100, Pos1=0, LBuf1=4194304 gives npos=4194304.
            if(Buf1Full)
                npos = Math.Max(npos, Pos1 + LBuf1);
            int n1 = (int)Math.Min(FLen - npos, Buf2.Length);
            if(n1 <= 0) {
                Eager = false;
                return;
            }
            Pos2 = npos;
            LBuf2 = n1;
            _ares =
              FS.BeginRead(Buf2, 0, n1, new AsyncCallback(_Callback), this);
            BufReading = true;
        }
        /// <summary>
        /// Left empty; completion is detected by Wait polling IsCompleted.
        /// </summary>
        private void _Callback(IAsyncResult ar) {
        }
        /// <summary>
        /// Only called while BufReading is set, because it needs a non-null _ares.
        /// </summary>
        private void Wait() {
            while(!_ares.IsCompleted) {
                _ares.AsyncWaitHandle.WaitOne();
            }
            FS.EndRead(_ares);
            _ares = null;
            // Swapping the two arrays reuses them without allocating.
            byte[] tbuf = Buf1;
            Buf1Full = true;
            Buf1 = Buf2; LBuf1 = LBuf2; Pos1 = Pos2;
            Buf2 = tbuf;
            BufReading = false;
        }
    }
}
