/*
 * Reads a file forward through two 4 MiB buffers, with room to prefetch ahead. Read serves bytes
 * from Buf1 when they are already there, waits for a pending background read when one is running,
 * and otherwise reads straight from the stream. A request longer than 16 KiB turns on eager mode,
 * and Read then asks StartRead to fill Buf2 with the data that follows. Wait finishes that read
 * and swaps the buffers. All reads share one FileStream and the Pos/Pos1/Pos2 bookkeeping, so
 * calls must not overlap.
 */
using System;
using System.IO;

namespace melvania.processing.mflib.common
{
	/// <summary>
    /// makes large continuous readings in separate thread in background
	/// </summary>
	public class EagerFile
	{
        /// <summary>
        /// While this is false, StartRead returns at once, so no background read is ever started
        /// and Read takes its direct-read branch.
        /// </summary>
        private bool UseASync = false; // async operations

        /// <summary>
        /// Size of each buffer, 4194304 = 4 * 1024 * 1024 bytes.
        /// </summary>
        private const int LBUF = 4194304;

        /// <summary>
        /// Buf1 holds finished data that Read copies from, and Buf2 is the target of the background
        /// read; Wait swaps the two arrays.
        /// </summary>
        byte[] Buf1; 
        byte[] Buf2;

        /// <summary>
        /// Pos is the caller's logical position, while Pos1 and Pos2 are the file offsets of the
        /// data in Buf1 and Buf2.
        /// </summary>
        long Pos,Pos1,Pos2;
        long FLen;
        /// <summary>
        /// Counts of valid bytes in Buf1 and Buf2, which are smaller than LBUF near the end of the
        /// file.
        /// </summary>
        long LBuf1,LBuf2;

        /// <summary>
        /// Eager asks the next Read to start a prefetch, and BufReading marks a BeginRead whose
        /// result is still pending.
        /// </summary>
        bool Eager;
        bool BufReading,Buf1Full;

        FileStream FS;

        IAsyncResult _ares;

        TimeoutHandler m_timeout = new TimeoutHandler();

        public long Length { get { return (FLen); } }
        public long Position { get { return (Pos); } }

        public EagerFile(string fn)
        {
            FS = new FileStream(fn,System.IO.FileMode.Open,System.IO.FileAccess.Read,FileShare.Read);
            FLen = FS.Length;

            Buf1 = new byte[LBUF];
            Buf2 = new byte[LBUF];

            Eager = BufReading = Buf1Full = false;
            Pos = 0;
        }

        public void Close()
        {
            if (FS != null)
            {
                // A pending BeginRead is finished first so that the stream is not closed under it.
                if (BufReading)
                    Wait();
                FS.Close();
            }
            FS = null;
        }
        ~EagerFile()
        {
            Close();
        }

        public void Seek(long newpos,System.IO.SeekOrigin fr)
        {
            // Only a real move turns off eager mode, so seeking to the current position keeps
            // prefetching going.
            if (Pos != newpos)
                Eager = false;
            Pos = newpos;
        }
		
        public int Read(byte[] res,int ptr,int len)
        {
            // Requests are clamped to what is left in the file: with FLen=100, Pos=90 and len=20,
            // only 10 bytes are copied and 10 is returned.
            len = (int)Math.Min(len,FLen-Pos);
            int r = len;
            const int LPart = 0x4000;
            // 0x4000 is 16384 bytes; only requests above this size start read-ahead.
            if (len > LPart)
                Eager = true;

            long pos0;
            while (len > 0)
            {
                // The request is served from Buf1 when Pos falls inside [Pos1, Pos1+LBuf1); a
                // request that crosses the end of the buffer loops again for the rest.
                if (Buf1Full && Pos >= Pos1 && Pos < Pos1 + LBuf1)
                {
                    pos0 = Pos - Pos1;
                    int sz = (int)Math.Min(LBuf1-pos0,len);
                    len -= sz;
                    Pos += sz;
                    System.Buffer.BlockCopy(Buf1,(int)pos0,res,ptr,sz);
                    ptr += sz;
                }
                else if (BufReading)
                {
                    // After Wait swaps in the fresh buffer, the loop retries the same position
                    // against the new Buf1.
                    Wait();
                }
                else
                {
                    FS.Seek(Pos,SeekOrigin.Begin);
                    FS.Read(res,ptr,len);
                    Pos += len;
                    // Buf1 is marked unusable, so the next StartRead begins at Pos and not at the
                    // end of the old buffer.
                    Buf1Full = false;
                    break;
                }
            }
            // The prefetch of the following block starts only when no read is pending.
            if (Eager && !BufReading)
                StartRead();
            return r;
        }

        private void StartRead()
        {
            if (!UseASync)
                return;
            long lpos = Pos;
            // Prefetch continues after data already buffered: with Pos=100, Pos1=0 and
            // LBuf1=4194304, it starts at 4194304.
            if (Buf1Full)
                lpos = Math.Max(lpos,Pos1+LBuf1);
            int lr = (int)Math.Min(FLen - lpos,Buf2.Length);
            // Nothing is left to prefetch at end of file, so eager mode is switched off.
            if (lr == 0)  // eof
            {
                Eager = false;
                return;
            }

            Pos2 = lpos;
            LBuf2 = lr;

            _ares = FS.BeginRead(Buf2,0,lr,new AsyncCallback(_Callback),this);
            BufReading = true;
        }

        private void _Callback(IAsyncResult ar)
        {
        }

        private void Wait()
        {
            // The blocking wait is wrapped in m_timeout Start/Stop with 5000 and the label "Read
            // File".
            m_timeout.Start(5000,"Read File");

            while (!_ares.IsCompleted)
                _ares.AsyncWaitHandle.WaitOne();

            m_timeout.Stop();

            FS.EndRead(_ares);

            _ares = null;

            // Swap: the completed Buf2 becomes Buf1 with its offset and length, and the old Buf1
            // array is reused for the next background read.
            byte[] h = Buf1;
            Buf1Full = true;
            Buf1 = Buf2;
            LBuf1 = LBuf2; Pos1 = Pos2;
            Buf2 = h;
            BufReading = false;
        }
	}
}
