/*
 * Chains and segments for scanned and file-based streams, plus the helpers they use. ScanChain
 * installs a ScanFilter as its head and may append a pass-through filter. ScanStopChain and the
 * BA83 chains add a StopFilter for a non-zero size, and the BA83 chains also add a log filter for
 * a non-null target name. FormattedFileReadFilter is a source that replays a formatted file.
 * ReadDescriptor must run first to load the format and find where the data begin; Start then
 * releases Run, which streams the file and finishes with end of stream. GetC5Header builds an
 * integer header array for a C5 record.
 */
using System;
using melvania.lib.Streaming;
using melvania.lib.StreamFormats;
using System.IO;
using System.Runtime.InteropServices;
using melvania.lib.HWEnv;
using System.Threading;

namespace melvania.sc.ScanStreaming
{
    internal class GetC5Header
    {
        /// <summary>
        /// Layout with ncol = 2: words 0-4 hold the tag, 0, the version, the size and a reserved
        /// word. Words 5-8 hold the frequency count, column count, time factor and frequency mask.
        /// Words 9-10 hold the two encoder values, and words 11-14 hold a pair of int.MinValue
        /// entries per column. The record type, the CPR length and the CPR words follow.
        /// </summary>
        internal static int[] CreateHeader(C5RecordV2Descriptor rectype, int _menc, int _penc, int tag)
        {
            int newstyle = rectype.RecordType;
            int nfreq = rectype.NFreq;
            int ncol = 2;
            int freqmask = (int)rectype.m_FreqMask;
            int timefactor = (int)rectype.getTimeMarkerFactor;
            int[] enc = new int[] { _menc, _penc };
            int[] cpr = rectype.CprInfo;


            // Example: with three CPR entries, hsize is 9 + 6 + 2 + 3 = 20 ints. The size field
            // then holds (20 - 4) * 4 = 64 bytes, which leaves out the first four words.
            int hsize = 9 + 3 * ncol + 2 + cpr.Length;
            int hlen = hsize - 4;

            int[] mr1 = new int[hsize];
            int iheaders = 0;
            mr1[iheaders++] = tag;
            mr1[iheaders++] = 0;
            mr1[iheaders++] = 1;	// header version is 1
            mr1[iheaders++] = hlen * 4; // header size in bytes
            mr1[iheaders++] = 0;	// reserved
            mr1[iheaders++] = nfreq;
            mr1[iheaders++] = ncol;
            mr1[iheaders++] = timefactor;
            mr1[iheaders++] = freqmask;
            for (int i = 0; i < ncol; i++)
            {
                mr1[iheaders + i] = enc[i];
                // The pair slots for column i start after all ncol encoder values, at offset ncol
                // + 2i.
                mr1[iheaders + ncol + 2 * i] = int.MinValue;
                mr1[iheaders + ncol + 2 * i + 1] = int.MinValue;
            }
            iheaders += 3 * ncol;
            mr1[iheaders] = newstyle;
            int cprlen = cpr.Length;
            mr1[iheaders + 1] = cprlen;
            for (int i = 0; i < cprlen; i++)
            {
                mr1[iheaders + i+2] = cpr[i];
            }

            return mr1;
        }
    }
    public class ScanChain : ScanChainBase
    {
        private IStreamScanHelper m_Helper;

        public override StreamFormatDescriptor StreamFormat
        {
            set
            {
                m_Format = value;
            }
        }

        public ScanChain(IStreamScanHelper _h)
        {
            m_Helper = _h;
        }
        public override void BuildChainComponents()
        {
            // The scan filter is the head and receives the shared cancel event and the helper's
            // initial skip.
            ScanFilter src = new ScanFilter(this, m_Helper, m_Cancel);
            src.InitialSkip = m_Helper.InitialSkip;
            m_HeadFilter = src;
            // When the hex-dump trace flag is on, a TestHexDumpFilter is built after the head.
            if (melvania.lib.HWEnv.HWDebugging.Trace.DumpHexPacket)
            {
                TestHexDumpFilter tst = new TestHexDumpFilter(this);
            }
        }
    }
    public class ScanStopChain : ScanChain
    {
        public ulong m_size;
        protected StopFilter m_Stop;

        public ScanStopChain(IStreamScanHelper _h, ulong _size) : base(_h)
        {
            m_size = _size;
        }

        public override void BuildChainComponents()
        {
            base.BuildChainComponents();
            // A size of 0 creates no StopFilter, so the StopFilter property then returns null.
            if (m_size != 0)
            {
                m_Stop = new StopFilter(this, m_Cancel, m_size);
            }
        }
        public StopFilter StopFilter
        {
            get
            {
                return m_Stop;
            }
        }
    }
    public class StreamWriteSegment : ChainSegment
    {
        string m_FileName;
        public StreamWriteSegment(IFilterChain _h, string _fname)
            : base(_h)
        {
            m_FileName = _fname;
        }


