namespace melvania.sc.HWCore
{
using System;
  #region Using directives
  using melvania.lib.HWEnv;
  using System;
  using System.Diagnostics;

  #endregion
  //------------------------------------------------------------------------
  public abstract class LVDSModule : ModuleBase, IADC
  {
    /// <summary>
    /// Tracks which firmware image is on the board; None means no image is known to be loaded, so
    /// the next check always asks for a download.
    /// </summary>
    public enum ImageState : int
    {
      None = 0,
      Dump = 1,
      Convolution = 2
    }
    public const ushort CCLK_DIV = 1;        // clock divider to produce Xilinx clock

    internal IMCBspModule Digital;                      // digital board for readout
    /// <summary>
    /// Starts at -1, which marks that no packet has been taken from the history buffer yet.
    /// </summary>
    public int PacketID = -1;                   // packet id of event data from history buffer
    //-----------------------------------------------------
    public int cMaxNode = 3;
    /// <summary>
    /// Holds four slots, one more than cMaxNode; ResetConvolution rejects index 3 while
    /// SetConvolutionNode accepts it, and InitConvolutionNodes walks all four.
    /// </summary>
    protected ConvolutionNode[] m_ConvolutionNodes = new ConvolutionNode[4];

    protected byte[] XilConv = null;     // Xilinx Microcode to upload for Convolution Mode 
    protected byte[] XilDump = null;     // Xilinx Microcode to upload for Dump Mode
    protected bool dumpmode;
    public bool ConvolutionTableLoaded = false; // flag to represent convolution table is loaded inside the convolution unit of the module 
    public bool ConvolutionTableGenerated = false;
    //--------------------------------------------------------
    protected ushort[][] ConvolutionTableData;      // RAW convolution table data
    protected int[] ConvolutionTableShift;

    // flags for disabled/deactivated nodes of the convolution mask
    protected bool[] ConvolutionNodeEnabled;
    //----------------------------------------------------------
    public ADCCommon _RegistersCommon;
    protected ADCConvolutionRegisters _RegistersConvolution;
    protected ADCDumpRegisters _RegistersDump;

    /// <summary>
    /// Readonly, yet the constructor overwrites this default with the version it is given, which a
    /// readonly field allows inside a constructor.
    /// </summary>
    public readonly BAVersion m_BoardVer = BAVersion.BA8302;

    public bool LVDSCalibrated = false;      // flag to represent MBSP and LVDS are calibrated
    //-----------------------------------------------------
    protected internal ImageState xilState;       // image that is downloaded to radiation module
    public ImageState xilStateRequested;  // image that need to be downloaded

    //---------------------------------------------------

    protected LVDSModule(IMCBspModule m,BAVersion _ver,string _name) : base(_name + "0")
    {
      // The digital board gets a back reference to this module, so a later module built on the
      // same board takes that slot.
      Digital = m;
      Digital.LVDS = this;
      ConvolutionTableData = new ushort[cMaxNode][];
      ConvolutionTableShift = new int[cMaxNode];
      ConvolutionNodeEnabled = new bool[cMaxNode];
      // dumpmode is still false here, so a new module always asks for the Convolution image until
      // SetDumpMode is called.
      SetDumpMode(dumpmode);
      // Register banks must exist before any code touches Common, Dump or Convolution, which
      // happens from Activate onward.
      InitializeRegisters();
      Digital.Registers.ADCCMD.LVDSEnable.SValue = 0;       // disable ADC output back to IRMA
      m_BoardVer = _ver;
      // Called last so a subclass can fill XilDump and XilConv once registers and the board
      // version are set; an image left null makes the later download fail with an exception.
      GetMicrocode();
    }
    //-----------------------------------------------------
    public virtual IMCBSPHelper InitRegistersTransport()
    {
      return Digital.MCBsp;
    }
    //-----------------------------------------------------
    protected void InitializeRegisters()
    {
      // collection of the boards registers
      // the Registers property allows access to the registers through a well
      // structured hierarchy, nicely isolating the diffeent functional blocks
      // this permits to circumvent the poor design of IRMA CPU address space

      // createa individual registers blocks to store the data
      // ensure that MCBspRegistersBase memrefs are set too 
      // create actual word blocks in each register bank
      CreateCommonRegisters();      // create common registers for all functional units
      CreateConvolutionRegisters(); // create registers to load convolution table
      CreateDumpRegisters();        // create registers for dump buffers ( virtual 'scope)
    }
    //-----------------------------------------------------
    protected abstract void CreateCommonRegisters();
    protected abstract void CreateConvolutionRegisters();
    //-----------------------------------------------------
    protected virtual void CreateDumpRegisters()
    {
      _RegistersDump = new ADCDumpRegisters(this, "ADCDumpRegisters");
    }

