using System.Runtime.InteropServices;
using DorviZa;

namespace DorviZa2D
{
  /// <summary>
  /// Processing finished
  /// </summary>
  public delegate void EVProcEnd(object ob, EVProcEndArgs args);

  /// <summary>
  /// Processing progress
  /// </summary>
  public delegate void EVProcProgress(object ob, EVProcProgressArgs args);

  /// <summary>
  /// Processing started
  /// </summary>
  public delegate void EVProcStart(object ob, EVProcStartArgs args);

  /// <summary>
  /// Scan data processing
  /// </summary>
  [ComVisible(true)]
  public interface IProcessC3D
  {
    /// <summary>
    /// This has the same name as the 3D interface but has no AltYUp parameter, so the two are not
    /// interchangeable.
    /// </summary>
    bool ProcessEx(string fnameZendenix, string fnameC3d, string fnamePts, string fnameFilters, string units, bool EqResol, bool bZUp, bool bOnGrid, int[] angles, ImageOptions imgOpt);
  }
}
