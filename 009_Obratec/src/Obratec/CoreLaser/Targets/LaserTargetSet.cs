using System;

using Obratec.Coordinates;
using Obratec.DataBinding;

namespace Obratec.CoreLaser.Targets
{
	/// <summary>
	/// The targets of one laser.
	/// </summary>
	public class LaserTargetSet : BindingList
	{
		public new ILaserTarget this[int index]
		{
			get { return (ILaserTarget)base[index]; }
		}

		/// <summary>
		/// The target of that name, or null.
		/// </summary>
		public ILaserTarget this[string name]
		{
			get
			{
				foreach (ILaserTarget target in this)
				{
					if (target.Name == name)
					{
						return target;
					}
				}
				return null;
			}
		}
	}

	public delegate void DriftedEventHandler(object sender, DriftedEventArgs e);

	/// <summary>
	/// A target found away from where it was: PositionShift, in feet unless said otherwise.
	/// </summary>
	public class DriftedEventArgs : EventArgs
	{
		private ILaserTarget _target;
		private Coord3D _positionShift;

		public DriftedEventArgs(ILaserTarget target, Coord3D positionShift)
		{
			_target = target;
			_positionShift = positionShift;
		}

		public string TargetName
		{
			get { return _target.Name; }
		}

		public Coord3D PositionShift
		{
			get { return _positionShift; }
		}
	}

	/// <summary>
	/// Lets a remote target set call back a DriftedEventHandler in this process.
	/// </summary>
	public class DriftedEventHandlerShim : MarshalByRefObject
	{
		private DriftedEventHandler _handler;

		private DriftedEventHandlerShim(DriftedEventHandler handler)
		{
			_handler = handler;
		}

		public static DriftedEventHandler Create(DriftedEventHandler handler)
		{
			return new DriftedEventHandler(new DriftedEventHandlerShim(handler).Invoke);
		}

		public void Invoke(object sender, DriftedEventArgs e)
		{
			_handler(sender, e);
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}
	}

	/// <summary>
	/// Targets the laser watches between projections; it tells when one has moved.
	/// </summary>
	public class DriftTargetSet : LaserTargetSet
	{
		public event DriftedEventHandler TargetDrifted;

		public void RaiseTargetDrifted(DriftedEventArgs e)
		{
			if (TargetDrifted != null)
			{
				TargetDrifted(this, e);
			}
		}
	}

	/// <summary>
	/// How often the targets are checked, and how far one may move before it has drifted (feet).
	/// </summary>
	public class DriftChecker : BindingSource
	{
		private int _interval;
		private double _allowedTargetDrift;

		public int Interval
		{
			get { return _interval; }
			set
			{
				if (_interval != value)
				{
					_interval = value;
					RaiseChangedEvent("Interval", EventArgs.Empty);
				}
			}
		}

		public double AllowedTargetDrift
		{
			get { return _allowedTargetDrift; }
			set
			{
				if (_allowedTargetDrift != value)
				{
					_allowedTargetDrift = value;
					RaiseChangedEvent("AllowedTargetDrift", EventArgs.Empty);
				}
			}
		}
	}
}
