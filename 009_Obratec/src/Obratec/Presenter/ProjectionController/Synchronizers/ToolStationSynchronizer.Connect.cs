using System;
using System.Collections;

using Obratec.Application.LaserEdge.ToolStation;
using Obratec.Application.LaserEdge.ToolPerspective;
using Obratec.CoreLaser.Lasers;
using Obratec.CoreLaser.Projection;
using Obratec.CoreLaser.Projection.Projection3D;
using Obratec.Logging;
using Obratec.Resources;

namespace Obratec.Presenter.ProjectionController.Synchronizers
{
	public partial class ToolStationSynchronizer
	{
		/// <summary>
		/// Binds the station's tool to the display context and connects every perspective to the
		/// laser it names, leased from the ILaser3D resource manager.
		/// </summary>
		public ToolStationSynchronizer(ToolStation toolStation, DisplayContext displayContext)
			: base(toolStation, displayContext)
		{
			vtkLog = new Log(typeof(ToolStationSynchronizer).ToString());
			_laserManager = ResourceManager.GetManager(typeof(ILaser3D));
			_toolPerspectiveSyncs = new ArrayList();
			_toolSync = new ToolSynchronizer(toolStation.Tool, displayContext);

			BuildContext();

			if (EventLoaded != null)
			{
				EventLoaded(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Leases the perspective's active laser, adds it to the display context and keeps a
		/// synchronizer between the two.
		/// </summary>
		protected virtual void ConnectPerspective(ToolPerspective toolPerspective)
		{
			string laserSN = toolPerspective.LaserMount.ActiveLaser.SerialNumber;
			ILaser3D laser3D = _laserManager.Lease(laserSN) as ILaser3D;
			if (laser3D == null)
			{
				throw new InvalidOperationException(string.Format("Laser {0} is not available", laserSN));
			}

			ToolPerspectiveSynchronizer tps = new ToolPerspectiveSynchronizer(toolPerspective, laser3D);
			lock (this.ToolPerspectiveSyncs.SyncRoot)
			{
				this.ToolPerspectiveSyncs.Add(tps);
				this.DisplayContext.Add(laser3D);
			}
			DebugWriteLine("Tool perspective for laser {0} added.", laserSN);
		}
	}
}
