/*
 * Reads a sectioned binary file one section at a time and hands each section to an MFProcSection.
 * It returns to the caller whenever a section is marked wanted, so several readers can be
 * interleaved. Each section starts with an 8-byte header holding an int tag and an int body
 * length, taken from the bytes in native order. The tag's last digit is the kind, the next digit
 * is the pass, and the rest is the format. The processor reads body bytes back through ReadSect,
 * ContReadSect, ReadEndSect and the comment readers, and each of these stays within the current
 * section.
 */
using System;
using System.IO;
using melvania.processing.mflib.common;
using melvania.lib.Gen;

namespace melvania.processing.mflib.readc3d {
	public class MFC3DFile : MFProcHead {

		const int INITBUFLEN = 1048832;

		string m_FileName;
		FileStream m_fs;

		int m_currpass = -1;
		public int LastPan;
		public bool Started;
		long m_FLen;
		long m_Pos;

		int m_tag;
		int m_len;

		byte[] m_cmtsect;
		int m_cmtlen;
		ILogWin m_logwin;
		int m_lastPercent;
		bool m_haveXT;

		DynamicByteArray m_buf;

		MFProcSection m_proc = null;

		public MFC3DFile(string fn) {
			m_FileName = fn;
			m_fs = null;
			m_Pos = 0;
			m_buf = new DynamicByteArray(INITBUFLEN);
		}
		public void SetProcessor(MFProcSection proc) {
			m_proc = proc;
		}

	    public void SetProgressBar(ILogWin logwin) {
			m_logwin = logwin;
			m_lastPercent = 0;
		}

		/// <summary>
		/// Resumable: m_Pos keeps the offset of the next header between calls, so each call carries
		/// on after the last wanted section.
		/// </summary>
		public override unsafe void Process() {
			if (this.IsComplete)
				return;
			if (m_proc == null || m_proc.IsComplete) {
				EndProcess();
				return;
			}
			if (m_fs == null) {
				m_fs = new FileStream(m_FileName, FileMode.Open, FileAccess.Read);
				m_FLen = m_fs.Length;
			}

			while (m_Pos < m_FLen - 8) {
				if (m_logwin != null) {
					// Example: m_Pos 250 of 1000 with ProgressMax 100 gives 25. The bar and text
					// are redrawn only when this value changes.
					int cur = (int)((((double)m_Pos) / m_FLen) * m_logwin.ProgressMax);
					if (cur != m_lastPercent) {
						m_lastPercent = cur;
						m_logwin.SetProgress(cur);
						m_logwin.SetText("Processing (" + cur + "%)...");
					}
				}
				m_fs.Seek(m_Pos, SeekOrigin.Begin);

				byte[] Prebuf = this.GetBuffer(8);
				m_fs.Read(Prebuf, 0, 8);
				fixed (byte* buf = Prebuf) {
					m_tag = *(int*)buf;
					m_len = *(int*)(buf + 4);
				}
				// A header that fails the checks counts as corruption. The scan slides forward
				// byte by byte, and if no valid header turns up, the loop ends and the reader
				// completes.
				if (!GoodHeader()) {
					LogWin.Default.Log.WriteLine("C3D is broken at {0:X}. Try to correct", m_Pos);
					if (!FindSectionStart(Prebuf)) {
						LogWin.Default.Log.WriteLine("New Section not found");
						break;
					}
					else {
						LogWin.Default.Log.WriteLine("New Section found at {0:X}", m_Pos);
					}
				}

				// Only kinds 4 and 5 can start a new pass, so comment sections (tag 0) do not
				// reset the look-ahead flag.
				if (((m_tag / 10) % 10 != m_currpass) && m_tag % 10 > 3) {
					m_haveXT = false;
					m_currpass = ((m_tag / 10) % 10);
				}

				// For the first kind-4 section of a pass, the pass's kind-5 sections are fed
				// first. The continue then re-reads this same header with m_haveXT set, so it
				// falls through to normal processing.
				if ((m_tag % 10) == 4 && (!m_haveXT)) {
					FastReadXTalk(m_currpass);
					m_haveXT = true;
					continue;
				}

				m_haveXT = true;
				// The clamp keeps section reads inside the file. m_Pos still advances by the
				// clamped length plus 8.
				m_len = (int)Math.Min(m_len, m_FLen - m_Pos - 8);
				m_cmtsect = null;
				m_cmtlen = 0;
				bool want;
				int lastPan;
				m_proc.ProcessSection(m_tag, m_len, this, out want, out lastPan);
				m_Pos += m_len + 8;
				// Pause with m_Pos already at the next header. LastPan lets MFC3DFileMP choose
				// which reader to advance next.
				if (want) {
					this.Started = true;
					this.LastPan = lastPan;
					return;
				}
				if (m_proc.IsComplete)
					break;
			}
			EndProcess();
		}

