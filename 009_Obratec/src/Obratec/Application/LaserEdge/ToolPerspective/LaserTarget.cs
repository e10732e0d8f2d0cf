using System;

using Obratec.Coordinates;
using Obratec.CoreLaser.Projection.Projection2D;
using Obratec.CoreLaser.Projection.Projection2D.Controls;
using Obratec.CoreLaser.Targets;
using Obratec.DataBinding;

namespace Obratec.Application.LaserEdge.ToolPerspective
{
	/// <summary>
	/// A target of the tool as one laser of the perspective finds it.
	/// </summary>
	public class LaserTarget : BindingSource
	{
		private Obratec.Application.LaserEdge.Tool.ToolTarget _toolTarget;
		private TargetTypes _targetTypes;
		private TargetState _state = TargetState.NotLocated;
		private Coord2D _galvoLocation = new Coord2D();
		private byte[] _imageData = new byte[0];
		private TargetPositionError _positionError = new TargetPositionError();
		private LocationOptions _locationOptions = new LocationOptions();
		private TextIcon2D _icon;
		private bool _displayLocation;

		/// <summary>
		/// Raised by Locate; the laser's synchronizer locates the target.
		/// </summary>
		public event EventHandler Locating;

		public LaserTarget(Obratec.Application.LaserEdge.Tool.ToolTarget toolTarget, TargetTypes targetTypes)
		{
			_toolTarget = toolTarget;
			_targetTypes = targetTypes;
			// A diamond 100 galvo units across.
			_icon = new TextIcon2D(toolTarget.Name, new Polygon2D(new ICoord2D[] {
				new Coord2D(0, 50), new Coord2D(50, 0), new Coord2D(0, -50), new Coord2D(-50, 0), new Coord2D(0, 50) }));
		}

		public Obratec.Application.LaserEdge.Tool.ToolTarget ToolTarget
		{
			get { return _toolTarget; }
		}

		public TargetTypes TargetTypes
		{
			get { return _targetTypes; }
		}

		public TargetState State
		{
			get { return _state; }
			set
			{
				if (_state != value)
				{
					_state = value;
					RaiseChangedEvent("State", EventArgs.Empty);
				}
			}
		}

		public Coord2D GalvoLocation
		{
			get { return _galvoLocation; }
			set
			{
				if (_galvoLocation != value)
				{
					_galvoLocation = value;
					RaiseChangedEvent("GalvoLocation", EventArgs.Empty);
				}
			}
		}

		public byte[] ImageData
		{
			get { return _imageData; }
			set
			{
				if (_imageData != value)
				{
					_imageData = value;
					RaiseChangedEvent("ImageData", EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// The laser error in the target's units.
		/// </summary>
		public TargetPositionError PositionError
		{
			get { return _positionError; }
			set
			{
				_positionError = value;
				RaiseChangedEvent("PositionError", EventArgs.Empty);
			}
		}

		public LocationOptions LocationOptions
		{
			get { return _locationOptions; }
			set
			{
				if (_locationOptions != value)
				{
					_locationOptions = value;
					RaiseChangedEvent("LocationOptions", EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Drawn by the laser while DisplayLocation is set.
		/// </summary>
		public TextIcon2D Icon
		{
			get { return _icon; }
		}

		public bool DisplayLocation
		{
			get { return _displayLocation; }
			set
			{
				if (_displayLocation != value)
				{
					_displayLocation = value;
					RaiseChangedEvent("DisplayLocation", EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Has the laser look for the target; throws TargetLocationException when it is not found.
		/// </summary>
		public void Locate()
		{
			if (Locating != null)
			{
				Locating(this, EventArgs.Empty);
			}
		}
	}
}
