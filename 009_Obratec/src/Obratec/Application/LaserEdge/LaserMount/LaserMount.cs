using System;

using Obratec.DataBinding;

namespace Obratec.Application.LaserEdge.LaserMount
{
	/// <summary>
	/// Where a laser is mounted, and the laser working there now.
	/// </summary>
	public class LaserMount : BindingSource
	{
		private Laser _activeLaser;

		public LaserMount(Laser activeLaser)
		{
			_activeLaser = activeLaser;
		}

		public Laser ActiveLaser
		{
			get { return _activeLaser; }
			set
			{
				if (_activeLaser != value)
				{
					_activeLaser = value;
					RaiseChangedEvent("ActiveLaser", EventArgs.Empty);
				}
			}
		}
	}
}
