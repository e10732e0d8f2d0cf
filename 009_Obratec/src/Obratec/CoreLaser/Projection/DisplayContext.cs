using System;

using Obratec.CoreLaser.Targets;

namespace Obratec.CoreLaser.Projection
{
	/// <summary>
	/// The lasers (ILaser3D) that project one tool station, and the drift checks they share.
	/// </summary>
	public class DisplayContext : DisplayList
	{
		private DriftChecker _driftChecker = new DriftChecker();

		public DriftChecker DriftChecker
		{
			get { return _driftChecker; }
		}
	}
}
