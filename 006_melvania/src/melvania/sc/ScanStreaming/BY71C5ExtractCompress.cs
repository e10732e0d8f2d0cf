/*
 * Splits a stream of 32-bit words into variable-length records, checks them and passes accepted
 * ones to an IBY71C5Process compressor, whose sections are written into byte buffers obtained
 * through the swap callback. Init must run before ProcessBuffer. ProcessBuffer strips frame
 * padding when EndOfFrameV2 is set and hands the payload to ProcessBuf1, which rebuilds records
 * across buffer boundaries using m_Cntr and m_RecBuf. Mirror and pan encoder records update the
 * last angle indices, and TestAngles looks these up in the angular mask to open a section. Conv
 * records are added while a section runs, and the section closes when the angle leaves the mask or
 * the compressor is full; Close ends any section still open, and PrintStatistics reports the
 * counters gathered along the way.
 */
using System;
using System.Collections;
using System.Text;
using melvania.lib.StreamFormats;
using System.Diagnostics;

namespace melvania.sc.ScanStreaming
{
    public class BY71C5ExtractCompress : BYxxExtractCompress
    {
		/// <summary>
		/// A word with the sign bit set, so it looks like a header, but it is skipped as filler and
		/// counted in NNotWritten; it is also accepted as a valid padding value.
		/// </summary>
		public const uint SpecialWord = 0x81FF0000;

		/// <summary>
		/// Angle resolution: encoder positions are mapped to an index 0..1023 (masked with 0x3FF),
		/// which is used to index m_Areas.
		/// </summary>
		const int LPBUF = 1024;
		int m_ConvId;
		int m_nfr;
		UInt32 m_fmask;
		int m_maxnfr;
		int m_WindowLength;
		int m_mtype;
		UInt32 m_RecId;
		/// <summary>
		/// Holds the record being assembled; the 7-bit length field allows at most 127 words
		/// including the header, so 128 words are enough.
		/// </summary>
		UInt32[] m_RecBuf = null;
		int m_RecPtr;
		UInt32[] m_forPan;
		int m_tag;
		int m_npMirror;
		int m_npPan;
		bool m_HaveAngles = false;
		BitArray[] m_Areas = null;
		double[][] m_initareas = null;
		ProcessByteArray m_swap;
		PacketSample m_buffer;
		CheckPanAngleCallback m_PanAngleCallback;

		FramePaddingType m_PaddingType = FramePaddingType.None;
		int m_FrameSize;
		int m_NPaddingQuads;
		int m_PaddingPtr = 0;
		int m_Cntr = 0;
		/// <summary>
		/// Static, so it is shared by all instances and reset by every constructor call. The
		/// buckets are: [0] repeated order, [1] delta 2..7, [2] 8..63, [3] 64 and up, [4] negative.
		/// </summary>
		static int[] NJump = new int[5];
		int m_LastOrder = 0;
		IBY71C5Process m_Compress = null;
		int[] m_NoEncoder = null;
		int[] m_MaxNoEncoder = null;
		CprLogErr m_logerr = null;
		int NInpRec;
		int NInpBuf;
		int NOutRec;
		int NOutBuf;
		int NZeroes;
		int NLost;
		int NAlien;
		int NAlienEnc;
		int NBrokenRec;
		int NWrongPadding;
		int NSpoiledPadding;
		int NCorrectedPadding;
		int NFilteredPoints;
		int NTilt;
		static public int NNotWritten = 0;
		SrcStat SStat;
		double MaxFHBase;
		double MaxFHSignal;
		int xLastMirror, xLastPan;
		int lastPan;
		uint m_tLastPanTest;
		bool qRunSect = false;
		bool qLastPanWritten = false;
		bool qWasGood = false;
		bool qWasTest = false;
		bool qCurStat = false;
		int m_lastNP = 0;
		double m_FreqCf = 1.0;

		/// <summary>
		/// Static scratch array filled by AddConvolutions; it is shared by all instances.
		/// </summary>
		static int[] firstPt = new int[32];
		public static double MaxXTalk = 300.0;
		public static double MinBase = 1000.0;
		public static double MinSignal = 200.0;
		public static int EncoderWarnings = 0;
		public static int ConvolutionWarnings = 0;

