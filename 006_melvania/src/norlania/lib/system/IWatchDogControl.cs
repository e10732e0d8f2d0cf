namespace norlania.lib.system
  {
  /// <summary>
  /// Watchdog service
  /// </summary>
  public interface IWatchDogControl
    {
    /// <summary>
    /// temporally stop watchdog
    /// </summary>
    void Stop();
    /// <summary>
    /// start watchdog
    /// </summary>
    void Start();
    /// <summary>
    /// reset  watchdog counter
    /// </summary>
    void MarkActive();
    }
  }
