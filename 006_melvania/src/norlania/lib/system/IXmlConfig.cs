using System;

#pragma warning disable 0219,0169

namespace norlania.lib.system
  {
  /// <summary>
  /// support of filename auto counting out-of-scanner
  /// </summary>
  public interface IXmlConfig
    {
    void  SetFileName(String fn);
    String  GetFileName();
    /// <summary>
    /// Save returns a bool, so check it rather than assume the file was written.
    /// </summary>
    bool   Save();
    void OnLoaded();
    }
  }