		/// <summary>
		/// Constructor
		/// </summary>
		public BY71C5ExtractCompress()
		{
			// These counters are static, so creating any instance clears them for all instances.
			EncoderWarnings = ConvolutionWarnings = NNotWritten = 0;
			for (int i = 0; i < NJump.Length; i++) NJump[i] = 0;
		}
		/// <summary>
		/// Returns counters for jumps in recorders register
		/// </summary>
		public static int[] Jumps { get { return NJump; } }

		/// <summary>
		/// Init buffer for procesing C5 data
		/// </summary>
		/// <param name="_EncoderData">Class containing angles and areas, offregister...</param>
		/// <param name="fswap">callback to get unfilled byte buffers for compressed data</param>
		/// <param name="tag"> channel tag</param>
		public void Init(C5RecordV2Descriptor mtype, EncoderData _EncoderData, double[][] areas, ProcessByteArray fswap, int tag, IBY71C5Process _process)
		{
			m_ConvId = mtype.getSourceID;
			m_mtype = mtype.RecordType;
			m_nfr = mtype.NFreq;
			m_maxnfr = mtype.MaxNFreq;
			m_fmask = mtype.m_FreqMask;
			m_WindowLength = (int)mtype.getTimeMarkerFactor;
			// Expected conv record type, compared against (rt & 0x80FF). For example, ConvId 3
			// gives 0x8003; only the low byte of the source id can match.
			m_RecId = (uint)(0x8000 + m_ConvId);
			// Scales the timing thresholds (the pan-callback interval and the encoder-gap limits)
			// for record types above 5.
			if (m_mtype > 5) m_FreqCf = 3.2150205761316872;

			if (_EncoderData != null)
			{
				m_HaveAngles = true;
				m_npMirror = _EncoderData.EncMirror;
				m_npPan = _EncoderData.EncPan;
				if (areas != null && areas.Length != 0)
				{
					m_initareas = (double[][])areas.Clone();
					// Builds one BitArray per pan index; the result is indexed as
					// m_Areas[xLastPan][xLastMirror].
					m_Areas = EncoderData.GetAngularMaskBits(_EncoderData, areas, LPBUF, 128, 192);
				}
			}
			m_swap = fswap;
			m_buffer = null;
			m_tag = tag;
			_process.Init(mtype, _EncoderData, tag);
			m_RecBuf = new UInt32[128];
			m_forPan = new UInt32[3];
			m_Compress = _process;
			qRunSect = false;
			m_Cntr = 0;
			NInpRec = NInpBuf = NOutRec = NOutBuf = 0;
			NZeroes = NLost = NAlien = NAlienEnc = NBrokenRec =
			NWrongPadding = NSpoiledPadding = NCorrectedPadding = NFilteredPoints = 0;
			NNotWritten = 0;
			NTilt = 0;
			SStat = default(SrcStat);
			SStat.Init();
			m_logerr = new CprLogErr();
			m_NoEncoder = new int[2];
			m_MaxNoEncoder = new int[2];
		}

		/// <summary>
		/// Sets callback to check pan angle for pre-defined points
		/// </summary>
		public void SetCheckPanAngle(CheckPanAngleCallback chk) { m_PanAngleCallback = chk; }


		/// <summary>
		/// Set padding data
		/// </summary>
		/// <param name="_paddingType">Padding type</param>
		/// <param name="_FrameSize">Frame size, quads, valid for FramePaddingType.Frame</param>
		/// <param name="_NPadding">Number of padding quads</param>
		public void SetPadding(FramePaddingType _paddingType, int _FrameSize, int _NPadding)
		{
			m_PaddingType = _paddingType;
			m_FrameSize = _FrameSize;
			m_NPaddingQuads = _NPadding;
		}

