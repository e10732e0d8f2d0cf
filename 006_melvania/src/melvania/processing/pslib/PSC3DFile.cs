/*
 * Reads a file built from sections, each starting with an 8-byte header that holds an int tag and
 * then an int length. The header is read lazily and ray info is built from it. ReadAll walks the
 * sections in order, passes tag-0 comment sections (split at '=') to a comment processor, and
 * records where the first non-comment section starts. The chain and multi-threaded reads later
 * seek straight to that position. Static fields, guarded by a shared lock, hold the first running
 * chain or processor so Abort can stop it.
 */
using System;
using System.IO;
using melvania.lib.Gen;
using norlania.lib.math;
using norlania.lib.math.geom;

namespace melvania.processing.pslib
{
    public class PSC3DFile
    {
        private string m_name;
        private PSEagerFile m_file;

        /// <summary>
        /// Offset of the first non-comment section, set only by ReadAll; while it is zero,
        /// ReadFileChain1 and ReadFileMT start reading from offset 0.
        /// </summary>
        private long m_startWork = 0;

        private PSC3DHeader m_Header = null;
        private PSRayInfo m_rays = null;
        private int m_NThread = 1;
        private int m_NPass;
        private int m_NFreq;

        private PSC3DPass[] m_PassInfo = null;

        private RSPadCS m_ExpressView;

        /// <summary>
        /// Static, so every instance shares it; only the first concurrent reader registers itself
        /// here, which is what Abort signals.
        /// </summary>
        private static PSProcFileMT ProcFileMTobject = null;
        private static PSChain ProcChainObject = null;
        private static Object LockObj = new Object();
        /// <summary>
        /// Polled by ReadAll before each section and cleared by Abort, so an abort stops the walk
        /// at the next section header.
        /// </summary>
        private static bool RunReadAll = false;

        public PSC3DFile(string name)
        {
            m_name = name;
            m_file = new PSEagerFile(name);
        }

        public PSC3DHeader GetHeader()
        {
            // The first call parses the header and caches it; later calls return the cached
            // object.
            if (m_Header == null)
                m_Header = PSReadC3DHeader.ReadHeader(this);
            return m_Header;
        }

        public PSRayInfo Rays
        {
            get { return m_rays; }
            set { m_rays = value; }
        }
        /// <summary>
        /// Reads m_Header directly, so GetHeader must run first. Each of up to four T strings and
        /// the two pan strings is parsed when present, and the pan values are scaled and rounded to
        /// ints.
        /// </summary>
        public void SetRays(CorrLib.RayInfoEx _rays)
        {
            PSCorrContext cc = new PSCorrContext();
            for (int i = 0; i < 4; i++)
            {
                if (m_Header.T[i] != null)
                    cc.T[i] = InvDouble.Parse(m_Header.T[i]);
            }
            if (m_Header.UserPanZero != null)
                cc.UPZ = MyMath.IRound(InvDouble.Parse(m_Header.UserPanZero) * 11930464.711111112);
            if (m_Header.ZeroPanIndex != null)
                cc.ZPI = MyMath.IRound(InvDouble.Parse(m_Header.ZeroPanIndex) * 11930464.711111112);
            m_rays  = new PSRayInfo(_rays, cc);
        }

        public void ReadComments(IPSProcComment proc, bool EndOnWork)
        {
            ReadAll(proc, EndOnWork, null, false);
        }

        public void ReadFile(IPSProcComment ProcCmt, IPSWorkSect ProcWork, bool _talk)
        {
            ReadAll(ProcCmt, false, ProcWork, _talk);
        }

        public void ReadMap()
        {
            ReadMapAndEV(null, true, false);
        }
        public RSPadCS ReadEV(IScanPicCS _EVPars)  // if m_PassInfo == null - read, redifine m_PassInfo, set m_ExpressView
        {
            // The first call builds the pass map and the express view together; later calls
            // re-read only the express view and leave m_PassInfo as it is.
            if (m_PassInfo == null)
                ReadMapAndEV(_EVPars, true, false);
            else
                ReadEVOnly(_EVPars);
            return  m_ExpressView;
        }

