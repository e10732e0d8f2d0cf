/*
 * Holds laser paths in galvo coordinates. Polygon2D wraps an array of points, and Object2D groups
 * polygons into one drawn object that reports MonitorFocus and ErrorTolerance changes through
 * RaiseChangedEvent. DisplayList2D adds nothing to DisplayList beyond the IDisplayList2D contract.
 * Both wrappers keep the caller's array as given, so Count, the indexer, CopyTo and enumeration
 * all read that same array.
 */
using System;
using System.Collections;

using Obratec.Coordinates;
using Obratec.DataBinding;

namespace Obratec.CoreLaser.Projection.Projection2D
{
	/// <summary>
	/// A path of galvo positions drawn in order.
	/// </summary>
	[Serializable]
	public class Polygon2D : IPolygon2D
	{
		private ICoord2D[] _points;

		/// <summary>
		/// The array is stored without a copy, so a later change to it by the caller changes the
		/// drawn path.
		/// </summary>
		public Polygon2D(ICoord2D[] points)
		{
			_points = points;
		}

		public int Count
		{
			get { return _points.Length; }
		}

		public ICoord2D this[int index]
		{
			get { return _points[index]; }
		}

		public bool IsSynchronized
		{
			get { return false; }
		}

		/// <summary>
		/// The point array itself serves as the lock object.
		/// </summary>
		public object SyncRoot
		{
			get { return _points; }
		}

		public void CopyTo(Array array, int index)
		{
			_points.CopyTo(array, index);
		}

		public IEnumerator GetEnumerator()
		{
			return _points.GetEnumerator();
		}
	}

	/// <summary>
	/// Paths a laser draws as one object.
	/// </summary>
	public class Object2D : BindingSource, IObject2D
	{
		private IPolygon2D[] _polygons;
		private bool _monitorFocus;
		private double _errorTolerance;

		public Object2D(IPolygon2D[] polygons)
		{
			_polygons = polygons;
		}

		public int Count
		{
			get { return _polygons.Length; }
		}

		public IPolygon2D this[int index]
		{
			get { return _polygons[index]; }
		}

		public bool MonitorFocus
		{
			get { return _monitorFocus; }
			// Raises MonitorFocus only when the value differs, so setting false on a new object
			// notifies nothing.
			set
			{
				if (_monitorFocus != value)
				{
					_monitorFocus = value;
					RaiseChangedEvent("MonitorFocus", EventArgs.Empty);
				}
			}
		}

		public double ErrorTolerance
		{
			get { return _errorTolerance; }
			set
			{
				if (_errorTolerance != value)
				{
					_errorTolerance = value;
					RaiseChangedEvent("ErrorTolerance", EventArgs.Empty);
				}
			}
		}

		public bool IsSynchronized
		{
			get { return false; }
		}

		public object SyncRoot
		{
			get { return _polygons; }
		}

		public void CopyTo(Array array, int index)
		{
			_polygons.CopyTo(array, index);
		}

		public IEnumerator GetEnumerator()
		{
			return _polygons.GetEnumerator();
		}
	}

	/// <summary>
	/// The objects one user of a laser has it draw.
	/// </summary>
	public class DisplayList2D : DisplayList, IDisplayList2D
	{
	}
}