		/// <summary>
		/// Process one buffer of _count quads from _inpbuf
		/// </summary>
		unsafe public void ProcessBuffer(IWordMem _buf, UInt32 _count)
		{
			int ptr = 0;
			NInpBuf++;
			// _buf must actually be a PacketSample; any other IWordMem makes this cast throw.
			UInt32* inpBuf = (UInt32*)((PacketSample)_buf).GetIntPtrBuf();

			m_logerr.SetBuf(inpBuf, (int)_count);
			if (m_PaddingType != FramePaddingType.EndOfFrameV2) ProcessBuf1(inpBuf, 0, (int)_count);
			else
			{
				// Alternates a payload part and a padding part of each frame; m_PaddingPtr keeps
				// the position inside the frame across calls. Example with FrameSize 64, 4 padding
				// quads, count 100 and m_PaddingPtr 0: 60 payload words are processed, 4 padding
				// words are skipped (m_PaddingPtr wraps to 0), then 36 payload words end the
				// buffer with m_PaddingPtr 36.
				while (true)
				{
					int n = Math.Min((int)_count - ptr, (int)(m_FrameSize - m_NPaddingQuads - m_PaddingPtr));
					if (n > 0)
					{
						int ptrend = ptr + n;
						// Only the padding words that lie inside this buffer are checked; padding
						// that continues into the next buffer is skipped there without a check.
						int pe = Math.Min((int)_count - ptrend, m_NPaddingQuads);
						bool qBad = false;
						for (int i = 0; i < pe; i++)
						{
							UInt32 word = inpBuf[ptrend + i];
							if (word != 0 && word != SpecialWord) { NSpoiledPadding++; qBad = true; }
						}
						if (qBad) { NWrongPadding++; m_logerr.SetErr(6, ptrend); }

						ProcessBuf1(inpBuf, ptr, ptrend);

						ptr += n;
						m_PaddingPtr += n;
					}
					if (ptr == (int)_count) break;
					// If the previous call ended inside the padding, the payload length above is
					// not positive, so the loop goes straight here and skips the rest of the
					// padding.
					n = Math.Min((int)_count - ptr, (int)(m_FrameSize - m_PaddingPtr));
					ptr += n;
					m_PaddingPtr = (m_PaddingPtr + n) % m_FrameSize;
				}
			}
			m_logerr.CloseBuf();
		}

		/// <summary>
		/// Extracts, checks, and prepares C5-records in unmanaged buffer
		/// Padding data are already separated
		/// </summary>
		unsafe private void ProcessBuf1(UInt32* buf, int ptr, int _end)
		{
			// A nonzero m_Cntr at entry means a record begun in an earlier call is still missing
			// words, so assembly resumes without a new header.
			while (ptr < _end)
			{
				if (m_Cntr == 0)
				{
					UInt32 word = buf[ptr];
					// Header words have the sign bit set; bits 24..30 give the record length
					// including the header.
					if ((int)word < 0)
					{
						if (word == SpecialWord) // filler in x86 32 byte alignment
						{
							NNotWritten++;
							m_logerr.SetErr(7, ptr);
							ptr++;
							continue;
						}
						else
						{
							// Example: header top byte 0x85 gives a length of 5, so 4 more words
							// are expected.
							m_Cntr = ((int)(word >> 24) & 0x7F) - 1;
							ptr++;
							m_RecBuf[0] = word;
							m_RecPtr = 1;
						}
					}
					else // not a record
					{
						// Stray words seen before the first record are ignored without counting,
						// so the stream can start mid-record.
						if (NInpRec > 0)
						{
							if (word == 0) // zero (padding) word
							{
								NZeroes++;
								m_logerr.SetErr(0, ptr); // Error 0
							}
							else
							{
								NLost++;
								m_logerr.SetErr(1, ptr); // Error 1
							}
						}
						ptr++;
						continue;
					}
				}

				bool qBroken = false;
				while (m_Cntr > 0 && ptr < _end)
				{
					UInt32 word = buf[ptr];
					if ((int)word < 0) // in-frame header
					{
						NBrokenRec++;
						m_logerr.SetErr(4, ptr);
						// could be a priorly broken record: can't come too often
						m_Cntr = 0;
						qBroken = true;
						break; // restart with this word as a new header
					}
					m_RecBuf[m_RecPtr++] = word;
					ptr++;
					m_Cntr--;
				}
				if (qBroken) continue;
				// The record is incomplete at the end of the range; it continues on the next call.
				if (m_Cntr > 0) return;

				// A complete record must be followed by a header or by the end of the range;
				// otherwise it is dropped without TestJump, and the next word is counted as a zero
				// or lost word.
				if (ptr < _end && (int)buf[ptr] >= 0)
				{
					m_Cntr = 0;
					continue;
				}
				UInt32 h1 = m_RecBuf[0];
				TestJump((int)h1 & 0xFFFF, ptr);

				// The upper 16 bits give the record type: 0x834x marks an encoder, where low
				// nibble 0 is mirror and 1 is pan.
				UInt32 rt = h1 >> 16;
				if ((rt & 0xFFF0) == 0x8340) // encoder
				{
					switch (rt & 0x0F)
					{
						case 0: // mirror
							ProcMirror(); break;
						case 1: // pan
							ProcPan(); break;
						default: // asymmetry
							if (qRunSect) m_Compress.SaveRecord(m_RecBuf);
							break;
					}
				}
				else if ((rt & 0x80FF) == m_RecId) // conv
				{
					ProcConv(ptr);
				}
				else
				{
					if (qRunSect) m_Compress.SaveRecord(m_RecBuf);
					// Other records are passed through only while a section runs. A type whose
					// second nibble is not 5 counts as alien; type 0x55 with 1 in the top byte of
					// word 1 counts as tilt.
					if ((rt & 0xF0) != 0x50) // not a recoder
					{
						NAlien++; // alien
					}
					else if ((rt & 0xFF) == 0x55 && (int)m_RecBuf[1] >> 24 == 1)
					{
						NTilt++; // tilt
					}
				}
			}
		}

