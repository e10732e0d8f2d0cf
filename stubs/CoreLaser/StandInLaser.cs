// Stands in for a laser projector (galvos, display lists, menu, cursor, targets, calibration): it keeps what it is told and raises its events when told to.
using System;
using System.Collections;

using Obratec.Application.LaserEdge.Tool;
using Obratec.Coordinates;
using Obratec.CoreLaser.Calibration;
using Obratec.CoreLaser.Lasers;
using Obratec.CoreLaser.Projection.Clipping;
using Obratec.CoreLaser.Projection.Projection2D;
using Obratec.CoreLaser.Projection.Projection2D.Controls;
using Obratec.CoreLaser.Projection.Projection3D;
using Obratec.CoreLaser.Targets;
using Obratec.DataBinding;
using Obratec.Resources;

namespace CoreLaser.StandIn
{
	/// <summary>
	/// Hands out the projectors it holds as the ILaser3D resources, by serial number.
	/// </summary>
	public class StandInLaserManager : ResourceManager
	{
		private Hashtable _lasers = new Hashtable();

		public StandInLaserManager() : base(typeof(ILaser3D))
		{
		}

		public StandInLaser Add(string serialNumber)
		{
			StandInLaser laser = new StandInLaser(serialNumber, HostAddress);
			_lasers[serialNumber] = laser;
			AddLocalResource(serialNumber);
			return laser;
		}

		public StandInLaser this[string serialNumber]
		{
			get { return (StandInLaser)_lasers[serialNumber]; }
		}

		protected override IResource CreateResource(string name)
		{
			return (IResource)_lasers[name];
		}
	}

	/// <summary>
	/// A projector in the tool's space.
	/// </summary>
	public class StandInLaser : Resource, ILaser3D
	{
		private StandInLaser2D _laser2D;
		private LaserModel _model = new LaserModel();
		private StandInCalibrator _calibrator;
		private ClipperSet _clippers;
		private DriftTargetSet _targets = new DriftTargetSet();
		private ArrayList _displayLists = new ArrayList();
		private int _autoCalibrations;

		public StandInLaser(string serialNumber, string host) : base(serialNumber, host)
		{
			_laser2D = new StandInLaser2D(serialNumber);
			_model.LaserParameters = _laser2D.Parameters;
			_calibrator = new StandInCalibrator(_model);
			_clippers = new ClipperSet(serialNumber);
		}

		public ILaser2D Laser2D
		{
			get { return _laser2D; }
		}

		public StandInLaser2D Projector
		{
			get { return _laser2D; }
		}

		public LaserModel Model
		{
			get { return _model; }
		}

		public NormalCalibrator Calibrator
		{
			get { return _calibrator; }
		}

		public ClipperSet Clippers
		{
			get { return _clippers; }
			set
			{
				_clippers = value;
				RaiseChangedEvent("Clippers", EventArgs.Empty);
			}
		}

		public Obratec.CoreLaser.Targets.LaserTargetSet Targets
		{
			get { return _targets; }
		}

		/// <summary>
		/// The 3D display lists handed out, in order.
		/// </summary>
		public IList DisplayLists
		{
			get { return _displayLists; }
		}

		public int AutoCalibrations
		{
			get { return _autoCalibrations; }
		}

		public IDisplayList3D GetDisplayList()
		{
			DisplayList3D list = new DisplayList3D();
			_displayLists.Add(list);
			return list;
		}

		public void AutoCalibrate(bool loadNominal)
		{
			_autoCalibrations++;
			_calibrator.Calibrate();
		}

		/// <summary>
		/// Tells that the target has moved by shift (feet).
		/// </summary>
		public void Drift(string targetName, Coord3D shift)
		{
			_targets.RaiseTargetDrifted(new DriftedEventArgs(_targets[targetName], shift));
		}
	}

	/// <summary>
	/// The projector in its galvo coordinates.
	/// </summary>
	public class StandInLaser2D : BindingSource, ILaser2D
	{
		private string _serialNumber;
		private LaserParameterSet _parameters = new LaserParameterSet();
		private double[] _dynTiming = new double[] { 20, 40, 80 };
		private DateTime _manufactureDate = new DateTime(2005, 3, 1);
		private LaserGalvo _galvoX = new LaserGalvo();
		private LaserGalvo _galvoY = new LaserGalvo();
		private DisplayListBuilder _displayListBuilder = new DisplayListBuilder();
		private ArrayList _displayLists = new ArrayList();
		private Menu2D _menu;
		private ParallelProjectorCursor2D _cursor;
		private Hashtable _targets = new Hashtable();

		public StandInLaser2D(string serialNumber)
		{
			_serialNumber = serialNumber;
			foreach (string name in new string[] { "Position", "Orientation", "Scale", "Skew", "Distortion" })
			{
				_parameters.Add(new LaserParameter(name));
			}
			SetUpGalvo(_galvoX, serialNumber + "-X");
			SetUpGalvo(_galvoY, serialNumber + "-Y");
		}

