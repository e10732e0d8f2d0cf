using System;

using Obratec.Coordinates;
using Obratec.CoreLaser.Targets.ParallelProjectorLocators;
using Obratec.DataBinding;

namespace Obratec.CoreLaser.Targets
{
	/// <summary>
	/// A target that a parallel projector finds with its locator; the projector carries out
	/// Locate.
	/// </summary>
	public abstract class ParallelProjectorTarget : BindingSource, ILaserTarget
	{
		private string _name;
		private TargetTypes _targetType;
		private TargetState _state = TargetState.NotLocated;
		private ICoord2D _galvoLocation = new Coord2D();
		private byte[] _image = new byte[0];
		private TargetPositionError _error = new TargetPositionError();
		private TargetLocator _locator = new TargetLocator();

		protected ParallelProjectorTarget(string name, TargetTypes targetType)
		{
			_name = name;
			_targetType = targetType;
		}

		public string Name
		{
			get { return _name; }
		}

		public TargetTypes TargetType
		{
			get { return _targetType; }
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

		public ICoord2D GalvoLocation
		{
			get { return _galvoLocation; }
			set
			{
				if (new Coord2D(_galvoLocation) != new Coord2D(value))
				{
					_galvoLocation = value;
					RaiseChangedEvent("GalvoLocation", EventArgs.Empty);
				}
			}
		}

		public byte[] Image
		{
			get { return _image; }
		}

		public TargetPositionError Error
		{
			get { return _error; }
			protected set
			{
				_error = value;
				RaiseChangedEvent("Error", EventArgs.Empty);
			}
		}

		/// <summary>
		/// Always raises a change, so a locator whose settings were changed and handed back
		/// reaches the target.
		/// </summary>
		public TargetLocator Locator
		{
			get { return _locator; }
			set
			{
				_locator = value;
				RaiseChangedEvent("Locator", EventArgs.Empty);
			}
		}

		public abstract void Locate();
	}
}