		/// <summary>
		/// Updates recorder index and counters for jamps in records
		/// </summary>
		private void TestJump(int ord, int ptr)
		{
			if (NInpRec > 0)
			{
				// The short cast makes the 16-bit order wrap: going from 0xFFFF to 0 gives delta
				// 1, which is not an error.
				short delta = (short)(ord - m_LastOrder);
				if (delta != 1)
				{
					m_logerr.SetErr(5, ptr);
					if (delta < 0) NJump[4]++;
					else if (delta == 0) NJump[0]++;
					else if (delta < 8) NJump[1]++;
					else if (delta < 64) NJump[2]++;
					else NJump[3]++;
				}
			}
			m_LastOrder = ord;
			NInpRec++;
		}
		/// <summary>
		/// Check and copies mirror encoder
		/// </summary>
		private void ProcMirror()
		{
			if (!m_HaveAngles) return;
			// The third word is shifted left by one, so the later difference wraps in 32 bits, and
			// halving it gives the raw tick gap of the 31-bit counter. A stored 0 means no
			// previous sample.
			int delta = (int)m_RecBuf[2] << 1;
			if (m_NoEncoder[0] != 0)
				m_MaxNoEncoder[0] = Math.Max(m_MaxNoEncoder[0], (delta - m_NoEncoder[0]) / 2);
			m_NoEncoder[0] = delta;
			// Sign-extends the low 24 bits of the position.
			int nxd = (int)m_RecBuf[1] << 8 >> 8;
			// Example: with npMirror 4096 and nxd 1024, 0.25*1024 gives 256; with nxd -1024, -256
			// & 0x3FF gives 768.
			int x = (int)Math.Round ((double)nxd / (double)m_npMirror * LPBUF) & 0x3FF;
			xLastMirror = x;
			TestAngles(true);
			if (qCurStat)
			{
				m_Compress.AddEncoder(m_RecBuf);
				NOutRec++;
			}
		}
		/// <summary>
		/// Check and copies pan encoder
		/// </summary>
		private void ProcPan()
		{
			if (!m_HaveAngles) return;
			int delta = (int)m_RecBuf[2] << 1;
			if (m_NoEncoder[1] != 0)
				m_MaxNoEncoder[1] = Math.Max(m_MaxNoEncoder[1], (delta - m_NoEncoder[1]) / 2);
			m_NoEncoder[1] = delta;
			int nxd = (int)m_RecBuf[1] << 8 >> 8;
			double panang = (double)nxd / (double)m_npPan;
			int xd = (int)Math.Round(panang * LPBUF) & 0x3FF;
			xLastPan = xd;
			lastPan = nxd;
			qLastPanWritten = true;
			// Calls back at most once per 1e6*m_FreqCf units of doubled time, passing the fraction
			// times 360.
			if (m_PanAngleCallback != null && ((m_RecBuf[2] - m_tLastPanTest) << 1) > (int)(1e6 * m_FreqCf))
			{
				m_tLastPanTest = m_RecBuf[2];
				m_PanAngleCallback(panang * 360.0);
			}
			TestAngles(false);
			if (qCurStat)
			{
				m_Compress.AddEncoder(m_RecBuf);
				NOutRec++;
			}
		}
		/// <summary>
		/// Copies conv record to the compressor if acceptable
		/// </summary>
		private void ProcConv(int ptr)
		{
			TestAngles(false);
			// qWasGood stays true if any TestAngles call since the previous conv record found the
			// angle inside the mask, including calls from encoder records.
			if (!qWasTest) qWasGood = qRunSect;
			if (qWasGood)
			{
				int np;
				bool qOk = m_Compress.AddConvolutions(m_RecBuf, out np, firstPt);
				if (!qOk)
				{
					NBrokenRec++;
					// Logs error 4 at every 16th word of the rejected record.
					for (int i = ptr - m_RecPtr; i < ptr; i += 16)
						m_logerr.SetErr(4, i);
					m_lastNP = 0;
				}
				else
				{
					// Passes the doubled time from the record's last word together with the
					// previous record's point count.
					SStat.AddTime((int)m_RecBuf[m_RecPtr - 1] << 1, m_lastNP);
					m_lastNP = np;
					// Base uses indices 0 and 0+Increment, signal uses 3 and 3+Increment (4 and 9
					// for type 7). The magnitude is sqrt(a²+b²)/32768; for example, 16384 and 0
					// give 0.5.
					int NSignal = 3;
					int NBase = 0;
					int Increment = 4;
					if (m_mtype == 7)
					{
						NSignal = 4;
						Increment = 5;
					}
					// xx is taken from the base index and xs from the signal index.
					double xx = Math.Sqrt((double)firstPt[NBase] * (double)firstPt[NBase] +
							(double)firstPt[NBase + Increment] * (double)firstPt[NBase + Increment]) / 32768.0;
					double xs = Math.Sqrt((double)firstPt[NSignal] * (double)firstPt[NSignal] +
							(double)firstPt[NSignal + Increment] * (double)firstPt[NSignal + Increment]) / 32768.0;
					MaxFHBase = Math.Max(MaxFHBase, xx);
					MaxFHSignal = Math.Max(MaxFHSignal, xs);
					NOutRec++;
				}
			}
			qWasGood = qWasTest = false;

			// The section closes after this conv record when the angle is outside the mask or the
			// compressor is full; a new buffer is swapped in only when something was written.
			if (qRunSect)
			{
				if (!qCurStat || m_Compress.IsFull())
				{
					int len = m_Compress.CloseSection();
					if (len > 0) m_buffer = m_swap(m_buffer, len);
					qRunSect = false;
				}
			}
		}
		/// <summary>
		/// Checks and modifies routupdate QRunSect, qLastPanWritten
		/// </summary>
		/// <param name="forcePan">If true, the false-region transition is due to init.Pan</param>
		unsafe private void TestAngles(bool forcePan)
		{
			qWasTest = true; // about to test, checked in tho begin of ProcConv
			if (m_Areas != null)
			{
				// xLastPan comes from the latest pan record; a null row means no area covers that
				// pan index.
				BitArray xpanAreas = m_Areas[xLastPan];
				if (xpanAreas == null) qCurStat = false;
				else qCurStat = xpanAreas[xLastMirror];
			}
			else qCurStat = true;
			if (qCurStat)
			{
				qWasGood = true;
				if (!qRunSect)
				{
					NOutBuf++;
					// The first section gets an empty buffer through m_swap(null, 0); later
					// buffers come from the swap when a section closes.
					if (m_buffer == null) m_buffer = m_swap(m_buffer, 0); // empty round buffer
					m_Compress.InitBuffer((byte*)m_buffer.GetIntPtrBuf(), m_buffer.SizeBytes);
					m_Compress.StartSection();
					qRunSect = true;
					// When a mirror record opens the section and a pan has already been seen, a
					// pan record of type 0x8341 is synthesized from the last pan value and the
					// current timestamp, so the section starts with both angles.
					if (forcePan && qLastPanWritten)
					{ // Generate pan register
						m_forPan[0] = 0x83410000;
						m_forPan[1] = (UInt32)(lastPan & 0x00FFFFFF);
						m_forPan[2] = m_RecBuf[2];
						m_Compress.AddEncoder(m_forPan);
					}
				}
			}
		}
		/// <summary>
		/// Ends possible ending section
		/// </summary>
		public void Close()
		{
			// Unlike ProcConv, this swaps the buffer even when the section length is 0.
			if (qRunSect)
			{
				int len = m_Compress.CloseSection();
				m_buffer = m_swap(m_buffer, len);
				qRunSect = false;
			}
		}


