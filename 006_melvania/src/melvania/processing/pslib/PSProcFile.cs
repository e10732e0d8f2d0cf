using System;
using melvania.lib.Gen;
using System.Threading;
using System.IO;

namespace melvania.processing.pslib
{
    internal class PSProcSectThread 
    {
        private PSProcFileMT m_File;
        private IPSProcSectTh m_prSect;

        internal PSProcSectThread(PSProcFileMT _file, IPSProcSectTh _prSect)
        {
            m_File = _file; m_prSect = _prSect;
        }

        /// <summary>
        /// Worker threads never report progress; only the main-thread loop does.
        /// </summary>
        internal void Work()
        {
            m_File.ProcLoop(m_prSect, false);
        }
    }

    /// <summary>
    /// Multithreaded processing of 3DScan .c3d files.
    /// </summary>
    public abstract class PSProcFileMT
    {
 
        protected PSEagerFile m_file;

        #region Flags from Derived Classes

        /// <remarks>Set by derived class when the file has been completely
        /// processed.</remarks>
        internal bool Complete;
        bool m_Abort;
        #endregion


        #region Methods From Derived classes

        protected abstract byte[] ReadSect(byte[] _buf, out long _pos, out int _tag, out int _len, out int _ns);
        protected abstract void NewPass();

        #endregion

        #region PUBLIC Methods

        /// <summary>
        /// The constructor
        /// </summary>
        protected PSProcFileMT(PSEagerFile _file)
        {
            m_file = _file;
        }

        #endregion


        #region INTERNAL Methods

        #region Utilities

        /// <summary>
        /// Checks or sets the abort flag.
        /// </summary>
        public bool AbortFlag
        {
            set 
            { 
                m_Abort = value; 
            }
            get 
            {
                return m_Abort;
            }
        }
        #endregion


        /// <summary>
        /// The core loop, in which sections are obtained from 
        /// the derived class.
        /// </summary>
        /// <param name="_pr">A PSProcSect or derived type w/ the desired method to 
        /// process an individual section.</param>
        /// <param name="_talk">True if records progress.  (Files can be multiple GB's)</param>
        internal void ProcLoop(IPSProcSectTh _pr,  bool _talk)
        {
            // The buffer grows whenever a section is longer, and ReadSect may hand back a new
            // array, which then replaces this one.
            byte[] buf = new byte[8192 * 128 + 4096];	// Big enough for surface scans (careful in C3D Maps)

            // Adding 1 keeps the divisor nonzero when the file is shorter than ProgressMax.
            long lSplit = m_file.Length / LogWin.Default.ProgressMax + 1;
            int lastp = 0;		// last percent completion 0=not started
            // The abort flag is read without a lock, so other loops see it only at their next
            // section.
            while (!m_Abort)
            {
                long pos;
                int tag, len, ns;
                byte[] buf2 = ReadSect(buf, out pos, out tag, out len, out ns);
                if (buf2 == null) break;
                buf = buf2;

                _pr.ProcSect(ns, pos, tag, len, buf);

                if (_talk)
                {
                    int p = (int)(pos / lSplit);
                    if (p != lastp)
                    {
                        LogWin.Default.SetProgress(p);
                        lastp = p;
                    }
                    LogWin.Default.DoEvents();
                }
            } 
            if (_talk)
                LogWin.Default.SetProgress(0);
        }


        /// <summary>
        /// Hands out sections in a multithreaded environment
        /// </summary>
        /// <param name="_proc">A IPSProcSectMT or other implementation.</param>
        /// <param name="_talk">Set to true to display progress</param>
        /// <remarks>
        /// <para>Creates _proc.NThread processing threads:  1 runs in the main
        /// thread and the others as a separate thread.  It then creates a processing 
        /// loop for each, each of which calls _proc.ProcSect for each section
        /// in the file.
        /// </para><para>
        /// Returns when there are no more sections to process.</para>
        /// </remarks>
        public void Loop(IPSProcSectMT _proc, bool _talk)
        {
            // Slot 0 runs on the calling thread, so for i = 0 no thread or PSProcSectThread is
            // created.
            int nt = _proc.NThread;

            PSProcSectThread[] loop = new PSProcSectThread[nt];
            Thread[] thr = new Thread[nt];
            for (int i = 1; i < nt; i++)
                loop[i] = new PSProcSectThread(this, _proc.GetThread(i));

            // Each round processes one pass on all threads. New threads are made each round
            // because a Thread cannot be restarted.
            while (true)
            {
                for (int i = 1; i < nt; i++)
                {
                    thr[i] = new Thread(new ThreadStart(loop[i].Work));
                    thr[i].Start();
                }
                ProcLoop(_proc.GetThread(0), _talk);
                for (int i = 1; i < nt; i++)
                    thr[i].Join();

                // EndPass and NewPass run only after every thread has joined, so no ReadSect runs
                // while the pass state is reset.
                if (Complete || m_Abort) break;
                _proc.EndPass(LastPass);
                NewPass();
            }

            if(m_Abort)
            _proc.Abort();
            else
                _proc.Close(LastPass);
        }
        #endregion

