/*
 * Filters for a streaming chain. ScanFilter pulls fixed-size buffers from a hardware module
 * through overlapped reads, drops an initial amount of data, and delivers the rest on its output
 * pin. StopFilter cuts the stream at a byte limit and parses record headers to count order-number
 * jumps and check angle records, which can raise a stop. AngleFilter decodes mirror or pan angle
 * records to gate samples by sector and report target-angle crossings. The remaining filters
 * discard samples or write payloads to files. Stopping goes through ManualResetEvents shared with
 * the caller.
 */
using System;
using melvania.lib.HWEnv;
using melvania.lib.Streaming;
using melvania.lib.StreamFormats;
using melvania.sc.HWCore;
using System.IO;
using System.Threading;
#pragma warning disable CS4014, CS0219
namespace melvania.sc.ScanStreaming
{
	/// <summary>
	/// Singly linked chain whose constructor is private, so instances come only from CreateGarbage.
	/// </summary>
	internal class GarbageForDemo
	{
		GarbageForDemo next;
		int cnt;
		private GarbageForDemo()
		{
		}
		/// <summary>
		/// Returns the head of a chain of n+1 nodes; the head and the second node both have cnt 0,
		/// so n=2 gives cnt values 0,0,1, and n&lt;=0 gives a single node.
		/// </summary>
		public static GarbageForDemo CreateGarbage(int n)
		{
			var first = new GarbageForDemo();
			GarbageForDemo rslt = first;
			first.cnt = 0;
			for (int i = 0; i < n; i++)
			{
				first.next = new GarbageForDemo();
				first = first.next;
				first.cnt = i;
			}
			return rslt;
		}
	}
	[DeclareBaseOutPin("OUT")]
	public class ScanFilter : BasePacketFilter
	{
		private IMCBspModule m_digital;
		/// <summary>
		/// One sample per overlapped read slot; slot i here backs the pointer in _bufs[i] and is
		/// replaced after each delivery.
		/// </summary>
		private PacketSample[] _minipool;
		new protected BaseOutputPin m_OutPin;
		private IStreamScanHelper m_Helper;
		protected OverlappedIsoch m_Overlapped;

        private PacketSample _tmp;
        private bool SamplePending;

