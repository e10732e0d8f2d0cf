/*
 * Keeps a small capped log of stream errors, each with a copy of the input words around it for
 * later dumping. Callers attach each input buffer with SetBuf, report errors as word offsets with
 * SetErr, and call CloseBuf before the next SetBuf, because an open capture segment is copied from
 * the current buffer only when it closes. Nearby errors widen one segment, CloseSeg cuts long runs
 * of equal words out of the copy, and SaveLog prints the entries with their data.
 */
using System;
using System.Linq;
using System.Text;
using melvania.lib.HWEnv;

namespace melvania.sc.ScanStreaming
{
    public class CprLogErr
    {
        public const int ERR_EXTRAZERO = 0;
        public const int ERR_LOSTDATA = 1;
        public const int ERR_ALIENSOURCE = 2;
        public const int ERR_ALIENENCODER = 3;
        public const int ERR_BROKENRECORD = 4;
        public const int ERR_ORDERERROR = 5;
        public const int ERR_WRONGPADDING = 6;
        public const int ERR_NOTWRITTEN = 7;

        static string[] ErrCodes = { "Extra Zero", "Lost Data", "Alien Source", "Alien Encoder", "Broken Record", "Order Error", "Wrong Padding", "Not Written Word" };

        uint[] m_buf;
        /// <summary>
        /// Six ints per entry: error code, buffer number and error offset, then copy start, copy
        /// length and position in m_buf, which CloseSeg writes; 60 ints hold 10 entries.
        /// </summary>
        int[] m_log;
        int m_pbuf;
        int m_lbuf;
        int m_plog;
        int m_llog;
        int m_nbuf;
        int m_cstart;
        int m_cend;
        unsafe uint* m_inpbuf;
        int m_linpbuf;
        bool m_full;

