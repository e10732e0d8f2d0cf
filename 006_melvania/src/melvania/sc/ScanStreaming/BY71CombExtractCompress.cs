/*
 * Turns a word stream of fixed-length combined records, each marked by a header word, into
 * compressed sections, and writes typed record files through Win32 calls. ProcessBuffer removes
 * end-of-frame padding and passes the data runs to ProcessBuf1. ProcessBuf1 resynchronises on
 * headers, keeps records that are split across buffers in m_RecBuf, and sends each whole record
 * body to ProcessRecord. ProcessRecord decodes the time, encoder and convolution words, and opens
 * or closes sections on the IBY71Processor based on fullness and the angular mask. Init must run
 * before ProcessBuffer, and Close ends the open section. RecFile writes blocks prefixed with a
 * type and a length.
 */
using System;
using System.IO;
using System.Collections;
using System.Linq;
using melvania.lib;
using melvania.lib.StreamFormats;


namespace melvania.sc.ScanStreaming
{
//----------------------------------------
  public class BY71CombExtractCompress : BYxxExtractCompress
//-----------------------------------------
  {
    /// <summary>
    /// Accepted as a padding value, and counted as not written when it appears where a header is
    /// expected. Its high bit is set, so it would pass the sign test for headers; every such test
    /// excludes it explicitly.
    /// </summary>
    public const uint SpecialWord = 0x81FF0000;
    const int LPBUF = 1024;
    /// <summary>
    /// Static, so it is shared by all instances and zeroed by each constructor. AddOrdJump picks
    /// the index.
    /// </summary>
    static int[] NJump = new int[5];          // 0-exact match, 1 - interval 2-7, 2 - interval 8-63, 3 - interval 64- , 4 - negative
    /// <summary>
    /// Static counters that PrintStatistics increments and the constructor resets, so they add up
    /// across instances created afterwards.
    /// </summary>
    public static int EncoderWarnings = 0;
    public static int ConvolutionWarnings = 0;

    int m_id;            // id in data frame format (0-15)
    int m_mtype;        // BY71 msg type
    int m_nfr;           // No of frequencies per BY71 type (1-2)
    uint m_fmask;       // bit mask for msg, bit i = 1 if recbuf[6i] is valid msg with respective freq.
    int m_maxnfr;       // maximal No of frequencies in the world
    int m_RecLen;        // Combined record length in DWORDs
    int m_EncTimeCoeff;  // multiplicative coefficient to encoder time
    int m_ww;              // Compression timemarker word

    /// <summary>
    /// The upper 16 bits of every accepted header word. Built in Init from the record length and
    /// the source id.
    /// </summary>
    ushort m_RecId;
    /// <summary>
    /// Holds the body of a record that is split across buffers. It has 20 words, so RecordLength -
    /// 1 must not exceed 20.
    /// </summary>
    uint[] m_RecBuf;      
    int m_RecPtr = 0;
    int m_tag;           // tag to be written into S
    /// <summary>
    /// Used as counts per full turn: CheckMask divides by it, and the pan callback scales by 360
    /// over it.
    /// </summary>
    int m_npMirror;
    int m_npPan;
    /// <summary>
    /// One entry for each of the 1024 pan bins, each indexed by mirror bin. A null entry rejects
    /// every mirror angle for that pan bin.
    /// </summary>
    BitArray[] m_Areas;
    int m_axr;
    double[][] m_initareas;
    ProcessByteArray m_swap;
    /// <summary>
    /// Null until the first section starts. After that it is replaced by m_swap each time a section
    /// closes.
    /// </summary>
    PacketSample m_buffer = null;
    CheckPanAngleCallback m_PanAngleCallback = null;

    FramePaddingType m_PaddingType = FramePaddingType.None;
    /// <summary>
    /// Frame length and trailing padding words per frame, in 32-bit words. m_PaddingPtr is the
    /// position within the current frame and carries over between buffers.
    /// </summary>
    int m_FrameSize = 0;
    int m_NPaddingQuads = 0;
    int m_PaddingPtr = 0;

    /// <summary>
    /// Words still missing from a split record. While it is above 0, ProcessBuf1 completes that
    /// record before anything else.
    /// </summary>
    int m_Cntr;
    uint m_LastOrder = 0;
    IBY71Processor m_Compress;
    // status parameters
    bool m_RunSect;
    /// <summary>
    /// Index 0 is the mirror encoder and index 1 the pan encoder. These are the current run and the
    /// longest run of records without a reading.
    /// </summary>
    int[] m_NoEncoder;
    int[] m_MaxNoEncoder;

    CprLogErr m_logerr;

    // statistics
    int NInpRec = 0;
    int NInpBuf = 0;
    int NOutRec = 0;
    int NOutBuf = 0;
    int NZeroes = 0;
    int NLost = 0;
    int NAlien = 0;
    int NAlienEnc = 0;
    int NBrokenRec = 0;
    int NWrongPadding = 0;
    int NSpoiledPadding = 0;
    int NCorrectedPadding = 0;
    int NFilteredPoints = 0;
    public static int NNotWritten = 0;

    SrcStat SStat;

    //==methods==================================================

    public BY71CombExtractCompress()
    {
      // Resets the statics shared by all instances, not just this one's counters.
      EncoderWarnings = 0;
      ConvolutionWarnings = 0;
      NNotWritten = 0;

      for (int i = 0; i < NJump.Length; i++)
        NJump[i] = 0;
    }

  //-------------------------------------
    public static int[] Jumps
  //-------------------------------------
    { get { return NJump; } }  // 0-exact match, 1 - interval 2-7, 2 - interval 8-63, 3 - interval 64- , 4 - negative

    //--------------------------------------------------
    public void Init(CombinedRecordV2Descriptor mtype, EncoderData _EncoderData, double[][] areas,
                     ProcessByteArray fswap, int tag, IBY71Processor _process)
    //--------------------------------------------------
    {
      m_id = mtype.getSourceID;
      m_mtype = mtype.RecordType;
      m_nfr = mtype.NFreq;
      m_maxnfr = mtype.MaxNFreq;
      m_fmask = mtype.m_FreqMask;
      m_RecLen = mtype.RecordLength;

      // Encoder time bytes are multiplied by this factor and then capped at m_ww.
      m_EncTimeCoeff = 8;
      m_ww = (int) mtype.getTimeMarkerFactor;

      // The high bit makes headers negative as int. Example: record length 10 and id 3 give 32768
      // + 2560 + 3 = 0x8A03, so headers look like 0x8A03xxxx, with the order number in the low 16
      // bits.
      m_RecId = (ushort)(32768 + (m_RecLen << 8) + m_id);

      m_npMirror = _EncoderData.EncMirror;
      m_npPan = _EncoderData.EncPan;

      m_axr = (int)Math.Round(_EncoderData.AXR/32768.0*LPBUF);

      // With no areas given, the mask is not built here. While m_Areas is null, ProcessRecord
      // treats every record as qualifying.
      if (areas != null && areas.Length > 0)
      {
        // Clone copies only the outer array. This copy is read only by PrintStatistics.
        m_initareas = (double[][])areas.Clone();
        m_Areas = EncoderData.GetAngularMaskBits(_EncoderData, areas, LPBUF, 64, 192);
      }

      m_swap = fswap;
      m_buffer = null;
      m_tag = tag;

      m_RecBuf = new uint[20];

      m_Compress = _process;

      // The first qualifying record opens the first section.
      m_RunSect = false;

      m_Cntr = 0;

      // statistics
      NInpRec = NInpBuf = NOutBuf = NOutRec = 0;
      NZeroes = NLost = NAlien = NAlienEnc = NBrokenRec = 0;
      NWrongPadding = NSpoiledPadding = NCorrectedPadding = 0;
      NNotWritten = 0;
      NFilteredPoints = 0;

      SStat = new SrcStat();
      SStat.Init();

      m_NoEncoder = new int[2];
      m_MaxNoEncoder = new int[2];

      m_logerr = new CprLogErr();
    }

    //-------------------------------
    public void SetCheckPanAngle(CheckPanAngleCallback chk)
    //-------------------------------
    {
      // ProcessRecord calls this with the pan angle in degrees, at most once per 1001 input
      // records.
      m_PanAngleCallback = chk;
    }

    //-------------------------------
    public void SetPadding(FramePaddingType _paddingType, int _FrameSize, int _NPadding)
    //-------------------------------
    {
      // Only EndOfFrameV2 changes how ProcessBuffer works. With any other type, the whole buffer
      // is treated as data.
      m_PaddingType = _paddingType;
      m_FrameSize = _FrameSize;
      m_NPaddingQuads = _NPadding;
    }

    //----10 August 2007 -------------------------
    unsafe public void ProcessBuffer(IWordMem _buf, uint _count)
    //-------------------------------
    {
      NInpBuf++;

      int i = 0;
      // The buffer must be a PacketSample, or this cast throws.
      uint* pinp = (uint*)((PacketSample)_buf).GetIntPtrBuf();

      // Errors logged until CloseBuf carry positions within this buffer.
      m_logerr.SetBuf(pinp, (int)_count);

      // Example: frame 256, padding 4, m_PaddingPtr 0, count 300. Words 0..251 are data, 252..255
      // are checked padding and skipped, and 256..299 are data of the next frame, which leaves
      // m_PaddingPtr at 44.
      if (m_PaddingType == FramePaddingType.EndOfFrameV2)
      {
        while (true)
        {
          // Data words left in the current frame, limited by what remains in the buffer. It is 0
          // or less while the pointer is inside the padding.
          int n = Math.Min((int)_count - i, m_FrameSize - m_NPaddingQuads - m_PaddingPtr);
          if (n > 0)
          {
            int npos = i + n;
            // Only padding words inside this buffer are checked. Padding that continues into the
            // next buffer is skipped there without a check.
            int npos1 = Math.Min((int)_count - npos, m_NPaddingQuads);
            bool wrongpadding = false;
            for (int j = 0; j < npos1; j++)
            {
              uint val = pinp[npos + j];
              if (val != 0x00000000 && val != SpecialWord)
              {
                NSpoiledPadding++;
                wrongpadding = true;
              }
            }

            if (wrongpadding)
            {
              NWrongPadding++;
              m_logerr.SetErr(6, npos);
            }

            // The data run ends just before the padding, so a record split by padding continues in
            // the next data run through m_Cntr.
            ProcessBuf1(pinp, i, npos);
            i += n;
            m_PaddingPtr += n;
          }

          if (i == _count)
            break;

          // Skips the padding, or whatever part of it is in this buffer.
          n = Math.Min((int)_count - i, m_FrameSize - m_PaddingPtr);
          i += n;
          // Wraps to 0 at the start of the next frame.
          m_PaddingPtr = (int)((m_PaddingPtr + (uint)n) % m_FrameSize);
        }
      }
      else
        ProcessBuf1(pinp, 0, (int)_count);

      // Ends the buffer scope that SetBuf opened for the error log.
      m_logerr.CloseBuf();
    }

    //-------------------------------
    unsafe private void ProcessBuf1(uint *buf, int ptr, int _end)
    //-------------------------------
    {
      // finish record
      if (m_Cntr > 0)
      {
        // Remembered so that, if the record turns out to be broken, the rescan starts where this
        // buffer's part began.
        int inbeg = ptr;
        while (m_Cntr > 0 && ptr < _end)         // up to the end of combined record
        {
          m_RecBuf[m_RecPtr++] = buf[ptr++];         // read the rest of combined record
          m_Cntr--;
        }

        // The buffer ended before the record was complete. The rest arrives in the next buffer.
        if (m_Cntr > 0)
          return;

        // check whether record is moved
        uint cmd = ((uint)m_RecId << 16);
        // If the buffer ends right after the record, the next word can't be seen. The default
        // value looks like a valid header, so the record is accepted.
        if (ptr < _end)
          cmd = buf[ptr];
        // A non-negative value or SpecialWord cannot be a header. The carried record is then
        // dropped as broken and scanning resumes.
        if ((int)cmd >= 0 || cmd == SpecialWord)
          ptr = CorrRecordE(cmd, buf, inbeg, _end);
        else
          fixed (uint* rec = m_RecBuf) { ProcessRecord(rec); }

        // Ensures the loop below starts fresh whichever branch ran.
        m_Cntr = 0;
      }

      // Each pass consumes one header and either processes, carries or discards the record after
      // it.
      while (ptr < _end)
      {
        uint cmd = (buf[ptr++]);
        // Skips to the next word with this header, classifying each word skipped.
        if ((ushort)(cmd >> 16) != m_RecId)
        {
          ptr = CorrRecordS(cmd, buf, ptr, _end);
          continue;
        }
        // header is correct

        if (NInpRec > 0 && (short) (cmd - m_LastOrder) != 1)
        {
          // Only the low 16 bits can differ, so the short cast takes their difference and handles
          // wraparound. For example, 0x8A03FFFF followed by 0x8A030000 gives 1, which is in order.
          m_logerr.SetErr(5, ptr);
          AddOrdJump((short)(cmd - m_LastOrder));
        }
        // Updated even after a jump, so the next check compares against this header.
        m_LastOrder = cmd;

        // ptr is just past the header. The body is RecLen - 1 words, so rptr is the index of the
        // next record's header.
        int rptr = ptr + m_RecLen - 1;

        uint lastword = ((uint)m_RecId << 16);
        if (rptr < _end)
          lastword = buf[rptr];

        // The word after the body must look like a header, or this record is discarded.
        if ((int)lastword >= 0 || lastword == SpecialWord)
        {
          ptr = CorrRecordE(lastword, buf, ptr, _end);
          continue;
        }

        // When rptr equals _end, the body ends exactly at the buffer end and is processed straight
        // from the input.
        if (rptr <= _end)
        {
          ProcessRecord(buf + ptr);
          ptr = rptr;
        }
        else
        {
          // Copies the partial body and records how many words are still missing.
          for (int i = ptr; i < _end; i++)
            m_RecBuf[i - ptr] = buf[i];

          m_RecPtr = _end - ptr;
          m_Cntr = rptr - _end;
          break;
        }
      }
    }

    //-------------------------------
    unsafe private int CorrRecordS(uint cmd, uint* buf, int ptr, int _end)
    //-------------------------------
    {
      while (true)
      {
        // Words skipped before the first record is processed are not counted.
        if (NInpRec > 0)
        {
          if (cmd == 0)
          {
            m_logerr.SetErr(0, ptr);
            NZeroes++;
          }
          else if ((int)cmd > 0)
          {
            m_logerr.SetErr(1, ptr);
            NLost++;
          }
          else if(cmd == SpecialWord)
          {
            m_logerr.SetErr(7, ptr);
            NNotWritten++;
          }
          else
          {
            // Bits 16..23 of the header word. The low bit is ignored, so both 0x40 and 0x41 count
            // as encoder headers.
            int type2 = (int)(cmd >> 16) & 0x00ff;
            if ((type2 & (~0x1)) == 0x40)
            {
              m_logerr.SetErr(3, ptr);  // recorder header with encoder id
              NAlienEnc++;
            }
            else
            {
              NAlien++;
              m_logerr.SetErr(2, ptr);
            }
          }
        }

        // Stops on a matching header without consuming it, so the caller reads it as cmd.
        if (ptr >= _end || (ushort)(buf[ptr] >> 16) == m_RecId)
          return ptr;

        cmd = buf[ptr++];
      }
    }

    //-------------------------------
    unsafe private int CorrRecordE(uint cmd, uint* buf, int ptr, int _end)
    //-------------------------------
    {
      // The record being checked is counted as broken in every case. The cmd argument is not used.
      NBrokenRec++;
      m_logerr.SetErr(4, ptr);

      // If the next word is already a header, nothing else is skipped.
      if (ptr >= _end || (ushort)(buf[ptr] >> 16) == m_RecId)
        return ptr;

      cmd = (buf[ptr++]);
      return CorrRecordS(cmd, buf, ptr, _end);
    }

    //-------------------------------
    private void AddOrdJump(Int16 du)
    //-------------------------------
    {
      // A difference of 1 never reaches here. Buckets: 0 means a repeated number, 2..7, 8..63, 64
      // and above, and negative.
      if (du < 0)
        NJump[4]++;
      else if (du == 0)
        NJump[0]++;
      else if (du >= 64)
        NJump[3]++;
      else if (du >= 8)
        NJump[2]++;
      else
        NJump[1]++;
    }

    //-------------------------------
    unsafe private void ProcessRecord(uint* buf)
    //-------------------------------
    {
      // buf points just past the header. Counting back from the end of the body, the words are
      // time, pan, then mirror.
      int ilen = m_RecLen - 1;            // Index of length word
      // Shifting left drops bit 31 of the time word. Example: 0x80000005 becomes 10, and the later
      // unsigned shift back gives 5.
      int p1 = (int)buf[ilen - 1] << 1;   // angle swing  (<<1 = +time into compressor)
      SStat.AddTime(p1, 1);

      NInpRec++;

      int p2 = (int)buf[ilen - 2];               // Auxilary encoder(Pan)
      int p3 = (int)buf[ilen - 3];               // main encoder (mirror)

      // The top byte is the time count, and the low 24 bits are the position, sign-extended.
      // Example: 0x03FFFFFE gives ct 3 and cp -2. A time count of 127 means there is no reading.
      int ct2 = p2 >> 24;
      int cp2 = p2 << 8 >> 8;
      int ct3 = p3 >> 24;
      int cp3 = p3 << 8 >> 8;

      // Only a fresh pan reading updates lastPan. The last pan value is used for the mask and for
      // writing until the next reading.
      if (ct2 != 127)
      {
        lastPan = cp2;
        qLastPanWritten = false;
        // The unsigned difference stays positive through int wraparound. Since _lastNRec starts at
        // 0, the first callback happens at record 1001.
        if (m_PanAngleCallback != null && (uint)(NInpRec - _lastNRec) > 1000u)
        {
          // Example: with m_npPan 1000000 and cp2 250000, this gives 90 degrees.
          double cpan = Convert.ToDouble(cp2) * 360.0 / m_npPan;
          _lastNRec = NInpRec;
          m_PanAngleCallback(cpan);
        }
      }

      // Without a mirror reading the mask cannot be checked, so the record keeps the current
      // section state.
      bool qok = m_RunSect;
      if (m_Areas != null)
      {
        if (ct3 != 127)
          qok = CheckMask(lastPan, cp3);
      }
      else
        qok = true;

      if (m_RunSect)
      {
        // A full compressor ends the section before this record, and the record then starts a new
        // one.
        if (m_Compress.IsFull())
        {
          // close section
          int olen = m_Compress.CloseSection();
          // The delegate receives the filled buffer and its output length, and returns the buffer
          // to use next.
          m_buffer = m_swap(m_buffer, olen);
          m_RunSect = false;
        }
      }

      // next section
      if (!m_RunSect)
      {
        // A section starts only on a record that passes the mask.
        if (qok)
        {
          NOutBuf++;
          // new buffer
          if (m_buffer == null)
            m_buffer = m_swap(m_buffer, 0);

          // Every section starts at the beginning of the current buffer.
          m_Compress.InitBuffer((byte*)m_buffer.GetIntPtrBuf(), m_buffer.SizeBytes);

          m_Compress.StartSection(m_tag, m_nfr, 2, m_npMirror, m_npPan, m_ww);
          m_Compress.SetSectionType(m_mtype);

          m_RunSect = true;
          qLastPanWritten = false;
        }
      }

      // combined record
      if (m_RunSect)
      {
        // The record is counted as output, and its time, without the bit dropped above, is the
        // first value added to the section.
        NOutRec++;

        // pass the time
        m_Compress.AddTime((int)((uint)p1 >> 1));

        // convolutions

        int cntr = 0;
        // m_mtype chooses which words hold each convolution pair, and m_fmask chooses which
        // frequencies are present. Slot numbers from cntr are consecutive over the enabled ones
        // only. Other types add no convolution.
        switch (m_mtype)
        {
          case 0:
            // The low byte of each word is cleared, and fixed values complete the call.
            if ((m_fmask & 0x0001) != 0)
              m_Compress.AddConvolution(cntr++, (int)*(buf + 3) & ~0xff, (int)*(buf + 2) & ~0xff, 327680000, 0);

            // The low bytes of words 1 and 3 are joined into a 16-bit value, then shifted left by
            // 15. Example: 0x34 and 0x12 give 0x1234 << 15. Words 0 and 2 are handled the same
            // way.
            if ((m_fmask & 0x0002) != 0)
              m_Compress.AddConvolution(cntr, (int)*(buf + 1) & ~0xff, (int)*(buf) & ~0xff,
                                            (((int)*(buf + 1) & 0xff) | (((int)*(buf + 3) & 0xff) << 8)) << 15,
                                            (((int)*(buf) & 0xff) | (((int)*(buf + 2) & 0xff) << 8)) << 15);

            break;
          case 1:
            for(int i=0;i<2;i++)
              if ((m_fmask & (1UL << i)) != 0)
              {
                // Frequency i uses words 3i..3i+2. The third word holds bits for both calls: its
                // high half (bits 16..30) goes to the first call, and its low half (bits 0..14) is
                // shifted up for the second.
                int shift = i * 6 / 2;
                m_Compress.AddConvolution(cntr++, (int)(buf[shift + 1] & (~0xffUL)), (int)(buf[shift + 0] & (~0xffUL)),
                                         (((int)buf[shift + 1] & 0xff) << 8) | ((int)buf[shift + 2] & 0x7fff0000),
                                         (((int)buf[shift + 0] & 0xff) << 8) | ((int)buf[shift + 2] & 0x7fff) << 16);
              }
            break;
          case 2:
            {
              // Enabled frequencies are packed: each one uses the next four words, and skipped
              // mask bits use no words.
              int rind = 0;
              for (int i = 0; i < 4; i++)
              {
                if ((m_fmask & (1UL << i)) != 0)
                {
                  m_Compress.AddConvolution(cntr++, (int)(buf[rind + 1]) & (~0xff), (int)(buf[rind]) & (~0xff),
                                          (int)(buf[rind + 3]) & (~0xff), (int)(buf[rind + 2]) & (~0xff));
                  rind += 4;
                }
              }
            }
            break;
          case 4:
            // Mask bits are added in the order 0, 2, 1. Bit 1 comes last and uses the same packing
            // as in type 0.
            if ((m_fmask & 0x0001) != 0)
              m_Compress.AddConvolution(cntr++, (int)*(buf + 3) & ~0xff, (int)*(buf + 2) & ~0xff, 327680000, 0);

            if ((m_fmask & 0x0004) != 0)
              m_Compress.AddConvolution(cntr++, (int)*(buf + 5) & ~0xff, (int)*(buf + 4) & ~0xff, 327680000, 0);

            if ((m_fmask & 0x0002) != 0)
              m_Compress.AddConvolution(cntr, (int)*(buf + 1) & ~0xff, (int)*(buf) & ~0xff,
                                            (((int)*(buf + 1) & 0xff) | (((int)*(buf + 3) & 0xff) << 8)) << 15,
                                            (((int)*(buf) & 0xff) | (((int)*(buf + 2) & 0xff) << 8)) << 15);

            break;
          default: break;
        }


        // encoders
        if (ct3 != 127)
        {
          // Example: ct3 5 gives 40, unless m_ww is smaller.
          ct3 = Math.Min(m_ww, ct3 * m_EncTimeCoeff);
          m_Compress.AddEncoder(0, ct3, cp3);
          m_NoEncoder[0] = 0;
        }
        else
        {
          // Tracks the longest run without a reading. PrintStatistics warns above 1000.
          m_NoEncoder[0]++;
          m_MaxNoEncoder[0] = Math.Max(m_MaxNoEncoder[0], m_NoEncoder[0]);
          m_Compress.AddEmptyEncoder(0);
        }

        // The last known nonzero pan is written once per section, even without a fresh reading. In
        // that case ct2 is 127, which gives 1016, capped at m_ww.
        if (ct2 != 127 || (lastPan != 0 && !qLastPanWritten))
        {
          ct2 = Math.Min(m_ww, ct2 * m_EncTimeCoeff);
          m_Compress.AddEncoder(1, ct2, lastPan);
          qLastPanWritten = true;
          m_NoEncoder[1] = 0;
        }
        else
        {
          m_NoEncoder[1]++;
          m_MaxNoEncoder[1] = Math.Max(m_MaxNoEncoder[1], m_NoEncoder[1]); ;
          m_Compress.AddEmptyEncoder(1);
        }

        // A record that fails the mask is still written, and then it closes the section.
        if (!qok)
        {
          int olen = m_Compress.CloseSection();
          m_buffer = m_swap(m_buffer, olen);
          m_RunSect = false;
        }
      }
      else
        NFilteredPoints++; 
    }

    //-------------------------------
    public void Close()
    //-------------------------------
    {
      // Needed after the last buffer, or the open section is never handed to m_swap.
      if (m_RunSect)
        {
          int olen = m_Compress.CloseSection();
          m_buffer = m_swap(m_buffer, olen);
          m_RunSect = false;
        }
    }

    //-------------------------------
    private bool CheckMask(int cpan, int cmirr)
    //-------------------------------
    {
      // Maps counts per turn to 1024 bins. Example: with m_npPan 1000000, a pan of 250000 falls in
      // bin 256. The mask keeps the index in 0..1023 whatever the sign.
      int ixpan = (int)(Convert.ToDouble(cpan) / m_npPan * 1024.0) & (1023);  //  0 .. 2000000 => 0..1023

      if (m_Areas[ixpan] == null)
        return false;

      int ixmirr = (int)(Convert.ToDouble(cmirr) / m_npMirror * 1024.0) & (1023);   // 0...2000000 => 0..1023
      return m_Areas[ixpan][ixmirr];
    }

    //------------------------------------------
    public static string WMSG(bool b)
    //------------------------------------------
    { return (b) ? "Warning," : ""; }


    // status variables
    int lastPan;
    bool qLastPanWritten;
    Int32 _lastNRec;

    //-------------------------------
    public void PrintStatistics(TextWriter _log)
    //-------------------------------
    {
      _log.WriteLine(" Extract and Compress: ");

      _log.WriteLine(String.Format("  Input Buffers: {0}, Input Records: {1}", NInpBuf, NInpRec));
      _log.WriteLine(String.Format("  Output Buffers: {0}, Output Records: {1}", NOutBuf, NOutRec));

      if (NFilteredPoints != 0)
        _log.WriteLine(String.Format("  Points Filtered Out: {0}", NFilteredPoints));

      if(m_initareas != null)
      {
        string s = "";
        // Area bounds are in units of 2^32 per turn. Example: 2^30 prints as 90.0000.
        double conv = 360.0/Math.Pow(2.0, 32.0);
        for(int i=0;i <= m_initareas.GetUpperBound(0); i++)
          s += String.Format(" [{0:F4},{1:F4}]*[{2:F4},{3:F4}]", m_initareas[i][0]*conv, m_initareas[i][1]*conv,  
                                                                m_initareas[i][2]*conv, m_initareas[i][3]*conv);
        _log.WriteLine("Initial areas:{0}", s);
      }

      if(NZeroes != 0)
        _log.WriteLine(String.Format("  Misplaced Zeroes: {0}", NZeroes));

      // WMSG adds a "Warning," prefix. Since the value is not 0 here, the prefix appears when it
      // is positive.
      if (NNotWritten != 0)
        _log.WriteLine(String.Format(WMSG(NNotWritten > 0) + "  Not Written Words: {0}", NNotWritten));

      if(NLost != 0)
        _log.WriteLine(String.Format(WMSG(NLost > 0) + "  Misplaced non-headers: {0}", NLost));

      if(NBrokenRec != 0)
        _log.WriteLine(String.Format("  Broken Records: {0}", NBrokenRec));

      if (NAlien != 0)
        _log.WriteLine(String.Format(WMSG(NAlien > 0) + "  Non-registered: Sources: {0}, Encoders: {1}", NAlien, NAlienEnc));

      if (NSpoiledPadding != 0 || NWrongPadding != 0 || NCorrectedPadding != 0)
        _log.WriteLine(String.Format("  Padding errors: {0} words, {1} blocks, {2} corrected blocks", NSpoiledPadding, NWrongPadding, NCorrectedPadding));



      // Counts every out-of-order header. More than 2 raises the shared warning counter.
      int ntot = NJump[0] + NJump[1] + NJump[2] + NJump[3] + NJump[4];
      if (ntot > 0)
        _log.WriteLine(String.Format(WMSG(ntot > 2) + "  Errors in Recoder order numbers (0:2-7:8-63:64-32K:neg): {0}:{1}:{2}:{3}:{4}",
                          NJump[0], NJump[1], NJump[2], NJump[3], NJump[4]));
      if (ntot > 2)
        ConvolutionWarnings++;

      _log.WriteLine("For Combined Records:");
      // m_ww is passed because section times are scaled against it.
      SStat.PrintStatistics(_log, m_ww);

      for (int i = 0; i < 2; i++)
      {
        // Each encoder whose longest run without a reading exceeds 1000 records adds one warning.
        _log.WriteLine(WMSG(m_MaxNoEncoder[i] > 1000) + "For Encoder {0}: Maximal interval: {1} samples", i, m_MaxNoEncoder[i]);
        if (m_MaxNoEncoder[i] > 1000)
          EncoderWarnings++;
      }

      // print log err
      m_logerr.SaveLog(_log);
    }

  }

//---------------------------------------
 public class RecFile
//---------------------------------------
  {
    // Constants
    public const uint chunk = 1179648;
    // access flags;
    public const uint GENERIC_READ = (0x80000000);
    public const uint GENERIC_WRITE = (0x40000000);
    // share flags;
    public const uint FILE_SHARE_READ = 0x00000001;
    public const uint FILE_SHARE_WRITE = 0x00000002;
    public const uint FILE_SHARE_DELETE = 0x00000004;
    // creation disposition flags
    public const uint CREATE_NEW = 1;
    public const uint CREATE_ALWAYS = 2;
    public const uint OPEN_EXISTING = 3;
    public const uint OPEN_ALWAYS = 4;
    public const uint TRUNCATE_EXISTING = 5;
    // file attributes
    public const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;
    public const uint FILE_FLAG_OVERLAPPED = 0x40000000;

    // Routines
    [System.Runtime.InteropServices.DllImport("Kernel32.dll", SetLastError = true)]
    public extern static IntPtr CreateFile(string lpFileName, UInt32 dwDesiredAccess, UInt32 dwShareMode,
                                           IntPtr lpSecurityAttributes, UInt32 dwCreationDisposition,
                                           uint dwFlagsAndAttributes, IntPtr hTemplateFile);
    [System.Runtime.InteropServices.DllImport("Kernel32.dll", SetLastError = true)]
    public extern static int CloseHandle(IntPtr h);
    [System.Runtime.InteropServices.DllImport("Kernel32.dll", SetLastError = true)]
    public extern static int WriteFile(IntPtr hFile, IntPtr buf, UInt32 len, ref UInt32 done, IntPtr over);
    [System.Runtime.InteropServices.DllImport("Kernel32.dll", EntryPoint = "WriteFile", SetLastError = true)]
    public extern static int WriteFileStr(IntPtr hFile, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string buf,
                                          UInt32 len, ref UInt32 done, IntPtr over);
    [System.Runtime.InteropServices.DllImport("Kernel32.dll", SetLastError = true)]
    public extern static int FlushFileBuffers(IntPtr hFile);

    // Attributes
    public IntPtr fh = (IntPtr)(-1);

    // Methods

    //-----------------------------
    public RecFile(string path) // Constructor
    //-----------------------------
    {
      // CREATE_ALWAYS truncates an existing file. Other processes may read it but not write it.
      fh = CreateFile(path, GENERIC_WRITE, FILE_SHARE_READ, IntPtr.Zero, CREATE_ALWAYS, FILE_ATTRIBUTE_NORMAL, IntPtr.Zero);
      // -1 is the invalid-handle value that CreateFile returns on failure.
      if (fh == (IntPtr)(-1))
        throw new IOException("Can't create rec file: " + path);
    }

    //-----------------------------
    ~RecFile() // Destructor
    //-----------------------------
    {
      // The finalizer closes a handle that was never closed, without flushing it.
      if (fh != (IntPtr)(-1))
        CloseHandle(fh);
    }

    //-----------------------------
    public bool Closed() // return if file has been closed
    //-----------------------------
    {
      return (fh == (IntPtr)(-1));
    }

    //-----------------------------
    public void Close()
    //-----------------------------
    {
      // Flushes before closing. The handle is marked closed only if CloseHandle succeeds.
      FlushFileBuffers(fh);
      int rslt = CloseHandle(fh);
      if (rslt != 0)
        fh = ((IntPtr)(-1));
    }

    //-----------------------------
    public unsafe void WriteInt(int v)
    //-----------------------------
    {
      uint done = 0;
      // Writes the 4 bytes of v in machine byte order.
      CheckWrite(WriteFile(fh, (IntPtr)(&v), 4, ref done, IntPtr.Zero));
    }

    //-----------------------------
    public void CheckWrite(int r)
    //-----------------------------
    {
      // A zero return is a Win32 failure. The error code is taken from the last error that the
      // DllImport keeps.
      if (r == 0)
        throw new IOException(String.Format("Error writing rec file, code - {0}", System.Runtime.InteropServices.Marshal.GetLastWin32Error()));
    }

    //-----------------------------
    private void WriteHeader(RecType ty, int len) // write Global Object Len Header ty=object, group=Source
    //-----------------------------
    { WriteInt((int)ty); WriteInt(len); }

    //-----------------------------
    public void Add(RecType ty, IntPtr data, int len) // add length long obect stored at pointer data
    //-----------------------------
    {
      // Each block is an 8-byte header of type and length, followed by len bytes.
      WriteHeader(ty, len);
      AddRaw(data, len);
    }

    //-----------------------------
    public void AddRaw(IntPtr data, int len) // write just the block length long object pointed by Data
    //-----------------------------
    {
      UInt32 ulen = (UInt32)len;
      UInt32 i = 0;
      while (i < ulen)
      {
        // Writes at most chunk bytes per call. Example: 3000000 bytes go out as 1179648, 1179648
        // and 640704.
        UInt32 todo = ulen - i; if (todo > chunk) todo = chunk;   // write too chunks at time
        UInt32 done = 0;
        CheckWrite(WriteFile(fh, data + (int)i, todo, ref done, IntPtr.Zero));
        i += todo;
      }
    }

    //-----------------------------
    public void AddComment(string s) // add comment (just string given)
    //-----------------------------
    {
      // The string is marshalled as an ANSI byte string, and s.Length bytes of it are written,
      // matching the header length.
      WriteHeader(RecType.R_Comment, s.Length);
      UInt32 done = 0;
      CheckWrite(WriteFileStr(fh, s, (uint)s.Length, ref done, IntPtr.Zero));
    }

    //-----------------------------
    unsafe public void AddComment(string name, byte[] c) // add string "name" with BLOBn c
    //-----------------------------
    {
      // The header length covers the name bytes and the blob together, written one after the other
      // with no separator.
      WriteHeader(RecType.R_Comment, name.Length + c.Length);
      UInt32 done = 0;

      // write "name"
      CheckWrite(WriteFileStr(fh, name, (uint)name.Length, ref done, IntPtr.Zero));

      // write BLOB
      done = 0;
      // Pinned so the native write reads a fixed address.
      fixed(byte *p = c)
      { CheckWrite(WriteFile(fh, (IntPtr)p, (uint)(c.Length), ref done, IntPtr.Zero)); }
    }

    //-----------------------------------------------------
    // helpers to write Record Info data to correct device
    //-----------------------------------------------------

    public static RecType[] WorkTypes = new RecType[] { RecType.R_Work, RecType.R_Work_1, RecType.R_Work_2 };
    /// <summary>
    /// Each table is indexed by frequency 0..2, checked by CheckFreqIdx.
    /// </summary>
    public static RecType[] CalibTypes = new RecType[] { RecType.R_Calib, RecType.R_Calib_1, RecType.R_Calib_2 };
    public static RecType[] WorkTypesMF = new RecType[] { RecType.R_WorkMF, RecType.R_WorkMF_1, RecType.R_WorkMF_2 };

    public static RecType[] WorkTypesMFC = new RecType[] {RecType.R_WorkMFC5, RecType.R_WorkMFC5_1, RecType.R_WorkMFC5_2};
    public static RecType[] CalibTypesMF = new RecType[] { RecType.R_CalibMF, RecType.R_CalibMF_1, RecType.R_CalibMF_2 };
    public static RecType[] CalibTypesMFC = new RecType[] {RecType.R_CalibMFC5, RecType.R_CalibMFC5_1, RecType.R_CalibMFC5_2};
    public static RecType[] CalibTypesMFC_S = new RecType[] {RecType.R_CalibMFC5_S, RecType.R_CalibMFC5_S_1, RecType.R_CalibMFC5_S_2};

    //---------------------------
    public static void CheckFreqIdx(int idx)
    //---------------------------
    {
      // Only indexes 0, 1 and 2 are valid, matching the three entries of each table.
      if (idx < 0 || idx > 2)
        throw new ArgumentOutOfRangeException("idx", idx, "frequency index out of range");
    }

    //--------------------------------
    public static RecType WorkType(int idx)
    //--------------------------------
    { CheckFreqIdx(idx); return WorkTypes[idx]; }

    //--------------------------------
    public static RecType CalibType(int idx)
    //--------------------------------
    { CheckFreqIdx(idx); return CalibTypes[idx]; }

    //-----------------------------
    public static bool IsCalib(RecType ty)
    //-----------------------------
    { return (CalibTypes.Contains(ty) || CalibTypesMF.Contains(ty)); }

    //-------------------------------
    public static RecType WorkTypeMF(int idx)
    //-------------------------------
    { CheckFreqIdx(idx); return WorkTypesMF[idx]; }

    //-------------------------------
    public static RecType WorkTypeMFC(int idx)
    //-------------------------------
    { CheckFreqIdx(idx); return WorkTypesMFC[idx]; }

    //-------------------------------
    public static RecType CalibTypeMF(int idx)
    //-------------------------------
    { CheckFreqIdx(idx); return CalibTypesMF[idx]; }

    //---------------------------------
    public static RecType CalibTypeMFC(int idx, bool fbefore)
    //---------------------------------
    { CheckFreqIdx(idx); return fbefore ? CalibTypesMFC[idx] : CalibTypesMFC_S[idx]; }

  }
}