		/// <summary>
		/// Slides an 8-byte window: it drops the first byte, appends the next stream byte (the
		/// stream already sits just past the window) and advances m_Pos. This repeats until the
		/// window decodes as a good header or the end is reached.
		/// </summary>
		private unsafe bool FindSectionStart(byte[] Prebuf) {
			do {
				if (m_Pos == m_FLen - 8)
					return false;
				for (int i = 1; i < 8; i++)
					Prebuf[i - 1] = Prebuf[i];

				m_fs.Read(Prebuf, 7, 1);
    			m_Pos++;
				fixed (byte* buf = Prebuf) {
					m_tag = *(int*)buf;
					m_len = *(int*)(buf + 4);
				}

			} while (!GoodHeader());
			return true;
		}

		/// <summary>
		/// Example: tag 1214 with len 4096 passes (format 12, pass 1, kind 4, length a multiple of
		/// 4). Tag 1224 fails on pass 2, and tag 0 passes with any length in range.
		/// </summary>
		private bool GoodHeader() {
			if (m_len <= 0 || m_len > 1114112)
				return false;
			if (m_tag == 0)
				return true;

			int typ = m_tag / 100;
			int nip = (m_tag / 10) % 10;
			int com = m_tag % 10;

			if (m_len % 4 != 0 || com < 3 || com > 5)
				return false;
			if (nip > 1 || typ != 12)
				return false;

			return true;
		}

		public override void DoClose() {
			if (m_fs != null) {
				m_fs.Close();
				m_fs = null;
			}
			if (m_logwin != null)
				m_logwin.SetProgress(0);
			if (m_proc != null)
				m_proc.EndProcess();
		}

		public byte[] GetBuffer() {
			return GetBuffer(INITBUFLEN);
		}

		public byte[] GetBuffer(int len) {
			return m_buf.getArray(len);
		}

		/// <summary>
		/// Read sect without advancing
		/// </summary>
		public byte[] ReadSect(int len) {
			m_fs.Seek(m_Pos + 8, SeekOrigin.Begin);
			return ContReadSect(len);
		}

		public string ReadComment() {
			if (m_cmtsect == null)
				ReadCommentSect();
			return ReadCommentRest();
		}

		/// <summary>
		/// Reads from the current stream position. That position is the body start only if nothing
		/// else has read from this section yet.
		/// </summary>
		private void ReadCommentSect() {
			m_cmtsect = GetBuffer(m_len);
			m_cmtlen = 0;

			m_fs.Read(m_cmtsect, 0, m_len);
		}

		/// <summary>
		/// Example: the body "Gain=1,5" gives "Gain" and sets m_cmtlen to 5, so ReadCommentRest
		/// returns "1,5" and ReadCommentRestUS returns "1.5". With no '=', the whole body is the
		/// name and the rest is null.
		/// </summary>
		public string ReadCommentName() {
			if (m_cmtsect == null)
				ReadCommentSect();

			string ret = "";
			int i = 0;
			while (i < m_len) {
				char c = (char)m_cmtsect[i++];
				if (c == '=')
					break;
				ret += c;
			}
			m_cmtlen = i;
			return ret;
		}

		public string ReadCommentRestUS() {
			string bef = ReadCommentRest();
			if (bef == null)
				return null;
			return bef.Replace(',', '.');
		}

