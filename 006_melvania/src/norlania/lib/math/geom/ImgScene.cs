/*
 * Maps an equirectangular bitmap onto a spherical grid whose column width sets the angular step
 * for both axes. GetRSPadM turns pixels into brightness amplitudes, and GetColor samples a colour
 * for a 3D direction, first applying the SetTrans transform if one is set.
 */
using System;
using System.Drawing;
using SDL = System.Drawing;

namespace norlania.lib.math.geom
{
	public class ImgScene : IDisposable
	{
		private SDL.Bitmap
			m_img;
		private int
			m_nx, m_ny;
		private GridRect
			m_sph;
		private Matr
			m_trans = null;
		
		public ImgScene(string _fname) : this(new Bitmap(_fname)) { }
		public ImgScene(Bitmap _img) {
			m_img = _img;
			m_nx = _img.Width;
			m_ny = _img.Height;

			// Square cells: with 360 columns the step is π/180, so column centres sit at 0.5°,
			// 1.5° and so on. The Y origin puts the top row's centre at π/2.
			double stepx = Math.PI * 2 / m_nx;
			m_sph = new GridRect(stepx / 2, stepx, m_nx,
					Math.PI / 2 - stepx * (m_ny - 0.5), stepx, m_ny);
		}
		
		/// <summary>
		/// функция для перевода k-ra (в одну пикселю) в bw
		/// </summary>
		public RSPadM GetRSPadM ()
		{
			MemS img = new MemS (m_nx, m_ny);
			
			for (int i = 0; i < m_nx; i++)
				for (int j = 0; j < m_ny; j++)
				{
					// Rows are flipped so that j = 0 is the bottom image row.
					Color c = m_img.GetPixel(i, m_ny - 1 - j);
					int c4 = ImgScene.GetAmpFromRGB(c.R, c.G, c.B);
					// The maximum amplitude is 1,300,500,000, so a shift by 16 gives at most
					// 19843, which fits a short.
					img[i, j] = (short) (c4 >> 16);
				}
			
			RSPadM rsp = new RSPadM (m_sph);
			rsp.AddBedA("A", img);
			rsp.AddBedB("bUserMask");

			return rsp;
		}

		public static int GetAmpFromRGB (int _R, int _G, int _B)
		{
			// The weights 30/59/11 apply to squared channels, and the largest result still fits an
			// int.
			return (_R * _R * 30 + _G * _G * 59 + _B * _B * 11) * 200;
		}
		
		/// <summary>
		/// Seamless join to GridRect class
		/// </summary>
		public GridRect SphGridRect { get { return m_sph; } }
		
		public void SetTrans (Matr _trans) { m_trans = _trans; }

		/// <summary>
		/// GetColor
		/// </summary>
		public Color GetColor(VD3 pt)
		{
			if (m_trans != null)
				pt = m_trans.Apply(ref pt);

			pt = pt.ToSpherical ();
			double phi = pt.X;
			// Wraps azimuth into [0, 2π) to match the grid's X range.
			if (phi < 0) phi += Math.PI * 2;
			
			int i = m_sph.XGrid.DToI(phi);
			int j = m_ny - 1 - m_sph.YGrid.DToI(pt.Y);
			// Directions that fall outside the grid return black.
			if(i >= 0 && i < m_nx && j >= 0 && j < m_ny) return m_img.GetPixel(i, j); 
			else return Color.Black;
		}

        public void Dispose()
        {
			if(m_img != null)
			{
				m_img.Dispose();
				m_img = null;
			}
        }
	}
}
