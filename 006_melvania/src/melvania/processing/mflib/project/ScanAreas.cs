/*
 * Turns rectangular regions into pan/tilt areas in 32-bit angle units, where 2^32 is one full
 * turn, and derives the merged extents needed to lay out a scan picture. The regions can be raw
 * angle quadruples, picture pixel boxes or bit-mask parts. Every constructor ends in InitAngles,
 * which clips each area's pan edges to the PStart..PEnd window and sorts areas into two passes by
 * the sign of their tilt midpoint. Second-pass areas carry negated, swapped tilt values, which
 * _AddAreas writes and which InitAngles and FindCS undo. FindCS uses the merged extents to size a
 * two-pass picture coordinate system and one sub-picture per area.
 */
namespace melvania.processing.mflib.project
{
    using System;
    using System.Collections;
    using norlania.lib.math;
    using melvania.CorrLib;
    using melvania.lib.Collections;
    using melvania.lib.Gen;
    using melvania.lib.Interfaces;
    using melvania.processing.mflib.common;
    using melvania.processing.mflib.readc3d;
    using melvania.processing.mflib.work;
    using norlania.lib.math.geom;

    /// <summary>
    /// Each area is one row of Angles, holding left pan, right pan, top tilt and bottom tilt in
    /// that order.
    /// </summary>
    public class ScanAreas {
        private const int GAP=8;
        /// <summary>
        /// Number of rows in Angles; the int[,] constructor derives it as the total element count
        /// divided by four.
        /// </summary>
        public int NAreas;
        public int[,] Angles;
        public int PStart;
        public int PEnd;
        /// <summary>
        /// Each group of four input angles is left, right, top, bottom. A tilt range that contains
        /// the half-turn value hpi (2^31), compared as unsigned, is split at hpi into two areas.
        /// Each half is kept only if it is longer than gap, which is 2^31/10800 = 198841 units.
        /// </summary>
        public ScanAreas(int pstart, int pend, SphericalAngle[] angles) {
            PStart=pstart;
            PEnd=pend;
            int ninp=angles.Length/4;
            ArrayList uu=new ArrayList();
            const uint hpi=unchecked((uint)Int32.MinValue);
            int gap= (int)(hpi/10800);
            for(int i=0; i<ninp;i++) {
                int angt=MyMath.IRound(angles[i*4+2].Units);
                int angb=MyMath.IRound(angles[i*4+3].Units);
                int angl=MyMath.IRound(angles[i*4+0].Units);
                int angr=MyMath.IRound(angles[i*4+1].Units);
                // Example: angt = 2^31-1000 and angb = 2^31+500000. Here hpi-angt = 1000 is not
                // above gap, so only the part from hpi+1 to angb is added, and hpi+1 cast to int
                // becomes Int32.MinValue+1.
                if((uint)angt <= hpi && (uint)angb >= hpi) {
                    if((int)(hpi-angt) > gap) uu.Add(new int[]{angl,angr,angt,(int)(hpi-1)});
                    if((int)(angb-hpi) > gap) uu.Add(new int[]{angl,angr,unchecked((int)(hpi+1)),angb});
                } else {
                    // Ranges that do not straddle hpi pass through unchanged.
                    uu.Add(new int[]{angl,angr,angt,angb});
                }
            }
            InitAnglesByArrayList(uu);
        }

