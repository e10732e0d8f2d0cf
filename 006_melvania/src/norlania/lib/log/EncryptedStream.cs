/*
 * Writes a log file whose bytes are XORed with a key stream from a 64-bit linear congruential
 * generator, taking the top byte of each state as the key byte. A new file begins with the 8-byte
 * seed written unchanged. Reopening an existing file reads that seed back and steps the generator
 * once per data byte already stored, so appended bytes continue the same key stream. Data passes
 * through an 8192-byte buffer that is written out when full and on Flush or Close, and the stream
 * is write-only and not seekable. EncryptLog holds only a static on/off flag.
 */
#define USE_STREAMINFO
using System;
using System.Linq;
using System.IO;

namespace norlania.lib.log
{
	public class EncryptLog
	{
		public EncryptLog() {}

		public static bool Encrypt = true;
	}

	public class EncryptedStream : System.IO.Stream
	{
		private const UInt64 MULT = 3622009729038561421;
		private UInt64 m_seed;
		private FileStream m_fw;
		private const int LBUF = 8192;
		private byte[] m_buf;
		private int m_ptr;

		private byte NextRand()
		{
			// The state wraps modulo 2^64 under C#'s default unchecked arithmetic.
			m_seed = m_seed * MULT + 1;
			// The key byte is bits 56 to 63 of the new state.
			return (byte)(m_seed >> 56);
		}

        public unsafe EncryptedStream(string fn, bool create)
		{
			try
			{
				m_buf = new byte[LBUF];
				// A file without its whole 8-byte seed header (e.g. created but never flushed)
				// holds nothing decodable, so it is started again.
				if (!create && (!File.Exists(fn) || new FileInfo(fn).Length < 8))
				    create = true;

                if (!create)
                {

                    FileStream fr = new FileStream(fn, FileMode.Open, FileAccess.Read, FileShare.ReadWrite); // share enables concurrent read-and-write

                    fr.Read(m_buf, 0, 8);
                    // The seed is read in the machine's byte order, the same order the create path
                    // used to write it.
                    fixed (byte* pb = m_buf) m_seed = (UInt64)(*(Int64*)pb);

                    // Steps the generator Length - 8 times: a 108-byte file gives 100 steps, one
                    // for each data byte already written.
                    for (Int64 k = fr.Length; k > 8; --k)
                        NextRand();

                    fr.Close();
                    m_fw = new FileStream(fn, FileMode.Append, FileAccess.Write, FileShare.Read);
                    m_ptr = 0;
                }
                else
                {
                    m_fw = new FileStream(fn, FileMode.Create, FileAccess.Write, FileShare.Read);
                    // The seed is the current UTC time in milliseconds. After the next 10 steps,
                    // the header stores the advanced state, which is where a reopen resumes.
                    m_seed = (UInt64)(DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond);
                    for (int i = 0; i < 10; ++i) NextRand();

                    fixed (byte* pb = m_buf) *((Int64*)pb) = (Int64)m_seed;
                    // The header waits in the buffer and reaches disk with the first flush.
                    m_ptr = 8;
                }
			}
			catch
			{
			}
		}

		public override void Close()
		{
			Flush();
			if (m_fw != null)
				m_fw.Close();
			base.Close();
		}

		public override bool CanRead
		{
			get { return false; }
		}

		public override bool CanSeek
		{
			get { return false; }
		}

		public override bool CanWrite
		{
			get { return true; }
		}

		public override void Flush()
		{
			try
			{
				if (m_ptr != 0)
				{
					m_fw.Write(m_buf, 0, m_ptr);
					m_fw.Flush();
					m_ptr = 0;
				}
			}
			catch
			{
			}
		}

		public override long Length
		{
			get {
				try
				{
                    // Counts the bytes on disk plus those still buffered, header included; gives 0
                    // if the file never opened.
                    return m_fw.Position + m_ptr;
				}
				catch
				{
					return 0;
				}
			}
		}

		public override long Position
		{
			get
			{
				try
				{
                    return m_fw.Position + m_ptr;
				}
				catch
				{
					return 0;
				}
			}
			set
			{
                throw new System.NotSupportedException();
			}
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
		    throw new System.NotSupportedException();
        }

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new System.NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			try
			{
				for (int k = 0; k < count; ++k)
				{
					// A flush that failed left the buffer full; it is tried again, and while it
					// still fails the rest is dropped without using up the key stream.
					if (m_ptr == LBUF)
					{
						Flush();
						if (m_ptr == LBUF)
							return;
					}
					// Exactly one key byte is drawn for each byte stored, which keeps the reopen
					// count in step.
					m_buf[m_ptr++] = (byte)(buffer[offset + k] ^ NextRand());
					if (m_ptr == LBUF)
					{
						Flush();
					}
				}
			}
			catch
			{
			}
		}
	}
}