        public override void BuildChainComponents()
        {
            base.BuildChainComponents();
            RawFormattedSaveFilter wrt = new RawFormattedSaveFilter(this, m_FileName);
        }
    }
    public class StreamTerminatorSegment : ChainSegment
    {

        public StreamTerminatorSegment(IFilterChain _h)
            : base(_h)
        {
        }

        public override void BuildChainComponents()
        {
            base.BuildChainComponents();
            EmptyTerminator et = new EmptyTerminator(this);
        }
    }

    [DeclareBaseOutPin("OUT")]
    [DeclareInPin("IN", typeof(PacketInputPin), 50)]
    public class TestHexDumpFilter : BasePacketFilter
    {
        protected BaseOutputPin m_OutPin;

        public TestHexDumpFilter(FilterChain _chain)
            : base("TestHexDumpFilter", _chain)
        {
            m_OutPin = OutPins["OUT"] as BaseOutputPin;
        }

        /// <summary>
        /// The output copies the input format and packet size. Unlike the other filters here, the
        /// base connection handler is not called.
        /// </summary>
        public override void OnInPinAfterReceiveConnection(IPin _in)
        {
            m_OutPin.Format = _in.Format;
            m_OutPin.m_PacketSize = _in.PacketSize;
        }

		/// <summary>
		/// Each packet is forwarded by exchanging its contents into a buffer from the output pin;
		/// nothing in this method dumps or changes the data.
		/// </summary>
		protected override bool ProcessSample(PacketSample _pkt)
		{
            PacketSample dbuf = (PacketSample)m_OutPin.GetDeliveryBuffer();

            dbuf.SwapBuffers(_pkt);
            m_OutPin.Deliver(dbuf);
            return true;
        }
    }

	public class BA83FileExtractStopChain : FileStreamChain
	{
		public ulong m_size;
		protected StopFilter m_Stop;
		private string m_FromFile="";
		private string m_ToFile="";

		public BA83FileExtractStopChain(IStreamScanHelper _h, ulong _size, string _FromFile , string _ToFile  ) : base(_FromFile)
		{
			m_ToFile =_ToFile;
			m_FromFile=_FromFile;
			m_size = _size;
		}

		public override void BuildChainComponents()
		{
			base.BuildChainComponents();
			// A StopFilter is added only for a non-zero size, and a log filter only when the
			// target name is not null.
			if(m_size != 0)
			{
				m_Stop = new StopFilter(this, m_Cancel, m_size);
			}
			if(m_ToFile != null)
			{
				RawFormattedLogFilter rfl = new RawFormattedLogFilter(this, m_ToFile);
			}
		}
	}

	public class BA83ScanExtractStopChain : ScanStopChain
	{
		private string m_ToFile="";
		//BA83 filter
		public BA83ScanExtractStopChain(IStreamScanHelper _h, ulong _size) : base(_h, _size)
		{
		}

		public BA83ScanExtractStopChain(IStreamScanHelper _h, ulong _size , string _ToFile) : base(_h, _size)
		{
			m_ToFile =_ToFile;
		}

		public override void BuildChainComponents()
		{
			base.BuildChainComponents();
			if(m_ToFile != null)
			{
				RawFormattedLogFilter rfl = new RawFormattedLogFilter(this, m_ToFile);
			}
		}
	}
	[DeclareBaseOutPin("OUT")]
    public class FormattedFileReadFilter : BasePacketFilter
    {
        /// <summary>
        /// Milliseconds between packets in sendfile. The field is static, so every instance shares
        /// it.
        /// </summary>
        public static int SampleDelay = 1;
        protected FileStream m_FileStream;
        protected long m_StartPosition;
        protected string m_FileName;
        protected BaseOutputPin m_OutPin;
        protected bool m_ContinuousMode;
        protected ManualResetEvent m_Start;

        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern Int32 ReadFile(IntPtr dev, IntPtr data, UInt32 size, ref UInt32 done, IntPtr over);


        public bool ContinuousMode
        {
            get
            {
                return m_ContinuousMode;
            }
            set
            {
                m_ContinuousMode = value;
            }
        }


        public override StreamFormatDescriptor OutputFormat
        {
            set
            {
                base.OutputFormat = value;
                m_OutPin.Format = value;
            }
        }

        public FormattedFileReadFilter(FilterChain _chain, FileStream _file, long _pos)
            : base("FileReader", _chain)
        {
            m_OutPin = OutPins["OUT"] as BaseOutputPin;
            m_OutPin.PacketSize = 1024 * 1024;
            m_FileStream = _file;
            m_Start = new ManualResetEvent(false);
        }

