/*
 * Renders streamed scanner amplitudes, addressed by pan index and mirror index, into a 2-D preview
 * in pixels. The base class holds the geometry: pan maps to columns and mirror angle to rows;
 * mirror indices in the second half of a turn form a back panel drawn to the right of the front
 * panel, after a GAP-column gap. Subclasses supply StartLine, SetPixel and EndLine, drawing into a
 * grayscale bitmap or into a MemS array of shorts. The base also converts pixels back to 32-bit
 * turn units (GridRect, GetUV) and to degree regions.
 */
namespace melvania.sc.MelraVex
{
	using System;

    /// <summary>
    /// very powerful scanPreview base
    /// implements norlania.lib.math.geom.IScanPicCS 
    /// and  bs.sc.ScanStreaming.IGetAmpPicFromScan
    /// </summary>
    abstract public class ScanPreviewImage : melvania.sc.ScanStreaming.IGetAmpPicFromScan, norlania.lib.math.geom.IScanPicCS
    {
		const int GAP = 16;
		int m_NX;
		int m_X0;
		int m_LX, m_X1;
		int m_Y0;
		int m_LY;
		int m_H,m_W;

		bool m_front;
		bool m_back;
		#region IScanPicCS Members

		public int PixelsPerTurn { get{return m_NX;} }

		public abstract void StartLine();
		public abstract void SetPixel(int _x, int _y, int _a);
		public abstract void EndLine();
		
		public int Height
		{
			get { return m_H; }
		}

		public int Width
		{
			get { return m_W ; }
		}
		/// <summary>
		/// 
		/// </summary>
		/// <param name="_ppd"> resolution in points per degree</param>
		/// <param name="_left">visible range -180...180 </param>
		/// <param name="_right"></param>
		/// <param name="_bottom">visible range -90...90</param>
		/// <param name="_top"></param>
		/// <param name="_front"></param>
		/// <param name="_back"></param>
		protected ScanPreviewImage(double _ppd, double _left, double _right, double _bottom, double _top,
			bool _front, bool _back)
		{
			m_front = _front;
			m_back = _back;
			// Example: ppd=2, left=-90, right=90, bottom=-45, top=45, both panels gives NX=720,
			// X0=-180, LX=360, Y0=-90, LY=180, W=2·360+16=736 and X1=376.
			m_NX = (int)Math.Round(360*_ppd);
			double pdr = m_NX/360.0;
			m_X0 = (int)Math.Round(_left*pdr);
			m_LX = (int)Math.Round(_right*pdr) - m_X0;

			m_Y0 = (int)Math.Round(_bottom*pdr);
			m_LY = (int)Math.Round(_top*pdr) - m_Y0;
			m_H = m_LY;
			m_W = m_front && m_back? 2*m_LX+GAP : m_LX;
			m_X1 = m_front ? m_LX+GAP : 0;

			// -1 marks a mirror row with no previous pan column, so the first line draws no fill.
			m_lastpan = new int[m_NX];
			for(int i=0;i<m_NX;i++)
				m_lastpan[i] = -1;
		}

		#endregion
		int [] m_lastpan;
		public void SetArray(int[] amps, int ind0, int npts, int panIdx, int MirIdx)
		{
			// The unsigned compare rejects pan indices outside [X0, X0+LX) in one test. Columns
			// are mirrored, so the highest pan goes to column 0.
			if((uint)(panIdx-m_X0)>=(uint)m_LX)
				return;
			panIdx = m_LX-1-(panIdx-m_X0);
			StartLine();
			// When this line starts one or two mirror steps past where the last one ended, the
			// start is moved back and the first sample is repeated (Math.Max(i,0)) to close the
			// gap. Any other offset is ignored.
			int shft = LastMirIdx-MirIdx;
			if(shft >=0 || shft < -2) shft = 0;
			MirIdx +=shft;
			for(int i = shft; i < npts; i++)
			{
				int mid = MirIdx++;
				int pidx = panIdx;
				int lp = m_lastpan[mid];
				int a = amps[ind0+Math.Max(i,0)];
				// Fills the columns skipped when this row's pan jumped by 2 or 3. Example: lp=10,
				// pidx=13 sets 11 and 12. A jump of 4 or more is left unfilled.
				if(a!=0 && lp>= 0)
				for(int k = Math.Abs(lp-pidx); k>1 && k<4; k--)
				{
					if(lp < pidx)lp++; else lp--;
					SetPX(lp,mid, a);
				}


				m_lastpan[mid] = pidx;
				SetPX(pidx,mid, a);
			}
			// LastMirIdx is static, so the continuity check is shared by all preview instances.
			LastMirIdx = MirIdx;
			EndLine();
		}