        /// <summary>
        /// Copies the caller's n-by-4 array, so the clipping done by InitAngles does not alter the
        /// caller's data.
        /// </summary>
        public ScanAreas(int pstart, int pend, int[,] angles) {
            NAreas=angles.Length/4;
            Angles=(int[,])angles.Clone();
            PStart=pstart;
            PEnd=pend;
            InitAngles();
        }
        /// <summary>
        /// Builds one area per mask part numbered 1..np by SplitMap; when SplitMap reports no
        /// parts, the whole NX by NY mask becomes a single box.
        /// </summary>
        public ScanAreas(BitMask bm, ScanPicCS usc) {
            PStart=usc.GetStart();
            PEnd=usc.GetEnd();
            int np;
            MemI map=bm.SplitMap(out np);
            ArrayList uu=new ArrayList();
            if(np == 0) {
                _AddAreas(uu,usc,new int[]{0,bm.NX, 0, bm.NY});
            } else {
                for(int i=1; i<=np; i++) {
                    int[] bb=BitMask.BoundBox(map,i); // include first line
                    bb[0]--;//Convert to central-is-zero
                    bb[2]--;//Convert to central-is-zero
                    _AddAreas(uu,usc,bb);
                }
            }
            InitAnglesByArrayList(uu);
        }
        /// <summary>
        /// Each group of four points is x-from, x-to, y-from, y-to in a picture drawn at the given
        /// zoom. The end values get +1 so the box covers its last pixel, then every value is
        /// divided by zoom and rounded.
        /// </summary>
        public ScanAreas(int[] points, ScanPicCS ucs, double zoom, bool qdown) {
            PStart=ucs.GetStart();
            PEnd=ucs.GetEnd();
            int npts=points.Length/4;
            ArrayList uu=new ArrayList();
            for(int i=0; i<npts; i++) {
                int[] bb=new int[4];
                bb[0]=MyMath.IRound(points[i*4]/zoom);
                bb[1]=MyMath.IRound((points[i*4+1]+1)/zoom);
                bb[2]=MyMath.IRound(points[i*4+2]/zoom);
                bb[3]=MyMath.IRound((points[i*4+3]+1)/zoom);
                if(qdown) { // Inverted Y axis from bottom
                    // Flips the rows: with NY = 100 and rows 10..20, the box becomes rows 79..89,
                    // still ordered from before to.
                    int it=ucs.NY-1-bb[2];
                    bb[2]=ucs.NY-1-bb[3];
                    bb[3]=it;
                }
                _AddAreas(uu,ucs,bb);
            }
            InitAnglesByArrayList(uu);
        }
        /// <summary>
        /// Converts each area to degrees at 2^32/360 units per degree, so 2^30 units give 90. The
        /// tilt bottom gets 360 added when it is below the top, which keeps the pair ascending. The
        /// left pan is passed to MyMath.Fraction with the PStart angle p, and the right pan with
        /// the resulting left value; both are logged.
        /// </summary>
        public double[,] GetAnglesDeg() {
            double[,] ret=new double[NAreas,4];
            double p=PStart/(4294967296.0/360);
            LogWin.Default.Log.WriteLine("GetAnglesDeg: p0={0:F4}", p);
            for(int i=0; i< NAreas; i++) {
                ret[i,2]=Angles[i,2]/(4294967296.0/360);
                ret[i,3]=Angles[i,3]/(4294967296.0/360);
                if(ret[i,2] > ret[i,3])ret[i,3]+=360; // compensate y-angle inverting in project
                double t=Angles[i,0]/(4294967296.0/360);
                double u=Angles[i,1]/(4294967296.0/360);
                t=MyMath.Fraction(t,360,p);
                u=MyMath.Fraction(u,360,t);
                ret[i,0]=t;
                ret[i,1]=u;
                LogWin.Default.Log.WriteLine("GetAnglesDeg: a0={0:F4}, a1={1:F4}", t, u);
            }
            return ret;
        }
        /// <summary>
        /// bb is left column, right column, top row and bottom row in picture pixels, and a box of
        /// zero width or height adds nothing. Rows map to tilt as row*dy+y0. The picture holds the
        /// first pass in columns 0..NX0 and the second pass over NX1 columns from column XH1; each
        /// pass the box overlaps adds one area.
        /// </summary>
        private void _AddAreas(ArrayList arr, ScanPicCS sc, int[] bb) {
            if(bb[0]==bb[1] || bb[2] == bb[3]) return;
            int at=MyMath.IRound(bb[2]*sc.dy+sc.y0);
            int ab=MyMath.IRound(bb[3]*sc.dy+sc.y0);
            // Use the fact that Row angle values are not 360-capped
            bool qj=sc.PanInverted;
            if(sc.NX0 != 0) { // First pass
                // Example: NX0 = 100 and columns 90..120 give first-pass columns 90..100.
                int br=bb[0];
                int bl=Math.Min(bb[1],sc.NX0);
                if(bl > br) {
                    int al=MyMath.IRound(br*sc.dx+sc.x0);
                    int ar=MyMath.IRound(bl*sc.dx+sc.x0);
                    // With inverted pan, the edges are negated and swapped so that left stays the
                    // smaller value.
                    if(qj) { int jj=al; al=-ar; ar=-jj; };
                    arr.Add(new int[]{al,ar,at,ab});
                }
            }
            if(sc.NX1 != 0) { // Second pass
                int xh=sc.XH1;
                // Example: XH1 = 108, NX1 = 50 and columns 90..120 give second-pass columns 0..12.
                int br=Math.Max(bb[0]-xh,0);
                int bl=Math.Min(bb[1]-xh,sc.NX1);
                if(bl > br) {
                    int al=MyMath.IRound(br*sc.dx+sc.x1);
                    int ar=MyMath.IRound(bl*sc.dx+sc.x1);
                    if(qj) { int jj=al; al=-ar; ar=-jj; };
                    // Second-pass tilt is stored negated and swapped; InitAngles later recognises
                    // such areas by their negative tilt midpoint.
                    arr.Add(new int[]{al,ar,-ab,-at});
                }
            }
        }
        /// <summary>
        /// Copies the collected int[4] rows into Angles, then runs the shared setup in InitAngles.
        /// </summary>
        private void InitAnglesByArrayList(ArrayList uu) {
            NAreas=uu.Count;
            Angles=new int[NAreas,4];
            for(int i=0; i<NAreas; i++) {
                int[] aa=(int[])uu[i];
                for(int j=0; j<4; j++) 
                    Angles[i,j]=aa[j];
            }
            InitAngles();
        }

