using System;

using Obratec.Coordinates;
using Obratec.DataBinding;

namespace Obratec.CoreLaser.Targets
{
	/// <summary>
	/// Where a laser stands with a target.
	/// </summary>
	[Serializable]
	public enum TargetState
	{
		NotLocated,
		Located,
		NotFound,
		Skipped
	}

	/// <summary>
	/// What a target is used for; a set takes the targets that carry all of its flags.
	/// </summary>
	[Serializable, Flags]
	public enum TargetTypes
	{
		NONE = 0x0000,
		/// <summary>
		/// Targets placed to calibrate and certify the laser.
		/// </summary>
		GADGETS = 0x0001
	}

	/// <summary>
	/// How far a located target lies from where the laser expected it: in galvo units, and in
	/// feet in the tool's space.
	/// </summary>
	[Serializable]
	public class TargetPositionError
	{
		private Coord2D _galvoError;
		private Coord3D _laserError;

		public TargetPositionError() : this(new Coord2D(), new Coord3D())
		{
		}

		public TargetPositionError(Coord2D galvoError, Coord3D laserError)
		{
			_galvoError = galvoError;
			_laserError = laserError;
		}

		public Coord2D GalvoError
		{
			get { return _galvoError; }
		}

		public Coord3D LaserError
		{
			get { return _laserError; }
		}
	}

	/// <summary>
	/// Thrown when a laser cannot find a target.
	/// </summary>
	[Serializable]
	public class TargetLocationException : Exception
	{
		public TargetLocationException(string message) : base(message)
		{
		}
	}

	/// <summary>
	/// A target as one laser sees it.
	/// </summary>
	public interface ILaserTarget : IBindingSource
	{
		string Name
		{
			get;
		}

		TargetTypes TargetType
		{
			get;
		}

		TargetState State
		{
			get;
			set;
		}

		ICoord2D GalvoLocation
		{
			get;
			set;
		}

		/// <summary>
		/// What the laser saw of the target when it last scanned it.
		/// </summary>
		byte[] Image
		{
			get;
		}

		TargetPositionError Error
		{
			get;
		}

		/// <summary>
		/// Looks for the target around its galvo location; throws TargetLocationException when
		/// it is not found.
		/// </summary>
		void Locate();
	}
}
