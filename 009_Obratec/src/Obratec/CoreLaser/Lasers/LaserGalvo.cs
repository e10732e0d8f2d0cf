/*
 * Holds the data of one galvo: a serial number, two tables and three positions, with each setter
 * raising a named change through BindingSource only when the value differs. A new galvo starts
 * with an empty serial number, empty tables rather than null ones, and all positions at zero.
 */
using System;

using Obratec.DataBinding;

namespace Obratec.CoreLaser.Lasers
{
	/// <summary>
	/// One galvo of a laser: its tables and its range of positions.
	/// </summary>
	public class LaserGalvo : BindingSource
	{
		private string _serialNumber = "";
		private double[] _linearityTable = new double[0];
		private double[] _responseTable = new double[0];
		private double _centerPosition;
		private double _minimumPosition;
		private double _maximumPosition;

		public string SerialNumber
		{
			get { return _serialNumber; }
			set
			{
				if (_serialNumber != value)
				{
					_serialNumber = value;
					RaiseChangedEvent("SerialNumber", EventArgs.Empty);
				}
			}
		}

		public double[] LinearityTable
		{
			get { return _linearityTable; }
			set
			{
				// Arrays compare by reference: writing into the returned array raises nothing, and
				// only assigning a different array instance raises LinearityTable.
				if (_linearityTable != value)
				{
					_linearityTable = value;
					RaiseChangedEvent("LinearityTable", EventArgs.Empty);
				}
			}
		}

		public double[] ResponseTable
		{
			get { return _responseTable; }
			set
			{
				if (_responseTable != value)
				{
					_responseTable = value;
					RaiseChangedEvent("ResponseTable", EventArgs.Empty);
				}
			}
		}

		public double CenterPosition
		{
			get { return _centerPosition; }
			set
			{
				// No order among the center, minimum and maximum positions is checked, so the
				// three may be set in any sequence.
				if (_centerPosition != value)
				{
					_centerPosition = value;
					RaiseChangedEvent("CenterPosition", EventArgs.Empty);
				}
			}
		}

		public double MinimumPosition
		{
			get { return _minimumPosition; }
			set
			{
				if (_minimumPosition != value)
				{
					_minimumPosition = value;
					RaiseChangedEvent("MinimumPosition", EventArgs.Empty);
				}
			}
		}

		public double MaximumPosition
		{
			get { return _maximumPosition; }
			set
			{
				if (_maximumPosition != value)
				{
					_maximumPosition = value;
					RaiseChangedEvent("MaximumPosition", EventArgs.Empty);
				}
			}
		}
	}
}