        #region Synchronization
        /// <summary>Module Internal</summary>
        protected object m_thisLock = new object();
        /// <summary>
        /// LastPass is -1 until the first section of a pass sets it to tag % 100.
        /// </summary>
        protected int LastPass = -1;
        #endregion
    }



    class PSProcFileBySect : PSProcFileMT
    {
        int m_ns;
        bool m_PassLocked;

        /// <summary>
        /// The constructor.
        /// </summary>
        internal PSProcFileBySect(PSEagerFile _file)
            : base(_file)
        {
        }

        protected override unsafe byte[] ReadSect(byte[] _buf, out long _pos, out int _tag, out int _len, out int _ns)
        {
            _len = 0; _tag = -1; _ns = -1; _pos = -1;

            lock (m_thisLock)
            {
                if (m_PassLocked) return null;
                while (true)
                {
                    // The header is 8 bytes: tag, then length. A truncated header or body ends the
                    // file.
                    if (m_file.Position > m_file.Length - 8)
                    {
                        Complete = true;
                        return null;
                    }
                    m_file.Read(_buf, 0, 8);
                    fixed (byte* pb = _buf)
                    {
                        _tag = *((int*)pb); _len = *((int*)(pb + 4));
                    }
                    // The body length is checked before the buffer is grown, so a length past the
                    // end of the file stops reading rather than allocating.
                    if (m_file.Position > m_file.Length - _len)
                    {
                        Complete = true;
                        return null;
                    }
                    if (_buf.Length < _len)
                        _buf = new byte[_len + 4096];

                    // Sections with a zero tag, or with units digit 5, are skipped without being
                    // returned.
                    if (_tag == 0 || (_tag % 10 == 5))	// Zero tag or end of data
                        m_file.Seek(_len, SeekOrigin.Current);
                    else
                        break;

                }

                // When the first section of the next pass is reached, the header is pushed back
                // and all threads get null until NewPass, so the pass ends cleanly on every
                // thread.
                if (LastPass >= 0 && LastPass != (_tag % 100))	// Advancing to new pass
                {
                    m_file.Seek(-8, SeekOrigin.Current);
                    m_PassLocked = true;
                    Complete = false;
                    return null;
                }
                else
                    LastPass = _tag % 100;

                _pos = m_file.Position;
                m_file.Read(_buf, 0, _len);
                // Section numbers count from 0 within each pass.
                _ns = m_ns++;

                return _buf;
            }
        }


        protected override void NewPass()
        {
            m_PassLocked = false;
            m_ns = 0; LastPass = -1;
        }
    }

    /// <summary>
    /// A process File class that processes by direct method implementation
    /// rather than through derived classes
    /// </summary>
    public class PSProcFileByList : PSProcFileMT
    {
        int m_ns;
        int m_len;
        PSSectList[] m_list;

        internal PSProcFileByList(PSEagerFile _file, PSSectList[] _list)
            : base(_file)
        {
            m_ns = 0;
            m_list = _list;
            m_len = _list.Length;
        }

        protected override byte[] ReadSect(byte[] _buf, out long _pos, out int _tag, out int _len, out int _ns)
        {
            _len = 0; _tag = -1; _ns = -1; _pos = -1;

            lock (m_thisLock)
            {
                // This reader has no passes, so the loop ends once the list is used up.
                if (m_ns == m_len)
                {
                    Complete = true;
                    return null;
                }

                PSSectList sl = m_list[m_ns++];
                m_file.Seek(sl.Offset, SeekOrigin.Begin);
                _pos = sl.Offset;
                _tag = sl.Tag;
                _len = sl.Len;
                // The ordinal comes from the list and not from reading order.
                _ns = sl.Ord;

                if (_buf.Length < _len)
                    _buf = new byte[_len + 4096];
                m_file.Read(_buf, 0, _len);

                return _buf;
            }
        }

        /// <summary>
        /// Runs a processing session over the listed sections of a file.
        /// </summary>
        public static void MakeLoop(PSEagerFile _file, IPSProcSectMT _proc, PSSectList[] _sect, bool _talk)
        {

            PSProcFileMT file = new PSProcFileByList(_file, _sect);

            file.Loop(_proc, _talk);
        }

        /// <summary>
        /// Nothing much to do, since there are no passes.
        /// </summary>
        protected  override void NewPass()
        {
        }
    }
}
