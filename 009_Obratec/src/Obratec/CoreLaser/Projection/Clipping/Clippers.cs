using System;
using System.Collections;

using Obratec.Coordinates;

namespace Obratec.CoreLaser.Projection.Clipping
{
	/// <summary>
	/// Limits where a laser may draw.
	/// </summary>
	public interface IClipper : ICloneable
	{
	}

	/// <summary>
	/// A plane through Origin; what lies on the side its Normal points to is drawn.
	/// </summary>
	[Serializable]
	public class ClippingPlane
	{
		private Coord3D _origin;
		private Coord3D _normal;

		public ClippingPlane(Coord3D origin, Coord3D normal)
		{
			_origin = origin;
			_normal = normal;
		}

		public Coord3D Origin
		{
			get { return _origin; }
		}

		public Coord3D Normal
		{
			get { return _normal; }
		}
	}

	/// <summary>
	/// A clipper drawn by hand as a boundary of planes.
	/// </summary>
	[Serializable]
	public class ManualClipper : IClipper
	{
		private ArrayList _boundary = new ArrayList();

		public IList Boundary
		{
			get { return _boundary; }
		}

		public object Clone()
		{
			ManualClipper clone = new ManualClipper();
			clone._boundary.AddRange(_boundary);
			return clone;
		}
	}

	/// <summary>
	/// Keeps the laser inside its galvo limits, less a tolerance.
	/// </summary>
	[Serializable]
	public class GalvoLimitClipper : IClipper
	{
		private double _tolerance;

		public double Tolerance
		{
			get { return _tolerance; }
			set { _tolerance = value; }
		}

		public object Clone()
		{
			return MemberwiseClone();
		}
	}

	/// <summary>
	/// The clippers of one laser.
	/// </summary>
	[Serializable]
	public class ClipperSet : CollectionBase
	{
		private string _serialNumber;

		public ClipperSet(string serialNumber)
		{
			_serialNumber = serialNumber;
		}

		public string SerialNumber
		{
			get { return _serialNumber; }
		}

		public int Add(IClipper clipper)
		{
			return InnerList.Add(clipper);
		}
	}
}
