/*
 * Sets up a test scene for a spherical scanner, captures two or four amplitude and distance
 * pictures of it on one shared angular grid, and packs their pairwise differences into a single
 * grid. The constructor rejects other deflectors, derives the angular step, sets the scene angles
 * and computes the grid origin and size that both later methods read. GetDiffRSP calls
 * ComputePictures, which runs the scene chain once and fills one RSPadM per area. It then copies
 * beds "A" and "D" and writes log amplitude ratios and distance differences before scaling to
 * ticks. With q357 there are two areas and one grid half; otherwise four areas fill two halves
 * separated by 16 columns.
 */
namespace melvania.processing.mflib.project
{
    using System;
    using System.Collections;
    using melvania.CorrLib;
    using melvania.processing.mflib.common;
    using melvania.processing.mflib.work;
    using bs.task;
	using norlania.lib.math;
    using norlania.lib.math.geom;

    /// <summary>
    /// MFDoAdjustCalibr
    /// </summary>
    public class MFDoAdjustCalibr
    {
        MFProject	    Proj;
        MFScene 		MyScn;

        // head surphace resolution
        double		    vres;
        double		    hres;

        double	        X0;	    // origin
        double	        Y0;
        int			    NX;		// grid size
        int			    NY;
        bool 			m_q357;

        public MFDoAdjustCalibr(MFProject _proj) : this(_proj, false, false) {}

        public MFDoAdjustCalibr(MFProject _proj, bool qtop, bool q357)
        {
        	if(!(_proj.Conf.Deflector is melvania.CorrLib.SphericalRayDeflector))
        		throw new System.Exception("Can't adjust calibration for non Spherical scanners");

            Proj = _proj;
            MyScn = Proj.MakeScene();

            // The step is half the head's radians per point but never finer than 0.025 degrees;
            // q357 doubles it afterwards.
            vres = Math.Max(Proj.Head.GetVRes().RadiansPerPoint/2, SphericalAngle.DegToRadians(0.025));
            hres = Math.Max(Proj.Head.GetHRes().RadiansPerPoint/2, SphericalAngle.DegToRadians(0.025));
			
			m_q357 = q357;
			if (q357) {
				vres *= 2;
				hres *= 2;
				}
            // setup scene

            double Z = qtop ? 1 : 30;
            double[] ang = null;

            SphericalAngle aS = Proj.Head.GetAStart();
            double a1 = aS.Deg;
            SphericalAngle aF = Proj.Head.GetAEnd();
            double f1 = aF.Deg;
            int wedge = 7;

            // In q357 mode entries 0, 1, 4 and 5 take the head's start and end angles and the rest
            // stay as written; otherwise the wedge and Z fill the gaps, so with Z = 30 entries 3
            // and 6 become 150 and 210, and with qtop (Z = 1) they become 179 and 181.
            if(m_q357) {
				ang =  new double[] {0.0,   0.0, 45.0, 179.0, 0.0,  0.0, 181.0,315.0};
				ang[0] = a1;
				ang[1] = f1;
				ang[4] = a1;
				ang[5] = f1;
				}
			else {
				ang = new double[] {
									 0.0,   0.0, 60.0, 0.0,  0.0,   0.0, 0.0, 300.0,
									 0.0, 185.0, 60.0, 0.0,  0.0, 185.0, 0.0, 300.0,
								   };
				ang[1] = (double)wedge;
				ang[3] = 180.0-Z;
				ang[5] = (double)wedge;
				ang[6] = 180.0+Z;
				ang[8] = 185.0-(double)wedge;
				ang[11] = 180.0-Z;
				ang[12] = 185.0-(double)wedge;
				ang[14] = 180.0+Z;
				}

            int l = ang.Length;
            SphericalAngle[] angles = new SphericalAngle[l];

            // The array elements start at default values and are set in place from the degree
            // table.
            for (int i = 0; i < l; i++)
                angles[i].Deg = ang[i];

            MyScn.SetAngles(angles, true);

            SphericalRayDeflector  dfl = (SphericalRayDeflector)Proj.Conf.Deflector;
            
            if(m_q357) {
				// The grid starts at the head's start angle, or at the negated end angle when pan
				// is inverted, and spans f1-a1 across by 105 degrees down from 45 degrees.
				X0 = SphericalAngle.DegToRadians(dfl.PanInverted ? -f1 : a1);
				Y0 = SphericalAngle.DegToRadians(45);
				NX = (int)(SphericalAngle.DegToRadians(f1-a1) / hres);
				NY = (int)(SphericalAngle.DegToRadians(105) / vres);
  				const int MAXPTS = 33554432;
				// Coarsens the grid until it holds about MAXPTS points, first making the finer
				// axis match the coarser one, then scaling both by the square root of what is
				// left. Example: hres = vres and NX*NY = 4*MAXPTS gives g = 4, h = 1, then both
				// steps double and NX and NY halve.
				if (NX*NY > MAXPTS) {
					double g = (double)(NX*NY) / MAXPTS;
					if (hres > vres) {
						double h = Math.Min(hres/vres, g);
						vres *= h;
						g /= h;
						}
					else {
						double h = Math.Min(vres/hres, g);
						hres *= h;
						g /= h;
						}
					g = Math.Sqrt(g);
					hres *= g;
					vres *= g;
					NX = (int)(SphericalAngle.DegToRadians(f1-a1) / hres);
					NY = (int)(SphericalAngle.DegToRadians(105) / vres);
					}
				}
			else {
				// The wedge grid is 9 degrees wide, starting at -7 degrees (pan inverted) or -2
				// degrees, and covers 120-Z degrees from 60 degrees down.
				X0 = SphericalAngle.DegToRadians(dfl.PanInverted ? -wedge : 5-wedge);
				Y0 = SphericalAngle.DegToRadians(60);
				NX = (int)(SphericalAngle.DegToRadians(wedge+2) / hres);
				NY = (int)(SphericalAngle.DegToRadians(120-Z) / vres);
				}
        }

