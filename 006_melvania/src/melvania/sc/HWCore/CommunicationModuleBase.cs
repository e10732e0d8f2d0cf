namespace melvania.sc.HWCore
{
using System;
  using melvania.lib.HWEnv;
  using System.Diagnostics;
  using Microsoft.Win32.SafeHandles;
  using System.IO;
  using System.Reflection;


  //-----------------------------------------------------------------------------
  // Helper class that parses the firmware download routines
  //----------------------------
  public class CommunicationModuleHelper
  {
    /// <summary>
    /// 1 usec = 300 ticks time slice for dedicated verification on the slot communication  
    /// </summary>
    public const ushort CBUSTimeSlice = 300;

    /// <summary>
    /// A static hook shared by all modules for notice that an isochronous stream has started or
    /// stopped.
    /// </summary>
    public static OnIsoStart OnIsoStartCall;

    public static byte[] ReadCodeResource(string nm)
    {
      // Resources are looked up under the bit folder of the assembly's namespace, with the name
      // given.
      string cmpath = "bs.sc.HWCore.bit." + nm;

      Assembly asm = typeof(ICommunicationModule).Assembly;
      string[] manres = asm.GetManifestResourceNames();

      Stream codeStream = asm.GetManifestResourceStream(cmpath);

      HWEnv.WriteLine("Reading Firmware Code Resource {0} ", nm);

      if (codeStream != null)
      {
        byte[] data = new Byte[codeStream.Length];
        // A short read is treated as failure, so the caller gets null and no partial image.
        int res = codeStream.Read(data, 0, data.Length);
        
        if (res == data.Length)
          return data;
      }
      HWDebugging.DiagnosticMessage(string.Format("****Failed to load firmware code resource {0} ", cmpath));
      return null;
    }
    //--------------------------------------------

  }



  // Majority of the module communications will be unified, with a minimal unique
  // functions for special cases

  //--------------------------------------------------------------
  // BY3X and its derivatives boards hardware support
  // This is both: USB device-specific and firmware-specific
  // To be expanded as necessary
  //----------------------------
  public class HWSupport
  {
    public static IMCBSPHelper mcbsp;

    public static void Initialize (ICommunicationModule mm)
    {
      // The helper is created only for BY7X boards; for other boards mcbsp stays as it was.
      if (mm is BY7XModuleBase)
      {
        mcbsp = new MCBspUSB(mm.Emb);
      }
    }

    static public void tracesOff()
    {
      HWDebugging.Trace.CheckSPIOP = false;
      HWDebugging.Trace.SPItrace = false;
      HWDebugging.Trace.EMBtrace = false;
      HWDebugging.Trace.CheckCBUSXMT = false;
    }

    static public void tracesOn()
    {
      HWDebugging.Trace.CheckSPIOP = true;
      HWDebugging.Trace.SPItrace = true;
      // EMB tracing stays off even when the other traces are on.
      HWDebugging.Trace.EMBtrace = false;
      HWDebugging.Trace.CheckCBUSXMT = true;
      HWDebugging.Trace.CBUSTrace = true;
    }
    //-------------------------------------------------------------
    public static UInt32 EmbRead(EMB adr)
    {
      // In emulation this returns 0 without touching mcbsp.
      if (!HWDebugging.EmulationMode)
        return mcbsp.Emb[adr];
      else return 0;
    }
  }

  public class MCBspRegistersBY : MCBspRegistersBase
  {
    public MCBspRegistersBY(IMCBspModule _par, string _name, int _enc) : base(_par,_name,_enc)
    {
      // The transport is taken from the parent module, whose virtual InitRegistersTransport lets a
      // board supply its own path.
      m_RegistersTransport = parent.InitRegistersTransport();
    } 

    protected override void CreateRegisters(int _encoders)
    {
      base.CreateRegisters(_encoders);
    }
  }
}
