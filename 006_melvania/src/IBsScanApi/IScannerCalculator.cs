using System.ServiceModel;
using System.ServiceModel.Description;
using System.Runtime.InteropServices;
using BsStructScanApi;

namespace IBsScanApi
{
  /// <summary>
  /// Scan resolution related interface
  /// </summary>
  [ComVisible(true)]
  [ServiceContract]
  public interface IScannerCalculator
  {
    /// <summary>
    /// Initialize
    /// </summary>
    void Initialize(object _obj);

    /// <summary>
    /// IsInitialized
    /// </summary>
    bool IsInitialized();


    /// <summary>
    /// Set Sector
    /// </summary>
    /// <param name="_HRes">Horizontal Resolution (step)</param>
    /// <param name="_VRes">Vertical Resolution (step)</param>
    /// <param name="_left">Left angle</param>
    /// <param name="_right">Right angle</param>
    [OperationContract]
    void SetSector(double _HRes, double _VRes, double _left, double _right);

    /// <summary>
    /// Set Sector
    /// </summary>
    /// <param name="_HRes">Horizontal Resolution (step)</param>
    /// <param name="_VRes">Vertical Resolution (step)</param>
    /// <param name="_areas">Scan Sectors, none or NaN pitch means skip</param>
    [OperationContract]
    void SetAreas(double _HRes, double _VRes, ZPolygon _areas);

    /// <summary>
    /// Get scan estimations
    /// </summary>
    /// <param name="aTime">estimated time (s.)</param>
    /// <param name="aNbPoints">estimated number of points</param>
    /// <param name="aFileSize">estimated output file size</param>
    [OperationContract]
    void GetScanEstimations(out double aTime, out long aNbPoints, out double aFileSize);

    /// <summary>
    /// Minimum axial point spacing for given vertical step
    /// considering hardware limitations
    /// </summary>
    /// <param name="vres">vertical step</param>
    [OperationContract]
    double MinHorDens(double vres);

    /// <summary>
    /// Maximum axial point spacing for given vertical step
    /// considering hardware limitations
    /// </summary>
    /// <param name="vres">vertical step</param>
    [OperationContract]
    double MaxHorDens(double vres);

    /// <summary>
    /// Minimum vertical point spacing (for current configuration)
    /// </summary>
    double MinVertDens { [OperationContract] get; }

    /// <summary>
    /// Maximum vertical point spacing (for current configuration)
    /// </summary>
    double MaxVertDens { [OperationContract] get; }

    /// <summary>
    /// Minimum equal point spacing 
    /// considering hardware limitations - same as at front
    /// </summary>
    double MinEqDens { [OperationContract] get; }

    /// <summary>
    /// Maximum axial point spacing (for current configuration)
    /// </summary>
    double MaxEqDens { [OperationContract] get; }

    /// <summary>
    /// Corrects resolution if not supported by hardware
    /// </summary>
    /// <param name="_hres">horizontal step to be corrected</param>
    /// <param name="_vres">vertical step to be corrected</param>
    /// <param name="_eq">points equal spacing flag</param>
    [OperationContract]
    void CorrectDensity(ref double _hres, ref double _vres, bool _eq);

    /// <summary>
    /// Sets calculator to the configuration _cfg
    /// </summary>
    /// <param name="_cfg">configuration name</param>
    [OperationContract]
    void SetConfiguration(string _cfg);
  
  }
}