        public norlania.lib.math.geom.RSPadM[] ComputePictures()
        {
            // Both chains are cleared and the scene invalidated so a repeated call builds only
            // this call's makers.
            Proj.ClearChain();
            MyScn.ClearChain();
            MyScn.Invalidate();
            
	        int count = m_q357 ? 2 : 4;
            MFCatchSphPic[]	makers = new MFCatchSphPic[count];
            ArrayList       LIST = new ArrayList();

            RSPadM[]    res = new RSPadM[count];

            for (int i = 0; i < count; i++)
            {
                // Every picture uses the same grid, so cell (i, j) refers to the same angle in all
                // of them, which GetDiffRSP relies on.
                res[i] = new RSPadM(new GridRect(X0, hres, NX, Y0, vres, NY));

                // The first and last pictures are treated differently from the middle ones by the
                // third argument; the second argument, the mirror side, is 1 (front) for the even
                // areas and 2 (back) for the odd ones, as the areas alternate.
                makers[i] = new MFCatchSphPic(res[i], 1 + i % 2,
                    !(i == 0 || i == count - 1), (SphericalRayDeflector)Proj.Conf.Deflector, null, null);

                MyScn.AddChain(i, makers[i], LIST);
            }

            // The results are ready in res only after this runs every maker queued in LIST.
            MFProcess.ComputeChain(LIST, "Collect Pictures");
            Proj.ClearChain();
            return res;
        }