        public override void OnInPinAfterReceiveConnection(IPin _in)
        {
        }

        public StreamFormatDescriptor ReadDescriptor()
        {
            // Reads the format descriptor from the current stream position and records where the
            // data begin. sendfile restarts from that offset on each pass; without this call the
            // offset stays 0.
            OutputFormat = FormatDescriptorVersion.Deserialize(m_FileStream);
            m_StartPosition = m_FileStream.Position;
            return m_OutputFormat;
        }

        public override void Start()
        {
            base.Start();
            m_Start.Set();
        }

        public override bool Run()
        {
            // Waits up to 10 s for Start to set m_Start. When a cancel event exists it waits on
            // both handles, and a cancel (index 0) or a timeout returns false without sending
            // anything.
            if (m_Cancel == null)
            {
                if (!m_Start.WaitOne(10000, false))
                {
                    this.WriteToLog("FormattedFileReadFilter: 10 s start timeout");
                    return false;
                }
            }
            else
            {
                WaitHandle[] wh = { m_Cancel, m_Start };
                int ret = WaitHandle.WaitAny(wh, 10000, false);
                if (ret == 0)
                {
                    this.WriteToLog("FormattedFileReadFilter: cancel on start");
                    return false;
                }
                else if (ret == WaitHandle.WaitTimeout)
                {
                    this.WriteToLog("FormattedFileReadFilter: 10 s start timeout");
                    return false;
                }
            }

            // Continuous mode replays the file from m_StartPosition until sendfile returns false,
            // which happens on cancel or a null stream. End of stream is delivered in both modes.
            if (!m_ContinuousMode)
            {
                sendfile();
            }
            else
            {
                do
                {
                }
                while (sendfile());
            }
            m_OutPin.DeliverEndOfStream();
            return false;
        }

        protected bool sendfile()
        {
            bool res = true;
            UInt32 rd = 0;

            if (m_FileStream == null)
            {
                return false;
            }

            m_FileStream.Position = m_StartPosition;
            long end = m_FileStream.Length;
            PacketSample buf = null;
            long pos = 0;
            pos = m_StartPosition;
            // Each step reads at most one buffer. The payload is set to the bytes actually read
            // and pos advances by that amount, so a short read is delivered as a smaller packet.
            while (pos < end)
            {
                if (buf == null)
                {
                    buf = (PacketSample)m_OutPin.GetDeliveryBuffer();
                }
                UInt32 size = (UInt32)Math.Min(end - pos, buf.SizeBytes);
                IntPtr buffer = buf.GetIntPtrBuf();

                // ReadFile is called on the raw OS handle into the packet's unmanaged buffer,
                // bypassing FileStream's own buffering.
                ReadFile(m_FileStream.SafeFileHandle.DangerousGetHandle(), buffer, size, ref rd, IntPtr.Zero);
                if (rd != size)
                {
                    buf.PayLoadCountBytes = rd;
                }
                else
                {
                    buf.PayLoadCountBytes = size;
                }
                m_OutPin.Deliver(buf);
                buf = null;
                pos += rd;
                // Without a cancel event it sleeps SampleDelay + 1 ms when SampleDelay is positive
                // (1 gives 2 ms), otherwise 0 ms. With a cancel event it waits SampleDelay ms on
                // it and ends the pass if it fires.
                if (m_Cancel == null)
                {
                    Thread.Sleep(SampleDelay > 0 ? SampleDelay + 1 : SampleDelay);
                }
                else if (m_Cancel.WaitOne(SampleDelay, false))
                {
                    res = false;
                    break;
                }
            }
            if (buf != null)
            {
                buf.Dispose();
            }


            return res;
        }

        public override void Stop()
        {
            if (m_FileStream != null)
            {
                m_FileStream.Close();
            }
            base.Stop();
        }

        /// <summary>
        /// The reader is a source with no input pin, so this always returns false.
        /// </summary>
        protected sealed override bool ProcessSample(PacketSample smp)
        {
            return false;
        }
    }

    /// <summary>
    /// Win32 memory routines that take raw pointers and byte counts. The memory must stay fixed
    /// during the call, since IntPtr arguments are passed without marshaling.
    /// </summary>
    public class MemUtils
    {
        [DllImport("Kernel32.dll", SetLastError = false)]
        public static extern void ZeroMemory(IntPtr memptr, int size);

        [DllImport("Kernel32.dll", SetLastError = false)]
        public static extern void CopyMemory(IntPtr dest, IntPtr src, int size);

        [DllImport("Kernel32.dll", SetLastError = false)]
        public static extern void MoveMemory(IntPtr dest, IntPtr src, int size);
    }
}
