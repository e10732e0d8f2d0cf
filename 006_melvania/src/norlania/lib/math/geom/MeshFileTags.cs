namespace norlania.lib.math.geom
  {
  /// <summary>
  /// constants for mesh file understanding
  /// </summary>
	public enum MeshFileTags {
		HEAD  = 0,
		TRG_POINTS = 1,
		TRG_FACES  = 2,

		/// <summary>
		/// NOCOLOR shares value 0 with HEAD, so a raw 0 matches both names; compare by value.
		/// </summary>
		NOCOLOR = 00,
		COLOR4  = 04,
		COLOR8  = 05,
		COLOR12 = 06,
		COLOR24 = 07,

		}
  }
