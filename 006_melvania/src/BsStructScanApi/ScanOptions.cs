using System;

namespace BsStructScanApi
{
  /// <summary>
  /// Scan options
  /// </summary>
  [Flags]
  public enum ScanOptions
  {
    NONE = 0,
    CALIBR_ONCE = 1,
    CALIBR_BEFORE = 2,
    CALIBR_AFTER = 4,
    /// <summary>
    /// CALIBR_ALL is ONCE, BEFORE and AFTER combined (1 | 2 | 4).
    /// </summary>
    CALIBR_ALL = 7,
    PAN_RETURN2ORIG = 8,
    CREATE_2D_IMAGE = 16,
    /// <summary>
    /// The scan is processed for the region it covered, the processing window following it
    /// (the test host's SyncDown).
    /// </summary>
    SynchDown = 32
  }
}
