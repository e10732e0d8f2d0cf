/*
 * Holds the settings a laser uses to look for a target; LaserTarget keeps one and can replace it
 * through its own LocationOptions property. Each setter stores a new value and raises a change
 * named after its property through BindingSource, and storing an equal value raises nothing.
 */
using System;

using Obratec.DataBinding;

namespace Obratec.Application.LaserEdge.ToolPerspective
{
	/// <summary>
	/// How a laser looks for a target; SearchSize and Distance in the target's units.
	/// </summary>
	public class LocationOptions : BindingSource
	{
		private double _fineScanBracketSize;
		private bool _fineSearch;
		private int _scanGridSize;
		private double _searchSize;
		private double _distance;

		public double FineScanBracketSize
		{
			get { return _fineScanBracketSize; }
			set
			{
				// Doubles are compared exactly, so setting 0.5 twice raises once; NaN never equals
				// itself, so setting NaN raises on every set.
				if (_fineScanBracketSize != value)
				{
					_fineScanBracketSize = value;
					RaiseChangedEvent("FineScanBracketSize", EventArgs.Empty);
				}
			}
		}

		public bool FineSearch
		{
			get { return _fineSearch; }
			set
			{
				if (_fineSearch != value)
				{
					_fineSearch = value;
					RaiseChangedEvent("FineSearch", EventArgs.Empty);
				}
			}
		}

		public int ScanGridSize
		{
			get { return _scanGridSize; }
			set
			{
				if (_scanGridSize != value)
				{
					_scanGridSize = value;
					RaiseChangedEvent("ScanGridSize", EventArgs.Empty);
				}
			}
		}

		public double SearchSize
		{
			get { return _searchSize; }
			set
			{
				if (_searchSize != value)
				{
					_searchSize = value;
					RaiseChangedEvent("SearchSize", EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// How far the laser stands from the target.
		/// </summary>
		public double Distance
		{
			get { return _distance; }
			set
			{
				if (_distance != value)
				{
					_distance = value;
					RaiseChangedEvent("Distance", EventArgs.Empty);
				}
			}
		}
	}
}
