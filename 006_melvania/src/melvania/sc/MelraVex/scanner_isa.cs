using System;

namespace melvania.sc.MelraVex {
  /// <summary>
  /// Delegate for IScanner.ScannerStateChanged-event
  /// </summary>
  /// <param name="s">State</param>
  public delegate void ScannerStateListener(ScannerState s);

  /// <summary>
  /// Possible scanner states
  /// </summary>
  public enum ScannerState {
    /// <summary>
    /// DeviceClose() was called
    /// </summary>
    Off,
    /// <summary>
    /// DeviceInit() completed. Scanner is redy for scanning
    /// </summary>
    Ready,
    /// <summary>
    /// Scanning was started. Scanner waits packets from device
    /// </summary>
    Waiting,
    /// <summary>
    /// Last scanning was completed with error or break
    /// </summary>
    Failed,
  }
}