        public RSPadCS GetDiffRSP()
        {
            RSPadM[] arrSP = ComputePictures();
            
			int	NXr = 16;
			// Columns 0..NX-1 hold the comparison of area 3 with area 0, columns NX+16.. hold area
			// 1 against area 2, and the 16 columns between stay unset; q357 needs only NX columns.
			int	X0i = 2*NX+NXr;
			if (m_q357) {
				X0i = NX;
			}
			GridRect GR = new GridRect(X0, hres, X0i, Y0, vres, NY);
            RSPadM diffSP = new RSPadM(GR);

            diffSP.AddBedS("A0");
            diffSP.AddBedS("A1");
            diffSP.AddBedF("DA");
            
            MemS A0s = (MemS)diffSP.GetBedArray("A0");
            MemS A1s = (MemS)diffSP.GetBedArray("A1");
            MemF DAs = (MemF)diffSP.GetBedArray("DA");

            diffSP.AddBedI("D0");
            diffSP.AddBedI("D1");
            diffSP.AddBedI("DD");

            MemI D0s = (MemI)diffSP.GetBedArray("D0");
            MemI D1s = (MemI)diffSP.GetBedArray("D1");
            MemI DDs = (MemI)diffSP.GetBedArray("DD");

            diffSP.AddBedB("bContr");

            MemS A2s, A3s; ;
			MemI D2s, D3s;
            MemS A0valid, A1valid;
            MemI D0valid, D1valid;

			if (m_q357) {
				A0valid = (MemS)arrSP[0].GetBedArray("A");
                A1valid = (MemS)arrSP[1].GetBedArray("A");
			    D0valid = (MemI)arrSP[0].GetBedArray("D");
            	D1valid = (MemI)arrSP[1].GetBedArray("D");
            	
            	A2s = null;
				A3s = null;
				
				D2s = null;
				D3s = null;
			}
			else {
                A0valid = (MemS)arrSP[0].GetBedArray("A");
                A1valid = (MemS)arrSP[3].GetBedArray("A");
			 	A3s = (MemS)arrSP[2].GetBedArray("A");
            	A2s = (MemS)arrSP[1].GetBedArray("A");
			    D0valid = (MemI)arrSP[0].GetBedArray("D");
            	D1valid = (MemI)arrSP[3].GetBedArray("D");
				D3s = (MemI)arrSP[2].GetBedArray("D");
            	D2s = (MemI)arrSP[1].GetBedArray("D");
            	}
            for (int i = 0; i < NX; i++)
            {
                for (int j = 0; j < NY; j++)
                {
                    short a0 = A0valid[i, j];
                    short a1 = A1valid[i, j];

                    A0s[i, j] = a0;
                    A1s[i, j] = a1;
					
                    D0s[i, j] = D0valid[i, j];
                    D1s[i, j] = D1valid[i, j];

                    // A cell with a zero amplitude on either side keeps the bed's initial DA and
                    // DD. Example: a1 = 1.01*a0 gives log(1.01)*10000 ≈ 99.5.
                    if (a0 != 0 && a1 != 0)
                    {
                        DAs[i, j] = (float)(Math.Log((double)a1 / (double)a0) * 10000.0);
                        DDs[i, j] = D1s[i, j]-D0s[i, j];
                    }

				if (!m_q357) {
                    short t0 = A3s[i, j];
                    short t1 = A2s[i, j];;

                    A0s[i + NX+NXr, j] = t0;
                    A1s[i + NX+NXr, j] = t1;
					
                    D0s[i + NX+NXr, j] = D3s[i, j];
                    D1s[i + NX+NXr, j] = D2s[i, j];

                    if (t0 != 0 && t1 != 0)
                    {
                        DAs[i + NX+NXr, j] = (float)(Math.Log((double)t1 / (double)t0) * 10000.0);
                        DDs[i + NX+NXr, j] = D2s[i, j]-D3s[i, j];
                    }
					}
                }
            }
            RayInfoEx R = Proj.Conf;
            SphericalRayDeflector sprd = (SphericalRayDeflector)R.Deflector;

            const double TicksPerRadian = 6.835652755764316E+08;
            // Origin and steps are converted to ticks with the same factor the data is scaled by,
            // so the ScanPicCS layout matches the scaled beds.
            diffSP = diffSP.Scale(TicksPerRadian);
            ScanPicCS sp = new ScanPicCS();
            sp.SetRays(sprd);
    		sp.NX=X0i;
    		sp.NY=NY;
    		sp.NX0=NX;
    		sp.NX1=NX;
    		sp.XH1=NX+NXr;
			sp.x0=MyMath.IRound(X0*TicksPerRadian);
			sp.x1=MyMath.IRound(X0*TicksPerRadian);
			sp.y0=MyMath.IRound(Y0*TicksPerRadian);
			sp.dx=hres*TicksPerRadian;
			sp.dy=vres*TicksPerRadian;
			// With only one half in q357 mode, the second half's width and start are zeroed.
			if (m_q357) sp.NX1=sp.XH1=0;
			
			return new RSPadCS(diffSP, sp);
        }
    }
}
