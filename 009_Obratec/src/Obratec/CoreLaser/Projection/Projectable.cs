using System;

using Obratec.Coordinates;

namespace Obratec.CoreLaser.Projection
{
	/// <summary>
	/// How a laser draws an object.
	/// </summary>
	[Serializable]
	public enum ProjectionMode
	{
		Normal,
		Dashed
	}

	/// <summary>
	/// Something a laser projects, with its drawing settings.
	/// </summary>
	public interface IProjectable : IDisplayable
	{
		double ErrorTolerance
		{
			get;
			set;
		}

		double JumpToleranceFactor
		{
			get;
			set;
		}

		ProjectionMode ProjectionMode
		{
			get;
			set;
		}
	}
}

namespace Obratec.CoreLaser.Projection.FocusMonitoring
{
	/// <summary>
	/// Something whose focus the laser watches while it projects.
	/// </summary>
	public interface IFocusable
	{
		bool MonitorFocus
		{
			get;
			set;
		}

		double FocusToleranceFactor
		{
			get;
			set;
		}

		bool HasFocus
		{
			get;
			set;
		}
	}
}
