/*
 * Two sink filters for the packet filter chain. RawSaveFilter regroups incoming payload bytes into
 * fixed-size sections and hands each full section to a RecFile under the set RecType, flushing a
 * partial section at end of stream. DumpSaveFilter writes every payload straight to a file. Both
 * copy the format and packet size from the upstream pin when it connects, and BufSize overrides
 * the input pin's packet size.
 */
using System;
using System.IO;

using melvania.lib.Streaming;
using melvania.sc.HWCore;

namespace melvania.sc.ScanStreaming
{
	[DeclareInPin("IN", typeof(PacketInputPin),50)]
	public  class RawSaveFilter :  BasePacketFilter
	{
		int m_BufSize;
		
		public int BufSize
		{
			set 
			{ 
				m_BufSize = value;
				PacketInputPin _in = InPins["IN"] as PacketInputPin;
				_in.PacketSize = value;
			}
		}

		public RawSaveFilter(IFilterChain _ch)
			: base("SAVE", _ch)
		{
		}
		
		public override void OnInPinAfterReceiveConnection(IPin _in)
		{
			m_InputFormat = _in.Format;
			m_BufSize = _in.PacketSize;
		}

		RecFile rFile;
		public RecFile RecFile
		{
			set { rFile = value; }
		}

		RecType rType;
		public RecType RecType
		{
			set { rType = value; }
		}
		int m_SectionSize;
		public int SectionSize
		{
			set { m_SectionSize = value; }
		}

		byte[] m_Section = null;
		int m_Filled;

		/// <summary>
		/// The section buffer is allocated once, from SectionSize, on the first sample, so RecFile,
		/// RecType and a positive SectionSize must be set before data arrives. One payload may
		/// finish a section begun by earlier packets or fill several.
		/// </summary>
		protected unsafe override bool ProcessSample(PacketSample smp)
		{
			if (m_Section == null)
			{
				m_Section = new byte[m_SectionSize];
				m_Filled = 0;
			}
			
			int len = (int)smp.PayLoadCountBytes;
			if (len > 0)
			{
				fixed (byte* p1 = m_Section)
				{
					IntPtr ptr = smp.GetIntPtrBuf();
					for (int n0 = 0; n0 < len; )
					{
						// With a 4096-byte section already holding 4000 bytes and a 300-byte
						// payload, 96 bytes complete the section and 204 start the next.
						int n1 = Math.Min(m_SectionSize - m_Filled, len - n0);
						MemUtils.MoveMemory((IntPtr)p1 + m_Filled, (IntPtr)((byte*)ptr + n0), n1);
						m_Filled += n1;
						n0 += n1;
						if (m_Filled == m_SectionSize)
						{
							rFile.Add(rType, (IntPtr)p1, m_SectionSize);
							m_Filled = 0;
						}
					}
				}
			}
			return false;
		}

		protected unsafe override bool ProcessEndOfStream(string name)
		{
			if (m_Section != null)
			{
				// Only the filled part of the last section is written.
				if (m_Filled > 0)
				{
					fixed (byte* p1 = m_Section)
					{
						rFile.Add(rType, (IntPtr)p1, m_Filled);
						m_Filled = 0;
					}
				}
			}
			return base.ProcessEndOfStream(name);
		}
	}

	[DeclareInPin("IN", typeof(PacketInputPin), 50)]
	public class DumpSaveFilter : BasePacketFilter
	{
		int m_BufSize;

		public DumpSaveFilter(IFilterChain _ch)
			: base("DumpSAVE", _ch)
		{ }

		public int BufSize
		{
			set
			{
				m_BufSize = value;
				PacketInputPin _in = InPins["IN"] as PacketInputPin;
				_in.PacketSize = value;
			}
		}
		protected override bool ProcessSample(PacketSample smp)
		{
			int len = (int)smp.PayLoadCountBytes;
			if (len > 0)
			{
				uint LenFile=0;
				// Writes through the native handle of m_File, so FileName must be set before the
				// first sample.
				FileUtilsUSB.WriteFile(m_File.SafeFileHandle.DangerousGetHandle(), smp.GetIntPtrBuf(), (uint)len, ref LenFile, IntPtr.Zero);
			}
			return true;
		}
		public override void OnInPinAfterReceiveConnection(IPin _in)
		{
			m_InputFormat = _in.Format;
			m_BufSize = _in.PacketSize;
		}


		FileStream m_File = null;
		public string FileName
		{
			// Creating the stream truncates any existing file of that name.
			set { m_File = new FileStream(value, FileMode.Create, FileAccess.Write); }
		}

		protected override bool ProcessEndOfStream(string name)
		{
			if (m_File != null)
				m_File.Close();
			return base.ProcessEndOfStream(name);
		}
	}
}