		void SetPX(int p, int m, int a)
		{
			// The back half is folded onto the front's rows (m = NX-1-m) and shifted right by X1.
			// Rows outside the elevation window are dropped, and the row is flipped so higher
			// elevation is drawn nearer the top.
			if(m>= m_NX/2)
			{
				if(!m_back)
					return;
				m = m_NX-1-m;
				p+=m_X1;
			}
			else if(!m_front)
				return;

			m -= m_Y0;
			if((uint)m>=(uint)m_LY) return;

			SetPixel(p,m_LY-1-m, a);
		}
		/// <summary>
		/// surphace pad
		/// sthortly called SPad in former scan class GridRectS
		/// </summary>
		public norlania.lib.math.geom.GridRect GridRect
		{
			get
			{
				// A full turn is 2^32 units, so this is units per pixel. The origin is the right
				// pan edge, negated, because columns run mirrored.
				double ppd = 0x100000000/(double)m_NX;
				int x0 = -norlania.lib.math.MyMath.IRound((m_X0+m_LX)*ppd);
				int y0 =  norlania.lib.math.MyMath.IRound(m_Y0*ppd);
				return new norlania.lib.math.geom.GridRect(x0,ppd, m_W, y0,ppd, m_H);
			}
		}
		#region IScanPicCS Members

		public bool GetXY(int up, int um, out int xr, out int yr)
		{
			xr = yr = 0;
			return false;
		}

		public bool GetXYF(int up, int um, out double x0, out double y0)
		{
			x0 = y0 = 0;
			return false;
		}

		public void GetUV(double ix, double iy, out double u, out double v)
		{
			// Inverse of the pixel mapping in 2^32-per-turn units. Back-panel columns measure from
			// the image's right edge with v negated, and a negative u wraps by one turn.
			double MtoU = 0x100000000/(double)m_NX;
			v = (m_Y0+iy)*MtoU;
			if(m_back && ix >= m_X1)
			{
				u = (m_X0+m_W-1-ix)*MtoU;
				v = -v;
			}
			else	
				u = (m_X0+m_LX-1-ix)*MtoU;
			if(u<0)  u += 0x100000000;
		}

		public norlania.lib.math.geom.VD3 GetPoint(double ix, double iy, double d)
		{
			return new norlania.lib.math.geom.VD3(0, 0, 0);
		}
		public norlania.lib.math.geom.VD3 GetPointSph(double ix, double iy, double d)
		{
			return new norlania.lib.math.geom.VD3(0, 0, 0);
		}
		public int GetStripeId(double um)
		{
			return 0;
		}
		public bool GetStripeInfo(int id, out int x0, out int x1, out int y, out int um)
		{
			x0 = x1 = y = um = 0;
			return false;
		}
		public int NormStripeId(int id)
		{
			// Wraps by one period of 2·LY into [-LY, LY). Example with LY=180: 200 becomes -160,
			// and -200 becomes 160.
			if(id>=-m_LY)
			{
				if(id<m_LY)
					return id;
				return id-2*m_LY;
			}
			return id+2*m_LY;
		}
		#endregion

		#region IScanPicCS Members

		/// <summary>
		/// this transformation makes sense only for the pad original
		/// because the coordinates of the scanner can be rotated
		/// due to the original beam setting or because the SPad is placed
		/// in another optimal, but not zero, position
		/// </summary>
		public int[,] ConvertPointsToCoords(int[,] _pts)
		{
			return null;
		}

