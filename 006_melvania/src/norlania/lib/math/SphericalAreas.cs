using System;
using System.Collections.Generic;
using System.Linq;

namespace norlania.lib.math
{
	/// <summary>
	/// Р—Р°РґР°РЅРёРµ РѕР±Р»Р°СЃС‚РµР№ СЃРєР°РЅРёСЂРѕРІР°РЅРёСЏ.
	/// </summary>
	public class SphericalAreas
	{
	#region Constants
		public const int MIRROR_FRONT = 1; // Р—Р°РјРµСЂ Р»РёС†РµРІРѕР№ С‡Р°СЃС‚Рё
		public const int MIRROR_BACK  = 2; // Р—Р°РјРµСЂ С‚С‹Р»СЊРЅРѕР№ С‡Р°СЃС‚Рё
	#endregion Constants

	#region Data structures

		DegRectangle [] m_Areas;                  // Normalized partitioning of the scene
		System.Collections.Generic.List<double[]> m_PanSegs;               // Pan segments to be scanned
	#endregion Data structures
		public SphericalAreas ()
		{
		}

		/// <summary>
		///  РЈСЃС‚Р°РЅРѕРІРёС‚СЊ С€РѕР»СЂС‹ СЃРєР°РЅРёСЂРѕРІР°РЅРёСЏ
		/// </summary>
		public SphericalAreas (double [] [] _areas)
		{
			Init(_areas);
		}

		/// <summary>
		///  РЈСЃС‚Р°РЅРѕРІРёС‚СЊ С€РѕР»СЂС‹ СЃРєР°РЅРёСЂРѕРІР°РЅРёСЏ
		/// </summary>
		public void Init (double [] [] _areas)
		{
			// Each input row is read as {left, right, vstart, vend}; every row needs at least four
			// values. Sorting by Left lets the merge below run in a single pass.
			m_Areas = System.Array.ConvertAll( _areas, a=> new DegRectangle(a[0], a[1], a[2], a[3]) );
			Array.Sort(m_Areas, (a, b) =>a.Left.CompareTo(b.Left));

			m_PanSegs = new System.Collections.Generic.List<double[]>();
			double prevstart = 0, prevend = 0;
			bool prev_assigned = false;

			foreach (DegRectangle area in m_Areas)
			{
				if (!prev_assigned) {
					prevstart = area.Left;
					prevend = area.Right;
					prev_assigned = true;
				} else {
					// Merges overlapping or touching pan ranges. Sorted {0,10},{5,20},{30,40}
					// gives segments {0,20} and {30,40}.
					if (area.Left > prevend) {
						m_PanSegs.Add (new double[] { prevstart, prevend });
						prevstart = area.Left;
					}
					// Math.Max is needed because a later area may lie wholly inside the current
					// one; without it, {0,20},{5,10} would shrink the segment to end at 10.
					prevend = Math.Max (prevend, area.Right);
				}
			}
			// With no areas, m_PanSegs stays empty, and the total pan angle and pan range both
			// come out as zero.
			if (prev_assigned)
				m_PanSegs.Add(new double[] { prevstart, prevend });
		}

		/// <summary>
		/// РЈРїСЂРѕС‰РµРЅРЅР°СЏ Р·Р°РґР°С‡Р° - РґР»СЏ РѕРїС‚РѕРјРµС…Р°РЅРёРєРё
		/// </summary>
		public SphericalAreas (double _hmin, double _hmax)
		{
			Init (_hmin, _hmax);
		}

		public void Init (double _hmin, double _hmax)
		{
			Init (_hmin, _hmax, 0, 179.999, MIRROR_FRONT | MIRROR_BACK);
		}


		/// <summary>
		/// Scans azimuth range [_hmin, _hmax] and mirror range [_vmin, _vmax]
		/// on the mirror sides selected by _mask (MIRROR_FRONT, MIRROR_BACK or both)
		/// </summary>
		public SphericalAreas (double _hmin, double _hmax, double _vmin, double _vmax, int _mask)
		{
			Init ( _hmin,  _hmax,  _vmin,  _vmax,  _mask);
		}

		public void Init (double _hmin, double _hmax, double _vmin, double _vmax, int _mask)
		{
			// Only the exact mask 3 gives two regions. Any other mask, 0 included, gives one
			// front-signed region unless it is exactly MIRROR_BACK.
			int region_count = _mask == (MIRROR_FRONT | MIRROR_BACK) ? 2 : 1;

			double [] [] areas = new double [region_count] [];
			// Back-side regions are stored with negated mirror angles; the sign is the only thing
			// that marks the side.
			int sign = _mask == MIRROR_BACK ? -1 : +1;

			areas[0] = new double [] { _hmin, _hmax, _vmin * sign, _vmax * sign };
			if (_mask == (MIRROR_FRONT | MIRROR_BACK)) {
				areas[1] = new double [] { _hmin, _hmax, -_vmin, -_vmax };
			}

			Init (areas);
		}

