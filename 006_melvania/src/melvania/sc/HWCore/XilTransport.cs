/*
 * Reads and writes 16-bit registers through USB control transfers with request code 34, passing
 * the register address in the index field. Every access stores its success in okLast, which ok and
 * errorMessage report, so indexer callers must read ok afterwards to learn of failures. Packet
 * writes, address names, checked writes, IsAccessible and register ranges throw
 * NotImplementedException.
 */
namespace melvania.sc.HWCore
{
using System;
  using melvania.lib.HWEnv;

  public class XilTransport : IRegisterTransport, ITransport
  {
    
    private const uint BITS = 16;
    private const uint MASK = 65535; // =(1<<16)-1
    IUSB0 USB;
    bool okLast;
    bool traceStatus;

    public XilTransport(IUSB0 USB)
    {
      this.USB = USB;
    }

    # region ITransport

    public string name { get { return "USB2XIL"; } }
    public TranasportType type { get { return TranasportType.REGISTER; } }

    #endregion //ITransport

    #region IRegisterTransport

    /// <summary>
    /// Builds the value from the two returned bytes with the second byte high: rd = {0x34, 0x12}
    /// gives 0x1234. The value is assembled whatever ControlRead returns.
    /// </summary>
    public bool RegRead(uint addr, ref uint data)
    {
      byte[] rd = new byte[2];
      data = 0;
      okLast = USB.ControlRead(34, 0, (int)addr, (uint)rd.Length, rd);
      for (int i = 1; i >= 0; i--)
      {
        uint b = rd[i];
        b = b & 0xFF;
        data = (data << 8);
        data = (data | b);
      }
      data = data & MASK;
      return okLast;
    }

    // FPGARegisters will format the "addr" and "data" arguments in
    // the correct FPGA format before calling this. Seems logical
    // to separate protocol-specific knowledge from generic code
    public bool RegWrite(uint addr, uint data)
    {
      // Only the low 16 bits travel in the control value field, so 0x12345 is sent as 0x2345; the
      // two-byte buffer stays zero.
      data &= MASK;
      byte[] wr = new byte[2];
      okLast = USB.ControlWrite(34, (int)data, (int)addr, (uint)wr.Length, wr);
      return okLast;
    }

    /// <summary>
    /// Hides the transfer result, which stays available only through ok until the next access.
    /// </summary>
    public uint this[uint addr]
    {
      get
      {
        uint retVal = 0;
        okLast = RegRead(addr, ref retVal);
        return retVal;
      }
      set
      {
        okLast = RegWrite(addr, value);
      }
    }

    public bool RegWritePkt(uint addr, byte[] p, uint l)
    {
      throw new NotImplementedException();
    }

    public bool RegWritePktSwap(uint addr, byte[] p, uint l)
    {
      throw new NotImplementedException();
    }

    public bool ok { get { return okLast; } }

    public string errorMessage
    {
      get
      {
        if (!ok) return "ERROR";
        return "OK";
      }
    }

    // these are generally nonsense for register interfaces
    public uint maxReg
    {
      get { throw new NotImplementedException(); }
    }
    public uint minReg
    {
      get { throw new NotImplementedException(); }
    }

    public bool IsAccessible(uint addr)
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Size and mask both describe a 16-bit register, matching the masking in RegRead and RegWrite.
    /// </summary>
    public uint registerSize
    {
      get { return BITS; }
    }

    public uint registerMask
    {
      get { return MASK; }
    }

    public bool traced
    {
      get { return traceStatus; }
      set { traceStatus = value; }
    }

    //-----------------------------------
    public string GetAddressName(uint addr)
    {
      throw new NotImplementedException();
    }
    public void SetAddressName(uint addr, string name)
    {
      throw new NotImplementedException();
    }
    //-----------------------------------
    public bool RegWriteWithCheck(uint addr, ref uint data)
    {
      throw new NotImplementedException();
    }
    
    #endregion //IRegisterTransport
  }
}