        public unsafe CprLogErr()
        {
            m_lbuf = 1024;
            m_llog = 60;
            m_buf = new uint[m_lbuf];
            m_log = new int[m_llog];
            m_pbuf = m_plog = 0;
            // Starts at -1 so the first SetBuf numbers its buffer 0; an m_cstart of -1 means no
            // segment is open.
            m_nbuf = -1;
            m_cstart = -1;
            m_inpbuf = (uint*)0;
        }
        public unsafe void CloseBuf()
        {
            if (m_inpbuf != (uint*)0 && m_cstart >= 0)
                CloseSeg();
        }
        public unsafe void SetBuf(uint* b, int lb)
        {
            m_inpbuf = b;
            m_linpbuf = lb;
            m_nbuf++;
            m_cstart = -1;
        }
        public void SetErr(int code, int ptr)
        {
            if (m_full) return;
            if (m_cstart >= 0)
            {
                // An error within 16 words of the open segment's end extends it without a new
                // entry, so its own code is not logged.
                if (ptr - m_cend <= 16)
                {
                    m_cend = ptr;
                    return;
                }
                CloseSeg();
            }
            // Once m_buf has under 256 free words or the log lacks room for one more entry, m_full
            // stays set and every later error is ignored.
            if (m_full = m_pbuf >= m_lbuf - 256 || m_plog >= m_llog - 6)
                return;
            m_cstart = m_cend = ptr;
            m_log[m_plog] = code;
            m_log[m_plog + 1] = m_nbuf;
            m_log[m_plog + 2] = ptr;
            m_plog += 6;
        }
        unsafe void CloseSeg()
        {
            // Widens the segment: bit 3 of the start is cleared and 8 subtracted, clamped at 0;
            // the end is raised to the last word of its group of 8 plus 9, clamped to the buffer,
            // so 0x23 becomes 0x30. The copy is capped by free space in m_buf.
            m_cstart = Math.Max((m_cstart & ~8) - 8, 0);
            m_cend = Math.Min((m_cend | 7) + 9, m_linpbuf);
            int len = Math.Min(m_cend - m_cstart, m_lbuf - m_pbuf);

            while (true)
            {
                bool found = false;
                int i;
                // Searches 8-word steps of the segment for a position where 16 consecutive words
                // are equal.
                for (i = 0; i < len / 8 - 2; i++)
                {
                    bool f = true;
                    for (int j = 0; j < 16; j++)
                        if (m_inpbuf[m_cstart + i * 8 + j] != m_inpbuf[m_cstart + i * 8])
                        {
                            f = false;
                            break;
                        }
                    if (f)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                    break;

                // Stores in the current entry everything before the run plus the run's first 8
                // words.
                int k = (i + 1) * 8;
                m_log[m_plog - 3] = m_cstart;
                m_log[m_plog - 2] = k;
                m_log[m_plog - 1] = m_pbuf;
                for (int j = 0; j < k; j++)
                    m_buf[m_pbuf++] = m_inpbuf[j + m_cstart];
                // With no room for a continuation entry, the rest of the segment is dropped.
                if (m_plog >= m_llog - 6)
                {
                    m_cstart = -1;
                    return;
                }
                // Skips further 8-word steps that still begin a 16-word equal run.
                for (i++; i < len / 8 - 2; i++)
                {
                    bool f = true;
                    for (int j = 0; j < 16; j++)
                        if (m_inpbuf[m_cstart + i * 8 + j] != m_inpbuf[m_cstart + i * 8])
                        {
                            f = false;
                            break;
                        }
                    if (!f)
                        break;
                }
                // Adds a continuation entry with the previous code and buffer number and an offset
                // moved past the skipped words, then scans again from there.
                m_log[m_plog] = m_log[m_plog - 6];
                m_log[m_plog + 1] = m_log[m_plog - 5];
                m_log[m_plog + 2] = m_log[m_plog - 4] + i * 8;
                m_plog += 6;
                m_cstart += i * 8;
                len -= i * 8;
            }
            // The last or only entry of the segment takes whatever remains after the cuts.
            m_log[m_plog - 3] = m_cstart;
            m_log[m_plog - 2] = len;
            m_log[m_plog - 1] = m_pbuf;
            for (int j = 0; j < len; j++)
                m_buf[m_pbuf++] = m_inpbuf[j + m_cstart];

            m_cstart = -1;
        }

        public string hex8(int n)
        {
            // Pads to 8 upper-case hex digits, so 26 gives 0000001A; negative values already
            // format as 8 digits.
            string s = "0000000" + String.Format("{0:X}", n);
            return s.Substring(s.Length - 8);
        }

        /// <summary>
        /// Writes each entry's name, buffer number and offset, then its copied words 8 per line,
        /// prefixed by input offset. Output stops after 10 lines, headers included, and a
        /// broken-record entry among those printed also writes a note to HWEnv.ErrorLog. An entry
        /// whose segment was never closed has no data.
        /// </summary>
        public void SaveLog(System.IO.TextWriter tw)
        {
            int n = 0;
            bool b = false;
            bool done = false;
            for (int i = 0; i < m_plog && !done; i += 6)
            {
                tw.WriteLine("{0}, nbuf={1}, offset={2}", ErrCodes[m_log[i]], m_log[i + 1], hex8(m_log[i + 2]));
                n++;

                b = b || m_log[i] == ERR_BROKENRECORD;
                int nData = m_log[i + 4];
                int p = m_log[i + 5];
                int offset = m_log[i + 3];
                bool dupl = false;
                for (int j = 0; j < nData; j += 8)
                {
                    string s = hex8(j + offset) + ":";
                    bool zero = true;
                    for (int k = 0; k < 8 && k < nData - j; k++)
                    {
                        s += " " + hex8((int)m_buf[p + j + k]);
                        if (m_buf[p + j + k] != 0)
                            zero = false;
                    }
                    // After one all-zero line, further consecutive all-zero lines are suppressed.
                    if (!dupl || !zero)
                    {
                        tw.WriteLine(s);
                        n++;
                        if (n >= 10)
                        {
                            done = true;
                            break;
                        }
                    }
                    dupl = zero;
                }
            }
            if (b)
                HWEnv.ErrorLog.WriteLine(ErrCodes[ERR_BROKENRECORD] + " found");
        }
        
    }
}
