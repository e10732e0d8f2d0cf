using System;

using melvania.lib.StreamFormats;

namespace melvania.sc.ScanStreaming
{
  //---------------------------------------------
  public class Const
  //---------------------------------------------
  {
    public const int POINTS_PER_SECT = 14;   // # of angular points per Section
    public const int ASect_LInfo     = 4;    // # of DWORDs in Section Info

    public const int NFIRSTWORDS     = 8;
    public const int LDSPBUF         = 6;
    public const int MAX_ANG_SPEED   = 14400;

    public const UInt32 LANGS_MASK      = 0x000fffff;             // # of stored angular points before correction
    /// <summary>
    /// One turn holds 2^20 angle points.
    /// </summary>
    public const UInt32 LANGS_PER_TURN  = (LANGS_MASK + 1);       // Enough to Processing without angle wrapping
    public const int WORDSPERPOINT      = 2;                      // number of 32-words for 1 point
  }
}
