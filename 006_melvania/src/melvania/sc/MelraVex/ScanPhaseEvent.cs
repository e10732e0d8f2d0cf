using System;

namespace melvania.sc.MelraVex {
  /// <summary>
  /// Delegate for IScanner.WorkPhaseChanged-event
  /// </summary>
  public delegate void ScanListener(ScanPhaseEventArgs e);

  /// <summary>
  /// identifye of event (phase transition)
  /// </summary>
  public enum ScanPhaseEvent {
    /// <summary>
    /// Scanner finished pre-meausuring phase.
    /// Section parameters are changed fter the calculations
    /// </summary>
    ZCalibration,
    /// <summary>
    /// Scanner initiated measurement phase.
    /// </summary>
    Work,
    /// <summary>
    /// Started Scanning
    /// </summary>
    StartScan,
    /// <summary>
    /// Finished Scanning normal (without errors/breakes)
    /// </summary>
    EndScan,
    /// <summary>
    /// Finisged Scanning with errors/breakes
    /// </summary>
    FailScan,
    /// <summary>
    /// Informational event, section parameters are changed withoot Zcalibration phase
    /// </summary>
    Info,

    }
}
