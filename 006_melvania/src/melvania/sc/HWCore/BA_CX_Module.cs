namespace melvania.sc.HWCore
{

using System;
  #region Using directives
  using melvania.lib.HWEnv;
  using ModuleVersion = System.Int32;


  #endregion
  //------------------------------------------------------------------------
  public abstract class BA_CX_Module : LVDSModule, IADC_BRA, IADC, IADC_BR
  {    
    protected int m_BitSeqLength = 0;
    protected byte[] m_BitSeq = null;

    public BA83_CX_MAINCSR GetMainCSR()
    {
      return (BA83_CX_MAINCSR)_RegistersCommon.MAINCSR;
    }

    
    //-----------------------------------------------------
    protected BA_CX_Module(IMCBspModule m, BAVersion _ver, string _name) : 
                 base(m,_ver,_name)
    {
    }

    //-----------------------------------
    // For convolution mode only -- opposite to dump function which automatically
    // generate stream
    public override bool InitConvolutionNodes()
    {
      bool ret = true;
      bool trace = false;

      // Walks all four slots rather than cMaxNode, so a node in slot 3 is initialized as well.
      for (int i = 0; i < 4; i++)
      {
        ConvolutionNode _m = m_ConvolutionNodes[i];

        if (_m != null)
        {
          trace = true;
          bool r = InitNode(i);
          // Every node is still tried after one fails; the result is false if any node failed.
          ret = ret ? r : false;
        }
      }

      if (trace == false)
      {
        HWEnv.WriteLine("*** WARNING*** Empty ConvolutionNodes Array");
      }

      // Streaming and unit 0 are turned on even when no node was set up, and even when a node
      // failed.
      Convolution.SENDCSR.SNDCSRENB.SetOn();                //start streaming in convolution mode
      Convolution.CNVCSR[0].CNVCSRENB.SetOn(); // ENABLE FPGA
      return ret;
    }

    // for Convolution mode only
    public override bool InitNode(int i)
    {
      ConvolutionNode _m = m_ConvolutionNodes[i];
      
      bool trace = false;
      // When table tracing is off, SPI and EMB tracing are muted for the bulk transfer and
      // restored afterwards with PopTrace.
      if (!HWDebugging.Trace.TraceConvolutionTable)
      {
        HWDebugging.PushTrace();
        trace = true;
        HWDebugging.Trace.SPItrace = false;
        HWDebugging.Trace.EMBtrace = false;
      }

      //----Generate Convolution table ---------------
      bool res = false;
      // At most two tries; an exception counts as a failed try instead of passing up to the
      // caller.
      for (int loadAtt = 0; loadAtt < 2; loadAtt++)
      {
        try
        {
          res = LoadConvolutionTable(_m);
        }
        catch 
        {
          res = false;
        }

        if (res) 
          break;

        HWEnv.WriteErrorLine("LoadConvolutionTable failed attempt{0}", loadAtt);
      }

      // Verification runs only after a successful load, and only when it is switched on.
      if (res && HWDebugging.Trace.VerifyConvolutionTable)
      {
        res = VerifyConvolutionTable(_m);
      }

      if (trace)
      {
        HWDebugging.PopTrace();
      }

      return res;
    }
    //----------------------------------------------------------
    protected override void ResetNode(int i)
    {
      // Reset writes go through CSR and ID index 0, which is the register path
      // LoadConvolutionTable uses for every unit.
      BA_CX_ConvolutionRegisters Convolution = _RegistersConvolution as BA_CX_ConvolutionRegisters;

      Convolution.CNVCSR[0].CNVCSRENB.SetOff();      // convolution off  
      Convolution.CNVID[0].CNVID.SValue = 0;
      Convolution.CNVCSR[0].CNVCSRLEN.SValue = 0;
      Convolution.CNVCSR[0].CNVCSRENB.SetOff();
    }
    //--------------------------------------------
    public BA_CX_ConvolutionRegisters Convolution { get { return (BA_CX_ConvolutionRegisters)_RegistersConvolution; } }
    public BA_CX_CommonRegisters Common { get { return (BA_CX_CommonRegisters)_RegistersCommon; } }
    //-------------------------------------------------------------

    // New algorithm to test and load Convolution unit
    // Expects a ConvolutionNode class
    public override Boolean LoadConvolutionTable(ConvolutionNode _c)
    {
      Int32 Length = (int)_c.WindowLength;

      // Accepts IDs 0 to cMaxNode, one more than ResetConvolution allows.
      if (_c.m_CNVID < 0 || _c.m_CNVID > cMaxNode)
        throw new System.ArgumentOutOfRangeException("NodeNumber", _c.m_CNVID, "Convolution unit number out of range");

      // A table already marked loaded is not sent again; the flag is cleared only when a checksum
      // does not match.
      if (_c.m_loaded)
        return true;

      melvania.lib.HWEnv.HWEnv.WriteLine("Writing convolution table to unit {0}(ID={1:X}) of length {2}. NPeriod={3}",
        _c.m_CNVID, 0x80 | _c.m_CNVID, Length,_c.NPeriods);

      RegisterCNVCSR_BA_CX CSR = Convolution.CNVCSR[0];
      // The length register holds length minus 1, so a window of 100 is written as 99.
      CSR.CNVCSRLEN.SValue = (uint)(Length - 1);             // window length

      // Calculate actual packet length -- number of bytes required to store the SIN/COS and 
      // CSUM values. Each one is a 16-bit long value. Packet length must be greater than 4
      // bytes and a multiple of 4 -- for now we are using the offset of 4 encoders.
      
      Int32 Pkt_Len = (2 * Length);
      // Rounds the byte count up to a multiple of 4; 5 entries give 10 bytes, padded to 12. The
      // division is on integers, so Truncate has no effect.
      Pkt_Len = (int)(Math.Truncate((double)((Pkt_Len + (3)) / 4)) * 4);
      byte[] data = new byte[Pkt_Len];
      Array.Clear(data, 0, data.Length);

      Int32 csum = 0;

      //  Compute SIN half of the table
      for (Int32 i = 0; i < Length; i++)
      {
        Int32 ptr = 2 * i;
        uint pos = (uint)i;
        Int32 s0 = _c.Sin[pos] & 0xFF;
        Int32 s1 = (_c.Sin[pos] >> 8) & 0xFF;

        // Each entry adds the inverted XOR of its two bytes, kept to 8 bits; for 0x1234 that is
        // ~(0x34^0x12)&0xFF = 0xD9.
        csum += ~(s0 ^ s1) & 0xFF;
        csum &= 0xFF;

        // The high byte goes first in each 16-bit word.
        data[ptr + 1] = (byte)s0;
        data[ptr + 0] = (byte)s1;
      }
      // With an odd length the packet carries two padding zero bytes, and their inverted XOR adds
      // 0xFF, so the expected checksum matches what the board computes over the padding.
      if ((Length % 2) != 0)
      {
        csum += 0xFF;
        csum &= 0xFF;
      }

      // Each unit uses two tables: the even index holds sine and the odd index holds cosine.
      CSR.CNVCSRTABLE.SValue = 0 + _c.m_CNVID * 2;
      CSR.CNVCSRENB.ForcedValue = 0;

      melvania.lib.HWEnv.HWEnv.WriteLine("Writing SIN part of convolution table to unit {0}(ID={1:X}) of length {2}. NPeriod={3}",
                                    _c.m_CNVID, 0x80 | _c.m_CNVID, Pkt_Len,_c.NPeriods);

      // BY7X digital boards take the byte-swapped send here; the bit sequence path later picks the
      // opposite send for BY7X.
      if (Digital is BY7XModuleBase)
        Convolution.CNVDATA[0].SendPacketSwap(data, (uint)Pkt_Len);
      else
        Convolution.CNVDATA[0].SendPacket(data, (uint)Pkt_Len);

      // The board's checksum register is compared only by its low 8 bits.
      Int32 cs = (int)Convolution.CNVID[0].CSM.HValue;
      cs &= 0xFF;
      Boolean ret = (cs == csum);

      // A sine mismatch is kept in ret, so the cosine result below cannot make the table count as
      // loaded.
      _c.m_loaded = ret;

      if (!ret)
      {
        HWEnv.WriteLine("SIN Convolution Table write failed: checksum error");
      }

      //  Compute COS half of the table
      csum = 0;
      Array.Clear(data, 0, data.Length);

      for (Int32 i = 0; i < Length; i++)
      {
        Int32 ptr = 2 * i;
        uint pos = (uint)i;

        Int32 c0 = _c.Cos[pos] & 0xFF;
        int c1 = (_c.Cos[pos] >> 8) & 0xFF;
        csum += ~(c0 ^ c1) & 0xFF;
        csum &= 0xFF;
        data[ptr + 1] = (byte)c0;
        data[ptr + 0] = (byte)c1;
      }
      if ((Length % 2) != 0)
      {
        csum += 0xFF;
        csum &= 0xFF;
      }

      // The length is written again before the cosine table, to the same value.
      CSR.CNVCSRLEN.SValue = (uint)(Length - 1);
      CSR.CNVCSRTABLE.SValue = 1 + _c.m_CNVID * 2;
      CSR.CNVCSRENB.ForcedValue = 0;

      melvania.lib.HWEnv.HWEnv.WriteLine("Writing COS part of convolution table to unit {0}(ID={1:X}) of length {2}. NPeriod={3}",
        _c.m_CNVID, 0x80 | _c.m_CNVID, Pkt_Len,_c.NPeriods);

      if (Digital is BY7XModuleBase)
        Convolution.CNVDATA[0].SendPacketSwap(data, (uint)Pkt_Len);
      else
        Convolution.CNVDATA[0].SendPacket(data, (uint)Pkt_Len);

      cs = (int)Convolution.CNVID[0].CSM.HValue;
      cs &= 0xFF;
      ret = (cs == csum) && ret;

      _c.m_loaded = ret;

      if (!ret)
      {
        HWEnv.WriteLine("COS Convolution Table write failed: checksum error");
      }
      //-----------------
      return ret;
    }

    public override bool VerifyConvolutionTable(ConvolutionNode _c)
    {
      return true;
    }
  #region BINARY DIVIDER

    // Functions related to low frequency divider
    public int GetLowDivider()
    {
      // The register holds the bit count less 1, which SetLowBitSeq writes.
      return (int) Common.BitCSR.LENGTH.SValue + 1;
    }

    // sets low frequency harmonics. Only even divider values suported -- 
    // we are simplifying lots of code in the first approximation
    public void SetLowDivider(int n)
    {
      // Values of 0 and 1 turn the divider off instead of being rejected.
      if (n <= 1) 
      { 
        DisableLowFreq();
        return;
      }

      // Rounds the bit count up to whole bytes; n=10 needs 2 bytes.
      int seqByteLength = (n + 7) / 8;      // number of bytes required 
      byte[] seq = new byte[seqByteLength]; // sequence array

      // fill low half of sequence with 1's and upper one with 0's
      for (int h = 0; h < seqByteLength; h++)
        seq[h] = 0;

      // The first n/2 bits are set, so with an odd n the zero half is one bit longer; n=10 gives
      // bits 0 to 4 as ones.
      for (int i = 0, k = n / 2; i < k; i++)   
        seq[i / 8] |= (byte) (1 << (i % 8)); // set a bit

      // Only the length and enable registers are written; the sequence itself is kept but not sent
      // here.
      SetLowBitSeq(n, seq);
    }

    // sends sequence of bits to the sequencer
    // seq - array of bytes representing the sequence
    // n - number of bits (!) in array
    private bool SendBitSeq1(int n, byte[] seq)
    {
      // An empty or one-bit sequence turns the sequencer off and counts as success.
      if (n <= 1 || seq == null)
      {
        Common.BitCSR.LENGTH.SValue = 0;
        Common.BitCSR.ENABLE.ForcedValue = 0;
        return true;
      }

      bool ok=true;

      if (n > seq.Length * 8)
      {
        throw new ArgumentException("Invalid bit sequence data array");
      }

      Common.BitCSR.LENGTH.SValue = (uint)(n - 1);           // active window length 
      Common.BitCSR.ENABLE.ForcedValue = 1;             // always activate when setting

      // Pads to 32-bit words; n=40 needs 2 words, which is 8 bytes.
      int pktLength = (n + 31) / 32;
      pktLength = 4 * pktLength;            // Bytes of data

      byte[] data = new byte[pktLength];
      Array.Clear(data, 0, data.Length);      // set all to 0

      // calculate checksum for the comaprison to what returned by RSDreadout

      Buffer.BlockCopy(seq, 0, data, 0, (n+7) / 8); // copy data from sequence to interface buffer
      int csum = 0;
 
      // calculate checksum
      int half = pktLength / 2;
      // Sums little-endian 16-bit words and keeps 16 bits; the else branch never runs, since
      // pktLength is always a multiple of 4.
      for (int i = 0; i < half; i++)
      {
        int v = data[2 * i];
        v &= 0xFF;
        int m;
        if (2 * i + 1 < pktLength)
          m = data[2 * i + 1];
        else
          m = 0;

        m &= 0xFF;
        int sv = (v | (m << 8));
        csum += sv;
      }
      csum = csum & 0xFFFF;

      // The checksum register is cleared first so the board's reading covers only this packet.
      Common.BitCSM.W.ForcedValue = 0;                // Clear CSUM register before writing data packet
      if (Digital is BY7XModuleBase)
        ok = ok && Common.BitDAT.SendPacket(data, (uint)pktLength);
      else
        ok = ok && Common.BitDAT.SendPacketSwap(data, (uint)pktLength);

      int rsd = (int)Common.BitCSM.R.HValue;

      // In emulation the board checksum is ignored, so only a failed send can give false.
      if (csum != rsd && !EmulationMode)
        ok = false;

      return ok;
    }

    protected bool SendBitSeq(int n, byte[] seq)
    {
      //-------- Retries to send more than once
      int tryCnt = 8;
      bool res = false;
      // Up to 8 tries; a failed try is logged with the count of tries left.
      while (tryCnt > 0 && res == false)
      {
        res = SendBitSeq1(n, seq);
        if (res == false) HWEnv.WriteLine("BA83_C4-*WARNING*-error loading Bit Sequence. tryCnt={0}",tryCnt);
        tryCnt --;
      }
      if (res == false) HWEnv.WriteLine("BA83_C4-*FATAL*-failed to load Bit Sequence");
      return res;
    }

    // Stores and activates sequence of bits based on data provided
    // We are not checking sanity of data, for the sake of fast prototyping
    // n - total number of bits in seq
    // seq - array of bytes. Low bit of each byte stored in lower bits of DSP memory. In the actual stream
    // to the board routine SendBitSeq() preparation sequencer reverses bits anyway, if it is required with hardware
    // (for V-Gen it is not)
    public virtual void SetLowBitSeq(int n, byte[] seq)
    {  

      // save just for referecne
      if (n <= 1 || seq == null)
      {
        m_BitSeqLength = 0;
        m_BitSeq = null;
        DisableLowFreq();
        return;
      }

      // The array must hold at least n bits.
      if (n > seq.Length * 8)
        throw new ArgumentException("Invalid bit sequence data array");

      m_BitSeqLength = n;
      // Keeps a reference to the caller's array, so later changes to that array are seen here.
      m_BitSeq = seq;

      Common.BitCSR.LENGTH.SValue = (uint)(n - 1);           // active window length 
      Common.BitCSR.ENABLE.SetOn();             // always activate when setting

    }
    
    // disable low frequency divider
    public void DisableLowFreq() 
    { 
      Common.BitCSR.ENABLE.SetOff();
      Common.BitCSR.LENGTH.SValue = 0; 
      m_BitSeqLength = 0;
      m_BitSeq = null;
    }
    #endregion

    public override double GetADCovf(Int32 n )
    {
      if (n >= Common.ADCovf.Length ) return 0.0 ;
      if (Common.ADCovf[n] == null) return 0.0 ;
      Int32 val = (int)Common.ADCovf[n].CNT.HValue;
      // The 16-bit count becomes a percentage of its full scale; 32768 gives 50.0.
      double ovf = 100.0 * val / 65536;

      return ovf;
    }

    public override TimeStamp PrepareForScan()
    {
      if (EmulationMode)
      {
        return TimeStamp.Zero;
      }
      // Loading firmware here may also recalibrate LVDS, and it throws when the download fails.
      Activate();                                  // check and set xilinx if necessary

      if (dumpmode)
      {
        Dump.DUMPCSR.SNDCSRENB.SValue = 0x0001;             // start send dump data                              
        _RegistersDump.PrepareForScan();
      }
      else
      {
        InitConvolutionNodes();                     // set mask and initialize convolution node(s)
        _RegistersConvolution.PrepareForScan();
      }


      // Board output is turned on last, after the mode-specific setup; EndOfScan turns it off
      // again.
      Digital.Registers.ADCCMD.LVDSEnable.ForcedValue = 1;       // enable ADC output from LVDS interface
      return TimeStamp.Zero;
    }
  } // end of LVDS_BoardSupport class declation
}
