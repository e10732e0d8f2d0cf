using System;

using Obratec.Coordinates;
using Obratec.DataBinding;

namespace Obratec.CoreLaser.Projection.Projection2D.Controls
{
	/// <summary>
	/// A cursor a laser projects; the operator moves it and drops it on a feature.
	/// </summary>
	public interface ICursor2D : IDisplayable
	{
		string Name
		{
			get;
			set;
		}

		Coord2D Location
		{
			get;
			set;
		}

		/// <summary>
		/// Raised when the operator drops the cursor.
		/// </summary>
		event EventHandler Dropped;
	}

	/// <summary>
	/// A projected cursor.
	/// </summary>
	public class Cursor2D : BindingSource, ICursor2D
	{
		private string _name = "";
		private Coord2D _location = new Coord2D();
		private bool _displaying;

		public event EventHandler Dropped;

		public string Name
		{
			get { return _name; }
			set
			{
				if (_name != value)
				{
					_name = value;
					RaiseChangedEvent("Name", EventArgs.Empty);
				}
			}
		}

		public Coord2D Location
		{
			get { return _location; }
			set
			{
				if (_location != value)
				{
					_location = value;
					RaiseChangedEvent("Location", EventArgs.Empty);
				}
			}
		}

		public bool Displaying
		{
			get { return _displaying; }
			set
			{
				if (_displaying != value)
				{
					_displaying = value;
					RaiseChangedEvent("Displaying", EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Drops the cursor where it stands.
		/// </summary>
		public void Drop()
		{
			if (Dropped != null)
			{
				Dropped(this, EventArgs.Empty);
			}
		}
	}

	/// <summary>
	/// The cursor of a parallel projector, pulsed at a size and distance given in feet.
	/// </summary>
	public class ParallelProjectorCursor2D : Cursor2D
	{
		private int _timeOut;
		private int _pulseDelay;
		private double _cursorSize;
		private double _projectingDistance;

		public int TimeOut
		{
			get { return _timeOut; }
			set
			{
				if (_timeOut != value)
				{
					_timeOut = value;
					RaiseChangedEvent("TimeOut", EventArgs.Empty);
				}
			}
		}

		public int PulseDelay
		{
			get { return _pulseDelay; }
			set
			{
				if (_pulseDelay != value)
				{
					_pulseDelay = value;
					RaiseChangedEvent("PulseDelay", EventArgs.Empty);
				}
			}
		}

		public double CursorSize
		{
			get { return _cursorSize; }
			set
			{
				if (_cursorSize != value)
				{
					_cursorSize = value;
					RaiseChangedEvent("CursorSize", EventArgs.Empty);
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