        /// <summary>
        /// For each area this clips the pan to the PStart..PEnd window and assigns the area to pass
        /// 0 or pass 1. It then widens that pass's pan extent (al0/ar0 or al1/ar1) and merges the
        /// area's tilt into asupport..atop. Pan values are compared as unsigned offsets from
        /// PStart, so a range that wraps past the int limit is measured like any other.
        /// </summary>
        private void InitAngles() { // PStart must be set
            q0=q1=false;
            for(int i=0; i<NAreas; i++) {
                int at=Angles[i,2];
                int ab=Angles[i,3];
                int al=Angles[i,0];
                int ar=Angles[i,1];

                // Example with PStart 0 and PEnd 1000: left 900 and right 100 give dl 900 and dr
                // 100. Since dr is below dl but not above len-dl = 100, dr is clipped to 1000 and
                // the area becomes 900..1000. Left -50 and right 200 put dl at 2^32-50, outside
                // the window, with dr below it, so dl becomes 0 and the area is 0..200.
                uint len=(uint)(PEnd-PStart);
                uint dl=(uint)(al-PStart);
                uint dr=(uint)(ar-PStart);

                // Align on pan boundary
                if(dl<len) {
                    if(dr<dl && dr>len-dl) dl=0;
                    else if(dr>len || dr<dl) dr=len;
                } else if(dr<dl) {
                    dl=0;
                    if(dr>len) dr=len;
                }
                Angles[i,0]=al=PStart+(int)dl;
                Angles[i,1]=ar=PStart+(int)dr;
                // The tilt midpoint adds the unsigned half difference to the top, so a wrapped
                // difference does not turn the half negative.
                int avg=at+(int)((uint)(ab-at)>>1);
                if(avg<0) { // if >0 - all angles are corrected by project (inverted)
                    int p=at;
                    at=-ab;
                    ab=-p;
                    if(q1) {
                        // The pass-1 extent grows to the smallest left offset and the largest
                        // right offset from PStart seen so far; pass 0 below works the same way.
                        al1=PStart+(int)Math.Min((uint)(al1-PStart),(uint)(al-PStart));
                        ar1=PStart+(int)Math.Max((uint)(ar1-PStart),(uint)(ar-PStart));
                    } else {
                        al1=al; ar1=ar; q1=true;
                    }
                } else if(q0) {
                    al0=PStart+(int)Math.Min((uint)(al0-PStart),(uint)(al-PStart));
                    ar0=PStart+(int)Math.Max((uint)(ar0-PStart),(uint)(ar-PStart));
                } else {
                    al0=al; ar0=ar; q0=true;
                }
                // A negative top becomes 0 and a negative bottom becomes Int32.MaxValue before the
                // union.
                if(at < 0) at=0; 
                if(ab < 0) ab=Int32.MaxValue; 
                // The first area seeds the tilt range; later areas are merged into it with
                // AngleMath.Union.
                if(i==0) {
                    asupport=at;
                    atop=ab;
                } else {
                    AngleMath.Union(ref asupport, ref atop, at, ab);
                }
            }
        }

        /// <summary>
        /// Merged lowest (asupport) and highest (atop) tilt over all areas.
        /// </summary>
        public int asupport=0, atop=0;

        /// <summary>
        /// Pan extent of the first-pass areas, meaningful only when q0 is true.
        /// </summary>
        public int al0=0, ar0=0;
        /// <summary>
        /// Pan extent of the second-pass areas, meaningful only when q1 is true.
        /// </summary>
        public int al1=0, ar1=0;
        /// <summary>
        /// Tell whether any area of pass 0 (q0) or pass 1 (q1) was found.
        /// </summary>
        public bool q0=false, q1=false;

        /// <summary>
        /// Same as the overload below, using the one step dx for both pan and tilt.
        /// </summary>
        internal static ScanPicCS FindCS(int pstart, int pend, int[,] areas, double dx,
            IRayDeflector defl, out SubPicture[] spic) {
            return FindCS(pstart, pend, areas, dx,dx,defl, out spic);
        }

