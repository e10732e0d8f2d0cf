namespace melvania.lib.Interfaces
{
	//############### points/stripes
	public struct ScPoint
	{
		public int D;       //distance from camera
		public ScAngle P;     //horizontal angle
		public ScAngle M;     //vertical angle (horizon=0)
		public ScPoint (int _d, ScAngle _p, ScAngle _m) {
			D=_d; P=_p; M=_m; }
		public ScPoint (double _d, ScAngle _p, ScAngle _m) {
			// The distance is rounded to an integer unit.
			D=norlania.lib.math.MyMath.IRound(_d); P=_p; M=_m; }
		public void Set (int _d, ScAngle _p, ScAngle _m) {
			D=_d; P=_p; M=_m; }
		};
	public struct ScPointInLine
	{
		public int D;       //distance from camera
		public ScAngle P;     //horizontal angle
		public ScAngle M;     //vertical angle (horizon=0)
		public int A;       //speed
		public int F;       //points flags
		public ScPointInLine (int _d, ScAngle _p, ScAngle _m, int _am, int _flg) {
			D=_d; P=_p; M=_m; A=_am; F=_flg; }
		public ScPointInLine (double _d, ScAngle _p, ScAngle _m, int _am, int _flg) {
			D=norlania.lib.math.MyMath.IRound(_d); P=_p; M=_m; A=_am; F=_flg; }
		public void Set (int _d, ScAngle _p, ScAngle _m, int _am, int _flg) {
			D=_d; P=_p; M=_m; A=_am; F=_flg; }
		};


	// A stripe of points

	public class ScPointStripe
	{
	  public ScPointInLine[] Pts;
	  public int NPts;
	  public ScAngle Pan0;      //panorama angle
	  public ScAngle Mirr0;       //mirror angle
	  public ScAngle  DMirr;      //angle between centers of disks
    /// <summary>
    /// The sign of DMirr decides the front or back side; zero counts as not front.
    /// </summary>
    public bool IsFront { get {return (DMirr.Value > 0);} }
		public int NArea;
	  public int NProc;
		};
	//####################################################################################
	///A rectangular subzone of a rectangular scan area
	public struct AreaRect
	{
	  public ScAngle Left,   ///< left angle
	         Right,  ///< right angle
	         Top,    ///< top angle
	         Bottom; ///< bottom angle

	  public bool IsFront {
	     // Front scans run top to bottom, so Top is above Bottom; equal values count as not front.
	     get { return (Top.Value > Bottom.Value); }   //for panorama scan points go from top to bottom
		 }
	}
}//namespace
