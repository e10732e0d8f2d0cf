using System;

using Obratec.DataBinding;

namespace Obratec.CoreLaser.Targets.ParallelProjectorLocators
{
	/// <summary>
	/// How a parallel projector looks for a target: a search around the expected spot, then a fine
	/// scan of what it found.
	/// </summary>
	public class TargetLocator : BindingSource
	{
		private TargetScan _scan = new TargetScan();
		private TargetSearch _search = new TargetSearch();

		public TargetScan Scan
		{
			get { return _scan; }
		}

		public TargetSearch Search
		{
			get { return _search; }
		}
	}

	/// <summary>
	/// The fine scan over a found target.
	/// </summary>
	public class TargetScan : BindingSource
	{
		private double _fineScanBracketSize;
		private int _gridSize;

		public double FineScanBracketSize
		{
			get { return _fineScanBracketSize; }
			set
			{
				if (_fineScanBracketSize != value)
				{
					_fineScanBracketSize = value;
					RaiseChangedEvent("FineScanBracketSize", EventArgs.Empty);
				}
			}
		}

		public int GridSize
		{
			get { return _gridSize; }
			set
			{
				if (_gridSize != value)
				{
					_gridSize = value;
					RaiseChangedEvent("GridSize", EventArgs.Empty);
				}
			}
		}
	}

	/// <summary>
	/// The search around the expected spot; sizes in feet.
	/// </summary>
	public class TargetSearch : BindingSource
	{
		private bool _slowScan;
		private double _searchSize;
		private double _projectingDistance;

		public bool SlowScan
		{
			get { return _slowScan; }
			set
			{
				if (_slowScan != value)
				{
					_slowScan = value;
					RaiseChangedEvent("SlowScan", EventArgs.Empty);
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

		public double ProjectingDistance
		{
			get { return _projectingDistance; }
			set
			{
				if (_projectingDistance != value)
				{
					_projectingDistance = value;
					RaiseChangedEvent("ProjectingDistance", EventArgs.Empty);
				}
			}
		}
	}
}