    /// <summary>
    /// These accessors hand out the base register types; derived classes hide them with typed
    /// versions of the same name.
    /// </summary>
    public ADCDumpRegisters Dump { get { return _RegistersDump; } }
    public ADCCommon Common { get { return _RegistersCommon; } }
    public ADCConvolutionRegisters Convolution { get { return _RegistersConvolution; } }
    //-----------------------------------
    protected abstract void GetMicrocode();
    //----------------------------------------------------------
    public virtual uint StreamMarkerFactor
    {
      // Base factor of 2; a subclass can override it for its own stream layout.
      get { return 2; }
    }
    public uint MicroCodeVERh()
    {
      return _RegistersCommon.VERnum.VERh.HValue;
    }
    public uint MicroCodeVERl()
    {
      return _RegistersCommon.VERnum.VERl.HValue;
    }
    public MAINCSRBase GetMainCSR()
    {
      return _RegistersCommon.MAINCSR;
    }
    public void SetDumpMode(bool _dumpmode)
    {
      
      // This only records the request; nothing reaches the hardware until Activate or LoadXilImage
      // compares it with xilState.
      if (_dumpmode)
      {
        xilStateRequested = ImageState.Dump;
        dumpmode = true;
      }
      else
      {
        xilStateRequested = ImageState.Convolution;
        dumpmode = false;
      }
    }

    // Activate() is the function to be called before any access
    // to hardware modules, to ensure that the necessary firmware
    // resides in the right place. Microcode type is requested by
    // the nstate parameter, but we try to avoid reloading identical
    // firmware, and avoid multiple re-loadings overall.
    public virtual void Activate()
    {
      // With no hardware present, no firmware is loaded and no registers are synced.
      if (EmulationMode)
      {
        return;
      }

      // Passing false means the image is downloaded only when the requested state differs from the
      // loaded one.
      bool newImage = LoadXilImage(false);    // check if a new image is needed and load if so
      
      // Sync runs on every Activate, whether or not a new image was loaded.
      _RegistersCommon.Sync();                        // get timing stuff done
  
      // Everything below runs only after a download, because loading an image clears the control
      // registers and LVDS calibration.
      if (newImage)
      {
        melvania.lib.HWEnv.HWEnv.WriteLine(String.Format(" ADC board XILINX microcode version detected: v{0:D3}_{1:D3}\r",
                    MicroCodeVERh(), MicroCodeVERl()));

        // in each image the microcode is latency register to permit readback
        // and higher register is latency register to permit readback
        // we need to restore the status of the control registers, as they are
        // wiped out by dump override.
        //------------------------------------------------------------------------------------
        if (dumpmode)
          Dump.DUMPCSR.SNDCSRENB.ForcedValue = 1;     // restore dump enable
        else
          Convolution.SENDCSR.SNDCSRENB.ForcedValue=1; // restore sequencer
        //------------------------------------------------------------------------------------
        // Ensure that LVDS is always calibrated when an image is loaded
        // use digital board because one digital board will service as much as 4 ADCs
        // ensure that either image sets the flag appropriately
        Digital.CalibrateLVDS();
      }
    }

