using System.Drawing;
using norlania.lib.math.geom;
using System.Runtime.InteropServices;

namespace DorviZa
{
  /// <summary>
  /// Processing finished
  /// </summary>
  public delegate void EVProcEnd(object ob, EVProcEndArgs args);

  /// <summary>
  /// Preview processing finished
  /// </summary>
  public delegate void EVProcPreviewEnd(object ob, EVProcPreviewEndArgs args);

  /// <summary>
  /// Processing progress
  /// </summary>
  public delegate void EVProcProgress(object ob, EVProcProgressArgs args);

  /// <summary>
  /// Processing started
  /// </summary>
  public delegate void EVProcStart(object ob, EVProcStartArgs args);

  /// <summary>
  /// Image converter
  /// </summary>
  public interface IImageConverter
  {
    /// <summary>
    /// Maps the range aMin..aMax to a colour ramp from cMin to cMax.
    /// </summary>
    Bitmap Get(int aMin, int aMax, Color cMin, Color cMax);
  }

  /// <summary>
  /// Point file enumerator
  /// </summary>
  public interface IPTSEnumerator
  {
    /// <summary>
    /// UseMemory selects whether the file is held in memory for enumeration.
    /// </summary>
    void Init(string fileName, PtsFormat fmt, bool UseMemory);
    Pts3D Current { get; }
    bool MoveNext();
    void Reset();
  }

  /// <summary>
  /// Scan data processing
  /// </summary>
  [ComVisible(true)]
  public interface IProcessC3D
  {
    /// <summary>
    /// AltYUp is the only parameter not in the 2D version of this interface.
    /// </summary>
    bool ProcessEx(string fnameZendenix, string fnameC3d, string fnamePts, string fnameFilters, string units, bool EqResol, bool bZUp, bool AltYUp, bool bOnGrid, int[] angles, ImageOptions imgOpt);
  }

  /// <summary>
  /// Pixel region to angle converter
  /// </summary>
  public interface IRegionConverter
  {
    double[,] ToAngle(Rectangle[] pixel);
  }

  /// <summary>
  /// Point file formats
  /// </summary>
  public enum PtsFormat
  {
    PLD = 0,
    PTB = 1,
    XYZ = 2,
    XYZRGB = 3,
    /// <summary>
    /// The numbering skips 4 and 5, so these values are not contiguous.
    /// </summary>
    PTC = 6,
    MNS = 7,
    PTS = 8,
    PTX = 9,
    BTX = 10,
    DXF = 11
  }
}