        internal PSC3DPass GetPassInfo(int np)
        {
            // Returns null for any index at or past the pass count, and reads the map on first
            // use.
            if (np >= Rays.NPass)
                return null;
            if (m_PassInfo == null)
                ReadMap();
            return m_PassInfo[np];
        }

        public PSTiltStat GetTiltStat(int npass)
        {
            PSC3DPass p = GetPassInfo(npass);
            if (p == null)
                return null;
            PSTiltStat stat =  PSTilt.GetTiltStat(p.Sects, Rays);
            if (stat != null)
                stat.SetDens(m_Header.GetHRes().PPD * m_Header.GetVRes().PPD *
                             (Rays.Defl.IsPanInverted ? -1 : 1));
            return stat;
        }
        public void PrintSectInfo(TextWriter _tw)
        {
            // Needs the map to be read first, through ReadMap or ReadEV.
            foreach(PSC3DPass p in m_PassInfo)
                p.Print(_tw);
        }
        public static void Abort()
        {
            // Sets the abort flag on a registered MT processor, signals a registered chain and
            // clears RunReadAll, all under the same lock the readers use to register.
            lock (LockObj)
            {
                if (ProcFileMTobject != null)
                    ProcFileMTobject.AbortFlag = true;
                ProcFileMTobject = null;
                if (ProcChainObject != null)
                    ProcChainObject.SetAbortFlag();
                ProcFileMTobject = null;
                RunReadAll = false;
            }
        }

        public bool ReadFileChain1(PSConnector _cnt, PSSyncPoint _end, PSSectList[] _sect, bool _talk)
        {
            // The shared stream is positioned at m_startWork before the reader sync point is
            // built, because PSReadC3D_SP takes the stream's current position as its start.
            FileStream fs = m_file.FS;
            fs.Seek(m_startWork, SeekOrigin.Begin);
            PSSyncPoint sp, sp1;
            // With no list, sections are read in order; with a list, only the listed sections are
            // read.
            if (_sect == null)
                sp = new PSReadC3D_SP(fs, _talk, _cnt);
            else
                sp = new PSReadC3DByList_SP(fs, _sect, _talk, _cnt);
            sp1 = _end;
            
            PSChain pc = new PSChain();
            pc.AddSPoint(sp);
            pc.AddSPoint(sp1);
            pc.AddConnector(_cnt);
            bool res = false;
            bool mainThread;
            lock (LockObj)
            {
                // Only a caller that finds no chain registered becomes the main one, so a nested
                // or parallel chain does not replace the one Abort will signal.
                mainThread = ProcChainObject == null;
                if (mainThread)
                    ProcChainObject = pc;
            }
            try
            {
                res = pc.Work(m_NThread);
            }
            finally
            {
                // The finally block lets the main chain unregister itself even when Work throws.
                if (mainThread)
                    ProcChainObject = null;
            }
            return res;
        }

        public void ReadFileMT(IPSProcSectMT _proc, PSSectList[] _sect, bool _talk)
        {
            // Mirrors ReadFileChain1, except that a single processor loop does the reading and
            // ProcFileMTobject is the registration slot.
            m_file.Seek(m_startWork, SeekOrigin.Begin);
            PSProcFileMT pff;
            if (_sect == null)
                pff = new PSProcFileBySect(m_file);
            else
                pff = new PSProcFileByList(m_file, _sect);
            bool mainThread;
            lock (LockObj)
            {
                mainThread = ProcFileMTobject == null;
                if (mainThread)
                    ProcFileMTobject = pff;
            }
            try
            {
                pff.Loop(_proc, _talk);
            }
            finally
            {
                if (mainThread)
                    ProcFileMTobject = null;
            }
        }

        private void ReadEVOnly(IScanPicCS _EVPars)
        {
            ReadMapAndEV(_EVPars, false, false);
        }

