using System;

using norlania.lib.math.geom;

namespace melvania.processing.markers.align {
	/// <remarks>
	/// Help calibration windows in getting markers
	/// </remarks>
	public class AskCalibrMarkers {
		
		/// <summary>
		/// Current interface
		/// </summary>
		private RSPadCS m_rsp;

		/// <summary>
		/// Markers array
		/// </summary>
		private MarkerAA[] m_base;

		/// <summary>
		/// All possible marker sets
		/// </summary>
		private string[][] m_sets;

		/// <summary>
		/// Delegate to ask for markers
		/// </summary>
		private Func<RSPadCS, int[,]> m_AskMarkers;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="_rsp">current interface</param>
		/// <param name="_base">all possible markers</param>
		/// <param name="_sets">markers sets</param>
		/// <param name="_askMarkers">marker separator extract</param>
		public AskCalibrMarkers(RSPadCS _rsp, MarkerAA[] _base, string[][] _sets, Func<RSPadCS, int[,]> _askMarkers) {
			m_rsp = _rsp;
			m_base = _base;
			m_sets = _sets;
			m_AskMarkers = _askMarkers;
			}
		
		/// <summary>
		/// Find markers in coordinates of the picture
		/// </summary>
		/// <param name="_autoCalibr">True => search markers automatically, otherwise ask for them</param>
		/// <param name="_useDist">True => locate using full wavelength of distance measurer</param>
		/// <param name="_dbl">True => double (up, down) search</param>
		/// <param name="_bref">Base markers names</param>
		/// <returns>Found markers</returns>
		public int[,] GetMarkers(bool _autoCalibr, bool _useDist, bool _dbl, out string[] _bref) {
			_bref = null;
			int[,] _mrks = null;
			if (!_autoCalibr) {
				int[,] mmm = m_AskMarkers.Invoke(m_rsp);
				// Manual selection needs at least four points; with fewer the method returns null
				// and _bref stays null.
				if (mmm.GetLength(0) < 4) {
					return null;
					}
				// Only the automatic path fills _bref with base names; on the manual path it stays
				// null.
				_mrks = m_rsp.CS.ConvertPointsToCoords(mmm);
				}
			else {
				_mrks = AlignRectMarkers.Find3DMarkersByBase(m_base, m_rsp, _dbl, out _bref);
				}
			return _mrks;
			}
		}
    }