        protected uint m_bufsize;
        protected IntPtr[] _bufs;
		private ulong m_Received;
		/// <summary>
		/// Bytes to discard before the first delivery.
		/// </summary>
		protected int toSkip = 10000000;
		protected bool skipped;
		protected int m_Skipped;
		protected int nNew;
		protected int nDeliver;
		int m_Result;
		static uint m_errOnStart;
		public static bool USBErrors = false;
		/// <summary>
		/// Negative values clamp to 0, and 0 marks skipping as done, so the very first buffer is
		/// delivered.
		/// </summary>
		public int InitialSkip
		{
			get
			{
				return toSkip;
			}
			set
			{
				toSkip = value;
				if (toSkip < 0)
				{
					toSkip = 0;
				}
				skipped = (toSkip == 0);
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

		/// <summary>
		/// The output packet size equals the module's RSize, so one delivery buffer holds exactly
		/// one read.
		/// </summary>
		public ScanFilter(IFilterChain _chain, IStreamScanHelper _h, ManualResetEvent _Cancel):
			base("SCAN", _chain)
		{
			m_Helper = _h;
			m_digital = _h.getCommunicationModule();
			m_bufsize = m_digital.RSize;
			m_OutPin = OutPins["OUT"] as BaseOutputPin;
			m_OutPin.PacketSize = (int)m_bufsize;
			m_OutPin.Format = (m_Helper != null) ? m_Helper.CreateStreamDescriptor() : new RecordStreamDescriptorV2();
			m_Cancel = _Cancel;
			m_Overlapped = new OverlappedIsochUSB(m_digital);
		}
        public ManualResetEvent CancelEvent
        {
            set
            {
                m_Cancel = value;
            }
        }
		public override void OnInPinAfterReceiveConnection(IPin _in)
		{
		}
		protected sealed override bool ProcessSample(PacketSample smp)
		{
			return false;
		}
		/// <summary>
		/// Setting the cancel event ends the overlapped read loop in Run; Result becomes -1.
		/// </summary>
		protected override void OnOuterError(BaseFilter errorsrc)
		{
			m_Cancel.Set();
			m_Result = -1;
		}
		public override void OnEmptyQueue()
		{
			WriteToLog("ScanFilter: Stop stream due to 10 sec. timeout");

			m_Cancel.Set();
		}

		/// <summary>
		/// Logs the exception, cancels the read loop and marks failure, then lets the base decide
		/// the return value.
		/// </summary>
		protected override bool OnInnerError(Exception e)
		{
			if (e != null)
			{
				HWEnv.WriteLine(e.Message);
				HWEnv.WriteLine(e.StackTrace);
			}
			else
			{
				HWEnv.WriteLine("Unknown error!!!");
			}
			m_Cancel.Set();
			m_Result = -1;

			return base.OnInnerError(e);
		}
		public int Result
		{
			get
			{
				return m_Result;
			}
		}

		/// <summary>
		/// Callback from the overlapped reader when slot i is filled; returns the pointer the next
		/// read into slot i should use. After skipping ends, the filled sample is delivered and the
		/// slot gets a fresh delivery buffer; while skipping, the same buffer is reused. Example:
		/// m_bufsize 4,000,000 and toSkip 10,000,000 give totals 4M, 8M, then 12M &gt; 10M on the
		/// third call, so the fourth buffer is the first delivered. The comparison is strict, so a
		/// total exactly equal to toSkip keeps skipping.
		/// </summary>
		public IntPtr ProvideNextBuffer(int i)
		{
			nNew++;
            SamplePending = true;
            _tmp = _minipool[i];
            _tmp.PayLoadCountBytes = m_bufsize;
			m_Received += m_bufsize;
			if (skipped)
			{
				m_OutPin.Deliver(_tmp);
                _minipool[i] = (PacketSample)m_OutPin.GetDeliveryBuffer();
				nDeliver++;
			}
			else
			{
				m_Skipped += (int)m_bufsize;
				if (m_Skipped > toSkip)
				{
					// LVDS statistics are reset when real delivery is about to begin.
					m_digital?.Zero_LVDSstatisticsWork();
					skipped = true;
				}
			}
			return _minipool[i].GetIntPtrBuf();
		}


        public void StreamBufDeliver()
        {
            SamplePending = false;
        }

		/// <summary>
		/// Takes factor buffers from the output pin up front; _bufs and _minipool must stay
		/// index-aligned.
		/// </summary>
		protected void initOverlaps(int factor)
		{
			_minipool = new PacketSample[factor];
			_bufs = new IntPtr[factor];
			for (int i = 0; i < factor; i++)
			{
                _minipool[i] = (PacketSample)m_OutPin.GetDeliveryBuffer();
                _bufs[i] = _minipool[i].GetIntPtrBuf();
			}
		}

		/// <summary>
		/// Uses 8 read slots for BY7XModuleBase modules and 2 otherwise, blocks inside the
		/// overlapped read loop, and sends end-of-stream once it returns.
		/// </summary>
		public override bool Run()
		{
			int factor = (m_digital is BY7XModuleBase) ? 8 : 2;
			initOverlaps(factor);
			m_Overlapped.DoReadStreamOverlapped(_bufs, m_bufsize, ProvideNextBuffer, StreamBufDeliver, m_Cancel);
			m_OutPin.DeliverEndOfStream();
			return false;
		}

		/// <summary>
		/// When the helper's PrepareForScan returns false, the module's signals are initialised
		/// here. The hardware stream is started before the base filter starts.
		/// </summary>
		public override void Start()
		{
            if (m_Helper != null)
            {
                bool needInitSignals = m_Helper.PrepareForScan();
                if (!needInitSignals)
                {
                    m_digital.InitSignals();
                }
            }
            // Keeps the module's error count at start in a static field shared by every
            // ScanFilter.
            if (m_digital is BY7XModuleBase) m_errOnStart = m_digital.Emb.Errors;
            m_digital.StartDataStream();
            base.Start();
		}

		/// <summary>
		/// Stops the hardware stream before the base filter stops.
		/// </summary>
		public override void Stop()
		{
			m_digital.StopDataStream();
			base.Stop();
		}

		public override void PrintStatistics(TextWriter _log)
		{
			if (m_Helper != null) m_Helper.PrintDescription(_log);
			base.PrintStatistics(_log);
			_log.WriteLine(string.Format(" Buffers received: {0}, delivered {1}", nNew, nDeliver));
			_log.WriteLine(string.Format(" Bytes received: {0}, Skipped {1}", m_Received, m_Skipped));
		}
		/// <summary>
		/// Writes the graph of filters reachable from this one in Graphviz DOT form. Nodes are type
		/// names, so two filters of the same type merge into one node. Hashtable enumeration order
		/// is unspecified.
		/// </summary>
		public void SaveDiGraph(TextWriter _log)
		{
			var used = new System.Collections.Hashtable();
			CollectGraph(this, used);
			var rgc = "digraph Streams { \n";
			foreach (System.Collections.DictionaryEntry t in used)
			{
				var f = (BaseFilter)t.Key;
				if (f.OutPins.Count == 0)
				{
					rgc += f.GetType().Name + " ; \n";
				}
				else
				{
					rgc += f.GetType().Name + " -> { ";
					foreach (System.Collections.DictionaryEntry pt in f.OutPins)
					{
						var p = (IPin)pt.Value;
						// Only output pins connected to a BaseFilter host produce an edge.
						if (p.ConnectedTo != null && (p.ConnectedTo.Host is BaseFilter))
						{
							rgc += ((BaseFilter)p.ConnectedTo.Host).GetType().Name + "; ";
						}
					}
					rgc += " }; \n";
				}
			}
			rgc += " } \n";
			_log.WriteLine("\n" + rgc);
		}
	}

	/// <summary>
	/// Passes samples until a byte limit is reached or an angle check requests a stop, and tallies
	/// record order errors on the way.
	/// </summary>
	[DeclareInPin("IN", typeof(PacketInputPin), 50)]
	[DeclareBaseOutPin("OUT")]
	public class StopFilter : BasePacketFilter
	{
		public const ulong DefaultMargin = 100UL * 1024 * 1024;
		/// <summary>
		/// Static and reset to DefaultMargin in each constructor, so a custom value affects only
		/// the next StopFilter built.
		/// </summary>
		public static ulong Margin = DefaultMargin;
		new protected BaseOutputPin m_OutPin;
		private ManualResetEvent m_StopEvent;
		private ulong m_Len;
		private ulong m_Done;
		protected AngleInformer m_AngleInf;
		protected bool m_StopRequest;
		protected bool m_StopOnRequest;
		protected bool m_NeedMirror;
		protected bool m_NeedPan;
		ulong m_StopLen;
		int NInpBuf;
		int NInpRec;
		FramePaddingType m_PaddingType;
		int m_FrameSize;
		int m_NPaddingQuads;
		int m_PaddingPtr;
		/// <summary>
		/// Static counters, zeroed by every constructor and shared by all instances: [0] repeated
		/// order number, [1] jump of 2 to 7, [2] 8 to 63, [3] 64 or more, [4] backwards, [5] a jump
		/// on the first record of a chunk.
		/// </summary>
		static int[] NJump = new int[6];
		int m_Cntr;
		short m_LastOrder;
		protected bool m_fMirror;
		protected int m_AngWord;
		protected int m_Angle;
		public StopFilter(IFilterChain _chain, ManualResetEvent _stop, ulong _len):
			base("STOP", _chain)
		{
			m_StopEvent = _stop;
			m_OutPin = OutPins["OUT"] as BaseOutputPin;
			m_Len = _len;
			// Requests above 5 MiB get the margin added, so 10 MiB becomes 110 MiB with the
			// default, while 4 MiB stays unchanged.
			if (m_Len > 5L * 1024 * 1024) m_Len += Margin;
			Margin = DefaultMargin;
			for (int i=0;i<NJump.Length;i++)
			{
				NJump[i] = 0;
			}
			m_AngleInf = AngleInformer.Instance();
			m_NeedMirror = m_AngleInf.NeedMirror;
			m_NeedPan = m_AngleInf.NeedPan;
		}
		public ulong Received
		{
			get
			{
				return m_Done;
			}
		}
		public void SetStopRequest()
		{
			m_StopRequest = true;
		}
		public override void OnEmptyQueue()
		{
			WriteToLog("StopFilter: Stop stream as 10 sec. timeout");
			m_StopEvent.Set();
		}
		/// <summary>
		/// For V2 record formats, the padding type and frame size are needed by ProcessBuffer; each
		/// frame has 4 padding quads.
		/// </summary>
		public override void OnInPinAfterReceiveConnection(IPin _in)
		{
			m_OutPin.Format = _in.Format;
			m_OutPin.m_PacketSize = _in.PacketSize;
			if(_in.Format is RecordStreamDescriptorV2)
			{
				var rsf = (RecordStreamDescriptorV2)_in.Format;
				m_PaddingType = rsf.FramePadding;
				m_FrameSize = rsf.getFrameSize;
				m_NPaddingQuads = 4;
			}
		}
		protected override bool ProcessSample(PacketSample smp)
		{
			ulong psz = smp.PayLoadCountBytes;
			// After the limit or a request stop, samples are only counted and not delivered.
			if (m_Done >= m_Len || m_StopOnRequest)
			{
				m_Done += psz;
				return true;
			}
			ulong left = m_Len - m_Done;
			// The last sample is trimmed to the remaining bytes, but m_Done adds the full size.
			// Example: limit 100, done 90, sample 32 gives payload 10 and done 122.
			if(left < psz)
			{
				smp.PayLoadCountBytes = (uint)left;
			}
			m_Done += psz;
			if (!(m_OutPin.Format is SequentialTestStreamDescriptorBY))
			{
				ProcessBuffer(smp.GetIWordBuffer, smp.PayLoadCountQuads);
			}
			m_OutPins[0].Deliver(smp);
			if (m_Done >= m_Len)
			{
				m_StopLen = m_Done;
				WriteToLog("StopFilter: Got required data");
				m_StopEvent.Set();
			}
			else
			{
				// m_StopRequest comes from SetStopRequest or from a failed angle check in
				// FinishRecord.
				if (m_StopRequest)
				{
					m_StopOnRequest = true;
					WriteToLog("StopFilter: Angular StopRequest");
					m_StopEvent.Set();
				}
			}
			return false;
		}
		/// <summary>
		/// With EndOfFrameV2 padding, each frame has m_FrameSize quads whose last m_NPaddingQuads
		/// are padding. m_PaddingPtr keeps the position within a frame across buffers. Example:
		/// frame 100, pointer 0, count 250 parses [0,96), skips to 100, parses [100,196), skips to
		/// 200, parses [200,250) and leaves the pointer at 50.
		/// </summary>
		public void ProcessBuffer(IWordMem _buf, uint _count)
		{
			NInpBuf++;
			int ptr = 0;
			if (m_PaddingType != FramePaddingType.EndOfFrameV2)
			{
				ProcessBuf1(_buf, 0, (int)_count);
				return;
			}
			while (true)
			{
				//data before padding
				int n2p = m_FrameSize - m_NPaddingQuads - m_PaddingPtr;
				int toProceed = Math.Min((int)_count - ptr, n2p);
				if (toProceed > 0)
				{
					int npads = Math.Min((int)_count - (ptr + toProceed), m_NPaddingQuads);
					bool hasNz = false;
					for (int k = 0; k < npads; k++)
					{
						if (_buf[ptr + toProceed + k] != 0) hasNz = true;
					}
					ProcessBuf1(_buf, ptr, ptr + toProceed);
					//data passed, go to padding
					ptr += toProceed;
					m_PaddingPtr += toProceed;
				}
				if (ptr == (int)_count) return;
				toProceed = Math.Min((int)_count - ptr, m_FrameSize - m_PaddingPtr);
				ptr += toProceed;
				m_PaddingPtr = (m_PaddingPtr + toProceed) % m_FrameSize;
			}
		}
		/// <summary>
		/// The third argument is an end index, not a count. A record cut off by the previous chunk
		/// is finished first through m_Cntr. Header words are negative ints other than 0x81FF0000.
		/// In them, the low 16 bits are the order number, bits 16-23 a subtype and bits 24-30 the
		/// length in words including the header. Zero, positive and 0x81FF0000 words are skipped.
		/// </summary>
		private void ProcessBuf1(IWordMem _buf, int ptr, int _count)
		{
			bool noRecords = true;
			if (m_Cntr > 0)
			{
				noRecords = false;
				ptr = FinishRecord(_buf, _count, ptr);
			}

			while (ptr < _count)
			{
				if (m_Cntr != 0)
				{
					// FinishRecord leaves m_Cntr nonzero only when it reaches the end, so it must
					// be zero at the top of the loop.
					throw new Exception("Internal error (Cntr!=0) in ExtractCompress");
				}
				int rec = (int)_buf[ptr++];
				if (!((rec == unchecked((int)0x81FF0000)) || (rec == 0) || (rec > 0)))
				{
					short o = (short)(rec & 0xFFFF);
					// The first record is never checked. Short arithmetic wraps, so 32767 followed
					// by -32768 counts as in order. Example: last 10, next 20 gives dif 10,
					// counted in NJump[2].
					if (NInpRec != 0 && o != (short)(m_LastOrder + 1))
					{
						int dif = (short)(o - m_LastOrder);
						if (dif < 0)
						{
							NJump[4]++;
						}
						else if (dif == 0)
						{
							NJump[0]++;
						}
						else if(dif >= 64)
						{
							NJump[3]++;
						}
						else if (dif >= 8)
						{
							NJump[2]++;
						}
						else
						{
							NJump[1]++;
						}
						if (noRecords) NJump[5]++; // error on head of buf
					}
					noRecords = false;
					int stHi = (rec >> 16) & 0xFF;
					int len = (rec >> 24) & 0x7F;
					m_LastOrder = o;
					// A header-only record is complete at once.
					if (len < 2)
					{
						NInpRec++;
					}
					else
					{
						// A three-word record with subtype 64 or 65 is an angle record when the
						// informer needs mirror or pan data; m_AngWord makes FinishRecord read its
						// payload.
						if (len == 3)
						{
							if (m_NeedMirror && stHi == 64)
							{
								m_fMirror = true; m_AngWord = 1;
							}
							else if (m_NeedPan && stHi == 65)
							{
								m_fMirror = false; m_AngWord = 1;
							}
						}
						m_Cntr = len - 1;
						ptr = FinishRecord(_buf, _count, ptr);
						if (m_Cntr == 0) NInpRec++;
					}
				}
			}
		}
		/// <summary>
		/// Consumes min(m_Cntr, words left). For an angle record, the low 24 bits of the first
		/// payload word are the angle, and the second word goes with it to AngleFound. A false
		/// result raises a stop request. m_AngWord lets the two words straddle chunks.
		/// </summary>
		int FinishRecord(IWordMem _buf, int _count, int ptr)
		{
			int n = Math.Min(m_Cntr, _count - ptr);
			if (m_AngWord > 0 && n > 0)
			{
				int adv = 0;
				if (m_AngWord == 1)
				{
					m_Angle = (int)(_buf[ptr] & 0xFFFFFF);
					m_AngWord = 2;
					adv++;
				}
				if (m_AngWord == 2 && adv < n)
				{
					int v = (int)_buf[ptr + adv];
					m_AngWord = 0;
					if (!m_AngleInf.AngleFound(m_Angle, v, m_fMirror))
					{
						m_StopRequest = true;
					}
				}
			}
			m_Cntr -= n;
			return ptr + n;
		}

		public override void PrintStatistics(TextWriter _log)
		{
			base.PrintStatistics(_log);
			_log.WriteLine(string.Format(" Stream stopped after {0} total data received {1} (requested {2}) Input Buffers: {3}", m_StopLen, m_Done, m_Len, NInpBuf));
			_log.WriteLine(string.Format("  Errors in Recoder order numbers: {0}:{1}:{2}:{3}:{4}:{5}", NJump[0], NJump[1], NJump[2], NJump[3], NJump[4], NJump[5]));
		}

	}
	/// <summary>
	/// Gates samples by the mirror or pan angle decoded from the stream and reports when a target
	/// angle is crossed.
	/// </summary>
	[DeclareInPin("IN", typeof(PacketInputPin), 5)]
	[DeclareBaseOutPin("OUT")]
	public class AngleFilter : BasePacketFilter
	{
		protected bool pass = true;
		protected bool mirr = true;
		/// <summary>
		/// Matching ignores the low 16 bits (the order number). The headers are sign bit, length 3
		/// and subtype 64 (mirror) or 65 (pan), the same layout StopFilter parses.
		/// </summary>
		const uint mask = 0xFFFF0000;
		const uint hdrm = (1u << 31) + (3u << 24) + (64u << 16);
		const uint hdrp = (1u << 31) + (3u << 24) + (65u << 16);
		new protected BaseOutputPin m_OutPin;
		protected EncoderData m_EncData;
		/// <summary>
		/// Encoder counts per turn; an angle in degrees is val*360/circle, so circle 4096 and val
		/// 1024 give 90.
		/// </summary>
		protected int circle;
		protected uint hdr;
		protected double m_Sector = -1; // -1 means angles not used
		protected double m_Start;
		public double StartAngle
		{
			get
			{
				return m_Start;
			}
			set
			{
				if (value < 0 || value >= 360) throw new ArgumentOutOfRangeException("StartAngle");
				m_Start = value;
			}
		}
		/// <summary>
		/// Values above 360 clamp to 360; negative values disable sector gating.
		/// </summary>
		protected double Sector
		{
			get
			{
				return m_Sector;
			}
			set
			{
				m_Sector = value;
				if (m_Sector > 360) m_Sector = 360;
			}
		}
		public double TargetAngle = -1; // required angle; -1 means not required
		public AngleCrossedCallback TargetAngleCrossed;

		/// <summary>
		/// The first ten raw angle values, kept only for PrintStatistics.
		/// </summary>
		int[] data = new int[10];
		protected int ndata = 0;
		protected int nangles = 0;
		int state = 0;
		FramePaddingType m_PaddingType;
		int m_FrameSize;
		int m_NPaddingQuads;
		int m_PaddingPtr;

		/// <summary>
		/// 400 lies outside (-90,90], so the first angle can never count as a crossing.
		/// </summary>
		double prevdiff = 400;
		protected int ncross;
		public AngleFilter(IFilterChain _chain, EncoderData enc, bool mirr)
			: base("ANGLE", _chain)
		{
			m_OutPin = OutPins["OUT"] as BaseOutputPin;
			m_EncData = enc;
			this.mirr = mirr;
			if (mirr)
			{
				circle = m_EncData.EncMirror;
				hdr = hdrm;
			}
			else
			{
				circle = m_EncData.EncPan;
				hdr = hdrp;
			}
		}
		public override void OnInPinAfterReceiveConnection(IPin _in)
		{
			m_OutPin.Format = _in.Format;
			m_OutPin.m_PacketSize = _in.PacketSize;
			if (_in.Format is RecordStreamDescriptorV2)
			{
				var rsf = (RecordStreamDescriptorV2)_in.Format;
				m_PaddingType = rsf.FramePadding;
				m_FrameSize = rsf.getFrameSize;
				m_NPaddingQuads = 4;
			}
		}
		/// <summary>
		/// The pass flag comes from the last angle decoded so far, which may come from an earlier
		/// buffer.
		/// </summary>
		protected override bool ProcessSample(PacketSample smp)
		{
			ProcessBuffer(smp.GetIWordBuffer, smp.PayLoadCountQuads);
			if (pass)
			{
				m_OutPins[0].Deliver(smp);
				return false;
			}
			return true;
		}
		/// <summary>
		/// Same frame padding skip as StopFilter.ProcessBuffer, without the order checks.
		/// </summary>
		public void ProcessBuffer(IWordMem _buf, uint _count)
		{
			int ptr = 0;
			if (m_PaddingType != FramePaddingType.EndOfFrameV2)
			{
				ProcessBuf1(_buf, 0, (int)_count);
				return;
			}
			while (true)
			{
				//data before padding
				int n2p = m_FrameSize - m_NPaddingQuads - m_PaddingPtr;
				int toProceed = Math.Min((int)_count - ptr, n2p);
				if (toProceed > 0)
				{
					ProcessBuf1(_buf, ptr, ptr + toProceed);
					//data passed, go to padding
					ptr += toProceed;
					m_PaddingPtr += toProceed;
				}
				if (ptr == (int)_count) return;
				toProceed = Math.Min((int)_count - ptr, m_FrameSize - m_PaddingPtr);
				ptr += toProceed;
				m_PaddingPtr = (m_PaddingPtr + toProceed) % m_FrameSize;
			}
		}
		/// <summary>
		/// Two-state scanner whose state survives across buffers. State 0 looks for the header, and
		/// state 1 takes the next word as the angle if its sign bit is clear. Otherwise it drops
		/// back to searching.
		/// </summary>
		private void ProcessBuf1(IWordMem buf, int ptr, int count)
		{
			ndata += count - ptr;
			while (ptr < count)
			{
				var w = buf[ptr++];
				switch (state)
				{
                    case 0:
                        if ((w & mask) == hdr)
                        {
                            state = 1;
                        }
                        break;
                    case 1:
                        if ((w & 0x80000000u) == 0)
                        {
                            int val = ((int)w) & 0xFFFFFF;
                            if (nangles < data.Length)
                            {
                                data[nangles] = (val);
                            }
                            ProcessAngle(val * 360.0 / circle);
                            nangles++;
                            state = 0;
                        }
                        else
                        {
                            state = 0;
                        }
                        break;
				}
			}
		}
		/// <summary>
		/// Differences wrap into (-180,180]. A crossing needs two consecutive differences within
		/// (-90,90] whose product is at most 0. With target 10, angles 5 then 12 give -5 and 2, so
		/// it counts. A pass near 190 is outside the window and does not count. The sector test
		/// uses (a - start) wrapped to [0,360): start 350, sector 20 and angle 5 give 15, so the
		/// sample passes.
		/// </summary>
		private void ProcessAngle(double a)
		{
			if (TargetAngle >= 0 && TargetAngleCrossed != null)
			{
				double df = a - TargetAngle;
				if (df > 180) df -= 360;
				else if (df <= -180) df += 360;
				if (df <= 90 && df > -90 && prevdiff <= 90 && prevdiff > -90 && df * prevdiff <= 0)
				{
					ncross++;
					TargetAngleCrossed();
				}
				prevdiff = df;
			}
			if (m_Sector >= 0)
			{
				double df = a - m_Start;
				if (df < 0) df += 360;
				if (df <= m_Sector)
				{
					pass = true;
					return;
				}
				pass = false;
			}
			else
			{
				pass = true;
			}
		}
		/// <summary>
		/// Prints the stored angles in degrees; unused slots print 0.00, and ToString(1, ...) drops
		/// the leading space.
		/// </summary>
		public override void PrintStatistics(TextWriter log)
		{
			base.PrintStatistics(log);
			log.WriteLine("        Data words: {0}, {1} recs: {2}", ndata, mirr ? "mirror" : "pan", nangles);
			log.WriteLine("        Mirror enc: {0}, pan enc: {1}", m_EncData.EncMirror, m_EncData.EncPan);
			var sb = new System.Text.StringBuilder();
			for (int i = 0; i < data.Length; i++)
			{
				sb.AppendFormat(" {0:f2}", data[i] * 360.0 / circle);
			}
			log.WriteLine("        [{0}]", sb.ToString(1, sb.Length - 1));
			log.WriteLine("        Crossed target angle {0} times", ncross);
		}
	}
	/// <summary>
	/// Sink with no processing of its own; BufSize sets the packet size its input pin accepts.
	/// </summary>
	[DeclareInPin("IN", typeof(PacketInputPin), 5)]
	public class EmptyTerminator : BaseTerminatorFilter
	{
		int m_BufSize;
		public EmptyTerminator(IFilterChain _chain)
			: base("NULLSINK", _chain)
		{
		}
		public override void OnInPinAfterReceiveConnection(IPin _in)
		{
		}
		public int BufSize
		{
			set
			{
				m_BufSize = value;
				var ip = InPins["IN"] as PacketInputPin;
				ip.PacketSize = value;
			}
		}
	}
	/// <summary>
	/// Terminal writer: the serialized input format goes first, then each payload's bytes through
	/// the native WriteFile on the stream's handle.
	/// </summary>
	[DeclareInPin("IN", typeof(PacketInputPin), 50)]
	public class RawFormattedSaveFilter : BasePacketFilter
	{
		FileStream m_File;
		ulong m_Written;
		ulong m_Received;
		string m_FileName = "";
		public RawFormattedSaveFilter(IFilterChain _chain, string filename) :
			base("RAWFORMATTEDSAVE", _chain)
		{
			m_FileName = filename;
		}

		public override void Start()
		{
			// FileMode.Create overwrites any existing file.
			m_File = new FileStream(m_FileName, FileMode.Create, FileAccess.Write);
			m_InputFormat.Serialize(m_File);
		}

		/// <summary>
		/// The file is closed both at end-of-stream and in Stop.
		/// </summary>
		protected override bool ProcessEndOfStream(string name)
		{
			if (m_File != null)
			{
				m_File.Close();
			}

			return base.ProcessEndOfStream(name);;
		}

		public override void Stop()
		{
			if (m_File != null)
			{
				m_File.Close();
			}
			base.Stop();
		}

		protected override bool ProcessSample(PacketSample _pkt)
		{
			uint pc = _pkt.PayLoadCountBytes;
			if(pc > 0)
			{
				m_Received += pc;
				uint wr = 0;
				FileUtilsUSB.WriteFile(m_File.SafeFileHandle.DangerousGetHandle(), _pkt.GetIntPtrBuf(), pc, ref wr, IntPtr.Zero);
				m_Written += wr;
			}
			return true;
		}
	}
	/// <summary>
	/// Appends raw payloads to a RecFile with no format header; a timeout sets the shared stop
	/// event.
	/// </summary>
	[DeclareInPin("IN", typeof(PacketInputPin), 50)]
	public class UnformattedSaveFilter : BasePacketFilter
	{
		private RecFile m_rFile;
		private RecType m_rType;
		private ManualResetEvent m_StopEvent;
		private ulong m_Written;
		private ulong m_Received;
		public UnformattedSaveFilter(IFilterChain _chain, RecFile _rFile, RecType _rType, ManualResetEvent _stop) :
			base("UNFORMATTEDSAVE", _chain)
		{
			m_rFile = _rFile;
			m_rType = _rType;
			m_StopEvent = _stop;
		}
		protected override bool ProcessSample(PacketSample _pkt)
		{
			uint pc = _pkt.PayLoadCountBytes;
			m_Received += pc;
			if (pc > 0)
			{
				m_rFile.AddRaw(_pkt.GetIntPtrBuf(), (int)pc);
				m_Written += pc;
			}
			return true;
		}
		public override void OnEmptyQueue()
		{
			WriteToLog("UnformattedSaveFilter: Stop stream due to 10 sec. timeout");
			m_StopEvent.Set();
		}
	}

	/// <summary>
	/// Like RawFormattedSaveFilter, but passes each sample on after writing it.
	/// </summary>
	[DeclareInPin("IN", typeof(PacketInputPin), 50)]
	[DeclareBaseOutPin("OUT")]
	public class RawFormattedLogFilter : BasePacketFilter
	{
		new protected BaseOutputPin m_OutPin;
		FileStream m_File;
		string m_FileName;
		ulong m_Written;
		ulong m_Received;
		public RawFormattedLogFilter(IFilterChain _chain, string filename) :
			base("RAWFORMATTEDLOG", _chain)
		{
			m_FileName = filename;
			m_OutPin = OutPins["OUT"] as BaseOutputPin;
		}

		public override void Start()
		{
			m_File = new FileStream(m_FileName, FileMode.Create, FileAccess.Write);
			m_InputFormat.Serialize(m_File);
		}

		protected override bool ProcessEndOfStream(string name)
		{
			if (m_File != null)
			{
				m_File.Close();
			}

			return base.ProcessEndOfStream(name); ;
		}

		public override void Stop()
		{
			if (m_File != null)
			{
				m_File.Close();
			}
			base.Stop();
		}
		public override void OnInPinAfterReceiveConnection(IPin _in)
		{
			// m_InputFormat is set here, so the connection must happen before Start serializes it.
			m_InputFormat = _in.Format;
			m_OutPin.Format = _in.Format;
			m_OutPin.m_PacketSize = _in.PacketSize;
		}
		protected override bool ProcessSample(PacketSample _pkt)
		{
			uint pc = _pkt.PayLoadCountBytes;
			if (pc > 0)
			{
				m_Received += pc;
				uint wr = 0;
				FileUtilsUSB.WriteFile(m_File.SafeFileHandle.DangerousGetHandle(), _pkt.GetIntPtrBuf(), pc, ref wr, IntPtr.Zero);
				m_Written += wr;
			}
			m_OutPins[0].Deliver(_pkt);
			return false;
		}
	}
}
