/*
 * Binds the serial number, linearity and response tables and the center, minimum and maximum
 * positions of one galvo from the view to the model. Each value except the serial number is copied
 * into the model before its binding is created, so the model starts with the view's values;
 * LaserSynchronizer copies the serial numbers before it builds this object.
 */
using Obratec;
using Obratec.Configuration;
using Obratec.CoreLaser.Calibration;
using Obratec.CoreLaser.HardwareAbstraction;
using Obratec.CoreLaser.Lasers;
using Obratec.CoreLaser.Tracking;
using Obratec.Coordinates;
using Obratec.Logging;
using Obratec.PropertyControls;
using Obratec.Coordinates.Collections;
using Obratec.Coordinates.PropertyControls;
using Obratec.CoreLaser.Projection.Projection2D;
using Obratec.CoreLaser.Projection.Projection2D.Controls;
using Obratec.CoreLaser;
using Obratec.Application.LaserEdge;
using Obratec.Application.LaserEdge.LaserMount;
using Obratec.DataBinding;

namespace Obratec.Presenter.ProjectionController.Synchronizers
{
	public class GalvoSynchronizer : SynchronizerBase
	{
        public GalvoSynchronizer(LaserGalvo modelGalvo, LaserGalvo viewGalvo) : base(modelGalvo, viewGalvo)
        {
			// No value is copied before this binding; the serial number is set by the caller
			// beforehand.
			BindProperties("SerialNumber", "SerialNumber", SyncDirection.ViewToModel);

			modelGalvo.LinearityTable = viewGalvo.LinearityTable;
			BindProperties("LinearityTable", "LinearityTable", SyncDirection.ViewToModel);
            
			modelGalvo.ResponseTable = viewGalvo.ResponseTable;
			BindProperties("ResponseTable", "ResponseTable", SyncDirection.ViewToModel);
			
			modelGalvo.CenterPosition = viewGalvo.CenterPosition;
			BindProperties("CenterPosition", "CenterPosition", SyncDirection.ViewToModel);
			
			modelGalvo.MinimumPosition = viewGalvo.MinimumPosition;
			BindProperties("MinimumPosition", "MinimumPosition", SyncDirection.ViewToModel);
			
			modelGalvo.MaximumPosition = viewGalvo.MaximumPosition;
			BindProperties("MaximumPosition", "MaximumPosition", SyncDirection.ViewToModel);
        }

		/// <summary>
		/// Gets the laser galvo object being synchronized.
		/// </summary>
		public LaserGalvo ModelGalvo
		{
			get { return Model as LaserGalvo; }
		}

		/// <summary>
		/// Gets the laser galvo object being synchronized.
		/// </summary>
		public LaserGalvo ViewGalvo
		{
			get { return View as LaserGalvo; }
		}
	}
}
