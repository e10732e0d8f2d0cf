using System;
using System.Runtime.InteropServices;

using BsEvScanApi;
using BsStructScanApi;

namespace IBsScanApi
{
	/// <summary>
	/// Opto-Mechanical hardware component
	/// </summary>
	public interface IHardwareComponentState
	{
		/// <summary>
		/// Opt-Mech Hardware component state
		/// </summary>
		bool State { get; set; }
	}

  /// <summary>
  /// Scanner Interface.
  /// </summary>
  [ComVisible(true)]
  public interface IScanner: IScannerEvents
  {
    #region Common Functions
    /// Common Interface functions
    /// -----------------------------------------------

    /// <summary>
    /// Try Connection to the Scanner
    /// </summary>
    void TryConnection();

    /// <summary>
    /// Identification Number
    /// </summary>
    /// <returns></returns>
    int ScannerID();

    /// <summary>
    /// Return array of strings of scanner configuration names
    /// specified in the .ini file
    /// </summary>
    /// <param name="aParametersFileName">Parameter file</param>
    string[] ScannerConfigs(string aParametersFileName);
    
    /// <summary>
    /// Return array of strings of scanner configuration names
    /// specified in the .ini file from standard location
    /// </summary>
    string[] ScannerConfigs();

    /// <summary>
    /// Return Parameters scanne configuratins
    /// </summary>
    string DefaultScannerConfig();

    /// <summary>
    /// Initialize Hardware based on the parameters in file .ini, which
    /// is usually defined in given configuration format
    /// </summary>
    /// <param name="aParametersFileName">Parameter Configuration</param>
    void InitHardware(string aParametersFileName);

    /// <summary>
    /// Pass Scan Parameters
    /// </summary>
    /// <param name="IParam">Scan Parameters</param>
    void InitHardwareX(IScanParameter IParam);

    /// <summary>
    /// Get scanning param from file
    /// </summary>
    /// <param name="xml">path to file</param>
    /// <returns></returns>
    IScanParameter GetZendenix(string xml);

    /// <summary>
    /// Diconnect scanner
    /// </summary>
    void Disconnect();

    /// <summary>
    /// Is scanner parking position specified flag
    /// </summary>
    bool ParkingPositionSpecified();

    /// <summary>
    /// Return parking azimuth
    /// </summary>
    double ParkingPosition();

    /// <summary>
    /// Parking Azimuth
    /// Move to park azimuth if supported
    /// </summary>
    void ParkAzimuth();

    /// <summary>
    /// Initiate find zero mark for pan move
    /// </summary>
    void LocateZeroMark();

    /// <summary>
    /// After LocateZeroMark() this method is used  
    /// until */OnZeroMarkFound synchronously. Timeout after 30 sec. 
    /// </summary>
    void LocateZeroMarkSync();
    
    /// <summary>
    /// Return current pan angle position
    /// </summary>
    /// <returns></returns>
    double Position();
    
    /// <summary>
    /// Referencing pan move (makes current position a geometric zer)
    /// Equivalent of Position(0.0)
    /// </summary>
    void SetAbsPanZero();

    /// <summary>
    /// Setting Pan Starting Position
    /// </summary>
    void SetZeroPosition();

    /// <summary>
    /// Synchronous move to position
    /// </summary>
    /// <param name="pos">Position</param>
    void MoveToPosition(double pos);

    /// <summary>
    /// Mirror Down
    /// </summary>
    /// <returns><b>True</b> if input value is correct</returns>
    bool MirrorDown();

    /// <summary>
    /// Launch scanner to scan certain area, there are several overloads for test or polygon scanning.<br>
    /// Depending on value of the ZPolygon <i>aPolygon.Type</i> (ZPolygon.PolyType enumeration) two types of scanning is possible: 
    /// RECTANGULAR
    /// CUSTOM (not implemented yet)
    /// </summary>
    /// <param name="aFn">Output filename without extension</param>
    /// <param name="aStart">Start of azimuth</param>
    /// <param name="aEnd">End of azimuth</param>
    /// <param name="aHRes">Horizontal resolution</param>
    /// <param name="aVRes">Vertical Resolution</param>
    /// <param name="aCfg">Scan parameters configuration name</param>
    /// <param name="aOpt">Scan options</param>
    void LaunchScan(string aFn, double aStart, double aEnd, double aHRes, double aVRes, string aCfg, BsStructScanApi.ScanOptions aOpt);
    
    /// <summary>
    /// Launch scanner to scan certain area, there are several overloads for test or polygon scanning.<br>
    /// Depending on value of the ZPolygon <i>aPolygon.Type</i> (ZPolygon.PolyType enumeration) two types of scanning is possible: 
    /// RECTANGULAR
    /// CUSTOM (not implemented yet)
    /// </summary>
    /// <param name="aFn">Output filename without extension</param>
    /// <param name="aPolygon">scanning polygon/area represented as vertical sectors</param>
    /// <param name="aHRes">Horizontal resolution</param>
    /// <param name="aVRes">Vertical Resolution</param>
    /// <param name="aCfg">Scan parameters configuration name</param>
    /// <param name="aOpt">Scan options</param>
    void LaunchScanPolygon(string aFn, ZPolygon aPolygon, double aHRes, double aVRes, string aCfg, BsStructScanApi.ScanOptions aOpt);

    /// <summary>
    /// Stop current scan launched, all interrupted scheduled actions will be lost
    /// </summary>
    void StopCurrentScan();

    /// <summary>
    /// Event fired with every scanner state change - IDLE/SCAN/CALIBRATION etc
    /// </summary>
    event EVInstrumentConnected OnStateChanged;

    /// <summary>
    /// Detailed Log Flag/SW
    /// </summary>
    bool DetailedLog { get; set; }

    /// <summary>
    /// Returns True when ready
    /// </summary>
    /// <returns></returns>
    bool IsIDLE();

    /// <summary>
    /// Stop mirror after scan flag
    /// false - mirror stops instantly. True by default
    /// </summary>
    bool StopMirrorAfterScan { get; set; }

    /// <summary>
    /// Stop mirror motor
    /// </summary>
    void StopMirror();

    /// <summary>
    /// Stop pan (polygon mirror) move instantly - similar to the power off.
    /// </summary>
    void StopPanMove();

    /// <summary>
    /// Sound On/OFF
    /// </summary>
    /// <param name="bOn">True = Sound On, False = Sound Off</param>
    void SoundOn(bool bOn);

    /// <summary>
    /// Comp Rotor State readback
    /// </summary>
    IHardwareComponentState GetMotorFan();

    /// <summary>
    /// Comp Laser State readback
    /// </summary>
    IHardwareComponentState GetOpticalFan();

    /// <summary>
    /// True when IDLE and PC-Bus is mounted, valid only when IDLE()==True
    /// </summary>
    bool IsUSBReady();

    /// <summary>
    /// Get Calculator for Configuration
    /// From now not supposed to be used.
    /// </summary>
    /// <param name="_cfg">configuration name</param>
    /// <returns>Calculator Interface</returns>
    IScannerCalculator GetCalculator(string _cfg);

    /// <summary>
    /// Create Calculator
    /// </summary>
    /// <returns>Calculator Interface</returns>
    IScannerCalculator CreateCalculator();
    #endregion
	}
}