        /// <summary>
        /// Builds a ScanPicCS whose rows cover the merged tilt range and whose columns hold pass 0
        /// and then pass 1. It also fills spic with one SubPicture per input area, giving the
        /// area's grid rectangle and its column and row offset in that picture.
        /// </summary>
        internal static ScanPicCS FindCS(int pstart, int pend, int[,] areas, double dx, double dy,
            IRayDeflector defl, out SubPicture[] spic) 
        {
            ScanAreas scp=new ScanAreas(pstart,pend,areas);
            int n0x=0;
            int n1x=0;
            int xh1=0;
            int ahb=scp.asupport;
            int al0=pstart;
            int al1=pstart;
            // Rows are (atop-asupport)/dy rounded, plus one so that both ends are included.
            int nyy=MyMath.IRound((uint)(scp.atop-ahb)/dy)+1;
            if(scp.q0) { // Have 0-pass angles
                al0=scp.al0;
                n0x=MyMath.IRound((uint)(scp.ar0-al0)/dx)+1;
            }
            if(scp.q1) { // Have 1-pass angles
                al1=scp.al1;
                n1x=MyMath.IRound((uint)(scp.ar1-al1)/dx)+1;
            }
            int nxx=n0x+n1x;
            // Example: 100 pass-0 columns and 50 pass-1 columns give NX = 158, with the second
            // pass starting at column XH1 = 108.
            if(n0x != 0 && n1x != 0) {
                // Insert 8 extra points
                nxx+=8;
                xh1=nxx-n1x;
            }
            if(defl.IsPanInverted()) {
                // With inverted pan, each origin is negated and moved by its pass width, so
                // columns still increase from the origin.
                if(n0x>0) al0=-al0-MyMath.IRound(dx*n0x);
                if(n1x>0) al1=-al1-MyMath.IRound(dx*n1x);
            }
            ScanPicCS ret=new ScanPicCS();
            ret.SetRays(defl);
            ret.NX=nxx;
            ret.NY=nyy;
            ret.NX0=n0x;
            ret.NX1=n1x;
            ret.XH1=xh1;
            ret.x0=al0;
            ret.x1=al1;
            ret.y0=ahb;
            ret.dx=dx;
            ret.dy=dy;
            spic=new SubPicture[scp.NAreas];
            // Find sub-picture sizes
            for(int i=0; i<scp.NAreas; i++) {
                SubPicture sp=new SubPicture();
                // Uses the caller's area values, not the ones clipped by InitAngles.
                int at=areas[i,2], ab=areas[i,3];
                int arat=areas[i,0];
                int arab=areas[i,1];
                if(defl.IsPanInverted()) {
                    arat=-areas[i,1];
                    arab=-areas[i,0];
                }
                // The same midpoint test as in InitAngles decides the pass.
                int avg=at+(int)((uint)(ab-at)>>1);
                if(avg>=0) {
                    if(at<0) at=0;
                    if(ab<0) ab=Int32.MaxValue;
                    // Column offset and width come from the unsigned pan distance to the pass
                    // origin; row offset and height come from the tilt distance to asupport.
                    int brat=MyMath.IRound((uint)(arat-al0)/dx);
                    int brab=MyMath.IRound((uint)(arab-al0)/dx)-brat;
                    int bbat=MyMath.IRound((at-ahb)/dy);
                    int bbab=MyMath.IRound((ab-ahb)/dy)-bbat;
                    sp.Part=new GridRect(al0+brat*dx,dx,brab,
                        ahb+bbat*dy, dy, bbab);
                    sp.RevDir=false;
                    sp.X0=brat;
                    sp.Y0=bbat;
                } else {
                    // Pass-1 tilt is un-negated first; its columns are then shifted by XH1 and
                    // RevDir is set.
                    int p=-at;
                    at=-ab;
                    ab=p;
                    if(at<0) at=0;
                    if(ab<0) ab=Int32.MaxValue;
                    int brat=MyMath.IRound((uint)(arat-al1)/dx);
                    int brab=MyMath.IRound((uint)(arab-al1)/dx)-brat;
                    int bbat=MyMath.IRound((at-ahb)/dy);
                    int bbab=MyMath.IRound((ab-ahb)/dy)-bbat;
                    sp.Part=new GridRect(al1+brat*dx,dx,brab,
                        ahb+bbat*dy, dy, bbab);
                    sp.RevDir=true;
                    sp.X0=brat+xh1;
                    sp.Y0=bbat;
                }
                sp.InvPan=defl.IsPanInverted();
                spic[i]=sp;
            }
            return ret;
        }
        // Finds the bottom point in Areas
        internal static int FindBottom(int[,] Angles) {
            // A PEnd of -1 makes the unsigned pan window 2^32-1 long; only the merged lowest tilt,
            // asupport, is returned.
            ScanAreas scp=new ScanAreas(0,-1,Angles);
            return scp.asupport;
        }
    }

}