		/// <summary>
		/// Calculates total area
		/// </summary>
		/// <param name="_vborder">V margins</param>
		/// <param name="_markerlimit">Top region is scanned in [_markerlimit, 180-_markerlimit]</param>
		public double GetTotalArea (double _vborder, double _markerlimit)
		{
			// The marker band of 2 * _markerlimit degrees is counted once over the whole pan
			// width, whatever the areas cover.
			double area = GetTotalPanAngle () * 2 * _markerlimit;

			foreach (DegRectangle mrec in m_Areas) {
				// Mirror ranges are clipped to [_markerlimit, 180], widened by _vborder on both
				// sides. Back regions are measured by absolute value.
				double vc0 = Math.Max ( _markerlimit, Math.Abs( mrec.Bottom ) - _vborder );
				double vc1 = Math.Min ( 180, Math.Abs( mrec.Top ) + _vborder );
				// Areas that are empty after clipping add nothing rather than a negative amount.
				// Overlapping areas are added twice.
				area += Math.Max (0, vc1 - vc0) * (mrec.Right - mrec.Left);
			}
			return area;
		}

		/// <summary>
		/// Enumerates scan rectangles
		/// </summary>
		public IEnumerable<double[]> ScanRectangles ()
		{
			foreach(DegRectangle rc in m_Areas) {
				yield return new double[] { rc.Left, rc.Right, rc.VStart, rc.VEnd };
			}
		}

		public double[][] GetRectangles ()
		{
			return Array.ConvertAll( m_Areas, rc => new [] { rc.Left, rc.Right, rc.VStart, rc.VEnd } );
		}

		/// <summary>
		/// Р РёСЃСѓРµС‚СЃСЏ РѕР±Р»Р°СЃС‚СЊ РѕР±Р·РѕСЂР° СЃ СѓС‡РµС‚РѕРј РїСЂР°РІРёР»
		/// 1) СЃРѕСЃРµРґРЅРёРµ СѓС‡Р°СЃС‚РєРё СЃРєР°РЅРёСЂРѕРІР°РЅРёСЏ >= _limgap Р°Р·РёРјСѓС‚Р°Р»СЊРЅРѕ РѕС‚РґРµР»СЏСЋС‚СЃСЏ Р·Р°РїР°СЃР°РјРё, РѕР±С‰РёР№ РѕС‚СЃС‚СѓРї = 2 *_hborder
		/// 2) РіСЂР°РЅРёС†С‹ СЃРµРіРјРµРЅС‚РѕРІ РѕР±Р·РѕСЂР°, РіРґРµ РІРѕРѕР±С‰Рµ РЅРµ РЅР°РґРѕ СЃРєР°РЅРёСЂРѕРІР°С‚СЊ (С‚Р°Рј РµСЃС‚СЊ РјРµСЃС‚Р° Р±РµР· Р°Р±СЃРѕР»СЋС‚РЅРѕР№ РѕР±Р·РѕСЂРЅРѕСЃС‚Рё)
		/// </summary>
		public System.Collections.Generic.List<double[]> GetPanSegments (double _hborder, double _limgap)
		{
			System.Collections.Generic.List<double[]> panSegments = new System.Collections.Generic.List<double[]>();
			bool prev_assigned = false;
			double prevstart = 0, prevend = 0;

			foreach (double [] seg in m_PanSegs) {
				if (!prev_assigned) {
					prevstart = seg[0] - _hborder;
					prevend = seg[1] + _hborder;
					prev_assigned = true;
				} else {
					double hstart = seg[0] - _hborder;
					double hend = seg[1] + _hborder;
					// Widened segments closer than _limgap are joined into one. Here prevend takes
					// the new end without a Max, which relies on m_PanSegs being sorted and
					// disjoint.
					if (hstart > prevend + _limgap) {
						panSegments.Add (new double[] { prevstart, prevend });
						prevstart = hstart;
					}
					prevend = hend;
				}
			}
			if (prev_assigned)
				panSegments.Add (new double[] { prevstart, prevend });
			return panSegments;
		}

		/// <param name="_start">Leftmost azimuth pan degree, inclusive</param>
		/// <param name="_end">Rightmost azimuth pan degree, inclusive</param>
		public void GetPanRange (out double _start, out double _end)
		{
			// With no areas, the range collapses to 0..0 so that callers get a zero width.
			if (m_PanSegs.Count == 0) {
				_start = _end = 0;
				return;
			}
			// Merged segments are sorted, so the first start and the last end are the outer
			// bounds.
			_start = m_PanSegs [0][0];
			_end = m_PanSegs.Last()[1];
		}


		/// <summary>
		/// Detects mirror rotation area. Top mirror pole is 0 degrees. Bottom pole is 180 degrees.
		/// </summary>
		/// <param name="_bottom">Range lower rotation degree, inclusive</param>
		/// <param name="_top">Range upper rotation degree, inclusive</param>
		/// <returns>0, 1, 2, 3 – empty, front only, back only, both</returns>
		public int GetMirrorRange (out double _bottom, out double _top)
		{
			// These start values are inverted, so the first area always replaces them. If there
			// are no areas, bottom stays above top and the mask is 0.
			_bottom = 180;
			_top = 0;
			int mask = 0;

			foreach (DegRectangle mrec in m_Areas) {
				_bottom = Math.Min (_bottom, Math.Abs( mrec.Bottom ) );
				_top = Math.Max (_top, Math.Abs( mrec.Top ) );
				mask |= Math.Min (mrec.Bottom, mrec.Top) < 0 ? MIRROR_BACK : MIRROR_FRONT;
			}
			return mask;
		}
		/// <summary>
		/// Calculates total pan angle interval
		/// </summary>
		public double GetTotalPanAngle ()
		{
			double pan_size = 0;

			foreach (double [] seg in m_PanSegs)
				pan_size += seg[1] - seg[0];

			return pan_size;
		}
	}
}
