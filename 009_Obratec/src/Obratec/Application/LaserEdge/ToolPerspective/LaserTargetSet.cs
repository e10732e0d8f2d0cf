using System;

using Obratec.CoreLaser.Targets;
using Obratec.DataBinding;

namespace Obratec.Application.LaserEdge.ToolPerspective
{
	/// <summary>
	/// The targets of a tool perspective.
	/// </summary>
	public class LaserTargetSet : BindingList
	{
		/// <summary>
		/// Raised when a laser finds a target moved; the shift is in the target's units.
		/// </summary>
		public event DriftedEventHandler Drifted;

		public new LaserTarget this[int index]
		{
			get { return (LaserTarget)base[index]; }
		}

		/// <summary>
		/// The target whose tool target has that name, or null.
		/// </summary>
		public LaserTarget this[string name]
		{
			get
			{
				foreach (LaserTarget target in this)
				{
					if (target.ToolTarget.Name == name)
					{
						return target;
					}
				}
				return null;
			}
		}

		public void RaiseDriftedEvent(DriftedEventArgs e)
		{
			if (Drifted != null)
			{
				Drifted(this, e);
			}
		}
	}
}
