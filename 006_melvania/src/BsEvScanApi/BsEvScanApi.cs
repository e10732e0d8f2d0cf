namespace BsEvScanApi
{
  /// <summary>
  /// Hardware initialization started
  /// </summary>
  public delegate void EVHWInit(object ob, EVHWInitArgs args);

  /// <summary>
  /// Hardware initialization finished
  /// </summary>
  public delegate void EVHWInited(object ob, EVHWInitedArgs args);

  /// <summary>
  /// Instrument connection / state change
  /// </summary>
  public delegate void EVInstrumentConnected(object ob, EVInstrumentConnectedArgs args);

  /// <summary>
  /// Movement started
  /// </summary>
  public delegate void EVMovementStart(object ob, EVMovementStartArgs args);

  /// <summary>
  /// Movement stopped
  /// </summary>
  public delegate void EVMovementStop(object ob, EVMovementStopArgs args);

  /// <summary>
  /// Pan moved
  /// </summary>
  public delegate void EVPanMoved(object ob, EVPanMovedArgs args);

  /// <summary>
  /// Parking complete
  /// </summary>
  public delegate void EVParkingComplete(object ob, EVParkingCompleteArgs args);

  /// <summary>
  /// Scan finished
  /// </summary>
  public delegate void EVScanFinished(object ob, EVScanFinishedArgs args);

  /// <summary>
  /// Scan interrupted
  /// </summary>
  public delegate void EVScanInterrupted(object ob, EVScanInterruptedArgs args);

  /// <summary>
  /// Scan progress
  /// </summary>
  public delegate void EVScanProgress(object ob, EVScanProgressArgs args);

  /// <summary>
  /// Scan started
  /// </summary>
  public delegate void EVScanStarted(object ob, EVScanStartedArgs args);

  /// <summary>
  /// Zero mark found
  /// </summary>
  public delegate void EVZeroMarkFound(object ob, EVZeroMarkFoundArgs args);
}
