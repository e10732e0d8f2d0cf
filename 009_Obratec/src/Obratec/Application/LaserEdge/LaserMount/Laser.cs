using System;

using Obratec.Coordinates;
using Obratec.CoreLaser.Calibration;
using Obratec.CoreLaser.Lasers;
using Obratec.CoreLaser.Projection.Projection2D.Controls;
using Obratec.DataBinding;

namespace Obratec.Application.LaserEdge.LaserMount
{
	/// <summary>
	/// A laser as the application knows it: what it learns from the projector, and what it shows.
	/// </summary>
	public class Laser : BindingSource
	{
		private string _serialNumber;
		private LaserParameterSet _parameters = new LaserParameterSet();
		private double[] _dynamicTimingData = new double[0];
		private bool _useDynamicTiming;
		private DateTime _manufactureDate;
		private LaserGalvo _galvoX = new LaserGalvo();
		private LaserGalvo _galvoY = new LaserGalvo();
		private IMenu2D _projectedMenu = new LaserMenu(new Coord2D());
		private bool _showCenter;
		private bool _showArea;
		private ILaserCursor _projectedCursor;

		public Laser(string serialNumber)
		{
			_serialNumber = serialNumber;
		}

		public string SerialNumber
		{
			get { return _serialNumber; }
		}

		public LaserParameterSet Parameters
		{
			get { return _parameters; }
			set
			{
				if (_parameters != value)
				{
					_parameters = value;
					RaiseChangedEvent("Parameters", EventArgs.Empty);
				}
			}
		}

		public double[] DynamicTimingData
		{
			get { return _dynamicTimingData; }
			set
			{
				if (_dynamicTimingData != value)
				{
					_dynamicTimingData = value;
					RaiseChangedEvent("DynamicTimingData", EventArgs.Empty);
				}
			}
		}

		public bool UseDynamicTiming
		{
			get { return _useDynamicTiming; }
			set
			{
				if (_useDynamicTiming != value)
				{
					_useDynamicTiming = value;
					RaiseChangedEvent("UseDynamicTiming", EventArgs.Empty);
				}
			}
		}

		public DateTime ManufactureDate
		{
			get { return _manufactureDate; }
			set
			{
				if (_manufactureDate != value)
				{
					_manufactureDate = value;
					RaiseChangedEvent("ManufactureDate", EventArgs.Empty);
				}
			}
		}

		public LaserGalvo GalvoX
		{
			get { return _galvoX; }
		}

		public LaserGalvo GalvoY
		{
			get { return _galvoY; }
		}

		/// <summary>
		/// The Yes/No/Retry menu the laser projects to ask the operator.
		/// </summary>
		public IMenu2D ProjectedMenu
		{
			get { return _projectedMenu; }
		}

		/// <summary>
		/// Draws a cross at the galvo centre.
		/// </summary>
		public bool ShowCenter
		{
			get { return _showCenter; }
			set
			{
				if (_showCenter != value)
				{
					_showCenter = value;
					RaiseChangedEvent("ShowCenter", EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Draws the outline of the galvo range.
		/// </summary>
		public bool ShowArea
		{
			get { return _showArea; }
			set
			{
				if (_showArea != value)
				{
					_showArea = value;
					RaiseChangedEvent("ShowArea", EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// The cursor the operator moves with the laser; null when none is projected.
		/// </summary>
		public ILaserCursor ProjectedCursor
		{
			get { return _projectedCursor; }
			set
			{
				if (_projectedCursor != value)
				{
					_projectedCursor = value;
					RaiseChangedEvent("ProjectedCursor", EventArgs.Empty);
				}
			}
		}
	}
}
