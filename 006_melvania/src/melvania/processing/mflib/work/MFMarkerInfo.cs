namespace melvania.processing.mflib.work
{
	/// <summary>
	/// Search options for markers; radii in micrometres, angles in angle units.
	/// </summary>
	public class MFMarkersOptions
	{
		/// <summary>
		///  Search window (one degree)
		/// </summary>
		public int		SSize		= 11930465;
		public double	SPRad		= 0;
		public double	SPRMin		= 15e+03;
		public double	SPRMax		= 25e+04;
		public double	SPCapAngle	= 0;
		public double	RaySize		= 0;
		public double	RayFocus	= 1e7;
		public bool		SPUseCenter	= true;
	}

	/// <summary>
	/// One marker to look for: its name, type (Mode), search area (a0..a3) and radius (R).
	/// </summary>
	public class MFMarkerInfo
	{
		public string			Name;
		public int				Mode;
		public int				a0, a1, a2, a3;
		public double			R;
		public MFMarkersOptions	Opt;

		public MFMarkerInfo( string name, int mode, int _a0, int _a1, int _a2, int _a3, double r, MFMarkersOptions opt )
		{
			Name	= name;
			Mode	= mode;
			a0		= _a0;
			a1		= _a1;
			a2		= _a2;
			a3		= _a3;
			R		= r;
			Opt		= opt != null ? opt : new MFMarkersOptions();
		}
	}
}
