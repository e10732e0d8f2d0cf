using System;

using Obratec.CoreLaser.Projection.Projection3D;

namespace Obratec.Application.LaserEdge.ProjectedData
{
	/// <summary>
	/// Drawings of a job to project on the tool, in Units.
	/// </summary>
	public class ProjectedData : DisplayList3D, IProjectedData
	{
		private Units _units = Units.Feet;

		public Units Units
		{
			get { return _units; }
			set
			{
				if (_units != value)
				{
					_units = value;
					RaiseChangedEvent("Units", EventArgs.Empty);
				}
			}
		}
	}
}