		private static void SetUpGalvo(LaserGalvo galvo, string serialNumber)
		{
			galvo.SerialNumber = serialNumber;
			galvo.MinimumPosition = 0;
			galvo.MaximumPosition = 65535;
			galvo.CenterPosition = 32768;
			galvo.LinearityTable = new double[] { 0, 1 };
			galvo.ResponseTable = new double[] { 1 };
		}

		public string SerialNumber
		{
			get { return _serialNumber; }
		}

		public LaserParameterSet Parameters
		{
			get { return _parameters; }
			set
			{
				_parameters = value;
				RaiseChangedEvent("Parameters", EventArgs.Empty);
			}
		}

		public double[] DynTiming
		{
			get { return _dynTiming; }
			set
			{
				_dynTiming = value;
				RaiseChangedEvent("DynTiming", EventArgs.Empty);
			}
		}

		public DateTime ManufactureDate
		{
			get { return _manufactureDate; }
			set
			{
				_manufactureDate = value;
				RaiseChangedEvent("ManufactureDate", EventArgs.Empty);
			}
		}

		public LaserGalvo GalvoX
		{
			get { return _galvoX; }
		}

		public LaserGalvo GalvoY
		{
			get { return _galvoY; }
		}

		public DisplayListBuilder DisplayListBuilder
		{
			get { return _displayListBuilder; }
		}

		/// <summary>
		/// The 2D display lists handed out, in order.
		/// </summary>
		public IList DisplayLists
		{
			get { return _displayLists; }
		}

		/// <summary>
		/// The menu last handed out; setting its SelectedIconName is the operator's choice.
		/// </summary>
		public Menu2D Menu
		{
			get { return _menu; }
		}

		/// <summary>
		/// The cursor last handed out; the operator moves it and calls Drop.
		/// </summary>
		public ParallelProjectorCursor2D Cursor
		{
			get { return _cursor; }
		}

		public IDisplayList2D GetDisplayList()
		{
			DisplayList2D list = new DisplayList2D();
			_displayLists.Add(list);
			return list;
		}

		public IMenu2D GetProjectedMenu()
		{
			_menu = new Menu2D();
			return _menu;
		}

		public ICursor2D GetProjectedCursor()
		{
			_cursor = new ParallelProjectorCursor2D();
			return _cursor;
		}

		public ILaserTarget CreateLaserTarget(ToolTarget toolTarget)
		{
			StandInTarget target = new StandInTarget(toolTarget.Name);
			_targets[toolTarget.Name] = target;
			return target;
		}

		/// <summary>
		/// The target made for that tool target's name, or null.
		/// </summary>
		public StandInTarget GetTarget(string name)
		{
			return (StandInTarget)_targets[name];
		}
	}

	/// <summary>
	/// How the projector builds what it draws.
	/// </summary>
	public class DisplayListBuilder : BindingSource
	{
		private AdaptiveBuilder _adaptiveBuilder = new AdaptiveBuilder();

		public AdaptiveBuilder AdaptiveBuilder
		{
			get { return _adaptiveBuilder; }
		}
	}

	public class AdaptiveBuilder : BindingSource
	{
		private bool _useDynamicTiming = true;

		public bool UseDynamicTiming
		{
			get { return _useDynamicTiming; }
			set
			{
				if (_useDynamicTiming != value)
				{
					_useDynamicTiming = value;
					RaiseChangedEvent("UseDynamicTiming", EventArgs.Empty);
				}
			}
		}
	}

	/// <summary>
	/// A target the projector finds only where it has been told the target is.
	/// </summary>
	public class StandInTarget : ParallelProjectorTarget
	{
		private Coord2D _seenAt;
		private Coord3D _laserError = new Coord3D();
		private int _locates;

		public StandInTarget(string name) : base(name, TargetTypes.NONE)
		{
		}

		public int Locates
		{
			get { return _locates; }
		}

		/// <summary>
		/// Tells where the projector sees the target (galvo units), and how far in feet that is
		/// from where its model puts it; null hides the target.
		/// </summary>
		public void Place(Coord2D galvoLocation, Coord3D laserError)
		{
			_seenAt = galvoLocation;
			_laserError = laserError;
		}

		public override void Locate()
		{
			_locates++;
			if (_seenAt == null)
			{
				State = TargetState.NotFound;
				throw new TargetLocationException(string.Format("Target {0} not found", Name));
			}
			Coord2D expected = new Coord2D(GalvoLocation);
			GalvoLocation = new Coord2D(_seenAt);
			Error = new TargetPositionError(new Coord2D(_seenAt) - expected, new Coord3D(_laserError));
			State = TargetState.Located;
		}
	}

	/// <summary>
	/// Counts the calibrations it is asked for.
	/// </summary>
	public class StandInCalibrator : NormalCalibrator
	{
		private int _calibrations;

		public StandInCalibrator(LaserModel laserModel) : base(laserModel)
		{
		}

		public int Calibrations
		{
			get { return _calibrations; }
		}

		public override void Calibrate()
		{
			_calibrations++;
			RaiseChangedEvent("Calibrations", EventArgs.Empty);
		}
	}
}