        private int[,] ReadMapAndEV(IScanPicCS _EVPars, bool _makeMap, bool _getSH)
        {
            LogWin.Default.LogMaint.WriteLine("ReadMap -- start");
            // Both the header and the rays must already be set; the pass and frequency counts are
            // taken from the rays.
            if (m_Header == null || m_rays == null)
                throw new Exception("Can't read file without RayInfo");
            m_NFreq = m_rays.NFreq;
            m_NPass = m_rays.NPass;
            PSReadSect_CT ct = new PSReadSect_CT(_EVPars, m_rays, m_Header, _makeMap);
            // ct.Process turns each filled PSC3DBuf into a PSSectMapEVResult, and sp1 gathers
            // those results into pass info and the express view.
            PSConnector cnt = new PSConnector(8, ct.Process, PSC3DBuf.Generate, PSSectMapEVResult.Generate);
            PSReadEV_SP sp1 = new PSReadEV_SP(_EVPars, m_Header, this, _makeMap, cnt);
            ReadFileChain1(cnt, sp1, null, true);
            if (_makeMap)
                m_PassInfo = sp1.PassInfo;
            if (_EVPars != null)
                m_ExpressView = sp1.ExpressView;
            LogWin.Default.LogMaint.WriteLine("ReadMap -- end");
            return null;
        }

        public int[,] GetSecondHeadStat()
        {
            return ReadMapAndEV(null, false, true);
        }

        private unsafe void ReadAll(IPSProcComment procCmt, bool EndOnWork, IPSWorkSect procWork, bool _talk)
        {
            // The buffer starts at 0x101000 bytes and is replaced with one of Length + 4096 bytes
            // whenever a section is larger.
            byte[] buf = new byte[0x101000];
            byte[] head = new byte[8];
            long Len = m_file.Length;
            long pos = 0;

            // With a comment processor the walk starts at offset 0 so comments are seen; otherwise
            // it starts at the first work section.
            if (procCmt == null)
                pos = m_startWork;
            int qp = 0;
            RunReadAll = true;
            try
            {
                // The loop ends when 8 or fewer bytes remain, since no full header could fit.
                while (pos < Len - 8)
                {
                    if (!RunReadAll)
                    {
                        if (procWork != null)
                            procWork.Abort();
                        break;
                    }
                    // Seeking at each step means a section that is skipped never has to be read.
                    m_file.Seek(pos, SeekOrigin.Begin);
                    m_file.Read(head, 0, 8);
                    int Tag, Length;
                    fixed (byte* h = head)
                    {
                        Tag = *(int*)h;
                        Length = *(int*)(h + 4);
                    }
                    if (Length < 0)
                        throw new Exception(String.Format("Negative length of section at 0x{0:X}", pos));
                    // A section that runs past the end of the file ends the walk without an error.
                    if (pos + Length + 8 > Len)
                        break;
                    if (buf.Length < Length)
                        buf = new Byte[Length + 4096];
                    if (Tag == 0)   // comment section
                    {
                        if (procCmt != null)
                        {
                            m_file.Read(buf, 0, Length);
                            // i becomes the index of the first '=', or Length if there is none.
                            // Example: "Foo=bar" with Length 7 gives i 3, Name "Foo" and a value
                            // of 7-3-1 = 3 bytes, "bar".
                            int i = Length;
                            for (int k = 0; k < Length; k++)
                            {
                                if (buf[k] == 0x3d)  // "="
                                {
                                    i = k;
                                    break;
                                }
                            }
                            string Name = null;
                            fixed (byte* melvania = buf)
                            {
                                Name = new String((sbyte*)melvania, 0, i);
                            }
                            LogWin.Default.Log.WriteLine(Name);
                            bool isBin;
                            if (procCmt.NeedComment(Name, out isBin))
                            {
                                if (isBin)
                                {
                                    byte[] data = null;
                                    // With no '=', the binary callback is not called at all, while
                                    // the text callback below still runs with a null value.
                                    if (i < Length)
                                    {
                                        data = new Byte[Length - i - 1];
                                        Array.Copy(buf, i + 1, data, 0, Length - i - 1);
                                        procCmt.ProcCommentBin(Name, data);
                                    }
                                }
                                else
                                {
                                    string strVal = null;
                                    if (i < Length)
                                    {
                                        fixed (byte* melvania = buf)
                                        {
                                            strVal = new String((sbyte*)melvania, i + 1, Length - i - 1);
                                        }
                                    }
                                    procCmt.ProcComment(Name, strVal);
                                }
                            }
                        }
                    }
                    else
                    {
                        // m_startWork keeps the first work section found, and EndOnWork stops
                        // right there, so ReadComments(proc, true) reads only the leading
                        // comments.
                        if (m_startWork == 0)
                            m_startWork = pos;
                        if (EndOnWork)
                            return;
                        if (procWork != null)
                        {
                            bool needSect = procWork.NeedSection(Tag, Length);
                            if (needSect)
                            {
                                m_file.Read(buf, 0, Length);
                                procWork.ProcSection(Tag, Length, buf);
                            }
                        }
                    }
                    pos += Length + 8;
                    if (_talk)
                    {
                        // Each progress step covers Len / ProgressMax + 1 bytes. Example: Len 1000
                        // and ProgressMax 100 give 11 bytes per step, so pos 550 gives 50;
                        // SetProgress runs only when the step changes.
                        int q = (int)(pos / (Len / LogWin.Default.ProgressMax + 1));
                        if (q != qp)
                        {
                            LogWin.Default.SetProgress(q);
                            qp = q;
                        }
                        LogWin.Default.DoEvents();
                    }
                }
            }
            finally
            {
                // Runs even on an exception, so a later ReadAll or Abort sees no walk in progress.
                RunReadAll = false;
                if (_talk)
                    LogWin.Default.SetProgress(0);
            }
        }

