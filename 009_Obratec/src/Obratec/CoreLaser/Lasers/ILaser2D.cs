using System;

using Obratec.Coordinates;
using Obratec.CoreLaser.Projection.Projection2D.Controls;
using Obratec.CoreLaser.Targets;
using Obratec.DataBinding;

namespace Obratec.CoreLaser.Lasers
{
	/// <summary>
	/// A laser projector seen in its own galvo coordinates: its settings, the objects it draws and
	/// the targets it finds.
	/// </summary>
	public interface ILaser2D : IBindingSource
	{
		string SerialNumber
		{
			get;
		}

		Obratec.CoreLaser.Calibration.LaserParameterSet Parameters
		{
			get;
			set;
		}

		double[] DynTiming
		{
			get;
			set;
		}

		DateTime ManufactureDate
		{
			get;
			set;
		}

		LaserGalvo GalvoX
		{
			get;
		}

		LaserGalvo GalvoY
		{
			get;
		}

		/// <summary>
		/// Returns a display list whose objects the laser draws.
		/// </summary>
		IDisplayList2D GetDisplayList();

		/// <summary>
		/// Returns the menu the laser projects.
		/// </summary>
		IMenu2D GetProjectedMenu();

		/// <summary>
		/// Returns the cursor the laser projects.
		/// </summary>
		ICursor2D GetProjectedCursor();

		/// <summary>
		/// Creates the laser's own target for a target of the tool.
		/// </summary>
		ILaserTarget CreateLaserTarget(Obratec.Application.LaserEdge.Tool.ToolTarget toolTarget);
	}
}