    //------------------------------------------------------
    // This function to be called when scan has finished, to turn off
    // stream from software. This fixes problems when version is loaded
    // into RAM, resulting in continuous pound of packets.
    public void EndOfScan()
    {
      // In emulation there is no board, so the LVDS output register is left alone.
      if (EmulationMode)
      {
        return;
      }

      Digital.Registers.ADCCMD.LVDSEnable.ForcedValue = 0;       // disable ADC output from IRMA
    }
    //-------------------------------------------------------
    //  Return the length of a convolution window 
    public uint GetConvolutionLength()
    {
      // Returns the window length of the first node that is set, so every node is assumed to share
      // one length; with no nodes set it returns 0.
      foreach (ConvolutionNode node in m_ConvolutionNodes)
      {
        if (node != null)
          return node.WindowLength;
      }
      
      return 0;
    }
    //---------------------------------------------------------
    // Read a ratio from firmware and compute divider
    public int GetRefDivider()
    {
      // The register holds the divider less 2, so a stored 3 reads back as 5; SetRefDivider writes
      // the reverse of this.
      return (int) Common.RefDividerA.Ratio.SValue + 2 ;
    }

    public void SetRefDivider(int n)
    {
      // Divisors below 2 would make a negative register value, so they are rejected.
      if (n < 2)
        throw new ArgumentException("Invalid reference frequency divider");

      Common.RefDividerA.Ratio.SValue = (uint)(n - 2); 
      Common.RefDividerA.CLKCSRENABLE.SetOn();
    }
    //-------------------------------------------------------
    // turn off the divider
    public void DisableRefA()
    {
      Common.RefDividerA.CLKCSRENABLE.SetOff();
    }
    //----------------------------------------------------------
    // force Xilinx microocde reload

    private void ResetImage()
    {
      // Setting the state to None forces the next check to download an image, and the LVDS
      // calibration is marked stale along with it.
      HWEnv.WriteLine("Reset Image Requested for {0}",Name);
      xilState = ImageState.None;
      LVDSCalibrated = false;
      ResetRegisters();
    }
    //----------------------------------------------------------
    // for test only in the DEBUG aplets
    public void ResetRegisters()
    {
      // Banks are made inactive before they are reset; LoadXilImage makes them active again only
      // for the image that was loaded.
      _RegistersCommon.Active = false;
      _RegistersConvolution.Active = false;
      _RegistersDump.Active = false;
      // MAINCSR defaults are reloaded before the bulk reset of each bank.
      _RegistersCommon.MAINCSR.Reload();        // restore defaults    

      _RegistersCommon.ResetAll();
      _RegistersConvolution.ResetAll();
      _RegistersDump.ResetAll();
      // A reset wipes the convolution table on the board, so the loaded flag is cleared to make
      // the table be written again.
      ConvolutionTableLoaded = false;
    }
    //-------------------------------------------------