        public unsafe string ReadCommentRest() {
            if (m_cmtlen == m_len)
                return null;

            string ret;
            fixed (byte* b = m_cmtsect)
                ret = new string((sbyte*)b, m_cmtlen, m_len - m_cmtlen);
            return ret;
        }

        /// <summary>
		/// Read all data from a section allocating buffer
		/// </summary>
		public byte[] ContReadSect(ref int len, int lstp) {
			byte[] buf = GetBuffer(len);
			len = ContReadSect(buf, 0, len, lstp);
			return buf;
		}

		public byte[] ContReadSect(int len) {
			int l2 = len;
			return ContReadSect(ref l2, len);
		}

		/// <summary>
		/// Read next portion from a section
		/// </summary>
		public int ContReadSect(byte[] buf, int ind, int len, int lstp) {
			// Clamps the read to the end of the section body, then seeks so the stream ends lstp
			// bytes past where it started. Example: len 16 with lstp 64 reads 16 bytes and skips
			// 48.
			long cur = m_fs.Position;
			if (cur + len > m_Pos + 8 + m_len)
				len = (int)(m_Pos + 8 + m_len - cur);

			m_fs.Read(buf, ind, len);
			if (lstp != len)
				m_fs.Seek(lstp - len, SeekOrigin.Current);
			return len;
		}

		/// <summary>
		/// Clamps len to the section length and reads the last len bytes of the body, then restores
		/// the stream position. Example: m_len 100 with len 8 reads body bytes 92 to 99.
		/// </summary>
		public byte[] ReadEndSect(ref int len) {
			if (len > m_len)
				len = m_len;
			byte[] buf = GetBuffer(len);
			long savpos = m_fs.Position;
			m_fs.Seek(m_Pos + 8 + m_len - len, SeekOrigin.Begin);
			m_fs.Read(buf, 0, len);
			m_fs.Seek(savpos, SeekOrigin.Begin);
			return buf;
		}

		public long Position {
			get { return m_Pos; }
			set { m_Pos = value; }
		}
		public long SectLength {
			get { return m_len; }
		}

		/// <summary>
		/// With m_proc cleared, the next Process call ends this reader.
		/// </summary>
		internal void Abort() {
			if (m_proc != null)
				m_proc.Abort();
			m_proc = null;
		}

		// reads until we got all after-xtalk sections of this pass
		private unsafe void FastReadXTalk(int currpass) {
			// Walks headers from the current kind-4 section, skipping other kinds, until the pass
			// digit changes, a length is negative or the file ends. m_Pos is then restored, so the
			// main scan resumes at that kind-4 header. The main scan does not skip these kind-5
			// sections later and hands them to the processor again.
			int cnt = 0;
			LogWin.Default.LogMaint.WriteLine("Look for After XTalk");
			long save = m_Pos;
			while (m_Pos < m_FLen - 8) {
				m_fs.Seek(m_Pos, SeekOrigin.Begin);
				byte[] buf = this.GetBuffer(8);
				m_fs.Read(buf, 0, 8);
				fixed (byte* p = buf) {
					m_tag = *(int*)p;
					m_len = *(int*)(p + 4);
				}

				if (m_len < 0)
					break;

				m_len = (int)Math.Min(m_len, m_FLen - m_Pos - 8);

				if (((m_tag / 10) % 10 != currpass))
					break;			// end of this pass

				if ((m_tag % 10) != 5) {
					m_Pos += m_len + 8;
					continue;
				}

				m_cmtsect = null;
				m_cmtlen = 0;
				bool want;
				int lastPan;
				m_proc.ProcessSection(m_tag, m_len, this, out want, out lastPan);
				cnt++;
				m_Pos += m_len + 8;
			}

			if (cnt == 0)
				LogWin.Default.LogMaint.WriteLine("After XTalk not found");
			else
				LogWin.Default.LogMaint.WriteLine("After XTalk: {0} sections",
					cnt);
			m_Pos = save;
		}
	}
}