        /// <summary>
        /// Runs a full multi-threaded pass with a one-thread processor that counts sections.
        /// </summary>
        public void Test1()
        {
            LogWin.Default.LogEx.WriteLine("Test1 -- start");
            GetHeader();
            IPSProcSectMT pst = new PSTestProcSect(1);
            ReadFileMT(pst, null, true);
            LogWin.Default.LogEx.WriteLine("Test1 -- end");
        }
        public void Test()
        {
            LogWin.Default.LogEx.WriteLine("Test2 -- start");
            GetHeader();
            TestUnpack pst = new TestUnpack(1);
            ReadFileMT(pst, null, true);
            LogWin.Default.LogEx.WriteLine("Test2 -- end");
        }

        public void Close()
        {
            m_file.Close();
        }
    }

    /// <summary>
    /// Counts sections and sums their lengths, then logs both totals in Close.
    /// </summary>
    class PSTestProcSectTh : IPSProcSectTh
    {
        int ns = 0;
        long slen = 0;
        public void ProcSect(int ord, long _pos, int tag, int len, byte[] buf)
        {
            ns++;
            slen += len;
        }

        internal void Close()
        {
            LogWin.Default.LogEx.WriteLine("NSect={0}, SumLen={1}", ns, slen);
        }

        public void Abort()
        {
        }
    }

    /// <summary>
    /// Holds n per-thread counters and counts passes through EndPass; Abort only logs the totals,
    /// and Close does not use its tag argument.
    /// </summary>
    class PSTestProcSect:IPSProcSectMT
    {
        private PSTestProcSectTh[] m_th;
        int np = 0;

        internal PSTestProcSect(int n)
        {
            m_th = new PSTestProcSectTh[n];
            for(int i = 0; i < n; i++)
                m_th[i] = new PSTestProcSectTh();
        }

        public void EndPass(int tag)
        {
            np++;
        }

        public void Close(int tag)
        {
            LogWin.Default.LogEx.WriteLine("NPass={0}", np);
            foreach(PSTestProcSectTh th in m_th)
                th.Close();
        }

        public int NThread
        {
            get { return m_th.Length; }
        }

        public IPSProcSectTh GetThread(int _n)
        {
            return m_th[_n];
        }

        public void Abort()
        {
            Close(4);
        }
    }

    class PSSavedData
    {
        public PSSavedData()
        {
        }
    }

    public class PSEVParams
    {
        public int DX;
        public int XF0;
        public int XF1;
        public int XB0;
        public int XB1;
        public int Y0;
        public int Y1;
    }
}