    protected bool CheckLoadXilImage()
    {
      // A None request is a caller error, since there would be no image to pick.
      if (xilStateRequested == ImageState.None)
      {
        throw new ApplicationException("No image state requested for" + Name);
      }

      //  if class is NULL or Xilinx has wrong version
      if (xilStateRequested != xilState)
        return true;

      return false;
     }
    // receives Client class to determine the version of Xilinx image
    public virtual bool LoadXilImage(bool force)
    {
      // May throw when no state was requested.
      bool iReq = CheckLoadXilImage();
      
      // if no image requested and no forced reload -- we are done
      if (!iReq && !force)
        return false;

      // otherwise -- load the correspondent Xilix
      byte[] core = null;
      // Any request other than Dump selects the convolution image.
      if (xilStateRequested == ImageState.Dump)
        core = XilDump;
      else
        core = XilConv;

      HWEnv.WriteLine("Load Image Requested for {0}", Name);
      HWEnv.WriteLine("  CurrentState {0}, requested state {1}", xilState, xilStateRequested);
      // A null image or a failed transfer stops activation with an exception, so xilState stays
      // None after the reset that DownloadMicrocode does.
      if (!DownloadMicrocode(core))
      {
         throw new ApplicationException(string.Format("DownloadMicrocode Failure in {0} for {1}",Name, xilStateRequested));
      }

      // xilState is updated only after a successful download, so a failure makes the next call try
      // again.
      if (xilStateRequested == ImageState.Dump)
      {
        xilState = ImageState.Dump;
        dumpmode = true;

        // Only the common bank and the bank for the loaded mode are made active; the other mode's
        // bank stays inactive from the reset.
        _RegistersCommon.Active = true;    // configure system so that common and specific network functions re-enabled
        _RegistersDump.Active = true;      // and deactivate others
      }
      else
      {
        xilState = ImageState.Convolution;
        dumpmode = false;

        _RegistersCommon.Active = true;
        _RegistersConvolution.Active = true;
      }
      return true;
    }
    //---------------------------------------------------------------
    public void ResetConvolution(int NodeNumber)
    {
      // Valid units are 0 to cMaxNode-1, so 0 to 2 with cMaxNode at 3.
      if (NodeNumber < 0 || NodeNumber >= cMaxNode)
        throw new ArgumentOutOfRangeException("NodeNumber", NodeNumber, "Convolution unit number out of range");

      // Writing zero to the unit's data register sends a zero-length packet, which disables that
      // unit.
      Convolution.CNVDATA[NodeNumber].Value = 0; // Zero Length Packet
      // A nonzero HResult is only logged; the method goes on and reports the unit as disabled.
      UInt16 code = Convolution.CNVDATA[NodeNumber].HResult;
      if (code != 0)
      {
        HWDebugging.DiagnosticMessage(
                    string.Format("Error writing CNV{0}[{1}])", Convolution.CNVDATA[NodeNumber].FullName, NodeNumber));
      }
      HWEnv.WriteLine("Convolution unit {0} disabled\r", NodeNumber);
    }

    //---------------------------------------------------------------
    public override bool InitializeHardware()
    {
      // Loads firmware if needed and always reports success, since a failed download throws out of
      // Activate instead.
      Activate();
      return true;
    }
    //-----------------------------------------------------
    protected bool DownloadMicrocode(byte[] XilCode)
    {
      // The trace write mode is saved so it can be put back; forced writes are needed while the
      // image loads because some registers are read-only.
      bool caltrace = HWDebugging.Trace.ForcedWriteMode;
      HWDebugging.Trace.ForcedWriteMode = true;        // to provide read/write capability on read-only registers
      bool ret = true;

      if (XilCode != null) 
      {
        // Registers are reset before the download, so a failed download still leaves the module in
        // state None.
        ResetImage();

        ret = Digital.DownloadADCMicrocode(XilCode, this);
      }
      else
      {
        ret = false;
      }
      // Cleared on every path, including a null image, so calibration always runs again after any
      // load attempt.
      LVDSCalibrated = false;       // this ensures that will be recalibrated each trans mode

      // Restored on both the success and the failure path, but an exception thrown by the download
      // would skip it.
      HWDebugging.Trace.ForcedWriteMode = caltrace;
      return ret;
    }
    //----------------------------------------------------------------
    // This is verification of Xilinx microcode presence and implicitly
    // the presence of the FaDC board in the magnetic leg
    public bool CheckHardwarePresence()
    {
      return true;
    }

    //-------------------------------------------
    public virtual void SetConvolutionNode(ConvolutionNode _m)
    {
      // The slot comes from the node's own ID with no range check, so an ID above 3 throws
      // IndexOutOfRangeException.
      m_ConvolutionNodes[_m.m_CNVID] = _m;
    }

    public void ResetConvolutionNodes()
    {
      // Replaces the whole array, so InitConvolutionNodes will find nothing until nodes are set
      // again.
      m_ConvolutionNodes = new ConvolutionNode[4];
    }
    //-------------------------
    public abstract double GetADCovf(int n);
   
    public abstract bool InitConvolutionNodes();

    public abstract bool InitNode(int i);

    protected abstract void ResetNode(int i);

    public abstract bool LoadConvolutionTable(ConvolutionNode _c);

    public abstract bool VerifyConvolutionTable(ConvolutionNode _c);
    //----------------------------
  } // end of LVDS_BoardSupport class declation
}