		/// <summary>
		/// converts pixels defined as [4] points of {left,right,bottom,top} to degrees
		/// </summary>
		/// <param name="pixels"></param>
		/// <returns></returns>
		public double [][] RegionsToDegrees(int[][] pixels, bool qydown)
		{
			// Each region gives one front entry if it starts inside the front panel and one back
			// entry if it reaches past X1; back elevations are reported as 360 minus the angle.
			// qydown treats t and b as top-down rows and flips them first.
			System.Collections.Generic.List<double[]> lret = new System.Collections.Generic.List<double[]>();
			double degppix = 360.0/m_NX;
			foreach(int[] p in pixels)
			{
				int l =  p[0];
				int rt = p[1];
				int t = p[2];
				int b = p[3];
				if(qydown)
				{
					int na = m_LY-1-b;
					b = m_LY-1-t;
					t = na;
				}
				double deg_bot = (t+m_Y0)*degppix;// bottom
				double deg_top = (b+m_Y0)*degppix;// top

				// front
				if(m_front && l < m_LX)
				{
					double deg_rt = (m_LX-1-l+m_X0)*degppix;
					double deg_lt = (m_LX-Math.Min(rt,m_NX-1)+m_X0)*degppix;
					lret.Add(new double[]{deg_lt,deg_rt,deg_bot,deg_top});
				}
				if(m_back && rt > m_X1)
				{
					l -=m_X1;
					rt -=m_X1;
					double deg_rt = (m_LX-1-Math.Max(l,0) +m_X0)*degppix; 
					double deg_lt = (m_LX-1-Math.Min(rt,m_NX-1)+m_X0)*degppix; 
					lret.Add(new double[]{deg_lt,deg_rt,360-deg_top,360-deg_bot});
				}


			}
			return lret.ToArray();

		}
		static int LastMirIdx = 0;
		#endregion
	}
    public class ScanPreviewBMP : ScanPreviewImage
    {
		System.Drawing.Bitmap m_bmp;
		#region IScanPicCS Members


		public ScanPreviewBMP(double _ppd, double _left, double _right, double _bottom, double _top,
			bool _front, bool _back):
			base(_ppd, _left, _right, _bottom, _top, _front, _back)
		{
			
			m_bmp = new System.Drawing.Bitmap(Width,Height,System.Drawing.Imaging.PixelFormat.Format24bppRgb);
		}
		System.Action m_update;
		public System.Action OnUpdate
		{
			set
			{
				m_update = value;
			}
		}
		public System.Drawing.Bitmap BMP
		{
			get
			{
				return m_bmp;
			}
		}

		public override void StartLine(){}
		public override void SetPixel(int _x, int _y, int _a)
		{
			// Square-root gray scale clamped at 255. Example: 10000 maps to sqrt(32768) = 181, and
			// 20000 reaches 256 and is clamped.
			byte a = (byte)Math.Min(255,(int)Math.Sqrt(_a*3.2768));
			m_bmp.SetPixel(_x,_y,System.Drawing.Color.FromArgb(a,a,a));
		}
        public override void EndLine()
        {
			// The update callback fires once per drawn line.
			if(m_update!=null)
				m_update();
		}


		#endregion

}
   public class ScanPreviewMemS: ScanPreviewImage
    {
		norlania.lib.math.MemS m_amp;
		public ScanPreviewMemS(double _ppd, double _left, double _right, double _bottom, double _top,
			bool _front, bool _back):
			base(_ppd, _left, _right, _bottom, _top, _front, _back)
		{
			m_amp = new norlania.lib.math.MemS(Width, Height);

		}
		public norlania.lib.math.MemS Arr { get {return m_amp;} }
		public norlania.lib.math.geom.RSPadCS  GetRSPadCS()
		{
			norlania.lib.math.geom.GridRect gr = GridRect;
			
			// Wraps the amplitude array as bed A plus a bed named Mask, on the grid of GridRect,
			// so pad coordinates match GetUV.
			norlania.lib.math.geom.RSPadM spad = new norlania.lib.math.geom.RSPadM(gr);
			spad.AddBedA("A",m_amp);
			spad.AddBedB("Mask");
			return new norlania.lib.math.geom.RSPadCS(spad,this);
		}
		#region IScanPicCS Members

		public override void StartLine()
		{
		}
		public override void SetPixel(int _x, int _y, int _a)
		{
			// Silently drops out-of-range pixels. The row is flipped back, so the array row
			// follows elevation upward, and amplitudes are truncated to short.
			if( _x<0 || _x>=m_amp.NX||_y<0 || _y>=m_amp.NY)
				return;
			m_amp[_x, Height-1-_y] = (short)_a;
		}
        public override void EndLine()
        {
		}
        #endregion
    }
}
