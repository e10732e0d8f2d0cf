/*
 * Numbers the marker target kinds with explicit values; no member uses 2.
 */
using melvania.core.math.geom;

namespace norlania.lib.math.geom {
  /// <summary>
  /// Marker target types
  /// </summary>
  public enum MarkerType
    {
    Nomarker     = 0,
    Unknown      = 1,
    
    Rectangular  = 3,
    Circular     = 4,
    Spherical    = 5,
    }

  
  }