		/// <summary>
		/// Add "Warning," to Warnings
		/// </summary>
		static public string WMSG(bool b) { if (b) return "Warning,"; else return ""; }
		/// <summary>
		/// Print resulting statistics about extract
		/// </summary>
		public void PrintStatistics(System.IO.TextWriter _log)
		{
			_log.WriteLine(" Extract and Compress: ");
			_log.WriteLine(string.Format("  Input Buffers: {0}, Input Records: {1}", NInpBuf, NInpRec));
			_log.WriteLine(string.Format("  Output Buffers: {0}, Output Records: {1}", NOutBuf, NOutRec));
			if (NFilteredPoints != 0) _log.WriteLine(string.Format("  Points Filtered Out: {0}", NFilteredPoints));
			if (m_initareas != null)
			{
				string areastr = "";
				for (int i = 0; i <= m_initareas.GetUpperBound(0); i++)
					areastr += string.Format(" [{0:F4},{1:F4}]*[{2:F4},{3:F4}]",
						m_initareas[i][0], m_initareas[i][1], m_initareas[i][2], m_initareas[i][3]);
				_log.WriteLine("Initial areas:{0}", areastr);
			}
			if (NZeroes != 0) _log.WriteLine(string.Format("  Misplaced Zeroes: {0}", NZeroes)); // Error 0
			if (NNotWritten != 0) _log.WriteLine(string.Format(WMSG(NNotWritten > 0) + "  Not Written Words: {0}", NNotWritten)); // Error 7
			if (NLost != 0) _log.WriteLine(string.Format(WMSG(NLost > 0) + "  Misplaced non-headers: {0}", NLost)); // Error 1
			if (NBrokenRec != 0) _log.WriteLine(string.Format("  Broken Records: {0}", NBrokenRec)); // Error 4
			if (NAlien != 0) _log.WriteLine(string.Format(WMSG(NAlien > 0) + "  Non-registered: Sources: {0}, Encoders: {1}", NAlien, NAlienEnc));

			if (NSpoiledPadding != 0 || NWrongPadding != 0 || NCorrectedPadding != 0)
			{
				_log.WriteLine(string.Format("  Padding errors: {0} words, {1} blocks, {2} corrected blocks",
							NSpoiledPadding, NWrongPadding, NCorrectedPadding));
			}
			int nrerr = NJump[0] + NJump[1] + NJump[2] + NJump[3] + NJump[4];
			if (nrerr > 0) // Error 5
			{
				// More than 2 order errors adds a warning prefix and also increments the static
				// ConvolutionWarnings.
				_log.WriteLine(string.Format(WMSG(nrerr > 2) +
						"  Errors in Recoder order numbers (0:2-7:8-63:64-32K:neg): {0}:{1}:{2}:{3}:{4}",
						NJump[0], NJump[1], NJump[2], NJump[3], NJump[4]));
			}
			if (nrerr > 2) ConvolutionWarnings++;
			_log.WriteLine("For Combined Records:");
			SStat.PrintStatistics(_log, m_WindowLength);
			for (int i = 0; i < 2; i++)
			{
				// Gap limits are 8000 ticks for the mirror encoder (0) and 64000 for the pan
				// encoder (1), both scaled by m_FreqCf.
				double testvalue = (i == 0 ? 8000 : 64000) * m_FreqCf;
				bool qError = m_MaxNoEncoder[i] > testvalue;
				_log.WriteLine(WMSG(qError) + "For Encoder {0}: Maximal interval: {1} ticks", i, m_MaxNoEncoder[i]);
				if (qError) EncoderWarnings++;
			}
			m_logerr.SaveLog(_log);
			_log.WriteLine("Convolution statistics:");
			m_Compress.SaveStatistics(_log);
			_log.WriteLine("Tilt records: {0}", NTilt);
			_log.WriteLine("For FH: Max base={0:F0} un, Max signal={1:F2} un", MaxFHBase, MaxFHSignal);
			if (MaxFHBase < MinBase) _log.WriteLine("Warning, low base signal");
			// Channels whose tag modulo 100 is 4 are checked for a low signal; all others are
			// checked for a signal above MaxXTalk.
			if (m_tag % 100 == 4)
			{
				if (MaxFHSignal < MinSignal) _log.WriteLine("Warning, low input signal");
			}
			else
			{
				if (MaxFHSignal > MaxXTalk) _log.WriteLine("Warning, high crosstalk signal");
			}
		}
	}
}
